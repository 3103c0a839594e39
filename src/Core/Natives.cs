/*
 * Thin wrappers that call game natives by name through Function.Call. Only SetPauseMenuDisabled
 * and SetHudVisible catch exceptions and log them; the other wrappers let a failing call throw to
 * the caller.
 */
using System;
using GTA;
using GTA.Native;

namespace JalraNix.IVVaultMenu.Core
{
    internal static class Natives
    {
        public static void SetPauseMenuDisabled(bool disabled)
        {
            try
            {
                // The native takes an integer flag, so the bool is passed as 1 or 0.
                Function.Call("DISABLE_PAUSE_MENU", disabled ? 1 : 0);
            }
            catch (Exception ex)
            {
                Log.Write("DISABLE_PAUSE_MENU failed: " + ex.Message);
            }
        }

        public static bool IsPauseMenuActive()
        {
            return Function.Call<bool>("IS_PAUSE_MENU_ACTIVE");
        }

        public static bool IsScreenFadedOut()
        {
            return Function.Call<bool>("IS_SCREEN_FADED_OUT");
        }

        // Shows or hides the HUD and the radar together. Returns whether the calls reached the game.
        public static bool SetHudVisible(bool on)
        {
            try
            {
                // If DISPLAY_HUD throws, DISPLAY_RADAR is never called and false is returned.
                Function.Call("DISPLAY_HUD", on);
                Function.Call("DISPLAY_RADAR", on);
                return true;
            }
            catch (Exception ex)
            {
                Log.Write("DISPLAY_HUD failed: " + ex.Message);
                return false;
            }
        }

        public static void SetMoveSpeed(Ped ped, float multiplier)
        {
            Function.Call("SET_CHAR_MOVE_ANIM_SPEED_MULTIPLIER", ped, multiplier);
        }

        public static void WarpOutOfVehicle(Ped ped, float x, float y, float z)
        {
            Function.Call("WARP_CHAR_FROM_CAR_TO_COORD", ped, x, y, z);
        }

        public static void SetCollision(Vehicle vehicle, bool on)
        {
            Function.Call("SET_CAR_COLLISION", vehicle, on);
        }

        // A nonzero interior from GET_INTERIOR_FROM_CHAR means the ped is inside.
        public static bool IsIndoors(Ped ped)
        {
            // The pointer starts at 0 and the native writes the interior into it, so 0 is read
            // back when nothing is written.
            Pointer interior = (Pointer)0;
            Function.Call("GET_INTERIOR_FROM_CHAR", ped, interior);
            return (int)interior != 0;
        }
    }
}
