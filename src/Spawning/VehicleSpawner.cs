using System;
using System.Collections.Generic;
using System.Globalization;
using GTA;
using GTA.Native;
using JalraNix.IVVaultMenu.Config;
using JalraNix.IVVaultMenu.Core;
using JalraNix.IVVaultMenu.Localization;

namespace JalraNix.IVVaultMenu.Spawning
{
    /// <summary>
    /// Spawns, previews and brings back vehicles, across frames.
    ///
    /// The preview is the spawned vehicle itself: frozen, without collision, doors
    /// locked. Confirming unfreezes it in place. A previewed spawn and an instant
    /// spawn go through the same placement rules; only the PlacementQuery's
    /// SkipObstacles flag differs between confirm and Shift+Enter.
    /// </summary>
    internal sealed class VehicleSpawner : IPreviewHost, IPlacementProbe, ISurfaceProbe
    {
        /// <summary>
        /// Process-level environment variable, so it outlives a script reload but not the game
        /// process. It is set while a preview exists and cleared when the preview is confirmed or
        /// deleted. RemoveOrphan reads it.
        /// </summary>
        private const string OrphanVariable = "IVVAULT_SPAWN_PREVIEW";
        private const float TeleportDistance = 5f;
        private const float AbandonDistance = 60f;
        private const float BesideGap = 1.5f;
        private const float ReplaceLift = 4f;
        private const float SpawnClearance = 0.1f;
        private const float MinDimension = 0.1f;
        private const float SkyTestHeight = 150f;
        private const float SkyTestHalfSize = 3f;
        private const float SkyTestDepth = 3f;
        private const float EntitySearchExtra = 8f;
        private const float VehicleZTolerance = 5f;
        private const float OrphanSearchRadius = 1f;
        private const int MaxProbeHits = 2000;
        private const float MarkerProbeRise = 2.5f;
        private const int TypedLoadTimeoutMs = 10000;

        public VehicleSpawner(MenuSettings settings, Toast toast, SurfaceProbe probe)
        {
            _settings = settings;
            _toast = toast;
            _probe = probe;
            _machine = new PreviewMachine(this);
        }

        public PreviewMachine Machine { get { return _machine; } }

        /// <summary>Set to true when a spawn has happened and the menu should close. False while a preview is up.</summary>
        public bool Finished { get; set; }

        /// <summary>A direct spawn is waiting for the machine to deliver it.</summary>
        public bool DirectPending { get { return _direct != DirectSpawn.None; } }

        /// <summary>Why the player cannot spawn right now; null when they can.</summary>
        public string BlockedMessage { get; private set; }

        /// <summary>While true, probe reads are recorded for the debug view.</summary>
        public bool RecordProbes { get; set; }

        private static int Now { get { return Environment.TickCount; } }

        private readonly MenuSettings _settings;
        private readonly Toast _toast;
        private readonly SurfaceProbe _probe;
        private readonly PreviewMachine _machine;

        private VehicleChoice _choice;
        private VehicleCategory _category;
        private DirectSpawn _direct = DirectSpawn.None;

        private Ped _player;
        private Vehicle _preview;
        private Vehicle _ignored;
        private Footprint _spot;
        private PlacementQuery _query;

        // The spawned vehicle, until the player has climbed into it. Delivering a
        // second vehicle releases this one, and so does the player leaving it for good.
        private Vehicle _spawned;
        private bool _spawnedEntered;

        // The vehicle behind the previous spawn, which V plus Z brings back. Kept
        // separate from _spawned: it is not released when the player gets out.
        private Vehicle _lastSpawned;
        private string _lastSpawnedName;

        // Spawn anyway: allowed after a blocked preview, with its own model load.
        private bool _anywayAllowed;
        private bool _anywayRequested;
        private int _anywayStartedAt;

        // The checks behind the current verdict, in order.
        private List<string> _trace;

        // A typed model, waiting to be loaded before it is spawned.
        private string _typedModel;
        private bool _typedAnyway;
        private int _typedStartedAt;

        // The player's position at the last check; a larger move than TeleportDistance counts as a teleport.
        private Vector3 _anchor;
        private bool _wasOnMission;

        private Footprint _markerSpot;
        private float _markerZ;
        private float _markerHeight;
        private float _markerFeetZ;
        private string _markerReason;

        private readonly Dictionary<int, float> _halfWidths = new Dictionary<int, float>();
        private readonly List<ProbeHit> _hits = new List<ProbeHit>();

        // ---------- Per-frame entry points ----------

        /// <summary>Called when the menu opens. The occupancy test is switched off for the session if the game reports empty sky as occupied.</summary>
        public void Begin(Ped me)
        {
            CancelTyped();
            _anchor = me.Position;
            // The mission state at opening is the baseline, so a mission already running does not
            // close the menu.
            _wasOnMission = GTA.Game.LocalPlayer.isOnMission;
            _areaTestUsable = _settings.SpawnObjectTest;
            if (_areaTestUsable)
            {
                // A 6 by 6 m box, 150 to 153 m above the player.
                Footprint sky = new Footprint
                {
                    CenterX = _anchor.X, CenterY = _anchor.Y,
                    AxisX = 1f, AxisY = 0f, HalfLength = SkyTestHalfSize, HalfWidth = SkyTestHalfSize
                };
                // Open sky high above the player: nothing should be found there.
                if (AreaOccupied(sky, _anchor.Z + SkyTestHeight, _anchor.Z + SkyTestHeight + SkyTestDepth))
                {
                    _areaTestUsable = false;
                    Log.Write("IS_AREA_OCCUPIED reports empty sky as occupied; not using it");
                }
            }
        }

