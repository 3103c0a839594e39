/*
 * Plays menu sounds through an ISoundEngine, keeping at most one engine sound id per kind. That id
 * is reused for every later play of the kind and given back only by Reset. Play throttles each
 * kind, takes or reuses the kind's id through IdFor, restarts the sound, and remembers the id so
 * that a later CheckStarted call can ask whether it ended at once. An exception while starting a
 * sound switches the whole object off for good. When the engine cannot give an id, the sound is
 * played fire-and-forget. Note and ParseNote turn the held ids into text and back.
 */
using System;
using System.Collections.Generic;

namespace JalraNix.IVVaultMenu.Core
{
    // The menu's sounds: a small pool of runtime sound ids, a per-kind throttle, and a record of every
    // id the menu has taken since the last reset. Pure logic, no scripting: the ids and the natives
    // are behind ISoundEngine.
    internal sealed class MenuSounds
    {
        /// <summary>
        /// Sentinel in _ids and _checkId for "no id held"; int.MinValue lies outside both the kept
        /// ids (zero and up) and FireAndForget (-1).
        /// </summary>
        private const int NoId = int.MinValue;

        public const int MinGapMs = 50;
        public const int CountLogEvery = 100;
        public const int SilentCheckMs = 50;
        public const int SilentRunToLog = 10;

        // What PlaySound returned when the engine had no id to give: fire-and-forget, no release.
        public const int FireAndForget = -1;

        /// <summary>
        /// The arrays below are indexed by (int)kind, so the kinds must be numbered 0 to
        /// KindCount-1.
        /// </summary>
        private static readonly int KindCount = Enum.GetValues(typeof(MenuSoundKind)).Length;

        private readonly ISoundEngine _engine;
        private readonly bool _logCounts;
        /// <summary>
        /// One held engine id per kind, NoId when none is held.
        /// </summary>
        private readonly int[] _ids = new int[KindCount];
        /// <summary>
        /// The time of the last play that passed the throttle; _hasPlayed lets the first play of a
        /// kind through whatever the clock reads, and Reset clears it.
        /// </summary>
        private readonly int[] _lastPlayed = new int[KindCount];
        private readonly bool[] _hasPlayed = new bool[KindCount];

        /// <summary>
        /// Set once starting a sound throws; nothing clears it, so every later Play and
        /// CheckStarted returns at its first line.
        /// </summary>
        private bool _off;
        /// <summary>
        /// Limits the no-free-id log to one line for the object's life; Reset does not clear it.
        /// </summary>
        private bool _noFreeIdLogged;
        /// <summary>
        /// The id CheckStarted still has to look at, with _checkAt as its start time; only the most
        /// recent held-id play is kept.
        /// </summary>
        private int _checkId = NoId;
        private int _checkAt;
        /// <summary>
        /// Set when HasFinished throws; it stops only the silence check, not the sounds.
        /// </summary>
        private bool _startCheckOff;
        /// <summary>
        /// How many checked sounds in a row had already finished.
        /// </summary>
        private int _silentRun;

        public MenuSounds(ISoundEngine engine, bool logCounts)
        {
            _engine = engine;
            _logCounts = logCounts;
            for (int i = 0; i < KindCount; i++)
            {
                _ids[i] = NoId;
            }
        }

        // Counters for the log line.
        public int Plays { get; private set; }
        public int Throttled { get; private set; }
        public int Taken { get; private set; }
        public int Released { get; private set; }
        public int FireAndForgetPlays { get; private set; }
        public int SilentStarts { get; private set; }
        public bool Enabled => !_off;

        // How many slots the menu currently holds.
        public int Held
        {
            get
            {
                // Only entries other than NoId count, so fire-and-forget plays never add to Held.
                int held = 0;
                foreach (int id in _ids)
                {
                    if (id != NoId) held++;
                }
                return held;
            }
        }

        public string Counts =>
            $"played {Plays}, throttled {Throttled}, IDs taken {Taken}, released {Released}, " +
            $"held {Held}, fire-and-forget {FireAndForgetPlays}, ended at once {SilentStarts}";

