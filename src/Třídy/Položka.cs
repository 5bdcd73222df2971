using System;
using System.Collections.Generic;
using System.Linq;

namespace RSS_čtečka.Třídy {
    /// <summary>
    /// Obsahuje informace o nějaké RSS položce (novince), především její titulek, datum a adresu atd.
    /// </summary>
    public sealed class Položka {
        /// <summary>
        /// Obsahuje RSS adresu položky.
        /// </summary>
        private string adresa;
        /// <summary>
        /// Obsahuje jméno autora dané položky.
        /// </summary>
        private string autor;
        /// <summary>
        /// Obsahuje ID položky, je-li zde nastaven.
        /// </summary>
        private string id;
        /// <summary>
        /// Obsahuje popis položky.
        /// </summary>
        private string popis;
        /// <summary>
        /// Obsahuje titulek položky.
        /// </summary>
        private string titulek;
        /// <summary>
        /// Obsahuje, zda-li položka má povoleno datum.
        /// </summary>
        private bool povolenoDatum;
        /// <summary>
        /// Obsahuje datum a čas publikace položky.
        /// </summary>
        private DateTime datum;
        /// <summary>
        /// Obsahuje informace o RSS kanálu pro tuto položku.
        /// </summary>
        private Kanál kanál;
        /// <summary>
        /// Obsahuje kategorie pro danou RSS položku.
        /// </summary>
        private List<Kategorie> kategorie;

        /// <summary>
        /// Vytvoří novou instanci této třídy s následnými parametry.
        /// </summary>
        public Položka(string titulek, string adresa, string popis, List<Kategorie> kategorie, string autor, DateTime datum, string id, bool povolenoDatum, Kanál kanál) {
            this.titulek = titulek;
            this.adresa = adresa;
            this.popis = popis;
            this.datum = datum;
            this.povolenoDatum = povolenoDatum;
            this.kanál = kanál;
            // The list is stored as passed in, which is why callers create a new list for each
            // item.
            this.kategorie = kategorie;
            this.autor = autor;
            this.id = id;
            // Every new item starts unread. Restored and updated items set their state afterwards.
            this.Stav = StavPoložky.Nepřečteno;
        }

        #region Public properties

        /// <summary>
        /// Vrátí adresu hypertextového odkazu pro tuto položku.
        /// </summary>
        public string Adresa { get { return adresa; } }
        /// <summary>
        /// Vrátí autora této položky, pokud je zde uveden.
        /// </summary>
        public string Autor { get { return autor; } }
        /// <summary>
        /// Vrátí datum publikace této položky.
        /// </summary>
        public DateTime Datum { get { return datum; } }
        /// <summary>
        /// Vrátí absolutní datum publikace této položky.
        /// </summary>
        public string AbsolutníDatum { get { return datum.ToString("d.M.yyyy H:mm"); } }
        /// <summary>
        /// Vrátí relativní datum publikace této té položky.
        /// </summary>
        public string RelativníDatum { get { return datum.ToRelativeString(); } }
        /// <summary>
        /// Vrátí ID této položky, pokud je zde uvedeno.
        /// </summary>
        public string Id { get { return id; } }
        /// <summary>
        /// Vrátí kolekci kategorií, které jsou obsaženy v této položce.
        /// </summary>
        public List<Kategorie> Kategorie { get { return kategorie; } }
        /// <summary>
        /// Vrací instanci kanálu, ke které tato položka náleží.
        /// </summary>
        public Kanál Kanál { get { return kanál; } }
        /// <summary>
        /// Vrací popis dané RSS položky.
        /// </summary>
        public string Popis { get { return popis; } }
        /// <summary>
        /// Vrací, zda-li má tato položka povoleno datum.
        /// </summary>
        public bool PovolenoDatum { get { return povolenoDatum; } }
        /// <summary>
        /// Vrací nebo nastavuje stav této položky.
        /// </summary>
        public StavPoložky Stav { get; set; }
        /// <summary>
        /// Vrací titulek této položky.
        /// </summary>
        public string Titulek { get { return titulek; } }

        #endregion // Public properties

        /// <summary>
        /// Načte hash této položky.
        /// </summary>
        public string HashPoložky() {
            return HashPoložky(titulek, adresa, popis, datum, id, povolenoDatum);
        }
        /// <summary>
        /// Načte hash položky s <paramref name="titulek"/>, <paramref name="adresa"/>, <paramref name="popis"/>, <paramref name="datum"/> a <paramref name="povolenoDatum"/>.
        /// </summary>
        public static string HashPoložky(string titulek, string adresa, string popis, DateTime datum, string id, bool povolenoDatum) {
            // Pokud je zde nastaveno ID, tak se bude zjišťovat SHA1 z ID, jinak se bude počítat SHA1 z názvu a popisu
            if (!string.IsNullOrEmpty(id)) {
                // When an id is present it alone defines identity, so changes to the title or body
                // keep the same key and count as edits, not as new items.
                return StatickéMetody.SHA1(id);
            } else {
                List<string> informaceProHashPoložky = new List<string>();
                // Empty fields are left out entirely, so an empty title and a missing title hash
                // the same.
                if (!string.IsNullOrEmpty(titulek)) {
                    informaceProHashPoložky.Add(titulek);
                }
                if (!string.IsNullOrEmpty(adresa)) {
                    informaceProHashPoložky.Add(adresa);
                }
                if (!string.IsNullOrEmpty(popis)) {
                    informaceProHashPoložky.Add(popis);
                }
                // A date that was replaced with the current time is excluded, otherwise the hash
                // would change on every load.
                if (povolenoDatum) {
                    // The date has second precision, so sub-second differences do not change the
                    // hash.
                    informaceProHashPoložky.Add(datum.ToString("yyyyMMddHHmmss"));
                }
                // The parts are joined with newlines. Because empty parts are omitted, different
                // field splits can produce the same string.
                return StatickéMetody.SHA1(string.Join("\n", informaceProHashPoložky));
            }
        }
    }
}
