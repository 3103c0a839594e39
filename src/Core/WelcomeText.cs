/*
 * Gathers the localized strings for a welcome screen, filling placeholders with the version,
 * build, language label and key name. Current supplies the running version and the current
 * language label, and leaves the build and key to the caller.
 */
using JalraNix.IVVaultMenu.Localization;
namespace JalraNix.IVVaultMenu.Core
{
    internal sealed class WelcomeText
    {
        public const string ButtonKey = "Enter";
        public string Title, Subtitle, Ready; public string[] Checks;
        public string Key, KeyHint, Footer, Button;
        public static WelcomeText For(string version, string build, string language, string key)
        {
            var w = new WelcomeText();
            w.Title = Strings.T("menu.title");
            w.Subtitle = Strings.T("welcome.subtitle", version);
            w.Ready = Strings.T("welcome.ready");
            // Holds three lines in fixed order: found, build and language.
            w.Checks = new[] { Strings.T("welcome.check.found"), Strings.T("welcome.check.build", build), Strings.T("welcome.check.language", language) };
            w.Key = key; w.KeyHint = Strings.T("welcome.key", key);
            w.Footer = Strings.T("welcome.footer"); w.Button = Strings.T("welcome.button");
            return w;
        }
        public static WelcomeText Current(string build, string key)
        { return For(MenuVersion.Number, build, Strings.Label(Strings.Current), key); }
    }
}
