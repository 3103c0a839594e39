// Part of the stand-in for the game and its script hook: the player, peds, their clothing and weapons.
using System;
using System.Collections.Generic;

namespace GTA
{
    public sealed class Player
    {
        internal Player() { Character = new Ped(new Vector3(100f, 200f, 21f)); }

        public Ped Character { get; private set; }
        public int Money { get; set; } = 1000;
        public bool CanControlCharacter { get; set; } = true;
        public bool IgnoredByEveryone { get; set; }
        public bool NeverGetsTired { get; set; }
        public Vehicle LastVehicle { get; internal set; }
        public bool isOnMission { get; set; }
        public bool isPlaying { get; set; } = true;

        // What the wanted natives change: the level, the pending level of ALTER_WANTED_LEVEL, the maximum,
        // and the flags SET_POLICE_IGNORE_PLAYER and SET_WANTED_MULTIPLIER leave.
        public int WantedLevel { get; set; }
        public int PendingWantedLevel { get; set; }
        public int MaxWantedLevel { get; set; } = 6;
        public bool PoliceIgnore { get; set; }
        public float WantedMultiplier { get; set; } = 1f;
    }

    public sealed class Ped
    {
        static int _nextHandle = 1;
        bool _exists = true;
        Vector3 _position;
        float _heading;
        Vehicle _vehicle;

        internal Ped(Vector3 position)
        {
            Handle = _nextHandle++;
            _position = position;
            Model = new Model("PLAYER");
            Skin = new value.PedSkin();
            Weapons = new value.WeaponCollection();
        }

        public int Handle { get; private set; }
        public Model Model { get; private set; }
        public value.PedSkin Skin { get; private set; }
        public value.WeaponCollection Weapons { get; private set; }

        public int Health { get; set; } = 200;
        public int Armor { get; set; }
        public bool isDead { get { return Health <= 0; } }
        public bool Invincible { get; set; }
        public bool FreezePosition { get; set; }
        public bool PreventRagdoll { get; set; }
        public bool WillFlyThroughWindscreen { get; set; } = true;
        public bool CanBeDraggedOutOfVehicle { get; set; } = true;
        public bool CanBeKnockedOffBike { get; set; } = true;
        public bool isOnFire { get; set; }
        // The interior GET_INTERIOR_FROM_CHAR reports: 0 outdoors.
        public int Interior { get; set; }
        public bool isRequiredForMission { get; set; }
        public bool HelmetForced { get; private set; }
        public int RagdollMs { get; private set; }
        // Bullets, fire, explosions, collisions, melee, as last given to MakeProofTo.
        public bool[] Proofs { get; private set; } = new bool[5];
        // Set by the SET_CHAR_* natives.
        public bool DrownsInWater { get; internal set; } = true;
        public bool SuffersCriticalHits { get; internal set; } = true;
        public float MoveSpeed { get; internal set; } = 1f;

        // In a vehicle the ped is where the vehicle is; moving the ped takes it out of the vehicle.
        public Vector3 Position
        {
            get { return _vehicle != null ? _vehicle.Position : _position; }
            set { LeaveVehicle(value); }
        }

        public float Heading
        {
            get { return _vehicle != null ? _vehicle.Heading : _heading; }
            set { _heading = World.Wrap(value); }
        }

        public Vehicle CurrentVehicle { get { return _vehicle; } }
        public bool isInVehicle() { return _vehicle != null; }
        public bool isInVehicle(Vehicle vehicle) { return _vehicle != null && _vehicle == vehicle; }

        public void WarpIntoVehicle(Vehicle vehicle, VehicleSeat seat)
        {
            if (vehicle == null || !vehicle.Exists() || !vehicle.isSeatFree(seat) && vehicle.GetPedOnSeat(seat) != this) return;
            if (_vehicle != null) LeaveVehicle(_position);
            vehicle.Seat(seat, this);
            _vehicle = vehicle;
            if (Game.LocalPlayer.Character == this) Game.LocalPlayer.LastVehicle = vehicle;
        }

