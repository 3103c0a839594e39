/*
 * Drives the combat menus through a fresh Session per test and checks the resulting weapon, police
 * and money state along with the text on screen. Open reaches a menu by its row names. Choose
 * accepts a row, Select only moves onto it, and Press sends raw keys to the open menu, so each
 * step acts wherever the previous one left the selection. Run feeds waits and typed text, which
 * gives per-frame loops time to act before the next check. Money amounts and settings are also
 * read back from the ini file at Session.IniPath.
 */
using System.IO;
using GTA;
using Xunit;
using W = GTA.Weapon;

namespace IVVaultMenu.Tests
{
    /// <summary>Jobs 10-12: weapons, police, money.</summary>
    public class CombatTests
    {
        /// <summary>
        /// The getter calls Game.LocalPlayer on every access instead of keeping a copy, so each
        /// check reads the player as it is at that moment.
        /// </summary>
        private static Player Player { get { return Game.LocalPlayer; } }

        /// <summary>
        /// Looks up a weapon on the current character by type. The tests read Ammo, AmmoInClip and
        /// isPresent from the result and also write Ammo through it.
        /// </summary>
        private static GTA.value.Weapon Gun(W type) { return Player.Character.Weapons.FromType(type); }

        [Fact]
        public void LoadoutsGiveHalfOrFullAmmoAndSingleWeaponsComeByCategory()
        {
            var session = new Session();
            session.Open("Combat", "Weapons", "Standard loadout");
            Assert.Contains("Standard loadout given", session.Screen);
            // "half ammo" (weapons.standard.desc): half of the stand-in's 500 and 25.
            Assert.Equal(250, Gun(W.Smg).Ammo);
            Assert.Equal(250, Gun(W.Pistol).Ammo);
            // Grenades show the rounding: 25 halves to 12.5, and the menu is expected to give 12.
            Assert.Equal(12, Gun(W.Grenade).Ammo);
            Assert.True(Gun(W.PumpShotgun).isPresent && Gun(W.AssaultRifle).isPresent);

            // Choose acts on the menu that is still open, so Heavy loadout sits beside Standard
            // loadout. It gives the full 500 rounds and adds weapons that are checked only here.
            session.Choose("Heavy loadout");
            Assert.Equal(500, Gun(W.Smg).Ammo);
            Assert.True(Gun(W.Rpg).isPresent && Gun(W.Sniper).isPresent && Gun(W.Carbine).isPresent);

            session.Choose("Weapons by type");
            session.Choose("Shotguns");
            session.Choose("Combat shotgun");
            Assert.Equal(500, Gun(W.CombatShotgun).Ammo);
            Assert.Contains("Combat shotgun given", session.Screen);
            // After the combat shotgun is given, no sawn-off text may appear on screen.
            Assert.DoesNotContain("Sawn-off", session.Screen);

            // The two Backs climb from Shotguns through Weapons by type up to Weapons, where Give
            // all weapons lives.
            session.Press("Back", "Back");
            session.Choose("Give all weapons");
            // The type name is passed as the failure message, so a missing weapon is named in the
            // test output.
            foreach (W type in new[] { W.Bat, W.Knife, W.CombatPistol, W.MicroSmg, W.CombatSniper, W.Molotov })
                Assert.True(Gun(type).isPresent, type.ToString());
            // Give all weapons is expected to leave out the pool cue.
            Assert.False(Gun(W.PoolCue).isPresent);
        }

        [Fact]
        public void AmmoIsRefilledAndWeaponsAreRemovedAllOnlyOnTheSecondPress()
        {
            var session = new Session();
            session.Open("Combat", "Weapons", "Infinite ammo");
            // The pistol is drained to 5, and the 150 ms wait gives the infinite-ammo loop time to
            // top it back up to 500 with a full clip of 30.
            Gun(W.Pistol).Ammo = 5;
            session.Run("wait 150");
            Assert.Equal(500, Gun(W.Pistol).Ammo);
            Assert.Equal(30, Gun(W.Pistol).AmmoInClip);
            // Enter on the still-selected toggle turns infinite ammo off, so the refills below can
            // come only from the buttons.
            session.Press("Enter");

            Gun(W.Pistol).Ammo = 5;
            Gun(W.Smg).Ammo = 3;
            // Only the held weapon is topped up: the pistol returns to 500 while the SMG keeps its
            // 3 until Refill all weapons.
            session.Choose("Max ammo for current weapon");
            Assert.Equal(500, Gun(W.Pistol).Ammo);
            Assert.Equal(3, Gun(W.Smg).Ammo);
            session.Choose("Refill all weapons");
            Assert.Equal(500, Gun(W.Smg).Ammo);

            session.Choose("Remove current weapon");
            Assert.False(Gun(W.Pistol).isPresent);
            Assert.Contains("Weapon removed", session.Screen);
            // A second Enter on the same row finds no weapon in hand, so it only shows a warning.
            session.Press("Enter");
            Assert.Contains("Hold a weapon first", session.Screen);

            // Remove all weapons needs two presses; after the first press the SMG is still there.
            session.Choose("Remove all weapons");
            Assert.Contains("Press Enter again to remove every weapon", session.Screen);
            Assert.True(Gun(W.Smg).isPresent);
            session.Press("Enter");
            Assert.False(Gun(W.Smg).isPresent);
            Assert.Contains("All weapons removed", session.Screen);
        }

