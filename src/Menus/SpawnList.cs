using System;
using System.Collections.Generic;
using System.Windows.Forms;
using GTA;
using JalraNix.IVVaultMenu.Core;
using JalraNix.IVVaultMenu.Localization;
using JalraNix.IVVaultMenu.Spawning;

namespace JalraNix.IVVaultMenu.Menus
{
    /// <summary>
    /// Spawn vehicles: one list row per category. On foot the highlighted choice is previewed;
    /// from inside a vehicle, Enter opens the choice menu, from which a direct spawn can be asked for.
    /// Backspace on the choice menu and Escape step back without spawning.
    /// </summary>
    internal sealed class SpawnList
    {
        private readonly Script _script;
        private readonly VehicleSpawner _spawner;
        private readonly NativeUI.Menu _parent;

        /// <summary>
        /// Flags such as _confirm, _anyway, _back and _direct are set by item and key handlers.
        /// Update consumes them on the tick that follows.
        /// </summary>
        private SpawnRow _choiceRow;
        private VehicleChoice? _lastSelection;
        private bool _session;
        private bool _confirm;
        private bool _anyway;
        private DirectSpawn _direct;
        private bool _back;

        private readonly List<SpawnRow> _rows = new List<SpawnRow>();

        /// <summary>
        /// Enter is checked the moment a list opens, so the Enter that opened it has to be
        /// let go of first - otherwise the list you just opened spawns something.
        /// </summary>
        private bool _enterArmed;

        /// <summary>
        /// The pause screen stays disabled after the list closes until Escape has been released,
        /// so the Escape that closed the list doesn't also open it.
        /// </summary>
        private bool _pauseHeld;

        public NativeUI.Menu ListMenu { get; private set; }
        public NativeUI.Menu ChoiceMenu { get; private set; }

        public bool InSession { get { return _session; } }
        public VehicleSpawner Spawner { get { return _spawner; } }

        public SpawnList(Script script, VehicleSpawner spawner, NativeUI.Menu parent, NativeUI.Menu list, NativeUI.Menu choice)
        {
            _script = script;
            _spawner = spawner;
            _parent = parent;
            ListMenu = list;
            ChoiceMenu = choice;
        }

        public void AddRow(MenuBuilder ui, VehicleCategory category, string key)
        {
            List<VehicleChoice> choices = VehicleCatalog.Available(category);

            NativeUI.Item.List item = ui.TextList(ListMenu, key, delegate()
            {
                List<string> names = choices.ConvertAll(choice => choice.DisplayName);
                if (names.Count == 0) names.Add(Strings.T("vehicles.none"));
                return names;
            }, delegate()
            {
                // Only an armed Enter confirms; Shift held with it spawns anyway
                _confirm = _enterArmed;
                _anyway = Game.isKeyPressed(Keys.LShiftKey) || Game.isKeyPressed(Keys.RShiftKey);
            }, null, "vehicles.pick.desc");

            // From Favorites: spawns this model straight away, without the list opening
            ui.SpawnFromFavorites(item, index => SpawnDirectly(choices, index));

            _rows.Add(new SpawnRow { List = item, Category = category, Choices = choices });
            Log.Write(category + ": " + choices.Count + " vehicles available");
        }

        /// <summary>
        /// Spawns the chosen vehicle right away, the same way a typed name does.
        /// </summary>
        private void SpawnDirectly(List<VehicleChoice> choices, int index)
        {
            // A category with no choices only shows its "none" line, so a Favorites spawn from it
            // does nothing.
            if (choices.Count == 0) return;
            Ped me = GameHelpers.PlayerPed();
            if (me == null) return;

            bool anyway = Game.isKeyPressed(Keys.LShiftKey) || Game.isKeyPressed(Keys.RShiftKey);
            VehicleChoice choice = choices[MenuBuilder.Clamp(index, choices.Count)];
            if (_spawner.RequestTyped(choice.ModelName, anyway, me, choice.DisplayName))
                Log.Write("Spawn from Favorites: " + choice.ModelName);
        }

