using System.IO;
using Friends.Balloon;
using Friends.Example;
using UnityEngine;
using Xunit;

namespace Friends.Tests {
    public class BalloonTests {
        /// <summary>
        /// Looked up afresh on each use, so once a balloon is gone this gives the next one.
        /// </summary>
        static BalloonSceneController Scene { get { return Object.FindObjectOfType<BalloonSceneController>(); } }
        static BalloonController Balloon { get { return Object.FindObjectOfType<BalloonController>(); } }

        static BalloonController Start(TextWriter log = null) {
            // Hosted by jack with rosy as guest. A log writer, when given, takes the scene's log,
            // which the goodbye tests search for "load WorldScene".
            Host.Start("Balloon", log, null, "jack", "rosy");
            return Balloon;
        }

        static void Hold(float seconds) {
            // (512,290) is on the balloon; every touch meant for it uses this point.
            EngineHost.FingerDown(new Vector2(512f, 290f));
            Host.Wait(seconds);
            EngineHost.FingerUp();
            // The extra 0.1 s lets the release take effect before the caller checks state.
            Host.Wait(0.1f);
        }

        static void FloatAway(BalloonController balloon) {
            // Two seconds of holding fills the balloon (Job 1), so it is let go full and floats.
            // Stepping until the controller is disabled waits out the float.
            Hold(2f);
            while (balloon.enabled) EngineHost.Step();
        }

        static void AssertHeroes(HeroState state) {
            Assert.Equal(state, Scene.Host.State);
            Assert.Equal(state, Scene.Guest.State);
        }

        // Job 1: held, the balloon grows while the friends watch and ooh; full and let go, it floats off with its string.
        [Fact]
        public void HeldBalloonGrowsThenFloatsOffWithItsStringAndFriendsCelebrate() {
            var balloon = Start();
            AssertHeroes(HeroState.Puppet);
            EngineHost.FingerDown(new Vector2(512f, 290f));
            // Inflating after 0.25 s; full comes at 2 s in all.
            Host.Wait(0.25f);
            Assert.Equal(BalloonState.Inflating, balloon.State);
            AssertHeroes(HeroState.Ooh);
            Host.Wait(1.75f);
            Assert.Equal(BalloonState.Inflated, balloon.State);
            Assert.True(balloon.Size >= 1f);
            AssertHeroes(HeroState.Puppet);
            EngineHost.FingerUp();
            Host.Wait(1f);
            var tail = balloon.Tail;
            Assert.Equal(BalloonState.Floating, balloon.State);
            Assert.True(balloon.Transform.position.y > 0.9f);
            Assert.Equal(BalloonTailState.Attached, tail.State);
            // Precision 0 compares to whole units: the string's first joint rides at the balloon's
            // height.
            Assert.Equal(balloon.Transform.position.y, tail.StartSegment.StartJoint.Position.y, 0);
            while (balloon.enabled) EngineHost.Step();
            Assert.Equal(BalloonTailState.Detatched, tail.State);
            // The friends celebrate 0.3 s after the balloon is done.
            Host.Wait(0.3f);
            AssertHeroes(HeroState.Celebrate);
            Assert.Empty(EngineHost.Exceptions);
        }

        // Job 2: a balloon held past full pops; then the next one comes, beside its tail under the scene controller.
        [Fact]
        public void PoppedBalloonMakesFriendsLaughAndTheNextOneComes() {
            var balloon = Start();
            // Held 2.9 s, 0.9 s past full, the balloon pops.
            Hold(2.9f);
            Assert.Equal(BalloonState.Pop, balloon.State);
            Assert.False(balloon.GetComponent<Renderer>().enabled);
            Assert.Equal(BalloonTailState.Detatched, balloon.Tail.State);
            AssertHeroes(HeroState.Laugh);
            Host.Wait(1f);
            var next = Balloon;
            Assert.NotSame(balloon, next);
            Assert.Equal(2, Scene.BalloonCount);
            Assert.Equal(BalloonState.Idle, next.State);
            Assert.Same(Scene.Transform, next.Transform.parent);
            Assert.Same(Scene.Transform, next.Tail.Transform.parent);
            Assert.Equal(BalloonTailState.Attached, next.Tail.State);
            Assert.Empty(EngineHost.Exceptions);
        }

        // Job 3: left alone, the guest then the host say goodbye, and the home button's action leads to WorldScene.
        [Fact]
        public void LeftAloneFriendsSayGoodbyeAndTheWayLeadsBackToWorld() {
            var log = new StringWriter();
            Start(log);
            // After 5.5 s untouched, only the guest says goodbye. By 7.3 s the host loops its
            // goodbye and the scene is at Exit.
            Host.Wait(5.5f);
            Assert.Equal(BalloonSceneController.BalloonSceneControllerState.Exiting, Scene.State);
            Assert.Equal(HeroState.Goodbye, Scene.Guest.State);
            Assert.NotEqual(HeroState.Goodbye, Scene.Host.State);
            Host.Wait(1.8f);
            Assert.Equal("GoodbyeLoop", Scene.Host.CurrentAnimator.name);
            Assert.Equal(BalloonSceneController.BalloonSceneControllerState.Exit, Scene.State);
            // Exceptions are checked before the load, which comes within 3 s more.
            Assert.Empty(EngineHost.Exceptions);
            Host.Wait(3f);
            Assert.Contains("load WorldScene", log.ToString());
        }

