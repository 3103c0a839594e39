/*
 * Checks the core rules with no game clock or screen. The build gate reads a status.json written
 * under the install folder, and HoldDetector and WelcomeFlow are handed the tick count on every
 * call. MenuSoundRules picks a cue from a key and a MenuSnapshot. WelcomeLayout fits texts using
 * width functions passed in.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using JalraNix.IVVaultMenu.Core;
using Xunit;

namespace IVVaultMenu.Tests
{
    /// <summary>The rules under jobs 1-5: build gate, hold to recover the key, menu sounds, welcome card.</summary>
    public class CoreRuleTests
    {
        [Theory]
        [InlineData("{ \"gameBuild\": \"1.2.0.59\" }", true, "status.json")]
        [InlineData("{ \"gameBuild\": \"1.0.4.0\", \"testedBuilds\": [\"1.0.4.0\", \"x\"] }", true, "status.json")]
        [InlineData("{ \"gameBuild\": \"1.2.0.59\", \"testedBuilds\": [] }", true, "status.json")]
        [InlineData("{ \"gameBuild\": \"1.0.4.0\" }", false, "not in the tested list (1.2.0.59)")]
        [InlineData("{ \"gameBuild\": \"v1.2\" }", false, "could not be read")]
        public void BuildGateAllowsOnlyATestedBuild(string status, bool allowed, string says)
        {
            // Check takes no arguments, so the static game paths are set first and the status file
            // is written into the ivvault subfolder.
            GTA.Game.InstallFolder = Session.Folder;
            GTA.Game.ExecutableFile = null;
            Directory.CreateDirectory(Path.Combine(Session.Folder, "ivvault"));
            File.WriteAllText(Path.Combine(Session.Folder, "ivvault", "status.json"), status);
            BuildGateResult gate = BuildGate.Check();
            Assert.Equal(allowed, gate.Allowed);
            // An allowed result says in Source where the build came from; a refused one says why
            // in Reason.
            Assert.Contains(says, allowed ? gate.Source : gate.Reason);
        }

        [Fact]
        public void HoldFiresOnceAfterTheThresholdAndReleaseRearmsIt()
        {
            // Pressed from 1000, the hold fires at 3000, exactly 2000 ms later, and only once. A
            // release rearms it, so a new press at 5200 fires by 7300.
            var hold = new HoldDetector(2000);
            Assert.False(hold.Update(true, 1000));
            Assert.False(hold.Update(true, 2999));
            Assert.True(hold.Update(true, 3000));
            Assert.False(hold.Update(true, 5000));
            Assert.False(hold.Update(false, 5100));
            Assert.False(hold.Update(true, 5200));
            Assert.True(hold.Update(true, 7300));
            // A hold across the tick counter's wrap still counts its real length.
            hold = new HoldDetector(2000);
            // MaxValue - 500 to MinValue + 1500 is 2001 ms of wrapped ticks, past the threshold.
            Assert.False(hold.Update(true, int.MaxValue - 500));
            Assert.True(hold.Update(true, int.MinValue + 1500));
        }

        // kind: 0 none, 1 button, 2 checkbox, 3 list, 4 slider. Expected: a MenuSoundKind name or "".
        [Theory]
        [InlineData("Down", 1, true, false, 0, false, 0, "")]
        [InlineData("Down", 1, true, false, 0, false, 3, "Highlight")]
        [InlineData("Left", 3, true, false, 4, false, 3, "SliderDown")]
        [InlineData("Right", 4, true, false, 0, false, 3, "SliderUp")]
        [InlineData("Right", 3, false, false, 4, false, 3, "")]
        [InlineData("Right", 3, true, false, 0, false, 3, "")]
        [InlineData("Right", 1, true, false, 0, false, 3, "")]
        [InlineData("Return", 1, true, false, 0, false, 3, "Select")]
        [InlineData("Return", 1, false, false, 0, false, 3, "Error")]
        [InlineData("Return", 2, true, false, 0, false, 3, "ToggleOn")]
        [InlineData("Return", 2, true, true, 0, false, 3, "ToggleOff")]
        [InlineData("Return", 2, false, true, 0, false, 3, "Error")]
        [InlineData("Return", 3, true, false, 0, false, 3, "Error")]
        [InlineData("Back", 1, true, false, 0, false, 3, "")]
        [InlineData("Back", 1, true, false, 0, true, 3, "Back")]
        [InlineData("F5", 1, true, false, 0, true, 3, "")]
        public void EachKeyGetsTheCueOfWhatItDoes(string key, int kind, bool enabled, bool isChecked, int listCount,
            bool hasParent, int items, string cue)
        {
            // The snapshot carries the bound keys, so F5 gets nothing. On Return, Enabled chooses
            // Select or Error, and the current check chooses ToggleOn or ToggleOff, while an
            // enabled list gets Error. Left and Right sound only on an enabled list with entries
            // or on a slider. Down needs items, and Back needs a parent.
            var menu = new MenuSnapshot
            {
                Open = true, Up = Keys.Up, Down = Keys.Down, Left = Keys.Left, Right = Keys.Right, Accept = Keys.Return,
                Back = Keys.Back, ItemCount = items, HasParent = hasParent, Kind = (MenuItemKind)kind, Enabled = enabled,
                Checked = isChecked, ListCount = listCount,
            };
            var pressed = (Keys)Enum.Parse(typeof(Keys), key);
            MenuSoundKind? sound = MenuSoundRules.For(pressed, menu);
            Assert.Equal(cue, sound.HasValue ? sound.Value.ToString() : "");
            // Read-only silences Return, and a closed menu silences every key.
            menu.ReadOnly = true;
            if (pressed == Keys.Return)
                Assert.Null(MenuSoundRules.For(pressed, menu));
            menu.Open = false;
            Assert.Null(MenuSoundRules.For(pressed, menu));
        }

        [Fact]
        public void WelcomeCardWaitsForThreeSecondsOfPlayAndShowsAtOnceWhenAskedFor()
        {
            Assert.True(WelcomeFlow.ShowsByItself(false, true, true));
            Assert.False(WelcomeFlow.ShowsByItself(true, true, true));
            Assert.False(WelcomeFlow.ShowsByItself(false, false, true));
            Assert.False(WelcomeFlow.ShowsByItself(false, true, false));

            // The card opens after 3000 ms of play: from 10000, 12999 is early and 13000 opens it.
            // Losing play at 13100 restarts the count at 14000, so it opens at 17000.
            var flow = new WelcomeFlow(false, true, true);
            Assert.False(flow.Update(true, 10000));
            Assert.False(flow.Update(true, 12999));
            Assert.True(flow.Update(true, 13000));
            // Losing play hides it and the wait starts over.
            Assert.False(flow.Update(false, 13100));
            Assert.False(flow.Update(true, 14000));
            Assert.True(flow.Update(true, 17000));
            Assert.True(flow.Close(false));
            // Once closed, the card stays shut however long play goes on.
            Assert.False(flow.Update(true, 30000));

            flow = new WelcomeFlow(true, true, true);
            Assert.False(flow.Open);
            // OpenManual shows the card on the next Update with no wait, even for a flow that
            // would not show by itself.
            flow.OpenManual();
            Assert.True(flow.Update(true, 5));
            Assert.False(flow.Close(true));

            Assert.True(new[] { Keys.Return, Keys.Escape, Keys.Back }.All(WelcomeFlow.Closes));
            Assert.False(WelcomeFlow.Closes(Keys.Space));
        }

        [Fact]
        public void WelcomeTextTooLongIsShortenedToItsBoxAndReported()
        {
            // At 10 units a character, the title and the 200-word text overrun their boxes. Each
            // is cut to fit and ends in an ellipsis, the text after two lines, and both full texts
            // are listed in Problems.
            Func<string, int> width = s => s.Length * 10;
            var text = new WelcomeText
            {
                Title = new string('W', 80), Subtitle = "by", Ready = string.Join(" ", Enumerable.Repeat("word", 200)),
                Checks = new[] { "ok" }, Key = "F5", KeyHint = "Press F5", Footer = "Shown once", Button = "Got it",
            };
            WelcomeLayout layout = WelcomeLayout.Build(text, width, width, width, width);
            Assert.EndsWith("…", layout.Title.Text);
            Assert.Equal(2, layout.Ready.Count);
            Assert.EndsWith("…", layout.Ready[1].Text);
            foreach (WelcomeLine line in layout.Ready.Concat(new[] { layout.Title }))
                Assert.True(width(line.Text) <= line.Area.Width, line.Text);
            Assert.Equal(new[] { text.Title, text.Ready }, layout.Problems);
            Assert.Equal("Press F5", layout.Hint.Single().Text);
        }
    }
}