        internal void LeaveVehicle(Vector3 at)
        {
            if (_vehicle != null) { _heading = _vehicle.Heading; _vehicle.Seat(_vehicle.SeatOf(this), null); }
            _vehicle = null;
            _position = at;
        }

        public Vector3 GetOffsetPosition(Vector3 offset) { return World.Offset(Position, Heading, offset); }
        public bool Exists() { return _exists; }
        public void Delete() { LeaveVehicle(Position); _exists = false; }
        /// <summary>
        /// Only sets Health to 0, which turns isDead true; the game kills the ped.
        /// </summary>
        public void Die() { Health = 0; }
        /// <summary>
        /// Only records the flag; no helmet is put on, unlike in the game.
        /// </summary>
        public void ForceHelmet(bool on) { HelmetForced = on; }
        /// <summary>
        /// Only records the time; the ped does not ragdoll and tasks is ignored, unlike the game.
        /// </summary>
        public void ForceRagdoll(int ms, bool tasks) { RagdollMs = ms; }
        /// <summary>
        /// Only stores the flags in Proofs; the game makes the ped proof against these kinds of
        /// damage.
        /// </summary>
        public void MakeProofTo(bool bullets, bool fire, bool explosions, bool collisions, bool melee) { Proofs = new[] { bullets, fire, explosions, collisions, melee }; }

        /// <summary>
        /// Steps each component to its next drawable and texture, wrapping to 0, so the result is
        /// the same each time, unlike the game's random outfit; e.g. a component with 3 drawables
        /// on drawable 2, texture 2 goes to (2+1)%3 = 0 and (2+1)%3 = 0.
        /// </summary>
        public void RandomizeOutfit()
        {
            foreach (value.PedComponent part in Skin.Component.All)
                part.Change((part.ModelIndex + 1) % part.AvailableModels, (part.TextureIndex + 1) % value.PedComponent.Textures);
        }

        public static bool operator ==(Ped a, Ped b) { return ReferenceEquals(a, b) || (a is object && b is object && a.Handle == b.Handle); }
        public static bool operator !=(Ped a, Ped b) { return !(a == b); }
        public override bool Equals(object obj) { return obj is Ped p && p.Handle == Handle; }
        public override int GetHashCode() { return Handle; }
    }
}

namespace GTA.value
{
    public sealed class PedSkin
    {
        // How many props each slot takes: hats 0..2, glasses 0..1.
        static readonly int[] PropCounts = { 3, 2 };
        readonly int[] _props = { -1, -1 };

        internal PedSkin() { Component = new PedComponentCollection(); }

        public PedComponentCollection Component { get; private set; }
        public int GetPropIndex(PedProp prop) { return _props[(int)prop]; }
        // A prop the slot does not take leaves the slot as it was.
        public void SetPropIndex(PedProp prop, int index) { if (index >= 0 && index < PropCounts[(int)prop]) _props[(int)prop] = index; }
        internal void ClearProps() { _props[0] = _props[1] = -1; }
    }

    public sealed class PedComponentCollection
    {
        // Drawables per component (GTA.PedComponent order); a component with 1 has one fixed look.
        static readonly int[] Counts = { 2, 4, 3, 1, 2, 3, 2, 3, 1, 1, 2 };
        internal readonly PedComponent[] All = new PedComponent[Counts.Length];

        internal PedComponentCollection() { for (int i = 0; i < All.Length; i++) All[i] = new PedComponent(Counts[i]); }

        public PedComponent this[GTA.PedComponent component] { get { return All[(int)component]; } }
        public PedComponent Head { get { return this[GTA.PedComponent.Head]; } }
        public PedComponent UpperBody { get { return this[GTA.PedComponent.UpperBody]; } }
        public PedComponent LowerBody { get { return this[GTA.PedComponent.LowerBody]; } }
        public PedComponent Hand { get { return this[GTA.PedComponent.Hand]; } }
        public PedComponent Feet { get { return this[GTA.PedComponent.Feet]; } }
        public PedComponent Jacket { get { return this[GTA.PedComponent.Jacket]; } }
        public PedComponent Hair { get { return this[GTA.PedComponent.Hair]; } }
        public PedComponent Bags { get { return this[GTA.PedComponent.Bags]; } }
        public PedComponent Teeth { get { return this[GTA.PedComponent.Teeth]; } }
        public PedComponent Face { get { return this[GTA.PedComponent.Face]; } }
    }

