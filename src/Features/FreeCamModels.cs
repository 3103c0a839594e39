/*
 * Types for the free camera: the reason it was left, the movement and look input values, the host
 * calls that create the camera and hold the player, a landing result, and three time speeds.
 */
namespace JalraNix.IVVaultMenu.Features
{
    internal enum FreeCamExit
    {
        ToggledOff = 0,
        Teleport = 1,
        Death = 2,
        Arrest = 3,
        Cutscene = 4,
        PlayerGone = 5,
        TurnOffAll = 6,
        ScriptStopped = 7,
    }

    internal struct FreeCamInput
    {
        public float Forward;
        public float Right;
        public float Up;
        public float TurnRight;
        public float LookUp;
        public bool Fast;
        public bool Slow;
    }

    internal interface IFreeCamHost
    {
        bool CreateCamera();
        void DestroyCamera();
        void SetPlayerHeld(bool held);
        void SetHudHidden(bool hidden);
    }

    internal enum Landing
    {
        Ok = 0,
        NoGround = 1,
        Blocked = 2,
    }

    /// <summary>
    /// Slow, Normal and Fast are 0, 1 and 2, the same span MenuSettings.Read accepts for TimeSpeed.
    /// </summary>
    internal enum TimeSpeed
    {
        Slow = 0,
        Normal = 1,
        Fast = 2,
    }
}
