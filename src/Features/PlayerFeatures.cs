/*
 * Applies player toggles from MenuSettings to the player's ped. Tick runs every frame and keeps
 * god mode, regeneration, the endurance flags, sprint, no-ragdoll and fast run in force,
 * throttling regeneration and flags with Environment.TickCount timers, while the Set methods apply
 * a change at once and undo the effects that Tick only ever switches on. Natives that may fail are
 * wrapped so that a failure is logged, the matching Action is raised, and for drowning and
 * critical hits the native is not called again. Non-default engine changes are reported to
 * EngineState.Mark under "pedflags" and "movespeed".
 */
using System;
using GTA;
using GTA.Native;
using GTA.value;
using PedComponent = GTA.value.PedComponent;
using JalraNix.IVVaultMenu.Config;
using JalraNix.IVVaultMenu.Core;

namespace JalraNix.IVVaultMenu.Features
{
    /// <summary>
    /// Invincibility, health and armour regeneration, sprint, fun.
    /// </summary>
    internal sealed class PlayerFeatures
    {
        /// <summary>Normal run speed; other values come from RunSpeed.</summary>
        private const float NormalMoveSpeed = 1.0f;

        /// <summary>Fire/seatbelt/anti-carjack/drowning/critical-hit flags, re-applied this often.</summary>
        private const int FlagsMs = 1000;

        /// <summary>Regeneration amounts.</summary>
        private const int RegenPoints = 2;
        /// <summary>
        /// Together with RegenPoints this gives 2 points a second: health at 95 reads 97 one
        /// interval later, capped at FullHealth.
        /// </summary>
        private const int RegenMs = 1000;

        /// <summary>A forced ragdoll's length, afterwards the game recovers.</summary>
        private const int RagdollMs = 3000;

        private readonly MenuSettings _settings;
        private readonly Toast _toast;
        /// <summary>
        /// Shared engine bookkeeping; Mark records which kinds of engine change this class has
        /// made.
        /// </summary>
        private readonly EngineState _engine;

        /// <summary>
        /// Both timers start at 0, so the first due check usually passes at once; the check
        /// subtracts before comparing, which stays correct when TickCount wraps to negative.
        /// </summary>
        private int _flagsAt;
        private int _regenAt;

        /// <summary>Told when fast run is wanted while SET_CHAR_MOVE_ANIM_SPEED_MULTIPLIER cannot be called here.</summary>
        public Action FastRunUnsupported;

        /// <summary>Told when drowning work stops being available while no-drowning is on.</summary>
        public Action DrowningUnsupported;

        /// <summary>Told the same, for critical hits.</summary>
        public Action CriticalHitsUnsupported;

        /// <summary>
        /// Once a native fails its flag stays false, and ApplyFlags never calls that native again
        /// in this instance.
        /// </summary>
        private bool _drowningWorks = true;
        private bool _criticalWorks = true;

        public PlayerFeatures(MenuSettings settings, Toast toast, EngineState engine)
        {
            _settings = settings;
            _toast = toast;
            _engine = engine;
        }

        /// <summary>Called every game frame.</summary>
        public void Tick(Ped me)
        {
            // One timestamp per tick serves both throttled checks.
            int now = Environment.TickCount;

            if (_settings.GodMode)
            {
                // Reasserted every frame and health topped up, so damage taken between frames is
                // restored on the next one.
                me.Invincible = true;
                if (me.Health < GameHelpers.FullHealth)
                {
                    me.Health = GameHelpers.FullHealth;
                }
            }

            // The one timer covers both kinds of regeneration and only advances while at least one
            // of them is on.
            if ((_settings.HealthRegen || _settings.ArmorRegen) && now - _regenAt >= RegenMs)
            {
                _regenAt = now;
                if (!me.isDead)
                {
                    // Health above 0 is required, so a ped at 0 health is not brought back by
                    // regeneration.
                    if (_settings.HealthRegen && me.Health > 0 && me.Health < GameHelpers.FullHealth)
                    {
                        me.Health = Math.Min(GameHelpers.FullHealth, me.Health + RegenPoints);
                    }
                    if (_settings.ArmorRegen && me.Armor < GameHelpers.FullArmor)
                    {
                        me.Armor = Math.Min(GameHelpers.FullArmor, me.Armor + RegenPoints);
                    }
                }
            }

            // AnyFlagOn includes GodMode, so the proofs are also rewritten once a second while god
            // mode is on.
            if (AnyFlagOn && now - _flagsAt >= FlagsMs)
            {
                _flagsAt = now;
                ApplyFlags(me);
            }

            // Only the on state is written here; switching it off is done once by
            // SetUnlimitedSprint, and likewise SetNoRagdoll for ragdolls.
            if (_settings.UnlimitedSprint)
            {
                Game.LocalPlayer.NeverGetsTired = true;
            }
            if (_settings.NoRagdoll)
            {
                me.PreventRagdoll = true;
            }

            if (_settings.FastRun && !me.isInVehicle())
            {
                // The saved index is clamped before indexing Multipliers, so an out-of-range
                // setting cannot throw.
                SetMoveSpeed(me, RunSpeed.Multipliers[RunSpeed.Clamp(_settings.RunSpeed)]);
            }
        }