        // The ids the menu still holds, comma-separated.
        public string Note
        {
            get
            {
                List<string> held = new List<string>();
                foreach (int id in _ids)
                {
                    if (id != NoId) held.Add(id.ToString(System.Globalization.CultureInfo.InvariantCulture));
                }
                // Ids come out in kind order, for example "3,7".
                return string.Join(",", held.ToArray());
            }
        }

        /// <summary>
        /// Reads a Note string back into ids: tokens are trimmed, and anything unparseable,
        /// negative or already seen is skipped, so "3, 7,x,3,-1" gives [3, 7]; null or empty gives
        /// an empty list.
        /// </summary>
        public static List<int> ParseNote(string note)
        {
            List<int> ids = new List<int>();
            if (string.IsNullOrEmpty(note)) return ids;
            foreach (string token in note.Split(','))
            {
                int id;
                if (int.TryParse(token.Trim(), System.Globalization.NumberStyles.Integer,
                    System.Globalization.CultureInfo.InvariantCulture, out id) && id >= 0 && !ids.Contains(id))
                {
                    ids.Add(id);
                }
            }
            return ids;
        }

        public static string NameOf(MenuSoundKind kind)
        {
            switch (kind)
            {
                case MenuSoundKind.Highlight: return "FRONTEND_MENU_HIGHLIGHT_DOWN_UP";
                case MenuSoundKind.SliderUp: return "FRONTEND_MENU_SLIDER_UP";
                case MenuSoundKind.SliderDown: return "FRONTEND_MENU_SLIDER_DOWN";
                case MenuSoundKind.Select: return "FRONTEND_MENU_SELECT";
                case MenuSoundKind.Error: return "FRONTEND_MENU_ERROR";
                case MenuSoundKind.ToggleOn: return "FRONTEND_MENU_TOGGLE_ON";
                case MenuSoundKind.ToggleOff: return "FRONTEND_MENU_TOGGLE_OFF";
                // Back and any value not listed above map to the back sound.
                default: return "FRONTEND_MENU_BACK";
            }
        }

        // True if the sound went out. A kind that plays again within MinGapMs is dropped, so no loop can
        // carpet the engine's ids.
        public bool Play(MenuSoundKind kind, int now)
        {
            if (_off) return false;
            int index = (int)kind;
            // The unchecked subtraction keeps the gap right across a tick-counter wrap. With the
            // last play at 970 and now 1000, the gap of 30 is under 50, so the play is dropped and
            // _lastPlayed stays at 970; a play at 1030 then passes.
            if (_hasPlayed[index] && unchecked(now - _lastPlayed[index]) < MinGapMs)
            {
                Throttled++;
                return false;
            }
            _hasPlayed[index] = true;
            _lastPlayed[index] = now;

            int id = IdFor(kind);
            try
            {
                // Stopping the held id first lets a repeated kind restart its one sound rather
                // than need another id; fire-and-forget has nothing to stop.
                if (id != FireAndForget) _engine.Stop(id);
                _engine.Play(id, NameOf(kind));
            }
            catch (Exception ex)
            {
                _off = true;
                Log.Write("Menu sounds: off for this session, the game refused " + NameOf(kind) + ": " + ex.Message);
                return false;
            }

            Plays++;
            if (id == FireAndForget)
            {
                FireAndForgetPlays++;
            }
            else
            {
                // Only held ids are checked, since a fire-and-forget play has no id to ask about.
                _checkId = id;
                _checkAt = now;
            }
            // With logging on, the counts line appears at plays 100, 200 and so on.
            if (_logCounts && Plays % CountLogEvery == 0)
            {
                Log.Write("Menu sounds: " + Counts);
            }
            return true;
        }