        public void Cancel()
        {
            _direct = DirectSpawn.None;
            CancelTyped();
            ForgetAnyway();
            _machine.Cancel(); // Close the preview and release its model; the spawned vehicle stays
            _markerSpot = null;
            _markerReason = null;
        }

        /// <summary>Whether the game has taken control back since the menu opened. Called only while the menu is open.</summary>
        public bool MustStop(Ped me)
        {
            GTA.Player player = GTA.Game.LocalPlayer;
            if (!player.isPlaying || me.isDead) return true;

            bool mission = player.isOnMission;
            // Only the change into a mission stops the menu; staying on one does not.
            bool started = mission && !_wasOnMission;
            _wasOnMission = mission;
            return started || Natives.IsScreenFadedOut();
        }

        /// <summary>
        /// Whether the player moved more than 5 m since the last check: such a move is
        /// treated as a teleport.
        /// </summary>
        public bool Teleported(Ped me)
        {
            Vector3 position = me.Position;
            // A move of 5 m or less is not a teleport, and the anchor stays put. FollowPlayer
            // moves it otherwise.
            if (position.DistanceTo(_anchor) <= TeleportDistance) return false;
            _anchor = position;
            return true;
        }

        /// <summary>Records where the player is, for the next teleport check.</summary>
        public void FollowPlayer(Ped me)
        {
            _anchor = me.Position;
        }

        // ---------- Preview choreography ----------

        /// <summary>Selection changed; shows (or replaces) the preview. A spawn-anyway granted for one model does not carry over to another.</summary>
        public void Select(VehicleChoice selected, VehicleCategory selectedCategory, Ped me)
        {
            _player = me;
            // ForgetAnyway releases the model it requested by reading _choice.ModelName. It must
            // therefore run before _choice is overwritten.
            if (_choice.ModelName != selected.ModelName) ForgetAnyway();
            _choice = selected;
            _category = selectedCategory;
            _machine.Select(selected.ModelName, Environment.TickCount);
        }

        /// <summary>Direct mode: the named action instead of a preview.</summary>
        public void RequestDirect(VehicleChoice selected, VehicleCategory selectedCategory, DirectSpawn mode, Ped me)
        {
            // _direct is set after the machine is cancelled and before Select. The Show that the
            // machine later calls then carries out the direct action instead of a preview.
            _machine.Cancel();
            _direct = mode;
            Select(selected, selectedCategory, me);
        }

        /// <summary>Runs the machine, handling a preview that was deleted underneath it. Called only while open.</summary>
        public void Update(Ped me)
        {
            _player = me;
            if (_preview != null && !_preview.Exists())
            {
                _preview = null; // Deleted underneath - never NoLongerNeeded() a dead handle
                ClearOrphanNote();
                _machine.PreviewLost();
            }
            _machine.Update(Environment.TickCount);

            // While the preview is pending, mark the spot ahead of the player.
            PreviewState markerState = _machine.State;
            // The marker follows the player only while a preview is being prepared. Direct actions
            // never show one.
            if (markerState == PreviewState.Debounce || markerState == PreviewState.Loading)
            {
                if (_direct == DirectSpawn.None) MarkAhead(null);
            }
        }

        /// <summary>Climbing in hands the vehicle over; getting out afterwards, or walking away from it, releases it.</summary>
        public void WatchSpawned(Ped me)
        {
            if (_spawned == null) return;
            if (!_spawned.Exists())
            {
                _spawned = null; // Destroyed or despawned
                return;
            }

            if (me.isInVehicle(_spawned))
            {
                _spawnedEntered = true;
            }
            else if (_spawnedEntered || me.Position.DistanceTo(_spawned.Position) > AbandonDistance)
            {
                ReleaseSpawned();
            }
        }

