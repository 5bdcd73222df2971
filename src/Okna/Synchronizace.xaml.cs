using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Security.Policy;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using RSS_čtečka.Třídy;
using System.ComponentModel;
using System.Windows.Threading;

namespace RSS_čtečka.Okna
{
    /// <summary>
    /// Interakční logika pro Synchronizace.xaml
    /// </summary>
    public partial class Synchronizace : Window
    {
        /// <summary>
        /// Získá nebo nastaví, zda synchronizace proběhla v pořádku.
        /// </summary>
        public bool Úspěch { get; set; }
        /// <summary>
        /// Získá nebo nastaví synchronizované kanály.
        /// </summary>
        public List<Kanál> Kanály { get; set; }
        private NastaveníSynchronizace nastavení;
        private bool upload;

        /// <summary>
        /// Vytvoří instanci okna synchronizace.
        /// </summary>
        /// <param name="nastavení">Nastavení synchronizace.</param>
        /// <param name="upload">Nastavuje, zda data nahrát, nebo stáhnout.</param>
        public Synchronizace(NastaveníSynchronizace nastavení, bool upload)
        {
            InitializeComponent();

            // Filled only by a download, and each download run clears it first.
            Kanály = new List<Kanál>();
            this.nastavení = nastavení;
            this.upload = upload;
            // Stays false unless a run ends with an empty error list. A download the user declines
            // also leaves it false.
            Úspěch = false;

            //Zavření okna klávesou Esc
            PreviewKeyDown += (x, y) =>
            {
                // Close raises Closing, so while Zavírání is attached the user is asked to
                // confirm.
                if (y.Key == Key.Escape)
                    Close();
            };

            //Spuštění synchronizace
            Loaded += (x, y) =>
            {
                // Starting on Loaded means the window and its progress bar are already shown. The
                // direction is fixed by upload for the window's lifetime, retries included.
                if (upload)
                    ProveďSynchronizaci_Upload();
                else
                    ProveďSynchronizaci_Download();
            };
        }