        // HAS_SOUND_FINISHED asked shortly after the sound was started: a sound that has already
        // ended did not play. Only the last sound is checked; one log line once ten in a row ended at once.
        public void CheckStarted(int now)
        {
            if (_checkId == NoId || _off || _startCheckOff) return;
            int elapsed = unchecked(now - _checkAt);
            // A check made in the same tick as the play, or with the clock behind, stays pending
            // for a later call.
            if (elapsed <= 0) return;
            int id = _checkId;
            // Cleared before the window test, so each id is looked at once; an id more than 50 ms
            // old is dropped unchecked.
            _checkId = NoId;
            if (elapsed > SilentCheckMs) return;

            bool finished;
            try
            {
                finished = _engine.HasFinished(id);
            }
            catch (Exception ex)
            {
                _startCheckOff = true;
                Log.Write("Menu sounds: HAS_SOUND_FINISHED refused, no silence check: " + ex.Message);
                return;
            }
            if (!finished)
            {
                _silentRun = 0;
                return;
            }
            SilentStarts++;
            _silentRun++;
            // Equality logs once as the run reaches ten; longer runs stay quiet until a sound
            // still playing, or Reset, sets the run back to zero.
            if (_silentRun == SilentRunToLog)
            {
                Log.Write("Menu sounds: the last " + SilentRunToLog + " sounds had ended within " +
                          SilentCheckMs + " ms of starting, so the game isn't playing them. " + Counts);
            }
        }

        // Stop and release every slot still held.
        public int Reset(string why)
        {
            int held = 0;
            int stillPlaying = 0;
            for (int i = 0; i < KindCount; i++)
            {
                int id = _ids[i];
                // Clearing _hasPlayed lets the first play of each kind after a reset pass the
                // throttle.
                _hasPlayed[i] = false;
                if (id == NoId) continue;
                // The slot is emptied before the release is tried, so a slot whose release throws
                // is not tried again.
                _ids[i] = NoId;
                held++;
                try
                {
                    // If HasFinished throws, the error is ignored and that id is not counted as
                    // still playing.
                    if (!_engine.HasFinished(id)) stillPlaying++;
                }
                catch (Exception)
                {
                }
                try
                {
                    _engine.Stop(id);
                    _engine.Release(id);
                    // Released counts only when both Stop and Release return normally.
                    Released++;
                }
                catch (Exception ex)
                {
                    Log.Write("Menu sounds: slot " + id + " could not be released: " + ex.Message);
                }
            }
            // The id a check was waiting on is in the slots just released.
            _checkId = NoId;
            _silentRun = 0;
            // With nothing held there is no log line, and 0 is returned.
            if (held == 0) return 0;
            Log.Write("Menu sounds: " + why + ": " + held + " slot(s) held, " + stillPlaying +
                      " still playing, stopped and released. " + Counts);
            // Returns how many of the released ids had not finished.
            return stillPlaying;
        }

        /// <summary>
        /// Gives the kind's held id, or takes a new one from the engine and keeps it until Reset.
        /// If TakeId throws, id becomes FireAndForget (-1) and falls into the negative branch
        /// below, which returns it without a second log line. Nothing is stored in that case, so
        /// the next play of that kind asks the engine again.
        /// </summary>
        private int IdFor(MenuSoundKind kind)
        {
            int index = (int)kind;
            if (_ids[index] != NoId) return _ids[index];
            int id;
            try
            {
                id = _engine.TakeId();
            }
            catch (Exception ex)
            {
                id = FireAndForget;
                if (!_noFreeIdLogged)
                {
                    Log.Write("Menu sounds: GET_SOUND_ID refused, playing fire-and-forget: " + ex.Message);
                }
                _noFreeIdLogged = true;
            }
            // Any negative id from the engine is treated as no free slot.
            if (id < 0)
            {
                if (!_noFreeIdLogged)
                {
                    Log.Write("Menu sounds: the game has no free sound slot (GET_SOUND_ID gave " + id +
                              "), playing fire-and-forget. " + Counts);
                }
                _noFreeIdLogged = true;
                return FireAndForget;
            }
            _ids[index] = id;
            Taken++;
            return id;
        }
    }
}
