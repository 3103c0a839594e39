/*
 * Checks the cheat rules as plain calls with no game running. A helper replays keys into
 * MoneyEntry, and the clothing reads take lambdas for texture counts and validity. The rest call
 * MoneyMath, NeverWantedRules, ClothingChoices and WeaponTable with fixed numbers. The display
 * test first sets the shared Strings.Current to English, because the money display follows it.
 */
using System.Linq;
using System.Windows.Forms;
using JalraNix.IVVaultMenu.Features;
using JalraNix.IVVaultMenu.Localization;
using Xunit;

namespace IVVaultMenu.Tests
{
    /// <summary>The rules under jobs 8-12: typed money, balances, never wanted, clothing, the weapon table, run speed.</summary>
    public class CheatRuleTests
    {
        /// <summary>
        /// Replays keys into an entry that starts from the last amount: '&lt;' is Backspace, and
        /// any other character is sent as its digit value. The answer is the taken amount as text,
        /// or "refused". For 500 and "&lt;5", the backspace leaves 50 and the 5 makes 505.
        /// </summary>
        private static string Typed(int last, string keys)
        {
            var entry = new MoneyEntry();
            entry.Begin(last);
            foreach (char c in keys)
            {
                if (c == '<')
                    entry.Backspace();
                else
                    entry.Digit(c - '0');
            }
            int amount;
            return entry.TryGetAmount(out amount) ? amount.ToString() : "refused";
        }

        /// <summary>
        /// A first digit replaces the starting amount, while a first backspace edits it. "05" folds
        /// to 5. Zero is refused whether it is started from or typed, and so is the eleven-digit
        /// entry.
        /// </summary>
        [Theory]
        [InlineData(500, "", "500")]
        [InlineData(500, "7", "7")]
        [InlineData(500, "<5", "505")]
        [InlineData(0, "", "refused")]
        [InlineData(0, "05", "5")]
        [InlineData(0, "0", "refused")]
        [InlineData(0, "10000000005", "refused")]
        public void TypedAmountStartsFromTheLastOneAndOnlyAValidAmountIsTaken(int last, string keys, string amount)
        {
            Assert.Equal(amount, Typed(last, keys));
        }

        [Fact]
        public void TypedAmountShowsGroupedAndTakesDigitKeysOnly()
        {
            Strings.Current = "en";
            var entry = new MoneyEntry();
            entry.Begin(1234567);
            Assert.Equal("$1,234,567_", entry.Display);
            Assert.Equal(3, MoneyEntry.DigitOf(Keys.NumPad3));
            Assert.Equal(0, MoneyEntry.DigitOf(Keys.D0));
            Assert.Equal(-1, MoneyEntry.DigitOf(Keys.A));
        }

        /// <summary>
        /// Add stops at 999,999,999 and ignores a negative amount: 999,999,000 plus 2,000 gives
        /// 999,999,999, and 1,000 with -50 stays 1,000.
        /// </summary>
        [Theory]
        [InlineData(1000, 500, 1500)]
        [InlineData(999999000, 2000, 999999999)]
        [InlineData(999999999, 5, 999999999)]
        [InlineData(1000, -50, 1000)]
        public void AddedMoneyStopsAtTheGamesMaximum(int balance, int amount, int after)
        {
            Assert.Equal(after, MoneyMath.Add(balance, amount));
        }

        [Fact]
        public void NeverWantedReassertsOnceASecondAcrossTheTickWrap()
        {
            // ReassertDue(now, last) needs 1000 ms: 999 ms is early and 1000 is due. From MaxValue
            // - 500 to MinValue + 499 the wrapped difference is also exactly 1000 ms.
            Assert.False(NeverWantedRules.ReassertDue(1999, 1000));
            Assert.True(NeverWantedRules.ReassertDue(2000, 1000));
            Assert.True(NeverWantedRules.ReassertDue(int.MinValue + 499, int.MaxValue - 500));
            Assert.False(NeverWantedRules.ShouldClear(0));
            Assert.True(NeverWantedRules.ShouldClear(2));
            Assert.False(NeverWantedRules.ReleasesPoliceIgnore(true));
            Assert.True(NeverWantedRules.ReleasesPoliceIgnore(false));
        }