        // Once the goodbye is over, the touch is off: a finger on the balloon while the curtain closes leaves it idle and the friends in their goodbye.
        [Fact]
        public void TouchIsOffOnceTheGoodbyeIsOver() {
            var balloon = Start();
            // 6.6 s is 1.1 s into the guest's goodbye; a touch at 5.5 s still cancels it, as
            // TouchDuringGoodbyeCancelsIt shows.
            Host.Wait(6.6f);
            EngineHost.FingerDown(new Vector2(512f, 290f));
            Host.Wait(0.4f);
            Assert.Equal(BalloonState.Idle, balloon.State);
            AssertHeroes(HeroState.Goodbye);
        }

        // Letting go part way: below half way it shrinks back to idle; past half way it whizzes (the friends laugh) and is gone.
        [Fact]
        public void LetGoPartWayDeflatesBackOrWhizzesAway() {
            var balloon = Start();
            // Full takes 2 s of holding, so 0.5 s is below half way and 1.2 s is past it.
            Hold(0.5f);
            Assert.Equal(BalloonState.DeflatingToIdle, balloon.State);
            Host.Wait(0.5f);
            Assert.Equal(BalloonState.Idle, balloon.State);
            // The idle balloon is 0.25 in size, against 1 or more when full.
            Assert.Equal(0.25f, balloon.Size, 3);
            var position = balloon.Transform.position;
            Hold(1.2f);
            Assert.Equal(BalloonState.Deflating, balloon.State);
            AssertHeroes(HeroState.Laugh);
            Host.Wait(0.2f);
            // The whizzing balloon has moved within 0.2 s.
            Assert.NotEqual(position, balloon.Transform.position);
            Host.Wait(0.5f);
            Assert.Equal(BalloonState.Deflated, balloon.State);
            Assert.Equal(BalloonTailState.Detatched, balloon.Tail.State);
            Host.Wait(1.1f);
            // A destroyed Unity object converts to false, so this checks the balloon is gone.
            Assert.False(balloon);
            Assert.Equal(2, Scene.BalloonCount);
        }

        // Now and then: every second balloon that floats away, the friends high-five and the host shows the spark.
        [Fact]
        public void EverySecondBalloonFloatingAwayBringsAHighFive() {
            FloatAway(Start());
            AssertHeroes(HeroState.Celebrate);
            // 1.1 s for the next balloon, as a popped one is replaced within 1 s.
            Host.Wait(1.1f);
            FloatAway(Balloon);
            AssertHeroes(HeroState.HighFive);
            Host.Wait(0.5f);
            Assert.True(Scene.Host.HighFiveFxAnimator.GetComponent<Renderer>().enabled);
            // The host's local y rises above 0 during the high five.
            Assert.True(Scene.Host.transform.localPosition.y > 0f);
        }

        // A touch during the goodbye cancels it: the friends go back to idle and the scene stays.
        [Fact]
        public void TouchDuringGoodbyeCancelsIt() {
            var log = new StringWriter();
            Start(log);
            Host.Wait(5.5f);
            Assert.Equal(HeroState.Goodbye, Scene.Guest.State);
            // (900,700) is away from the balloon at (512,290): any touch cancels the goodbye, not
            // only one on the balloon.
            Host.Tap(900f, 700f);
            Assert.Equal(BalloonSceneController.BalloonSceneControllerState.Playing, Scene.State);
            AssertHeroes(HeroState.Idle);
            // Three seconds on, the scene still plays and no load has been logged.
            Host.Wait(3f);
            Assert.Equal(BalloonSceneController.BalloonSceneControllerState.Playing, Scene.State);
            Assert.DoesNotContain("WorldScene", log.ToString());
        }

        // Puppet: a friend keeps watching while it has a target, and goes back to idle 2 s after it has none.
        [Fact]
        public void PuppetReturnsToIdleOnlyWithoutATarget() {
            Start();
            var host = Scene.Host;
            host.Puppet(new GameObject("Target").transform);
            // 2.5 s is past the 2 s return to idle, which does not come while a target is set.
            Host.Wait(2.5f);
            Assert.Equal(HeroState.Puppet, host.State);
            host.Puppet(null);
            Host.Wait(2.2f);
            Assert.Equal(HeroState.Idle, host.State);
            // Puppet(null) on an idle friend puts it back in Puppet at once, and the 2 s to idle
            // start over.
            host.Puppet(null);
            Host.Wait(0.1f);
            Assert.Equal(HeroState.Puppet, host.State);
        }
    }
}
