    /*
     * About window, owned by the main window, whose hyperlinks open their target address in an
     * external process when clicked.
     */
    using System.Diagnostics;
    using System.Windows;
    using System.Windows.Documents;

    namespace RSS_čtečka.Okna
    {
        public partial class OProgramu : Window
        {
            public OProgramu()
            {
                InitializeComponent();
                Owner = Application.Current.MainWindow;
            }
            private void Konec(object sender, RoutedEventArgs e) => Close();
            private void OtevřeníOdkazu(object sender, RoutedEventArgs e)
            {
                // Only Hyperlink senders are handled; any other sender is ignored.
                if (sender != null && sender is Hyperlink hyperlink) Process.Start(hyperlink.NavigateUri.AbsoluteUri);
            }
        }
    }
