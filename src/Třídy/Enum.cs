using System;

namespace RSS_čtečka.Třídy
{
    /// <summary>
    /// Enum určuje typ kanálu.
    /// </summary>
    public enum TypKanálu { Nenastaveno, Atom, RSS };

    /// <summary>
    /// Enum určuje stav zprávy.
    /// </summary>
    public enum StavPoložky { Hvězdička, Nepřečteno, Upraveno, Přečteno, Skryto };

    /// <summary>
    /// Enumerátor určuje typ akce.
    /// </summary>
    public enum AkceÚpravy { PřidáníKanálů, SmazáníKanálů, ÚpravaKanálu, Synchronizace, OznačeníPoložek, ÚpravaNastavení };
}
