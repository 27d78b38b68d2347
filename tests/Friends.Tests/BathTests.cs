/*
 * Starts the Bath scene with jack as host and rosy as guest, writing Host output to a log. Each
 * test then taps or drags at fixed screen points from the layout in the class comment. Checks
 * cover the sponge's state, the bubbles stuck to each bather, the floating toy, splashes, the
 * bathers' states and the goodbye flow. Helpers find objects by path under "Bath". A bather's
 * bubbles are counted only when they are its direct children.
 */
using System.IO;
using System.Linq;
using Friends.Bath;
using Friends.Example;
using SagoEngine;
using UnityEngine;
using Xunit;
using static Friends.Bath.BathSponge.BathSpongeState;

namespace Friends.Tests {
    // The Bath scene: jack hosts (right, screen x 592-752), rosy is the guest (left, x 272-432), both y 164-404;
    // the sponge rests in its bucket at (92,294); the water's surface is at screen y 214.
    public class BathTests {
        /// <summary>
        /// The goodbye tests search this log for "load WorldScene" to see whether the scene moved
        /// on to the world.
        /// </summary>
        StringWriter m_Log = new StringWriter();

        void Start() { Host.Start("Bath", m_Log, null, "jack", "rosy"); }

        static GameObject Find(string path) { return GameObject.Find("Bath/" + path); }
        static Bather Rosy { get { return Find("Guests/rosy").GetComponent<Bather>(); } }
        static Bather Jack { get { return Find("Hosts/jack").GetComponent<Bather>(); } }
        static BathSponge Sponge { get { return BathSponge.Current; } }
        /// <summary>
        /// Single throws unless exactly one toy exists, so any use of this property also asserts
        /// that count.
        /// </summary>
        static BathToy Toy { get { return Object.FindObjectsOfType<BathToy>().Single(); } }
        /// <summary>
        /// GetComponentsInChildren also returns nested bubbles. The parent filter keeps only those
        /// attached straight to the bather.
        /// </summary>
        static int Bubbles(Component c) { return c.GetComponentsInChildren<BathSoapBubble>().Count(b => b.transform.parent == c.transform); }
        /// <summary>
        /// The toy test accepts a y within 30 pixels of the water surface at 214, that is 184 to
        /// 244.
        /// </summary>
        static float ScreenY(Component c) { return Camera.main.WorldToScreenPoint(c.transform.position).y; }

        [Fact]
        public void ScrubbingRosySticksBubblesToHerWhileSheLaughsThenTheSpongeFliesBack() {
            Start();
            // The drag runs from the bucket to x 420, which lies inside rosy's 272-432 and outside
            // jack's range. Only rosy should therefore collect bubbles.
            Host.Drag(92f, 294f, 420f, 300f, 60);
            Assert.Equal(ReturningToBucket, Sponge.State);
            Assert.True(Bubbles(Rosy) > 10);
            Assert.Equal(0, Bubbles(Jack));
            Assert.Equal(Bather.BatherState.Laugh, Rosy.State);
            Host.Wait(1.5f);
            Assert.Equal(WaitingInBucket, Sponge.State);
            Assert.Equal(Find("Bucket").transform.position.x, Sponge.transform.position.x);
            Assert.Empty(EngineHost.Exceptions);
        }

        [Fact]
        public void StuckBubblesPopWithTheEffectAndSoundAtTheEndOfTheirLife() {
            Start();
            Host.Drag(92f, 294f, 420f, 300f, 60);
            int scrubbed = Bubbles(Rosy);
            // Tapping every 3 s stays under the 5.5 s of quiet after which the goodbye test finds
            // the scene exiting. The scene therefore stays through the 21 s the bubbles need to
            // pop.
            for (int i = 0; i < 7; i++) {
                Host.Wait(3f);
                Host.Tap(512f, 700f);
            }
            Assert.Equal(0, Bubbles(Rosy));
            // Each pop should leave at least one particle system playing under the bucket, so
            // there must be at least as many as there were bubbles.
            var pops = Find("Bucket").GetComponentsInChildren<ParticleSystem>().Where(p => p.isPlaying).ToArray();
            Assert.True(pops.Length >= scrubbed);
            Assert.Empty(EngineHost.Exceptions);
        }

