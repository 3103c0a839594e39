using System;
using System.Globalization;
using GTA;
using GTA.Native;
using JalraNix.IVVaultMenu.Config;
using JalraNix.IVVaultMenu.Core;

namespace JalraNix.IVVaultMenu.Features
{
    /// <summary>
    /// Wanted levels, police ignore.
    ///
    /// A wanted level is set by raising the maximum, writing the level, then applying
    /// it now. When the write does not take on the next tick, it is retried once per
    /// request; if it still does not take, that is logged.
    ///
    /// Never wanted corrects the game, it does not replace it: while the toggle is on,
    /// every interval the maximum is written back to zero and the multiplier to zero,
    /// and every tick any level the game gave is cleared.
    /// </summary>
    internal sealed class PoliceFeatures
    {
        /// <summary>How long an unchanged freeze target waits before it is applied again.</summary>
        private const int FreezeReapplyMs = 1000;

        /// <summary>How often withdrawn stars are summed into one log line.</summary>
        private const int ClearLogMs = 30000;

        /// <summary>How long after a clear the level is read every frame.</summary>
        private const int EveryFrameMs = 5000;

        private readonly MenuSettings _settings;
        private readonly Toast _toast;
        private readonly EngineState _engine;

        private bool _retried;
        private int _lastFreezeApply;

        /// <summary>Last time the reassert ran.</summary>
        private int _lastReassert;

        /// <summary>Times the game gave a star that was cleared, since the last log line.</summary>
        private int _clears;

        /// <summary>Highest level seen that was cleared.</summary>
        private int _clearsHighest;

        /// <summary>When the current run of clears began.</summary>
        private int _clearLogAt;

        /// <summary>Last time a clear found a level.</summary>
        private int _lastClear;

        /// <summary>Whether anything has been cleared since Never wanted turned on.</summary>
        private bool _clearedOnce;

        /// <summary>Whether a non-zero maximum has been logged while Never wanted is on.</summary>
        private bool _capNoted;

        /// <summary>Whether police ignore has been switched on for Never wanted.</summary>
        private bool _neverIgnoreSet;

        /// <summary>Told when SET_POLICE_IGNORE_PLAYER cannot be called here.</summary>
        public Action PoliceIgnoreUnsupported;

        /// <summary>Level last written and not yet observed, -1 when there is none.</summary>
        private int _pendingLevel = -1;

        /// <summary>The maximum last seen.</summary>
        private int _lastCapSeen = -1;

        private bool _maxReadWorks = true;
        private bool _multiplierWorks = true;
        private bool _pendingResetWorks = true;
        private bool _neverIgnoreWorks = true;
        private bool _policeIgnoreWorks = true;

        public PoliceFeatures(MenuSettings settings, Toast toast, EngineState engine)
        {
            _settings = settings;
            _toast = toast;
            _engine = engine;
        }

        public static int CurrentLevel
        {
            // The raw read is clamped to the valid star range.
            get { return WantedLevel.Clamp(ReadLevel()); }
        }

        /// <summary>
        /// Whether the next tick wants the level read and any star cleared, because
        /// Never wanted cleared a star shortly before.
        /// </summary>
        public bool NeedsEveryFrame
        {
            get
            {
                // True only within 5 seconds of the last clear, and only after at least one clear
                // since Never wanted turned on.
                return _settings.NeverWanted && _clearedOnce && Environment.TickCount - _lastClear < EveryFrameMs;
            }
        }

        /// <summary>Called every game frame.</summary>
        public void Tick()
        {
            if (_pendingLevel >= 0)
            {
                // Runs first, so a level written on the previous tick is checked before anything
                // else writes.
                CheckPending();
            }

            if (_settings.NeverWanted)
            {
                HoldNeverWanted();
            }

            // Called every frame. It writes only when 30 seconds have passed since the current run
            // of clears began.
            FlushClearLog(false);

            // Freeze waits while a request is pending, so it cannot reset the retry through Apply.
            // It rewrites at most once a second, so a level the game refuses is not written every
            // frame.
            if (_settings.FreezeWanted && ReadLevel() != _settings.FrozenWantedLevel
                && _pendingLevel < 0
                && Environment.TickCount - _lastFreezeApply >= FreezeReapplyMs)
            {
                _lastFreezeApply = Environment.TickCount;
                Apply(_settings.FrozenWantedLevel, "freeze");
            }

            if (_settings.PoliceIgnore)
            {
                // Written every frame while the toggle is on.
                SetPoliceIgnore(true);
            }
            if (_settings.EveryoneIgnores)
            {
                SetEveryoneIgnores(true);
            }
        }

