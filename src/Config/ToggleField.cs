/*
 * Maps one toggle setting to an INI entry and stores every value as an int, so flags and numbers
 * share one read and write path. MenuSettings keeps a table of these and calls Read after loading
 * the INI and Write while saving.
 */
using System;

namespace JalraNix.IVVaultMenu.Config
{
    // One remembered toggle: a flag stored as true/false or a number, with the value
    // written when toggles are not remembered.
    internal sealed class ToggleField
    {
        public readonly string Name;
        public readonly bool IsFlag;
        public readonly int Default;
        private readonly Func<MenuSettings, int> _stored;
        private readonly Action<MenuSettings, int> _assign;

        private ToggleField(string name, bool isFlag, int fallback,
            Func<MenuSettings, int> stored, Action<MenuSettings, int> assign)
        {
            Name = name;
            IsFlag = isFlag;
            Default = fallback;
            _stored = stored;
            _assign = assign;
        }

        public static ToggleField Flag(string name, Func<MenuSettings, bool> get, Action<MenuSettings, bool> set)
        {
            // Flags always have a default of 0, so a missing entry reads as off and an
            // unremembered flag is written as false.
            return new ToggleField(name, true, 0,
                s => get(s) ? 1 : 0,
                (s, value) => set(s, value != 0));
        }

        public static ToggleField Number(string name, int fallback, Func<MenuSettings, int> stored, Action<MenuSettings, int> set)
        {
            return new ToggleField(name, false, fallback, stored, set);
        }

        public void Read(IniFile file, string section, MenuSettings settings)
        {
            // Flags go through GetBool and become 1 or 0; numbers pass through unchanged, and
            // MenuSettings.Read handles range checks afterwards.
            int value = IsFlag
                ? (file.GetBool(section, Name, Default != 0) ? 1 : 0)
                : file.GetInt(section, Name, Default);
            _assign(settings, value);
        }

        public void Write(IniFile file, string section, MenuSettings settings, bool keep)
        {
            // When keep is false, Default is written instead of the live value, and that is what
            // the next Read returns.
            int value = keep ? _stored(settings) : Default;
            if (IsFlag)
            {
                file.Set(section, Name, value != 0);
                return;
            }
            file.Set(section, Name, value);
        }
    }
}
