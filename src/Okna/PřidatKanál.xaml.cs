    /*
     * Dialog for adding a channel that enables its add button only while the address box holds a
     * well-formed absolute URI.
     */
    using System;
    using System.Windows;

    namespace RSS_čtečka.Okna
    {
        public partial class PřidatKanál : Window
        {
            public PřidatKanál()
            {
                InitializeComponent();
                Owner = Application.Current.MainWindow;
                adresaKanálu.Focus();
                Loaded += PoNačtení;
            }
            private void PoNačtení(object sender, RoutedEventArgs e)
            {
                // The check runs once for the initial text and is then attached to TextChanged, so
                // every edit rechecks the address.
                ZkontrolujFormulář(null, null);
                adresaKanálu.TextChanged += ZkontrolujFormulář;
            }
            private void ZkontrolujFormulář(object sender, EventArgs e)
            {
                // A relative address such as feed.xml fails this check.
                tlačítkoPřidat.IsEnabled = Uri.IsWellFormedUriString(adresaKanálu.Text, UriKind.Absolute);
            }
            /// <summary>
            /// Callers can rerun the check and read whether adding is allowed.
            /// </summary>
            public bool ZkontrolujFormulář()
            {
                ZkontrolujFormulář(null, null);
                return tlačítkoPřidat.IsEnabled;
            }
            private void Zavřít(object sender, RoutedEventArgs e) => Close();
        }
    }
