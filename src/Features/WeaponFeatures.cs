/*
 * Handles the player's weapons: one-shot menu actions to give, refill and remove weapons, and a
 * per-frame Tick for infinite ammo and keeping weapons through death or arrest. Weapons are looked
 * up by id from WeaponTable's list for the running episode. Keeping weapons works as a small state
 * machine: while alive, a snapshot of each held weapon and its ammo is taken every second; on
 * death or arrest snapshots stop; once the player is playing again and 1500 ms have passed, the
 * snapshot is given back once. SetKeepWeapons(false) and RemoveEvery clear that snapshot so it is
 * not restored later.
 */
using System;
using System.Collections.Generic;
using GTA;
using GTA.Native;
using JalraNix.IVVaultMenu.Config;
using JalraNix.IVVaultMenu.Core;
using JalraNix.IVVaultMenu.Localization;

namespace JalraNix.IVVaultMenu.Features
{
    /// <summary>
    /// Weapons, loadouts and keeping ammo full.
    /// </summary>
    internal sealed class WeaponFeatures
    {
        private const int SnapshotMs = 1000;
        private const int RestoreDelayMs = 1500;

        private readonly MenuSettings _settings;
        private readonly Toast _toast;
        private int _snapshotAt;
        private bool _down;
        private int _restoreAt;
        private readonly List<KeyValuePair<int, int>> _loadout = new List<KeyValuePair<int, int>>();

        public WeaponFeatures(MenuSettings settings, Toast toast)
        {
            _settings = settings;
            _toast = toast;
        }

        /// <summary>
        /// Maps the running episode to the weapon set used for lookups; any episode other than the
        /// two expansions uses the base game's set.
        /// </summary>
        public static WeaponEpisode CurrentEpisode()
        {
            switch (Game.CurrentEpisode)
            {
                case GameEpisode.TLAD:
                    return WeaponEpisode.Lost;
                case GameEpisode.TBOGT:
                    return WeaponEpisode.Tony;
                default:
                    return WeaponEpisode.IV;
            }
        }

        /// <summary>
        /// Infinite ammo only tops up when below the maximum and skips weapons that report no
        /// maximum, so it writes nothing on most frames.
        /// </summary>
        public void Tick(Ped me)
        {
            if (_settings.InfiniteAmmo)
            {
                global::GTA.value.Weapon weapon = ArmedWeapon(me);
                if (weapon != null)
                {
                    if (weapon.MaxAmmo > 0 && weapon.Ammo < weapon.MaxAmmo)
                    {
                        weapon.Ammo = weapon.MaxAmmo;
                    }
                    if (weapon.MaxAmmoInClip > 0 && weapon.AmmoInClip < weapon.MaxAmmoInClip)
                    {
                        weapon.AmmoInClip = weapon.MaxAmmoInClip;
                    }
                }
            }
            if (_settings.KeepWeapons)
            {
                KeepThroughDeath(me);
            }
        }

        /// <summary>
        /// Turning the option off drops the snapshot and the pending restore, so turning it back on
        /// cannot hand back a stale loadout.
        /// </summary>
        public void SetKeepWeapons(bool on)
        {
            if (on)
            {
                return;
            }
            _loadout.Clear();
            _down = false;
            _restoreAt = 0;
        }

        public void GiveLoadout(bool heavy)
        {
            Ped me = GameHelpers.PlayerPed();
            if (me == null)
            {
                return;
            }
            int[] picks = heavy ? WeaponTable.HeavyLoadout : WeaponTable.StandardLoadout;
            foreach (int id in picks)
            {
                // Each weapon is tried on its own so one failing id does not stop the rest of the
                // loadout.
                try
                {
                    // Heavy loadouts fill each weapon; standard ones give half of its maximum.
                    Give(me, id, heavy ? 1f : 0.5f);
                }
                catch (Exception ex)
                {
                    Log.Write("Loadout weapon " + id + " failed: " + ex.Message);
                }
            }
            _toast.Say(heavy ? "toast.loadout.heavy" : "toast.loadout.standard");
        }

        public void GiveAll()
        {
            Ped me = GameHelpers.PlayerPed();
            if (me == null)
            {
                return;
            }
            int given = 0;
            foreach (WeaponChoice choice in WeaponTable.For(CurrentEpisode()))
            {
                try
                {
                    Give(me, choice.Id, 1f);
                    given++;
                }
                catch (Exception ex)
                {
                    Log.Write("Giving " + choice.Key + " failed: " + ex.Message);
                }
            }
            _toast.Say("toast.weapons.all");
            Log.Write("Gave " + given + " weapons");
        }

        public void GiveOne(WeaponChoice weapon)
        {
            Ped me = GameHelpers.PlayerPed();
            if (me == null)
            {
                return;
            }
            Give(me, weapon.Id, 1f);
            _toast.Say("toast.weapon.given", Strings.T(weapon.Key));
        }

        public void RefillCurrent()
        {
            Ped me = GameHelpers.PlayerPed();
            if (me == null)
            {
                return;
            }
            global::GTA.value.Weapon weapon = ArmedWeapon(me);
            if (weapon == null)
            {
                _toast.Say("toast.noweapon");
                return;
            }
            Fill(weapon);
            _toast.Say("toast.maxammo");
        }

