using System.Collections.Generic;

namespace JalraNix.IVVaultMenu.Localization {
    /// <summary>
    /// What the language-file template says beside a string it has no say on
    /// -- a value the translation can't change, a mark the menu owns.
    /// </summary>
    internal static class StringNotes {
        /// <summary>
        /// Strings whose {0}-style placeholders mean something the translation
        /// can't change, so the template says so.
        /// </summary>
        public static readonly Dictionary<string, string> Placeholders = new Dictionary<string, string> {
            { "welcome.subtitle", "{0} = the menu version, such as 0.1.9" },
            { "welcome.check.build", "{0} = the detected game build, such as 1.2.0.59" },
            { "welcome.check.language", "{0} = the current language's name, in that language" },
            { "welcome.key", "{0} = the menu key's name, such as F5" },
            { "clothing.value", "{0} = the position in the list, {1} = how many there are, such as 2 / 7" },
            { "vehicles.typed.value", "{0} = the model name being typed, followed by a _ cursor" },
            { "toast.typed.unknown", "{0} = the model name the player typed, such as sultanrs" },
        };
    }
}
