    /*
     * Help window, owned by the main window, that fills its text runs with the settings file name,
     * the channel folder and a sample channel file name.
     */
    using RSS_čtečka.Třídy;
    using System.Windows;

    namespace RSS_čtečka.Okna
    {
        public partial class Nápověda : Window
        {
            public Nápověda()
            {
                InitializeComponent();
                Owner = Application.Current.MainWindow;
                souborSNastavením.Inlines.Add(Třídy.Nastavení.JménoSouboru);
                složkaSKanály.Inlines.Add(Kanál.SložkaSKanály);
                // The sample joins the prefix, the number 1 and the extension.
                souborSKanálem.Inlines.Add($"{Kanál.PrefixSouboru}1{Kanál.PříponaSouboru}");
            }
            private void Konec(object sender, RoutedEventArgs e) => Close();
        }
    }