        /// <summary>
        /// Resets the maximum and multiplier on an interval and clears whatever the game
        /// raised anyway. Called every game frame; does nothing while the toggle is off.
        /// </summary>
        public void HoldNeverWanted()
        {
            // Tick checks the toggle too; this guard covers direct callers.
            if (!_settings.NeverWanted)
            {
                return;
            }

            int now = Environment.TickCount;
            if (NeverWantedRules.ReassertDue(now, _lastReassert))
            {
                _lastReassert = now;
                Reassert();
            }

            // Read every frame, so a star is withdrawn on the frame it is seen.
            int level = ReadLevel();
            if (!NeverWantedRules.ShouldClear(level))
            {
                return;
            }

            ClearGiven(level, now);
        }

        public void SetNeverWanted(bool on)
        {
            if (!on)
            {
                // Forced before the counters reset, so the last run of clears is still logged.
                FlushClearLog(true);
                _clearedOnce = false;
                _lastCapSeen = -1;
                _capNoted = false;
                RestoreMaxWanted();
                // Released only if Never wanted set it and the player's own Police ignore toggle
                // is off.
                if (_neverIgnoreSet && NeverWantedRules.ReleasesPoliceIgnore(_settings.PoliceIgnore))
                {
                    TryCall("SET_POLICE_IGNORE_PLAYER", GTA.Game.LocalPlayer, false);
                    Log.Write("Wanted: police no longer ignore you (Never wanted off)");
                }
                _neverIgnoreSet = false;
                return;
            }

            // Drops any pending request, so CheckPending does not retry a level that Never wanted
            // is about to clear.
            _pendingLevel = -1;
            // Must come before SetMax(0). Otherwise the recorded game maximum would be the 0
            // written here.
            TakeOverMax();
            SetMax(0);
            int? max = ReadMax();
            // -1 when the maximum cannot be read.
            _lastCapSeen = max ?? -1;
            SetMultiplier(0f);
            SetNeverIgnore();
            Write(0);
            ResetPending();
            // The first reassert comes a second after switching on, not on the next frame.
            _lastReassert = Environment.TickCount;

            Log.Write("Wanted: Never wanted on. SET_MAX_WANTED_LEVEL 0 (the game's was " + GameMaxText() + ", reads "
                + (max.HasValue ? max.Value.ToString(CultureInfo.InvariantCulture) : "unknown") + " right after), SET_WANTED_MULTIPLIER 0 "
                + Works(_multiplierWorks) + ", SET_POLICE_IGNORE_PLAYER " + Works(_neverIgnoreWorks) + ", pending level reset "
                + Works(_pendingResetWorks) + ", game reads " + ReadLevel() + " " + Where());
        }

        public void SetFreezeWanted(bool on)
        {
            if (on)
            {
                // Freezing captures the level current at the moment of switching.
                _settings.FrozenWantedLevel = CurrentLevel;
            }
        }

        public void ClearWanted()
        {
            SetLevel(0, "clear");
            _toast.Say("toast.cleared");
        }

        public void SetWanted(int level)
        {
            SetLevel(level, "slider");
            _toast.Say("toast.wanted", level);
        }

        /// <summary>Writes the game's maximum back, if this session changed it.</summary>
        public void RestoreMaxWanted()
        {
            // There is nothing to put back unless TakeOverMax recorded the game's maximum this
            // session.
            if (!_engine.Has("maxwanted"))
            {
                return;
            }
            _engine.Reset(new[] { "maxwanted" });
        }

        public void SetPoliceIgnore(bool on)
        {
            if (!_policeIgnoreWorks)
            {
                return;
            }
            // While Never wanted holds police ignore, switching Police ignore off leaves it on.
            // SetNeverWanted(false) releases it later.
            if (!on && _settings.NeverWanted && _neverIgnoreSet)
            {
                return;
            }
            try
            {
                Function.Call("SET_POLICE_IGNORE_PLAYER", GTA.Game.LocalPlayer, on);
                if (on)
                {
                    _engine.Mark("ignore");
                }
            }
            catch (Exception ex)
            {
                // One failure disables this call for the session and notifies the listener.
                _policeIgnoreWorks = false;
                Log.Write("SET_POLICE_IGNORE_PLAYER failed, Police ignore player off: " + ex.Message);
                if (PoliceIgnoreUnsupported != null)
                {
                    PoliceIgnoreUnsupported();
                }
            }
        }

        public void SetEveryoneIgnores(bool on)
        {
            GTA.Game.LocalPlayer.IgnoredByEveryone = on;
            if (on)
            {
                _engine.Mark("ignore");
            }
        }

