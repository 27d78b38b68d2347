/*
 * Boots the game at the title, taps the screen centre, and four seconds later checks the order of
 * scene loads, the curtain, the world music and that no title object is left.
 */
using System.IO;
using Friends.Example;
using UnityEngine;
using Xunit;

namespace Friends.Tests {
    public class StartTests {
        [Fact]
        public void TapOnTitleLoadsBridgeThenWorldWithCurtainOpenAndMusicPlaying() {
            var log = new StringWriter();
            Host.Start("Title", log);
            Host.Tap(512f, 384f);
            Host.Wait(4f);

            // RemoveEmptyEntries drops empty pieces, such as one after a final newline, so only
            // the three load lines are compared, in order.
            Assert.Equal(new[] { "load Title", "load Bridge", "load WorldScene" }, log.ToString().Split('\n', System.StringSplitOptions.RemoveEmptyEntries));
            var dump = Host.Dump();
            Assert.Contains("CurtainCallToScene.currentState=idle", dump);
            Assert.Contains("WorldMusicController.State=Playing", dump);
            Assert.Contains("playing=WorldMusic", dump);
            Assert.DoesNotContain("Title ", dump);
            Assert.Empty(EngineHost.Exceptions);
        }
    }
}
