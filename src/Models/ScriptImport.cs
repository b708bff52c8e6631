using System.Runtime.InteropServices.JavaScript;

namespace App.Models
{
    /// <summary>
    /// Importiert JavaScript-Funktionen für WebAssembly in das .Net-Programm
    /// </summary>
    public partial class ScriptImport
    {
        /// <summary>
        /// Ermittelt die URL, mit der das Website aufgerufen wurde
        /// </summary>
        [JSImport("window.location.href", "ScriptImport")]
        internal static partial string GetHRef();

        /// <summary>
        /// Liest eine Variable aus dem Local Storage des Browsers
        /// </summary>
        /// <param name="KeyName">Name der Variable</param>
        /// <returns>Wert der Variable</returns>
        [JSImport("window.localStorage.getItem", "ScriptImport")]
        internal static partial string? GetLocalStorage(string KeyName);

        /// <summary>
        /// Schreibt eine Variable in den Local Storage des Browsers
        /// </summary>
        /// <param name="KeyName">Name der Variable</param>
        /// <param name="KeyValue">Wert der Variable</param>
        [JSImport("window.localStorage.setItem", "ScriptImport")]
        internal static partial void SetLocalStorage(string KeyName, string KeyValue);

        /// <summary>
        /// Löscht alle Daten aus dem Local Storage des Browsers
        /// </summary>
        [JSImport("window.localStorage.clear", "ScriptImport")]
        internal static partial void ClearLocalStorage();

    }
}
