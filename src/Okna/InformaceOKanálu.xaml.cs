using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using RSS_čtečka.Třídy;
using System.Windows.Threading;
using System.Diagnostics;

namespace RSS_čtečka.Okna
{
    public partial class InformaceOKanálu : Window
    {
        private DispatcherTimer časovač;
        /// <summary>
        /// Loading phase, cycled from 1 to 3; it sets how many dots follow the loading text.
        /// </summary>
        private byte fázeNačítání = 1;

        public InformaceOKanálu()
        {
            InitializeComponent();

            Owner = Application.Current.MainWindow;

            //Vytvoření instance časovače
            časovač = new DispatcherTimer(DispatcherPriority.ApplicationIdle);
            // Every 500 ms the loading text is redrawn, until NačtiData stops the timer.
            časovač.Tick += (x, y) => { Načítání(); };
            časovač.Interval = new TimeSpan(0, 0, 0, 0, 500);
            časovač.Start();
        }

        /// <summary>
        /// Načte informace o odběru kanálu.
        /// </summary>
        /// <param name="informace">Informace o odběru kanálu.</param>
        public void NačtiData(Třídy.InformaceOKanálu informace)
        {
            mřížka.DataContext = informace;
            // Stopping here freezes the dots. The overlay is then hidden so the bound data shows.
            časovač.Stop();
            načítání.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// Výstřední asynchronní součást načítání.
        /// </summary>
        private void Načítání()
        {
            //Nastavení text pro načítání
            if (fázeNačítání > 3) fázeNačítání = 1;
            (načítání.Children[0] as TextBlock).Text = "Načítání informací." + (fázeNačítání > 1 ? "." + (fázeNačítání > 2 ? "." : "") : "");
            // Example: phases 1, 2 and 3 give one, two and three dots. At 4 the check above wraps
            // back to 1.
            fázeNačítání++;
        }

        /// <summary>
        /// Otevře odkaz v dekument.
        /// </summary>
        /// <param name="sender">Objekt, který událost vyvolal.</param>
        /// <param name="e">Data událostí myši.</param>
        private void OtevřiOdkaz(object sender, MouseEventArgs e)
        {
            //Otevření odkazu v prohlížeči
            var odkaz = (sender as TextBlock).Text;
            Uri adresa;
            // Only absolute http or https addresses are passed to Process.Start; any other text is
            // ignored.
            if (Uri.TryCreate(odkaz, UriKind.Absolute, out adresa)
                && (adresa.Scheme == Uri.UriSchemeHttp || adresa.Scheme == Uri.UriSchemeHttps))
                Process.Start(odkaz);
        }

        /// <summary>
        /// Otevírání nabídky na pravé tlačítko.
        /// </summary>
        /// <param name="sender">Objekt, který událost vyvolal.</param>
        /// <param name="e">Data událostí nabídky objektu.</param>
        private void OtvíráníMenu(object sender, ContextMenuEventArgs e)
        {
            //Potlačení výchozí akce "Menu"
            e.Handled = true;
        }

        /// <summary>
        /// Zavření okna.
        /// </summary>
        /// <param name="sender">Objekt, který událost vyvolal.</param>
        /// <param name="e">Data o stavu směrované události.</param>
        private void Konec(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
