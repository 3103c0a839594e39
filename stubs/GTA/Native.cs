// Part of the stand-in for the game and its script hook: native calls, doing their work on the stand-in's state.
using System;
using System.Collections.Generic;

namespace GTA.Native
{
    public sealed class Parameter
    {
        internal readonly object Value;
        Parameter(object value) { Value = value; }

        public static implicit operator Parameter(int v) { return new Parameter(v); }
        public static implicit operator Parameter(float v) { return new Parameter(v); }
        public static implicit operator Parameter(bool v) { return new Parameter(v); }
        public static implicit operator Parameter(string v) { return new Parameter(v); }
        public static implicit operator Parameter(Player v) { return new Parameter(v); }
        public static implicit operator Parameter(Ped v) { return new Parameter(v); }
        public static implicit operator Parameter(Vehicle v) { return new Parameter(v); }
        public static implicit operator Parameter(Model v) { return new Parameter(v); }
        public static implicit operator Parameter(Pointer v) { return new Parameter(v); }
    }

    // A value a native writes back.
    public sealed class Pointer
    {
        public object Value { get; set; }

        public static explicit operator Pointer(int v) { return new Pointer { Value = v }; }
        public static explicit operator Pointer(float v) { return new Pointer { Value = v }; }
        public static explicit operator int(Pointer p) { return Convert.ToInt32(p.Value); }
        public static explicit operator float(Pointer p) { return Convert.ToSingle(p.Value); }
    }

    public static class Function
    {
        const int SoundMs = 300;
        static int _nextSound;
        // Sound id -> Environment.TickCount when it started playing (absent: not playing).
        static readonly Dictionary<int, int> Playing = new Dictionary<int, int>();

        internal static void Reset()
        {
            _nextSound = 1;
            Playing.Clear();
            Audio.Played.Clear();
        }

        public static void Call(string name, params Parameter[] args) { Run(name, args); }

        public static T Call<T>(string name, params Parameter[] args)
        {
            object result = Run(name, args);
            return result == null ? default(T) : (T)Convert.ChangeType(result, typeof(T));
        }