        /// <summary>Asks for a direct spawn of the chosen vehicle, once Enter has been released.</summary>
        public void ChooseDirect(DirectSpawn mode)
        {
            // Ignored until Enter has been seen released. Otherwise the Enter that opened the
            // choice menu could trigger a spawn.
            if (_enterArmed) _direct = mode;
        }

        public void OnKeyDown(GTA.KeyEventArgs e)
        {
            // Keys are only noted during a session. Acting on them waits for Update.
            if (!_session) return;
            // Escape steps back from either menu, Backspace only from the choice menu
            bool escape = e.Key == Keys.Escape;
            bool onChoice = ReferenceEquals(NativeUI.Menu.GetCurrentMenu(_script), ChoiceMenu);
            // Only a flag is set here. Update acts on it once both Back and Escape are up, so the
            // press doesn't also reach the next menu.
            if (escape || (e.Key == Keys.Back && onChoice)) _back = true;
        }

        /// <summary>
        /// The preview's teardown, for the moments it can't wait for Update - Abort
        /// runs on a script restart, when Update isn't being called any more.
        /// </summary>
        public void Abort()
        {
            if (_session || _pauseHeld) Natives.SetPauseMenuDisabled(false);
        }

        /// <summary>Run every tick, whether or not a menu is open.</summary>
        public void Update(Ped me)
        {
            // The pause screen comes back once Escape has been let go of
            if (_pauseHeld && !Game.isKeyPressed(Keys.Escape))
            {
                _pauseHeld = false;
                Natives.SetPauseMenuDisabled(false);
            }

            // With no menu open, current is null and counts as neither spawn menu.
            NativeUI.Menu current = NativeUI.Menu.IsAnyMenuOpen(_script) ? NativeUI.Menu.GetCurrentMenu(_script) : null;
            bool onList = ReferenceEquals(current, ListMenu);
            bool onChoice = ReferenceEquals(current, ChoiceMenu);

            // Leaving both spawn menus ends the session. WatchSpawned still runs on every tick
            // outside them.
            if (!onList && !onChoice)
            {
                if (_session) EndSession();
                _spawner.WatchSpawned(me);
                return;
            }
            // A session begins on the first tick either spawn menu is current, whichever one that
            // is.
            if (!_session) BeginSession(me);

            if (_spawner.MustStop(me))
            {
                Log.Write("Spawn preview stopped by the game");
                NativeUI.Menu.Hide();
                EndSession();
                return;
            }

            // Enter stays off until it has been seen up once, so the Enter that opened this
            // menu isn't picked up the instant the preview starts.
            if (!_enterArmed && !Game.isKeyPressed(Keys.Return)) _enterArmed = true;

            if (_back && !Game.isKeyPressed(Keys.Back) && !Game.isKeyPressed(Keys.Escape))
            {
                _back = false;
                if (onChoice)
                {
                    // Back to the list: nothing was spawned from the choice menu
                    _spawner.Cancel();
                    ShowList();
                    return;
                }
                // Stepping back from the list goes to the parent menu and ends the session there.
                NativeUI.Menu.Show(_parent);
                EndSession();
                return;
            }

            // A direct spawn asked for from the choice menu
            if (_direct != DirectSpawn.None && _choiceRow != null)
            {
                // The request is consumed once. _direct is cleared even if RequestDirect declines
                // it.
                _spawner.RequestDirect(_choiceRow.Selected, _choiceRow.Category, _direct, me);
                _direct = DirectSpawn.None;
            }

            // Assumes at least one row has been added. EndSession also relies on _rows[0].
            SpawnRow row = _rows[MenuBuilder.Clamp(ListMenu.SelectedIndex, _rows.Count)];

            if (me.isInVehicle())
            {
                // In a vehicle there's no preview: Enter on a row opens the choice menu.
                // A pending direct spawn isn't cancelled.
                _spawner.FollowPlayer(me);
                // Only the preview is dropped. A direct spawn already asked for keeps running
                // while the player is in a vehicle.
                if (!_spawner.DirectPending) _spawner.Cancel();
                if (onList && _confirm && row.Choices.Count > 0)
                {
                    _choiceRow = row;
                    // Disarmed so the Enter that opened the choice menu can't also request a
                    // direct spawn in it.
                    _enterArmed = false;
                    NativeUI.Menu.Show(ChoiceMenu);
                }
                // Cleared on every tick in a vehicle, so an Enter from this state isn't carried
                // into a later preview on foot.
                _confirm = false;
            }
            else
            {
                if (onChoice)
                {
                    // The choice menu is only for use from a vehicle: back to the list
                    _spawner.Cancel();
                    ShowList();
                    return;
                }
                // After the player has been moved, the old preview is cancelled and rebuilt by
                // Select below.
                if (_spawner.Teleported(me)) _spawner.Cancel();
                PreviewRow(row, me);
            }

            _spawner.Update(me);
            ShowLoading(row);
            _spawner.WatchSpawned(me);
            // A completed spawn closes the menus and ends the session on the same tick.
            if (_spawner.Finished) { NativeUI.Menu.Hide(); EndSession(); }
        }