        [Fact]
        public void KeepWeaponsGivesTheWeaponsBackAfterDeath()
        {
            var session = new Session();
            session.Open("Combat", "Weapons", "Keep weapons");
            // The wait lets Keep weapons take note of the loadout before the death.
            session.Run("wait 150");
            Player.Character.Health = 0;
            session.Run("wait 200");
            // Stripping the weapons and restoring health brings the character back with an empty
            // inventory.
            Player.Character.Weapons.RemoveAll();
            Player.Character.Health = 200;
            // 500 ms after the comeback nothing has been returned yet. By 2,100 ms the pistol is
            // back with 60 rounds, so the return comes later than half a second.
            session.Run("wait 500");
            Assert.False(Gun(W.Pistol).isPresent);
            session.Run("wait 1600");
            Assert.Equal(60, Gun(W.Pistol).Ammo);
            Assert.Contains("Weapons given back", session.Screen);
        }

        [Fact]
        public void WantedLevelIsSetClearedFrozenAndNeverWantedHoldsItAtZero()
        {
            var session = new Session();
            session.Open("Combat", "Police");
            // Select moves onto the slider without accepting it. Each Right raises the level by
            // one, so two presses give 2.
            session.Select("Wanted level");
            session.Press("Right", "Right");
            Assert.Equal(2, Player.WantedLevel);
            Assert.Contains("Wanted level: 2", session.Screen);
            // Up leaves the slider for the row above it, and Enter there clears the level to 0.
            session.Press("Up", "Enter");
            Assert.Equal(0, Player.WantedLevel);
            Assert.Contains("Wanted level cleared", session.Screen);

            // Chosen at level 0, the freeze pins any later level, so the 3 set here is back to 0
            // after 150 ms.
            session.Choose("Freeze wanted level");
            Assert.Contains("Wanted level frozen at 0", session.Screen);
            Player.WantedLevel = 3;
            session.Run("wait 150");
            Assert.Equal(0, Player.WantedLevel);

            // From Freeze wanted level, three Ups reach Never wanted, the first row. Turning it on
            // switches the freeze off, sets the maximum level to 0 and makes the police ignore the
            // player.
            session.Press("Up", "Up", "Up", "Enter");
            Assert.Contains("Never wanted on", session.Screen);
            Assert.Contains("Freeze wanted level\nOff", session.Screen);
            Assert.Equal(0, Player.MaxWantedLevel);
            Assert.True(Player.PoliceIgnore);
            Player.WantedLevel = 4;
            session.Run("wait 150");
            Assert.Equal(0, Player.WantedLevel);

            // A star picked by hand makes Never wanted step aside.
            session.Press("Down", "Down", "Right");
            // Two Downs from the first row land on the slider at index 2, which is what the cast
            // of Items[2] relies on. Right raises it from 0, and the game's level must then equal
            // the slider's value.
            var slider = (NativeUI.Item.Slider)NativeUI.Menu.GetCurrentMenu(session.Host.Script).Items[2];
            Assert.True(Player.WantedLevel > 0);
            Assert.Equal(slider.CurrentValue, Player.WantedLevel);
            Assert.Contains("Never wanted\nOff", session.Screen);
            // When Never wanted gives way, the maximum goes back to 6 and the police-ignore flag
            // is dropped.
            Assert.Equal(6, Player.MaxWantedLevel);
            Assert.False(Player.PoliceIgnore);

            // Police ignore you turns that flag on again without Never wanted, and Everyone
            // ignores you sets the wider flag.
            session.Choose("Police ignore you");
            session.Choose("Everyone ignores you");
            Assert.True(Player.PoliceIgnore);
            Assert.True(Player.IgnoredByEveryone);
        }

        [Fact]
        public void MoneyIsAddedFromPresetsAndTypedAmountsAndABadAmountIsRefused()
        {
            var session = new Session();
            session.Open("Combat", "Money", "Add money");
            // Add money starts on the 10,000 preset, so a balance of 11,000 means the session
            // began with 1,000.
            Assert.Equal(11000, Player.Money);
            Assert.Contains("+$10,000", session.Screen);
            // Right steps the preset list once and Enter adds that preset: 111,000 − 11,000 shows
            // it is 100,000.
            session.Press("Right", "Enter");
            Assert.Equal(111000, Player.Money);

            session.Choose("Custom amount");
            // Zero is outside the allowed range, so Enter shows the limits and the balance stays
            // at 111,000.
            session.Run("type 0");
            session.Press("Enter");
            Assert.Contains("Enter a number between 1 and 999,999,999", session.Screen);
            Assert.Equal(111000, Player.Money);
            session.Run("type 2500");
            // The entry echoes the typed amount with thousands separators and a trailing
            // underscore.
            Assert.Contains("$2,500_", session.Screen);
            session.Press("Enter");
            // 111,000 + 2,500 = 113,500, and the amount is kept in the ini as the last custom
            // amount.
            Assert.Equal(113500, Player.Money);
            Assert.Contains("LastCustomAmount=2500", File.ReadAllText(Session.IniPath));
        }

        [Fact]
        public void SetMoneyModeSetsTheTypedBalance()
        {
            var session = new Session();
            session.Open("Settings", "Set money to");
            // Choosing the setting writes SetMoneyMode=True to the ini at once.
            Assert.Contains("SetMoneyMode=True", File.ReadAllText(Session.IniPath));
            session.Press("Back");
            session.Choose("Combat");
            session.Choose("Money");
            // With the mode on, the money menu offers Set money to…, and the typed 777 replaces
            // the balance instead of being added to it.
            session.Choose("Set money to…");
            session.Run("type 777");
            session.Press("Enter");
            Assert.Equal(777, Player.Money);
            Assert.Contains("Money set to $777", session.Screen);
        }
    }
}