        static object Run(string name, Parameter[] a)
        {
            Player player = Game.LocalPlayer;
            switch (name)
            {
                // Passing true changes nothing here: only Camera.Activate makes a script camera
                // current, while the game switches rendering to the scripted cameras.
                case "ACTIVATE_SCRIPTED_CAMS":
                    if (I(a, 0) == 0) Game.ActiveCamera = null;
                    return null;
                case "ALTER_WANTED_LEVEL":
                    player.PendingWantedLevel = I(a, 1);
                    return null;
                case "APPLY_WANTED_LEVEL_CHANGE_NOW":
                    player.WantedLevel = Math.Max(0, Math.Min(player.PendingWantedLevel, player.MaxWantedLevel));
                    return null;
                case "CLEAR_WANTED_LEVEL":
                    player.WantedLevel = player.PendingWantedLevel = 0;
                    return null;
                case "STORE_WANTED_LEVEL":
                    Out(a, 1).Value = player.WantedLevel;
                    return null;
                case "SET_MAX_WANTED_LEVEL":
                    player.MaxWantedLevel = I(a, 0);
                    player.WantedLevel = Math.Min(player.WantedLevel, player.MaxWantedLevel);
                    return null;
                case "GET_MAX_WANTED_LEVEL":
                    Out(a, 0).Value = player.MaxWantedLevel;
                    return null;
                case "SET_WANTED_MULTIPLIER":
                    player.WantedMultiplier = F(a, 0);
                    return null;
                case "SET_POLICE_IGNORE_PLAYER":
                    player.PoliceIgnore = B(a, 1);
                    return null;

                case "CLEAR_ALL_CHAR_PROPS":
                    Arg<Ped>(a, 0).Skin.ClearProps();
                    return null;
                case "GET_NUMBER_OF_CHAR_TEXTURE_VARIATIONS":
                    return Arg<Ped>(a, 0).Skin.Component[(PedComponent)I(a, 1)].isValid(I(a, 2), 0) ? value.PedComponent.Textures : 0;
                case "GET_INTERIOR_FROM_CHAR":
                    Out(a, 1).Value = Arg<Ped>(a, 0).Interior;
                    return null;
                case "SET_CHAR_DROWNS_IN_WATER":
                    Arg<Ped>(a, 0).DrownsInWater = B(a, 1);
                    return null;
                case "SET_CHAR_SUFFERS_CRITICAL_HITS":
                    Arg<Ped>(a, 0).SuffersCriticalHits = B(a, 1);
                    return null;
                case "SET_CHAR_MOVE_ANIM_SPEED_MULTIPLIER":
                    Arg<Ped>(a, 0).MoveSpeed = F(a, 1);
                    return null;
                case "WARP_CHAR_FROM_CAR_TO_COORD":
                    Arg<Ped>(a, 0).LeaveVehicle(new Vector3(F(a, 1), F(a, 2), F(a, 3)));
                    return null;

                case "FORCE_CAR_LIGHTS":
                    Arg<Vehicle>(a, 0).LightsMode = I(a, 1);
                    return null;
                case "SET_CAR_COLLISION":
                    Arg<Vehicle>(a, 0).Collision = B(a, 1);
                    return null;
                case "REQUEST_MODEL":
                    Model.Request(Arg<Model>(a, 0));
                    return null;
                case "MARK_MODEL_AS_NO_LONGER_NEEDED":
                    Model.Release(Arg<Model>(a, 0));
                    return null;
                case "IS_AREA_OCCUPIED":
                    return AreaOccupied(F(a, 0), F(a, 1), F(a, 2), F(a, 3), F(a, 4), F(a, 5));

                case "GET_WATER_HEIGHT":
                    float? water = World.WaterHeight(F(a, 0), F(a, 1));
                    if (water.HasValue) Out(a, 3).Value = water.Value;
                    return water.HasValue;
                case "FORCE_WEATHER_NOW":
                    World.Weather = (Weather)I(a, 0);
                    return null;
                case "SET_PARKED_CAR_DENSITY_MULTIPLIER":
                    World.ParkedCarDensity = F(a, 0);
                    return null;

                case "DISPLAY_HUD":
                    Game.HudShown = B(a, 0);
                    return null;
                case "DISPLAY_RADAR":
                    Game.RadarShown = B(a, 0);
                    return null;
                case "DISABLE_PAUSE_MENU":
                    Game.PauseMenuDisabled = I(a, 0) != 0;
                    return null;
                // Always false here, while the game reports its actual pause, fade and phone
                // state.
                case "IS_PAUSE_MENU_ACTIVE":
                case "IS_SCREEN_FADED_OUT":
                case "IS_SCREEN_FADING":
                case "IS_MOBILE_PHONE_CALL_ONGOING":
                    return false;
                // Mouse movement always reads as zero here, unlike the game.
                case "GET_MOUSE_INPUT":
                    Out(a, 0).Value = 0;
                    Out(a, 1).Value = 0;
                    return null;

                case "GET_SOUND_ID":
                    return _nextSound++;
                case "PLAY_SOUND_FRONTEND":
                    Playing[I(a, 0)] = Environment.TickCount;
                    Audio.Played.Add(Arg<string>(a, 1));
                    return null;
                // A sound counts as finished 300 ms after PLAY_SOUND_FRONTEND whatever its real
                // length, and at once if it was never played or was stopped.
                case "HAS_SOUND_FINISHED":
                    int started;
                    return !Playing.TryGetValue(I(a, 0), out started) || Environment.TickCount - started >= SoundMs;
                case "STOP_SOUND":
                case "RELEASE_SOUND_ID":
                    Playing.Remove(I(a, 0));
                    return null;
            }
            // Any native not handled above throws here, while the script hook passes every name on
            // to the game.
            throw new InvalidOperationException("The stand-in does not know the native " + name);
        }

        // True when a vehicle with collision or the player stands in the box.
        static bool AreaOccupied(float x1, float y1, float z1, float x2, float y2, float z2)
        {
            Func<Vector3, bool> inside = p => p.X >= Math.Min(x1, x2) && p.X <= Math.Max(x1, x2)
                && p.Y >= Math.Min(y1, y2) && p.Y <= Math.Max(y1, y2) && p.Z >= Math.Min(z1, z2) && p.Z <= Math.Max(z1, z2);
            foreach (Vehicle v in World.AllVehicles) if (v.Collision && inside(v.Position)) return true;
            return inside(Game.LocalPlayer.Character.Position);
        }

        static T Arg<T>(Parameter[] a, int i)
        {
            if (a == null || i >= a.Length || !(a[i].Value is T)) throw new ArgumentException("argument " + i + " is not a " + typeof(T).Name);
            return (T)a[i].Value;
        }

        static int I(Parameter[] a, int i) { return Convert.ToInt32(Arg<object>(a, i)); }
        static float F(Parameter[] a, int i) { return Convert.ToSingle(Arg<object>(a, i)); }
        static bool B(Parameter[] a, int i) { return Arg<bool>(a, i); }
        static Pointer Out(Parameter[] a, int i) { return Arg<Pointer>(a, i); }
    }
}