        /// <summary>Enter/Shift+Enter. Showing: confirms. Blocked: Shift+Enter spawns anyway where allowed, otherwise the reason is shown. Any other state: not handled.</summary>
        public bool TryConfirm(bool anyway)
        {
            switch (_machine.State)
            {
                case PreviewState.Showing:
                    Confirm(anyway);
                    return true;
                case PreviewState.Blocked:
                    // _anywayAllowed is only set for obstacle verdicts and Block clears it for every
                    // other refusal, so water, ground, slope, indoors and load refusals can never be
                    // forced.
                    if (anyway && _anywayAllowed) return SpawnAnyway();
                    if (BlockedMessage != null) _toast.Show(BlockedMessage);
                    // The key counts as handled even when only the reason is shown.
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Re-checks the preview's spot, without the area occupancy test, and solidifies
        /// the preview there.
        /// </summary>
        private void Confirm(bool anyway)
        {
            // _ignored and _skipAreaTest are fields that EntityIn and AreaOccupied read while
            // CheckAt runs. Both are reset right after it, because every other check shares them.
            _ignored = _preview; // Its own footprint is to be ignored
            _skipAreaTest = true;

            PlacementQuery query = _query;
            query.SkipObstacles = anyway;
            Placement placement = PlacementRules.CheckAt(query, _spot.CenterX, _spot.CenterY, _spot.AxisX, _spot.AxisY, this);
            _skipAreaTest = false;
            _ignored = null;

            if (placement.Verdict != Verdict.Ok)
            {
                _trace = placement.Trace;
                LogRefusal(placement.Verdict, placement.Trace);
                _toast.Show(MessageFor(placement.Verdict));
                return;
            }

            Vehicle vehicle = _preview;
            // Collision goes back on before the vehicle is unfrozen, so it never falls through the
            // world.
            Natives.SetCollision(vehicle, true);
            vehicle.FreezePosition = false;
            vehicle.DoorLock = DoorLock.None;
            if (_query.Kind == SpawnKind.Land) vehicle.PlaceOnGroundProperly();

            // Cleared before the machine is told, so a later DeletePreview no longer touches the
            // confirmed vehicle.
            _preview = null;
            ClearOrphanNote();
            _machine.Confirmed();
            _markerSpot = null; // The marker ends with the preview
            Deliver(vehicle);

            if (anyway) Log.Write("Spawned anyway (Shift): obstacle checks skipped");
        }

        /// <summary>
        /// Spawn without obstacle checks after a blocked preview. Requests the model
        /// first and waits up to 3 seconds for it to load.
        /// </summary>
        private bool SpawnAnyway()
        {
            Model model = new Model(_choice.ModelName);
            if (!model.isInMemory)
            {
                if (!_anywayRequested)
                {
                    RequestModel(_choice.ModelName);
                    _anywayRequested = true;
                    _anywayStartedAt = Environment.TickCount;
                    return false;
                }
                // TickCount wraps, but the difference still comes out right in unchecked int
                // arithmetic for intervals under about 24 days.
                if (Environment.TickCount - _anywayStartedAt < PreviewMachine.LoadTimeoutMs) return false;

                ForgetAnyway();
                _toast.Say("toast.spawn.noload");
                return true;
            }

            // The query is built afresh from the model now in memory, with its real size.
            PlacementQuery query = MakeQuery(_player, SizeOf(model, KindOf(_category)), KindOf(_category));
            query.SkipObstacles = true;
            Placement placement = PlacementRules.Find(query, this);
            _trace = placement.Trace;
            if (placement.Verdict != Verdict.Ok)
            {
                LogRefusal(placement.Verdict, placement.Trace);
                _toast.Show(MessageFor(placement.Verdict));
                ForgetAnyway();
                return true;
            }
            _query = query; // Deliver reads the kind from it

            Footprint footprint = placement.Footprint;
            Vehicle vehicle = World.CreateVehicle(model, new Vector3(footprint.CenterX, footprint.CenterY, SpawnHeight(placement)));
            // The anyway model request is released once CreateVehicle has run, whether it
            // succeeded or failed.
            ForgetAnyway();
            if (vehicle == null || !vehicle.Exists())
            {
                Log.Write("Spawn anyway failed: " + _choice.ModelName);
                _toast.Say("toast.spawn.failed");
                return true;
            }
            vehicle.Heading = PlacementRules.HeadingOf(footprint);
            if (_query.Kind == SpawnKind.Land) vehicle.PlaceOnGroundProperly();
            _markerSpot = null;
            Deliver(vehicle);
            Log.Write("Spawned anyway (Shift): obstacle checks skipped");
            return true;
        }

        private void ForgetAnyway()
        {
            // Only a request this spawner made for spawn-anyway is released.
            if (_anywayRequested && _choice.ModelName != null) ReleaseModel(_choice.ModelName);
            _anywayRequested = false;
        }

        /// <summary>One solid, settled vehicle in the world, player put in when the option asks for it.</summary>
        private void Deliver(Vehicle vehicle)
        {
            // The previous spawned vehicle is released, but _lastSpawned is overwritten without
            // release so that V plus Z can still find the new one.
            ReleaseSpawned();
            _spawned = vehicle;
            _lastSpawned = vehicle;
            _lastSpawnedName = _choice.DisplayName;
            _spawnedEntered = false;
            if (_settings.SpawnEnterVehicle) _player.WarpIntoVehicle(vehicle, VehicleSeat.Driver);
            Finished = true;
            _toast.Say("toast.spawned", _choice.DisplayName);
            Log.Write("Spawned " + _choice.ModelName);
        }

        /// <summary>Whether this vehicle is the spawned one or the uncommitted preview.</summary>
        public bool Owns(Vehicle vehicle)
        {
            // && binds tighter than ||. The check is therefore "is the spawned one" or "is the
            // preview".
            return vehicle != null && (_spawned != null && vehicle == _spawned || _preview != null && vehicle == _preview);
        }

        /// <summary>Whether this is a vehicle this spawner put in the world: the spawned one, the preview, or the last spawned one.</summary>
        public bool Tracks(Vehicle vehicle)
        {
            return Owns(vehicle) || vehicle != null && _lastSpawned != null && vehicle == _lastSpawned;
        }

        /// <summary>Stops tracking the vehicle as the spawned or last spawned one.</summary>
        public void Forget(Vehicle vehicle)
        {
            if (_spawned != null && vehicle == _spawned) _spawned = null;
            if (_lastSpawned != null && vehicle == _lastSpawned) _lastSpawned = null;
        }

        /// <summary>V plus Z: moves the last spawned vehicle to a fresh spot near the player, settled and stopped, and puts the player in it.</summary>
        public void BringLast(Ped me)
        {
            Vehicle vehicle = _lastSpawned;
            // A destroyed or dead vehicle is dropped for good.
            if (vehicle == null || !vehicle.Exists() || !vehicle.isAlive)
            {
                _lastSpawned = null;
                _toast.Say("toast.last.gone");
                return;
            }

            // Already sitting in it: nothing to bring.
            if (me.isInVehicle(vehicle))
            {
                _toast.Say("toast.last.inside");
                return;
            }

            _player = me;
            // Bikes, like every other non-boat and non-helicopter model, are placed as land
            // vehicles.
            SpawnKind kind = vehicle.Model.isBoat ? SpawnKind.Boat : vehicle.Model.isHelicopter ? SpawnKind.Helicopter : SpawnKind.Land;
            PlacementQuery query = MakeQuery(me, SizeOf(vehicle.Model, kind), kind);
            _ignored = vehicle; // Its own footprint must not block the spot
            Placement placement = PlacementRules.Find(query, this);
            _ignored = null;

            if (placement.Verdict != Verdict.Ok)
            {
                Log.Write("Bring last vehicle refused: " + placement.Verdict + Trace(placement.Trace));
                _toast.Show(MessageFor(placement.Verdict));
                return;
            }

            Footprint footprint = placement.Footprint;
            // SpawnHeight reads the size and kind from _query, so _query is set before the height
            // is computed.
            _query = query; // SpawnHeight's sizes and kind
            vehicle.Position = new Vector3(footprint.CenterX, footprint.CenterY, SpawnHeight(placement));
            vehicle.Heading = PlacementRules.HeadingOf(footprint);
            if (kind == SpawnKind.Land) vehicle.PlaceOnGroundProperly();
            // A moving vehicle keeps its velocity when teleported unless it is stopped here.
            vehicle.Velocity = new Vector3(0f, 0f, 0f);
            me.WarpIntoVehicle(vehicle, VehicleSeat.Driver);
            _toast.Say("toast.last.brought", _lastSpawnedName ?? "");
            Log.Write("Brought the last vehicle back: " + (_lastSpawnedName ?? "?"));
        }

        private void ReleaseSpawned()
        {
            // NoLongerNeeded is only called on a handle that still exists.
            if (_spawned != null && _spawned.Exists()) _spawned.NoLongerNeeded();
            _spawned = null;
        }

        // ---------- Model loading ----------

        public void RequestModel(string model)
        {
            Function.Call("REQUEST_MODEL", new Model(model));
        }

        public bool IsModelLoaded(string model)
        {
            return new Model(model).isInMemory;
        }

        public void ReleaseModel(string model)
        {
            Function.Call("MARK_MODEL_AS_NO_LONGER_NEEDED", new Model(model));
        }

        public void LoadFailed(string model)
        {
            // The direct action is dropped, so the next Show does not attempt it with an unloaded
            // model.
            _direct = DirectSpawn.None;
            Log.Write("Timed out loading " + model);
            MarkAhead("marker.noload");
            Block(Strings.T("toast.spawn.noload"));
        }

        // ---------- Typed model spawn ----------

        /// <summary>A typed model is waiting to be loaded and spawned.</summary>
        public bool TypedPending { get { return _typedModel != null; } }

        public bool RequestTyped(string modelName, bool anyway, Ped me, string displayName = null)
        {
            CancelTyped();
            Model model = new Model(modelName);
            bool isVehicle;
            // Any exception from the model checks counts as "not a vehicle".
            try
            {
                isVehicle = model.isValid && model.isVehicle;
            }
            catch
            {
                isVehicle = false;
            }
            if (!isVehicle)
            {
                Log.Write("Typed model not found: " + modelName);
                _toast.Say("toast.typed.unknown", modelName);
                return false;
            }
            if (model.isPlane || model.isTrain)
            {
                Log.Write("Typed model is a plane or a train: " + modelName);
                _toast.Say("toast.typed.unsupported");
                return false;
            }

            _player = me;
            _choice = new VehicleChoice { ModelName = modelName, DisplayName = displayName ?? modelName };
            // Motorcycles map to SpawnKind.Land through KindOf.
            _category = model.isBike ? VehicleCategory.Bikes
                : model.isHelicopter ? VehicleCategory.Helicopters
                : model.isBoat ? VehicleCategory.Boats
                : VehicleCategory.Cars;

            _typedModel = modelName;
            _typedAnyway = anyway;
            _typedStartedAt = Environment.TickCount;
            Finished = false;
            RequestModel(modelName);
            Log.Write("Typed model requested: " + modelName + " (" + _category + ")");
            return true;
        }

        /// <summary>
        /// Waits for the typed model to load, then spawns it. Releases the model once the
        /// spawn is done, whatever came of it.
        /// </summary>
        public bool UpdateTyped(Ped me)
        {
            // Returns true only on the update that delivered a vehicle.
            if (_typedModel == null) return false;

            if (!GTA.Game.LocalPlayer.isPlaying || me.isDead || Natives.IsScreenFadedOut())
            {
                Log.Write("Typed spawn stopped by the game: " + _typedModel);
                CancelTyped();
                return false;
            }

            if (!IsModelLoaded(_typedModel))
            {
                if (Environment.TickCount - _typedStartedAt < TypedLoadTimeoutMs) return false;
                Log.Write("Timed out loading " + _typedModel);
                CancelTyped();
                _toast.Say("toast.spawn.noload");
                return false;
            }

            string modelName = _typedModel;
            bool anyway = _typedAnyway;
            // Cleared before spawning so CancelTyped cannot release the model as well. It is
            // released just below, whether the spawn delivered a vehicle or not.
            _typedModel = null;
            _player = me;
            Finished = false;
            SpawnTyped(new Model(modelName), anyway, me);
            ReleaseModel(modelName);
            return Finished;
        }

        /// <summary>Spawns a loaded typed model: beside the current vehicle when the player sits in one, otherwise at a found spot.</summary>
        private void SpawnTyped(Model model, bool anyway, Ped me)
        {
            if (Natives.IsIndoors(me))
            {
                _toast.Say("toast.spawn.indoors");
                return;
            }

            SpawnKind kind = KindOf(_category);
            _query = MakeQuery(me, SizeOf(model, kind), kind);

            // _query comes fresh from MakeQuery here, so Beside runs with the obstacle checks on.
            if (me.isInVehicle())
            {
                Beside(model);
                return;
            }

            _query.SkipObstacles = anyway;
            Placement placement = PlacementRules.Find(_query, this);
            _trace = placement.Trace;
            if (placement.Verdict != Verdict.Ok)
            {
                LogRefusal(placement.Verdict, placement.Trace);
                _toast.Show(MessageFor(placement.Verdict));
                return;
            }

            Footprint footprint = placement.Footprint;
            CreateAndDeliver(model, new Vector3(footprint.CenterX, footprint.CenterY, SpawnHeight(placement)),
                PlacementRules.HeadingOf(footprint), kind == SpawnKind.Land);
            if (Finished && anyway) Log.Write("Spawned anyway (Shift): obstacle checks skipped");
        }

        private void CancelTyped()
        {
            if (_typedModel != null) ReleaseModel(_typedModel);
            _typedModel = null;
        }

        // ---------- Preview lifetime ----------

        /// <summary>
        /// Creates the preview: the real vehicle, settled on the spot, frozen, without
        /// collision and with its doors locked. A pending direct spawn is carried out
        /// here instead.
        /// </summary>
        public ShowOutcome Show(string model)
        {
            // Every Show starts with no blocked reason and an empty probe record.
            BlockedMessage = null;
            _hits.Clear();

            if (Natives.IsIndoors(_player))
            {
                _direct = DirectSpawn.None;
                MarkAhead("marker.indoors");
                Block(Strings.T("toast.spawn.indoors"));
                return ShowOutcome.Blocked;
            }

            Model modelObj = new Model(model);
            SpawnKind kind = KindOf(_category);
            _query = MakeQuery(_player, SizeOf(modelObj, kind), kind);

            if (_direct != DirectSpawn.None)
            {
                DirectSpawn direct = _direct;
                // Cleared before acting, so a refused or failed direct action is not repeated on
                // the next Show.
                _direct = DirectSpawn.None;
                if (direct == DirectSpawn.Replace) Replace(modelObj);
                else Beside(modelObj);
                return ShowOutcome.Consumed;
            }

            Placement placement = PlacementRules.Find(_query, this);
            _trace = placement.Trace;
            if (placement.Verdict != Verdict.Ok)
            {
                LogRefusal(placement.Verdict, placement.Trace);
                Footprint shown = placement.Footprint ?? PlacementRules.Ahead(_query); // Nothing was placed, so where it would have been
                Mark(shown, SurfaceUnder(shown, _query.FeetZ, _query.Kind), _query.Size.Height, _query.FeetZ,
                    MarkerRules.ReasonKey(placement.Verdict));
                Block(MessageFor(placement.Verdict));
                // Spawn-anyway is offered only when something is in the way, never when water,
                // ground or slope is wrong.
                _anywayAllowed = placement.Verdict == Verdict.NoRoom || placement.Verdict == Verdict.VehicleInWay || placement.Verdict == Verdict.NoHelicopterSpace;
                return ShowOutcome.Blocked;
            }

            Footprint footprint = placement.Footprint;
            Vector3 position = new Vector3(footprint.CenterX, footprint.CenterY, SpawnHeight(placement));
            Vehicle vehicle = World.CreateVehicle(modelObj, position);

            if (vehicle == null || !vehicle.Exists())
            {
                Log.Write("Preview failed: " + model);
                Mark(footprint, placement.SurfaceZ, _query.Size.Height, _query.FeetZ, "marker.failed");
                Block(Strings.T("toast.spawn.failed"));
                return ShowOutcome.Blocked;
            }

            // Heading and settling come before freezing, so the frozen preview already stands
            // where it will be confirmed.
            vehicle.Heading = PlacementRules.HeadingOf(footprint);
            if (_query.Kind == SpawnKind.Land) vehicle.PlaceOnGroundProperly();
            vehicle.FreezePosition = true;
            Natives.SetCollision(vehicle, false);
            vehicle.DoorLock = DoorLock.ImpossibleToOpen;
            vehicle.EngineRunning = false;

            _preview = vehicle;
            _spot = footprint;
            Mark(footprint, placement.SurfaceZ, _query.Size.Height, _query.FeetZ, null);
            // The position is noted after settling, because RemoveOrphan searches only 1 m around
            // it.
            WriteOrphanNote(modelObj, vehicle.Position);
            return ShowOutcome.Shown;
        }

        /// <summary>Deletes the preview.</summary>
        public void DeletePreview()
        {
            if (_preview != null && _preview.Exists()) _preview.Delete();
            _preview = null;
            ClearOrphanNote(); // Deleted, not left for the next run to find
        }

        /// <summary>
        /// Shift+V: the vehicle the player is sitting in is deleted and the requested model
        /// put down where it stood, with the same heading. The old vehicle's own footprint
        /// is ignored by the check, and the player is warped out above it first.
        /// </summary>
        private void Replace(Model model)
        {
            Vehicle old = GameHelpers.VehicleOrNotice(_player, _toast);
            if (old == null) return;
            // A mission vehicle may only be replaced when it is the one this spawner delivered.
            if (old.isRequiredForMission && old != _spawned)
            {
                _toast.Say("toast.spawn.mission");
                return;
            }

            Vector3 oldPosition = old.Position;
            float oldHeading = old.Heading;
            Vector3 oldDirection = GTA.Game.HeadingToDirection(oldHeading);
            // The search is centred on the old vehicle, not on the player.
            _query.PlayerX = oldPosition.X;
            _query.PlayerY = oldPosition.Y;

            _ignored = old;
            Placement placement = PlacementRules.CheckAt(_query, oldPosition.X, oldPosition.Y, oldDirection.X, oldDirection.Y, this);
            _ignored = null;
            if (placement.Verdict != Verdict.Ok)
            {
                LogRefusal(placement.Verdict, placement.Trace);
                _toast.Show(MessageFor(placement.Verdict));
                return;
            }

            // The player is lifted 4 m above the old vehicle before it is deleted, and the
            // passengers leave it too.
            Natives.WarpOutOfVehicle(_player, oldPosition.X, oldPosition.Y, oldPosition.Z + ReplaceLift);
            old.PassengersLeaveVehicle(true);
            // Cleared first so Deliver's ReleaseSpawned does not touch a deleted handle.
            if (old == _spawned) _spawned = null;
            GameHelpers.DeleteOwned(old);

            CreateAndDeliver(model, new Vector3(oldPosition.X, oldPosition.Y, SpawnHeight(placement)), oldHeading,
                true);
        }

        /// <summary>
        /// Shift+B: the requested model put down beside the vehicle the player is sitting
        /// in, same heading, the old one untouched.
        /// </summary>
        private void Beside(Model model)
        {
            Vehicle current = GameHelpers.VehicleOrNotice(_player, _toast);
            if (current == null) return;

            // Worked numbers: a current width of 2.0 and a new width of 1.8 give 1.0 + 0.9 + 1.5 =
            // 3.4 m between centres, which leaves a 1.5 m gap between the sides.
            float sideOffset = SizeOf(current.Model, SpawnKind.Land).Width / 2f + _query.Size.Width / 2f + BesideGap;
            float heading = current.Heading;
            Vector3 direction = GTA.Game.HeadingToDirection(heading);

            // One side is tried first; any refusal there moves on to the other side.
            _ignored = current;
            Placement placement = default(Placement);
            // The positive X offset is tried first, then the negative one.
            foreach (float sign in new[] { 1f, -1f })
            {
                Vector3 offset = current.GetOffsetPosition(new Vector3(sign * sideOffset, 0f, 0f));
                placement = PlacementRules.CheckAt(_query, offset.X, offset.Y, direction.X, direction.Y, this);
                if (placement.Verdict == Verdict.Ok) break;
            }
            _ignored = null;
            // When both sides are refused, the reported verdict is the second side's.
            if (placement.Verdict != Verdict.Ok)
            {
                LogRefusal(placement.Verdict, placement.Trace);
                _toast.Show(MessageFor(placement.Verdict));
                return;
            }
            Footprint footprint = placement.Footprint;

            CreateAndDeliver(model, new Vector3(footprint.CenterX, footprint.CenterY, SpawnHeight(placement)), heading, _query.Kind == SpawnKind.Land);
        }

        private void CreateAndDeliver(Model model, Vector3 position, float heading, bool settle)
        {
            Vehicle vehicle = World.CreateVehicle(model, position);
            if (vehicle == null || !vehicle.Exists())
            {
                Log.Write("Spawn failed: " + _choice.ModelName);
                _toast.Say("toast.spawn.failed");
                return;
            }
            vehicle.Heading = heading;
            if (settle && _query.Kind == SpawnKind.Land) vehicle.PlaceOnGroundProperly();
            Deliver(vehicle);
        }

        // ---------- Placement queries ----------

        private PlacementQuery MakeQuery(Ped me, VehicleSize size, SpawnKind kind)
        {
            Vector3 position = me.Position;
            float forwardX;
            float forwardY;
            // The forward direction is taken from the point 1 m ahead of the player, flattened to
            // the ground plane.
            if (!GameHelpers.FlatDirection(position, me.GetOffsetPosition(new Vector3(0f, 1f, 0f)), out forwardX, out forwardY))
            {
                forwardX = 0f; // Facing straight up or down carries no ground direction: default north
                forwardY = 1f;
            }

            return new PlacementQuery
            {
                Kind = kind, Size = size,
                PlayerX = position.X, PlayerY = position.Y,
                FeetZ = _probe.FeetHeight(position),
                ForwardX = forwardX, ForwardY = forwardY,
                BoatSearchMeters = _settings.BoatSearchMeters,
            };
        }

        private static SpawnKind KindOf(VehicleCategory category)
        {
            switch (category)
            {
                case VehicleCategory.Helicopters: return SpawnKind.Helicopter;
                case VehicleCategory.Boats:       return SpawnKind.Boat;
                default:                          return SpawnKind.Land;
            }
        }

        private static VehicleSize SizeOf(Model model, SpawnKind kind)
        {
            Vector3 min = default(Vector3);
            Vector3 max = default(Vector3);
            model.GetDimensions(ref min, ref max);

            float width = max.X - min.X;
            float length = max.Y - min.Y;
            float height = max.Z - min.Z;
            // Any dimension under 0.1 m is taken as unusable, and the kind's fallback size is used
            // instead.
            if (width < MinDimension || length < MinDimension || height < MinDimension)
            {
                return VehicleSize.Fallback(kind);
            }
            // Bottom is the distance from the model origin down to its lowest point. A min.Z of
            // -0.9 gives a Bottom of 0.9.
            return new VehicleSize { Width = width, Length = length, Height = height, Bottom = -min.Z };
        }

        /// <summary>
        /// Spawn z for a verdict: the surface plus the model's bottom offset and a small
        /// clearance. A boat only uses half its bottom offset, so it sits in the water.
        /// </summary>
        private float SpawnHeight(Placement placement)
        {
            // Worked numbers: surface 10, Bottom 1.2, clearance 0.1. A land vehicle spawns at 11.3
            // and a boat at 10.7. Math.Max keeps a negative Bottom from sinking the spawn below
            // the surface.
            float bottom = _query.Kind == SpawnKind.Boat ? _query.Size.Bottom * 0.5f : _query.Size.Bottom;
            return placement.SurfaceZ + Math.Max(bottom, 0f) + SpawnClearance;
        }

        private static string MessageFor(Verdict verdict)
        {
            switch (verdict)
            {
                case Verdict.OnWater:          return Strings.T("toast.spawn.onwater");
                case Verdict.NeedsWater:       return Strings.T("toast.blocked.water");
                case Verdict.NoHelicopterSpace: return Strings.T("toast.spawn.noheli");
                case Verdict.VehicleInWay:     return Strings.T("toast.blocked.vehicle");
                case Verdict.NoGround:         return Strings.T("toast.blocked.ground");
                case Verdict.TooSteep:         return Strings.T("toast.blocked.steep");
                default:                       return Strings.T("toast.spawn.noroom");
            }
        }

        /// <summary>One log line per refusal, with the verdict, the player's position and the checks behind it.</summary>
        private void LogRefusal(Verdict verdict, List<string> trace)
        {
            Log.Write("Spawn refused: " + _choice.ModelName + " " + verdict + " at " + GameHelpers.Coordinates(_query.PlayerX, _query.PlayerY) + Trace(trace));
        }

        private static string Trace(List<string> trace)
        {
            return trace == null || trace.Count == 0 ? "" : " [" + string.Join("; ", trace.ToArray()) + "]";
        }

        private void Block(string message)
        {
            // Every refusal starts without spawn-anyway; Show allows it again for an obstacle.
            _anywayAllowed = false;
            BlockedMessage = message;
            _toast.Show(message);
        }

        // ---------- Marker and debug data ----------

        /// <summary>The spawn spot marker to draw, while one is due.</summary>
        public bool TryGetMarker(out MarkerView view)
        {
            view = default(MarkerView);
            // The marker is hidden while a direct action is pending.
            if (_markerSpot == null || _direct != DirectSpawn.None) return false;
            MarkerColor? color = MarkerRules.ColorFor(_machine.State, KindOf(_category));
            if (color == null) return false;
            view = new MarkerView
            {
                Color = color.Value,
                Footprint = _markerSpot,
                Z = _markerZ,
                Height = _markerHeight,
                Reason = color.Value == MarkerColor.Blocked && _markerReason != null ? Strings.T(_markerReason) : null
            };
            return true;
        }

        /// <summary>Debug data: the machine's state, the held models and previews, the
        /// recorded probes, and the ground/water reads at the marked spot.</summary>
        public SpawnDebugInfo DebugInfo()
        {
            SpawnDebugInfo info = new SpawnDebugInfo
            {
                Hits = _hits,
                FeetZ = _markerFeetZ,
                State = _machine.State,
                ModelsHeld = _machine.ModelsHeld,
                Previews = _machine.Previews,
                PeakModelsHeld = _machine.PeakModelsHeld,
                PeakPreviews = _machine.PeakPreviews,
                Checks = _trace
            };
            if (_markerSpot != null)
            {
                // Ground and water are probed from 2.5 m above the feet, so a spot slightly higher
                // than the player is still found.
                float fromZ = _markerFeetZ + MarkerProbeRise;
                info.GroundZ = _probe.Ground(_markerSpot.CenterX, _markerSpot.CenterY, fromZ);
                info.WaterZ = _probe.Water(_markerSpot.CenterX, _markerSpot.CenterY, fromZ);
            }
            return info;
        }

        /// <summary>Marks the spot ahead of the player, sized for the category's fallback size.</summary>
        private void MarkAhead(string reasonKey)
        {
            if (_player == null || !_player.Exists()) return;
            SpawnKind kind = KindOf(_category);
            VehicleSize size = VehicleSize.Fallback(kind);
            PlacementQuery query = MakeQuery(_player, size, kind);
            Footprint footprint = PlacementRules.Ahead(query);
            Mark(footprint, SurfaceUnder(footprint, query.FeetZ, kind), size.Height, query.FeetZ, reasonKey);
        }

        private void Mark(Footprint spot, float z, float height, float feetZ, string reasonKey)
        {
            _markerSpot = spot;
            _markerZ = z;
            _markerHeight = height;
            _markerFeetZ = feetZ;
            _markerReason = reasonKey;
        }

        /// <summary>The level the marker sits on: water (for boats) or ground, probed from above the feet, falling back to the feet's own height.</summary>
        private float SurfaceUnder(Footprint spot, float feetZ, SpawnKind kind)
        {
            float fromZ = feetZ + MarkerProbeRise;
            float? z = kind == SpawnKind.Boat
                ? (_probe.Water(spot.CenterX, spot.CenterY, fromZ) ?? _probe.Ground(spot.CenterX, spot.CenterY, fromZ))
                : _probe.Ground(spot.CenterX, spot.CenterY, fromZ);
            // Falls back to the feet's height when neither probe finds a surface.
            return z ?? feetZ;
        }

        /// <summary>Records one probe read while recording is on.</summary>
        private void Record(float x, float y, float? z, bool isWater)
        {
            // At most 2000 reads are kept. Show clears them each time.
            if (!RecordProbes || z == null || _hits.Count >= MaxProbeHits) return;
            _hits.Add(new ProbeHit { X = x, Y = y, Z = z.Value, IsWater = isWater });
        }

        // ---------- Occupancy and journal ----------

        /// <summary>Ground probe, recorded for the debug view.</summary>
        public float? Ground(float x, float y, float fromZ)
        {
            float? z = _probe.Ground(x, y, fromZ);
            Record(x, y, z, false);
            return z;
        }

        public float? Water(float x, float y, float z)
        {
            float? level = _probe.Water(x, y, z);
            Record(x, y, level, true);
            return level;
        }

        /// <summary>
        /// Whether a vehicle stands inside the footprint, widened by the vehicle's half
        /// width, within a height band around z. The ignored vehicle, the preview and the
        /// player's current vehicle do not count.
        /// </summary>
        public bool EntityIn(Footprint footprint, float z)
        {
            Vector3 centre = new Vector3(footprint.CenterX, footprint.CenterY, z + 1f);
            // Search radius is the larger half extent plus 8 m, so vehicles whose centre lies
            // outside the footprint are still found. A HalfLength of 2.5 gives 10.5 m.
            float radius = Math.Max(footprint.HalfLength, footprint.HalfWidth) + EntitySearchExtra;
            Vehicle current = _player != null && _player.Exists() ? GameHelpers.CurrentVehicle(_player) : null;

            foreach (Vehicle vehicle in World.GetVehicles(centre, radius))
            {
                if (vehicle == null || !vehicle.Exists()) continue;
                if (vehicle == _ignored || vehicle == _preview || vehicle == current) continue;

                Vector3 position = vehicle.Position;
                // Vehicles more than 5 m above or below the spot's level are on another level and
                // do not count.
                if (Math.Abs(position.Z - z) > VehicleZTolerance) continue;
                // The footprint is widened by the other vehicle's half width plus 0.3 m. A body
                // that overlaps the spot therefore counts even when its centre is outside. A half
                // width of 1 m widens it by 1.3 m.
                if (!footprint.Contains(position.X, position.Y, HalfWidthOf(vehicle.Model) + PlacementRules.Margin)) continue;
                return true;
            }

            // The same ignore rules, height band and widened footprint apply to the mission
            // vehicles found here.
            foreach (Vehicle vehicle in GameHelpers.MissionVehiclesNear(centre, radius))
            {
                if (vehicle == _ignored || vehicle == _preview || vehicle == current) continue;
                Vector3 position = vehicle.Position;
                if (Math.Abs(position.Z - z) > VehicleZTolerance) continue;
                if (!footprint.Contains(position.X, position.Y, HalfWidthOf(vehicle.Model) + PlacementRules.Margin)) continue;
                return true;
            }
            return false;
        }

        private float HalfWidthOf(Model model)
        {
            float cached;
            // Cached by model hash for the spawner's lifetime, so each model's dimensions are read
            // only once.
            if (_halfWidths.TryGetValue(model.Hash, out cached)) return cached;

            cached = SizeOf(model, SpawnKind.Land).Width / 2f;
            _halfWidths[model.Hash] = cached;
            return cached;
        }

        /// <summary>Set by <see cref="Begin"/> from the settings, and switched off when the sky test reports occupied or the native throws.</summary>
        private bool _areaTestUsable;

        /// <summary>Set only inside <see cref="Confirm"/>, around its <c>CheckAt</c>: the confirm re-check skips the occupancy test.</summary>
        private bool _skipAreaTest;

        /// <summary>
        /// Whether anything solid intersects the footprint's bounding box over the given
        /// height band, by <c>IS_AREA_OCCUPIED</c>.
        /// </summary>
        public bool AreaOccupied(Footprint footprint, float bottom, float top)
        {
            // Both switches make the test report free, so the other placement checks decide alone.
            if (!_areaTestUsable || _skipAreaTest) return false;
            // Half extents of the axis-aligned box that encloses the rotated footprint. Axis
            // (1,0), HalfLength 2.5, HalfWidth 1 gives 2.5 by 1. Axis (0.707,0.707) gives
            // 0.707*2.5 + 0.707*1 = about 2.47 on both axes.
            float halfX = Math.Abs(footprint.AxisX) * footprint.HalfLength + Math.Abs(footprint.AxisY) * footprint.HalfWidth;
            float halfY = Math.Abs(footprint.AxisY) * footprint.HalfLength + Math.Abs(footprint.AxisX) * footprint.HalfWidth;
            try
            {
                return Function.Call<bool>("IS_AREA_OCCUPIED",
                    footprint.CenterX - halfX, footprint.CenterY - halfY, bottom,
                    footprint.CenterX + halfX, footprint.CenterY + halfY, top,
                    true, false, false, true, false);
            }
            catch (Exception ex)
            {
                // Never retried once it has thrown.
                _areaTestUsable = false;
                Log.Write("IS_AREA_OCCUPIED failed, not using it: " + ex.Message);
                return false;
            }
        }

        // ---------- Crash-orphan journal ----------

        private static void WriteOrphanNote(Model model, Vector3 position)
        {
            // Invariant culture, so RemoveOrphan parses the same decimal separator the note was
            // written with.
            Environment.SetEnvironmentVariable(OrphanVariable, string.Format(
                CultureInfo.InvariantCulture, "{0}|{1}|{2}|{3}", model.Hash, position.X, position.Y, position.Z));
        }

        private static void ClearOrphanNote()
        {
            Environment.SetEnvironmentVariable(OrphanVariable, null);
        }

        /// <summary>
        /// Removes a mission-tagged preview the previous run left behind at the noted
        /// position, and releases its model.
        /// </summary>
        public static void RemoveOrphan()
        {
            string note = Environment.GetEnvironmentVariable(OrphanVariable);
            if (string.IsNullOrEmpty(note)) return;
            // The note is cleared before parsing, so a malformed note is dropped rather than
            // retried.
            ClearOrphanNote();

            string[] fields = note.Split('|');
            if (fields.Length != 4) return;

            int hash;
            float x, y, z;
            if (!int.TryParse(fields[0], NumberStyles.Integer, CultureInfo.InvariantCulture, out hash)
                || !float.TryParse(fields[1], NumberStyles.Float, CultureInfo.InvariantCulture, out x)
                || !float.TryParse(fields[2], NumberStyles.Float, CultureInfo.InvariantCulture, out y)
                || !float.TryParse(fields[3], NumberStyles.Float, CultureInfo.InvariantCulture, out z))
            {
                return;
            }

            Model model = new Model(hash);
            // Only vehicles of the noted model, within 1 m of the noted position and still flagged
            // as required for the mission, are deleted.
            foreach (Vehicle vehicle in World.GetVehicles(new Vector3(x, y, z), OrphanSearchRadius, model))
            {
                if (vehicle != null && vehicle.Exists() && vehicle.isRequiredForMission)
                {
                    vehicle.Delete();
                    Log.Write("Removed a preview left by the last script run");
                }
            }
            // The model is released even when no vehicle was found.
            Function.Call("MARK_MODEL_AS_NO_LONGER_NEEDED", model);
        }
    }
}
