using System;
using System.Windows.Forms;
using GTA;
using JalraNix.IVVaultMenu.Config;
using JalraNix.IVVaultMenu.Core;
using JalraNix.IVVaultMenu.Localization;
using JalraNix.IVVaultMenu.Spawning;

namespace JalraNix.IVVaultMenu.Menus
{
    /// <summary>
    /// "Spawn by name": type a model name and spawn it. While the entry is open, every key
    /// goes to the name, and Enter confirms it.
    /// </summary>
    internal sealed class TypedSpawn
    {
        private readonly NativeUI.Menu _menu;
        private readonly MenuSettings _settings;
        private readonly Toast _toast;
        private readonly VehicleSpawner _spawner;
        private readonly Action<bool> _setFastTicks;
        private readonly NativeUI.Item.Button _item;

        private readonly ModelNameEntry _entry = new ModelNameEntry();
        /// <summary>Enter only confirms once it's been seen released since the entry opened.</summary>
        private bool _entryArmed;
        /// <summary>The menu's keys come back only after the key that closed the entry has been let go of.</summary>
        private bool _entryClosing;

        public TypedSpawn(MenuBuilder ui, NativeUI.Menu menu, MenuSettings settings, Toast toast,
            VehicleSpawner spawner, Action<bool> setFastTicks)
        {
            _menu = menu;
            _settings = settings;
            _toast = toast;
            _spawner = spawner;
            _setFastTicks = setFastTicks;

            _item = new NativeUI.Item.Button(menu, "", "", true, delegate ()
            { ui.Safe("vehicles.typed", BeginEntry); });
            ShowLabel();
            // Re-run on every relabel, so a language change reaches the button. ShowLabel leaves
            // an open entry alone.
            ui.OnRelabel(ShowLabel);
        }

        public bool EntryActive { get { return _entry.Active; } }

        /// <summary>
        /// Run every tick: keeps the entry's state in step and drives a pending typed spawn.
        /// </summary>
        public void Update(Ped me, bool anyMenuOpen)
        {
            if (_entry.Active)
            {
                // The entry opens on an Enter press, so that press is ignored until the key has
                // been seen up once.
                if (!_entryArmed && !Game.isKeyPressed(Keys.Return)) _entryArmed = true;
                // The menu closed under the entry: end it
                if (!anyMenuOpen) EndEntry();
            }
            else if (_entryClosing && !Game.isKeyPressed(Keys.Return) && !Game.isKeyPressed(Keys.Back)
                && !Game.isKeyPressed(Keys.Escape))
            {
                FinishEntry();
            }

            if (!_spawner.TypedPending || me == null) return;

            // Called only while a typed request is pending and there is a player ped.
            bool spawned = _spawner.UpdateTyped(me);
            // The request is done: back to the button's label
            if (!_spawner.TypedPending) ShowLabel();

            // A spawn that went through closes the menu
            if (spawned && anyMenuOpen) NativeUI.Menu.Hide();
        }

        /// <summary>Every key goes to the name while the entry is open, so none of them also runs its own action.</summary>
        public bool HandleKey(GTA.KeyEventArgs e)
        {
            // The menu key ends the entry but isn't swallowed, so it still does its own job.
            if (e.Key == _settings.MenuKey)
            {
                EndEntry();
                return false;
            }
            switch (e.Key)
            {
                case Keys.Return:
                    // Shift held with Enter spawns anyway, as in the spawn list.
                    if (_entryArmed) ConfirmEntry(e.Shift);
                    break;
                case Keys.Back:
                    _entry.Backspace();
                    break;
                case Keys.Escape:
                    EndEntry();
                    break;
                default:
                    // Keys with Ctrl or Alt held are never part of a name
                    if (!e.Control && !e.Alt) _entry.Type(e.Key, e.Shift);
                    break;
            }

            // After the entry has ended, ShowLabel has already set the title, so it isn't
            // overwritten here.
            if (_entry.Active)
            {
                _item.TitleText = Strings.T("vehicles.typed.value", _entry.Display);
            }
            return true; // swallow it: no second action runs on this key
        }

        /// <summary>Closes an open or closing entry at once, giving the menu's keys and the pause screen back.</summary>
        public void Abort()
        {
            // Abort skips the wait for released keys that Update would otherwise do.
            if (!_entry.Active && !_entryClosing) return;
            _entry.End();
            FinishEntry();
        }

        /// <summary>Ends the entry; the menu's keys come back once the closing keys are released.</summary>
        public void EndEntry()
        {
            _entry.End();
            // Navigation, the pause screen and tick speed are restored later by FinishEntry, once
            // the keys are up.
            _entryClosing = true;
            ShowLabel();
        }

        private void ShowLabel()
        {
            // Priority: an open entry keeps its typed text, then a pending request shows loading,
            // then the plain label.
            if (_entry.Active) return;
            if (_spawner.TypedPending) { _item.TitleText = Strings.T("vehicles.loading"); return; }
            MenuBuilder.SetTexts(_item, "vehicles.typed", "vehicles.typed.desc");
        }

        private void BeginEntry()
        {
            if (_spawner.TypedPending) return; // a typed request is in flight: it's finished before a new one starts
            // The entry starts from the last name that worked.
            _entry.Begin(_settings.LastTypedModel);
            // Clearing _entryClosing here drops a close that was still waiting for keys, so this
            // entry isn't finished by it.
            _entryArmed = false;
            _entryClosing = false;
            // The keyboard doesn't navigate the menu while typing, and the pause screen stays out of the way
            MenuBuilder.SetNavigationKeys(_menu, false);
            Natives.SetPauseMenuDisabled(true);
            _setFastTicks(true); // faster ticks while typing
            _item.TitleText = Strings.T("vehicles.typed.value", _entry.Display);
            _item.DescriptionText = Theme.Wrap(Strings.T("vehicles.typed.entry.desc"));
        }

        private void ConfirmEntry(bool anyway)
        {
            string name = _entry.Text;
            // A malformed name only raises a toast. The entry stays open to be fixed.
            if (!ModelNameEntry.IsWellFormed(name))
            {
                _toast.Say("toast.typed.empty");
                return;
            }
            Ped me = GameHelpers.PlayerPed();
            // With no player ped nothing happens and the entry stays open.
            if (me == null) return;

            // A name that doesn't work leaves the entry open, so it can be fixed without retyping it
            if (!_spawner.RequestTyped(name, anyway, me, null)) return;

            // Only the name that worked is remembered, never a half-typed one
            _settings.LastTypedModel = name;
            _settings.Save();
            EndEntry();
        }

        private void FinishEntry()
        {
            // Undoes each step BeginEntry took: navigation keys, the pause screen and fast ticks.
            _entryClosing = false;
            MenuBuilder.SetNavigationKeys(_menu, true);
            Natives.SetPauseMenuDisabled(false);
            _setFastTicks(false);
        }
    }
}
