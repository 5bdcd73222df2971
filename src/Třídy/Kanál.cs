/*
 * Keeps one RSS or Atom feed subscription. It downloads and parses the feed over HTTP, holds the
 * entries in a dictionary keyed by Položka's content hash, and saves everything to a numbered XML
 * file in the data folder. NastavVerziKanálu detects the format and stores it in the shared typ
 * field, and every parsing branch reads that field, so it must run on the root element before any
 * of them. A fetch first prunes expired entries, then merges each parsed entry: known entries keep
 * their state, and changed read ones become Upraveno. UložKanál writes the attributes and Polozka
 * elements that NačtiKanál reads back, and the file number comes either from the file name or from
 * the first free number on the first save. Favicons are fetched from the feed's host, decoded on
 * the image's dispatcher thread and kept as Base64 so they survive a reload.
 */
using System;
using System.Collections.Generic;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using System.Xml;
using RSS_čtečka.Okna;

namespace RSS_čtečka.Třídy {
    /// <summary>
    /// Obsahuje informace o nějakém kanálu, především jeho URL adresu, své položky a jejich stavy atd.
    /// </summary>
    public class Kanál {
        /// <summary>
        /// Obsahuje unikátní přírůstkové číslo, které jednoznačně identifikuje daný kanál.
        /// </summary>
        private int čísloKanálu;
        /// <summary>
        /// Obsahuje původní favicon pro tento kanál.
        /// </summary>
        private BitmapImage původníFavicon;
        /// <summary>
        /// Kolekce obsahující unikátní položky uložené v kanálu.
        /// </summary>
        private Dictionary<string, Položka> položky;
        /// <summary>
        /// Typ tohoto kanálu.
        /// </summary>
        private TypKanálu typ;

        #region Public properties

