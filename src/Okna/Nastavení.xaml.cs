    /*
     * Settings dialog that enables its save button only while the refresh interval, the timeout
     * and the optional old-item age all hold valid numbers; the check runs once the window has
     * loaded.
     */
    using System;
    using System.Windows;
    using System.Windows.Controls;

    namespace RSS_čtečka.Okna
    {
        public partial class Nastavení : Window
        {
            public Nastavení()
            {
                InitializeComponent();
                // The dialog is owned by the main window, so it stays above it.
                Owner = Application.Current.MainWindow;
                Loaded += ZkontrolujFormulář;
            }
            private void ZkontrolujFormulář(object sender, EventArgs e)
            {
                // Before loading the check does nothing and the save button keeps its state.
                if (!IsLoaded) return;
                tlačítkoUložit.IsEnabled = false;
                // An empty, non-numeric or above-255 value fails parsing and keeps saving
                // disabled.
                if (!byte.TryParse(kanály_intervalHod.Text, out byte hod)
                    || !byte.TryParse(kanály_intervalMin.Text, out byte min)
                    || !byte.TryParse(kanály_timeout.Text, out byte timeOut)) return;
                if (hod > 4 || min > 59) return;
                // The interval must reach five minutes: 0 h 4 min fails, 0 h 5 min and 1 h 0 min
                // pass.
                if (min < 5 && hod < 1) return;
                if (timeOut < 5) return;
                if (kanály_mazatStaréPoložky.IsChecked == true)
                {
                    // The old-item age is checked only when deletion is ticked.
                    if (!short.TryParse(kanály_časStaréPoložky.Text, out short čas)) return;
                    if (čas < 1 || čas > 999) return;
                }
                tlačítkoUložit.IsEnabled = true;
            }
            public bool ZkontrolujFormulář()
            {
                ZkontrolujFormulář(null, null);
                return tlačítkoUložit.IsEnabled;
            }
            private void Konec(object sender, RoutedEventArgs e) => Close();
        }
    }