        /// <summary>
        /// Writes the maximum, the multiplier and police ignore again, once a
        /// second while Never wanted is on.
        /// </summary>
        private void Reassert()
        {
            // An unreadable maximum becomes -1. That is not 0, so SetMax(0) is still written every
            // second.
            int max = ReadMax() ?? -1;
            if (max != 0)
            {
                // Logged only once per Never wanted session; _capNoted resets when the toggle goes
                // off.
                if (max != _lastCapSeen && !_capNoted)
                {
                    Log.Write("Wanted: maximum reads " + max + " while Never wanted is on, set back to 0 once a second (logged once: on 1.2.0.59 it reads 4 again right after)");
                    _capNoted = true;
                }
                SetMax(0);
            }
            _lastCapSeen = max;
            SetMultiplier(0f);
            SetNeverIgnore();
        }

        /// <summary>Withdraws a star the game gave while Never wanted is on and counts it for the log.</summary>
        private void ClearGiven(int level, int now)
        {
            Function.Call("CLEAR_WANTED_LEVEL", GTA.Game.LocalPlayer);
            // Zeroes any level the game queued, so it is not applied after the clear.
            ResetPending();

            // Only the first clear gets a detailed line; later ones are summed by FlushClearLog.
            if (!_clearedOnce)
            {
                Log.Write("Wanted: the game gave " + level + " star(s) with the maximum at " + _lastCapSeen
                    + " and the multiplier at 0 " + Where() + "; checking every frame while it keeps doing so");
            }
            _clearedOnce = true;
            _lastClear = now;

            // A run starts at the first clear after a flush. With clears at 0 s, 10 s and 31 s,
            // the tick at 31 s logs 3 clears in about 31000 ms.
            if (_clears == 0)
            {
                _clearLogAt = now;
                _clearsHighest = 0;
            }
            _clears++;
            if (level > _clearsHighest)
            {
                _clearsHighest = level;
            }
        }

        /// <summary>
        /// Writes a pending level of 0 and applies it now, so no level the game
        /// queued survives the clear.
        /// </summary>
        private void ResetPending()
        {
            if (!_pendingResetWorks)
            {
                return;
            }
            try
            {
                Player me = GTA.Game.LocalPlayer;
                Function.Call("ALTER_WANTED_LEVEL", me, 0);
                Function.Call("APPLY_WANTED_LEVEL_CHANGE_NOW", me);
            }
            catch (Exception ex)
            {
                // After one failure Never wanted relies on CLEAR_WANTED_LEVEL alone for the
                // session.
                _pendingResetWorks = false;
                Log.Write("Wanted: resetting the pending level failed, Never wanted clears only: " + ex.Message);
            }
        }

        private void SetNeverIgnore()
        {
            if (!_neverIgnoreWorks)
            {
                return;
            }
            try
            {
                Function.Call("SET_POLICE_IGNORE_PLAYER", GTA.Game.LocalPlayer, true);
                _engine.Mark("ignore");
                // Set only after the call succeeds, so turning Never wanted off never releases an
                // ignore it did not set.
                _neverIgnoreSet = true;
            }
            catch (Exception ex)
            {
                _neverIgnoreWorks = false;
                Log.Write("Wanted: SET_POLICE_IGNORE_PLAYER failed, Never wanted works without it: " + ex.Message);
            }
        }

        private void SetLevel(int level, string source)
        {
            int target = WantedLevel.Clamp(level);
            Apply(target, source);
            // With freeze on, an explicit set becomes the frozen target, so freeze keeps the new
            // level instead of pulling it back.
            if (!_settings.FreezeWanted)
            {
                return;
            }
            _settings.FrozenWantedLevel = target;
            _settings.SaveIfRemembering();
        }

        private void Apply(int level, string source)
        {
            // Only positive levels need the maximum raised; 0 goes through CLEAR_WANTED_LEVEL.
            if (level > 0)
            {
                RaiseMax();
            }
            Write(level);

            int after = ReadLevel();
            Log.Write("Wanted: " + source + " asked " + level + ", game reads " + after
                + ", game max was " + GameMaxText());

            // If the read right after the write differs, the level stays pending and CheckPending
            // verifies it next tick.
            _pendingLevel = after == level ? -1 : level;
            // Every new request gets one retry of its own.
            _retried = false;
        }

        private void CheckPending()
        {
            int level = ReadLevel();
            if (level == _pendingLevel)
            {
                Log.Write("Wanted: " + _pendingLevel + " took on the next tick");
                _pendingLevel = -1;
                return;
            }

            // One retry only. A mismatch on the first tick rewrites; a mismatch on the second tick
            // logs and gives up.
            if (!_retried)
            {
                _retried = true;
                if (_pendingLevel > 0)
                {
                    RaiseMax();
                }
                Write(_pendingLevel);
                Log.Write("Wanted: retrying " + _pendingLevel + " (game read " + level + ")");
                return;
            }

            Log.Write("Wanted: " + _pendingLevel + " didn't take after a retry, the game keeps " + level);
            _pendingLevel = -1;
        }

