using System.Reflection;

namespace JalraNix.IVVaultMenu.Core
{
    internal static class MenuVersion
    {
        public static readonly bool IsBeta = true;
        /// <summary>
        /// WelcomeFlow reads this as the default for whether the card may show by itself.
        /// </summary>
        public static readonly bool WelcomePopupEnabled = true;

        // The number people read: the assembly version's first three components.
        public static readonly string Number = Assembly.GetExecutingAssembly().GetName().Version.ToString(3);
    }
}
