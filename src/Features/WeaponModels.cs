/*
 * Describes weapon choices by numeric id, text key, category and episode; All = 0 is the episode
 * of a default-initialised WeaponChoice.
 */
namespace JalraNix.IVVaultMenu.Features
{
    internal enum WeaponCategory
    {
        Melee = 0,
        Pistols = 1,
        Shotguns = 2,
        Smgs = 3,
        Rifles = 4,
        Snipers = 5,
        Throwables = 6,
        Launchers = 7,
        Other = 8,
    }

    internal enum WeaponEpisode
    {
        All = 0,
        IV = 1,
        Lost = 2,
        Tony = 3,
    }

    internal struct WeaponChoice
    {
        public int Id;
        public string Key;
        public WeaponEpisode Episode;
        public WeaponCategory Category;
    }
}