        public void SetGodMode(bool on)
        {
            Ped me = GameHelpers.PlayerPed();
            if (me == null)
            {
                return;
            }
            // ApplyProofs reads _settings.GodMode rather than on, so the setting must already hold
            // the new value for the proofs to follow.
            me.Invincible = on;
            ApplyProofs(me);
            if (on)
            {
                me.Health = GameHelpers.FullHealth;
            }
        }

        public void Heal()
        {
            Ped me = GameHelpers.PlayerPed();
            if (me == null)
            {
                return;
            }
            me.Health = GameHelpers.FullHealth;
            me.Armor = GameHelpers.FullArmor;
            _toast.Say("toast.healed");
        }

        /// <summary>Re-applies the endurance flags at once.</summary>
        public void ApplyFlagsNow(bool on)
        {
            Ped me = GameHelpers.PlayerPed();
            if (me != null)
            {
                // Applies the flags now instead of waiting up to FlagsMs; once every flag is off
                // Tick stops calling ApplyFlags, so this is what writes the off values.
                ApplyFlags(me);
            }
        }

        public void SetUnlimitedSprint(bool on)
        {
            if (!on)
            {
                Game.LocalPlayer.NeverGetsTired = false;
            }
        }

        public void SetNoRagdoll(bool on)
        {
            Ped me = GameHelpers.PlayerPed();
            if (!on && me != null)
            {
                me.PreventRagdoll = false;
            }
        }

        public void SetFastRun(bool on)
        {
            if (!on)
            {
                // Resets to the normal multiplier; SetMoveSpeed itself returns when there is no
                // player ped.
                SetMoveSpeed(GameHelpers.PlayerPed(), NormalMoveSpeed);
            }
        }

        public void SetRunSpeed(int index)
        {
            // Clamped before it is saved and before it indexes Labels.
            _settings.RunSpeed = RunSpeed.Clamp(index);
            _settings.Save();
            _toast.Say("toast.runspeed", RunSpeed.Labels[_settings.RunSpeed]);
        }

        public void RandomOutfit()
        {
            Ped me = GameHelpers.PlayerPed();
            if (me == null)
            {
                return;
            }
            me.RandomizeOutfit();
            _toast.Say("toast.outfit.random");
        }

        public void DefaultOutfit()
        {
            Ped me = GameHelpers.PlayerPed();
            if (me == null)
            {
                return;
            }
            PedComponentCollection parts = me.Skin.Component;
            foreach (PedComponent part in new PedComponent[] { parts.Head, parts.UpperBody, parts.LowerBody,
                parts.Hair, parts.Hand, parts.Feet, parts.Jacket, parts.Bags, parts.Face, parts.Teeth, parts[(GTA.PedComponent)3] })
            {
                // Each part is reset in its own try, so one failing part does not stop the
                // remaining ones.
                try
                {
                    part.SetToDefault();
                }
                catch (Exception ex)
                {
                    Log.Write("Default outfit: a part failed: " + ex.Message);
                }
            }
            _toast.Say("toast.outfit.default");
        }

        public void SetHelmet(bool on)
        {
            Ped me = GameHelpers.PlayerPed();
            if (me != null)
            {
                me.ForceHelmet(on);
            }
        }

        public void Kill()
        {
            Ped me = GameHelpers.PlayerPed();
            // Fun actions are refused while god mode is on, with a toast saying so.
            if (me == null || RefusedByGodMode())
            {
                return;
            }
            me.Die();
            Log.Write("Fun: player killed");
        }

