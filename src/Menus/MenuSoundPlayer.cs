using System;
using System.Globalization;
using System.Windows.Forms;
using GTA;
using JalraNix.IVVaultMenu.Core;
using NativeUI;

namespace JalraNix.IVVaultMenu.Menus
{
    /// <summary>
    ///     Puts the game's own menu clicks on the key that caused them, and releases every sound it
    ///     starts when the menu stops being what it was.
    /// </summary>
    internal sealed class MenuSoundPlayer
    {
        private const int ResumeGapMs = 1000;
        /// <summary>After a reset, a frame this soon is read as the player coming back, not another pause.</summary>
        private const int ResumeQuietMs = 2000;
        /// <summary>
        ///     Holds the sound slots this run still uses, so the next run can release them if this
        ///     one exits while a sound is still going.
        /// </summary>
        private const string NoteVariable = "IVVAULT_SOUND_IDS";

        public MenuSoundPlayer(GTA.Script script, MenuBuilder ui, bool logCounts)
        {
            _script = script;
            _ui = ui;
            _sounds = new MenuSounds(new GameSoundEngine(), logCounts);
        }

        /// <summary>Releases every slot the last run recorded in its note and left noted.</summary>
        public static void ReleaseOrphans()
        {
            string note;
            try
            {
                note = Environment.GetEnvironmentVariable(NoteVariable);
                if (String.IsNullOrEmpty(note)) return;
                // The note is cleared before the slots are released, so a slot that fails below is
                // only logged and is not retried by a later run. The variable has process scope,
                // so it survives a script reload but not a game restart.
                Environment.SetEnvironmentVariable(NoteVariable, null);
            }
            catch (Exception e)
            {
                Log.Write("Menu sounds: the last run's note could not be read: " + e.Message);
                return;
            }

            GameSoundEngine engine = new GameSoundEngine();
            int released = 0;
            foreach (int id in MenuSounds.ParseNote(note))
            {
                try
                {
                    engine.Stop(id);
                    engine.Release(id);
                    released++;
                }
                catch (Exception e)
                {
                    Log.Write("Menu sounds: slot " + id + " from the last run could not be released: " + e.Message);
                }
            }
            Log.Write("Menu sounds: released " + released + " slot(s) the last script run held (" + note + ")");
        }

        /// <summary>
        ///     Runs once per frame. A long gap between frames is read as a pause menu or alt-tab,
        ///     and resets the sounds.
        /// </summary>
        public void Frame()
        {
            try
            {
                int now = Environment.TickCount;
                // TickCount wraps about every 24.9 days. Unchecked int subtraction still gives the
                // true gap across the wrap: going from int.MaxValue to int.MinValue + 999 gives
                // 1000.
                int gap = now - _lastFrame;
                // No gap is measured before the first frame. A gap of exactly 1000 ms does not
                // count as a resume.
                if (_hasFrame && gap > ResumeGapMs)
                {
                    // A gap of 3500 ms prints as "3.5".
                    Resume("game resumed after " + (gap / 1000.0).ToString("0.0", CultureInfo.InvariantCulture)
                        + " s without frames (pause menu or alt-tab)", now);
                }
                _hasFrame = true;
                _lastFrame = now;

                bool paused = PauseMenuActive();
                if (paused && !_paused && !_pauseTickLogged)
                {
                    // This is logged once per run, because the flag is never cleared.
                    _pauseTickLogged = true;
                    Log.Write("Menu sounds: the script still runs while the pause menu is open; no menu sound plays until it closes");
                }
                if (_paused && !paused) Resume("pause menu closed", now);
                _paused = paused;

                // While paused the snapshot is empty, so OnKeyDown has no open menu to match.
                _last = paused ? new MenuSnapshot() : Capture();
                _sounds.CheckStarted(now);
                SaveNote();
            }
            catch (Exception e)
            {
                // A failed frame leaves an empty snapshot rather than a stale one.
                _last = new MenuSnapshot();
                Log.Write("Menu sounds: frame check failed: " + e.Message);
            }
        }

        /// <summary>Plays the sound for one pressed key, if its item would.</summary>
        public void OnKeyDown(Keys key)
        {
            try
            {
                if (_paused) return;
                // This reads the snapshot taken on the last frame, not the menu as it is now.
                MenuSoundKind? kind = MenuSoundRules.For(key, _last);
                if (kind.HasValue && _sounds.Play(kind.Value, Environment.TickCount)) SaveNote();
            }
            catch (Exception e)
            {
                Log.Write("Menu sounds: key failed: " + e.Message);
            }
        }

