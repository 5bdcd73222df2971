/*
 * Main window of a feed reader. The constructor first moves old data from the program folder into
 * the per-user data folder, then loads the settings and the saved feeds from there, and wires
 * shortcuts, timers and the tray icon. After that it either fills the grids at once or first runs
 * a download sync whose window, once closed, reloads everything. UI handlers change feeds and item
 * states in memory, persist them through Ulož, and push an Úprava entry that records how to
 * reverse the change. ProveďÚpravu applies an entry and returns its inverse, so Zpět and Vpřed
 * move entries between the two stacks. Feed refreshes, favicon loads and version checks run on
 * BackgroundWorker threads, and boolean flags stop a second refresh or check from starting while
 * one is running.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media.Animation;
using System.Windows.Input;
using System.Windows.Navigation;
using System.Windows.Threading;
using System.Web;
using System.Diagnostics;
using System.Net.NetworkInformation;
using System.Reflection;
using System.Threading;
using System.Linq;
using System.IO;
using System.Windows.Interop;
using System.Runtime.InteropServices;
using Knihovny;
using RSS_čtečka.Třídy;
using Forms = System.Windows.Forms;
using Drawing = System.Drawing;

namespace RSS_čtečka.Okna
{
    public partial class HlavníOkno : Window
    {
        /// <summary>
        /// Dialog references are created anew each time a dialog opens and are set back to null
        /// after a successful submit. The Return-key lambdas and button handlers read these fields,
        /// so a field must be assigned before its dialog is shown.
        /// </summary>
        PřidatKanál oknoPřidatKanál;
        UpravitKanál oknoUpravitKanál;
        Vyhledávání oknoVyhledávání;
        Nastavení oknoNastavení;
        Synchronizace oknoSynchronizace;

        /// <summary>
        /// Current settings object. NačtiData loads it and undoing a settings change replaces it
        /// outright, so other code must read the field each time and never keep its own copy.
        /// </summary>
        Třídy.Nastavení nastavení;
        /// <summary>
        /// In-memory feed list. tabulkaKanálů.Items holds the same objects, so every add or remove
        /// has to be done in both places, as the delete and undo helpers do.
        /// </summary>
        List<Kanál> kanály = new List<Kanál>();
        /// <summary>
        /// Last window state that was not Minimized. ZobrazOkno restores it when the window comes
        /// back from the tray.
        /// </summary>
        WindowState předchozíStatus;

        /// <summary>
        /// Auto-refresh timer. Its Tick calls AktualizovatVšechnyKanály with the timer as sender,
        /// which marks the run as not user-initiated. Its interval is built from the hour and
        /// minute settings.
        /// </summary>
        DispatcherTimer časovač = new DispatcherTimer();
        /// <summary>
        /// Debounce timer for saving settings. Each resize or splitter move restarts it, so the
        /// settings are written only once the changes stop for its interval.
        /// </summary>
        DispatcherTimer časovačUložení = new DispatcherTimer();
        /// <summary>
        /// Worker of the refresh in progress. It is null when no refresh is running, and
        /// ZrušitAktualizaciKanálů checks it before cancelling.
        /// </summary>
        BackgroundWorker aktualizačníVlákno = null;

        /// <summary>
        /// Tray icon from Windows Forms. It is made visible only once the main UI has been filled.
        /// </summary>
        Forms.NotifyIcon notifikace = new Forms.NotifyIcon();

        /// <summary>
        /// Undo and redo stacks. Each entry holds the data needed to reverse one action, and every
        /// new user action clears the redo stack so that redo never replays over a changed state.
        /// </summary>
        Stack<Úprava> úpravyZpět = new Stack<Úprava>();
        Stack<Úprava> úpravyVpřed = new Stack<Úprava>();

        /// <summary>
        /// lzeAktualizovatKanály is false while a feed refresh runs.
        /// </summary>
        bool lzeAktualizovatKanály = true;
        /// <summary>
        /// lzeZjistitAktualizace is false while a manual version check runs.
        /// </summary>
        bool lzeZjistitAktualizace = true;
        /// <summary>
        /// lzeZobrazitPoložky is turned off briefly by the search so that clearing the feed
        /// selection does not refill the item list through VýběrKanálu.
        /// </summary>
        bool lzeZobrazitPoložky = true;
        /// <summary>
        /// kanálAktivovaný and položkaAktivovaná record whether keyboard focus sat in a grid cell
        /// just before an Items.Refresh. The focus-lost handlers use them to put focus back.
        /// </summary>
        bool kanálAktivovaný = false;
        bool položkaAktivovaná = false;

        /// <summary>
        /// Program metadata used by the version check and the About dialog. The byte array is read
        /// as three version parts by index 0, 1 and 2.
        /// </summary>
        Knihovny.Program informaceOProgramu = new Knihovny.Program("RssCtecka", new byte[] { 1, 3, 1 }, "https://fenvazo.example/app_versions/program_RssCtecka.xml");

        public HlavníOkno()
        {
            try
            {
                // When the application is already shutting down, all initialisation is skipped and
                // the window stays empty.
                if (App.ProbíháVypnutí)
                    return;

                InitializeComponent();

                // Migration must run before loading, so that NačtiData finds the settings and feed
                // files in the per-user data folder.
                PřeveďData();
                NačtiData();

                // Gestures, timers and the tray icon have to exist before SpusťFunkce enables the
                // timer or a refresh writes to the status bar.
                InicializujProměnné();
                ZaregistrujUdálosti();

                // Without sync, the grids are filled and the start-up features run at once, with
                // přiSpuštění true so that the saved window size and layout are applied.
                if (!nastavení.Synchronizace_Synchronizovat)
                {
                    PředejDataUiPrvkům(true);
                    SpusťFunkce(true);

                    notifikace.Visible = true;
                }
                else
                {
                    // With sync, the window is hidden and the download window is shown without
                    // blocking. The grids are filled only when that window closes, through
                    // ZpracováníSynchronizace, and because dialog is false it receives přiSpuštění
                    // = true.
                    SkryjOkno();
                    ProveďSynchronizaci_Download();

                    // The sync window is minimised under the same start-minimised rule used
                    // elsewhere: the auto-start option with exactly the single argument
                    // "/autostart", or the normal-start option with no arguments.
                    if (oknoSynchronizace != null && ((nastavení.Start_MiniAutoStart && App.Args.Length == 1 && App.Args[0] == "/autostart") || (nastavení.Start_MiniNormalStart && App.Args.Length == 0)))
                        oknoSynchronizace.WindowState = WindowState.Minimized;
                }
            }
            catch (Exception ex)
            {
                // Only the exception message reaches ZpracováníVýjimky, so the stack trace is lost
                // here and in every other catch block of this class.
                StatickéMetody.ZpracováníVýjimky(ex.Message);
            }
        }

        #region Obsluha událostí z UI

        /// <summary>
        /// Event adapter for the menu and command: it opens the add dialog with an empty address.
        /// </summary>
        void PřidatKanál(object sender, EventArgs e)
        {
            PřidatKanál(null);
        }

        /// <summary>
        /// Opens the modal add dialog, prefilled with the given address (null from the menu,
        /// clipboard text from VložitKanál). Return submits only when ZkontrolujFormulář passes,
        /// and Escape closes the dialog. The button and Return share one submit handler, and
        /// ShowDialog blocks until the dialog closes.
        /// </summary>
        void PřidatKanál(string url = null)
        {
            try
            {
                oknoPřidatKanál = new PřidatKanál();
                oknoPřidatKanál.adresaKanálu.Text = url;

                oknoPřidatKanál.PreviewKeyDown += (x, y) => 
                {
                    if (y.Key == Key.Return && oknoPřidatKanál.ZkontrolujFormulář())
                        ZpracováníOknaPřidatKanál(null, null);
                    else if (y.Key == Key.Escape)
                        oknoPřidatKanál.Close();
                };
                oknoPřidatKanál.tlačítkoPřidat.Click += new RoutedEventHandler(ZpracováníOknaPřidatKanál);
                oknoPřidatKanál.ShowDialog();
            }
            catch (Exception ex)
            {
                StatickéMetody.ZpracováníVýjimky(ex.Message);
            }
        }

        /// <summary>
        /// Submit handler for the add dialog. It builds the feed, loads it on a background worker
        /// and, when loading finishes, adds it to the list, saves it, selects it and records an
        /// undo entry.
        /// </summary>
        void ZpracováníOknaPřidatKanál(object sender, RoutedEventArgs e)
        {
            try
            {
                if (oknoPřidatKanál.ZkontrolujFormulář())
                {
                    string adresa = oknoPřidatKanál.adresaKanálu.Text;
                    if (!Regex.IsMatch(adresa, "^https?://"))
                        adresa = "http://" + adresa;

                    Kanál kanál = new Kanál(adresa);
                    // A new feed takes the default maximum age of old items from the settings.
                    kanál.ČasStaréPoložky = nastavení.Kanály_ČasStaréPoložky;

                    BackgroundWorker vlákno = new BackgroundWorker();
                    vlákno.DoWork += (x, y) =>
                    {
                        // The status text is written through the dispatcher because this lambda
                        // runs on a worker thread.
                        ZapišDoStavovéhoŘádku("Připojuji se k serveru " + adresa, false, true);
                        // Default values are set first, because the status message further down
                        // uses the feed's title.
                        kanál.NasatavVýchozíHodnoty();
                        // The favicon loads on a nested worker in parallel with the items. Its
                        // completion handler refreshes the feed grid through Dispatcher.Invoke at
                        // Render priority.
                        BackgroundWorker vlákno2 = new BackgroundWorker();
                        vlákno2.DoWork += (a, b) => kanál.NačtiFavicon();
                        vlákno2.RunWorkerCompleted += (a, b) => 
                        { 
                            Dispatcher.Invoke(new Action(() => { AktualizujSeznamKanálů(); }), System.Windows.Threading.DispatcherPriority.Render); 
                        };
                        vlákno2.RunWorkerAsync();
                        ZapišDoStavovéhoŘádku("Načítám položky kanálu " + kanál.Titulek, false, true);
                        // Uses the timeout from the settings. An exception here ends DoWork and
                        // appears as y.Error in the completion handler.
                        kanál.NačtiPoložky(nastavení.Kanály_Timeout);
                    };
                    // The completion handler runs on the UI thread, because the worker was started
                    // from that thread. The feed is added and saved even when loading failed; the
                    // error text then stays in the status line for three seconds.
                    vlákno.RunWorkerCompleted += (x, y) =>
                    {
                        kanály.Add(kanál);
                        this.Ulož(kanál);
                        VypišKanál(kanál);
                        VyberKanál(kanál);

                        List<Kanál> přidanéKanály = new List<Kanál>();
                        přidanéKanály.Add(kanál);
                        // The inverse of an add is a delete, so the undo entry is of type
                        // SmazáníKanálů and holds a one-item list.
                        úpravyZpět.Push(new Úprava("přidání kanálu", AkceÚpravy.SmazáníKanálů, přidanéKanály));
                        úpravyVpřed.Clear();

                        if (y.Error != null)
                            this.ZapišDoStavovéhoŘádku(y.Error.Message, true, false);
                        else
                            this.ZapišDoStavovéhoŘádku(false);

                        // Opens the edit dialog for the feed just selected by VyberKanál, so the
                        // user can adjust its title or settings right after adding it.
                        this.UpravitKanál(null, null);
                    };
                    vlákno.RunWorkerAsync();

                    // The add dialog closes right after the load starts, without waiting for the
                    // background work.
                    oknoPřidatKanál.Close();
                    oknoPřidatKanál = null;
                }
            }
            catch (Exception ex)
            {
                StatickéMetody.ZpracováníVýjimky(ex.Message);
            }
        }

        /// <summary>
        /// Opens the edit dialog for the last selected feed and prefills it. The maximum item age
        /// is split into a number and a unit, and only the days and hours parts are considered.
        /// </summary>
        void UpravitKanál(object sender, EventArgs e)
        {
            try
            {
                if (tabulkaKanálů.SelectedItems.Count > 0)
                {
                    Kanál vybranýKanál = tabulkaKanálů.SelectedItems[tabulkaKanálů.SelectedItems.Count - 1] as Kanál;

                    oknoUpravitKanál = new UpravitKanál();
                    oknoUpravitKanál.PreviewKeyDown += (x, y) =>
                    {
                        if (y.Key == Key.Return && oknoUpravitKanál.ZkontrolujFormulář())
                            ZpracováníOknaUpravitKanál(null, null);
                        else if (y.Key == Key.Escape)
                            oknoUpravitKanál.Close();
                    };
                    oknoUpravitKanál.jménoKanálu.Text = vybranýKanál.Titulek;
                    oknoUpravitKanál.adresaKanálu.Text = vybranýKanál.Adresa;

                    // The old-items checkbox starts checked and is cleared only when both days and
                    // hours are zero.
                    oknoUpravitKanál.staréPoložky.IsChecked = true;
                    // A mixed value is converted to hours: 1 day and 6 hours gives "30" with unit
                    // index 0 (hours). Exactly 3 days gives "3" and leaves the unit combo at the
                    // dialog's own default. Exactly 12 hours gives "12" with unit index 0.
                    if (vybranýKanál.ČasStaréPoložky.Days > 0 && vybranýKanál.ČasStaréPoložky.Hours > 0)
                    {
                        oknoUpravitKanál.časStaréPoložky.Text = (vybranýKanál.ČasStaréPoložky.Days * 24 + vybranýKanál.ČasStaréPoložky.Hours).ToString();
                        oknoUpravitKanál.jednotky.SelectedIndex = 0;
                    }
                    else if (vybranýKanál.ČasStaréPoložky.Days > 0)
                        oknoUpravitKanál.časStaréPoložky.Text = vybranýKanál.ČasStaréPoložky.Days.ToString();
                    else if (vybranýKanál.ČasStaréPoložky.Hours > 0)
                    {
                        oknoUpravitKanál.časStaréPoložky.Text = vybranýKanál.ČasStaréPoložky.Hours.ToString();
                        oknoUpravitKanál.jednotky.SelectedIndex = 0;
                    }
                    else
                        oknoUpravitKanál.staréPoložky.IsChecked = false;

                    oknoUpravitKanál.tlačítkoUpravit.Click += new RoutedEventHandler(ZpracováníOknaUpravitKanál);
                    oknoUpravitKanál.ShowDialog();
                }
            }
            catch (Exception ex)
            {
                StatickéMetody.ZpracováníVýjimky(ex.Message);
            }
        }

        /// <summary>
        /// Submit handler for the edit dialog. For each field that changed it stores the previous
        /// value under that field's name, with the feed under "Kanál". An undo entry is pushed and
        /// the feed saved only if something changed.
        /// </summary>
        void ZpracováníOknaUpravitKanál(object sender, RoutedEventArgs e)
        {
            try
            {
                if (oknoUpravitKanál.ZkontrolujFormulář())
                {
                    Kanál kanál = tabulkaKanálů.SelectedItems[tabulkaKanálů.SelectedItems.Count - 1] as Kanál;
                    bool uložit = false;
                    Dictionary<string, object> data = new Dictionary<string, object>();
                    data.Add("Kanál", kanál);

                    // A title change refreshes both grids, because item rows show their feed's
                    // title.
                    if (kanál.Titulek != oknoUpravitKanál.jménoKanálu.Text)
                    {
                        uložit = true;
                        data.Add("Titulek", kanál.Titulek);

                        kanál.Titulek = oknoUpravitKanál.jménoKanálu.Text;
                        AktualizujSeznamPoložek();
                        AktualizujSeznamKanálů();
                    }
                    if (kanál.Adresa != oknoUpravitKanál.adresaKanálu.Text)
                    {
                        uložit = true;
                        string adresa = oknoUpravitKanál.adresaKanálu.Text;
                        // The address is normalised the same way as when adding a feed. The
                        // favicon is then reloaded in the background, because it depends on the
                        // address.
                        if (!Regex.IsMatch(adresa, "^https?://"))
                            adresa = "http://" + adresa;
                        data.Add("Adresa", kanál.Adresa);

                        kanál.Adresa = adresa;
                        BackgroundWorker vlákno = new BackgroundWorker();
                        vlákno.DoWork += (x, y) => kanál.NačtiFavicon();
                        vlákno.RunWorkerCompleted += (x, y) => AktualizujSeznamKanálů();
                        vlákno.RunWorkerAsync();
                    }
                    if (oknoUpravitKanál.staréPoložky.IsChecked == true)
                    {
                        TimeSpan čas;
                        // int.Parse throws on text that is not a number, and the catch block below
                        // handles that case.
                        int hodnota = int.Parse(oknoUpravitKanál.časStaréPoložky.Text);

                        // Unit index 0 means hours and any other index means days: "48" with index
                        // 0 gives TimeSpan(48,0,0), which is 2 days, and "2" with index 1 gives
                        // the same value.
                        if (oknoUpravitKanál.jednotky.SelectedIndex == 0)
                            čas = new TimeSpan(hodnota, 0, 0);
                        else
                            čas = new TimeSpan(hodnota, 0, 0, 0);

                        if (!kanál.ČasStaréPoložky.Equals(čas))
                        {
                            uložit = true;
                            data.Add("ČasStaréPoložky", kanál.ČasStaréPoložky);

                            kanál.ČasStaréPoložky = čas;
                            // Items that the new limit removes are stored under "SmazanéPoložky",
                            // so that undo can add them back.
                            data.Add("SmazanéPoložky", kanál.SmažStaréPoložky());

                            AktualizujSeznamKanálů();
                            VyberKanál(kanál);
                        }
                    }
                    else if (!kanál.ČasStaréPoložky.Equals(new TimeSpan()))
                    {
                        uložit = true;
                        data.Add("ČasStaréPoložky", kanál.ČasStaréPoložky);

                        kanál.ČasStaréPoložky = new TimeSpan();
                    }

                    if (uložit)
                    {
                        úpravyZpět.Push(new Úprava("úprava kanálu", AkceÚpravy.ÚpravaKanálu, data));
                        úpravyVpřed.Clear();

                        Ulož(kanál);
                    }

                    oknoUpravitKanál.Close();
                    oknoUpravitKanál = null;
                }
            }
            catch (Exception ex)
            {
                StatickéMetody.ZpracováníVýjimky(ex.Message);
            }

        }

        /// <summary>
        /// Shows details of the last selected feed. The details are fetched on a worker while the
        /// modal dialog is open; the UI thread keeps pumping messages, so the completion handler
        /// can run during ShowDialog. The result is passed on only if the dialog is still visible.
        /// </summary>
        void ZobrazitInformaceOKanálu(object sender, RoutedEventArgs e)
        {
            try
            {
                if (tabulkaKanálů.SelectedItems.Count > 0)
                {
                    Kanál vybranýKanál = tabulkaKanálů.SelectedItems[tabulkaKanálů.SelectedItems.Count - 1] as Kanál;
                    Třídy.InformaceOKanálu informace = default(Třídy.InformaceOKanálu);

                    InformaceOKanálu okno = new InformaceOKanálu();
                    okno.PreviewKeyDown += (x, y) => 
                    {
                        if (y.Key == Key.Escape)
                            okno.Close();
                    };

                    BackgroundWorker vlákno = new BackgroundWorker();
                    vlákno.DoWork += (x, y) => informace = vybranýKanál.ZjistiInformaceOKanálu();
                    vlákno.RunWorkerCompleted += (x, y) => 
                    {
                        if (okno.IsVisible)
                            okno.NačtiData(informace);
                    };
                    vlákno.RunWorkerAsync();

                    okno.ShowDialog();
                }
            }
            catch (Exception ex)
            {
                StatickéMetody.ZpracováníVýjimky(ex.Message);
            }
        }

        /// <summary>
        /// Adds the feed to the grid only if it is not already there, so re-adding during undo does
        /// not create duplicate rows.
        /// </summary>
        void VypišKanál(Kanál kanál)
        {
            if (!tabulkaKanálů.Items.Contains(kanál))
            {
                tabulkaKanálů.Items.Add(kanál);
                AktualizujSeznamKanálů();
            }
        }

        /// <summary>
        /// Replaces the selection with exactly this feed, which raises VýběrKanálu and refills the
        /// item list.
        /// </summary>
        void VyberKanál(Kanál kanál)
        {
            tabulkaKanálů.SelectedItems.Clear();
            tabulkaKanálů.SelectedItems.Add(kanál);
        }

        /// <summary>
        /// Rebuilds the item list from every selected feed. The sender and args are not used, and
        /// many methods call it with nulls just to refresh the list. With no feed selected it shows
        /// all items instead. While lzeZobrazitPoložky is false it does nothing.
        /// </summary>
        void VýběrKanálu(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                if (tabulkaKanálů.SelectedItems.Count > 0 && lzeZobrazitPoložky)
                {
                    // The selected item is remembered before clearing, so the selection can be
                    // restored if the item is still listed afterwards.
                    object prvník = tabulkaPoložek.SelectedItem;
                    tabulkaPoložek.Items.Clear();

                    List<Položka> položky = new List<Položka>();
                    foreach (Kanál kanál in tabulkaKanálů.SelectedItems)
                        foreach (KeyValuePair<string, Položka> pár in kanál.Položky)
                            if (pár.Value.Stav != StavPoložky.Skryto || skrytéPoložky.IsChecked)
                                položky.Add(pár.Value);

                    // Items are sorted by the numeric order of their state enum, then newest
                    // first. The Contains check keeps an item from being added twice.
                    foreach (Položka položka in položky.OrderBy(p => p.Stav).ThenByDescending(p => p.Datum))
                        if (!tabulkaPoložek.Items.Contains(položka))
                            tabulkaPoložek.Items.Add(položka);
                    
                    if (tabulkaPoložek.Items.Contains(prvník))
                    {
                        tabulkaPoložek.SelectedItem = prvník;
                        tabulkaPoložek.ScrollIntoView(prvník);
                    }
                }
                else if (lzeZobrazitPoložky)
                {
                    ZobrazitVšechnyPoložky(null, null);
                }
            }
            catch (Exception ex)
            {
                StatickéMetody.ZpracováníVýjimky(ex.Message);
            }
        }

        /// <summary>
        /// Pastes a feed address: the add dialog opens only when the clipboard text is a
        /// well-formed absolute URI, and nothing happens otherwise.
        /// </summary>
        void VložitKanál(object sender, EventArgs e)
        {
            try
            {
                string text = Clipboard.GetText();
                if (Uri.IsWellFormedUriString(text, UriKind.Absolute))
                    PřidatKanál(text);
            }
            catch (Exception ex)
            {
                StatickéMetody.ZpracováníVýjimky(ex.Message);
            }
        }

        /// <summary>
        /// Records whether the focused element is a feed grid cell. It is called just before
        /// Items.Refresh, which can take focus away from the grid.
        /// </summary>
        void NastavAktivovanýKanál()
        {
            kanálAktivovaný = Keyboard.FocusedElement is DataGridCell && (Keyboard.FocusedElement as DataGridCell).DataContext is Kanál;
        }

        /// <summary>
        /// Re-reads the bound values of every feed row, for example unread counts and favicons, and
        /// scrolls the selected row back into view.
        /// </summary>
        void AktualizujSeznamKanálů()
        {
            NastavAktivovanýKanál();

            tabulkaKanálů.Items.Refresh();
            if (tabulkaKanálů.SelectedItem != null)
                tabulkaKanálů.ScrollIntoView(tabulkaKanálů.SelectedItem);
        }

        /// <summary>
        /// If focus sat in a feed cell before a refresh and then moved somewhere other than a grid
        /// cell, it is put back on the current cell once. The flag is then cleared so that later,
        /// deliberate focus moves are not undone.
        /// </summary>
        void KanálZtratilFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if (kanálAktivovaný && !(e.NewFocus is DataGridCell))
            {
                DataGridCell buňka = this.BuňkaZeSelectedItem(tabulkaKanálů);
                if (buňka != null)
                    buňka.Focus();
                kanálAktivovaný = false;
            }
        }

        /// <summary>
        /// Shows the selected item in the embedded browser. The page is HTML built here: title,
        /// optional author, date, categories, feed name, description and a link to the original.
        /// Opening an unread or updated item marks it as read.
        /// </summary>
        private void VýběrPoložky(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                Položka položka = tabulkaPoložek.SelectedItem as Položka;

                if (položka != null)
                {
                    // Title, author, category texts and addresses are HTML-encoded. The
                    // description is appended as markup, so its own HTML is rendered.
                    string html = "<h1>" + HttpUtility.HtmlEncode(položka.Titulek) + "</h1>\n";
                    if (!String.IsNullOrEmpty(položka.Autor))
                        html += "<div><b>Autor:</b> " + HttpUtility.HtmlEncode(položka.Autor) + "</div>\n";
                    // The date format is day.month.year hour:minute, with no zero padding on day,
                    // month or hour.
                    html += "<div><b>Datum:</b> " + položka.Datum.ToString("d.M.yyyy H:mm") + "</div>\n";
                    if (položka.Kategorie.Count > 0)
                    {
                        // The "Kategorie:" label is written only when the first category with a
                        // non-empty description appears, and the closing div only if at least one
                        // was written. Categories with an empty description are skipped.
                        bool poprvé = true;
                        foreach (Kategorie kat in položka.Kategorie)
                        {
                            if (!String.IsNullOrEmpty(kat.Popis))
                            {
                                if (poprvé)
                                {
                                    html += "<div><b>Kategorie:</b> ";
                                    poprvé = false;
                                }
                                else
                                    html += ", ";

                                if (!String.IsNullOrEmpty(kat.Adresa))
                                    html += "<a href=\"" + HttpUtility.HtmlEncode(kat.Adresa) + "\">" + HttpUtility.HtmlEncode(kat.Popis) + "</a>";
                                else
                                    html += HttpUtility.HtmlEncode(kat.Popis);
                            }
                        }
                        if (!poprvé)
                            html += "</div>\n";
                    }
                    html += "<div><b>Kanál:</b> " + HttpUtility.HtmlEncode(položka.Kanál.Titulek) + "</div>\n";
                    html += "<br>\n";
                    html += "<p>\n";
                    html += položka.Popis + "\n";
                    html += "<div style=\"clear: both;\"></div>\n";
                    html += "</p>\n";
                    if (!String.IsNullOrEmpty(položka.Adresa))
                        html += "<div align=\"right\"><a href=\"" + HttpUtility.HtmlEncode(položka.Adresa) + "\">Zobrazit původní položku</a></div>\n";

                    Uri adresaKanálu = new Uri(new Uri(položka.Kanál.Adresa, UriKind.Absolute), "./");
                    string text = StatickéMetody.FormátujHTMLText(html, adresaKanálu);
                    popis.NavigateToString(text);

                    // Only unread or updated items change here. The new state is saved with the
                    // feed and both grids are refreshed, but no undo entry is pushed.
                    if (položka.Stav == StavPoložky.Nepřečteno || položka.Stav == StavPoložky.Upraveno)
                    {
                        položka.Stav = StavPoložky.Přečteno;
                        this.Ulož(položka.Kanál);
                        this.AktualizujSeznamKanálů();
                        this.AktualizujSeznamPoložek();
                    }
                }
                else
                {
                    // With nothing selected, the browser shows the page from the parameterless
                    // FormátujHTMLText overload.
                    popis.NavigateToString(StatickéMetody.FormátujHTMLText());
                }
            }
            catch (Exception ex)
            {
                StatickéMetody.ZpracováníVýjimky(ex.Message);
            }
        }

        /// <summary>
        /// Right-clicking a row first makes that row the selected item, so the menu commands act on
        /// it, then opens the "nabídkaPoložky" menu unless it is already open.
        /// </summary>
        void ZobrazMenu(object sender, MouseButtonEventArgs e)
        {
            try
            {
                tabulkaPoložek.SelectedItem = (sender as DataGridRow).Item;
                ContextMenu kontext = tabulkaPoložek.FindResource("nabídkaPoložky") as ContextMenu;
                if (kontext.IsOpen == false)
                    kontext.IsOpen = true;
            }
            catch (Exception ex)
            {
                StatickéMetody.ZpracováníVýjimky(ex.Message);
            }
        }

        /// <summary>
        /// Return in the item grid opens the item's link. Setting Handled stops the grid from also
        /// moving to the next row.
        /// </summary>
        void OtevřiOdkaz(object sender, KeyEventArgs e)
        {
            try
            {
                if (e.Key == Key.Return)
                {
                    OtevřiOdkaz(sender, new RoutedEventArgs());
                    e.Handled = true;
                }
            }
            catch (Exception ex)
            {
                StatickéMetody.ZpracováníVýjimky(ex.Message);
            }
        }

        /// <summary>
        /// Opens the item's address with the shell, and only when it is an absolute, well-formed
        /// URI that JeWebováAdresa accepts.
        /// </summary>
        void OtevřiOdkaz(object sender, RoutedEventArgs e)
        {
            try
            {
                Položka položka = tabulkaPoložek.SelectedItem as Položka;
                if (položka != null && Uri.IsWellFormedUriString(položka.Adresa, UriKind.Absolute) && StatickéMetody.JeWebováAdresa(položka.Adresa))
                    Process.Start(položka.Adresa);
            }
            catch (Exception ex)
            {
                StatickéMetody.ZpracováníVýjimky(ex.Message);
            }
        }

        /// <summary>
        /// Handles navigation inside the preview browser. Every navigation with a URI is cancelled,
        /// and web addresses are opened outside with the shell instead. Navigations with a null
        /// URI, such as those raised by NavigateToString, are let through so that the preview can
        /// load.
        /// </summary>
        void OtevřiOdkaz(object sender, NavigatingCancelEventArgs e)
        {
            try
            {
                if (e.Uri != null)
                {
                    if (StatickéMetody.JeWebováAdresa(e.Uri.AbsoluteUri))
                        Process.Start(e.Uri.AbsoluteUri);
                    e.Cancel = true;
                }
            }
            catch (Exception ex)
            {
                StatickéMetody.ZpracováníVýjimky(ex.Message);
            }
        }

        /// <summary>
        /// Copies the item's address only if it is a well-formed absolute URI, and does nothing
        /// otherwise.
        /// </summary>
        void ZkopírujAdresuPoložky(object sender, RoutedEventArgs e)
        {
            try
            {
                Položka položka = tabulkaPoložek.SelectedItem as Položka;
                if (položka != null && Uri.IsWellFormedUriString(položka.Adresa, UriKind.Absolute))
                    Clipboard.SetText(položka.Adresa);
            }
            catch (Exception ex)
            {
                StatickéMetody.ZpracováníVýjimky(ex.Message);
            }
        }

        /// <summary>
        /// Suppresses a cell's tooltip when the text fits. For example, a cell 120 wide with
        /// padding 2 and 2 leaves 116, so a text 100 wide with no margins sets Handled and shows no
        /// tooltip, while text 130 wide shows it. The cell content must be a TextBlock, or the cast
        /// throws into the catch block.
        /// </summary>
        void OtevíráníToolTipu(object sender, ToolTipEventArgs e)
        {
            try
            {
                DataGridCell buňka = (DataGridCell)sender;
                TextBlock obsah = (TextBlock)buňka.Content;

                double šířkaBuňky = buňka.ActualWidth - buňka.Padding.Left - buňka.Padding.Right;
                double šířkaObsahu = obsah.ActualWidth + obsah.Margin.Left + obsah.Margin.Right;

                e.Handled = šířkaObsahu <= šířkaBuňky;
            }
            catch (Exception ex)
            {
                StatickéMetody.ZpracováníVýjimky(ex.Message);
            }
        }

        /// <summary>
        /// Finds the DataGridCell of the grid's current cell by taking the parent of its generated
        /// content. It returns null when no content exists for that cell, for example when the row
        /// is not realised.
        /// </summary>
        DataGridCell BuňkaZeSelectedItem(DataGrid datagrid)
        {
            DataGridCellInfo info = datagrid.CurrentCell;
            FrameworkElement content = info.Column.GetCellContent(info.Item) as FrameworkElement;

            if (content != null)
                return (DataGridCell)content.Parent;

            return null;
        }

        /// <summary>
        /// Same check as NastavAktivovanýKanál, but for the item grid.
        /// </summary>
        void NastavAktivovanouPoložku()
        {
            položkaAktivovaná = Keyboard.FocusedElement is DataGridCell && (Keyboard.FocusedElement as DataGridCell).DataContext is Položka;
        }

        /// <summary>
        /// Refreshes item rows, for example after a state change, and keeps the selected item in
        /// view.
        /// </summary>
        void AktualizujSeznamPoložek()
        {
            NastavAktivovanouPoložku();

            tabulkaPoložek.Items.Refresh();
            if (tabulkaPoložek.SelectedItem != null)
                tabulkaPoložek.ScrollIntoView(tabulkaPoložek.SelectedItem);
        }

        /// <summary>
        /// Item-grid counterpart of KanálZtratilFocus: it puts focus back on the current cell once
        /// after a refresh.
        /// </summary>
        void PoložkaZtratilaFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if (položkaAktivovaná && !(e.NewFocus is DataGridCell))
            {
                DataGridCell buňka = this.BuňkaZeSelectedItem(tabulkaPoložek);
                if (buňka != null)
                    buňka.Focus();
                položkaAktivovaná = false;
            }
        }

        /// <summary>
        /// Space toggles the selection of the focused row. Handled stops the key from being
        /// processed further.
        /// </summary>
        void OdznačPoložku(object sender, KeyEventArgs e)
        {
            DataGridRow řádek = (DataGridRow)sender;

            if (e.Key == Key.Space && řádek.IsKeyboardFocusWithin)
            {
                řádek.IsSelected = !řádek.IsSelected;
                e.Handled = true;
            }
        }

        /// <summary>
        /// Manual version check. The flag blocks a second check until the worker finishes, and the
        /// status line is cleared directly because this runs on the UI thread.
        /// </summary>
        void AdaptérZkontrolovatAktualizace(object sender, EventArgs e)
        {
            if (lzeZjistitAktualizace)
            {
                ZapišDoStavovéhoŘádku("", false, false);
                BackgroundWorker vlákno = new BackgroundWorker();
                // NováVerze(true) also reports when the installed version is the newest, unlike
                // the silent start-up check.
                vlákno.DoWork += (x, y) => NováVerze(true);
                vlákno.RunWorkerCompleted += (x, y) =>
                {
                    if (y.Error != null)
                        ZapišDoStavovéhoŘádku("Aktuálnost verze programu RSS čtečka se nepodařila zjistit: " + y.Error.Message, true, false);
                    else
                        ZapišDoStavovéhoŘádku(false);

                    lzeZjistitAktualizace = true;
                };
                vlákno.RunWorkerAsync();
                lzeZjistitAktualizace = false;
            }
        }

        /// <summary>
        /// Overload that treats the refresh as started by the user.
        /// </summary>
        bool AktualizovatKanály(params Kanál[] kanály)
        {
            return AktualizovatKanály(true, kanály);
        }

        /// <summary>
        /// Starts a parallel refresh of the given feeds and returns false without starting when a
        /// refresh is already running or the array is empty. The completion handler refreshes the
        /// grids, restores the flags and hides the progress bar.
        /// </summary>
        bool AktualizovatKanály(bool uživatelskyVyvoláno, params Kanál[] kanály)
        {
            if (!lzeAktualizovatKanály || kanály.Length < 1)
                return false;

            aktualizačníVlákno = new BackgroundWorker();
            aktualizačníVlákno.WorkerReportsProgress = true;
            aktualizačníVlákno.WorkerSupportsCancellation = true;

            aktualizačníVlákno.DoWork += (x, y) =>
            {
                double procenta = 0;
                // Each feed adds an equal share to the progress. With 3 feeds each adds 33.33, and
                // the reported values are 33, 67 and 100 after rounding.
                double procento = 100.0 / kanály.Length;

                System.Threading.Tasks.Parallel.ForEach(kanály, (kanál) =>
                {
                    // Cancellation is checked before each feed starts. Feeds already loading
                    // finish, and the feeds still waiting are skipped.
                    if (aktualizačníVlákno.CancellationPending)
                    {
                        y.Cancel = true;
                    }
                    else
                    {
                        try
                        {
                            kanál.NačtiPoložky(nastavení.Kanály_Timeout);
                            this.Ulož(kanál);
                        }
                        catch (Exception) { }

                        // The lock makes sure the shared running total and the progress reports of
                        // parallel feeds do not interleave.
                        lock (kanály)
                        {
                            procenta += procento;
                            aktualizačníVlákno.ReportProgress((int)Math.Round(procenta));
                        }
                    }
                });
                // The short pause keeps the final percentage visible before the completion handler
                // hides the bar.
                Thread.Sleep(500);
            };
            aktualizačníVlákno.ProgressChanged += (x, y) => 
            { 
                StatickéMetody.SetPercent(stavovýŘádek_stav, y.ProgressPercentage);
                stavovýŘádek_procenta.Content = y.ProgressPercentage.ToString() + " %";
            };
            aktualizačníVlákno.RunWorkerCompleted += (x, y) =>
            {
                this.AktualizujSeznamKanálů();
                this.AktualizujSeznamPoložek();
                // Re-running the selection handler rebuilds the item list, so that newly loaded
                // items appear.
                this.VýběrKanálu(null, null);

                if (y.Error != null)
                    this.ZapišDoStavovéhoŘádku(y.Error.Message, true, false);
                else
                    this.ZapišDoStavovéhoŘádku(false);

                InformováníONovýchPoložkách(uživatelskyVyvoláno);

                lzeAktualizovatKanály = true;
                this.NastavEnabledAktualizovat(null, null);
                stavovýŘádek_obalStavu.Visibility = Visibility.Hidden;
                stavovýŘádek_procenta.Visibility = Visibility.Hidden;
                aktualizačníVlákno = null;
            };

            lzeAktualizovatKanály = false;
            NastavEnabledAktualizovat(null, null);
            ZapišDoStavovéhoŘádku("", false, false);
            stavovýŘádek_obalStavu.Visibility = Visibility.Visible;
            // Any running animation on Value is removed first; otherwise it would override the
            // local reset to 0.
            stavovýŘádek_stav.BeginAnimation(ProgressBar.ValueProperty, null);
            stavovýŘádek_stav.Value = 0;
            stavovýŘádek_procenta.Visibility = Visibility.Visible;
            stavovýŘádek_procenta.Content = "0 %";
            aktualizačníVlákno.RunWorkerAsync();

            return true;
        }

        /// <summary>
        /// Refreshes the selected feeds, or all feeds when none is selected.
        /// </summary>
        void AktualizovatVybranéKanály(object sender, EventArgs e)
        {
            if (tabulkaKanálů.SelectedItems.Count > 0)
                AktualizovatKanály(tabulkaKanálů.SelectedItems.Cast<Kanál>().ToArray());
            else
                AktualizovatKanály(kanály.ToArray());
        }

        /// <summary>
        /// A run counts as user-initiated unless the sender is a DispatcherTimer. The start-up
        /// refresh in SpusťFunkce also passes the timer, so it counts as automatic too.
        /// </summary>
        void AktualizovatVšechnyKanály(object sender, EventArgs e)
        {
            bool neběžela = AktualizovatKanály(sender == null || !(sender is DispatcherTimer), kanály.ToArray());

            if (neběžela)
            {
                // A tip is shown only when the window is hidden and the refresh came from a menu
                // item, such as the tray menu.
                if(!this.IsVisible && sender != null && sender is MenuItem)
                    ZobrazTip("Probíhá aktualizace kanálů...");
            }
        }

        /// <summary>
        /// Hides the progress display at once and asks the worker to stop. The flags are restored
        /// later in the worker's completion handler, which still runs after cancellation.
        /// </summary>
        void ZrušitAktualizaciKanálů(object sender, RoutedEventArgs e)
        {
            try
            {
                if (!lzeAktualizovatKanály && aktualizačníVlákno != null)
                {
                    ZapišDoStavovéhoŘádku("", false, false);
                    stavovýŘádek_obalStavu.Visibility = Visibility.Hidden;
                    stavovýŘádek_procenta.Visibility = Visibility.Hidden;
                    aktualizačníVlákno.CancelAsync();
                }
            }
            catch (Exception ex)
            {
                StatickéMetody.ZpracováníVýjimky(ex.Message);
            }
        }

        /// <summary>
        /// Keeps refresh and cancel menu items opposite to each other. The feed context-menu item
        /// is found by its fixed position 4, so reordering that menu changes which item is toggled.
        /// </summary>
        void NastavEnabledAktualizovat(object sender, EventArgs e)
        {
            menuAktualizovatVše.IsEnabled = lzeAktualizovatKanály;
            menuZrušitAktualizaci.IsEnabled = !lzeAktualizovatKanály;
            menuAktualizovatVše3.IsEnabled = lzeAktualizovatKanály;
            ((tabulkaKanálů.Resources["nabídka"] as ContextMenu).Items[4] as MenuItem).IsEnabled = lzeAktualizovatKanály;
        }

        /// <summary>
        /// Reports the unread total over all feeds, not only the items found in this run. A hidden
        /// window gets a balloon tip. A visible but inactive window is activated. With nothing
        /// unread, a tip is shown only for a user-initiated run in a hidden window.
        /// </summary>
        void InformováníONovýchPoložkách(bool uživatelskyVyvoláno)
        {
            try
            {
                int novéPoložky = 0;
                foreach (Kanál kanál in kanály)
                    novéPoložky += kanál.NepřečtenýchPoložek;

                if (novéPoložky > 0 && !this.IsVisible)
                {
                    // Czech number agreement: 1 gives "byla nalezena 1 nepřečtená položka", 2 to 4
                    // give "byly nalezeny 3 nepřečtené položky", and 5 or more keep the defaults,
                    // giving "bylo nalezeno 7 nepřečtených položek".
                    string konc = "o", dlouhý = "ých", krátký = "ek";
                    if (novéPoložky == 1)
                    {
                        konc = "a";
                        dlouhý = "á";
                        krátký = "ka";
                    }
                    else if (novéPoložky > 1 && novéPoložky < 5)
                    {
                        konc = "y";
                        dlouhý = "é";
                        krátký = "ky";
                    }
                    ZobrazTip("Při akutalizaci kanálů byl" + konc + " nalezen" + konc + " " + novéPoložky + " nepřečten" + dlouhý + " polož" + krátký + ".");
                }
                else if (novéPoložky > 0 && !this.IsActive)
                    this.Activate();
                else if (novéPoložky < 1 && !this.IsVisible && uživatelskyVyvoláno)
                    ZobrazTip("Při aktualizaci kanálů nebyla nalezena žádná nepřečtená položka.");
            }
            catch (Exception ex)
            {
                StatickéMetody.ZpracováníVýjimky(ex.Message);
            }
        }

        /// <summary>
        /// Marks the selected item as read through OznačitPoložky, so the change can be undone.
        /// </summary>
        void PoložkaPřečteno(object sender, RoutedEventArgs e)
        {
            try
            {
                if (tabulkaPoložek.SelectedItem != null)
                    OznačitPoložky(StavPoložky.Přečteno, (Položka)tabulkaPoložek.SelectedItem);
            }
            catch (Exception ex)
            {
                StatickéMetody.ZpracováníVýjimky(ex.Message);
            }
        }

        /// <summary>
        /// Marks the selected item as unread, with an undo entry.
        /// </summary>
        void PoložkaNepřečteno(object sender, RoutedEventArgs e)
        {
            try
            {
                if (tabulkaPoložek.SelectedItem != null)
                    OznačitPoložky(StavPoložky.Nepřečteno, (Položka)tabulkaPoložek.SelectedItem);
            }
            catch (Exception ex)
            {
                StatickéMetody.ZpracováníVýjimky(ex.Message);
            }
        }

        /// <summary>
        /// Marks the selected item with a star, with an undo entry.
        /// </summary>
        void PoložkaHvězdička(object sender, RoutedEventArgs e)
        {
            try
            {
                if (tabulkaPoložek.SelectedItem != null)
                    OznačitPoložky(StavPoložky.Hvězdička, (Položka)tabulkaPoložek.SelectedItem);
            }
            catch (Exception ex)
            {
                StatickéMetody.ZpracováníVýjimky(ex.Message);
            }
        }

        /// <summary>
        /// Hides the selected item, then rebuilds the list so that it disappears unless hidden
        /// items are shown.
        /// </summary>
        void PoložkaSkrýt(object sender, RoutedEventArgs e)
        {
            try
            {
                if (tabulkaPoložek.SelectedItem != null)
                {
                    OznačitPoložky(StavPoložky.Skryto, (Položka)tabulkaPoložek.SelectedItem);
                    VýběrKanálu(null, null);
                }
            }
            catch (Exception ex)
            {
                StatickéMetody.ZpracováníVýjimky(ex.Message);
            }
        }

        /// <summary>
        /// Applies the state to every item currently listed, which may be a search result. CopyTo
        /// requires every row to be a Položka.
        /// </summary>
        void PoložkaVšePřečteno(object sender, RoutedEventArgs e)
        {
            try
            {
                Položka[] položky = new Položka[tabulkaPoložek.Items.Count];
                tabulkaPoložek.Items.CopyTo(položky, 0);
                OznačitPoložky(StavPoložky.Přečteno, položky);
            }
            catch (Exception ex)
            {
                StatickéMetody.ZpracováníVýjimky(ex.Message);
            }
        }

        /// <summary>
        /// Marks every listed item as unread.
        /// </summary>
        void PoložkaVšeNepřečteno(object sender, RoutedEventArgs e)
        {
            try
            {
                Položka[] položky = new Položka[tabulkaPoložek.Items.Count];
                tabulkaPoložek.Items.CopyTo(položky, 0);
                OznačitPoložky(StavPoložky.Nepřečteno, položky);
            }
            catch (Exception ex)
            {
                StatickéMetody.ZpracováníVýjimky(ex.Message);
            }
        }

        /// <summary>
        /// Stars every listed item.
        /// </summary>
        void PoložkaVšeHvězdička(object sender, RoutedEventArgs e)
        {
            try
            {
                Položka[] položky = new Položka[tabulkaPoložek.Items.Count];
                tabulkaPoložek.Items.CopyTo(položky, 0);
                OznačitPoložky(StavPoložky.Hvězdička, položky);
            }
            catch (Exception ex)
            {
                StatickéMetody.ZpracováníVýjimky(ex.Message);
            }
        }

        /// <summary>
        /// Hides every listed item, then rebuilds the list.
        /// </summary>
        void PoložkaVšeSkryto(object sender, RoutedEventArgs e)
        {
            try
            {
                Položka[] položky = new Položka[tabulkaPoložek.Items.Count];
                tabulkaPoložek.Items.CopyTo(položky, 0);
                OznačitPoložky(StavPoložky.Skryto, položky);

                VýběrKanálu(null, null);
            }
            catch (Exception ex)
            {
                StatickéMetody.ZpracováníVýjimky(ex.Message);
            }
        }

        /// <summary>
        /// Marks every unread or updated item in all feeds as read. Unlike OznačitPoložky it pushes
        /// no undo entry, and it saves only the feeds that actually changed.
        /// </summary>
        void MenuOznačitVšeJakoPřečtené(object sender, RoutedEventArgs e)
        {
            try
            {
                List<Kanál> upravenéKanály = new List<Kanál>();

                foreach (Kanál kanál in kanály)
                {
                    foreach (KeyValuePair<string, Položka> pár in kanál.Položky)
                    {
                        if (pár.Value.Stav == StavPoložky.Nepřečteno || pár.Value.Stav == StavPoložky.Upraveno)
                        {
                            pár.Value.Stav = StavPoložky.Přečteno;

                            if (!upravenéKanály.Exists(p => p == kanál))
                                upravenéKanály.Add(kanál);
                        }
                    }
                }

                if (upravenéKanály.Count > 0)
                {
                    this.Ulož(upravenéKanály.ToArray());

                    AktualizujSeznamKanálů();
                    AktualizujSeznamPoložek();
                }
            }
            catch (Exception ex)
            {
                StatickéMetody.ZpracováníVýjimky(ex.Message);
            }
        }

        /// <summary>
        /// Sets a state on the given items and records each changed item's previous state for undo.
        /// Items already in that state are skipped, and a duplicate in the array is skipped too,
        /// because its first occurrence has already set the state. The undo entry is pushed even
        /// when nothing changed.
        /// </summary>
        void OznačitPoložky(StavPoložky stav, params Položka[] položky)
        {
            try
            {
                List<Kanál> upravenéKanály = new List<Kanál>();
                Dictionary<Položka, StavPoložky> oddělenéPoložky = new Dictionary<Položka, StavPoložky>();

                foreach (Položka položka in položky)
                {
                    if (položka.Stav != stav)
                    {
                        oddělenéPoložky.Add(položka, položka.Stav);

                        položka.Stav = stav;

                        if (!upravenéKanály.Exists(p => p == položka.Kanál))
                            upravenéKanály.Add(položka.Kanál);
                    }
                }

                úpravyZpět.Push(new Úprava("označení položek", AkceÚpravy.OznačeníPoložek, oddělenéPoložky));
                úpravyVpřed.Clear();

                if (upravenéKanály.Count > 0)
                {
                    this.Ulož(upravenéKanály.ToArray());

                    AktualizujSeznamKanálů();
                    AktualizujSeznamPoložek();
                }
            }
            catch (Exception ex)
            {
                StatickéMetody.ZpracováníVýjimky(ex.Message);
            }
        }

        /// <summary>
        /// Deletes the selected feeds after confirmation: their storage, their grid rows and their
        /// list entries. The undo entry is of type PřidáníKanálů, whose helper re-adds the objects
        /// and saves them again.
        /// </summary>
        void SmazatKanály(object sender, EventArgs e)
        {
            try
            {
                if(tabulkaKanálů.SelectedItems.Count == 1)
                {
                    Kanál vybranýKanál = tabulkaKanálů.SelectedItems[0] as Kanál;
                    if (MessageBox.Show("Opravdu chcete smazat kanál " + vybranýKanál.Titulek + "?", "Smazání kanálu", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                    {
                        vybranýKanál.SmažKanálNaÚložišti();

                        tabulkaKanálů.Items.Remove(vybranýKanál);
                        tabulkaPoložek.Items.Clear();
                        kanály.Remove(vybranýKanál);

                        AktualizujSeznamKanálů();
                        ZobrazitVšechnyPoložky(null, null);

                        List<Kanál> smazanéKanály = new List<Kanál>();
                        smazanéKanály.Add(vybranýKanál);
                        úpravyZpět.Push(new Úprava("smazání kanálu", AkceÚpravy.PřidáníKanálů, smazanéKanály));
                        úpravyVpřed.Clear();
                    }
                }
                else if (tabulkaKanálů.SelectedItems.Count > 1)
                {
                    if (MessageBox.Show("Opravdu chcete smazat vybrané kanály?", "Smazání kanálů", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                    {
                        tabulkaPoložek.Items.Clear();

                        List<Kanál> smazanéKanály = new List<Kanál>();
                        // Removing a feed from Items also removes it from SelectedItems, so the
                        // loop ends once every selected feed has been handled.
                        while (tabulkaKanálů.SelectedItems.Count > 0)
                        {
                            Kanál vybranýKanál = (Kanál)tabulkaKanálů.SelectedItems[0];
                            vybranýKanál.SmažKanálNaÚložišti();

                            kanály.Remove(vybranýKanál);
                            tabulkaKanálů.Items.Remove(vybranýKanál);
                            smazanéKanály.Add(vybranýKanál);
                        }

                        AktualizujSeznamKanálů();

                        úpravyZpět.Push(new Úprava("smazání vybraných kanálů", AkceÚpravy.PřidáníKanálů, smazanéKanály));
                        úpravyVpřed.Clear();
                    }
                }
            }
            catch (Exception ex)
            {
                StatickéMetody.ZpracováníVýjimky(ex.Message);
            }
        }

        /// <summary>
        /// Deletes all feeds after confirmation. A copy of the list is stored for undo because
        /// kanály is cleared next, and the whole feed folder is then deleted recursively.
        /// </summary>
        void SmazatVšechnyKanály(object sender, EventArgs e)
        {
            try
            {
                if (kanály.Count > 0)
                {
                    if (MessageBox.Show("Opravdu chcete smazat všechny kanály?", "Smazání všech kanálů", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                    {
                        List<Kanál> smazanéKanály = new List<Kanál>();
                        foreach (Kanál kanál in kanály)
                        {
                            smazanéKanály.Add(kanál);
                        }

                        úpravyZpět.Push(new Úprava("smazání všech kanálů", AkceÚpravy.PřidáníKanálů, smazanéKanály));
                        úpravyVpřed.Clear();

                        tabulkaKanálů.Items.Clear();
                        tabulkaPoložek.Items.Clear();
                        kanály.Clear();
                        if (Directory.Exists(SložkaSDaty + Kanál.SložkaSKanály))
                            Directory.Delete(SložkaSDaty + Kanál.SložkaSKanály, true);
                    }
                }
            }
            catch (Exception ex)
            {
                // Unlike most handlers, errors here go to a plain MessageBox.
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Opens the website of each selected feed whose site address is an absolute web address.
        /// </summary>
        void OtevřítStránkyKanálů(object sender, RoutedEventArgs e)
        {
            try
            {
                if (kanály.Count > 0)
                {
                    foreach (Kanál kanál in tabulkaKanálů.SelectedItems)
                        if (kanál.Web != null && Uri.IsWellFormedUriString(kanál.Web, UriKind.Absolute) && StatickéMetody.JeWebováAdresa(kanál.Web))
                            Process.Start(kanál.Web);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Lists the items of every feed, leaving out hidden ones unless they are shown. Clearing
        /// the feed selection can re-enter through VýběrKanálu, which calls this method again; the
        /// Contains check keeps that nested fill from producing duplicates.
        /// </summary>
        void ZobrazitVšechnyPoložky(object sender, EventArgs e)
        {
            try
            {
                object prvník = tabulkaPoložek.SelectedItem;
                tabulkaPoložek.Items.Clear();
                tabulkaKanálů.SelectedItems.Clear();

                List<Položka> položky = new List<Položka>();
                foreach (Kanál kanál in kanály)
                    foreach (KeyValuePair<string, Položka> pár in kanál.Položky)
                        if (pár.Value.Stav != StavPoložky.Skryto || skrytéPoložky.IsChecked)
                            položky.Add(pár.Value);

                foreach (Položka položka in položky.OrderBy(p => p.Stav).ThenByDescending(p => p.Datum))
                    if (!tabulkaPoložek.Items.Contains(položka))
                        tabulkaPoložek.Items.Add(položka);

                if (tabulkaPoložek.Items.Contains(prvník))
                {
                    tabulkaPoložek.SelectedItem = prvník;
                    tabulkaPoložek.ScrollIntoView(prvník);
                }
            }
            catch (Exception ex)
            {
                StatickéMetody.ZpracováníVýjimky(ex.Message);
            }
        }

        /// <summary>
        /// Rebuilds the list with the new hidden-items choice and saves that choice to the
        /// settings.
        /// </summary>
        void ZobrazitSkrytéPoložky(object sender, EventArgs e)
        {
            try
            {
                VýběrKanálu(null, null);

                nastavení.Menu_SkrytéPoložky = (bool)skrytéPoložky.IsChecked;
                nastavení.Ulož();
            }
            catch (Exception ex)
            {
                StatickéMetody.ZpracováníVýjimky(ex.Message);
            }
        }

        /// <summary>
        /// Opens the search dialog with the options saved last time.
        /// </summary>
        void ZobrazitVyhledávání(object sender, EventArgs e)
        {
            try
            {
                popis.Focus();

                oknoVyhledávání = new Vyhledávání();
                oknoVyhledávání.PreviewKeyDown += (x, y) =>
                {
                    if (y.Key == Key.Return && oknoVyhledávání.ZkontrolujFormulář())
                        ZpracováníOknaVyhledávání(null, null);
                    else if (y.Key == Key.Escape)
                        oknoVyhledávání.Close();
                };
                oknoVyhledávání.velikostPísmen.IsChecked = nastavení.Vyhledávání_VelikostPísmen;
                oknoVyhledávání.regulárníVýrazy.IsChecked = nastavení.Vyhledávání_RegulárníVýrazy;
                oknoVyhledávání.zobraznéPoložky.IsChecked = nastavení.Vyhledávání_ZobrazenéPoložky;
                oknoVyhledávání.všechnyPoložky.IsChecked = nastavení.Vyhledávání_VšechnyPoložky;
                oknoVyhledávání.autor.IsChecked = nastavení.Vyhledávání_Autor;
                oknoVyhledávání.popis.IsChecked = nastavení.Vyhledávání_Popis;
                oknoVyhledávání.titulek.IsChecked = nastavení.Vyhledávání_Titulek;
                oknoVyhledávání.tlačítkoVyhledat.Click += new RoutedEventHandler(ZpracováníOknaVyhledávání);
                oknoVyhledávání.ShowDialog();
            }
            catch (Exception ex)
            {
                StatickéMetody.ZpracováníVýjimky(ex.Message);
            }
        }

        /// <summary>
        /// Runs a search. The options are saved first. The source is either the current list or
        /// every item of every feed, and each item is tested on the chosen fields in the order
        /// title, author, description, stopping at the first match. Plain mode uses a substring
        /// search and regex mode uses Regex.IsMatch.
        /// </summary>
        void ZpracováníOknaVyhledávání(object sender, RoutedEventArgs e)
        {
            try
            {
                if (oknoVyhledávání.ZkontrolujFormulář())
                {
                    nastavení.Vyhledávání_VelikostPísmen = (bool)oknoVyhledávání.velikostPísmen.IsChecked;
                    nastavení.Vyhledávání_RegulárníVýrazy = (bool)oknoVyhledávání.regulárníVýrazy.IsChecked;
                    nastavení.Vyhledávání_ZobrazenéPoložky = (bool)oknoVyhledávání.zobraznéPoložky.IsChecked;
                    nastavení.Vyhledávání_VšechnyPoložky = (bool)oknoVyhledávání.všechnyPoložky.IsChecked;
                    nastavení.Vyhledávání_Autor = (bool)oknoVyhledávání.autor.IsChecked;
                    nastavení.Vyhledávání_Popis = (bool)oknoVyhledávání.popis.IsChecked;
                    nastavení.Vyhledávání_Titulek = (bool)oknoVyhledávání.titulek.IsChecked;
                    nastavení.Ulož();

                    string dotaz = oknoVyhledávání.dotaz.Text;
                    StringComparison cmp = StringComparison.Ordinal;
                    RegexOptions rgex = RegexOptions.None;
                    Položka[] položky = null;
                    // Without the case option the search ignores case, so "rss" matches a title
                    // "New RSS tools".
                    if (!nastavení.Vyhledávání_VelikostPísmen)
                    {
                        cmp = StringComparison.OrdinalIgnoreCase;
                        rgex = RegexOptions.IgnoreCase;
                    }

                    if (nastavení.Vyhledávání_ZobrazenéPoložky)
                    {
                        položky = new Položka[tabulkaPoložek.Items.Count];
                        tabulkaPoložek.Items.CopyTo(položky, 0);
                    }
                    else if (nastavení.Vyhledávání_VšechnyPoložky)
                    {
                        List<Položka> položkyList = new List<Položka>();
                        foreach (Kanál kanál in kanály)
                            položkyList.AddRange(kanál.Položky.Values.ToList());
                        položky = položkyList.ToArray();
                    }

                    tabulkaPoložek.Items.Clear();
                    foreach (Položka položka in položky)
                    {
                        if (!tabulkaPoložek.Items.Contains(položka))
                        {
                            bool zobrazit = false;
                            if (nastavení.Vyhledávání_Titulek)
                            {
                                if (!nastavení.Vyhledávání_RegulárníVýrazy && položka.Titulek.IndexOf(dotaz, cmp) >= 0)
                                    zobrazit = true;
                                else if (nastavení.Vyhledávání_RegulárníVýrazy && Regex.IsMatch(položka.Titulek, dotaz, rgex))
                                    zobrazit = true;
                            }
                            if (!zobrazit && nastavení.Vyhledávání_Autor)
                            {
                                if (!nastavení.Vyhledávání_RegulárníVýrazy && položka.Autor.IndexOf(dotaz, cmp) >= 0)
                                    zobrazit = true;
                                else if (nastavení.Vyhledávání_RegulárníVýrazy && Regex.IsMatch(položka.Autor, dotaz, rgex))
                                    zobrazit = true;
                            }
                            if (!zobrazit && nastavení.Vyhledávání_Popis)
                            {
                                if (!nastavení.Vyhledávání_RegulárníVýrazy && položka.Popis.IndexOf(dotaz, cmp) >= 0)
                                    zobrazit = true;
                                else if (nastavení.Vyhledávání_RegulárníVýrazy && Regex.IsMatch(položka.Popis, dotaz, rgex))
                                    zobrazit = true;
                            }

                            if(zobrazit)
                                tabulkaPoložek.Items.Add(položka);
                        }
                    }

                    // Turning the flag off while clearing the feed selection stops VýběrKanálu
                    // from replacing the search result with all items.
                    lzeZobrazitPoložky = false;
                    tabulkaKanálů.SelectedItems.Clear();
                    AktualizujSeznamPoložek();
                    oknoVyhledávání.Close();
                    oknoVyhledávání = null;
                    lzeZobrazitPoložky = true;
                }
            }
            catch (Exception ex)
            {
                StatickéMetody.ZpracováníVýjimky(ex.Message);
            }
        }

        /// <summary>
        /// Undo: ProveďÚpravu applies the entry and returns its inverse, which goes onto the redo
        /// stack.
        /// </summary>
        void Zpět(object sender, EventArgs e)
        {
            try
            {
                if (úpravyZpět.Count > 0)
                {
                    Úprava úprava = úpravyZpět.Pop();
                    úpravyVpřed.Push(this.ProveďÚpravu(úprava));
                }
            }
            catch (Exception ex)
            {
                StatickéMetody.ZpracováníVýjimky(ex.Message);
            }
        }

        /// <summary>
        /// Redo: the mirror of Zpět, putting the inverse back onto the undo stack.
        /// </summary>
        void Vpřed(object sender, EventArgs e)
        {
            try
            {
                if (úpravyVpřed.Count > 0)
                {
                    Úprava úprava = úpravyVpřed.Pop();
                    úpravyZpět.Push(this.ProveďÚpravu(úprava));
                }
            }
            catch (Exception ex)
            {
                StatickéMetody.ZpracováníVýjimky(ex.Message);
            }
        }

        /// <summary>
        /// Menu labels name the next action, for example "Zpět (smazání kanálu)". The items are
        /// disabled when their stack is empty.
        /// </summary>
        void NastavEnabledÚpravy(object sender, RoutedEventArgs e)
        {
            try
            {
                menuZpět.IsEnabled = úpravyZpět.Count > 0;
                menuVpřed.IsEnabled = úpravyVpřed.Count > 0;

                if (menuZpět.IsEnabled)
                    menuZpět.Header = "Zpět (" + úpravyZpět.Peek().Název + ")";
                else
                    menuZpět.Header = "Zpět";

                if (menuVpřed.IsEnabled)
                    menuVpřed.Header = "Vpřed (" + úpravyVpřed.Peek().Název + ")";
                else
                    menuVpřed.Header = "Vpřed";
            }
            catch (Exception ex)
            {
                StatickéMetody.ZpracováníVýjimky(ex.Message);
            }
        }

        /// <summary>
        /// Enables "delete all" only when feeds exist and also updates the refresh items.
        /// </summary>
        void NastavEnabledSmazatVšechnyKanály(object sender, RoutedEventArgs e)
        {
            try
            {
                menuSmazatVšechnyKanály.IsEnabled = kanály.Count > 0;
                NastavEnabledAktualizovat(null, null);
            }
            catch (Exception ex)
            {
                StatickéMetody.ZpracováníVýjimky(ex.Message);
            }
        }

        /// <summary>
        /// Folder of the running assembly with a trailing backslash; only the migration reads from
        /// it.
        /// </summary>
        public static string SložkaSProgramem
        {
            get
            {
                return Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + "\\";
            }
        }

        /// <summary>
        /// Per-user roaming application-data folder with the program's own subfolder, ending in a
        /// backslash so that names can be appended directly.
        /// </summary>
        public static string SložkaSDaty
        {
            get
            {
                return Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\RssCtecka\\";
            }
        }

        /// <summary>
        /// The third version part is shown only when it is non-zero: {2,0,0} gives "Verze 2.0" and
        /// {1,4,2} gives "Verze 1.4.2".
        /// </summary>
        void OProgramu(object sender, RoutedEventArgs e)
        {
            OProgramu okno = new OProgramu();
            okno.PreviewKeyDown += (x, y) =>
            {
                if (y.Key == Key.Escape)
                    okno.Close();
            };
            okno.verze.Text = "Verze " + informaceOProgramu.Verze[0] + "." + informaceOProgramu.Verze[1] + (informaceOProgramu.Verze[2] > 0 ? ("." + informaceOProgramu.Verze[2]) : "");
            okno.ShowDialog();
        }

        /// <summary>
        /// The help window is modeless and takes the main window's height, reduced by 16 when the
        /// main window is maximised.
        /// </summary>
        void Nápověda(object sender, RoutedEventArgs e)
        {
            Nápověda okno = new Nápověda();
            okno.PreviewKeyDown += (x, y) =>
            {
                if (y.Key == Key.Escape)
                    okno.Close();
            };
            okno.Height = ActualHeight;
            if (WindowState == WindowState.Maximized)
                okno.Height -= 16;
            okno.Show();
        }

        /// <summary>
        /// Manual upload, run as a modal dialog even when automatic sync is off.
        /// </summary>
        void NahrátDataNaFTP(object sender, RoutedEventArgs e)
        {
            ProveďSynchronizaci_Upload(true);
        }

        /// <summary>
        /// Manual download as a modal dialog. When it closes, the data are reloaded without the
        /// start-up steps.
        /// </summary>
        void StáhnoutDataZFTP(object sender, RoutedEventArgs e)
        {
            ProveďSynchronizaci_Download(true);
        }

        /// <summary>
        /// Detaching ZavíráníOkna first lets Close finish without asking again or hiding into the
        /// tray.
        /// </summary>
        void Konec(object sender, RoutedEventArgs e)
        {
            try
            {
                if (DotazUkončení())
                {
                    this.Closing -= ZavíráníOkna;
                    this.Close();
                }
            }
            catch (Exception ex)
            {
                StatickéMetody.ZpracováníVýjimky(ex.Message);
            }
        }

        /// <summary>
        /// A pending debounced settings save is written at once before asking. On Yes, the tray
        /// icon is hidden and an upload starts if automatic sync is on.
        /// </summary>
        bool DotazUkončení()
        {
            if (this.časovačUložení.IsEnabled)
            {
                this.časovačUložení.Stop();
                nastavení.Ulož();
            }
            if (MessageBox.Show("Opravdu chcete program ukončit?", "Potvrzení", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
            {
                this.notifikace.Visible = false;
                this.ProveďSynchronizaci_Upload();
                return true;
            }
            return false;
        }

        /// <summary>
        /// Clears the status text.
        /// </summary>
        private void ZapišDoStavovéhoŘádku(bool použítDispečera = true)
        {
            this.ZapišDoStavovéhoŘádku("", false, použítDispečera);
        }

        /// <summary>
        /// With the dispatcher, Invoke waits until the UI thread is idle, so a worker thread
        /// calling this blocks until the text is set. When asked, a one-shot three-second timer
        /// then resets the text to "Připraven".
        /// </summary>
        void ZapišDoStavovéhoŘádku(string text, bool vypsatTextPřipraven = false, bool použítDispečera = true)
        {
            if (použítDispečera)
            {
                this.Dispatcher.Invoke(new Action(() => { stavovýŘádek_text.Content = text; }), System.Windows.Threading.DispatcherPriority.ApplicationIdle);
            }
            else
            {
                stavovýŘádek_text.Content = text;
            }

            if (vypsatTextPřipraven)
            {
                DispatcherTimer časovač = new DispatcherTimer();
                časovač.Interval += new TimeSpan(0, 0, 3);
                časovač.Tick += (x, y) =>
                {
                    stavovýŘádek_text.Content = "Připraven";
                    (x as DispatcherTimer).Stop();
                };
                časovač.Start();
            }
        }

        /// <summary>
        /// On load, the window goes to the tray under the same start-minimised rule as in the
        /// constructor.
        /// </summary>
        void Načteno(object sender, RoutedEventArgs e)
        {
            if ((nastavení.Start_MiniAutoStart && App.Args.Length == 1 && App.Args[0] == "/autostart") || (nastavení.Start_MiniNormalStart && App.Args.Length == 0))
                this.SkryjOkno();
        }

        #endregion

        #region Notifikace

        /// <summary>
        /// The right button opens the tray menu at the mouse position and activates the window. Any
        /// other button shows the window.
        /// </summary>
        void StiskTlačítka(object sender, Forms.MouseEventArgs e)
        {
            if (e.Button == Forms.MouseButtons.Right)
            {
                ContextMenu kontext = this.FindResource("notifikačníMenu") as ContextMenu;
                kontext.Placement = System.Windows.Controls.Primitives.PlacementMode.MousePoint;
                kontext.IsOpen = true;
                Activate();
            }
            else
                ZobrazOkno();
        }

        #endregion

        #region Události okna

        /// <summary>
        /// During application shutdown only the tray icon is hidden. Otherwise the close-to-tray
        /// option cancels the close and hides the window, and without that option the close is
        /// cancelled unless DotazUkončení confirms.
        /// </summary>
        void ZavíráníOkna(object sender, CancelEventArgs e)
        {
            if (App.ProbíháVypnutí)
            {
                this.notifikace.Visible = false;
                return;
            }

            if (nastavení.Okno_MiniKlikKřížek)
            {
                if (e != null)
                    e.Cancel = true;
                SkryjOkno();
            }
            else
                e.Cancel = !DotazUkončení();
        }

        /// <summary>
        /// With minimise-to-tray on, minimising hides the window. Any other state is remembered for
        /// later restore.
        /// </summary>
        void ZměnaStavuOkna(object sender, EventArgs e)
        {
            if (nastavení.Okno_MiniKlikMini && WindowState == WindowState.Minimized)
                SkryjOkno();
            else if (WindowState != WindowState.Minimized)
                předchozíStatus = WindowState;
        }

        void ZobrazitSkrýt(object sender, RoutedEventArgs e)
        {
            if (this.IsVisible)
                SkryjOkno();
            else
                ZobrazOkno();
        }

        /// <summary>
        /// Restores the state remembered before the window was hidden.
        /// </summary>
        void ZobrazOkno()
        {
            Show();
            Activate();
            WindowState = předchozíStatus;
        }

        /// <summary>
        /// Setting Minimized raises StateChanged. předchozíStatus is left unchanged, because the
        /// new state is Minimized.
        /// </summary>
        void SkryjOkno()
        {
            WindowState = WindowState.Minimized;
            Hide();
        }

        /// <summary>
        /// Balloon tip from the tray icon with a 7000 ms timeout.
        /// </summary>
        void ZobrazTip(string text)
        {
            notifikace.ShowBalloonTip(7000, "RSS čtečka", text, Forms.ToolTipIcon.Info);
        }

        /// <summary>
        /// The message hook can be added only after the window handle exists, which is why it is
        /// done here.
        /// </summary>
        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);
            var source = PresentationSource.FromVisual(this) as HwndSource;
            source.AddHook(new HwndSourceHook(this.WndProc));
        }

        /// <summary>
        /// The WM_SHOWME message from StatickéMetody brings the window back. Every message returns
        /// zero and handled is never set, so normal processing continues.
        /// </summary>
        System.IntPtr WndProc(System.IntPtr hwnd, int msg, System.IntPtr wParam, System.IntPtr lParam, ref bool handled)
        {
            if (msg == StatickéMetody.WM_SHOWME)
            {
                ZobrazOkno();
            }
            return System.IntPtr.Zero;
        }

        #endregion Události okna

        #region Nastavení

        /// <summary>
        /// Fills the settings dialog from the current settings. The old-item age is split into a
        /// number and a unit in the same way as in UpravitKanál.
        /// </summary>
        void Nastavení(object sender, EventArgs e)
        {
            try
            {
                oknoNastavení = new Nastavení();
                oknoNastavení.start_aktualizaceKanálů.IsChecked = nastavení.Start_AktualizaceKanálů;
                oknoNastavení.start_autoStart.IsChecked = nastavení.Start_AutoStart;
                oknoNastavení.start_kontrolaAktualizací.IsChecked = nastavení.Start_KontrolaAktualizací;
                oknoNastavení.start_miniAutoStart.IsChecked = nastavení.Start_MiniAutoStart;
                oknoNastavení.start_miniNormalStart.IsChecked = nastavení.Start_MiniNormalStart;
                oknoNastavení.okno_miniKlikKřížek.IsChecked = nastavení.Okno_MiniKlikKřížek;
                oknoNastavení.okno_miniKlikMini.IsChecked = nastavení.Okno_MiniKlikMini;
                oknoNastavení.okno_ukládáníRozložení.IsChecked = nastavení.Okno_UkládáníRozložení;
                oknoNastavení.okno_ukládáníRozměrů.IsChecked = nastavení.Okno_UkládáníRozměrů;
                oknoNastavení.kanály_autoAktualizace.IsChecked = nastavení.Kanály_AutoAktualizace;
                // Intervals are shown with two digits: 5 becomes "05".
                oknoNastavení.kanály_intervalHod.Text = String.Format("{0:00}", nastavení.Kanály_IntervalHod);
                oknoNastavení.kanály_intervalMin.Text = String.Format("{0:00}", nastavení.Kanály_IntervalMin);
                oknoNastavení.kanály_timeout.Text = nastavení.Kanály_Timeout.ToString();
                oknoNastavení.kanály_mazatStaréPoložky.IsChecked = true;
                if (nastavení.Kanály_ČasStaréPoložky.Days > 0 && nastavení.Kanály_ČasStaréPoložky.Hours > 0)
                {
                    oknoNastavení.kanály_časStaréPoložky.Text = (nastavení.Kanály_ČasStaréPoložky.Days * 24 + nastavení.Kanály_ČasStaréPoložky.Hours).ToString();
                    oknoNastavení.kanály_jednotky.SelectedIndex = 0;
                }
                else if (nastavení.Kanály_ČasStaréPoložky.Days > 0)
                    oknoNastavení.kanály_časStaréPoložky.Text = nastavení.Kanály_ČasStaréPoložky.Days.ToString();
                else if (nastavení.Kanály_ČasStaréPoložky.Hours > 0)
                {
                    oknoNastavení.kanály_časStaréPoložky.Text = nastavení.Kanály_ČasStaréPoložky.Hours.ToString();
                    oknoNastavení.kanály_jednotky.SelectedIndex = 0;
                }
                else
                    oknoNastavení.kanály_mazatStaréPoložky.IsChecked = false;
                oknoNastavení.synchronizace_synchronizovat.IsChecked = nastavení.Synchronizace_Synchronizovat;
                oknoNastavení.synchronizace_server.Text = nastavení.Synchronizace_Nastavení.Server;
                oknoNastavení.synchronizace_jméno.Text = nastavení.Synchronizace_Nastavení.PřihlašovacíÚdaje.UserName;
                oknoNastavení.synchronizace_heslo.Password = nastavení.Synchronizace_Nastavení.PřihlašovacíÚdaje.Password;
                oknoNastavení.synchronizace_složka.Text = nastavení.Synchronizace_Nastavení.Složka;
                oknoNastavení.synchronizace_pasivníRežim.IsChecked = nastavení.Synchronizace_Nastavení.PasivníRežim;
                oknoNastavení.PreviewKeyDown += (x, y) =>
                {
                    if (y.Key == Key.Return && oknoNastavení.ZkontrolujFormulář())
                        ZpracováníOknaNastavení(null, null);
                    else if (y.Key == Key.Escape)
                        oknoNastavení.Close();
                };
                oknoNastavení.tlačítkoUložit.Click += new RoutedEventHandler(ZpracováníOknaNastavení);
                oknoNastavení.ShowDialog();
            }
            catch (Exception ex)
            {
                StatickéMetody.ZpracováníVýjimky(ex.Message);
            }
        }

        /// <summary>
        /// Saves the dialog into the settings. A clone of the old settings is pushed for undo
        /// first, so ÚpravyNastavení can swap it back later.
        /// </summary>
        void ZpracováníOknaNastavení(object sender, RoutedEventArgs e)
        {
            try
            {
                if (oknoNastavení.ZkontrolujFormulář())
                {
                    úpravyZpět.Push(new Úprava("úprava nastavení", AkceÚpravy.ÚpravaNastavení, nastavení.Clone()));
                    úpravyVpřed.Clear();

                    nastavení.Start_AktualizaceKanálů = (bool)oknoNastavení.start_aktualizaceKanálů.IsChecked;
                    nastavení.Start_AutoStart = (bool)oknoNastavení.start_autoStart.IsChecked;
                    nastavení.Start_KontrolaAktualizací = (bool)oknoNastavení.start_kontrolaAktualizací.IsChecked;
                    nastavení.Start_MiniAutoStart = (bool)oknoNastavení.start_miniAutoStart.IsChecked;
                    nastavení.Start_MiniNormalStart = (bool)oknoNastavení.start_miniNormalStart.IsChecked;
                    nastavení.Okno_MiniKlikKřížek = (bool)oknoNastavení.okno_miniKlikKřížek.IsChecked;
                    nastavení.Okno_MiniKlikMini = (bool)oknoNastavení.okno_miniKlikMini.IsChecked;
                    nastavení.Okno_UkládáníRozložení = (bool)oknoNastavení.okno_ukládáníRozložení.IsChecked;
                    nastavení.Okno_UkládáníRozměrů = (bool)oknoNastavení.okno_ukládáníRozměrů.IsChecked;
                    nastavení.Kanály_AutoAktualizace = (bool)oknoNastavení.kanály_autoAktualizace.IsChecked;
                    // byte.Parse limits intervals and the timeout to 0–255 and throws on anything
                    // else; the catch block handles that.
                    nastavení.Kanály_IntervalHod = byte.Parse(oknoNastavení.kanály_intervalHod.Text);
                    nastavení.Kanály_IntervalMin = byte.Parse(oknoNastavení.kanály_intervalMin.Text);
                    nastavení.Kanály_Timeout = byte.Parse(oknoNastavení.kanály_timeout.Text);
                    if (oknoNastavení.kanály_mazatStaréPoložky.IsChecked == true)
                    {
                        TimeSpan čas;
                        int hodnota = int.Parse(oknoNastavení.kanály_časStaréPoložky.Text);

                        if (oknoNastavení.kanály_jednotky.SelectedIndex == 0)
                            čas = new TimeSpan(hodnota, 0, 0);
                        else
                            čas = new TimeSpan(hodnota, 0, 0, 0);

                        if (!nastavení.Kanály_ČasStaréPoložky.Equals(čas))
                            nastavení.Kanály_ČasStaréPoložky = čas;
                    }
                    else if (!oknoNastavení.kanály_časStaréPoložky.Equals(new TimeSpan()))
                        nastavení.Kanály_ČasStaréPoložky = new TimeSpan();

                    string adresa = oknoNastavení.synchronizace_server.Text;
                    if (!Regex.IsMatch(adresa, "^ftp://"))
                        adresa = "ftp://" + adresa;
                    nastavení.Synchronizace_Synchronizovat = (bool)oknoNastavení.synchronizace_synchronizovat.IsChecked;
                    nastavení.Synchronizace_Nastavení.Server = adresa;
                    nastavení.Synchronizace_Nastavení.PřihlašovacíÚdaje.UserName = oknoNastavení.synchronizace_jméno.Text;
                    nastavení.Synchronizace_Nastavení.PřihlašovacíÚdaje.Password = oknoNastavení.synchronizace_heslo.Password;
                    nastavení.Synchronizace_Nastavení.Složka = oknoNastavení.synchronizace_složka.Text;
                    nastavení.Synchronizace_Nastavení.PasivníRežim = (bool)oknoNastavení.synchronizace_pasivníRežim.IsChecked;

                    this.OvěřeníMenuSynchronizace();

                    nastavení.Ulož();

                    // The new interval and the enabled state are applied to the running timer
                    // right away.
                    časovač.Interval = new TimeSpan(nastavení.Kanály_IntervalHod, nastavení.Kanály_IntervalMin, 0);
                    if (nastavení.Kanály_AutoAktualizace != časovač.IsEnabled)
                        časovač.IsEnabled = nastavení.Kanály_AutoAktualizace;

                    oknoNastavení.Close();
                    oknoNastavení = null;
                }
            }
            catch (Exception ex)
            {
                StatickéMetody.ZpracováníVýjimky(ex.Message);
            }

        }

        #endregion
        #region Rozměry

        /// <summary>
        /// Stores window size or grid proportions, depending on the sender, and restarts the
        /// debounce timer so that the save happens only after the dragging stops.
        /// </summary>
        void ZměnaVelikosti(object sender, EventArgs e)
        {
            try
            {
                if (sender is Window && nastavení.Okno_UkládáníRozměrů)
                {
                    nastavení.Rozměry_OknoMaximalizováno = WindowState == WindowState.Maximized;
                    // Casting to short drops the fraction: a width of 812.6 is stored as 812.
                    nastavení.Rozměry_ŠířkaOkna = (short)ActualWidth;
                    nastavení.Rozměry_VýškaOkna = (short)ActualHeight;

                    if (this.časovačUložení.IsEnabled)
                        this.časovačUložení.Stop();
                    this.časovačUložení.Start();
                }
                else if (sender is GridSplitter && nastavení.Okno_UkládáníRozložení)
                {
                    // Rows and columns hold star values. Their fractional part is lost in the
                    // cast, so 1.5 is stored as 1.
                    nastavení.Rozložení_ŘádekPoložka = (short)řádekPoložka.Height.Value;
                    nastavení.Rozložení_ŘádekPoložky = (short)řádekPoložky.Height.Value;
                    nastavení.Rozložení_SloupecKanály = (short)sloupecKanály.Width.Value;  
                    nastavení.Rozložení_SloupecPoložky = (short)sloupecPoložky.Width.Value;

                    if (this.časovačUložení.IsEnabled)
                        this.časovačUložení.Stop();
                    this.časovačUložení.Start();
                }
            }
            catch (Exception ex)
            {
                StatickéMetody.ZpracováníVýjimky(ex.Message);
            }
        }

        #endregion

        #region Synchronizace

        /// <summary>
        /// The sync menu is enabled only when server, user name and password are all non-blank.
        /// </summary>
        void OvěřeníMenuSynchronizace()
        {
            menuSynchronizace.IsEnabled = !String.IsNullOrWhiteSpace(nastavení.Synchronizace_Nastavení.Server) && !String.IsNullOrWhiteSpace(nastavení.Synchronizace_Nastavení.PřihlašovacíÚdaje.UserName) && !String.IsNullOrWhiteSpace(nastavení.Synchronizace_Nastavení.PřihlašovacíÚdaje.Password);
        }

        /// <summary>
        /// Uploads through the sync window when automatic sync is on or the user asked for it. With
        /// dialog true it runs modal and centred over this window, otherwise it opens modeless and
        /// returns at once. It returns true whenever the window was shown.
        /// </summary>
        public bool ProveďSynchronizaci_Upload(bool dialog = false)
        {
            try
            {
                if (nastavení.Synchronizace_Synchronizovat || dialog)
                {
                    oknoSynchronizace = new Synchronizace(nastavení.Synchronizace_Nastavení, true);

                    if(dialog)
                    {
                        oknoSynchronizace.Owner = this;
                        oknoSynchronizace.ShowInTaskbar = false;
                        oknoSynchronizace.WindowStartupLocation = WindowStartupLocation.CenterOwner;

                        oknoSynchronizace.ShowDialog();
                    }
                    else
                    {
                        oknoSynchronizace.Show();
                    }

                    return true;
                }
            }
            catch (Exception ex)
            {
                StatickéMetody.ZpracováníVýjimky(ex.Message);
            }
            return false;
        }

        /// <summary>
        /// Downloads through the sync window under the same conditions as the upload. The Closed
        /// handler passes !dialog, so the automatic download at start-up reloads with the start-up
        /// steps and a manual one reloads without them.
        /// </summary>
        bool ProveďSynchronizaci_Download(bool dialog = false)
        {
            try
            {
                if (nastavení.Synchronizace_Synchronizovat || dialog)
                {
                    oknoSynchronizace = new Synchronizace(nastavení.Synchronizace_Nastavení, false);
                    oknoSynchronizace.Closed += (x, y) => ZpracováníSynchronizace(!dialog);

                    if (dialog)
                    {
                        oknoSynchronizace.Owner = this;
                        oknoSynchronizace.ShowInTaskbar = false;
                        oknoSynchronizace.WindowStartupLocation = WindowStartupLocation.CenterOwner;

                        oknoSynchronizace.ShowDialog();
                    }
                    else
                    {
                        oknoSynchronizace.Show();
                    }

                    return true;
                }
            }
            catch (Exception ex)
            {
                StatickéMetody.ZpracováníVýjimky(ex.Message);
            }
            return false;
        }

        /// <summary>
        /// After a download, if it succeeded, the current feeds' files are deleted and replaced by
        /// the downloaded feeds. The old settings object and feed list go into an undo entry, so
        /// ÚpravySynchronizace can write them back. In every case everything is then reloaded from
        /// disk and shown.
        /// </summary>
        void ZpracováníSynchronizace(bool přiSpuštění)
        {
            try
            {
                if (oknoSynchronizace.Úspěch)
                {
                    foreach (Kanál k in kanály)
                        k.SmažKanálNaÚložišti();
                    Dictionary<string, object> data = new Dictionary<string, object>();
                    data.Add("Nastavení", nastavení);
                    data.Add("Kanály", kanály);
                    úpravyZpět.Push(new Úprava("synchronizace", AkceÚpravy.Synchronizace, data));
                    úpravyVpřed.Clear();

                    if (oknoSynchronizace.Kanály.Count > 0)
                        this.Ulož(oknoSynchronizace.Kanály.ToArray());
                }

                // NačtiData assigns a new list to kanály, so the list kept in the undo entry stays
                // unchanged. This holds only when the feed folder exists.
                this.NačtiData();
                this.PředejDataUiPrvkům(přiSpuštění);
                this.SpusťFunkce(přiSpuštění);
                this.ZobrazOkno();

                this.notifikace.Visible = true;
            }
            catch (Exception ex)
            {
                StatickéMetody.ZpracováníVýjimky(ex.Message);
            }
        }

        #endregion

        /// <summary>
        /// Applies an undo or redo entry and returns its inverse under the same name. Add and
        /// delete swap types and keep the same list, while the other types return the data produced
        /// by their helpers. Unknown actions return null.
        /// </summary>
        Úprava ProveďÚpravu(Úprava úprava)
        {
            // This local variable hides the kanály field inside this method.
            List<Kanál> kanály;
            switch (úprava.Akce)
            {
                case AkceÚpravy.PřidáníKanálů:
                    kanály = (List<Kanál>)úprava.Data;
                    ÚpravyPřidáníKanálů(kanály);
                    return new Úprava(úprava.Název, AkceÚpravy.SmazáníKanálů, kanály);
                case AkceÚpravy.SmazáníKanálů:
                    kanály = (List<Kanál>)úprava.Data;
                    ÚpravySmazáníKanálů(kanály);
                    return new Úprava(úprava.Název, AkceÚpravy.PřidáníKanálů, kanály);
                case AkceÚpravy.ÚpravaKanálu:
                    return new Úprava(úprava.Název, AkceÚpravy.ÚpravaKanálu, ÚpravyUpravKanál((Dictionary<string, object>)úprava.Data));
                case AkceÚpravy.Synchronizace:
                    return new Úprava(úprava.Název, AkceÚpravy.Synchronizace, ÚpravySynchronizace((Dictionary<string, object>)úprava.Data));
                case AkceÚpravy.OznačeníPoložek:
                    return new Úprava(úprava.Název, AkceÚpravy.OznačeníPoložek, ÚpravyOznačeníPoložek((Dictionary<Položka, StavPoložky>)úprava.Data));
                case AkceÚpravy.ÚpravaNastavení:
                    return new Úprava(úprava.Název, AkceÚpravy.ÚpravaNastavení, ÚpravyNastavení((Třídy.Nastavení)úprava.Data));
                default:
                    return null;
            }
        }

        /// <summary>
        /// Re-adds feeds to the list and the grid and saves them, which rewrites files removed by
        /// an earlier delete. When no feed is selected, the item list is rebuilt to show all items.
        /// </summary>
        void ÚpravyPřidáníKanálů(List<Kanál> data)
        {
            foreach (Kanál kanál in data)
            {
                this.kanály.Add(kanál);
                this.VypišKanál(kanál);
            }
            this.Ulož(data.ToArray());

            if (tabulkaKanálů.SelectedItems.Count < 1)
                this.ZobrazitVšechnyPoložky(null, null);
        }

        /// <summary>
        /// Removes the feeds from storage, the grid and the list, then shows all remaining items.
        /// </summary>
        void ÚpravySmazáníKanálů(List<Kanál> data)
        {
            foreach (Kanál kanál in data)
            {
                kanál.SmažKanálNaÚložišti();
                tabulkaKanálů.Items.Remove(kanál);
                kanály.Remove(kanál);
            }
            tabulkaPoložek.Items.Clear();

            this.AktualizujSeznamKanálů();
            this.ZobrazitVšechnyPoložky(null, null);
        }

        /// <summary>
        /// Writes the stored old values back to the feed and collects its current values under the
        /// same keys as the inverse. "SmazanéPoložky" and "PřidanéPoložky" swap roles: restoring
        /// deleted items records them as added, so redo removes them again by their hash key. The
        /// feed is saved even if only "Kanál" was present.
        /// </summary>
        Dictionary<string, object> ÚpravyUpravKanál(Dictionary<string, object> data)
        {
            Kanál kanál;
            object obj;
            Dictionary<string, object> obrácenáData = new Dictionary<string, object>();

            if (data.TryGetValue("Kanál", out obj))
            {
                kanál = (Kanál)obj;
                obrácenáData.Add("Kanál", kanál);

                if (data.TryGetValue("Titulek", out obj))
                {
                    obrácenáData.Add("Titulek", kanál.Titulek);

                    kanál.Titulek = (string)obj;
                    AktualizujSeznamKanálů();
                    AktualizujSeznamPoložek();
                }
                if (data.TryGetValue("Adresa", out obj))
                {
                    obrácenáData.Add("Adresa", kanál.Adresa);

                    kanál.Adresa = (string)obj;
                    BackgroundWorker vlákno = new BackgroundWorker();
                    vlákno.DoWork += (x, y) => kanál.NačtiFavicon();
                    vlákno.RunWorkerCompleted += (x, y) => AktualizujSeznamKanálů();
                    vlákno.RunWorkerAsync();
                }
                if (data.TryGetValue("ČasStaréPoložky", out obj))
                {
                    obrácenáData.Add("ČasStaréPoložky", kanál.ČasStaréPoložky);

                    kanál.ČasStaréPoložky = (TimeSpan)obj;
                }
                if (data.TryGetValue("SmazanéPoložky", out obj))
                {
                    List<Položka> položky = (List<Položka>)obj;
                    obrácenáData.Add("PřidanéPoložky", položky);

                    foreach (Položka položka in položky)
                        kanál.PřidejPoložkuDoKolekce(položka);

                    AktualizujSeznamKanálů();
                    VyberKanál(kanál);
                }
                if (data.TryGetValue("PřidanéPoložky", out obj))
                {
                    List<Položka> položky = (List<Položka>)obj;
                    obrácenáData.Add("SmazanéPoložky", položky);

                    foreach (Položka položka in položky)
                        kanál.Položky.Remove(položka.HashPoložky());

                    AktualizujSeznamKanálů();
                    VyberKanál(kanál);
                }

                Ulož(kanál);
            }

            return obrácenáData;
        }

        /// <summary>
        /// The settings are restored by saving the stored object to disk, and NačtiData then reads
        /// them back. The current feeds' files are deleted and the stored feeds saved. The reload
        /// skips the start-up steps.
        /// </summary>
        Dictionary<string, object> ÚpravySynchronizace(Dictionary<string, object> data)
        {
            Dictionary<string, object> obrácenáData = new Dictionary<string, object>();
            object obj;

            if (data.TryGetValue("Nastavení", out obj))
            {
                obrácenáData.Add("Nastavení", nastavení);
                ((Třídy.Nastavení)obj).Ulož();
            }

            if (data.TryGetValue("Kanály", out obj))
            {
                obrácenáData.Add("Kanály", kanály);
                List<Kanál> uloženéKanály = (List<Kanál>)obj;
                foreach (Kanál kanál in this.kanály)
                    kanál.SmažKanálNaÚložišti();

                if (uloženéKanály.Count > 0)
                    this.Ulož(uloženéKanály.ToArray());
            }

            this.NačtiData();
            this.PředejDataUiPrvkům(false);
            this.SpusťFunkce(false);
            this.ZobrazOkno();

            return obrácenáData;
        }

        /// <summary>
        /// Gives each item its stored state and records the state it had before, so the inverse
        /// entry can restore that one. Only the affected feeds are saved, then the list is rebuilt.
        /// </summary>
        Dictionary<Položka, StavPoložky> ÚpravyOznačeníPoložek(Dictionary<Položka, StavPoložky> data)
        {
            List<Kanál> upravenéKanály = new List<Kanál>();
            Dictionary<Položka, StavPoložky> obrácenáData = new Dictionary<Položka, StavPoložky>();

            foreach (KeyValuePair<Položka, StavPoložky> pár in data)
            {
                obrácenáData.Add(pár.Key, pár.Key.Stav);

                pár.Key.Stav = pár.Value;

                if (!upravenéKanály.Exists(p => p == pár.Key.Kanál))
                    upravenéKanály.Add(pár.Key.Kanál);
            }

            if (upravenéKanály.Count > 0)
            {
                this.Ulož(upravenéKanály.ToArray());

                AktualizujSeznamKanálů();
                AktualizujSeznamPoložek();
            }

            VýběrKanálu(null, null);

            return obrácenáData;
        }

        /// <summary>
        /// Swaps in the stored settings object and returns the replaced one as the inverse. The
        /// settings are saved, and the sync menu and timer are updated.
        /// </summary>
        Třídy.Nastavení ÚpravyNastavení(Třídy.Nastavení data)
        {
            Třídy.Nastavení obrácenáData = this.nastavení;

            this.nastavení = data;
            nastavení.Ulož();
            OvěřeníMenuSynchronizace();

            časovač.Interval = new TimeSpan(nastavení.Kanály_IntervalHod, nastavení.Kanály_IntervalMin, 0);
            if (nastavení.Kanály_AutoAktualizace != časovač.IsEnabled)
                časovač.IsEnabled = nastavení.Kanály_AutoAktualizace;

            return obrácenáData;
        }

        /// <summary>
        /// Makes sure the data and feed folders exist, then saves each feed. The first failing feed
        /// stops the loop, and the error goes to ZpracováníVýjimky.
        /// </summary>
        void Ulož(params Kanál[] kanály)
        {
            try
            {
                if (!Directory.Exists(SložkaSDaty))
                    Directory.CreateDirectory(SložkaSDaty);
                if (!Directory.Exists(SložkaSDaty + Kanál.SložkaSKanály))
                    Directory.CreateDirectory(SložkaSDaty + Kanál.SložkaSKanály);

                foreach (Kanál kanál in kanály)
                    kanál.UložKanál();
            }
            catch (Exception ex)
            {
                StatickéMetody.ZpracováníVýjimky(ex.Message);
            }
        }

        /// <summary>
        /// Migration runs only while the per-user data folder does not exist yet. It moves the
        /// settings file and the feed files whose names are the prefix, digits and the extension,
        /// then deletes the old folder. Directory.Delete without recursion throws if other files
        /// remain there.
        /// </summary>
        void PřeveďData()
        {
            if (!Directory.Exists(SložkaSDaty))
            {
                Directory.CreateDirectory(SložkaSDaty);
                Directory.CreateDirectory(SložkaSDaty + Kanál.SložkaSKanály);
                if (File.Exists(SložkaSProgramem + Třídy.Nastavení.JménoSouboru))
                    File.Move(SložkaSProgramem + Třídy.Nastavení.JménoSouboru, SložkaSDaty + Třídy.Nastavení.JménoSouboru);
                if (Directory.Exists(SložkaSProgramem + Kanál.SložkaSKanály))
                {
                    DirectoryInfo kanályAdresář = new DirectoryInfo(SložkaSProgramem + Kanál.SložkaSKanály);
                    FileInfo[] kanályCesty = kanályAdresář.GetFiles(Kanál.PrefixSouboru + "*" + Kanál.PříponaSouboru);
                    foreach (FileInfo kanál in kanályCesty)
                    {
                        if (Regex.IsMatch(kanál.Name, "^" + Kanál.PrefixSouboru + @"\d+" + Kanál.PříponaSouboru + "$"))
                            File.Move(SložkaSProgramem + Kanál.SložkaSKanály + @"\" + kanál.Name, SložkaSDaty + Kanál.SložkaSKanály + @"\" + kanál.Name);
                    }
                    Directory.Delete(SložkaSProgramem + Kanál.SložkaSKanály);
                }
            }
        }

        /// <summary>
        /// Loads the settings and applies the sync menu state and timer interval. Then it loads
        /// each feed file whose relative path matches RegexCesty. A feed that fails to load is
        /// reported and skipped, so the others still load. When the folder is missing, kanály keeps
        /// its previous contents.
        /// </summary>
        void NačtiData()
        {
            nastavení = Třídy.Nastavení.Načti();
            OvěřeníMenuSynchronizace();

            časovač.Interval = new TimeSpan(nastavení.Kanály_IntervalHod, nastavení.Kanály_IntervalMin, 0);
            if (Directory.Exists(SložkaSDaty + Kanál.SložkaSKanály))
            {
                DirectoryInfo kanályAdresář = new DirectoryInfo(SložkaSDaty + Kanál.SložkaSKanály);
                FileInfo[] kanályCesty = kanályAdresář.GetFiles(Kanál.PrefixSouboru + "*" + Kanál.PříponaSouboru);
                kanály = new List<Kanál>();
                foreach (FileInfo kanál in kanályCesty)
                {
                    if (Regex.IsMatch(Kanál.SložkaSKanály + @"\" + kanál.Name, Kanál.RegexCesty))
                    {
                        try
                        {
                            kanály.Add(Kanál.NačtiKanál(SložkaSDaty + Kanál.SložkaSKanály + @"\" + kanál.Name));
                        }
                        catch (Exception ex)
                        {
                            StatickéMetody.ZpracováníVýjimky(ex.Message);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Fills the UI from the loaded data. At start-up it also applies the saved window state,
        /// size and grid proportions, and the start-minimised rule. Feeds are listed by title, each
        /// with a background favicon load that refreshes the grid when it finishes.
        /// </summary>
        void PředejDataUiPrvkům(bool přiSpuštění)
        {
            popis.NavigateToString(StatickéMetody.FormátujHTMLText());

            if (přiSpuštění)
            {
                předchozíStatus = WindowState;
                // rozměry
                if (nastavení.Okno_UkládáníRozměrů)
                {
                    if (nastavení.Rozměry_OknoMaximalizováno)
                        WindowState = WindowState.Maximized;
                    else
                        WindowState = WindowState.Normal;
                    // Setting předchozíStatus after the saved state is applied makes a later
                    // restore from the tray return to the saved state.
                    předchozíStatus = WindowState;

                    Width = nastavení.Rozměry_ŠířkaOkna;
                    Height = nastavení.Rozměry_VýškaOkna;
                }
                // rozložení
                if (nastavení.Okno_UkládáníRozložení)
                {
                    // Saved proportions become star lengths, so each row or column shares the
                    // space in proportion to its value.
                    řádekPoložka.Height = new GridLength(nastavení.Rozložení_ŘádekPoložka, GridUnitType.Star);
                    řádekPoložky.Height = new GridLength(nastavení.Rozložení_ŘádekPoložky, GridUnitType.Star);
                    sloupecKanály.Width = new GridLength(nastavení.Rozložení_SloupecKanály, GridUnitType.Star);
                    sloupecPoložky.Width = new GridLength(nastavení.Rozložení_SloupecPoložky, GridUnitType.Star);
                }
                // MiniMód
                if ((nastavení.Start_MiniAutoStart && App.Args.Length == 1 && App.Args[0] == "/autostart") || (nastavení.Start_MiniNormalStart && App.Args.Length == 0))
                    WindowState = WindowState.Minimized;
            }

            skrytéPoložky.IsChecked = nastavení.Menu_SkrytéPoložky;
            // Clearing the grid first lets this method be called again after a sync or undo
            // without duplicate rows.
            tabulkaKanálů.Items.Clear();
            foreach (Kanál kanál in kanály.OrderBy(k => k.Titulek))
            {
                if (!tabulkaKanálů.Items.Contains(kanál))
                    tabulkaKanálů.Items.Add(kanál);

                BackgroundWorker vlákno = new BackgroundWorker();
                vlákno.DoWork += (x, y) => kanál.NačtiFavicon();
                vlákno.RunWorkerCompleted += (x, y) => AktualizujSeznamKanálů();
                vlákno.RunWorkerAsync();
            }

            AktualizujSeznamKanálů();
            ZobrazitVšechnyPoložky(null, null);
        }

        /// <summary>
        /// Escape calls Close, which goes through ZavíráníOkna and may only hide the window into
        /// the tray.
        /// </summary>
        void ZaregistrujUdálosti()
        {
            this.StateChanged += ZměnaStavuOkna;
            this.PreviewKeyDown += (x, y) =>
            {
                if (y.Key == Key.Escape)
                    Close();
            };
        }

        /// <summary>
        /// Attaches key gestures to the static commands. F5 gets two gestures, F5 and Ctrl+R.
        /// </summary>
        void InicializujProměnné()
        {
            HlavníOkno.AltF4.InputGestures.Add( new KeyGesture(Key.F4, ModifierKeys.Alt));
            HlavníOkno.CtrlA.InputGestures.Add( new KeyGesture(Key.A, ModifierKeys.Control));
            HlavníOkno.CtrlE.InputGestures.Add( new KeyGesture(Key.E, ModifierKeys.Control));
            HlavníOkno.CtrlF5.InputGestures.Add( new KeyGesture(Key.F5, ModifierKeys.Control));
            HlavníOkno.CtrlF.InputGestures.Add( new KeyGesture(Key.F, ModifierKeys.Control));
            HlavníOkno.CtrlI.InputGestures.Add( new KeyGesture(Key.I, ModifierKeys.Control));
            HlavníOkno.CtrlN.InputGestures.Add( new KeyGesture(Key.N, ModifierKeys.Control));
            HlavníOkno.CtrlO.InputGestures.Add( new KeyGesture(Key.O, ModifierKeys.Control));
            HlavníOkno.CtrlV.InputGestures.Add( new KeyGesture(Key.V, ModifierKeys.Control));
            HlavníOkno.CtrlY.InputGestures.Add( new KeyGesture(Key.Y, ModifierKeys.Control));
            HlavníOkno.CtrlZ.InputGestures.Add( new KeyGesture(Key.Z, ModifierKeys.Control));
            HlavníOkno.Del.InputGestures.Add( new KeyGesture(Key.Delete));
            HlavníOkno.F1.InputGestures.Add( new KeyGesture(Key.F1));
            HlavníOkno.F2.InputGestures.Add( new KeyGesture(Key.F2));
            HlavníOkno.F3.InputGestures.Add( new KeyGesture(Key.F3));
            HlavníOkno.F5.InputGestures.Add( new KeyGesture(Key.F5));
            HlavníOkno.F5.InputGestures.Add( new KeyGesture(Key.R, ModifierKeys.Control));
            HlavníOkno.ShiftDel.InputGestures.Add( new KeyGesture(Key.Delete, ModifierKeys.Shift));

             // Debounce timer for saving settings: each Tick stops it first, so the settings are
             // saved once per burst of changes.
             časovačUložení = new DispatcherTimer();
            časovačUložení.Interval = new TimeSpan(0, 0, 0, 0, 500);
            časovačUložení.Tick += (x, y) => 
            {
                časovačUložení.Stop();
                nastavení.Ulož(); 
            };
            // Auto-refresh ticks pass the timer as sender, which marks those runs as automatic.
            časovač.Tick += AktualizovatVšechnyKanály;

            // The tray icon image is read from an embedded application resource.
            System.IO.Stream iconStream = System.Windows.Application.GetResourceStream(new Uri("/RSS%20čtečka;component/Okna/Obrázky/Ikonka.ico", UriKind.Relative)).Stream;
            notifikace.Icon = new Drawing.Icon(iconStream);
            notifikace.Text = "RSS čtečka";
            // Clicking a balloon tip brings the window back.
            notifikace.BalloonTipClicked += (x, y) => ZobrazOkno();
            notifikace.MouseUp += StiskTlačítka;
            notifikace.Visible = false;
            CoInternetSetFeatureEnabled(21, 2, true);
        }

        /// <summary>
        /// Enables the auto-refresh timer according to the settings. At start-up it can also
        /// refresh all feeds, counted as automatic because the timer is passed as sender, and start
        /// a silent version check on a worker.
        /// </summary>
        void SpusťFunkce(bool přiSpuštění)
        {
            časovač.IsEnabled = nastavení.Kanály_AutoAktualizace;

            if (přiSpuštění)
            {
                if(nastavení.Start_AktualizaceKanálů)
                    this.AktualizovatVšechnyKanály(časovač, EventArgs.Empty);
                if (nastavení.Start_KontrolaAktualizací)
                {
                    BackgroundWorker vlákno = new BackgroundWorker();
                    vlákno.DoWork += (x, y) => NováVerze();
                    vlákno.RunWorkerAsync();
                }
            }
        }

        /// <summary>
        /// Silent check: nothing is shown when the installed version is current, and errors are not
        /// shown.
        /// </summary>
        void NováVerze()
        {
            this.NováVerze(false);
        }

        /// <summary>
        /// Builds a label such as "v1.4", or "v1.4.2" when the third part is non-zero, asks whether
        /// to download, and on Yes opens the download address with the shell. Errors are shown only
        /// for a manual check.
        /// </summary>
        void NováVerze(bool upozornitNaAktuálníVerzi)
        {
            try
            {
                if (informaceOProgramu.ExistujeNováVerze())
                {
                    string verze = "v" + informaceOProgramu.NováVerze[0] + "." + informaceOProgramu.NováVerze[1];
                    if (informaceOProgramu.NováVerze[2] != 0)
                        verze += "." + informaceOProgramu.NováVerze[2];
                    if (MessageBox.Show("Nová verze RSS čtečky (" + verze + ") je k dispozici.\n\nPřejete si ji stáhnout?", "RSS čtečka " + verze, MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                        Process.Start(informaceOProgramu.UrlNovéVerze);
                }
                else if (upozornitNaAktuálníVerzi)
                {
                    MessageBox.Show("Vaše verze programu RSS čtečka je nejaktuálnější.", "Aktuální verze", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                }
            }
            catch (Exception ex)
            {
                if (upozornitNaAktuálníVerzi)
                {
                    StatickéMetody.ZpracováníVýjimky(ex.Message);
                }
            }
        }

        /// <summary>
        /// Native urlmon function. Its int result is returned but not read by the caller.
        /// </summary>
        [DllImport("urlmon.dll")]
        [return: MarshalAs(UnmanagedType.Error)]

        static extern int CoInternetSetFeatureEnabled(

            int featureEntry,
            [MarshalAs(UnmanagedType.U4)] int dwFlags,
            bool fEnable);

        // zkratky
        public static RoutedCommand AltF4 = new RoutedCommand();
        public static RoutedCommand CtrlA = new RoutedCommand();
        public static RoutedCommand CtrlE = new RoutedCommand();
        public static RoutedCommand CtrlF5 = new RoutedCommand();
        public static RoutedCommand CtrlF = new RoutedCommand();
        public static RoutedCommand CtrlI = new RoutedCommand();
        public static RoutedCommand CtrlN = new RoutedCommand();
        public static RoutedCommand CtrlO = new RoutedCommand();
        public static RoutedCommand CtrlV = new RoutedCommand();
        public static RoutedCommand CtrlY = new RoutedCommand();
        public static RoutedCommand CtrlZ = new RoutedCommand();
        public static RoutedCommand Del = new RoutedCommand();
        public static RoutedCommand F1 = new RoutedCommand();
        public static RoutedCommand F2 = new RoutedCommand();
        public static RoutedCommand F3 = new RoutedCommand();
        /// <summary>
        /// This single command is bound to both F5 and Ctrl+R in InicializujProměnné.
        /// </summary>
        public static RoutedCommand F5 = new RoutedCommand();
        public static RoutedCommand ShiftDel = new RoutedCommand();
    }
}