        public void OneHealth()
        {
            Ped me = GameHelpers.PlayerPed();
            if (me == null || RefusedByGodMode())
            {
                return;
            }
            me.Armor = 0;
            me.Health = 1;
            _toast.Say("toast.fun.onehp");
        }

        public void Ragdoll()
        {
            Ped me = GameHelpers.PlayerPed();
            if (me == null || RefusedByGodMode())
            {
                return;
            }
            if (me.isInVehicle())
            {
                _toast.Say("toast.fun.vehicle");
                return;
            }
            // Tick sets PreventRagdoll every frame while NoRagdoll is on, so it is lifted here for
            // ForceRagdoll to act and set again on the next tick.
            if (_settings.NoRagdoll)
            {
                me.PreventRagdoll = false;
            }
            me.ForceRagdoll(RagdollMs, false);
        }

        private bool AnyFlagOn
        {
            get
            {
                return _settings.GodMode || _settings.FireProof || _settings.SeatBelt
                    || _settings.AntiCarjack || _settings.NoDrowning || _settings.NoCriticalHits;
            }
        }

        /// <summary>Refuses a fun action attempted while god mode is on and says so.</summary>
        private bool RefusedByGodMode()
        {
            if (!_settings.GodMode)
            {
                return false;
            }
            _toast.Say("toast.fun.god");
            return true;
        }

        private void ApplyFlags(Ped me)
        {
            ApplyProofs(me);
            // Both flags are the inverse of their toggle: SeatBelt on means no flying through the
            // windscreen.
            me.WillFlyThroughWindscreen = !_settings.SeatBelt;
            me.CanBeDraggedOutOfVehicle = !_settings.AntiCarjack;
            if (_drowningWorks)
            {
                // The native receives the inverse of NoDrowning, so the toggle on means the ped
                // does not drown.
                Try("SET_CHAR_DROWNS_IN_WATER", me, !_settings.NoDrowning, ref _drowningWorks, DrowningUnsupported);
            }
            if (_criticalWorks)
            {
                Try("SET_CHAR_SUFFERS_CRITICAL_HITS", me, !_settings.NoCriticalHits, ref _criticalWorks, CriticalHitsUnsupported);
            }
            // Only the other flags are marked here; god mode alone does not mark "pedflags".
            if (_settings.FireProof || _settings.SeatBelt || _settings.AntiCarjack
                || _settings.NoDrowning || _settings.NoCriticalHits)
            {
                _engine.Mark("pedflags");
            }
        }

        /// <summary>Invincible also flips the bullet/melee/explosion/fire proofs. Fire-proof programs the flame proofs on its own.</summary>
        private void ApplyProofs(Ped me)
        {
            bool god = _settings.GodMode;
            // The second argument is the only proof that FireProof turns on by itself; god mode
            // turns on all five.
            me.MakeProofTo(god, god || _settings.FireProof, god, god, god);
        }

        /// <summary>A native that fails does not stop the others: its toggle switches off and the rest keep working.</summary>
        private static void Try(string native, Ped me, bool value, ref bool works, Action unsupported)
        {
            try
            {
                Function.Call(native, me, value);
            }
            catch (Exception ex)
            {
                // Through the ref this clears the caller's flag, so its guard skips the native
                // from then on.
                works = false;
                Log.Write(native + " failed, its toggle is off: " + ex.Message);
                if (unsupported != null)
                {
                    unsupported();
                }
            }
        }

        /// <summary>Mild run speeding that works on foot; 1.0 means normal.</summary>
        private void SetMoveSpeed(Ped me, float multiplier)
        {
            if (me == null)
            {
                return;
            }
            try
            {
                // The normal multiplier is never marked, so a reset leaves no "movespeed" mark
                // behind.
                Core.Natives.SetMoveSpeed(me, multiplier);
                // The exact comparison holds for the NormalMoveSpeed passed on reset. Only non-normal
                // speeds are marked.
                if (multiplier != NormalMoveSpeed)
                {
                    _engine.Mark("movespeed");
                }
            }
            catch (Exception ex)
            {
                // No flag records this failure, so while FastRun stays on Tick calls the native
                // again each frame unless the callback changes the setting.
                Log.Write("SET_CHAR_MOVE_ANIM_SPEED_MULTIPLIER failed, fast run off: " + ex.Message);
                if (FastRunUnsupported != null)
                {
                    FastRunUnsupported();
                }
            }
        }
    }
}
