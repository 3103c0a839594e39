/*
 * Records which game settings the script has changed in a comma-separated process environment
 * variable, so a later run in the same process can put them back. Mark adds a flag and rewrites
 * the variable. Reset undoes the named flags one at a time and rewrites the variable.
 * UndoLeftovers runs Reset over whatever a previous run left behind. The game's own wanted-level
 * maximum is kept in a second variable so that it can be restored.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using GTA;
using GTA.Native;
using JalraNix.IVVaultMenu.Core;

namespace JalraNix.IVVaultMenu.Features {
    // names of the game settings the script changes. They are kept in a process environment
    // variable, which outlives a script reload, so the next run can undo what the last one left.
    internal static class EngineNote {
        public const string TimeScale = "timescale";
        public const string Clock = "clock";
        public const string Density = "density";
        public const string Hud = "hud";
        public const string MoveSpeed = "movespeed";
        public const string PedFlags = "pedflags";
        public const string Gravity = "gravity";
        public const string Ignore = "ignore";
        public const string MaxWanted = "maxwanted";

        public static HashSet<string> Parse(string note) {
            var flags = new HashSet<string>();
            if (String.IsNullOrEmpty(note)) { return flags; }
            // Blank and whitespace-only entries are dropped, and duplicate entries collapse into
            // one in the set.
            foreach (string part in note.Split(',')) {
                string flag = part.Trim();
                if (flag.Length > 0) { flags.Add(flag); }
            }
            return flags;
        }

        public static string Format(HashSet<string> flags) {
            var parts = new List<string>(flags);
            // Sorted ordinally so the same set always writes the same string; an empty set gives
            // null, which removes the variable.
            parts.Sort(StringComparer.Ordinal);
            return parts.Count == 0 ? null : string.Join(",", parts.ToArray());
        }

        // the game's own maximum wanted level, or null when the note is missing or not a
        // number up to 6
        public static int? ParseMax(string note) {
            int value;
            // NumberStyles.None rejects signs, so "-1" and "+3" both give null, as does any value
            // above WantedLevel.Max.
            return String.IsNullOrEmpty(note) || !int.TryParse(note.Trim(), NumberStyles.None, CultureInfo.InvariantCulture, out value) || value > WantedLevel.Max ? (int?)null : value;
        }
    }

    internal sealed class EngineState {
        const string Variable = "IVVAULT_ENGINE_STATE";
        const string MaxWantedVariable = "IVVAULT_GAME_MAX_WANTED";
        /// <summary>
        /// Used when no game maximum has been noted.
        /// </summary>
        const int DefaultMaxWanted = 6;

        public static readonly string[] AllFlags = {
            EngineNote.TimeScale, EngineNote.Clock, EngineNote.Density, EngineNote.Hud,
            EngineNote.MoveSpeed, EngineNote.PedFlags, EngineNote.Gravity, EngineNote.Ignore,
            EngineNote.MaxWanted
        };

        readonly HashSet<string> _flags = new HashSet<string>();

        public void Mark(string flag) {
            // A flag that is already marked skips the environment write.
            if (!_flags.Add(flag)) { return; }
            Environment.SetEnvironmentVariable(Variable, EngineNote.Format(_flags));
        }

        public bool Has(string flag) {
            return _flags.Contains(flag);
        }

        /// <summary>
        /// Read from the environment on every access; nothing is cached.
        /// </summary>
        public int? GameMaxWanted { get { return EngineNote.ParseMax(Environment.GetEnvironmentVariable(MaxWantedVariable)); } }

        public void NoteGameMaxWanted(int? max) {
            Environment.SetEnvironmentVariable(MaxWantedVariable, max.HasValue ? max.Value.ToString(CultureInfo.InvariantCulture) : null);
            // Passing null removes the stored maximum, and Reset then falls back to 6.
            Mark(EngineNote.MaxWanted);
        }

        // undoes whatever a previous run of the script marked as changed and did not undo
        public void UndoLeftovers() {
            HashSet<string> left = EngineNote.Parse(Environment.GetEnvironmentVariable(Variable));
            if (left.Count == 0) { return; }
            // Merged into _flags first, because the wanted-level undo runs only when _flags holds
            // that flag.
            _flags.UnionWith(left);
            Reset(left);
            Log.Write("Undid game state left by the last script run: " + EngineNote.Format(left));
        }

        // undoes the named flags and forgets them
        public void Reset(IEnumerable<string> flags) {
            var set = new HashSet<string>(flags);
            if (set.Contains(EngineNote.TimeScale)) { GTA.Game.TimeScale = 1f; }
            if (set.Contains(EngineNote.Clock)) { World.UnlockDayTime(); }
            if (set.Contains(EngineNote.Density)) {
                World.CarDensity = 1f;
                World.PedDensity = 1f;
                // TryCall logs a failing native and carries on, so one failure does not stop the
                // remaining undos.
                TryCall("SET_PARKED_CAR_DENSITY_MULTIPLIER", 1f);
            }
            if (set.Contains(EngineNote.Gravity)) { World.GravityEnabled = true; }
            if (set.Contains(EngineNote.Ignore)) {
                GTA.Game.LocalPlayer.IgnoredByEveryone = false;
                TryCall("SET_POLICE_IGNORE_PLAYER", GTA.Game.LocalPlayer, false);
            }
            if (set.Contains(EngineNote.PedFlags)) {
                Ped player = GameHelpers.PlayerPed();
                if (player != null) {
                    player.MakeProofTo(false, false, false, false, false);
                    player.WillFlyThroughWindscreen = true;
                    player.CanBeDraggedOutOfVehicle = true;
                    TryCall("SET_CHAR_DROWNS_IN_WATER", player, true);
                    TryCall("SET_CHAR_SUFFERS_CRITICAL_HITS", player, true);
                }
            }
            // Needs the flag both in the request and in _flags, so a MaxWanted request that was
            // never marked sets no level.
            if (set.Contains(EngineNote.MaxWanted) && _flags.Contains(EngineNote.MaxWanted)) {
                int restore = GameMaxWanted ?? DefaultMaxWanted;
                TryCall("SET_MAX_WANTED_LEVEL", restore);
                TryCall("SET_WANTED_MULTIPLIER", 1f);
                // The stored maximum is removed once it has been restored.
                Environment.SetEnvironmentVariable(MaxWantedVariable, null);
                Log.Write("Wanted: maximum back to the game's " + restore + ", wanted multiplier back to 1");
            }
            if (set.Contains(EngineNote.Hud)) { Natives.SetHudVisible(true); }
            if (set.Contains(EngineNote.MoveSpeed)) {
                Ped player = GameHelpers.PlayerPed();
                if (player != null) {
                    // A failure here is swallowed without being logged.
                    try { Natives.SetMoveSpeed(player, 1f); } catch (Exception) { }
                }
            }
            // Every requested flag is forgotten, even when its undo failed or no player ped was
            // found.
            foreach (string flag in set) { _flags.Remove(flag); }
            // Rewritten even when nothing was removed, and deleted once no flags remain.
            Environment.SetEnvironmentVariable(Variable, EngineNote.Format(_flags));
        }

        static void TryCall(string native, params GTA.Native.Parameter[] args) {
            try { Function.Call(native, args); }
            catch (Exception ex) { Log.Write(native + " failed while undoing: " + ex.Message); }
        }
    }
}
