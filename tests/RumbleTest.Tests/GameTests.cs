using System.Linq;
using System.Threading;
using Xunit;

namespace RumbleTest.Tests
{
    /// <summary>
    /// The game's jobs, run through the real program under Xvfb.
    /// </summary>
    public class GameTests
    {
        /// <summary>
        /// With BROWSER set to echo, opening the page prints this address as a line of the game's
        /// output.
        /// </summary>
        const string Page = "http://www.samplestudio.example/rmpshkr.html";

        /// <summary>
        /// Once exiting stops pad one's motors, nothing may start them again.
        /// </summary>
        static void AssertPadOneStaysStopped(Game game)
        {
            const string stop = "pad 1 rumble 0.00 0.00";
            // From the first full stop on, Distinct leaves exactly that line only if a stop was
            // printed and every later pad one line is a stop too.
            Assert.Equal(new[] { stop }, game.Lines.Where(l => l.StartsWith("pad 1 ")).SkipWhile(l => l != stop).Distinct());
        }

        [Fact]
        public void Start_ShowsTheWindowUntilEscapeStopsTheMotorsAndExits()
        {
            using var game = new Game(pads: true);
            Assert.Contains("Geometry: 1024x768", Game.Xdotool("getwindowgeometry " + game.Window));
            Thread.Sleep(2000);
            Assert.False(game.Process.HasExited);
            // Attaches pad one with its triggers at rest, so space has a pad to rumble.
            game.Send("1 right 0");
            game.Key("space");
            game.WaitFor("pad 1 rumble 1.00 1.00");
            game.Key("Escape");
            game.WaitForExit();
            Assert.Equal(0, game.Process.ExitCode);
            AssertPadOneStaysStopped(game);
        }

        [Fact]
        public void Triggers_RumbleEachPadOnItsOwn_AndReleaseStopsIt()
        {
            using var game = new Game(pads: true);
            game.Send("1 right 0.5");
            game.Send("2 left 0.25");
            game.WaitFor("pad 1 rumble 0.00 0.50");
            game.WaitFor("pad 2 rumble 0.25 0.00");
            game.Send("1 right 0");
            game.WaitFor("pad 1 rumble 0.00 0.00");
            // The whole output, deduplicated and sorted, must be these three lines: left drives
            // the low motor, right the high, and neither leaks into the other pad.
            Assert.Equal(new[] { "pad 1 rumble 0.00 0.00", "pad 1 rumble 0.00 0.50", "pad 2 rumble 0.25 0.00" }, game.Lines.Distinct().OrderBy(l => l));
        }

        [Fact]
        public void Trigger_BelowSmallFudge_SendsNoRumble()
        {
            using var game = new Game(pads: true);
            // Too small to rumble, so the first line printed must come from the later 0.5.
            game.Send("1 right 0.004");
            Thread.Sleep(1000);
            game.Send("1 right 0.5");
            game.WaitFor("pad 1 rumble 0.00 0.50");
            Assert.Equal("pad 1 rumble 0.00 0.50", game.Lines[0]);
        }

        [Fact]
        public void Space_TogglesFullRumbleOnEveryPad_OverTheTriggers()
        {
            using var game = new Game(pads: true);
            game.Send("1 right 0");
            game.Send("2 left 0");
            game.Key("space");
            game.WaitFor("pad 1 rumble 1.00 1.00");
            game.WaitFor("pad 2 rumble 1.00 1.00");
            // While full rumble is on, a pressed trigger must print nothing new, as the final
            // four-line check shows.
            game.Send("1 right 0.5");
            Thread.Sleep(1000);
            game.Send("1 right 0");
            game.Key("space");
            game.WaitFor("pad 1 rumble 0.00 0.00");
            game.WaitFor("pad 2 rumble 0.00 0.00");
            Assert.Equal(new[] { "pad 1 rumble 0.00 0.00", "pad 1 rumble 1.00 1.00", "pad 2 rumble 0.00 0.00", "pad 2 rumble 1.00 1.00" }, game.Lines.Distinct().OrderBy(l => l));
        }

        [Fact]
        public void Back_OnPadOneStopsTheMotorsAndExits_OnPadTwoItDoesNot()
        {
            using var game = new Game(pads: true);
            game.Send("1 right 0.5");
            game.WaitFor("pad 1 rumble 0.00 0.50");
            game.Send("2 back 1");
            Thread.Sleep(1000);
            Assert.False(game.Process.HasExited);
            game.Send("1 back 1");
            game.WaitForExit();
            Assert.Equal(0, game.Process.ExitCode);
            AssertPadOneStaysStopped(game);
        }

        [Fact]
        public void FooterClick_OpensThePageOnce_WithinTheCooldown()
        {
            using var game = new Game(browser: "echo");
            // Near the bottom of the 768-high window; both clicks, 400 ms apart, fall within one
            // cooldown.
            game.Click(512, 700);
            game.Click(512, 700);
            game.WaitFor(Page);
            Thread.Sleep(1000);
            Assert.Single(game.Lines, Page);
        }

        [Fact]
        public void ClickAboveTheFooterBand_OpensNothing()
        {
            using var game = new Game(browser: "echo");
            game.Click(512, 300);
            Thread.Sleep(2000);
            Assert.Empty(game.Lines);
        }
    }
}
