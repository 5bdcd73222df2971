    using RSS_čtečka.Třídy;
    using System.Windows;
    using Nas = RSS_čtečka.Třídy.Nastavení;

    namespace RSS_čtečka.Okna
    {
        public partial class Nápověda : Window
        {
            public Nápověda()
            {
                InitializeComponent();
                Owner = Application.Current.MainWindow;
                souborSNastavením.Inlines.Add(Nas.JménoSouboru);
                složkaSKanály.Inlines.Add(Kanál.SložkaSKanály);
                // The numeral 1 only makes the example file name concrete.
                souborSKanálem.Inlines.Add($"{Kanál.PrefixSouboru}1{Kanál.PříponaSouboru}");
            }
            private void Konec(object sender, RoutedEventArgs e) => Close();
        }
    }
