/*
 * Tests the update check in Knihovny.Program against a versions XML file. Each test writes the
 * file with Připrav, which wraps the given Program elements in a Programy root and builds a
 * Program for RssCtecka with the current version bytes. It then calls ExistujeNováVerze and
 * inspects NováVerze and UrlNovéVerze. xUnit creates a new instance for each test and calls
 * Dispose afterwards, so every test has its own file, which is then deleted.
 */
using System;
using System.IO;
using Knihovny;
using Xunit;

namespace RSS_čtečka.Tests
{
    /// <summary>
    /// Testy kontroly aktualizací (Knihovny.Program) nad souborem verzí v dočasné složce.
    /// </summary>
    public class ProgramTesty : IDisposable
    {
        /// <summary>
        /// A new GUID per instance keeps tests from sharing or overwriting a file.
        /// </summary>
        private readonly string soubor = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".xml");

        public void Dispose()
        {
            File.Delete(soubor);
        }

        private Program Připrav(string obsah, params byte[] verze)
        {
            File.WriteAllText(soubor, "<Programy>" + obsah + "</Programy>");
            return new Program("RssCtecka", verze, soubor);
        }

        [Fact]
        public void VyššíVerzeNaSouboruJeNová()
        {
            Program program = Připrav("<Program Name=\"RssCtecka\" v1=\"1\" v2=\"3\" v3=\"0\" url=\"http://nova/\"/>", 1, 2, 0);

            Assert.True(program.ExistujeNováVerze());
            Assert.Equal(new byte[] { 1, 3, 0 }, program.NováVerze);
            Assert.Equal("http://nova/", program.UrlNovéVerze);
        }

        [Fact]
        public void ZáznamJinéhoProgramuSePřeskočí()
        {
            Program program = Připrav("<Program Name=\"Jiný\" v1=\"9\" v2=\"0\" v3=\"0\" url=\"http://jiny/\"/>" +
                "<Program Name=\"RssCtecka\" v1=\"1\" v2=\"3\" v3=\"0\" url=\"http://nova/\"/>", 1, 2, 0);

            Assert.True(program.ExistujeNováVerze());
            Assert.Equal("http://nova/", program.UrlNovéVerze);
        }

        [Fact]
        public void StejnáVerzeNeníNová()
        {
            Program program = Připrav("<Program Name=\"RssCtecka\" v1=\"1\" v2=\"2\" v3=\"0\" url=\"http://nova/\"/>", 1, 2, 0);

            Assert.False(program.ExistujeNováVerze());
            Assert.Null(program.NováVerze);
            Assert.Null(program.UrlNovéVerze);
        }

        [Fact]
        public void VerzeSeŘadíPoČástech()
        {
            // Current 1.2.10 against 1.10.0 in the file: the parts are compared as numbers, so 10
            // > 2 in the second part decides, even though the third part is lower.
            Program program = Připrav("<Program Name=\"RssCtecka\" v1=\"1\" v2=\"10\" v3=\"0\" url=\"http://nova/\"/>", 1, 2, 10);

            Assert.True(program.ExistujeNováVerze());
        }

        [Fact]
        public void PrázdnáAdresaNeníNováVerze()
        {
            // Version 2.0.0 is higher, but the empty url means it does not count as a new version.
            Program program = Připrav("<Program Name=\"RssCtecka\" v1=\"2\" v2=\"0\" v3=\"0\" url=\"\"/>", 1, 2, 0);

            Assert.False(program.ExistujeNováVerze());
            Assert.Null(program.NováVerze);
        }

        [Fact]
        public void SouborBezProgramuVyhodíFormatException()
        {
            // With no record for RssCtecka, the check is expected to throw rather than return
            // false.
            Program program = Připrav("<Program Name=\"Jiný\" v1=\"2\" v2=\"0\" v3=\"0\" url=\"http://jiny/\"/>", 1, 2, 0);

            Assert.Throws<FormatException>(() => program.ExistujeNováVerze());
        }
    }
}