        public void RefillAll()
        {
            Ped me = GameHelpers.PlayerPed();
            if (me == null)
            {
                return;
            }
            int filled = 0;
            foreach (WeaponChoice choice in WeaponTable.For(CurrentEpisode()))
            {
                global::GTA.value.Weapon weapon = me.Weapons.FromType((global::GTA.Weapon)choice.Id);
                if (weapon != null && weapon.isPresent)
                {
                    Fill(weapon);
                    filled++;
                }
            }
            _toast.Say("toast.refill.all");
            Log.Write("Refilled " + filled + " weapons");
        }

        public void RemoveCurrent()
        {
            Ped me = GameHelpers.PlayerPed();
            if (me == null)
            {
                return;
            }
            global::GTA.value.Weapon weapon = ArmedWeapon(me);
            if (weapon == null)
            {
                _toast.Say("toast.noweapon");
                return;
            }
            weapon.Remove();
            _toast.Say("toast.weapon.removed");
        }

        public void RemoveEvery()
        {
            Ped me = GameHelpers.PlayerPed();
            if (me == null)
            {
                return;
            }
            me.Weapons.RemoveAll();
            // Dropping the snapshot stops a death within the next second from giving the removed
            // weapons back.
            _loadout.Clear();
            _toast.Say("toast.weapons.removed");
        }

        private void KeepThroughDeath(Ped me)
        {
            int now = Environment.TickCount;
            // Dead or no longer playing (arrested) both count as the loss
            if (me.isDead || !Game.LocalPlayer.isPlaying)
            {
                if (!_down)
                {
                    Log.Write("Keep weapons: death or arrest, " + _loadout.Count + " weapons noted");
                }
                _down = true;
                _restoreAt = 0;
                return;
            }
            // Give the loadout back once, after the game has done spawning or arresting
            if (_down)
            {
                if (_restoreAt == 0)
                {
                    _restoreAt = now + RestoreDelayMs;
                }
                // Waits until the 1500 ms have passed, counted by tick difference so wraparound
                // does not break it.
                if (now - _restoreAt < 0)
                {
                    return;
                }
                _down = false;
                Restore(me);
                return;
            }
            // Snapshots are taken at most once a second, and never while down, so the loadout from
            // before the death is what gets restored.
            if (now - _snapshotAt < SnapshotMs)
            {
                return;
            }
            _snapshotAt = now;
            _loadout.Clear();
            foreach (WeaponChoice choice in WeaponTable.For(CurrentEpisode()))
            {
                global::GTA.value.Weapon weapon = me.Weapons.FromType((global::GTA.Weapon)choice.Id);
                // Only present weapons with ammo are noted, as key weapon id and value ammo.
                if (weapon != null && weapon.isPresent && weapon.Ammo > 0)
                {
                    _loadout.Add(new KeyValuePair<int, int>(choice.Id, weapon.Ammo));
                }
            }
        }

        private void Restore(Ped me)
        {
            int back = 0;
            foreach (KeyValuePair<int, int> kept in _loadout)
            {
                try
                {
                    global::GTA.value.Weapon weapon = me.Weapons.FromType((global::GTA.Weapon)kept.Key);
                    // Restore only raises ammo, so a weapon already holding more than its noted
                    // count keeps it.
                    if (weapon.Ammo < kept.Value)
                    {
                        weapon.Ammo = kept.Value;
                    }
                    back++;
                }
                catch (Exception ex)
                {
                    Log.Write("Keep weapons: weapon " + kept.Key + " failed: " + ex.Message);
                }
            }
            if (back > 0)
            {
                _toast.Say("toast.weapons.kept");
            }
            Log.Write("Keep weapons: gave back " + back + " weapons");
        }

        /// <summary>
        /// Ensures the weapon is held with at least one round, then sets ammo to share of the
        /// maximum, raising only when that is more than held unless share is 1; with 200 of 300
        /// held, a 0.5 share gives 150 and leaves 200, while a 1 share sets 300.
        /// </summary>
        private static void Give(Ped me, int id, float share)
        {
            global::GTA.value.Weapon weapon = me.Weapons.FromType((global::GTA.Weapon)id);
            // Gives the weapon with at least 1 round, keeping what it already holds.
            weapon.Ammo = Math.Max(1, weapon.Ammo);
            int amount = Math.Max(1, (int)(weapon.MaxAmmo * share));
            if (amount > weapon.Ammo || share >= 1f)
            {
                weapon.Ammo = amount;
            }
        }

        private static void Fill(global::GTA.value.Weapon weapon)
        {
            if (weapon.MaxAmmo > 0)
            {
                weapon.Ammo = weapon.MaxAmmo;
            }
            if (weapon.MaxAmmoInClip > 0)
            {
                weapon.AmmoInClip = weapon.MaxAmmoInClip;
            }
        }

        /// <summary>
        /// Returns null when the player is unarmed or the weapon type is -1, so callers treat both
        /// as having no weapon.
        /// </summary>
        private static global::GTA.value.Weapon ArmedWeapon(Ped me)
        {
            global::GTA.value.Weapon weapon = me.Weapons.Current;
            if (weapon == null || weapon.Type == global::GTA.Weapon.Unarmed || (int)weapon.Type == -1)
            {
                return null;
            }
            return weapon;
        }
    }
}