        [Fact]
        public void ClothingKeepsOnlyValidStylesAndColoursAndWraps()
        {
            // Drawable 1 has no textures, 2 too many, and 3 only its third colour is valid.
            ClothingChoices choices = ClothingChoices.Read(4, d => d == 1 ? 0 : d == 2 ? 40 : 3, (d, t) => d != 3 || t == 2);
            // Drawables 0 to 3 are read. 0 keeps its three textures, 1 and 2 are dropped, and 3
            // keeps only texture 2, so style 1 is drawable 3 and its texture 2 sits at position 0.
            Assert.Equal(new[] { 0, 3 }, choices.Styles.Select(s => s.Drawable));
            Assert.True(choices.HasChoice);
            Assert.Equal(-1, choices.StyleIndexOf(1));
            Assert.Equal(0, choices.TextureIndexOf(1, 2));

            int drawable, texture;
            // Out-of-range indexes wrap. Texture 5 on style 1 falls on its only texture, 2. Style
            // -2 wraps back to drawable 0, where the true flag returns texture 0 instead of the 2
            // asked for.
            Assert.True(choices.TryGet(1, 5, false, out drawable, out texture));
            Assert.Equal(new[] { 3, 2 }, new[] { drawable, texture });
            Assert.True(choices.TryGet(-2, 2, true, out drawable, out texture));
            Assert.Equal(new[] { 0, 0 }, new[] { drawable, texture });
            // Texture -1 wraps to the last valid texture of drawable 0, which is 2.
            Assert.True(choices.TryGet(0, -1, false, out drawable, out texture));
            Assert.Equal(2, texture);

            Assert.False(ClothingChoices.Read(1, d => 1, (d, t) => true).HasChoice);
            Assert.Empty(ClothingChoices.Read(65, d => 3, (d, t) => true).Styles);
            Assert.False(ClothingChoices.Read(0, d => 3, (d, t) => true).TryGet(0, 0, false, out drawable, out texture));
        }

        [Fact]
        public void PropListsPutNoneFirstAndStopAtTheFirstRefusedProp()
        {
            // List position 0 is none, and prop n sits at n + 1. A prop of -1, a prop equal to the
            // count, or 255 even with 300 props all show as none. PropFromList maps back, with -1
            // giving the last prop.
            Assert.Equal(new[] { 0, 3, 0, 0, 1 }, new[]
            {
                ClothingChoices.PropListIndex(-1, 3), ClothingChoices.PropListIndex(2, 3), ClothingChoices.PropListIndex(3, 3),
                ClothingChoices.PropListIndex(255, 300), ClothingChoices.PropListIndex(0, 3),
            });
            Assert.Equal(new[] { -1, 1, -1, 2 }, new[]
            {
                ClothingChoices.PropFromList(0, 3), ClothingChoices.PropFromList(2, 3), ClothingChoices.PropFromList(4, 3),
                ClothingChoices.PropFromList(-1, 3),
            });
            // CountProps stops at the first refused index, so refusing 2 counts 2, and accepting
            // every index stops at MaxProps.
            Assert.Equal(2, ClothingChoices.CountProps(i => i != 2));
            Assert.Equal(ClothingChoices.MaxProps, ClothingChoices.CountProps(i => true));
        }

        [Fact]
        public void ClothingSlotsAndWeaponsAllHaveTheirTexts()
        {
            var slots = ClothingSlot.Components.Concat(ClothingSlot.Props).ToArray();
            Assert.All(slots, s => Assert.True(s.Key.StartsWith("clothing.") && StringsEn.Table.ContainsKey(s.Key), s.Key));
            Assert.Equal(ClothingSlot.Components.Length, ClothingSlot.Components.Select(s => s.Id).Distinct().Count());
            Assert.Equal(new[] { 0, 1 }, ClothingSlot.Props.Select(s => s.Id));

            Assert.All(WeaponTable.All, w => Assert.True(StringsEn.Table.ContainsKey(w.Key)
                && StringsEn.Table.ContainsKey(WeaponTable.CategoryKey(w.Category)), w.Key));
        }

        [Fact]
        public void EachEpisodeGetsTheSharedWeaponsPlusItsOwn()
        {
            // Id 21 appears once in Lost and once in Tony but not in IV, and every IV weapon is in
            // both other lists. Subset checks that each standard or heavy loadout weapon is one of
            // IV's.
            var iv = WeaponTable.For(WeaponEpisode.IV).Select(w => w.Id).ToList();
            var lost = WeaponTable.For(WeaponEpisode.Lost).Select(w => w.Id).ToList();
            var tony = WeaponTable.For(WeaponEpisode.Tony).Select(w => w.Id).ToList();
            Assert.DoesNotContain(21, iv);
            Assert.Single(lost, 21);
            Assert.Single(tony, 21);
            Assert.Contains(24, lost);
            Assert.DoesNotContain(24, tony);
            Assert.Contains(41, tony);
            Assert.True(iv.All(id => lost.Contains(id) && tony.Contains(id)));
            Assert.Subset(iv.ToHashSet(), WeaponTable.StandardLoadout.Concat(WeaponTable.HeavyLoadout).ToHashSet());
        }
    }
}
