    /*
     * Dialog for editing a channel that enables its save button only when the name is not blank,
     * the address is an absolute URI and, if old items are to be deleted, their age lies between 1
     * and 999.
     */
    using System;
    using System.Windows;
    using System.Windows.Controls;

    namespace RSS_čtečka.Okna
    {
        public partial class UpravitKanál : Window
        {
            public UpravitKanál()
            {
                InitializeComponent();
                Owner = Application.Current.MainWindow;
                jménoKanálu.Focus();
                Loaded += ZkontrolujFormulář;
            }

            private void ZkontrolujFormulář(object sender, EventArgs e)
            {
                // Before the window has loaded the check does nothing, so the button keeps its
                // current state.
                if (!IsLoaded) return;
                string adresa = adresaKanálu.Text;
                tlačítkoUpravit.IsEnabled = false;
                // A name of only whitespace counts as blank.
                if (string.IsNullOrWhiteSpace(jménoKanálu.Text)
                    || !Uri.IsWellFormedUriString(adresa, UriKind.Absolute)) return;
                if (staréPoložky.IsChecked == true)
                {
                    // Non-numeric text or a value outside the short range fails parsing before the
                    // range test.
                    if (!short.TryParse(časStaréPoložky.Text, out short čas)) return;
                    if (čas < 1 || čas > 999) return;
                }
                tlačítkoUpravit.IsEnabled = true;
            }
            /// <summary>
            /// Reruns the check and reports whether saving is allowed; before loading it returns
            /// the button's existing state.
            /// </summary>
            public bool ZkontrolujFormulář()
            {
                ZkontrolujFormulář(null, null);
                return tlačítkoUpravit.IsEnabled;
            }

            private void Konec(object sender, RoutedEventArgs e) => Close();
        }
    }
