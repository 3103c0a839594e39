/*
 * Exercises the player menus through a Session and checks the character's properties and the
 * on-screen text after each step. It covers health and god mode, protection and ability toggles,
 * and outfit editing. Toggles are flipped with Choose, or with Select followed by Enter. Slider
 * and list rows are moved with Left and Right. Timed effects such as regeneration and god mode get
 * a Run wait before they are checked.
 */
using System.IO;
using GTA;
using Xunit;

namespace IVVaultMenu.Tests
{
    /// <summary>Jobs 8 and 9: player cheats and appearance.</summary>
    public class PlayerTests
    {
        /// <summary>
        /// The getter fetches the local player's character on every access.
        /// </summary>
        private static Ped Me { get { return Game.LocalPlayer.Character; } }

        [Fact]
        public void HealthCheatsHealRegenerateAndGodModeRefusesTheFunButtons()
        {
            var session = new Session();
            // Open walks into Player, then Fun, and accepts One health point, which sets health to
            // 1.
            session.Open("Player", "Fun", "One health point");
            Assert.Equal(1, Me.Health);
            Assert.Contains("One health point left", session.Screen);

            session.Press("Back");
            session.Choose("Health");
            session.Choose("Full health and armor");
            Assert.Equal(100, Me.Health);
            Assert.Equal(100, Me.Armor);
            Assert.Contains("Health and armor restored", session.Screen);

            // With both kinds of regeneration on, health and armor set to 50 must rise within 1.5
            // s but never pass 100.
            session.Choose("Health regeneration");
            session.Choose("Armor regeneration");
            Me.Health = 50;
            Me.Armor = 50;
            session.Run("wait 1500");
            Assert.InRange(Me.Health, 51, 100);
            Assert.InRange(Me.Armor, 51, 100);

            // God mode sets invincibility and all five proofs, and it brings health from 40 back
            // to 100 within 150 ms.
            session.Select("God mode");
            session.Press("Enter");
            Assert.True(Me.Invincible);
            Assert.Equal(new[] { true, true, true, true, true }, Me.Proofs);
            Me.Health = 40;
            session.Run("wait 150");
            Assert.Equal(100, Me.Health);
            session.Press("Back");
            session.Choose("Fun");
            // Die is refused while god mode is on, so health stays at 100.
            session.Choose("Die");
            Assert.Equal(100, Me.Health);
            Assert.Contains("Turn god mode off first", session.Screen);
        }

        [Fact]
        public void ProtectionAndAbilityTogglesSetThePlayersFlags()
        {
            var session = new Session();
            // The names after Protection are toggles in the same menu, chosen one after another.
            session.Open("Player", "Protection", "Fireproof", "No drowning", "No critical hits", "Seat belt", "No carjacking", "No ragdoll");
            session.Run("wait 150");
            // Fireproof sets only the second of the five proofs; each of the other toggles sets or
            // clears one character flag.
            Assert.Equal(new[] { false, true, false, false, false }, Me.Proofs);
            Assert.False(Me.DrownsInWater);
            Assert.False(Me.SuffersCriticalHits);
            Assert.False(Me.WillFlyThroughWindscreen);
            Assert.False(Me.CanBeDraggedOutOfVehicle);
            Assert.True(Me.PreventRagdoll);

            session.Press("Back");
            session.Choose("Abilities");
            session.Choose("Unlimited sprint");
            session.Choose("Fast run");
            session.Run("wait 150");
            Assert.True(Game.LocalPlayer.NeverGetsTired);
            // Fast run gives a speed factor of 1.5. One Right on Run speed makes it 2, which is
            // shown as ×2 and saved as RunSpeed=2.
            Assert.Equal(1.5f, Me.MoveSpeed);
            session.Select("Run speed");
            session.Press("Right");
            session.Run("wait 150");
            Assert.Equal(2f, Me.MoveSpeed);
            Assert.Contains("Run speed: ×2", session.Screen);
            Assert.Contains("RunSpeed=2", File.ReadAllText(Session.IniPath));
            // Choosing Fast run again turns it off, and the factor falls back to 1.
            session.Choose("Fast run");
            Assert.Equal(1f, Me.MoveSpeed);

            session.Press("Back");
            session.Choose("Fun");
            session.Choose("Fall over");
            // Fall over puts the character into a ragdoll for 3,000 ms.
            Assert.Equal(3000, Me.RagdollMs);
        }

        [Fact]
        public void AppearanceChangesTheOutfitPerSlotAndResetsIt()
        {
            var session = new Session();
            var skin = Me.Skin;
            session.Open("Player", "Appearance", "Random outfit");
            // Random outfit is expected to put on upper-body style 1, and Default outfit brings
            // the style and the head texture back to 0.
            Assert.Equal(1, skin.Component.UpperBody.ModelIndex);
            Assert.Contains("Random outfit", session.Screen);
            session.Choose("Default outfit");
            Assert.Equal(0, skin.Component.UpperBody.ModelIndex);
            Assert.Equal(0, skin.Component.Head.TextureIndex);
            session.Choose("Wear a helmet");
            Assert.True(Me.HelmetForced);

            session.Choose("Clothing");
            session.Choose("Torso");
            session.Select("Style");
            // Right on Style moves the torso to style 1. Two Rights on Texture go 0 → 1 → 2, which
            // the screen shows one-based as 3 / 3.
            session.Press("Right");
            session.Select("Texture");
            session.Press("Right", "Right");
            Assert.Equal(1, skin.Component.UpperBody.ModelIndex);
            Assert.Equal(2, skin.Component.UpperBody.TextureIndex);
            Assert.Contains("Texture\n3 / 3", session.Screen);

            session.Press("Back");
            session.Choose("Accessories");
            session.Select("Texture");
            session.Press("Right");
            Assert.Equal(1, skin.Component[PedComponent.Accessories].TextureIndex);
            session.Press("Back");
            // Props start at −1, shown as None. Two Rights take the hat from −1 → 0 → 1, and one
            // Right takes the glasses to 0.
            session.Select("Hat");
            session.Press("Right", "Right");
            session.Select("Glasses");
            session.Press("Right");
            Assert.Equal(1, skin.GetPropIndex(PedProp.Hat));
            Assert.Equal(0, skin.GetPropIndex(PedProp.Glasses));
            // Up returns to Hat, and two Lefts bring it 1 → 0 → −1 while the glasses stay at 0.
            session.Press("Up", "Left", "Left");
            Assert.Equal(-1, skin.GetPropIndex(PedProp.Hat));
            Assert.Equal(0, skin.GetPropIndex(PedProp.Glasses));

            // Reset puts the clothes back to index 0 and removes the props, so the glasses row
            // reads None again.
            session.Choose("Reset to default outfit");
            Assert.Equal(0, skin.Component.UpperBody.ModelIndex);
            Assert.Equal(0, skin.Component[PedComponent.Accessories].TextureIndex);
            Assert.Equal(-1, skin.GetPropIndex(PedProp.Glasses));
            Assert.Contains("Glasses\nNone", session.Screen);
        }
    }
}