        /// <summary>
        /// Raises the maximum so ALTER_WANTED_LEVEL can apply. Does nothing while
        /// Never wanted is on, so it never undoes it.
        /// </summary>
        private void RaiseMax()
        {
            if (_settings.NeverWanted)
            {
                // The level is still written, but the maximum stays as Never wanted left it.
                Log.Write("Wanted: not raising the maximum while Never wanted is on");
                return;
            }
            TakeOverMax();
            // 6 is GTA IV's highest star count.
            SetMax(WantedLevel.Max);
        }

        /// <summary>
        /// Records the game's maximum once per session, before anything writes it, so
        /// the toggles can put it back. A maximum that cannot be read is recorded as unknown.
        /// </summary>
        private void TakeOverMax()
        {
            // Recorded once per session. Later calls keep the first value, which is the game's
            // own.
            if (_engine.Has("maxwanted"))
            {
                return;
            }
            int? max = ReadMax();
            Log.Write("Wanted: the game's maximum is " + (max.HasValue ? max.Value.ToString(CultureInfo.InvariantCulture) : "unknown"));
            _engine.NoteGameMaxWanted(max);
        }

        private string GameMaxText()
        {
            int? max = _engine.GameMaxWanted;
            return max.HasValue ? max.Value.ToString(CultureInfo.InvariantCulture) : "unknown";
        }

        private static string Works(bool works)
        {
            return works ? "ok" : "unavailable";
        }

        private void FlushClearLog(bool force)
        {
            if (_clears == 0)
            {
                return;
            }
            if (!force && Environment.TickCount - _clearLogAt < ClearLogMs)
            {
                return;
            }
            Log.Write("Wanted: Never wanted cleared stars the game gave " + _clears + " time(s) in "
                + (Environment.TickCount - _clearLogAt) + " ms (highest " + _clearsHighest + ", maximum reads "
                + _lastCapSeen + ", police ignore " + (_neverIgnoreSet ? "on" : "off") + ") " + Where());
            // Zeroing makes the next clear start a new run with a fresh start time and highest
            // level.
            _clears = 0;
        }

        private static string Where()
        {
            Ped me = GameHelpers.PlayerPed();
            if (me == null)
            {
                return "";
            }
            Vector3 at = me.Position;
            // Invariant culture, with coordinates rounded to whole units.
            return string.Format(CultureInfo.InvariantCulture, "at {0:0}, {1:0}, {2:0}{3}",
                at.X, at.Y, at.Z, me.isInVehicle() ? " in a vehicle" : " on foot");
        }

        private static void SetMax(int max)
        {
            Function.Call("SET_MAX_WANTED_LEVEL", max);
        }

        private void SetMultiplier(float value)
        {
            if (!_multiplierWorks)
            {
                return;
            }
            try
            {
                Function.Call("SET_WANTED_MULTIPLIER", value);
            }
            catch (Exception ex)
            {
                _multiplierWorks = false;
                Log.Write("SET_WANTED_MULTIPLIER failed, Never wanted uses the maximum and the clear only: " + ex.Message);
            }
        }

        private static void TryCall(string native, params Parameter[] args)
        {
            try
            {
                Function.Call(native, args);
            }
            catch (Exception ex)
            {
                Log.Write(native + " failed: " + ex.Message);
            }
        }

        private static void Write(int level)
        {
            Player me = GTA.Game.LocalPlayer;
            if (level <= 0)
            {
                Function.Call("CLEAR_WANTED_LEVEL", me);
                return;
            }

            Function.Call("ALTER_WANTED_LEVEL", me, level);
            Function.Call("APPLY_WANTED_LEVEL_CHANGE_NOW", me);
        }

        private static int ReadLevel()
        {
            // The native writes the level through this pointer, which is then read back as int.
            Pointer memory = (Pointer)0;
            Function.Call("STORE_WANTED_LEVEL", GTA.Game.LocalPlayer, memory);
            return (int)memory;
        }

        private int? ReadMax()
        {
            if (!_maxReadWorks)
            {
                return null;
            }
            try
            {
                Pointer memory = (Pointer)0;
                Function.Call("GET_MAX_WANTED_LEVEL", memory);
                return (int)memory;
            }
            catch (Exception ex)
            {
                // After one failure the maximum is reported as unknown for the rest of the
                // session.
                _maxReadWorks = false;
                Log.Write("GET_MAX_WANTED_LEVEL failed, the game's maximum will be restored as 6: " + ex.Message);
                return null;
            }
        }
    }
}
