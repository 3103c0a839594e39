// Part of the stand-in for the game and its script hook: models, with the small table of vehicles the stand-in knows.
using System;
using System.Collections.Generic;

namespace GTA
{
    public sealed class Model
    {
        internal enum Kind { Car, Bike, Boat, Helicopter, Plane, Train, Ped }

        internal sealed class Info
        {
            public string Name; public Kind Kind; public float Width, Length, Height;
        }

        static readonly Dictionary<int, Info> Table = new Dictionary<int, Info>();
        // Model hash -> Environment.TickCount of its REQUEST_MODEL.
        static readonly Dictionary<int, int> Requested = new Dictionary<int, int>();
        const int LoadMs = 200;

        static Model()
        {
            // Only these names are known; any other model is invalid here, with a null Name and
            // zero dimensions, even where the game has that model.
            Add(Kind.Car, 2.0f, 5.0f, 1.5f, "ADMIRAL", "BANSHEE", "INFERNUS", "SULTAN", "TAXI", "POLICE", "FBI");
            Add(Kind.Car, 2.5f, 6.4f, 2.8f, "AMBULANCE", "BOXVILLE", "MRTASTY");
            Add(Kind.Car, 2.8f, 9.5f, 3.4f, "FIRETRUK", "FLATBED", "BUS");
            Add(Kind.Car, 1.3f, 2.8f, 2.2f, "FORKLIFT");
            Add(Kind.Bike, 0.8f, 2.1f, 1.3f, "PCJ", "FAGGIO", "SANCHEZ", "BATI");
            Add(Kind.Helicopter, 3.0f, 13.0f, 3.8f, "MAVERICK", "ANNIHILATOR", "POLMAV", "BUZZARD");
            Add(Kind.Boat, 2.6f, 8.0f, 2.5f, "DINGHY", "JETMAX", "PREDATOR", "SQUALO");
            Add(Kind.Boat, 6.0f, 24.0f, 8.0f, "TUGA");
            Add(Kind.Train, 3.0f, 18.0f, 4.0f, "SUBWAY_LO");
            Add(Kind.Ped, 0.6f, 0.4f, 1.8f, "PLAYER");
        }

        static void Add(Kind kind, float width, float length, float height, params string[] names)
        {
            foreach (string name in names)
                Table[HashOf(name)] = new Info { Name = name, Kind = kind, Width = width, Length = length, Height = height };
        }

        // FNV-1a over the upper-cased name.
        internal static int HashOf(string name)
        {
            // The game hashes names with Jenkins one-at-a-time over the lower-cased name, so a
            // hash taken from the game does not match one made here.
            uint h = 2166136261;
            foreach (char c in (name ?? "").ToUpperInvariant()) { h ^= c; h *= 16777619; }
            return unchecked((int)h);
        }

        internal static void Reset() { Requested.Clear(); }
        internal static void Request(Model m) { if (!Requested.ContainsKey(m.Hash)) Requested[m.Hash] = Environment.TickCount; }
        internal static void Release(Model m) { Requested.Remove(m.Hash); }

        public Model(string name) { Hash = HashOf(name); }
        public Model(int hash) { Hash = hash; }

        public int Hash { get; private set; }
        internal Info Data { get { Info i; return Table.TryGetValue(Hash, out i) ? i : null; } }
        public string Name { get { return Data?.Name; } }

        public bool isValid { get { return Data != null; } }
        public bool isVehicle { get { return isValid && Data.Kind != Kind.Ped; } }
        public bool isBike { get { return Data?.Kind == Kind.Bike; } }
        public bool isBoat { get { return Data?.Kind == Kind.Boat; } }
        public bool isHelicopter { get { return Data?.Kind == Kind.Helicopter; } }
        public bool isPlane { get { return Data?.Kind == Kind.Plane; } }
        public bool isTrain { get { return Data?.Kind == Kind.Train; } }

        public bool isInMemory
        {
            // Counts as loaded 200 ms after the first REQUEST_MODEL, where the game's streaming
            // takes varying time.
            get { int at; return isValid && Requested.TryGetValue(Hash, out at) && Environment.TickCount - at >= LoadMs; }
        }

        public void GetDimensions(ref Vector3 min, ref Vector3 max)
        {
            Info i = Data;
            if (i == null) { min = max = new Vector3(); return; }
            min = new Vector3(-i.Width / 2f, -i.Length / 2f, -i.Height * 0.4f);
            max = new Vector3(i.Width / 2f, i.Length / 2f, i.Height * 0.6f);
        }

        public static bool operator ==(Model a, Model b) { return ReferenceEquals(a, b) || (a is object && b is object && a.Hash == b.Hash); }
        public static bool operator !=(Model a, Model b) { return !(a == b); }
        public override bool Equals(object obj) { return obj is Model m && m.Hash == Hash; }
        public override int GetHashCode() { return Hash; }
        public override string ToString() { return Name ?? Hash.ToString(); }
    }
}
