// Part of the stand-in for the game and its script hook: the world (map, clock, weather, vehicles, peds) and blips.
using System;
using System.Collections.Generic;
using System.Linq;

namespace GTA
{
    // The map: |x|, |y| <= 3000; land (ground at 20) for x > -500, sea (surface 0, seabed -25) for x <= -500.
    public static class World
    {
        internal const float Land = 20f, Seabed = -25f, Edge = 3000f, Coast = -500f;
        static readonly List<Vehicle> Vehicles = new List<Vehicle>();
        internal static readonly List<Blip> Blips = new List<Blip>();
        static TimeSpan _time;

        static World() { Reset(); }

        internal static void Reset()
        {
            Vehicles.Clear();
            Blips.Clear();
            _time = new TimeSpan(12, 0, 0);
            DayTimeLocked = false;
            Weather = Weather.Sunny;
            CarDensity = PedDensity = ParkedCarDensity = 1f;
            GravityEnabled = true;
            CreateVehicle(new Model("ADMIRAL"), new Vector3(110f, 200f, 20.5f)).Heading = 90f;
            CreateVehicle(new Model("BANSHEE"), new Vector3(60f, 260f, 20.5f));
        }

        internal static bool OnMap(float x, float y) { return Math.Abs(x) <= Edge && Math.Abs(y) <= Edge; }
        internal static bool IsSea(float x) { return x <= Coast; }
        internal static float Wrap(float heading) { heading %= 360f; return heading < 0f ? heading + 360f : heading; }

        // A point given in an entity's own frame (x right, y forward, z up) in world terms.
        internal static Vector3 Offset(Vector3 at, float heading, Vector3 offset)
        {
            Vector3 f = Game.HeadingToDirection(heading);
            return new Vector3(at.X + f.Y * offset.X + f.X * offset.Y, at.Y - f.X * offset.X + f.Y * offset.Y, at.Z + offset.Z);
        }

        public static TimeSpan CurrentDayTime { get { return _time; } set { _time = value; } }
        public static bool DayTimeLocked { get; private set; }
        public static void LockDayTime(TimeSpan time) { _time = time; DayTimeLocked = true; }
        public static void UnlockDayTime() { DayTimeLocked = false; }
        public static Weather Weather { get; set; }
        public static float CarDensity { get; set; }
        public static float PedDensity { get; set; }
        public static float ParkedCarDensity { get; set; }
        public static bool GravityEnabled { get; set; }
        public static int FiresPutOut { get; private set; }

        /// <summary>
        /// This only counts the calls. Unlike the game, where fires inside the radius go out,
        /// nothing here is burning and so nothing is put out.
        /// </summary>
        public static void ExtinguishFire(Vector3 position, float radius) { FiresPutOut++; }

        /// <summary>
        /// Heights come from the two fixed levels of this map, not from the game's collision. A
        /// point off the map, or at or below the surface, gives 0.
        /// </summary>
        public static float GetGroundZ(Vector3 position, GroundType type)
        {
            if (!OnMap(position.X, position.Y)) return 0f;
            float surface = IsSea(position.X) ? Seabed : Land;
            return surface < position.Z ? surface : 0f;
        }

        // The water surface at (x, y), or null off the sea.
        internal static float? WaterHeight(float x, float y) { return OnMap(x, y) && IsSea(x) ? 0f : (float?)null; }

        public static IEnumerable<Vehicle> AllVehicles { get { Vehicles.RemoveAll(v => !v.Exists()); return Vehicles.ToArray(); } }

        public static Vehicle CreateVehicle(Model model, Vector3 position)
        {
            if (model == null || !model.isVehicle) return null;
            var vehicle = new Vehicle(model, position);
            Vehicles.Add(vehicle);
            return vehicle;
        }

        public static Vehicle[] GetVehicles(Vector3 position, float radius)
        {
            return AllVehicles.Where(v => v.Position.DistanceTo(position) <= radius).ToArray();
        }

        public static Vehicle[] GetVehicles(Vector3 position, float radius, Model model)
        {
            return GetVehicles(position, radius).Where(v => v.Model == model).ToArray();
        }

        public static Ped[] GetPeds(Vector3 position, float radius)
        {
            // Unlike the game, which returns every ped within the radius, this can only ever
            // return the player's character.
            Ped me = Game.LocalPlayer.Character;
            return me.Exists() && me.Position.DistanceTo(position) <= radius ? new[] { me } : new Ped[0];
        }
    }

    public sealed class Blip
    {
        bool _exists = true;

        Blip(Vector3 position, BlipType type, BlipIcon icon, BlipColor color) { Position = position; Type = type; Icon = icon; Color = color; }

        // Puts a blip on the map (the waypoint, or an objective a test lays down).
        public static Blip Create(Vector3 position, BlipType type, BlipIcon icon, BlipColor color)
        {
            var blip = new Blip(position, type, icon, color);
            World.Blips.Add(blip);
            return blip;
        }

        public Vector3 Position { get; private set; }
        public BlipType Type { get; private set; }
        public BlipIcon Icon { get; private set; }
        public BlipColor Color { get; private set; }
        public bool Exists() { return _exists; }
        public void Delete() { _exists = false; World.Blips.Remove(this); }

        public static Blip[] GetAllBlipsOfType(BlipType type) { return World.Blips.Where(b => b.Type == type).ToArray(); }
    }
}
