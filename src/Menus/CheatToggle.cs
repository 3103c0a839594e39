using System;
using System.Collections.Generic;

namespace JalraNix.IVVaultMenu.Menus
{
    /// <summary>A toggleable option and how it is read and applied.</summary>
    internal sealed class CheatToggle
    {
        public string Key;
        public NativeUI.Item.CheckBox Item;
        public Func<bool> Get;
        public Action<bool> Set;
        public Action<bool> Apply;

        /// <summary>
        /// Reads the remembered value through Get every time. Nothing is cached here.
        /// </summary>
        public bool IsOn { get { return Get(); } }

        /// <summary>
        /// Switches the option off and puts the tick back, for the moments when the option
        /// cannot run any more, for instance because the player is gone.
        /// </summary>
        public void TurnOff()
        {
            // An option already off is left alone, so Apply(false) is never run twice for it.
            if (!Get())
            {
                return;
            }

            // The tick, the remembered value and the applied effect are all cleared together, so
            // none of them is left out of step.
            Item.IsChecked = false;
            Set(false);
            Apply(false);
        }

        /// <summary>Removes the remembered toggle and its displayed tick.</summary>
        public void Untick()
        {
            // Apply is not called, so whatever the option has already applied stays in effect.
            Item.IsChecked = false;
            Set(false);
        }
    }

    /// <summary>Every toggleable option, so that the whole set can be read, replaced and switched off at once.</summary>
    internal sealed class CheatToggles
    {
        private readonly List<CheatToggle> _all = new List<CheatToggle>();

        /// <summary>Adds the toggle to the collection.</summary>
        public void Add(CheatToggle cheat) { _all.Add(cheat); }

        /// <summary>
        /// True while any toggle is enabled.
        /// </summary>
        public bool AnyOn
        {
            get
            {
                foreach (var cheat in _all)
                {
                    if (cheat.IsOn)
                    {
                        return true;
                    }
                }

                return false;
            }
        }

        /// <summary>
        /// Draws each option's remembered tick and switches on the ones that were on.
        /// </summary>
        public void ApplyRemembered()
        {
            foreach (var cheat in _all)
            {
                // Options that are off get only their tick cleared. Apply(false) is not run for
                // them.
                bool on = cheat.IsOn;
                cheat.Item.IsChecked = on;
                if (on)
                {
                    cheat.Apply(true);
                }
            }
        }

        /// <summary>Clears the remembered value behind every toggle, without changing what it has applied.</summary>
        public void ClearSettings()
        {
            foreach (var cheat in _all)
            {
                // Neither the ticks nor the applied effects change. Only the value behind Get is
                // reset.
                cheat.Set(false);
            }
        }

        /// <summary>Turns off every toggle that is on.</summary>
        public void TurnOffAll()
        {
            foreach (var cheat in _all)
            {
                // Each TurnOff skips options already off.
                cheat.TurnOff();
            }
        }
    }
}
