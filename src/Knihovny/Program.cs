using System;
using System.Xml;

namespace Knihovny
{
    /// <summary>
    /// Třída kontroluje, zda není novější verze knihoven v daném výchozím umístění.
    /// </summary>
    class Program
    {
        /// <summary>
        /// Proměnná udržuje aktuální verzi knihovny.
        /// </summary>
        private byte[] verze;
        /// <summary>
        /// Proměnná udržuje novější verzi programu. Je-li null, pak není novější dostupná.
        /// </summary>
        private byte[] nováVerze;
        /// <summary>
        /// Proměnná udržuje výchozí umístění onlina, kde je umístěn soubor k ověření novější verze. To může mít formát: 
        /// "Informace.xml".
        /// <para>Obsah souboru pro ověření verzí programu obsahuje tři prvky. První udává název programu, který je identifikován
        /// dodaným kódem programu. Další jsou atributy verzí. Z nich se čtou 3 bajty s hodnotami max. 255. Atribut adresa
        /// obsahuje URL adresu, kde se nachází fyzický soubor s aktuální verzí.</para>
        /// </summary>
        private string url;
        /// <summary>
        /// Proměnná udržuje konečné umístění aplikace.
        /// </summary>
        private string urlNovéVerze;
        /// <summary>
        /// Proměnná udržuje kódové označení programu, vůči kterému se bude určit zda existuje novější verze.
        /// </summary>
        private string kódovéOznačení;

        /// <summary>
        /// Třída kontroluje, zda není novější verze knihoven v daném výchozím umístění.
        /// </summary>
        public Program(string kódovéOznačení, byte[] verze, string url)
        {
            // Only three-part versions are accepted, because the check compares exactly three
            // parts. A null array throws NullReferenceException here.
            if (verze.Length != 3)
            {
                throw new ArgumentException("Verze může mít maximálně 3 části.");
            }

            this.kódovéOznačení = kódovéOznačení;
            this.verze = verze;
            this.url = url;
            // NováVerze and UrlNovéVerze stay null until ExistujeNováVerze finds a higher version.
            nováVerze = null;
            urlNovéVerze = null;
        }

        /// <summary>
        /// Metoda vrací true jsou-li dodány URL adresy pro ověření nové verze a jsou v pořádku datově, a je tato
        /// novější. Není-li novější toho, co je v proměnné verze, pak metoda vrací false.
        /// </summary>
        /// <returns></returns>
        public bool ExistujeNováVerze()
        {
            byte[] verzeNaUrl = new byte[3];
            string urlStaženéVerze = string.Empty;
            string parseVerze = string.Empty;
            string parseVerzeNaUrl = string.Empty;
            using (XmlReader xmlR = XmlReader.Create(url))
            {
                bool existuje = false;
                while (xmlR.ReadToFollowing("Program"))
                {
                    // Entries of other programs are skipped until the matching one is found.
                    if (xmlR.GetAttribute("Name") != kódovéOznačení)
                        continue;
                    // byte.Parse throws if an attribute is missing or lies outside 0 to 255.
                    verzeNaUrl[0] = byte.Parse(xmlR.GetAttribute("v1"));
                    verzeNaUrl[1] = byte.Parse(xmlR.GetAttribute("v2"));
                    verzeNaUrl[2] = byte.Parse(xmlR.GetAttribute("v3"));
                    urlStaženéVerze = xmlR.GetAttribute("url");
                    // Each part is padded to three digits so that comparing the joined numbers
                    // orders versions part by part. For example, 1.2.10 becomes "001002010"
                    // (1002010) and 1.10.0 becomes "001010000" (1010000), so the second one is
                    // higher.
                    parseVerzeNaUrl = verzeNaUrl[0].ToString("D3") + verzeNaUrl[1].ToString("D3") + verzeNaUrl[2].ToString("D3");
                    parseVerze = (verze[0].ToString("D3") + verze[1].ToString("D3") + verze[2].ToString("D3"));
                    existuje = true;
                    break;
                }

                // This throws when no Program element with a matching Name was read, and it also
                // covers a file with no Program elements at all.
                if (!existuje)
                {
                    throw new FormatException("Soubor pro zjištění verze aplikace nemá správný formát.");
                }
            }

            // The largest joined value, 255255255, still fits in an int, so int.Parse cannot
            // overflow here. A matching entry with an empty or whitespace url attribute never
            // counts as a newer version, whatever its numbers are.
            if (!string.IsNullOrWhiteSpace(urlStaženéVerze) && (int.Parse(parseVerzeNaUrl) > int.Parse(parseVerze)))
            {
                // This keeps the array read from the file, so NováVerze is set only when that
                // version is higher.
                nováVerze = verzeNaUrl;
                urlNovéVerze = urlStaženéVerze;
                return true;
            }
            return false;
        }
        /// <summary>
        /// Vrací verzi této knihovny.
        /// </summary>
        public byte[] Verze { get { return verze; } }
        /// <summary>
        /// Vrací novější verzi připojené knihovny.
        /// </summary>
        public byte[] NováVerze { get { return nováVerze; } }
        /// <summary>
        /// Vrací adresu pro ověření novější verze knihovny.
        /// </summary>
        public string Url { get { return url; } }
        /// <summary>
        /// Vrací konečné umístění aplikace.
        /// </summary>
        public string UrlNovéVerze { get { return urlNovéVerze; } }
    }
}