        [Fact]
        public void AToyFallsInFloatsSquirtsWhenTappedAndOneThrownOutIsReplaced() {
            Start();
            // Four seconds give the toy time to fall in and settle near the surface. The test then
            // taps it and drags it out past x 1000.
            Host.Wait(4f);
            var toy = Toy;
            Assert.InRange(ScreenY(toy), 184f, 244f);
            var screen = Camera.main.WorldToScreenPoint(toy.transform.position);
            Host.Tap(screen.x, screen.y);
            Assert.True(toy.MeshAnimator.IsPlaying);
            Assert.True(toy.AudioSource.isPlaying);
            Host.Drag(screen.x, screen.y, 1000f, 300f, 10);
            Host.Wait(3f);
            // Unity's bool conversion of the cached toy is false once it has been destroyed.
            // BathToy.Current then holds its replacement.
            Assert.False(toy);
            Assert.NotNull(BathToy.Current);
            Assert.Empty(EngineHost.Exceptions);
        }

        [Fact]
        public void AFingerSplashingTheWaterMakesASplashAndTheNearerFriendLaughs() {
            Start();
            Host.Wait(4f);
            // The stroke at x 462 crosses the surface at 214 going up. That x is 30 pixels from
            // rosy's edge at 432 and 130 from jack's at 592, so rosy is the nearer friend.
            Host.Drag(462f, 320f, 462f, 60f, 20);
            Assert.Contains(Object.FindObjectsOfType<MeshAnimator>(), a => a.name == "Splash(Clone)" && Mathf.Abs(Camera.main.WorldToScreenPoint(a.transform.position).x - 462f) < 60f);
            Assert.Equal(Bather.BatherState.Laugh, Rosy.State);
            Assert.Equal(Bather.BatherState.Idle, Jack.State);
            Assert.Empty(EngineHost.Exceptions);
        }

        [Fact]
        public void LeftAloneAfterATouchTheGuestThenTheHostSayGoodbyeAndTheHomeActionLeadsToTheWorld() {
            Start();
            Host.Tap(512f, 700f);
            // After a touch, 5.5 s of quiet starts the exit. The guest goes first, so jack is
            // still idle at this point.
            Host.Wait(5.5f);
            Assert.Equal(BathSceneController.BathSceneControllerState.Exiting, BathSceneController.Current.State);
            Assert.Equal(Bather.BatherState.GoodbyeIn, Rosy.State);
            Assert.Equal(Bather.BatherState.Idle, Jack.State);
            Host.Wait(3f);
            Assert.Contains("load WorldScene", m_Log.ToString());
        }

        // The rules the jobs rest on

        [Fact]
        public void WithoutAnyTouchThereIsNoGoodbye() {
            Start();
            // With no touch at all, the quiet timer never starts, so even 8 s brings no goodbye.
            Host.Wait(8f);
            Assert.Equal(BathSceneController.BathSceneControllerState.Playing, BathSceneController.Current.State);
            Assert.Equal(Bather.BatherState.Idle, Rosy.State);
        }

        [Fact]
        public void ATouchDuringTheGoodbyeCancelsIt() {
            Start();
            Host.Tap(512f, 700f);
            Host.Wait(5.5f);
            Host.Tap(512f, 700f);
            Assert.Equal(BathSceneController.BathSceneControllerState.Playing, BathSceneController.Current.State);
            Assert.Equal(Bather.BatherState.Idle, Rosy.State);
            Host.Wait(3f);
            Assert.DoesNotContain("load WorldScene", m_Log.ToString());
        }

        [Fact]
        public void ATapOnTheSpongeScrubsBothFriendsAndReturns() {
            Start();
            Host.Tap(92f, 294f);
            Assert.Equal(AutoApply, Sponge.State);
            Host.Wait(6f);
            Assert.Equal(WaitingInBucket, Sponge.State);
            Assert.True(Bubbles(Rosy) > 0);
            Assert.True(Bubbles(Jack) > 0);
        }

        [Fact]
        public void ATapOnAFriendTakesTheSpongeToThatFriendAndATapDuringItSendsItBack() {
            Start();
            // x 672 is the middle of jack's 592-752 range, so this tap picks the host.
            Host.Tap(672f, 300f);
            Assert.Equal(AutoApplyHost, Sponge.State);
            Host.Wait(1.5f);
            Assert.True(Bubbles(Jack) > 0);
            Host.Tap(672f, 300f);
            Assert.Equal(ReturningToBucket, Sponge.State);
        }

        [Fact]
        public void ScrubbingTheSamePlaceAgainDoesNotPileBubblesUp() {
            Start();
            Host.Drag(280f, 300f, 420f, 300f);
            int once = Bubbles(Rosy);
            // The nine strokes alternate direction over rosy's span. The bound of six times a
            // single stroke's count allows some growth but not a linear pile-up.
            for (int i = 0; i < 9; i++) Host.Drag(i % 2 == 0 ? 420f : 280f, 300f, i % 2 == 0 ? 280f : 420f, 300f);
            Assert.True(Bubbles(Rosy) < 6 * once, Bubbles(Rosy) + " after ten strokes, " + once + " after one");
        }
    }
}
