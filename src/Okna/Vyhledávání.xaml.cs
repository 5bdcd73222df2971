using System;
using System.Windows;
using System.Windows.Controls;

namespace RSS_čtečka.Okna
{
    /// <summary>
    /// Interakční logika pro Vyhledávání.xaml
    /// </summary>
    public partial class Vyhledávání : Window
    {
        public Vyhledávání()
        {
            InitializeComponent();

            Owner = Application.Current.MainWindow;

            //Zaměření textboxu pro dotaz
            dotaz.Focus();

            //Ověření povolení vyhledávání
            Loaded += ZkontrolujFormulář;
        }

        /// <summary>
        /// Zkontroluje správnost vstupů ve vyhledávacím formuláři.
        /// </summary>
        /// <param name="sender">Objekt, který událost vyvolal.</param>
        /// <param name="e">Data směrované události.</param>
        private void ZkontrolujFormulář(object sender, EventArgs e)
        {
            // Until the window has loaded, a call leaves the button state untouched.
            if (!IsLoaded) return;

            // Disabled first. Only a non-blank query with at least one of autor, popis or titulek
            // checked re-enables it below.
            tlačítkoVyhledat.IsEnabled = false;

            //Kontrola obsahu vyhledávaného dotazu
            if (string.IsNullOrWhiteSpace(dotaz.Text)) return;

            //Kontrola alespoň jednoho zaškrtnutí prohledávaných polí
            if (!autor.IsChecked.Value
                && !popis.IsChecked.Value
                && !titulek.IsChecked.Value) return;

            // IsChecked.Value above throws InvalidOperationException if a box is in the null
            // state.
            tlačítkoVyhledat.IsEnabled = true;
        }

        /// <summary>
        /// Zkontroluje správnost vyplnění formuláře.
        /// </summary>
        public bool ZkontrolujFormulář()
        {
            // The button state is the result. Before Loaded it is returned unchanged.
            ZkontrolujFormulář(null, null);
            return tlačítkoVyhledat.IsEnabled;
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
