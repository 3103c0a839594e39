// Part of the stand-in for the game and its script hook: vehicles and their doors.
using System;
using System.Collections.Generic;

namespace GTA
{
    public sealed class Vehicle
    {
        /// <summary>
        /// Handles here count up from 1000 in creation order and are never reused, rather than
        /// being given out by the game.
        /// </summary>
        static int _nextHandle = 1000;
        readonly Dictionary<VehicleSeat, Ped> _seats = new Dictionary<VehicleSeat, Ped>();
        readonly Dictionary<VehicleDoor, value.VehicleDoor> _doors = new Dictionary<VehicleDoor, value.VehicleDoor>();
        Vector3 _rotation;
        bool _exists = true;

        internal Vehicle(Model model, Vector3 position)
        {
            Handle = _nextHandle++;
            Model = model;
            Position = position;
        }

        public int Handle { get; private set; }
        public Model Model { get; private set; }
        public Vector3 Position { get; set; }
        public Vector3 Rotation { get { return _rotation; } set { _rotation = value; _rotation.Z = World.Wrap(value.Z); } }
        public float Heading { get { return _rotation.Z; } set { _rotation.Z = World.Wrap(value); } }
        public Vector3 Velocity { get; set; }

        public float Speed
        {
            get { Vector3 v = Velocity; return (float)Math.Sqrt(v.X * v.X + v.Y * v.Y + v.Z * v.Z); }
            set { Vector3 f = Game.HeadingToDirection(Heading); Velocity = new Vector3(f.X * value, f.Y * value, 0f); }
        }

        public int Health { get; set; } = 1000;
        public float EngineHealth { get; set; } = 1000f;
        public float PetrolTankHealth { get; set; } = 1000f;
        public float Dirtyness { get; set; } = 5f;
        public bool isAlive { get { return _exists && Health > 0; } }

        public DoorLock DoorLock { get; set; }
        public ColorIndex Color { get; set; } = new ColorIndex(0);
        public ColorIndex FeatureColor1 { get; set; } = new ColorIndex(0);
        public bool EngineRunning { get; set; }
        public bool FreezePosition { get; set; }
        public bool HazardLightsOn { get; set; }
        public bool SirenActive { get; set; }
        public bool CanBeDamaged { get; set; } = true;
        public bool CanBeVisiblyDamaged { get; set; } = true;
        public bool CanTiresBurst { get; set; } = true;
        public bool isRequiredForMission { get; set; }
        public bool NeededByScript { get; private set; } = true;
        // Set by natives: FORCE_CAR_LIGHTS (0 default, 1 off, 2 on) and SET_CAR_COLLISION.
        public int LightsMode { get; internal set; }
        public bool Collision { get; internal set; } = true;
        // Bullets, fire, explosions, collisions, melee, as last given to MakeProofTo.
        public bool[] Proofs { get; private set; } = new bool[5];

        public bool Exists() { return _exists; }

        public void Delete()
        {
            foreach (Ped ped in new List<Ped>(_seats.Values)) ped.LeaveVehicle(Position);
            _exists = false;
        }

        public void NoLongerNeeded() { NeededByScript = false; }
        public void MakeProofTo(bool bullets, bool fire, bool explosions, bool collisions, bool melee) { Proofs = new[] { bullets, fire, explosions, collisions, melee }; }
        public void Repair() { Health = 1000; EngineHealth = 1000f; PetrolTankHealth = 1000f; }
        public void Wash() { Dirtyness = 0f; }

        public value.VehicleDoor Door(VehicleDoor door)
        {
            value.VehicleDoor d;
            if (!_doors.TryGetValue(door, out d)) _doors[door] = d = new value.VehicleDoor();
            return d;
        }

        public Vector3 GetOffsetPosition(Vector3 offset) { return World.Offset(Position, Heading, offset); }

        internal int SeatCount { get { return Model.isBike ? 2 : 4; } }

        public Ped GetPedOnSeat(VehicleSeat seat)
        {
            Ped p;
            return _seats.TryGetValue(seat, out p) ? p : null;
        }

        public bool isSeatFree(VehicleSeat seat) { return (int)seat >= -1 && (int)seat + 1 < SeatCount && GetPedOnSeat(seat) == null; }

        public VehicleSeat GetFreePassengerSeat()
        {
            for (int s = 0; s + 1 < SeatCount; s++)
                if (isSeatFree((VehicleSeat)s)) return (VehicleSeat)s;
            return VehicleSeat.None;
        }

        public void PassengersLeaveVehicle(bool immediately)
        {
            foreach (KeyValuePair<VehicleSeat, Ped> seat in new List<KeyValuePair<VehicleSeat, Ped>>(_seats))
                if (seat.Key != VehicleSeat.Driver) seat.Value.LeaveVehicle(GetOffsetPosition(new Vector3(-2f, 0f, 0.5f)));
        }

        // The surface below: ground + 0.5, the water surface for a boat over the sea, the seabed + 0.5 otherwise.
        public void PlaceOnGroundProperly()
        {
            Vector3 p = Position;
            // Off the map the vehicle is left where it is. On the map the height comes from the
            // fixed land and sea levels of World, not from the game's collision.
            if (!World.OnMap(p.X, p.Y)) return;
            float z = World.IsSea(p.X) ? (Model.isBoat ? 0f : World.Seabed + 0.5f) : World.Land + 0.5f;
            Position = new Vector3(p.X, p.Y, z);
            _rotation.X = _rotation.Y = 0f;
        }

        internal void Seat(VehicleSeat seat, Ped ped) { if (ped == null) _seats.Remove(seat); else _seats[seat] = ped; }
        internal VehicleSeat SeatOf(Ped ped)
        {
            foreach (KeyValuePair<VehicleSeat, Ped> s in _seats) if (s.Value == ped) return s.Key;
            return VehicleSeat.None;
        }

        public static bool operator ==(Vehicle a, Vehicle b) { return ReferenceEquals(a, b) || (a is object && b is object && a.Handle == b.Handle); }
        public static bool operator !=(Vehicle a, Vehicle b) { return !(a == b); }
        public override bool Equals(object obj) { return obj is Vehicle v && v.Handle == Handle; }
        public override int GetHashCode() { return Handle; }
        public override string ToString() { return Model + " at " + Position; }
    }
}

namespace GTA.value
{
    public sealed class VehicleDoor
    {
        public bool isOpen { get; private set; }
        public void Open() { isOpen = true; }
        public void Close() { isOpen = false; }
    }
}