    public sealed class PedComponent
    {
        // Textures per drawable, the same for every drawable (GET_NUMBER_OF_CHAR_TEXTURE_VARIATIONS gives it too).
        internal const int Textures = 3;

        internal PedComponent(int models) { AvailableModels = models; }

        public int AvailableModels { get; private set; }
        public int ModelIndex { get; private set; }
        public int TextureIndex { get; private set; }
        public bool isValid(int model, int texture) { return model >= 0 && model < AvailableModels && texture >= 0 && texture < Textures; }
        public void Change(int model, int texture) { if (isValid(model, texture)) { ModelIndex = model; TextureIndex = texture; } }
        public void SetToDefault() { ModelIndex = 0; TextureIndex = 0; }
    }

    public sealed class WeaponCollection
    {
        internal readonly Dictionary<GTA.Weapon, int> Ammo = new Dictionary<GTA.Weapon, int>();
        internal readonly Dictionary<GTA.Weapon, int> Clip = new Dictionary<GTA.Weapon, int>();
        internal GTA.Weapon CurrentType = GTA.Weapon.Pistol;

        internal WeaponCollection()
        {
            Ammo[GTA.Weapon.Unarmed] = 0;
            Ammo[GTA.Weapon.Pistol] = 60;
            Clip[GTA.Weapon.Pistol] = 17;
        }

        public Weapon Current { get { return new Weapon(this, CurrentType); } }
        public Weapon FromType(GTA.Weapon type) { return new Weapon(this, type); }
        public void Select(GTA.Weapon type) { if (Ammo.ContainsKey(type)) CurrentType = type; }

        public void RemoveAll()
        {
            Ammo.Clear();
            Clip.Clear();
            Ammo[GTA.Weapon.Unarmed] = 0;
            CurrentType = GTA.Weapon.Unarmed;
        }
    }

    // A view of one weapon type in a ped's collection; setting ammo gives the weapon.
    public sealed class Weapon
    {
        readonly WeaponCollection _owner;

        internal Weapon(WeaponCollection owner, GTA.Weapon type) { _owner = owner; Type = type; }

        public GTA.Weapon Type { get; private set; }
        public bool isPresent { get { return _owner.Ammo.ContainsKey(Type); } }
        bool Melee { get { int id = (int)Type; return id <= 3 || id == 24 || id == 41; } }
        bool Thrown { get { int id = (int)Type; return id == 4 || id == 5 || id == 28 || id == 36; } }
        /// <summary>
        /// The same caps for every weapon of a kind (melee 0 and 0, thrown 25 and 0, the rest 500
        /// and 30), where the game gives each weapon its own; the pistol here starts with a
        /// 17-round clip under a cap of 30.
        /// </summary>
        public int MaxAmmo { get { return Melee ? 0 : Thrown ? 25 : 500; } }
        public int MaxAmmoInClip { get { return Melee || Thrown ? 0 : 30; } }

        public int Ammo
        {
            get { int a; return _owner.Ammo.TryGetValue(Type, out a) ? a : 0; }
            set { _owner.Ammo[Type] = value; }
        }

        public int AmmoInClip
        {
            get { int a; return _owner.Clip.TryGetValue(Type, out a) ? a : 0; }
            set { if (isPresent) _owner.Clip[Type] = value; }
        }

        public void Remove()
        {
            if (Type == GTA.Weapon.Unarmed) return;
            _owner.Ammo.Remove(Type);
            _owner.Clip.Remove(Type);
            if (_owner.CurrentType == Type) _owner.CurrentType = GTA.Weapon.Unarmed;
        }
    }
}
