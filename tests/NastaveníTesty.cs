/*
 * Verifies that the copy from Nastavení.Clone does not share its sync login with the original. The
 * test sets a credential, clones, then edits that same NetworkCredential object on the original
 * and expects the copy to keep the old user name and password.
 */
using System.Net;
using RSS_čtečka.Třídy;
using Xunit;

namespace RSS_čtečka.Tests
{
    /// <summary>
    /// Testy kopie nastavení, kterou si ukládá krok zpět (Ctrl+Z).
    /// </summary>
    public class NastaveníTesty
    {
        [Fact]
        public void KopieSiPonecháváPůvodníPřihlášení()
        {
            Nastavení nastavení = new Nastavení();
            nastavení.Synchronizace_Nastavení.PřihlašovacíÚdaje = new NetworkCredential("staré", "stareHeslo");

            Nastavení kopie = nastavení.Clone();
            nastavení.Synchronizace_Nastavení.PřihlašovacíÚdaje.UserName = "nové";
            nastavení.Synchronizace_Nastavení.PřihlašovacíÚdaje.Password = "noveHeslo";

            Assert.Equal("staré", kopie.Synchronizace_Nastavení.PřihlašovacíÚdaje.UserName);
            Assert.Equal("stareHeslo", kopie.Synchronizace_Nastavení.PřihlašovacíÚdaje.Password);
        }
    }
}
