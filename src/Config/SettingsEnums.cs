/*
 * Value sets for the settings file: why a key fell back, the speed unit, and how weather changes
 * are applied, the last two stored by name.
 */
namespace JalraNix.IVVaultMenu.Config
{
    internal enum KeyIssue
    {
        None = 0,
        Missing = 1,
        Invalid = 2,
        Reserved = 3,
    }

    internal enum SpeedUnit
    {
        Auto = 0,
        Kmh = 1,
        Mph = 2,
    }

    internal enum WeatherChange
    {
        Instant = 0,
        Smooth = 1,
    }
}
