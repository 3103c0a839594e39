/*
 * Works out the minute of the day the game clock should be forced to on each tick. A hold starts
 * from the game's own minute, then moves on by the real milliseconds elapsed divided by the
 * current rate, wrapping at 1440. It stays put when frozen, and in real-time mode it jumps
 * straight to RealMinutes. Callers set the public flags, call Tick with a millisecond timestamp,
 * and force the clock only when Tick returns true.
 */
namespace JalraNix.IVVaultMenu.Features {
    // How a hold on the clock moves: at a normal, slow or fast rate, in timelapse,
    // on the real time, or frozen.
    internal sealed class ClockRules {
        /// <summary>
        /// Real milliseconds per game minute; slow is 8000 and fast is 200, so fast runs ten times
        /// quicker than normal.
        /// </summary>
        public const float NormalMsPerMinute = 2000f;

        const float SlowMsPerMinute = NormalMsPerMinute * 4f;
        const float FastMsPerMinute = NormalMsPerMinute / 10f;
        const float MinutesPerDay = 1440f;

        public static readonly int[] TimelapseFactors = { 2, 5, 10 };

        public TimeSpeed Speed = TimeSpeed.Normal;
        public bool Frozen;
        public bool RealTime;
        public int RealMinutes;
        public bool Timelapse;
        public int TimelapseIndex;

        public bool Holding { get; private set; }
        public bool Active { get { return Frozen || Speed != TimeSpeed.Normal || Timelapse || RealTime; } }

        public static int ClampTimelapse(int index) {
            return index >= 0 && index < TimelapseFactors.Length ? index : 0;
        }

        float CurrentMsPerMinute {
            get {
                if (Timelapse) {
                    // Timelapse takes precedence over Speed: factor 5 gives 2000 / 5 = 400 ms per
                    // minute.
                    return NormalMsPerMinute / TimelapseFactors[ClampTimelapse(TimelapseIndex)];
                }
                return MsPerMinute(Speed);
            }
        }

        public static float MsPerMinute(TimeSpeed speed) {
            switch (speed) {
                case TimeSpeed.Slow: return SlowMsPerMinute;
                case TimeSpeed.Fast: return FastMsPerMinute;
                default: return NormalMsPerMinute;
            }
        }

        float _minutes;
        int _last;

        // Returns false when nothing is held; otherwise gives the minute of the day to force.
        public bool Tick(int now, int gameMinutes, out int forced) {
            forced = 0;
            // Clearing Holding makes the next active Tick re-anchor on the game's minute instead
            // of carrying on from a stale value.
            if (!Active) { Holding = false; return false; }
            if (RealTime) {
                Holding = true;
                _minutes = Wrap(RealMinutes);
                _last = now;
                forced = (int)_minutes;
                return true;
            }
            if (!Holding) {
                // starting a hold from the game's current minute
                Holding = true;
                _minutes = Wrap(gameMinutes);
                _last = now;
            }
            else {
                int delta = now - _last;
                _last = now;
                // A timestamp that goes backwards adds no time rather than rewinding the clock.
                if (delta < 0) { delta = 0; }
                if (!Frozen) {
                    // Fractions build up in the float: 1000 ms at the normal rate adds 0.5 minute,
                    // so the forced minute rises on every second such tick.
                    _minutes = Wrap(_minutes + delta / CurrentMsPerMinute);
                }
            }
            forced = (int)_minutes;
            return true;
        }

        // re-anchors the hold to the minute the game already has
        public void SyncTo(int gameMinutes) {
            _minutes = Wrap(gameMinutes);
        }

        /// <summary>
        /// RealMinutes and TimelapseIndex survive a reset; only the modes that make Active true are
        /// switched off.
        /// </summary>
        public void Reset() {
            Frozen = false;
            Speed = TimeSpeed.Normal;
            Timelapse = false;
            RealTime = false;
            Holding = false;
        }

        static float Wrap(float value) {
            // Example: -30 % 1440 is -30, which is shifted to 1410; 1500 wraps to 60.
            value %= MinutesPerDay;
            return value < 0f ? value + MinutesPerDay : value;
        }
    }
}