        /// <summary>Releases the slots without waiting for a natural end. The script is exiting.</summary>
        public void ReleaseAll(string why)
        {
            try
            {
                _sounds.Reset(why);
                SaveNote();
            }
            catch (Exception e)
            {
                Log.Write("Menu sounds: release failed: " + e.Message);
            }
        }

        private void Resume(string why, int now)
        {
            // A long frame gap and a closing pause menu often arrive together. A second reset
            // within 2000 ms of the first is skipped.
            if (_hasReset && now - _lastReset < ResumeQuietMs) return;
            _hasReset = true;
            _lastReset = now;
            _sounds.Reset(why);
            SaveNote();
        }

        /// <summary>
        ///     Whether the player has backed out to the pause menu. A refused lookup turns the check
        ///     off for good, and only the frame gap tells a pause from then on.
        /// </summary>
        private bool PauseMenuActive()
        {
            if (!_pauseKnown) return false;
            try
            {
                return Natives.IsPauseMenuActive();
            }
            catch (Exception e)
            {
                _pauseKnown = false;
                Log.Write("Menu sounds: IS_PAUSE_MENU_ACTIVE refused, only the frame gap tells a pause: " + e.Message);
                return false;
            }
        }

        private MenuSnapshot Capture()
        {
            MenuSnapshot snapshot = new MenuSnapshot();
            if (!NativeUI.Menu.IsAnyMenuOpen(_script)) return snapshot;

            NativeUI.Menu menu = NativeUI.Menu.GetCurrentMenu(_script);
            // Menus not built by this MenuBuilder give a closed snapshot, so they get no sound.
            if (menu == null || !_ui.Owns(menu)) return snapshot;

            snapshot.Open = true;
            snapshot.Up = menu.UpKey;
            snapshot.Down = menu.DownKey;
            snapshot.Left = menu.LeftKey;
            snapshot.Right = menu.RightKey;
            snapshot.Accept = menu.AcceptKey;
            snapshot.Back = menu.BackKey;
            snapshot.HasParent = _ui.HasParent(menu);
            snapshot.ReadOnly = _ui.IsReadOnly(menu);

            System.Collections.Generic.IList<Item> items = menu.Items;
            snapshot.ItemCount = items.Count;
            int selected = menu.SelectedIndex;
            // With the selection out of range, the snapshot still carries the menu and the item
            // count but no item kind.
            if (selected < 0 || selected >= items.Count) return snapshot;

            Item item = items[selected];
            snapshot.Enabled = item.IsEnabled;
            Item.CheckBox check = item as Item.CheckBox;
            Item.List list = item as Item.List;
            if (check != null)
            {
                snapshot.Kind = MenuItemKind.CheckBox;
                snapshot.Checked = check.IsChecked;
            }
            else if (list != null)
            {
                snapshot.Kind = MenuItemKind.List;
                snapshot.ListCount = list.ItemList == null ? 0 : list.ItemList.Count;
            }
            else if (item is Item.Slider) snapshot.Kind = MenuItemKind.Slider;
            else if (item is Item.Button) snapshot.Kind = MenuItemKind.Button;
            return snapshot;
        }

        private void SaveNote()
        {
            string note = _sounds.Note;
            if (note == _savedNote) return;
            try
            {
                // An empty note deletes the variable, so ReleaseOrphans finds nothing to do.
                Environment.SetEnvironmentVariable(NoteVariable, note.Length == 0 ? null : note);
                _savedNote = note;
            }
            catch (Exception e)
            {
                Log.Write("Menu sounds: note could not be saved: " + e.Message);
                // The note is marked saved even when the write fails, so a failing write logs once
                // per note change, not once per frame.
                _savedNote = note;
            }
        }

        private readonly GTA.Script _script;
        private readonly MenuBuilder _ui;
        private readonly MenuSounds _sounds;
        private MenuSnapshot _last;
        private bool _hasFrame;
        private int _lastFrame;
        private bool _paused;
        private bool _pauseTickLogged;
        private bool _hasReset;
        private int _lastReset;
        private bool _pauseKnown = true;
        /// <summary>
        /// This starts equal to an empty note, so nothing is written until the note changes.
        /// </summary>
        private string _savedNote = "";
    }
}