        /// <summary>
        /// Vrátí název složky s jednotlivými kanály.
        /// </summary>
        public static string SložkaSKanály { get { return "kanaly"; } }
        /// <summary>
        /// Vrátí prefix souborů s jednotlivými kanály.
        /// </summary>
        public static string PrefixSouboru { get { return "kanal"; } }
        /// <summary>
        /// Vrátí příponu souborů s jednotlivými kanály.
        /// </summary>
        public static string PříponaSouboru { get { return ".xml"; } }
        /// <summary>
        /// Vrátí regulární výraz, na který dané cesty musí odpovídat.
        /// </summary>
        public static string RegexCesty { get { return "^" + SložkaSKanály + @"\\" + PrefixSouboru + @"\d+\" + PříponaSouboru + "$"; } }
        /// <summary>
        /// Obsahuje adresu RSS kanálu.
        /// </summary>
        public string Adresa { get; set; }
        /// <summary>
        /// Vrací nebo nastavuje maximální životnost položek daného kanálu.
        /// Pokud se jedná o nulu, pak budou uchovávány stále. Jinak se bude jednat o čas (týden, dva dny a čtyři hodiny apod.).
        /// </summary>
        public TimeSpan ČasStaréPoložky { get; set; }
        /// <summary>
        /// Vrací nebo nastavuje aktuální číslo souboru daného kanálu.
        /// </summary>
        public int ČísloKanálu { get { return čísloKanálu; } set { čísloKanálu = value; } }
        /// <summary>
        /// Vrací favicon pro tento kanál.
        /// </summary>
        public BitmapImage Favicon { get { return favicon; } }
        /// <summary>
        /// Vrací počet nepřečtených položek.
        /// </summary>
        public int NepřečtenýchPoložek { get { return PočetNepřečtenýchPoložek(); } }
        /// <summary>
        /// Vrací kolekci unikátních položek uložených v tomto kanálu.
        /// </summary>
        public Dictionary<string, Položka> Položky { get { return položky; } }
        /// <summary>
        /// Obsahuje název RSS kanálu z jeho vlastních hodnot.
        /// </summary>
        public string Titulek { get; set; }
        /// <summary>
        /// Vrací typ tohoto kanálu.
        /// </summary>
        public TypKanálu Typ { get { return typ; } }
        /// <summary>
        /// Vrací web pro tento kanál. Na začátku tohoto URL je použit host z obsažené URL adresy.
        /// </summary>
        public string Web { get { return web; } }

        #endregion // Public properties

        /// <summary>
        /// Obsahuje favicon pro tento kanál.
        /// </summary>
        private BitmapImage favicon = new BitmapImage(new Uri("/RSS čtečka;component/Okna/Obrázky/Kanál.png", UriKind.Relative));
        /// <summary>
        /// Obsahuje kódování favicon pro tento kanál.
        /// </summary>
        private string faviconBase64 = string.Empty;
        /// <summary>
        /// Obsahuje web pro tento kanál. Na začátku tohoto URL je použit host z obsažené URL adresy.
        /// </summary>
        private string web = string.Empty;
        /// <summary>
        /// Vytvoří novou instanci této třídy pro kanál s <paramref name="adresa"/>.
        /// </summary>
        public Kanál(string adresa) {
            Adresa = adresa;
            ČasStaréPoložky = TimeSpan.Zero;
            // původníFavicon keeps the packaged default image so that a favicon which fails to
            // decode can be reverted to it.
            this.původníFavicon = favicon;
            položky = new Dictionary<string, Položka>();
            // Titulek starts as the raw address until NasatavVýchozíHodnoty finds the feed's own
            // title.
            Titulek = adresa;
            web = new Uri(adresa).Host;
        }
        /// <summary>
        /// Vytvoří novou instanci této třídy pro kanál s <paramref name="adresa"/>,
        /// <paramref name="čísloKanálu"/>, <paramref name="původníFavicon"/> a <paramref name="faviconBase64"/>.
        /// </summary>
        private Kanál(string adresa, int čísloKanálu, BitmapImage původníFavicon, string faviconBase64) {
            // Called only from NačtiKanál; Titulek is not set here but assigned by that caller
            // right after construction.
            Adresa = adresa;
            ČasStaréPoložky = TimeSpan.Zero;
            this.čísloKanálu = čísloKanálu;
            položky = new Dictionary<string, Položka>();
            web = new Uri(adresa).Host;
            // A null image keeps the packaged default in both fields, and the faviconBase64
            // argument is then ignored, so the field stays empty and the next save writes an empty
            // Favicon attribute.
            if (původníFavicon != null) {
                this.favicon = původníFavicon;
                this.původníFavicon = původníFavicon;
                this.faviconBase64 = faviconBase64;
            } else {
                this.původníFavicon = favicon;
            }
        }
        /// <summary>
        /// Nastaví <see cref="Titulek"/> a <see cref="Web"/> z RSS <see cref="Adresa"/>.
        /// </summary>
        public void NasatavVýchozíHodnoty() {
            WebRequest req = WebRequest.Create(Adresa);
            req.Timeout = 30000;
            using (WebResponse resp = req.GetResponse()) {
                using (XmlTextReader xml = new XmlTextReader(resp.GetResponseStream())) {
                    // With no resolver the reader does not fetch external resources, such as DTDs,
                    // that the feed refers to.
                    xml.XmlResolver = null;
                    NastavVerziKanálu(xml);
                    // Depth limit for channel-level elements: RSS nests them as rss/channel/title
                    // (depth 2) and Atom as feed/title (depth 1).
                    byte hloubkaKanálu = 2;
                    // Pokud je typ Atom, ubereme průchod pro tag link
                    if (typ == TypKanálu.Atom) {
                        hloubkaKanálu--;
                    }
                    // Counts matched title and link elements; any two matches end the scan, so two
                    // titles with no link between them also stop it.
                    byte počítadlo = 0;
                    // Depth is checked before each Read, so the scan stops once the reader enters
                    // a deeper node, e.g. inside the first RSS item (rss/channel/item/title is
                    // depth 3), and an item's own title or link is never taken for the channel's.
                    while (počítadlo < 2 && xml.Depth <= hloubkaKanálu && xml.Read()) {
                        if (xml.IsStartElement("title")) {
                            // ReadString stops at the end tag, so the loop's Read does not skip the next element.
                            string název = xml.ReadString();
                            if (!string.IsNullOrEmpty(název)) {
                                Titulek = název;
                            }
                        } else if (xml.IsStartElement("link")) {
                            // Pokud je typ Atom, pak nastavit Web z atributu href, jinak z obsahu
                            string web = (typ == TypKanálu.Atom ? xml.GetAttribute("href") : xml.ReadString());
                            // For Atom the value comes from href without moving the reader; for
                            // RSS ReadString consumes the text. An empty or missing value leaves
                            // web as the host set by the constructor.
                            if (!string.IsNullOrEmpty(web)) {
                                this.web = web;
                            }
                        } else {
                            continue;
                        }
                        // Reached only for title or link, so an empty title still counts as one of
                        // the two matches.
                        počítadlo++;
                    }
                }
            }
        }
        /// <summary>
        /// Načte favicon z <see cref="Adresa"/>.
        /// </summary>
        public void NačtiFavicon() {
            // Looks for the icon on the feed's host, first in the home page markup and then at
            // /favicon.ico.
            string webovásStránka = string.Empty;
            Uri uri = new Uri(Adresa);
            WebRequest reqw = WebRequest.Create("http://" + uri.Host);
            reqw.Timeout = 30000;
            using (WebResponse respw = reqw.GetResponse()) {
                using (Stream streamw = respw.GetResponseStream()) {
                    using (StreamReader sr1 = new StreamReader(streamw)) webovásStránka = sr1.ReadToEnd();
                }
            }
            if (!string.IsNullOrEmpty(webovásStránka)) {
                // The tag must contain rel="shortcut icon" in double quotes, and href is then
                // taken from the matched tag text. If no tag matches, Value is empty, the second
                // match fails and control falls through to /favicon.ico.
                Match rozsah = Regex.Match(webovásStránka, "<link .*?rel=\"shortcut icon\".*?>", RegexOptions.IgnoreCase);
                Match adresa = Regex.Match(rozsah.Value, "href=\"(.*?)\"");
                if (adresa.Success) {
                    NačtiFavicon(new Uri(new Uri("http://" + uri.Host), adresa.Groups[1].Value));
                    return;
                }
            }
            // HEAD fetches only the status. A non-success status makes GetResponse throw
            // WebException, which propagates; only 200 OK leads to loading the icon.
            WebRequest req1 = WebRequest.Create("http://" + uri.Host + "/favicon.ico");
            req1.Timeout = 30000;
            req1.Method = "HEAD";
            using (HttpWebResponse resp1 = req1.GetResponse() as HttpWebResponse) {
                if (resp1.StatusCode == HttpStatusCode.OK) {
                    NačtiFavicon(new Uri("http://" + uri.Host + "/favicon.ico"));
                }
            }
        }
        /// <summary>
        /// Načte favicon z <paramref name="url"/>.
        /// </summary>
        public void NačtiFavicon(string url) {
            // new Uri throws UriFormatException for a malformed string before any request is made.
            NačtiFavicon(new Uri(url));
        }
        /// <summary>
        /// Načte favicon z <paramref name="url"/>.
        /// </summary>
        public void NačtiFavicon(Uri url) {
            WebRequest req = WebRequest.Create(url);
            using (WebResponse resp = req.GetResponse()) {
                using (Stream stream = resp.GetResponseStream()) {
                    // The bytes are buffered because they serve twice: as the Base64 text written
                    // by UložKanál and as the stream BitmapImage decodes.
                    using (MemoryStream ms = new MemoryStream()) {
                        stream.CopyTo(ms);
                        faviconBase64 = Convert.ToBase64String(ms.ToArray());
                        // The image is built on the dispatcher of the current favicon object, the
                        // thread that created it. Invoke blocks until the delegate finishes, so ms
                        // is still open while it is read here and is disposed only afterwards.
                        favicon.Dispatcher.Invoke(new Action(() => {
                            try {
                                favicon = new BitmapImage();
                                favicon.BeginInit();
                                // The stream is at its end after CopyTo, so it is rewound first.
                                ms.Position = 0;
                                favicon.StreamSource = ms;
                                // OnLoad decodes the whole stream during EndInit, so the image no
                                // longer needs ms once the using blocks dispose it.
                                favicon.CacheOption = BitmapCacheOption.OnLoad;
                                favicon.EndInit();
                                // The channel is saved only after a successful decode; an
                                // undecodable download throws from EndInit, and the catch puts
                                // back původníFavicon without saving.
                                UložKanál();
                            } catch (Exception) { // Invalid file type
                                favicon = původníFavicon;
                            }
                        }), DispatcherPriority.Render);
                    }
                }
            }
        }
        /// <summary>
        /// Nastaví verzi současného kanálu <see cref="typ"/>.
        /// </summary>
        public void NastavVerziKanálu(XmlTextReader xml) {
            // IsStartElement first moves to content, skipping the XML declaration and whitespace,
            // so this tests the root element and leaves the reader on it, where callers then read
            // version or xml:lang.
            if (xml.IsStartElement("rss")) {
                string verze = xml.GetAttribute("version");
                // A missing version attribute gives null and is rejected the same way as an
                // unlisted version.
                if (verze != "2.0" && verze != "0.92" && verze != "0.91") {
                    throw new ApplicationException("Aplikace podporuje pouze RSS 2.0, 0.92, 0.91 a Atom 1.0.");
                }
                typ = TypKanálu.RSS;
            } else if (xml.IsStartElement("feed")) {
                // Atom is accepted without any version check.
                typ = TypKanálu.Atom;
            }
            // This relies on typ still being Nenastaveno (the default value) when neither root element
            // matched, since typ is never reset here.
            if (typ == TypKanálu.Nenastaveno) {
                throw new ApplicationException("Typ kanálu nebylo možné zjistit.");
            }
        }
        /// <summary>
        /// Načte položky tohoto kanálu s výchozím časovým limitem 30 s.
        /// </summary>
        public void NačtiPoložky() {
            NačtiPoložky(30);
        }
        /// <summary>
        /// Načte položky tohoto kanálu.
        /// </summary>
        public void NačtiPoložky(byte timeout) {
            // Expired entries are pruned before the download starts, so the pruning stands even if
            // the request then fails.
            SmažStaréPoložky();
            WebRequest req = WebRequest.Create(Adresa);
            // timeout is in seconds and, as a byte, at most 255; e.g. 30 becomes 30 000 ms.
            req.Timeout = timeout * 1000;
            using (WebResponse resp = req.GetResponse()) {
                using (XmlTextReader xml = new XmlTextReader(resp.GetResponseStream())) {
                    xml.XmlResolver = null;
                    NastavVerziKanálu(xml);
                    // Per-entry accumulators; each is reset after an entry is handled, so a field
                    // missing from the next entry does not inherit the previous entry's value.
                    string titulek = string.Empty;
                    string popis = string.Empty;
                    string adresa = string.Empty;
                    string autor = string.Empty;
                    string id = string.Empty;
                    DateTime datum = new DateTime();
                    List<Kategorie> kategorie = new List<Kategorie>();
                    if (typ == TypKanálu.RSS) {
                        // Scans the channel-level nodes up to the first item; the first link found
                        // sets web and ends the scan.
                        xml.ReadToDescendant("channel");
                        while (xml.Read() && !xml.IsStartElement("item")) {
                            if (xml.IsStartElement("link")) {
                                string adresaStránky = xml.ReadElementString();
                                if (!string.IsNullOrEmpty(adresaStránky)) {
                                    web = adresaStránky;
                                }
                                break;
                            }
                        }
                        // After the scan the reader is either already on the first item or before
                        // it. ReadToFollowing covers the second case and returns false for a feed
                        // with no items, which skips the loop.
                        if (xml.IsStartElement("item") || xml.ReadToFollowing("item")) {
                            do {
                                // Consumes <item> so the inner loop sees its children. Each
                                // handled child is consumed by ReadElementString or Skip, and the
                                // loop ends on the </item> end tag, where IsStartElement is false.
                                xml.ReadStartElement(); // Item
                                while (xml.IsStartElement()) {
                                    if (xml.IsStartElement("title")) {
                                        titulek = xml.ReadElementString();
                                    } else if (xml.IsStartElement("link")) {
                                        adresa = xml.ReadElementString();
                                    } else if (xml.IsStartElement("description")) {
                                        popis = xml.ReadElementString();
                                    } else if (xml.IsStartElement("pubDate")) {
                                        // A date that TryParse cannot read leaves datum at
                                        // DateTime's default value, the same as a missing pubDate.
                                        DateTime.TryParse(xml.ReadElementString(), out datum);
                                    } else if (xml.IsStartElement("dc:creator")) {
                                        // IsStartElement compares the qualified name, so only the
                                        // literal prefix dc: is recognised here.
                                        autor = xml.ReadElementString();
                                    } else if (xml.IsStartElement("guid")) {
                                        id = xml.ReadElementString();
                                    } else if (xml.IsStartElement("category")) {
                                        // The domain attribute is read before ReadElementString
                                        // moves the reader past the element.
                                        string doména = xml.GetAttribute("domain");
                                        string popisKategorie = xml.ReadElementString();
                                        if (!string.IsNullOrEmpty(popisKategorie)) {
                                            kategorie.Add(new Kategorie(doména, popisKategorie));
                                        }
                                    } else {
                                        xml.Skip();
                                    }
                                }
                                // Lifetime in whole hours, with minutes dropped: 2 days 4 hours
                                // gives 52 h and a cutoff 52 h before now, while 30 minutes gives
                                // 0, which keeps every entry. An undated entry keeps DateTime's
                                // default, earlier than any cutoff, so it is dropped whenever a
                                // lifetime is set.
                                int hodinyŽivotnostiPoložky = (ČasStaréPoložky.Days > 0 ? ČasStaréPoložky.Days * 24 : 0) + ČasStaréPoložky.Hours;
                                DateTime časStaréPoložky = DateTime.Now.AddHours(-hodinyŽivotnostiPoložky);
                                if (hodinyŽivotnostiPoložky < 1 || datum > časStaréPoložky) {
                                    PřidejPoložkuDoKolekce(titulek, adresa, popis, kategorie, autor, datum, id);
                                }
                                datum = new DateTime();
                                kategorie = new List<Kategorie>();
                                titulek = popis = adresa = autor = id = string.Empty;
                            } while (xml.ReadToFollowing("item"));
                        }
                    } else if (typ == TypKanálu.Atom) {
                        // Same channel-level scan for Atom, taking web from the first link's href
                        // attribute.
                        while (xml.Read() && !xml.IsStartElement("entry")) {
                            if (xml.IsStartElement("link")) {
                                string adresaStránky = xml.GetAttribute("href");
                                if (!string.IsNullOrEmpty(adresaStránky)) {
                                    web = adresaStránky;
                                }
                                break;
                            }
                        }
                        // Entries are read the same way as RSS items; a feed with no entry skips
                        // the loop.
                        if (xml.IsStartElement("entry") || xml.ReadToFollowing("entry")) {
                            do {
                                xml.ReadStartElement(); // Item
                                while (xml.IsStartElement()) {
                                    if (xml.IsStartElement("title")) {
                                        titulek = xml.ReadElementString();
                                    } else if (xml.IsStartElement("link")) {
                                        // Every link in an entry overwrites adresa, so the last
                                        // link element wins. Skip then consumes the element, since
                                        // GetAttribute does not move the reader.
                                        adresa = xml.GetAttribute("href");
                                        xml.Skip();
                                    } else if (xml.IsStartElement("summary")) {
                                        popis = xml.ReadElementString();
                                    } else if (xml.IsStartElement("content") && string.IsNullOrEmpty(popis)) {
                                        // content fills popis only when no summary came before it,
                                        // and a summary after content overwrites it. A content
                                        // element rejected by this condition falls through to the
                                        // final Skip.
                                        popis = xml.ReadElementString();
                                    } else if (xml.IsStartElement("published")) {
                                        DateTime.TryParse(xml.ReadElementString(), out datum);
                                    } else if (xml.IsStartElement("updated") && datum.Equals(new DateTime())) {
                                        // updated is used only while no date has been read, and
                                        // published always overwrites. So published wins in either
                                        // order, unless it fails to parse before an updated
                                        // element.
                                        DateTime.TryParse(xml.ReadElementString(), out datum);
                                    } else if (xml.IsStartElement("id")) {
                                        id = xml.ReadElementString();
                                    } else if (xml.IsStartElement("author")) {
                                        // Reads only the name child of author. The loop consumes
                                        // the other children, and ReadEndElement consumes
                                        // </author>, leaving the reader on the entry's next child.
                                        xml.ReadStartElement(); // Author
                                        while (xml.IsStartElement()) {
                                            if (xml.IsStartElement("name")) {
                                                autor = xml.ReadElementString();
                                            } else {
                                                xml.Skip();
                                            }
                                        }
                                        xml.ReadEndElement(); // Author
                                    } else if (xml.IsStartElement("category")) {
                                        string doména = xml.GetAttribute("scheme");
                                        // label is preferred as the category text, with term as
                                        // the fallback, and scheme becomes the domain. All three
                                        // are read before Skip moves on.
                                        string popisKategorie = xml.GetAttribute("label");
                                        if (string.IsNullOrEmpty(popisKategorie)) {
                                            popisKategorie = xml.GetAttribute("term");
                                        }
                                        if (!string.IsNullOrEmpty(popisKategorie)) {
                                            kategorie.Add(new Kategorie(doména, popisKategorie));
                                        }
                                        xml.Skip();
                                    } else {
                                        xml.Skip();
                                    }
                                }
                                // Same hour-based lifetime filter as for RSS items.
                                int hodinyŽivotnostiPoložky = (ČasStaréPoložky.Days > 0 ? ČasStaréPoložky.Days * 24 : 0) + ČasStaréPoložky.Hours;
                                DateTime časStaréPoložky = DateTime.Now.AddHours(-hodinyŽivotnostiPoložky);
                                if (hodinyŽivotnostiPoložky < 1 || datum > časStaréPoložky) {
                                    PřidejPoložkuDoKolekce(titulek, adresa, popis, kategorie, autor, datum, id);
                                }
                                datum = new DateTime();
                                kategorie = new List<Kategorie>();
                                titulek = popis = adresa = autor = id = string.Empty;
                            } while (xml.ReadToFollowing("entry"));
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Přidá položku s následující hodnotou do <see cref="položky"/> kolekce jako <see cref="StavPoložky.Nepřečteno"/> nebo upraví stávající položku, když se změnily její vlastnosti.
        /// </summary>
        private void PřidejPoložkuDoKolekce(string titulek, string adresa, string popis, List<Kategorie> kategorie, string autor, DateTime datum, string id) {
            // Undated entries are stored with the current time but flagged. The hash and the save
            // then leave the time out, so a later fetch of the same entry maps to the same key
            // even though DateTime.Now differs.
            bool povolenoDatum = datum.Equals(new DateTime()) == false;
            if (!povolenoDatum) {
                datum = DateTime.Now;
            }
            // Změní odkazy <a target="_blank"> na obyčejné <a>
            popis = Regex.Replace(popis, "<a(.*?)\\s*target=\"_blank\"(.*?)\\s*>", "<a$1$2>");
            // The key is the SHA1 of id when id is present; otherwise it is the SHA1 of title,
            // address, description and, for dated entries only, the date joined by newlines.
            string hash = Položka.HashPoložky(titulek, adresa, popis, datum, id, povolenoDatum);
            Položka existujícíPoložka;
            if (!položky.TryGetValue(hash, out existujícíPoložka)) {
                Položka novýPoložka = new Položka(titulek, adresa, popis, kategorie, autor, datum, id, povolenoDatum, this);
                položky.Add(hash, novýPoložka);
            } else {
                // A changed entry replaces the stored one under the same key. Přečteno becomes
                // Upraveno, so it counts as unread again, and any other state is kept. Categories
                // are not compared.
                if (titulek != existujícíPoložka.Titulek ||
                    adresa != existujícíPoložka.Adresa ||
                    popis != existujícíPoložka.Popis ||
                    autor != existujícíPoložka.Autor ||
                    existujícíPoložka.PovolenoDatum && !datum.Equals(existujícíPoložka.Datum)) {
                    // Změnily se vlastnosti, budeme toto proto brát jako aktualizace položky, tk ji označíme za upravenou
                    StavPoložky stav = existujícíPoložka.Stav == StavPoložky.Přečteno ? StavPoložky.Upraveno : existujícíPoložka.Stav;
                    // The entry is removed and added again because the new object must take the
                    // key the old one held; Položka has a setter only for Stav.
                    položky.Remove(hash);
                    existujícíPoložka = new Položka(titulek, adresa, popis, kategorie, autor, datum, id, povolenoDatum, this);
                    existujícíPoložka.Stav = stav;
                    položky.Add(hash, existujícíPoložka);
                }
            }
        }
        /// <summary>
        /// Přidá položku s následných parametry do <see cref="položky"/> kolekce s aktualizací hodnoty <see cref="Položka.Stav"/>.
        /// </summary>
        private void PřidejPoložkuDoKolekce(string titulek, string adresa, string popis, List<Kategorie> kategorie, string autor, DateTime datum, bool povolenoDatum, string id, StavPoložky stav) {
            // Used when loading from disk. The stored state and date flag are kept as given, and
            // an entry whose key is already present is ignored rather than merged.
            string hash = Položka.HashPoložky(titulek, adresa, popis, datum, id, povolenoDatum);
            Položka existujícíPoložka;
            if (!položky.TryGetValue(hash, out existujícíPoložka)) {
                Položka novýPoložka = new Položka(titulek, adresa, popis, kategorie, autor, datum, id, povolenoDatum, this);
                novýPoložka.Stav = stav;
                položky.Add(hash, novýPoložka);
            }
        }
        /// <summary>
        /// Načte a přidá nebo aktualizuje položku z <paramref name="položka"/> do <see cref="položky"/> kolekce.
        /// </summary>
        public void PřidejPoložkuDoKolekce(Položka položka) {
            // Adds a prebuilt entry under its own hash; if the key already exists, the stored
            // entry stays and the argument is dropped.
            string hash = položka.HashPoložky();
            Položka existujícíPoložka;
            if (!položky.TryGetValue(hash, out existujícíPoložka)) {
                položky.Add(hash, položka);
            }
        }
        /// <summary>
        /// Smaže staré položky z <see cref="položky"/> kolekce podle hodnoty <see cref="ČasStaréPoložky"/>.
        /// </summary>
        public List<Položka> SmažStaréPoložky() {
            // Keys are gathered first and removed after the loop, because a Dictionary cannot be
            // changed while it is being enumerated.
            List<Položka> smazanéPoložky = new List<Položka>();
            List<string> smazanéKlíče = new List<string>();
            foreach (KeyValuePair<string, Položka> pár in položky) {
                // A lifetime under one hour turns pruning off. With 1 day, entries dated 24 h or
                // more before now are removed; an entry exactly at the cutoff goes, matching the
                // strict > used when entries are added.
                int hodinyŽivotnostiPoložky = (ČasStaréPoložky.Days > 0 ? ČasStaréPoložky.Days * 24 : 0) + ČasStaréPoložky.Hours;
                DateTime časStaréPoložky = DateTime.Now.AddHours(-hodinyŽivotnostiPoložky);
                if (hodinyŽivotnostiPoložky > 0 && pár.Value.Datum <= časStaréPoložky) {
                    smazanéPoložky.Add(pár.Value);
                    smazanéKlíče.Add(pár.Key);
                }
            }
            foreach (string klíč in smazanéKlíče) {
                položky.Remove(klíč);
            }
            // The removed entries are returned to the caller. The file on disk keeps them until
            // the next UložKanál.
            return smazanéPoložky;
        }
        /// <summary>
        /// Uloží kanál ve formě XML souboru.
        /// </summary>
        public void UložKanál() {
            // The path is the data folder plus kanaly\kanal<n>.xml, e.g. number 3 gives
            // kanaly\kanal3.xml. A channel still numbered 0 first receives the first free number,
            // and the writer creates or overwrites that file.
            XmlTextWriter uložKanál = new XmlTextWriter(HlavníOkno.SložkaSDaty + SložkaSKanály + "\\" + PrefixSouboru + this.ZjistiČísloKanálu() + PříponaSouboru, Encoding.UTF8);
            try {
                uložKanál.Formatting = Formatting.Indented;
                uložKanál.WriteStartDocument();
                uložKanál.WriteStartElement("Kanal");
                // NačtiKanál treats version 1.0 as the older format, which has a Precteno element
                // instead of Stav.
                uložKanál.WriteAttributeString("Verze", "1.1");
                uložKanál.WriteAttributeString("Titulek", Titulek);
                uložKanál.WriteAttributeString("Adresa", Adresa);
                // TimeSpan.ToString gives the constant format that TimeSpan.TryParse reads back on
                // load.
                uložKanál.WriteAttributeString("CasStarePolozky", ČasStaréPoložky.ToString());
                uložKanál.WriteAttributeString("Web", web);
                // Stays empty until a favicon has been downloaded or loaded from a saved file.
                uložKanál.WriteAttributeString("Favicon", faviconBase64);
                // Uložit položky
                foreach (KeyValuePair<string, Položka> p in položky) {
                    uložKanál.WriteStartElement("Polozka");
                    if (!string.IsNullOrEmpty(p.Value.Titulek)) {
                        uložKanál.WriteElementString("Titulek", p.Value.Titulek);
                    }
                    if (!string.IsNullOrEmpty(p.Value.Adresa)) {
                        uložKanál.WriteElementString("Adresa", p.Value.Adresa);
                    }
                    if (!string.IsNullOrEmpty(p.Value.Popis)) {
                        uložKanál.WriteElementString("Popis", p.Value.Popis);
                    }
                    uložKanál.WriteStartElement("Datum");
                    // Povoleno is written only for undated entries; the reader treats a missing
                    // attribute as dated.
                    if (p.Value.PovolenoDatum == false) {
                        uložKanál.WriteAttributeString("Povoleno", "False");
                    }
                    // The date is written in the current culture's format and read back by
                    // DateTime.TryParse in the current culture.
                    uložKanál.WriteString(p.Value.Datum.ToString());
                    uložKanál.WriteEndElement();
                    if (!string.IsNullOrEmpty(p.Value.Autor)) {
                        uložKanál.WriteElementString("Autor", p.Value.Autor);
                    }
                    if (!string.IsNullOrEmpty(p.Value.Id)) {
                        uložKanál.WriteElementString("Id", p.Value.Id);
                    }
                    // Stav is stored as the enum member name and parsed back with Enum.TryParse.
                    uložKanál.WriteElementString("Stav", p.Value.Stav.ToString());
                    if (p.Value.Kategorie.Count > 0) {
                        foreach (Kategorie kategorie in p.Value.Kategorie) {
                            // Categories without text are not written; the Adresa attribute holds
                            // the category's domain when there is one.
                            if (!string.IsNullOrEmpty(kategorie.Popis)) {
                                uložKanál.WriteStartElement("Kategorie");
                                if (!string.IsNullOrEmpty(kategorie.Adresa)) {
                                    uložKanál.WriteAttributeString("Adresa", kategorie.Adresa);
                                }
                                uložKanál.WriteString(kategorie.Popis);
                                uložKanál.WriteEndElement();
                            }
                        }
                    }
                    uložKanál.WriteEndElement();
                }
                uložKanál.WriteEndElement();
            } finally {
                // Disposing the writer flushes and closes the file, even when writing throws.
                if (uložKanál != null) {
                    uložKanál.Dispose();
                }
            }
        }
        /// <summary>
        /// Načte kanál ze streamu.
        /// </summary>
        public static Kanál NačtiKanál(Stream stream) {
            // A stream carries no file name, so the channel gets number 0 and a free number is
            // chosen on its first save.
            return NačtiKanál(new XmlTextReader(stream), 0);
        }
        /// <summary>
        /// Načte uložený kanál z <paramref name="adresa"/>.
        /// </summary>
        public static Kanál NačtiKanál(string adresa) {
            // The number comes from the file name, e.g. …\kanaly\kanal12.xml gives 12, so later
            // saves write back to the same file.
            return NačtiKanál(new XmlTextReader(adresa), ZjistiČísloKanálu(adresa));
        }
        /// <summary>
        /// Načte uložený kanál z <paramref name="xml"/>.
        /// </summary>
        public static Kanál NačtiKanál(XmlTextReader xml, int čísloKanálu = 0) {
            Kanál kanál = null;
            // The reader is disposed when loading ends, including when an exception is thrown.
            using (xml) {
                xml.XmlResolver = null;
                // Popis položky
                string popis = string.Empty;
                // Autor položky
                string autor = string.Empty;
                // ID položky
                string id = string.Empty;
                // Adresa položky
                string adresaPoložky = string.Empty;
                // Adresa kanálu
                string adresaKanálu = string.Empty;
                // Web kanálu
                string web = string.Empty;
                // Titulek kanálu
                string titulekKanálu = string.Empty;
                // Titulek položky
                string titulekPoložky = string.Empty;
                // Čas uložené položky
                TimeSpan časStaréPoložky;
                // Povolení datumu (některé RSS kanály nemají nastaven datum)
                bool povolenoDatum = true;
                // Datum položky
                DateTime datum = new DateTime();
                // Stav položky
                StavPoložky stav = StavPoložky.Přečteno;
                // Kategorie položky
                List<Kategorie> kategorie = new List<Kategorie>();
                // Obsahuje favicon pro tento kanál.
                BitmapImage favicon = null;
                // Obsahuje kódování favicon pro tento kanál.
                string faviconBase64 = string.Empty;
                // Verze souboru
                string verzeSouboru = string.Empty;
                // A document without a Kanal element makes the method return null.
                if (xml.ReadToFollowing("Kanal")) {
                    // Pokud to vydá výjimku, tak je formát kanálu starý/nebo prázdný
                    verzeSouboru = xml.GetAttribute("Verze");
                    adresaKanálu = xml.GetAttribute("Adresa");
                    titulekKanálu = xml.GetAttribute("Titulek");
                    web = xml.GetAttribute("Web");
                    faviconBase64 = xml.GetAttribute("Favicon");
                    // The constructor below handles a null image by keeping the packaged default
                    // icon.
                    favicon = StatickéMetody.Base64ToImage(faviconBase64);
                    // Načtení kanálu
                    kanál = new Kanál(adresaKanálu, čísloKanálu, favicon, faviconBase64);
                    kanál.Titulek = titulekKanálu;
                    // Written straight to the field, because Web has no setter.
                    kanál.web = web;
                    // The lifetime stays zero, keeping everything, when the attribute is missing
                    // or unreadable.
                    if (TimeSpan.TryParse(xml.GetAttribute("CasStarePolozky"), out časStaréPoložky)) {
                        kanál.ČasStaréPoložky = časStaréPoložky;
                    }
                    // Each Polozka is read like a feed item: children are read until its end tag,
                    // and unknown ones are skipped.
                    while (xml.ReadToFollowing("Polozka")) {
                        xml.ReadStartElement(); // Polozka
                        while (xml.IsStartElement()) { // Polozka
                            if (xml.IsStartElement("Titulek")) {
                                titulekPoložky = xml.ReadElementString();
                            } else if (xml.IsStartElement("Adresa")) {
                                adresaPoložky = xml.ReadElementString();
                            } else if (xml.IsStartElement("Popis")) {
                                popis = xml.ReadElementString();
                            } else if (xml.IsStartElement("Datum")) {
                                // Only the literal "False" turns the date off; a missing attribute
                                // means the entry is dated.
                                povolenoDatum = xml.GetAttribute("Povoleno") != "False";
                                DateTime.TryParse(xml.ReadElementString(), out datum);
                            } else if (xml.IsStartElement("Autor")) {
                                autor = xml.ReadElementString();
                            } else if (xml.IsStartElement("Id")) {
                                id = xml.ReadElementString();
                                // Toto zůstává jako záloha kvůli starším verzím (verze 1.0)
                            } else if (verzeSouboru == "1.0" && xml.IsStartElement("Precteno")) {
                                // Any text other than "False" counts as read.
                                stav = (xml.ReadElementString() != "False" ? StavPoložky.Přečteno : StavPoložky.Nepřečteno);
                            } else if (xml.IsStartElement("Stav")) {
                                // For an unknown name, TryParse sets stav to the enum's zero value
                                // instead of keeping the default Přečteno.
                                Enum.TryParse<StavPoložky>(xml.ReadElementString(), out stav);
                            } else if (xml.IsStartElement("Kategorie")) {
                                string doména = xml.GetAttribute("Adresa");
                                string popisKategorie = xml.ReadElementString();
                                if (!string.IsNullOrEmpty(popisKategorie)) {
                                    kategorie.Add(new Kategorie(doména, popisKategorie));
                                }
                            } else {
                                xml.Skip();
                            }
                        }
                        // Stored entries older than the lifetime are dropped while loading, with
                        // the same hour-based cutoff as a fetch.
                        int hodinyŽivotnostiPoložky = (kanál.ČasStaréPoložky.Days > 0 ? kanál.ČasStaréPoložky.Days * 24 : 0) + kanál.ČasStaréPoložky.Hours;
                        DateTime hraniceStaréPoložky = DateTime.Now.AddHours(-hodinyŽivotnostiPoložky);
                        if (hodinyŽivotnostiPoložky < 1 || datum > hraniceStaréPoložky) {
                            kanál.PřidejPoložkuDoKolekce(titulekPoložky, adresaPoložky, popis, kategorie, autor, datum, povolenoDatum, id, stav);
                        }
                        // Per-entry values are reset; stav goes back to Přečteno, the value for
                        // entries saved without a Stav element.
                        datum = new DateTime();
                        kategorie = new List<Kategorie>();
                        stav = StavPoložky.Přečteno;
                        povolenoDatum = true;
                        favicon = null;
                        titulekPoložky = popis = adresaPoložky = autor = id = string.Empty;
                    }
                }
            }
            return kanál;
        }
        /// <summary>
        /// Smaže kanál na úložišti <see cref="HlavníOkno.SložkaSDaty"/>.
        /// </summary>
        public void SmažKanálNaÚložišti() {
            // If the channel has no number yet, ZjistiČísloKanálu assigns the first free one,
            // whose file does not exist, so nothing is deleted.
            string cestaKanálu = HlavníOkno.SložkaSDaty + SložkaSKanály + "\\" + PrefixSouboru + this.ZjistiČísloKanálu() + PříponaSouboru;
            if (File.Exists(cestaKanálu)) {
                File.Delete(cestaKanálu);
            }
        }
        /// <summary>
        /// Zjistí <see cref="čísloKanálu"/> podle jeho názvu souboru v <see cref="HlavníOkno.SložkaSDaty"/>.
        /// </summary>
        private int ZjistiČísloKanálu() {
            // 0 means not yet assigned. The code probes kanal1.xml, kanal2.xml, … and takes the
            // first missing one: with 1 and 2 present it returns 3, and with only 2 present it
            // returns 1. The result is kept in the field so later saves reuse it.
            if (čísloKanálu == 0) {
                int číslo = 1;
                while (File.Exists(HlavníOkno.SložkaSDaty + SložkaSKanály + "\\" + PrefixSouboru + číslo + PříponaSouboru)) {
                    číslo++;
                }
                čísloKanálu = číslo;
                return číslo;
            }
            return čísloKanálu;
        }
        /// <summary>
        /// Zjistí <see cref="čísloKanálu"/> z <paramref name="adresa"/>.
        /// </summary>
        private static int ZjistiČísloKanálu(string adresa) {
            // Strips the prefix and extension, e.g. "kanal12.xml" gives "12". A name that does not
            // match is left unchanged, and int.Parse then throws FormatException.
            return int.Parse(Regex.Replace(Path.GetFileName(adresa), "^" + PrefixSouboru + @"(\d+)\" + PříponaSouboru + "$", "$1"));
        }
        /// <summary>
        /// Vrátí počet nepřečtených položek.
        /// </summary>
        private int PočetNepřečtenýchPoložek() {
            // Upraveno is counted with Nepřečteno, because PřidejPoložkuDoKolekce turns read
            // entries into Upraveno when their content changes.
            return (from p in položky
                    where p.Value.Stav == StavPoložky.Nepřečteno || p.Value.Stav == StavPoložky.Upraveno
                    select p.Value).Count();
        }
        /// <summary>
        /// Přehashuje jednotlivé položky. Tato metoda poté nahradí stará data <see cref="položky"/> novými.
        /// </summary>
        public void PřehashujPoložky() {
            // Rebuilds the keys from each entry's current fields. When two entries now give the
            // same key, the first one enumerated is kept and the other dropped. The field is
            // replaced, so a dictionary obtained earlier through Položky is not updated.
            Dictionary<string, Položka> přehasovanéPoložky = new Dictionary<string, Položka>();
            foreach (KeyValuePair<string, Položka> pár in položky) {
                string hash = pár.Value.HashPoložky();
                Položka existujícíPoložka;
                if (!přehasovanéPoložky.TryGetValue(hash, out existujícíPoložka)) {
                    přehasovanéPoložky.Add(hash, pár.Value);
                }
            }
            položky = přehasovanéPoložky;
        }
        /// <summary>
        /// Zjistí podrobné informace pro tento kanál. V případě potíží zůstanou nezjištěné hodnoty neznámé.
        /// </summary>
        public InformaceOKanálu ZjistiInformaceOKanálu() {
            // The placeholder texts set below mark unknown fields and are compared later to tell
            // whether the feed supplied a value, so those comparisons must use exactly the same
            // words (Neznámé vs Neznámý).
            InformaceOKanálu informace = default(InformaceOKanálu);
            // Vyplnit výchozí hodnoty
            informace.Název = Titulek;
            informace.Adresa = Adresa;
            informace.Jazyk = "Neznámý";
            informace.PůvodníNázev = "Neznámé";
            informace.Popisek = "Neznámý";
            informace.Kódování = "Neznámé";
            informace.Typ = "Neznámý";
            informace.PočetPoložekCelkem = položky.Count;
            informace.PočetPoložekPřečteno = 0;
            informace.PočetPoložekNepřečteno = 0;
            informace.PočetPoložekHvězdička = 0;
            informace.PočetPoložekSkryto = 0;
            informace.JménoSouboru = PrefixSouboru + this.ZjistiČísloKanálu() + PříponaSouboru;
            informace.CestaKSouboru = HlavníOkno.SložkaSDaty + SložkaSKanály + "\\" + informace.JménoSouboru;
            // Zjistit kolik položek je jakého stavu
            foreach (Položka položka in položky.Values) {
                // States without a case here, such as Upraveno, count only in PočetPoložekCelkem.
                switch (položka.Stav) {
                    case StavPoložky.Přečteno:
                        informace.PočetPoložekPřečteno++;
                        break;
                    case StavPoložky.Nepřečteno:
                        informace.PočetPoložekNepřečteno++;
                        break;
                    case StavPoložky.Hvězdička:
                        informace.PočetPoložekHvězdička++;
                        break;
                    case StavPoložky.Skryto:
                        informace.PočetPoložekSkryto++;
                        break;
                }
            }
            // Určit zabrané místo na disku
            FileInfo soubor = new FileInfo(informace.CestaKSouboru);
            // The channel file must exist, since FileInfo.Length throws for a missing file and
            // this runs outside the try below. Units are decimal, e.g. 1 534 000 bytes gives 1534
            // kB, then 1.534 MB, rounded to "1.53 MB"; the comma replacement covers cultures that
            // print a decimal comma.
            double zabranáVelikost = soubor.Length / 1000.0;
            string měřítko = "kB";
            if (zabranáVelikost >= 1000) {
                zabranáVelikost /= 1000;
                měřítko = "MB";
            }
            zabranáVelikost = Math.Round(zabranáVelikost, 2);
            informace.ZabranéMísto = zabranáVelikost.ToString().Replace(',', '.') + " " + měřítko;
            // Zjistit informace z RSS
            try {
                WebRequest req = WebRequest.Create(Adresa);
                req.Timeout = 30 * 1000;
                using (WebResponse resp = req.GetResponse()) {
                    // A non-OK status returns the placeholders and local counts filled so far.
                    if ((resp as HttpWebResponse).StatusCode != HttpStatusCode.OK) {
                        // Pokusy o další nemá smysl.
                        return informace;
                    }
                    // OK, zkusit zjistit informace
                    using (XmlTextReader xml = new XmlTextReader(resp.GetResponseStream())) {
                        xml.XmlResolver = null;
                        // This also updates the channel's typ field and leaves the reader on the
                        // root element, whose attributes are read next.
                        NastavVerziKanálu(xml);
                        if (typ == TypKanálu.RSS) {
                            informace.Typ = "RSS " + xml.GetAttribute("version");
                            // EncodingName describes the encoding the reader uses to decode this
                            // document.
                            informace.Kódování = xml.Encoding.EncodingName;
                            xml.ReadToFollowing("channel");
                            xml.ReadStartElement(); // Channel
                            // Reads channel children in order and stops at the first item or once
                            // title, description and language are all known, so elements after the
                            // items are never examined.
                            while (xml.IsStartElement()) {
                                if (xml.IsStartElement("title")) {
                                    informace.PůvodníNázev = xml.ReadElementString();
                                } else if (xml.IsStartElement("description")) {
                                    informace.Popisek = xml.ReadElementString();
                                } else if (xml.IsStartElement("language")) {
                                    informace.Jazyk = xml.ReadElementString();
                                } else if (xml.IsStartElement("item") || (informace.PůvodníNázev != "Neznámé" &&
                                                                          informace.Popisek != "Neznámý" &&
                                                                          informace.Jazyk != "Neznámý")) {
                                    break;
                                } else {
                                    xml.Skip();
                                }
                            }
                        } else if (typ == TypKanálu.Atom) {
                            informace.Typ = "Atom";
                            informace.Kódování = xml.Encoding.EncodingName;
                            // An Atom feed without xml:lang keeps Jazyk unknown.
                            informace.Jazyk = xml.GetAttribute("xml:lang") ?? informace.Jazyk;
                            // Consumes <feed> so the loop below sees its children.
                            xml.ReadStartElement(); // Feed
                            // The scan stops at the first entry or once title and subtitle are
                            // both known; Atom's language comes only from xml:lang above.
                            while (xml.IsStartElement()) {
                                if (xml.IsStartElement("title")) {
                                    informace.PůvodníNázev = xml.ReadElementString();
                                } else if (xml.IsStartElement("subtitle")) {
                                    informace.Popisek = xml.ReadElementString();
                                } else if (xml.IsStartElement("entry") || (informace.PůvodníNázev != "Neznámé" &&
                                                                           informace.Popisek != "Neznámý")) {
                                    break;
                                } else {
                                    xml.Skip();
                                }
                            }
                        }
                        // Změnit název jazyka na češtinu
                        if (informace.Jazyk != "Neznámý") {
                            // Turns a language tag into that language's own name, e.g. "cs" into
                            // "čeština". An unrecognised tag throws, and the catch returns the
                            // information with the raw tag kept.
                            informace.Jazyk = new System.Globalization.CultureInfo(informace.Jazyk).NativeName;
                        }
                    }
                }
                return informace;
            } catch (System.Exception) {
                // Any failure, whether from the request, from parsing or from an unsupported feed
                // rejected by NastavVerziKanálu, returns whatever was filled in before it.
                return informace;
            }
        }
    }
}
