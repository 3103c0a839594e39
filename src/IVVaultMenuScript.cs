/*
 * Runs the menu as a game script: the constructor loads settings, language files, theme and banner
 * and hooks the tick, key and per-frame drawing events, but the features and menus are built
 * lazily by Start on the first tick that finds a player ped on an allowed game build. After that
 * each tick runs the feature updates, and the polling interval drops from 100 ms to 10 ms or to
 * every frame while an entry, the marker, never-wanted, an open menu or the free camera needs it.
 * Keys go first to the welcome popup, then to typed entries, then to favorites and the menu key.
 * Any exception in a tick or key handler calls Fail, which sets _failed so both handlers stop for
 * good.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using GTA;
using GTA.Native;
using NativeUI;
using JalraNix.IVVaultMenu.Config;
using JalraNix.IVVaultMenu.Core;
using JalraNix.IVVaultMenu.Features;
using JalraNix.IVVaultMenu.Localization;
using JalraNix.IVVaultMenu.Menus;
using JalraNix.IVVaultMenu.Spawning;
using Graphics = GTA.Graphics;
using KeyEventArgs = GTA.KeyEventArgs;
using Menu = NativeUI.Menu;

namespace JalraNix.IVVaultMenu
{
    public sealed class IVVaultMenuScript : Script
    {
        /// <summary>
        /// Besides being the resting interval, NormalInterval also limits how often the full
        /// feature tick runs while the interval is 0, so per-frame modes do not run every feature
        /// every frame.
        /// </summary>
        private const int NormalInterval = 100;
        private const int EntryInterval = 10;
        private const int FrameInterval = 0;
        /// <summary>
        /// How long Ctrl + Shift + F5 must be held, passed to _keyReset, before CheckKeyReset acts.
        /// </summary>
        private const int KeyResetHoldMs = 2000;
        private const int AchievementNoticeMs = 5000;
        private const int KeyResetNoticeMs = 4000;

        private readonly MenuSettings _settings;
        private readonly BuildGateResult _gate;
        private readonly Banner _banner;
        private readonly LanguageFeatures _languages;
        private readonly string _assets;
        private readonly Toast _toast = new Toast();
        private readonly HoldDetector _keyReset = new HoldDetector(KeyResetHoldMs);

        /// <summary>
        /// These stay null until Start runs, so handlers that can fire earlier (OnKeyDown,
        /// RunFeatures, Fail, OnPerFrameDrawing) either null-check them or test _started first.
        /// </summary>
        private MenuBuilder _ui;
        private VehicleSpawner _spawner;
        private PlayerFeatures _player;
        private WeaponFeatures _weapons;
        private PoliceFeatures _police;
        private VehicleFeatures _vehicles;
        private WorldFeatures _world;
        private UtilityFeatures _utility;
        private EngineState _engine;
        private PoliceMenu _policeMenu;
        private MoneyMenu _moneyMenu;
        private TypedSpawn _typedSpawn;
        private SpawnList _spawnList;
        private WorldMenu _worldMenu;
        private SettingsMenu _settingsMenu;
        private Menu _mainMenu;
        /// <summary>
        /// The menu reopened by the menu key; RunFeatures keeps it pointing at the last menu built
        /// by _ui other than the spawn choice menu.
        /// </summary>
        private Menu _lastMenu;
        private SpawnMarker _marker;
        private SafeTeleport _teleport;
        private MyLocationsMenu _myLocationsMenu;
        private FavoritesMenu _favorites;
        private MenuSoundPlayer _sounds;
        private WelcomePopup _welcome;
        private FreeCamera _freeCam;
        private MainMenuIcons _icons;
        /// <summary>
        /// The menu open on the previous full tick, so the settings menu is refreshed only when it
        /// is first entered, not on every tick it stays open.
        /// </summary>
        private Menu _seenMenu;
        private bool _started;
        private bool _failed;
        private bool _gateNoticeShown;
        /// <summary>
        /// Each flag records one reason for a faster interval; ApplyInterval combines them, and
        /// each Update method changes its flag and re-applies only when the value flips.
        /// </summary>
        private bool _entryFast;
        private bool _markerOn;
        private bool _policeFast;
        private bool _menuFast;
        private bool _freeCamFast;
        /// <summary>
        /// Environment.TickCount of the last full RunFeatures call; the int subtraction in OnTick
        /// stays correct across TickCount wrapping because C# arithmetic is unchecked by default.
        /// </summary>
        private int _lastFullTick;

        public IVVaultMenuScript()
        {
            // Redirects failed assembly loads to an assembly already loaded under the same simple
            // name (see FindLoadedAssembly); it is hooked before anything else here loads.
            AppDomain.CurrentDomain.AssemblyResolve += FindLoadedAssembly;
            // MenuSettings.Folder is set before MenuSettings.Load, so the settings come from the
            // game's scripts folder.
            MenuSettings.Folder = Path.Combine(Game.InstallFolder, "scripts");
            _settings = MenuSettings.Load();
            _gate = BuildGate.Check();
            var assets = Path.Combine(Game.InstallFolder, "scripts", "IVVaultMenu");
            _assets = assets;
            _languages = new LanguageFeatures(Path.Combine(assets, "lang"));
            _languages.Reload();
            // Override use is set before the language, so the chosen language is applied with the
            // community override setting already in place.
            Strings.UseOverrides = _settings.UseCommunityOverrides;
            Strings.Current = _settings.Language;
            Theme.Load(assets);
            _banner = new Banner(assets);
            Log.Write("IV Vault Menu " + MenuVersion.Number + (MenuVersion.IsBeta ? " beta" : "")
                + " loaded (build " + _gate.Build + " from " + _gate.Source + ")");
            // A blocked build is only logged here; the player sees it through ShowGateNotice once
            // a ped exists or the menu key is pressed.
            if (!_gate.Allowed)
                Log.Write("IV Vault Menu is off: untested game build: " + _gate.Reason);

            // Start at the slow cadence; ApplyInterval lowers it later when a feature needs it.
            Interval = NormalInterval;
            Tick += OnTick;
            KeyDown += OnKeyDown;
            PerFrameDrawing += OnPerFrameDrawing;
        }

        /// <summary>
        /// The banner belongs to the menu (it shows only while the menu is open); the toast
        /// belongs to the script and also speaks while the menu is closed.
        /// </summary>
        private void OnPerFrameDrawing(object sender, GraphicsEventArgs e)
        {
            // The banner is drawn only after Start and never after a failure, because
            // Menu.IsAnyMenuOpen is meaningless before menus exist.
            if (_started && !_failed && Menu.IsAnyMenuOpen(this))
                _banner.Draw(e.Graphics);
            // On screen regardless of the menu, so these read while you drive.
            if (_started && !_failed)
            {
                // These three calls run every frame after Start, so each must cope with its
                // feature being off.
                _utility.DrawCoordinates(e.Graphics);
                _vehicles.DrawSpeedometer(e.Graphics);
                _marker.DrawOverlay(e.Graphics);
                if (DebugView)
                    DrawTeleportDebug(e.Graphics);
            }
            // The toast is drawn even before Start and after Fail, so the untested-build and error
            // notices still appear.
            _toast.Draw(e.Graphics);
            // The welcome popup is drawn after the toast so it lies over it.
            if (_started && !_failed)
                _welcome.Draw(e.Graphics);
        }

        /// <summary>
        /// Matches only on the simple assembly name, so a reference to any version resolves to
        /// whichever assembly of that name is already loaded; returning null leaves the load
        /// failing as it would without this handler.
        /// </summary>
        private static Assembly FindLoadedAssembly(object sender, ResolveEventArgs args)
        {
            var name = new AssemblyName(args.Name).Name;
            foreach (var loaded in AppDomain.CurrentDomain.GetAssemblies())
            {
                if (loaded.GetName().Name == name)
                    return loaded;
            }
            return null;
        }

        /// <summary>
        /// Always false, so MenuSoundPlayer is created with its debug counts off.
        /// </summary>
        private static bool DebugCounts
        {
            get { return false; }
        }

        private bool DebugView { get { return _settings.SpawnDebug; } }

        private void OnTick(object sender, EventArgs e)
        {
            if (_failed)
                return;
            try
            {
                // The full tick runs when nothing needs per-frame polling (the interval is then
                // already 100 ms), when an entry is being typed, or when 100 ms have passed; for
                // example with the marker on and the last full tick 40 ms ago, only the cheap
                // per-frame updates below run.
                var now = Environment.TickCount;
                if ((!_markerOn
                     && !_policeFast
                     && !_menuFast
                     && !_freeCamFast)
                    || _entryFast
                    || now - _lastFullTick >= NormalInterval)
                {
                    _lastFullTick = now;
                    RunFeatures();
                }
                else if (_policeFast && _gate.Allowed && GameHelpers.PlayerPed() != null)
                {
                    _police.HoldNeverWanted();
                }
                // These run on every tick, full or not; each returns early or does nothing until
                // Start has run.
                UpdateFreeCam();
                UpdateMarker();
                UpdatePoliceFast();
                UpdateMenuFast();
                if (_sounds != null)
                    _sounds.Frame();
            }
            catch (Exception ex)
            {
                Fail("tick", ex);
            }
        }

        private void RunFeatures()
        {
            // These three update before the ped check, so typed entries keep working while there
            // is no player ped; they are null until Start builds the menus.
            if (_moneyMenu != null)
                _moneyMenu.Update(Menu.IsAnyMenuOpen(this));
            if (_myLocationsMenu != null)
                _myLocationsMenu.Update(Menu.IsAnyMenuOpen(this));
            var ped = GameHelpers.PlayerPed();
            if (_typedSpawn != null)
                _typedSpawn.Update(ped, Menu.IsAnyMenuOpen(this));
            // Without a player ped any pending spawn is cancelled and the welcome popup is told
            // there is no ped; Start is never reached.
            if (ped == null)
            {
                if (_spawner != null)
                    _spawner.Cancel();
                if (_welcome != null)
                    _welcome.Update(null, false, false);
                return;
            }
            // On a blocked build Start never runs, so no features or menus exist and only the
            // one-time notice shows.
            if (!_gate.Allowed)
            {
                ShowGateNotice();
                return;
            }
            // Start runs once, on the first full tick that has a ped and an allowed build.
            if (!_started)
                Start();
            _welcome.Update(ped, Menu.IsAnyMenuOpen(this), EntryOpen);
            CheckKeyReset();
            if (Menu.IsAnyMenuOpen(this))
            {
                var current = Menu.GetCurrentMenu(this);
                // Menus not built by _ui and the spawn choice menu are skipped, so reopening with
                // the menu key never lands on them.
                if (current != null && current != _spawnList.ChoiceMenu && _ui.Owns(current))
                    _lastMenu = current;
                // Favorites are synced on every full tick while their root is shown.
                if (current == _favorites.Root)
                    _favorites.Sync();
                if (current == _settingsMenu.Root && current != _seenMenu)
                    _settingsMenu.Refresh();
                _seenMenu = current;
            }
            else
            {
                _seenMenu = null;
            }

            // The feature ticks run after menu tracking, every full tick, whether or not a menu is
            // open.
            _teleport.Update(Menu.IsAnyMenuOpen(this));
            _spawnList.Update(ped);
            _player.Tick(ped);
            _weapons.Tick(ped);
            _police.Tick();
            _vehicles.Tick(ped);
            _world.Tick();
            _utility.Tick(ped);
        }

        /// <summary>
        /// Starts or stops the map overlay.
        /// </summary>
        private void UpdateMarker()
        {
            if (!_started)
                return;
            // The marker shows only when a ped exists, MarkerRules allows it for the current
            // settings and spawn state, and the spawner yields marker data; the && order means
            // TryGetMarker is called only when the earlier tests pass.
            MarkerView view = default(MarkerView);
            var ped = GameHelpers.PlayerPed();
            var shown = ped != null
                && MarkerRules.ShouldShow(
                    _settings.SpawnMarker,
                    _spawnList.InSession,
                    ped.isInVehicle(),
                    _spawner.Finished)
                && _spawner.TryGetMarker(out view);
            if (shown)
                _marker.Update(view, DebugView ? _spawner.DebugInfo() : null);
            else if (_markerOn)
                _marker.Hide();
            // The interval is re-applied only when visibility flips, since ApplyInterval changes
            // the script's polling rate.
            if (shown == _markerOn)
                return;
            _markerOn = shown;
            ApplyInterval();
        }

        /// <summary>
        /// Drives the free camera every frame while it is on.
        /// </summary>
        private void UpdateFreeCam()
        {
            // The free camera never runs on a blocked build or before Start, where _freeCam is
            // still null.
            if (!_started || !_gate.Allowed)
                return;
            var started = _freeCam.Frame(GameHelpers.PlayerPed(), Menu.IsAnyMenuOpen(this));
            // When the camera has just started, an open menu is closed so both do not take input.
            if (started && Menu.IsAnyMenuOpen(this))
                Menu.Hide();
            var fast = _freeCam.NeedsEveryFrame;
            if (fast == _freeCamFast)
                return;
            _freeCamFast = fast;
            ApplyInterval();
        }

        /// <summary>
        /// The never-wanted hold runs every frame; the full feature tick stays on its normal interval.
        /// </summary>
        private void UpdatePoliceFast()
        {
            // Before Start _police is null; the && keeps it from being touched.
            var fast = _started && _police.NeedsEveryFrame;
            if (fast == _policeFast)
                return;
            _policeFast = fast;
            // Logged only on a change, so the log gets one line per switch rather than one per
            // frame.
            Log.Write("Wanted: Never wanted holds every frame " + (fast ? "from now" : "no longer"));
            ApplyInterval();
        }

        /// <summary>
        /// Input polling is the per-frame part of NativeUI's menu pool update.
        /// Keep that limited to open menus; all other script ticks use the normal cadence.
        /// </summary>
        private void UpdateMenuFast()
        {
            // An open menu means per-frame polling so NativeUI sees each key press; closing every
            // menu drops back to the slower cadence.
            var fast = _started && Menu.IsAnyMenuOpen(this);
            if (fast == _menuFast)
                return;
            _menuFast = fast;
            ApplyInterval();
        }

        private void ApplyInterval()
        {
            // Per-frame needs win over entry typing: with the marker on and an entry open the
            // interval is 0; with only an entry open it is 10 ms; otherwise 100 ms.
            Interval = _markerOn || _policeFast || _menuFast || _freeCamFast
                ? FrameInterval
                : _entryFast ? EntryInterval : NormalInterval;
        }

        private void Start()
        {
            // _started is set first so the tick helpers that follow treat the script as running.
            _started = true;
            // The orphan releases run before any new spawner, sound player, popup or camera is
            // created, so leftovers from an earlier script instance are cleared before new ones
            // exist.
            Natives.SetPauseMenuDisabled(false);
            VehicleSpawner.RemoveOrphan();
            MenuSoundPlayer.ReleaseOrphans();
            WelcomePopup.ReleaseOrphan();
            FreeCamera.ReleaseOrphan();
            // One SurfaceProbe is shared by the spawner, vehicle features, safe teleport and
            // teleport features.
            var surface = new SurfaceProbe();
            _engine = new EngineState();
            _spawner = new VehicleSpawner(_settings, _toast, surface) { RecordProbes = DebugView };
            _marker = new SpawnMarker();
            _player = new PlayerFeatures(_settings, _toast, _engine);
            _weapons = new WeaponFeatures(_settings, _toast);
            _police = new PoliceFeatures(_settings, _toast, _engine);
            // _freeCam is still null when this lambda is made, so it null-checks the camera; the
            // lambda reads the field when called, so it sees the camera once it exists.
            _vehicles = new VehicleFeatures(_settings, _toast, _spawner, surface,
                () => Menu.IsAnyMenuOpen(this) || (_freeCam != null && _freeCam.Active));
            _world = new WorldFeatures(_settings, _toast, _engine, _spawner);
            _utility = new UtilityFeatures(_settings, _engine);
            _teleport = new SafeTeleport(_settings, _toast, surface);
            // Created after _utility and _teleport because it takes both.
            _freeCam = new FreeCamera(_settings, _toast, _utility, _teleport);
            var teleport = new TeleportFeatures(_settings, _toast, surface, _teleport);

            // The welcome popup must exist before BuildMenus, which hands it to the settings menu,
            // and it opens menus through OpenMenu.
            _welcome = new WelcomePopup(this, _settings, _gate, _assets, OpenMenu);
            BuildMenus(teleport, BuiltInLocations.Load());
            // The sound player needs the built _ui, so it comes after BuildMenus.
            _sounds = new MenuSoundPlayer(this, _ui, DebugCounts);
            // Cheats are restored only after the menus exist, because RestoreCheats reads
            // _ui.Cheats and _worldMenu.
            RestoreCheats();
            // Each refused key is a pair whose Key and Value are both named in a long toast.
            foreach (var key in _settings.RefusedKeys)
                _toast.Show(Strings.T("toast.key.refused", KeyBindings.Name(key.Key), KeyBindings.Name(key.Value)), Toast.LongDuration);
        }

        private MyLocations LoadMyLocations()
        {
            var store = new MyLocations(Path.Combine(Log.IvVaultDir, "IVVaultMenu.locations.txt"));
            store.Load();
            // Legacy slots are moved into the locations file, then blanked and the settings saved,
            // so the ini no longer carries the moved entries.
            if (_settings.HasLegacySlots)
            {
                var moved = store.Migrate(_settings.LegacySlots, Strings.T("location.slot"));
                for (var i = 0; i < _settings.LegacySlots.Length; i++)
                    _settings.LegacySlots[i] = "";
                _settings.Save();
                Log.Write("Moved " + moved + " saved slot(s) from IVVaultMenu.ini to IVVaultMenu.locations.txt");
            }
            return store;
        }

        private void BuildMenus(TeleportFeatures teleport, System.Collections.Generic.List<LocationEntry> builtIn)
        {
            // _ui must exist first: every menu below is built through it.
            _ui = new MenuBuilder(this, _settings, _toast);
            _mainMenu = _ui.NewMenu("menu.subtitle");

            _favorites = new FavoritesMenu(_ui, _settings, _toast);
            var playerMenu = new PlayerMenu(_ui, _settings, _toast, _player,
                new ClothingFeatures(_player));
            var weapons = new WeaponsMenu(_ui, _settings, _toast, _weapons);
            var vehiclesMenu = new VehiclesMenu(this, _ui, _settings, _toast, _spawner,
                _vehicles, _world, SetEntryFast);
            _spawnList = vehiclesMenu.Spawn;
            _typedSpawn = vehiclesMenu.Typed;
            var teleportMenu = new TeleportMenu(_ui, teleport, builtIn);
            _myLocationsMenu = new MyLocationsMenu(_ui, teleportMenu.Mine, _toast, teleport, LoadMyLocations(), SetEntryFast);
            _worldMenu = new WorldMenu(_ui, _settings, _world, _freeCam);
            _policeMenu = new PoliceMenu(_ui, _settings, _toast, _police);
            _moneyMenu = new MoneyMenu(_ui, _settings, _toast, new MoneyFeatures(_toast), SetEntryFast);
            var utility = new UtilityMenu(_ui, _settings, _toast, _engine, _utility, _worldMenu, _vehicles, _spawner, _teleport, _police, _freeCam);

            // Keys are section string keys; MainMenuLayout.SettingsLast and Sections look menus up
            // here, so a key they name that is missing here throws KeyNotFoundException.
            var submenus = new System.Collections.Generic.Dictionary<string, Menu>
            {
                { "section.favorites", _favorites.Root },
                { "section.player", playerMenu.Root },
                { "section.weapons", weapons.Root },
                { "section.vehicles", vehiclesMenu.Root },
                { "section.teleport", teleportMenu.Root },
                { "section.world", _worldMenu.Root },
                { "section.police", _policeMenu.Root },
                { "section.money", _moneyMenu.Root },
                { "section.utility", utility.Root },
            };
            // The settings menu gets this same dictionary object, so it also holds the settings,
            // credits and combat entries added after it.
            _settingsMenu = new SettingsMenu(_ui, _settings, _toast, _moneyMenu, _languages, _welcome, submenus);
            submenus["section.settings"] = _settingsMenu.Root;
            submenus["section.credits"] = new CreditsMenu(_ui).Root;
            // The combat menu is built after settings and credits are added, so it sees every
            // other section.
            submenus["section.combat"] = new CombatMenu(_ui, submenus).Root;
            // Favorites are rebuilt only after every submenu exists.
            _favorites.Rebuild();

            foreach (var key in MainMenuLayout.SettingsLast)
                _ui.Section(_settingsMenu.Root, submenus[key], key);

            _icons = new MainMenuIcons(_assets);
            foreach (var section in MainMenuLayout.Sections)
                _ui.MainSection(_mainMenu, submenus[section.Key], section.Key, _icons);

            // The menu key opens the main menu until a tracked menu replaces this.
            _lastMenu = _mainMenu;
            Log.Write("Menu built (" + KeyBindings.Name(_settings.MenuKey) + " to open; arrows, Enter, Backspace to navigate)");
        }

        private void RestoreCheats()
        {
            // Leftovers are undone before any remembered toggle is applied.
            _engine.UndoLeftovers();
            var hasRemembered = _ui.Cheats.AnyOn || _worldMenu.HasRememberedLists;
            // Remembered toggles are applied only when the setting is on and something is
            // remembered; otherwise every remembered setting is cleared and the frozen wanted
            // level is zeroed.
            if (_settings.RememberToggles && hasRemembered)
            {
                // Kept aside so ApplyRemembered does not overwrite it.
                var wantedLevel = _settings.FrozenWantedLevel;
                _ui.Cheats.ApplyRemembered();
                _settings.FrozenWantedLevel = wantedLevel;
                _worldMenu.RestoreLists();
                _toast.Say("toast.restored");
                Log.Write("Remembered toggles restored");
            }
            else
            {
                _ui.Cheats.ClearSettings();
                _settings.FrozenWantedLevel = 0;
                _worldMenu.ClearListSettings();
            }
        }

        /// <summary>True while an entry is being typed.</summary>
        private bool EntryOpen { get { return _moneyMenu.EntryActive || _typedSpawn.EntryActive || (_myLocationsMenu != null && _myLocationsMenu.EntryActive); } }

        /// <summary>
        /// Passed to the menus with typed entries; it records the state and re-applies the interval
        /// at once rather than waiting for a tick.
        /// </summary>
        private void SetEntryFast(bool fast)
        {
            _entryFast = fast;
            ApplyInterval();
        }

        private void DrawTeleportDebug(Graphics graphics)
        {
            var line = _teleport.DebugLine;
            if (line == null)
                return;
            graphics.Scaling = FontScaling.FontSize;
            // A strip 26 pixels high, 60 pixels from the top, inset 20 pixels on each side of the
            // screen.
            var box = new System.Drawing.RectangleF(20f, 60f, Game.Resolution.Width - 40f, 26f);
            graphics.DrawRectangle(box, Theme.CharcoalGlass);
            graphics.DrawText(line, box, TextAlignment.SingleLine | TextAlignment.VerticalCenter, Theme.Ivory, Theme.Cyrillic.Toast);
        }

        /// <summary>
        /// Shown once, on screen.
        /// </summary>
        private void ShowGateNotice()
        {
            // The flag is never cleared, so the notice shows once per script instance however
            // often the gate blocks.
            if (_gateNoticeShown)
                return;
            _gateNoticeShown = true;
            _toast.Show(Strings.T("toast.untested"), Toast.LongDuration);
        }

        /// <summary>
        /// Recovery for a rebound key stuck on a key the player cannot use: holding
        /// Ctrl + Shift + F5 sets the menu key back to F5.
        /// </summary>
        private void CheckKeyReset()
        {
            // Either Ctrl or Shift key counts, so left or right modifiers work.
            var combo = Game.isKeyPressed(Keys.F5)
                && (Game.isKeyPressed(Keys.LControlKey) || Game.isKeyPressed(Keys.RControlKey))
                && (Game.isKeyPressed(Keys.LShiftKey) || Game.isKeyPressed(Keys.RShiftKey));
            // The combo state and current tick count go to the hold detector; nothing happens
            // until it returns true.
            if (!_keyReset.Update(combo, Environment.TickCount))
                return;
            // The welcome popup owns the keys while it is on screen.
            if (_welcome.HoldsKeys)
                return;
            // A half typed entry is closed first.
            if (_moneyMenu.EntryActive)
                _moneyMenu.EndEntry();
            if (_typedSpawn.EntryActive)
                _typedSpawn.EndEntry();
            if (_myLocationsMenu != null && _myLocationsMenu.EntryActive)
                _myLocationsMenu.EndEntry();
            // The new key is saved at once and shown in the settings menu.
            _settings.MenuKey = KeyBindings.DefaultMenuKey;
            _settings.Save();
            _settingsMenu.ShowMenuKey();
            // If no menu is open, the last menu is shown directly with Menu.Show.
            if (!Menu.IsAnyMenuOpen(this))
                Menu.Show(_lastMenu ?? _mainMenu);
            _toast.Show(Strings.T("toast.key.reset"), KeyResetNoticeMs);
            Log.Write("Menu key reset to F5 by Ctrl + Shift + F5");
        }

        private void OnKeyDown(object sender, KeyEventArgs e)
        {
            if (_failed)
                return;
            try
            {
                // While the welcome popup holds keys, every key goes only to it, including the
                // menu key.
                if (_welcome != null && _welcome.HoldsKeys)
                {
                    _welcome.HandleKey(e.Key);
                    return;
                }
                // The sound player sees every key that gets past the popup, even ones consumed
                // below.
                if (_sounds != null)
                    _sounds.OnKeyDown(e.Key);
                // The reset combo is handled by CheckKeyReset on the tick; it is dropped here so
                // an F5 menu key does not also toggle the menu.
                if (e.Key == Keys.F5 && e.Control && e.Shift)
                    return;
                // Type first, so a rebound menu key is never stolen from the number.
                if (_moneyMenu != null && _moneyMenu.EntryActive && _moneyMenu.HandleKey(e))
                    return;
                if (_typedSpawn != null && _typedSpawn.EntryActive && _typedSpawn.HandleKey(e))
                    return;
                if (_myLocationsMenu != null && _myLocationsMenu.EntryActive
                    && _myLocationsMenu.HandleKey(e, _settings.MenuKey))
                    return;
                // The spawn list sees the key but never consumes it, so the checks below still
                // run.
                if (_spawnList != null)
                    _spawnList.OnKeyDown(e);
                // The favorites key works only while the menu is open.
                if (e.Key == _settings.FavoritesKey && _started && _favorites != null
                    && Menu.IsAnyMenuOpen(this))
                {
                    _favorites.ToggleSelected(Menu.GetCurrentMenu(this));
                    return;
                }
                // Every other key stops here; only the menu key goes on.
                if (e.Key != _settings.MenuKey)
                    return;
                // On a blocked build the menu key only shows the one-time notice.
                if (!_gate.Allowed)
                {
                    ShowGateNotice();
                    return;
                }
                // Before Start there is no menu to open, so the key is ignored.
                if (!_started || _mainMenu == null)
                    return;
                // The menu key toggles: an open menu is hidden, a closed one reopens at the last
                // tracked menu.
                if (Menu.IsAnyMenuOpen(this))
                {
                    Menu.Hide();
                    return;
                }
                OpenMenu(_lastMenu ?? _mainMenu);
            }
            catch (Exception ex)
            {
                Fail("menu key", ex);
            }
        }

        /// <summary>Every way of opening the menu comes through here, including the welcome popup.</summary>
        private void OpenMenu(Menu menu)
        {
            // The world and police menus are refreshed before the menu is shown.
            _worldMenu.RefreshFromGame();
            _policeMenu.RefreshFromGame();
            Menu.Show(menu ?? _mainMenu);
            // The interval switches to per-frame right away, not on the next tick.
            UpdateMenuFast();
            _sounds.Frame();
            // The achievement notice shows once ever: the flag is saved before the toast.
            if (!_settings.AchievementNoticeShown)
            {
                _settings.AchievementNoticeShown = true;
                _settings.Save();
                _toast.Show(Strings.T("toast.achievements"), AchievementNoticeMs);
                Log.Write("Achievement notice shown");
            }
        }

        protected override void Dispose(bool disposing)
        {
            try
            {
                // Icons are released only on an explicit dispose; a failure is logged and
                // base.Dispose still runs in the finally block.
                if (disposing && _icons != null)
                {
                    _icons.Dispose();
                    _icons = null;
                }
            }
            catch (Exception ex)
            {
                Log.Write("Main menu icons not released: " + ex.Message);
            }
            finally
            {
                base.Dispose(disposing);
            }
        }

        private void Fail(string where, Exception ex)
        {
            // _failed is set first, so Tick and KeyDown return early even if the cleanup below
            // throws.
            _failed = true;
            Log.Write("Error in " + where + ", IV Vault Menu stopped: " + ex);
            // Each cleanup is null-checked because a failure can come before Start creates these;
            // any exception here is swallowed so the error toast is still attempted where
            // possible.
            try
            {
                if (_freeCam != null)
                    _freeCam.Stop(FreeCamExit.ScriptStopped);
                if (_marker != null)
                    _marker.Hide();
                if (_spawner != null)
                    _spawner.Cancel();
                if (_moneyMenu != null)
                    _moneyMenu.Abort();
                if (_typedSpawn != null)
                    _typedSpawn.Abort();
                if (_myLocationsMenu != null)
                    _myLocationsMenu.Abort();
                if (_teleport != null)
                    _teleport.Cancel("error");
                if (_spawnList != null)
                    _spawnList.Abort();
                if (_sounds != null)
                    _sounds.ReleaseAll("menu stopped after an error");
                if (_welcome != null)
                    _welcome.Abort();
                Menu.Hide();
                _toast.Show(Strings.T("toast.error"), Toast.LongDuration);
            }
            catch
            {
            }
        }
    }
}
