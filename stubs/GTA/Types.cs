// Part of the stand-in for the game and its script hook: small value types, enums and event arguments.
using System;
using System.Windows.Forms;

namespace GTA
{
    public struct Vector3
    {
        public float X;
        public float Y;
        public float Z;

        public Vector3(float x, float y, float z) { X = x; Y = y; Z = z; }

        public float DistanceTo(Vector3 other)
        {
            float dx = X - other.X, dy = Y - other.Y, dz = Z - other.Z;
            return (float)Math.Sqrt(dx * dx + dy * dy + dz * dz);
        }

        public override string ToString() { return X.ToString("0.##") + ", " + Y.ToString("0.##") + ", " + Z.ToString("0.##"); }
    }

    public enum BlipType { Car = 1, Char = 2, Object = 3, Coord = 4, Pickup = 6 }
    public enum BlipIcon { Misc_Destination, Misc_Destination1, Misc_Destination2, Misc_Objective, Misc_Objective1, Misc_Objective2, Misc_Waypoint }
    public enum BlipColor { White, Red, Green, Blue, Yellow, Orange }
    public enum DoorLock { None, LockOutPlayer, CannotBeTriedToOpen, ImpossibleToOpen }
    public enum FontEffect { None, Shadow }
    public enum FontScaling { Pixel, ScreenUnits, FontSize }
    public enum GameEpisode { GTAIV, TLAD, TBOGT }
    public enum GroundType { Highest }
    public enum PedComponent { Head = 0, UpperBody = 1, LowerBody = 2, Accessories = 3, Hand = 4, Feet = 5, Jacket = 6, Hair = 7, Bags = 8, Teeth = 9, Face = 10 }
    public enum PedProp { Hat = 0, Glasses = 1 }
    [Flags] public enum TextAlignment { Left = 0, Center = 1, Right = 2, VerticalCenter = 4, SingleLine = 8 }
    public enum VehicleDoor { LeftFront, RightFront, LeftRear, RightRear, Hood, Trunk }
    public enum VehicleSeat { None = -3, Driver = -1, RightFront = 0, LeftRear = 1, RightRear = 2 }
    // Named after the weapons of the mod's weapon table.
    public enum Weapon
    {
        Unarmed = 0, Bat = 1, Knife = 3, Grenade = 4, Molotov = 5, Pistol = 7, CombatPistol = 9, PumpShotgun = 10,
        CombatShotgun = 11, MicroSmg = 12, Smg = 13, AssaultRifle = 14, Carbine = 15, CombatSniper = 16, Sniper = 17,
        Rpg = 18, GrenadeLauncher = 21, AssaultShotgun = 22, PoolCue = 24, SawnOff = 26, Auto9mm = 27, PipeBomb = 28,
        Pistol44 = 29, ExplosiveShotgun = 30, AutoShotgun = 31, AssaultSmg = 32, GoldSmg = 33, AdvancedMg = 34,
        AdvancedSniper = 35, StickyBomb = 36, Parachute = 41
    }
    public enum Weather { ExtraSunny, Sunny, SunnyAndWindy, Cloudy, Raining, Drizzle, Foggy, ThunderStorm }

    // A vehicle paint by its number in the game's palette.
    public class ColorIndex
    {
        public ColorIndex(int index) { Index = index; }
        public int Index { get; private set; }
        public override bool Equals(object obj) { return obj is ColorIndex c && c.Index == Index; }
        public override int GetHashCode() { return Index; }

        public static ColorIndex Black { get { return new ColorIndex(0); } }
        public static ColorIndex FrostWhite { get { return new ColorIndex(1); } }
        public static ColorIndex SilverPoly { get { return new ColorIndex(7); } }
        public static ColorIndex GunMetalPoly { get { return new ColorIndex(16); } }
        public static ColorIndex VeryRed { get { return new ColorIndex(27); } }
        public static ColorIndex MellowBurgundy { get { return new ColorIndex(34); } }
        public static ColorIndex LammyOrange { get { return new ColorIndex(36); } }
        public static ColorIndex RaceYellowSolid { get { return new ColorIndex(89); } }
        public static ColorIndex Green { get { return new ColorIndex(50); } }
        public static ColorIndex DarkGreenPoly { get { return new ColorIndex(51); } }
        public static ColorIndex Blue { get { return new ColorIndex(62); } }
        public static ColorIndex MidnightBlue { get { return new ColorIndex(61); } }
        public static ColorIndex SurfBlue { get { return new ColorIndex(68); } }
        public static ColorIndex TempleCurtainPurple { get { return new ColorIndex(71); } }
        public static ColorIndex BistonBrownPoly { get { return new ColorIndex(94); } }
        public static ColorIndex AntelopeBeige { get { return new ColorIndex(99); } }
    }

    public delegate void KeyEventHandler(object sender, KeyEventArgs e);
    public delegate void GraphicsEventHandler(object sender, GraphicsEventArgs e);

    public class KeyEventArgs : EventArgs
    {
        public KeyEventArgs(Keys keyData)
        {
            Key = keyData & Keys.KeyCode;
            Control = (keyData & Keys.Control) != 0;
            Shift = (keyData & Keys.Shift) != 0;
            Alt = (keyData & Keys.Alt) != 0;
        }

        public Keys Key { get; private set; }
        public bool Control { get; private set; }
        public bool Shift { get; private set; }
        public bool Alt { get; private set; }
    }

    public class GraphicsEventArgs : EventArgs
    {
        public GraphicsEventArgs(Graphics graphics) { Graphics = graphics; }
        public Graphics Graphics { get; private set; }
    }
}