        private void PreviewRow(SpawnRow row, Ped me)
        {
            if (row.Choices.Count == 0)
            {
                _lastSelection = null;
                _confirm = false;
                _spawner.Cancel();
                return;
            }
            VehicleChoice choice = row.Selected;
            // A change of model drops any pending confirm, so an Enter given for one model never
            // spawns the next. Models are compared by ModelName.
            if (!_lastSelection.HasValue || _lastSelection.Value.ModelName != choice.ModelName)
            {
                _confirm = false;
                _lastSelection = choice;
            }
            _spawner.Select(choice, row.Category, me);
            // Held here until the spawner takes the confirm
            if (_confirm && _spawner.TryConfirm(_anyway)) _confirm = false;
        }

        /// <summary>Puts the loading state next to the category being previewed, and clears it from the others.</summary>
        private void ShowLoading(SpawnRow row)
        {
            bool loading = _spawner.Machine.State == PreviewState.Loading;
            // A null row and null text clear the status from every row.
            VaultList.SetStatus(loading ? row.List : null, loading ? Strings.T("vehicles.loading") : null);
        }

        private void ShowList()
        {
            NativeUI.Menu.Show(ListMenu);
        }

        private void BeginSession(Ped me)
        {
            _session = true;
            _enterArmed = false;
            _confirm = false;
            _back = false;
            _direct = DirectSpawn.None;
            _lastSelection = null;
            // Every per-session flag is reset here, so nothing from the last session carries over.
            // Enter stays disarmed until it is seen up.
            _spawner.Finished = false;
            _spawner.Begin(me);

            _pauseHeld = false;
            Natives.SetPauseMenuDisabled(true);
        }

        private void EndSession()
        {
            PreviewMachine machine = _spawner.Machine;
            _spawner.Cancel();
            // After Cancel the state isn't treated as loading, so this clears the status. Any row
            // would do, but this needs at least one.
            ShowLoading(_rows[0]);
            _session = false;
            _confirm = false;
            _back = false;
            _direct = DirectSpawn.None;
            _choiceRow = null;

            // The pause screen stays disabled until Update sees Escape released.
            _pauseHeld = true;

            Log.Write("Spawn list closed (peak models " + machine.PeakModelsHeld
                + ", peak previews " + machine.PeakPreviews + ")");
        }
    }

    /// <summary>One category's row in the spawn list, with its choices.</summary>
    internal sealed class SpawnRow
    {
        public NativeUI.Item.List List;
        public VehicleCategory Category;
        public List<VehicleChoice> Choices;

        public VehicleChoice Selected
        {
            // Only read when Choices is non-empty. With no choices this resolves to index 0, which
            // isn't there.
            get { return Choices[Math.Max(0, Math.Min(List.SelectedIndex, Choices.Count - 1))]; }
        }
    }
}