        /// <summary>
        /// Provede synchronizaci a uloží data na server.
        /// </summary>
        private void ProveďSynchronizaci_Upload()
        {
            // This catch covers only setting up the worker. Exceptions thrown inside DoWork arrive
            // as y.Error in RunWorkerCompleted.
            try
            {
                //Získání chyb
                List<string> chyby = new List<string>();

                //Vytvoření nového vlákna
                var vlákno = new BackgroundWorker();
                // Required, otherwise ReportProgress throws InvalidOperationException.
                vlákno.WorkerReportsProgress = true;

                //Metoda používaná vláknem pro synchronizaci
                vlákno.DoWork += (x, y) =>
                {
                    //Zjištění počtu klaálů, které je nutné nahrát
                    List<string> kanály = new List<string>();
                    if (Directory.Exists(HlavníOkno.SložkaSDaty + Kanál.SložkaSKanály))
                    {
                        //Určení souborů s kanály
                        DirectoryInfo složka = new DirectoryInfo(HlavníOkno.SložkaSDaty + Kanál.SložkaSKanály);


                        // The wildcard also matches other text between prefix and extension, so
                        // the regex keeps only prefix, digits and the exact extension.
                        foreach (var soubor in složka.GetFiles(Kanál.PrefixSouboru + "*" + Kanál.PříponaSouboru))
                        {
                            //Určení, zda se jedná o soubor s kanálem
                            if (Regex.IsMatch(soubor.Name, "^" + Kanál.PrefixSouboru + @"\d+" + Kanál.PříponaSouboru + "$"))
                                kanály.Add(soubor.Name);
                        }
                    }
                    else
                    {
                        //Vytvoření složek pro data, pokud neexistují
                        if (!Directory.Exists(HlavníOkno.SložkaSDaty))
                            Directory.CreateDirectory(HlavníOkno.SložkaSDaty);

                        // With no local channel folder the list stays empty, yet the steps below
                        // still empty the server channel folder.
                        Directory.CreateDirectory(HlavníOkno.SložkaSDaty + @"\" + Kanál.SložkaSKanály + @"\");
                    }

                    //Určení postupu v procentech
                    int postupVProcentech = 100 / (kanály.Count + 5);
                    // Five fixed steps besides the channels, with integer division. Example: 10
                    // channels give 100 / 15 = 6, so the last report is 90 and the completion
                    // handler sets 100. More than 95 channels give 0, and the bar stays at 0 until
                    // the end.
                    int číslo = 1;

                    //Indikace stavu synchronizace (od tohoto bodu až do konce synchronizace nejsou data kompletní)
                    ZapišStav("Nahrávám informace o průbehu synchronizace...");
                    // The server is marked incomplete before anything changes. An interrupted
                    // upload therefore leaves "False" there, and a later download warns about it.
                    try { NahrajSoubor("isComplete.txt", Encoding.UTF8.GetBytes("False")); }
                    catch (Exception e) { chyby.Add(e.Message); chyby.Add("Nahrání informací o průbehu synchronizace se nezdařilo."); }
                    vlákno.ReportProgress(postupVProcentech * číslo); číslo++;

                    //Nahrání nastavení
                    ZapišStav("Nahrávám nastavení programu...");
                    try { NahrajSoubor(Třídy.Nastavení.JménoSouboru); }
                    catch (Exception e) { chyby.Add(e.Message); chyby.Add("Nahrání nastavení programu se nezdařilo."); }
                    vlákno.ReportProgress(postupVProcentech * číslo); číslo++;

                    //Vytvoření složky pro kanály na serveru
                    ZapišStav("Vytvářím složku pro kanály...");
                    // Returning from DoWork ends the run with the error listed, since no channel
                    // can be uploaded without the folder.
                    try { VytvořSložku(Kanál.SložkaSKanály); }
                    catch (Exception e) { chyby.Add(e.Message); chyby.Add("Vytvoření složky pro kanály se nezdařilo."); return; /* V pokračování by nebylo možné bez vytvoření složky kanály nahrát */ }
                    vlákno.ReportProgress(postupVProcentech * číslo); číslo++;

                    //Smazání obsahu složky s kanály na serveru
                    ZapišStav("Mažu soubory ve složce s kanály...");
                    // Server channel files are removed before uploading so channels deleted
                    // locally do not remain. On failure the run stops, so files are not stored
                    // twice.
                    try { SmažSložku(Kanál.SložkaSKanály); }
                    catch (Exception e) { chyby.Add(e.Message); chyby.Add("Smazání souborů ve složce s kanály se nezdařilo."); return; /* V pokračování by se kanály vícekrát ukládaly */ }
                    vlákno.ReportProgress(postupVProcentech * číslo); číslo++;

                    //Nahrání kanálů na server
                    foreach (var kanál in kanály)
                    {
                        // číslo is 5 at the first channel, so číslo - 4 counts from 1 to N.
                        ZapišStav("Nahrávám kanály (" + (číslo - 4) + " / " + kanály.Count + ")...");
                        try { NahrajSoubor(Kanál.SložkaSKanály + "/" + kanál); }
                        catch (Exception e) { chyby.Add(e.Message); chyby.Add("Nahrání souboru " + kanál + " se nezdařilo."); }
                        vlákno.ReportProgress(postupVProcentech * číslo); číslo++;
                    }

                    // "True" is written only when every earlier step succeeded. Any error keeps
                    // the server marked incomplete.
                    if (chyby.Count < 1)
                    {
                        //Indikace jakékoliv chyby až do konce synchronizace (pokud nebyla žádná chyba nastavit stav synchronizace)
                        ZapišStav("Nahrávám informace o průbehu synchronizace...");
                        try { NahrajSoubor("isComplete.txt", Encoding.UTF8.GetBytes("True")); }
                        catch (Exception e) { chyby.Add(e.Message); chyby.Add("Nahrání informací o průbehu synchronizace se nezdařilo."); }
                        vlákno.ReportProgress(postupVProcentech * číslo); číslo++;
                    }

                    //Označení, že synchronizace proběhla v pořádku
                    if (chyby.Count < 1)
                        Úspěch = true;
                };
                //Přesunutí progressbaru
                vlákno.ProgressChanged += (x, y) =>
                {
                    // Raised on the UI thread that called RunWorkerAsync.
                    PosuňProgressBar(y.ProgressPercentage);
                };
                //Ukončení synchronizace
                vlákno.RunWorkerCompleted += (x, y) =>
                {
                    //Kompletní posun s ohledem na případnou chybu
                    PosuňProgressBar(100);

                    //Pokud byly chyby (nebylo důležité je vyhodit, všechny se zapsaly již v předchozím vlákně a indikovaly se programu, že nejsou kompletní)
                    if (chyby.Count > 0 || y.Error != null)
                    {
                        // An exception escaping DoWork is added to the same list shown to the
                        // user.
                        if (y.Error != null)
                            chyby.Add(y.Error.Message);

                        //Nastavení stavu na chybu synchronizace a povolení opakování synchronizace
                        ZapišStav("Při synchronizaci nastala chyba.");
                        // Retry is offered only after a failed run.
                        tlačítkoOpakovat.IsEnabled = true;

                        //Zobrazení případných chyb
                        MessageBox.Show(string.Join("\n", chyby), "Varování", MessageBoxButton.OK, MessageBoxImage.Warning);

                        //Zavření okna v případě, že program byl proveden ukončen
                        if (App.ProbíháVypnutí)
                        {
                            // During application shutdown the confirmation handler is detached, so
                            // no prompt can cancel this Close.
                            Closing -= Zavírání;
                            Close();
                        }
                    }
                    else
                    {
                        //Nastavení stavu na synchronizace dokončena a povolení zrušení
                        ZapišStav("Synchronizace byla úspěšně dokončena.");

                        //Zavření okna
                        Closing -= Zavírání;
                        // Detaching Zavírání first lets a successful run close without asking.
                        Close();
                    }
                };

                //Spuštění synchronizace
                vlákno.RunWorkerAsync();
            }
            catch (Exception chyba) { Třídy.StatickéMetody.ZpracováníVýjimky(chyba.Message); }
        }

        /// <summary>
        /// Provede synchronizaci a stáhne data ze serveru.
        /// </summary>
        private void ProveďSynchronizaci_Download()
        {
            // Clearing first keeps a retry from adding the same channels twice.
            Kanály.Clear();

            try
            {
                //Získání chyb
                List<string> chyby = new List<string>();

                //Vytvoření nového vlákna
                var vlákno = new BackgroundWorker();
                vlákno.WorkerReportsProgress = true;

                //Metoda používaná vláknem pro synchronizaci
                vlákno.DoWork += (x, y) =>
                {
                    //Vytvoření složek pro data, pokud neexistují
                    if (!Directory.Exists(HlavníOkno.SložkaSDaty))
                        Directory.CreateDirectory(HlavníOkno.SložkaSDaty);

                    // Settings are saved into the data folder below, so the folders must exist.
                    if (!Directory.Exists(HlavníOkno.SložkaSDaty + @"\" + Kanál.SložkaSKanály + @"\"))
                        Directory.CreateDirectory(HlavníOkno.SložkaSDaty + @"\" + Kanál.SložkaSKanály + @"\");

                    //Zjištění počtu klaálů, které je nutné stáhnout
                    ZapišStav("Získávám seznam souborů ke stažení...");
                    List<string> kanály;
                    // Without the listing there is nothing to download, so the run stops.
                    try { kanály = ZískejSeznamSouborů(Kanál.SložkaSKanály); }
                    catch (Exception e) { chyby.Add(e.Message); chyby.Add("Seznam souborů ke stažení se nepodařil získat."); return; }

                    //Určení postupu v procentech
                    int postupVProcentech = 100 / (kanály.Count + 3);
                    // Three fixed steps besides the channels: listing, completion flag and
                    // settings. Example: 5 channels give 100 / 8 = 12.
                    int číslo = 1;
                    // The first step, the listing, is done.
                    vlákno.ReportProgress(postupVProcentech * číslo); číslo++;

                    //Odmítnutí stahování, pokud neexistují žádná data
                    if (kanály.Count < 1 && MessageBox.Show("Na serveru nebyla nalezena žádná data ke stažení.\nOpravdu chcete provést synchronizaci?", "Potvrzení", MessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes) { return; }

                    //Kontrola příznaku kompletních dat
                    ZapišStav("Stahuji informace o průbehu synchronizace...");
                    string jeKompletní = "";
                    try
                    {
                        // A missing or unreadable flag counts as "False", so the user is asked to
                        // confirm.
                        jeKompletní = StáhniSouborString("isComplete.txt");
                    }
                    catch (Exception) { jeKompletní = "False"; }

                    // Only the exact text "True", as an upload writes it, counts as complete.
                    // Declining here or above returns with no error, so the completion handler
                    // takes the success branch and closes the window while Úspěch stays false.
                    // Callers must check Úspěch.
                    if (jeKompletní != "True" && MessageBox.Show("Předchozí synchronizace nebyla kompletně dokončena, může proto obsahovat poškozené soubory nebo nemusí být kompletní.\nOpravdu chcete provést synchronizaci?", "Potvrzení", MessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes) { return; }
                    vlákno.ReportProgress(postupVProcentech * číslo); číslo++;

                    //Stažení kanálů z kanály
                    foreach (var kanál in kanály)
                    {
                        // číslo is 3 at the first channel, so číslo - 2 counts from 1 to N.
                        ZapišStav("Stahuji kanály (" + (číslo - 2) + " / " + kanály.Count + ")...");
                        try
                        {
                            // Channels are parsed straight from the response and are not written
                            // to disk here. The nested catches tell a failed download from a
                            // failed parse.
                            using (var reakce = StáhniSoubor(Kanál.SložkaSKanály + "/" + kanál))
                            using (var proud = reakce.GetResponseStream())
                            {
                                // Kanály is filled from the worker thread, so read it only after
                                // the run completes.
                                try { Kanály.Add(Kanál.NačtiKanál(proud)); }
                                catch (Exception e) { chyby.Add(e.Message); chyby.Add("Uložení souboru " + kanál + " se nezdařilo."); }
                            }
                        } catch (Exception e) { chyby.Add(e.Message); chyby.Add("Stažení souboru " + kanál + " se nezdařilo."); }
                        vlákno.ReportProgress(postupVProcentech * číslo); číslo++;
                    }

                    //Stažení a uložení nastavení (pokud nebyly chyby)
                    if (chyby.Count < 1)
                    {
                        // The local settings file is overwritten only when every channel came
                        // through, so a partial download leaves it as it was.
                        ZapišStav("Stahuji nastavení programu...");
                        try
                        {
                            using (var reakce = StáhniSoubor(Třídy.Nastavení.JménoSouboru))
                            using (var proud = reakce.GetResponseStream())
                            {
                                try { UložSoubor(Třídy.Nastavení.JménoSouboru, proud); }
                                catch (Exception e) { chyby.Add(e.Message); chyby.Add("Uložení nastavení programu se nezdařilo."); }
                            }
                        } catch (Exception e) { chyby.Add(e.Message); chyby.Add("Stažení nastavení programu se nezdařilo."); }
                        vlákno.ReportProgress(postupVProcentech * číslo); číslo++;
                    }

                    //Označení, že synchronizace proběhla v pořádku
                    if (chyby.Count < 1)
                        Úspěch = true;
                };
                //Přesunutí progressbaru
                vlákno.ProgressChanged += (x, y) =>
                {
                    PosuňProgressBar(y.ProgressPercentage);
                };
                //Ukončení synchronizace
                vlákno.RunWorkerCompleted += (x, y) =>
                {
                    //Kompletní posun s ohledem na případnou chybu
                    PosuňProgressBar(100);

                    //Pokud byly chyby (nebylo důležité je vyhodit, všechny se zapsaly již v předchozím vlákně) 
                    if (chyby.Count > 0 || y.Error != null)
                    {
                        if (y.Error != null)
                            chyby.Add(y.Error.Message);

                        //Nastavení stavu na chybu synchronizace a povolení opakování synchronizace
                        ZapišStav("Při synchronizaci nastala chyba.");
                        // Retry is offered only after a failed run.
                        tlačítkoOpakovat.IsEnabled = true;

                        //Zobrazení případných chyb
                        MessageBox.Show(string.Join("\n", chyby), "Varování", MessageBoxButton.OK, MessageBoxImage.Warning);
                    }
                    else
                    {
                        //Nastavení stavu na synchronizace dokončena a povolení zrušení
                        ZapišStav("Synchronizace byla úspěšně dokončena.");

                        //Zavření okna
                        Closing -= Zavírání;
                        Close();
                    }
                };

                //Spuštění synchronizace
                vlákno.RunWorkerAsync();
            }
            catch (Exception chyba) { Třídy.StatickéMetody.ZpracováníVýjimky(chyba.Message); }
        }

        /// <summary>
        /// Zapíše text do stavu synchronizace.
        /// </summary>
        /// <param name="text">Text, který se má zapsat.</param>
        private void ZapišStav(string text)
        {
            try
            {
                // Invoke blocks the caller until the UI thread has set the text, which lets the
                // worker thread update the label. Errors go to ZpracováníVýjimky instead of
                // stopping the run.
                stav.Dispatcher.Invoke(() =>
                {
                    stav.Text = text;
                }, DispatcherPriority.ApplicationIdle);
            }
            catch (Exception e) { Třídy.StatickéMetody.ZpracováníVýjimky(e.Message); }
        }

        /// <summary>
        /// Posune progressbar o dané číslo.
        /// </summary>
        /// <param name="číslo">Číslo s postupem.</param>
        private void PosuňProgressBar(int číslo)
        {
            try
            {
                progress.Dispatcher.Invoke(() =>
                {
                    // Callers pass values from 0 to 100.
                    progress.Value = číslo;
                }, DispatcherPriority.ApplicationIdle);
            }
            catch (Exception e) { Třídy.StatickéMetody.ZpracováníVýjimky(e.Message); }
        }

        /// <summary>
        /// Vytvoří složku na serveru.
        /// </summary>
        /// <param name="název">Název složky, která má být vytvořena.</param>
        private void VytvořSložku(string název)
        {
            try
            {
                // The trailing slash addresses a folder; the URL is Server/Složka/název/.
                var požadavek = (FtpWebRequest)WebRequest.Create(nastavení.Server + "/" + nastavení.Složka + "/" + název + "/");
                požadavek.Method = WebRequestMethods.Ftp.MakeDirectory;
                požadavek.KeepAlive = true;
                požadavek.Credentials = nastavení.PřihlašovacíÚdaje;
                požadavek.UsePassive = nastavení.PasivníRežim;

                using (var reakce = (FtpWebResponse)požadavek.GetResponse())
                { };
            }
            catch (WebException e) //Ignorování existující složky
            {
                // A 550 reply (ActionNotTakenFileUnavailable) is taken to mean the folder already
                // exists and is ignored. Any other status, or no response at all, is rethrown.
                using (var reakce = (FtpWebResponse)e.Response)
                    if (reakce == null || reakce.StatusCode != FtpStatusCode.ActionNotTakenFileUnavailable)
                        throw e;
            }
        }

        /// <summary>
        /// Smaže soubory ve složce na serveru.
        /// </summary>
        /// <param name="název">Název složky, která má být smazána.</param>
        private void SmažSložku(string název)
        {
            //Získání množiny souborů
            var soubory = ZískejSeznamSouborů(Kanál.SložkaSKanály);

            //Smazání souborů
            foreach (var soubor in soubory)
                SmažSoubor(Kanál.SložkaSKanály + "/" + soubor);
        }

        /// <summary>
        /// Smaže soubor na serveru.
        /// </summary>
        /// <param name="název">Název souboru, který má být smazán.</param>
        private void SmažSoubor(string název)
        {
            // GetResponse throws WebException on a failure reply, and the caller records it.
            var požadavek = (FtpWebRequest)WebRequest.Create(nastavení.Server + "/" + nastavení.Složka + "/" + název);
            požadavek.Method = WebRequestMethods.Ftp.DeleteFile;
            požadavek.KeepAlive = true;
            požadavek.Credentials = nastavení.PřihlašovacíÚdaje;
            požadavek.UsePassive = nastavení.PasivníRežim;

            using (var reakce = (FtpWebResponse)požadavek.GetResponse())
            { };
        }

        /// <summary>
        /// Nahraje soubor na server.
        /// </summary>
        /// <param name="soubor">Název souboru k nahrátí.</param>
        private void NahrajSoubor(string soubor)
        {
            // soubor is relative to the data folder and may include the channel subfolder, for
            // example SložkaSKanály + "/" + name.
            NahrajSoubor(soubor, File.ReadAllBytes(HlavníOkno.SložkaSDaty + @"/" + soubor));
        }

        /// <summary>
        /// Nahraje soubor na server.
        /// </summary>
        /// <param name="název">Název souboru k nahrátí.</param>
        /// <param name="byty">Byty tvořící soubor.</param>
        private void NahrajSoubor(string název, byte[] byty)
        {
            var požadavek = (FtpWebRequest)WebRequest.Create(nastavení.Server + "/" + nastavení.Složka + "/" + název);
            požadavek.Method = WebRequestMethods.Ftp.UploadFile;
            požadavek.KeepAlive = true;
            // ASCII transfer mode; the download side uses the same mode.
            požadavek.UseBinary = false;
            požadavek.Credentials = nastavení.PřihlašovacíÚdaje;
            požadavek.UsePassive = nastavení.PasivníRežim;
            požadavek.ContentLength = byty.Length;

            // The request stream must be written and closed before GetResponse. GetResponse then
            // completes the upload and throws on a failure reply.
            using (var proud = požadavek.GetRequestStream())
                proud.Write(byty, 0, byty.Length);

            using (var reakce = (FtpWebResponse)požadavek.GetResponse())
            { }
        }

        /// <summary>
        /// Získá seznam souborů na serveru.
        /// </summary>
        /// <param name="složka">Složka ve které bude hledání probíhat.</param>
        /// <returns>Seznam nalezených souborů.</returns>
        private List<string> ZískejSeznamSouborů(string složka)
        {
            // ListDirectory returns names only, one per line.
            var požadavek = (FtpWebRequest)WebRequest.Create(nastavení.Server + "/" + nastavení.Složka + "/" + složka + "/");
            požadavek.Method = WebRequestMethods.Ftp.ListDirectory;
            požadavek.KeepAlive = true;
            požadavek.UseBinary = false;
            požadavek.Credentials = nastavení.PřihlašovacíÚdaje;
            požadavek.UsePassive = nastavení.PasivníRežim;

            using (var reakce = (FtpWebResponse)požadavek.GetResponse())
            using (var proud = reakce.GetResponseStream())
            using (var čtenář = new StreamReader(proud))
            {
                List<string> soubory = new List<string>();

                while (!čtenář.EndOfStream)
                {
                    // Some servers list entries with a path, so only the part after the last '/'
                    // is kept.
                    var část = čtenář.ReadLine().Split('/');
                    var soubor = část[část.Length - 1];

                    //Získání pouze souborů s kanály
                    if (Regex.IsMatch(soubor, "^" + Kanál.PrefixSouboru + @"\d+" + Kanál.PříponaSouboru + "$"))
                        soubory.Add(soubor);
                }

                // Only names matching the channel pattern are returned, so deleting and
                // downloading never touch other server files. An empty folder gives an empty list.
                return soubory;
            }
        }

        /// <summary>
        /// Downloads the specified file from the server.
        /// </summary>
        /// <param name="soubor">Název souboru.</param>
        private FtpWebResponse StáhniSoubor(string soubor)
        {
            var požadavek = (FtpWebRequest)WebRequest.Create(nastavení.Server + "/" + nastavení.Složka + "/" + soubor);
            požadavek.Method = WebRequestMethods.Ftp.DownloadFile;
            požadavek.KeepAlive = true;
            požadavek.UseBinary = false;
            požadavek.Credentials = nastavení.PřihlašovacíÚdaje;
            požadavek.UsePassive = nastavení.PasivníRežim;

            // The caller owns the response and must dispose it.
            return (FtpWebResponse)požadavek.GetResponse();
        }

        /// <summary>
        /// Stáhne soubor ze serveru do stringu.
        /// </summary>
        /// <param name="soubor">Název souboru ke stažení.</param>
        /// <returns>Stahovaný obsah.</returns>
        private string StáhniSouborString(string soubor)
        {
            using (var reakce = StáhniSoubor(soubor))
            using (var proud = reakce.GetResponseStream())
            using (var čtenář = new StreamReader(proud))
                return čtenář.ReadToEnd();
        }

        /// <summary>
        /// Uloží soubor do složky s daty.
        /// </summary>
        /// <param name="soubor">Požadovaný název souboru.</param>
        /// <param name="stream">Proudový stream ze kterého se soubor získá.</param>
        private void UložSoubor(string soubor, Stream stream)
        {
            //Vytvoření složky, pokud neexistuje
            if (!Directory.Exists(HlavníOkno.SložkaSDaty))
                Directory.CreateDirectory(HlavníOkno.SložkaSDaty);

            //Získání bytů z proudu
            using (var paměť = new MemoryStream())
            {
                // Buffering first means a failure while reading the stream leaves any existing
                // local file untouched. WriteAllBytes then overwrites it.
                stream.CopyTo(paměť);

                //Uložení bytů do souboru
                File.WriteAllBytes(HlavníOkno.SložkaSDaty + "/" + soubor, paměť.ToArray());
            }
        }

        /// <summary>
        /// Zavření okna.
        /// </summary>
        /// <param name="sender">Objekt, který událost vyvolal.</param>
        /// <param name="e">Data události pro událost, která může být zrušena.</param>
        private void Zavírání(object sender, CancelEventArgs e)
        {
            try
            {
                MessageBoxResult odpověď = MessageBox.Show("Opravdu chcete zrušit synchronizaci?", "Zrušení synchronizace", MessageBoxButton.YesNo, MessageBoxImage.Question);
                // Only Yes lets the window close. If the prompt itself throws, Cancel stays false
                // and the window closes.
                e.Cancel = odpověď != MessageBoxResult.Yes;
            }
            catch (Exception chyba) { Třídy.StatickéMetody.ZpracováníVýjimky(chyba.Message); }
        }

        /// <summary>
        /// Opakování synchronizace.
        /// </summary>
        /// <param name="sender">Objekt, který událost vyvolal.</param>
        /// <param name="e">Data směrované události.</param>
        private void Opakovat(object sender, RoutedEventArgs e)
        {
            //Zablokování tlačítka a reset progressbaru
            tlačítkoOpakovat.IsEnabled = false;
            // The bar goes back to 0 and the same direction runs again. For downloads, Kanály is
            // cleared first.
            PosuňProgressBar(0);

            //Provedení synchronizace
            if (upload)
                ProveďSynchronizaci_Upload();
            else
                ProveďSynchronizaci_Download();
        }

        /// <summary>
        /// Zrušení synchronizace.
        /// </summary>
        /// <param name="sender">Objekt, který událost vyvolal.</param>
        /// <param name="e">Data směrované události.</param>
        private void Zrušit(object sender, RoutedEventArgs e)
        {
            // Goes through Closing, so the user confirms while Zavírání is attached.
            Close();
        }
    }
}
