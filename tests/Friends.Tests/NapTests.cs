/*
 * Drives the nap scene with simulated touches and frame steps, then checks the blankets, the
 * friends, the lamp and how the nap ends, all at fixed screen points. The constructor starts a
 * fresh scene for each test, with jack as host and rosy as guest, and sends its scene-load log
 * into m_Log. The lookup helpers search the scene by object name on every call, so they always see
 * the current objects. Move and the raw FingerDown and FingerUp calls give frame-by-frame control,
 * where Host.Drag and Host.Tap make a whole gesture at once. AllAsleep builds the end state that
 * the curtain tests start from.
 */
using System.IO;
using Friends.Example;
using Friends.Nap;
using UnityEngine;
using Xunit;

namespace Friends.Tests {
    // Nap: the guest (rosy) sleeps on the left, the host (jack) on the right, the lamp between them.
    public class NapTests {
        /// <summary>
        /// Screen points in pixels for the layout above: BlanketY is where a blanket is grabbed,
        /// HeroY lands on a friend's body, and LampX, LampY is the lamp's centre.
        /// </summary>
        const float GuestX = 262f, HostX = 762f, BlanketY = 284f, HeroY = 434f, LampX = 512f, LampY = 484f;
        /// <summary>
        /// Collects the lines that Host.Start's log receives; the curtain tests search it for "load
        /// WorldScene" to tell whether the scene changed.
        /// </summary>
        readonly StringWriter m_Log = new StringWriter();

        /// <summary>
        /// xUnit builds a new instance for every test, so each test starts the nap scene afresh;
        /// "jack" and "rosy" come after the log and a null argument.
        /// </summary>
        public NapTests() {
            Host.Start(NapScene.Name, m_Log, null, "jack", "rosy");
        }

        /// <summary>
        /// The side is "Guest" or "Host", which the code joins into the object names
        /// "GuestBlankets" and "HostBlankets".
        /// </summary>
        static BlanketController Blanket(string side) { return GameObject.Find(side + "Blankets").GetComponentInChildren<BlanketController>(); }
        /// <summary>
        /// Appends "s", so "Guest" looks up the object "Guests".
        /// </summary>
        static HeroController Hero(string side) { return GameObject.Find(side + "s").GetComponentInChildren<HeroController>(); }
        static LampController Lamp { get { return Object.FindObjectOfType<LampController>(); } }
        /// <summary>
        /// Finds the child named by key under the blanket's SoundSet, such as "Up" or "Down", and
        /// reports whether its AudioSource is playing now; a missing child ends in a
        /// NullReferenceException.
        /// </summary>
        static bool Playing(BlanketController blanket, string key) { return blanket.transform.Find("SoundSet/" + key).GetComponent<AudioSource>().isPlaying; }

        /// <summary>
        /// Moves the held finger in equal steps from y0 to y1 at a fixed x, with one engine step
        /// after each move, so the controller sees one position per frame. Because i starts at 1,
        /// the first move is already one step along and the last one lands exactly on y1. For
        /// example, 30 frames over 50 pixels is about 1.67 pixels a frame.
        /// </summary>
        static void Move(float x, float y0, float y1, int frames) {
            for (int i = 1; i <= frames; i++) {
                EngineHost.FingerMove(new Vector2(x, y0 + (y1 - y0) * i / frames));
                EngineHost.Step();
            }
        }

        /// <summary>
        /// Drags both blankets up 100 pixels, taps the lamp off, then waits 1.5 seconds so both
        /// friends can reach sleep before the callers check the nap's timeout.
        /// </summary>
        static void AllAsleep() {
            Host.Drag(GuestX, BlanketY, GuestX, BlanketY + 100f);
            Host.Drag(HostX, BlanketY, HostX, BlanketY + 100f);
            Host.Tap(LampX, LampY);
            Host.Wait(1.5f);
        }

        // Jobs

        [Fact]
        public void PullingABlanketFollowsTheFingerFrameByFrameAndAFlickFinishesIt() {
            var blanket = Blanket("Guest");
            // The finger goes down and the engine steps once before any movement, so the blanket
            // takes the touch first.
            EngineHost.FingerDown(new Vector2(GuestX, BlanketY));
            EngineHost.Step();
            // Thirty slow frames over 50 pixels: the blanket follows the finger but stays Off.
            Move(GuestX, BlanketY, BlanketY + 50f, 30);
            Assert.NotNull(blanket.Touch);
            // That is 0.6 / 0.9 × 9 = 6.
            Assert.Equal(6, blanket.BlanketAnimator.CurrentFrame);    // (-0.5 + 1.1) / 0.9 of frames 0..9
            Assert.Equal(BlanketState.Off, blanket.State);
            // Three fast frames of about 3.3 pixels each leave speed behind at release, which
            // finishes the pull to On with the Up sound.
            Move(GuestX, BlanketY + 50f, BlanketY + 60f, 3);
            EngineHost.FingerUp();
            EngineHost.Step();
            Assert.Equal(BlanketDrop.On, blanket.Drop);
            Assert.True(Playing(blanket, "Up"));
            // Half a second lets the blanket settle at its end frame, 9.
            Host.Wait(0.5f);
            Assert.Equal(BlanketState.On, blanket.State);
            Assert.Equal(9, blanket.BlanketAnimator.CurrentFrame);

            // The drag starts 30 pixels up, inside the raised blanket, and pulls 70 pixels down,
            // which sends it back Off.
            Host.Drag(GuestX, BlanketY + 30f, GuestX, BlanketY - 40f, 10);
            Assert.Equal(BlanketDrop.Off, blanket.Drop);
            Assert.True(Playing(blanket, "Down"));
            Host.Wait(0.5f);
            Assert.Equal(0, blanket.BlanketAnimator.CurrentFrame);
            // EngineHost.Exceptions gathers whatever the steps threw; an empty list means no step
            // threw.
            Assert.Empty(EngineHost.Exceptions);
        }

        [Fact]
        public void TappingAFriendTogglesItsBlanket() {
            // A tap on the host's body toggles only the host's blanket; the guest's blanket stays
            // Off the whole time.
            Host.Tap(HostX, HeroY);
            Assert.Equal(BlanketDrop.On, Blanket("Host").Drop);
            Assert.True(Playing(Blanket("Host"), "Up"));
            Host.Tap(HostX, HeroY);
            Assert.Equal(BlanketDrop.Off, Blanket("Host").Drop);
            Assert.Equal(BlanketDrop.Off, Blanket("Guest").Drop);
        }

        [Fact]
        public void AFingerSlidingOntoAFriendTogglesOnceAndIsBoundToIt() {
            // The finger starts above the guest, at y 700, and slides down onto its body.
            EngineHost.FingerDown(new Vector2(GuestX, 700f));
            EngineHost.Step();
            Move(GuestX, 700f, HeroY, 10);
            Move(GuestX, HeroY, HeroY - 20f, 4);    // bound to the friend now: no more toggles
            EngineHost.FingerUp();
            EngineHost.Step();
            // Exactly one toggle happened, so the blanket ends On rather than back Off.
            Assert.Equal(BlanketDrop.On, Blanket("Guest").Drop);
        }

        [Fact]
        public void AFriendUnderItsBlanketFallsAsleepAndWakesWithAYawnWhenItGoesDown() {
            var hero = Hero("Guest");
            // Pulling the blanket up starts IdleToSleep within 0.3 seconds and reaches Sleep by
            // 1.3 seconds.
            Host.Drag(GuestX, BlanketY, GuestX, BlanketY + 100f);
            Host.Wait(0.3f);
            Assert.Equal(HeroState.IdleToSleep, hero.State);
            Host.Wait(1f);
            Assert.Equal(HeroState.Sleep, hero.State);
            // Sleep and Idle are separate child renderers, and the state switches which one is
            // shown.
            Assert.True(hero.transform.Find("Sleep").GetComponent<Renderer>().enabled);
            Assert.False(hero.transform.Find("Idle").GetComponent<Renderer>().enabled);

            // Tapping the sleeping guest drops its blanket, which wakes it through Yawn back to
            // Idle; the host was never covered, so it stays Idle.
            Host.Tap(GuestX, HeroY);
            Host.Wait(0.5f);
            Assert.Equal(HeroState.Yawn, hero.State);
            Host.Wait(1f);
            Assert.Equal(HeroState.Idle, hero.State);
            Assert.Equal(HeroState.Idle, Hero("Host").State);
        }

        [Fact]
        public void AnIdleFriendYawnsWithinSevenSeconds() {
            bool yawned = false;
            // Stops at the first frame the host is in Yawn; the limit is seven seconds at sixty
            // steps a second plus five spare steps.
            for (int i = 0; i < 7 * 60 + 5 && !yawned; i++) {
                EngineHost.Step();
                yawned = Hero("Host").State == HeroState.Yawn;
            }
            Assert.True(yawned);
        }

        [Fact]
        public void TappingTheLampSquishesItAndTurnsItOffAndOn() {
            var lamp = Lamp;
            // The Dark overlay is inactive while the lamp starts On.
            Assert.False(lamp.Dark.gameObject.activeSelf);
            Host.Tap(LampX, LampY);
            Assert.Equal(LampState.Off, lamp.State);
            Assert.True(lamp.Dark.gameObject.activeSelf);
            Assert.True(lamp.Squish.enabled);
            Assert.True(lamp.GetComponent<AudioSource>().isPlaying);
            // One second later a tap 70 pixels right and 100 pixels up from the centre still hits
            // the lamp.
            Host.Wait(1f);
            Host.Tap(LampX + 70f, LampY + 100f);    // the hit area is twice the lamp's size
            Assert.Equal(LampState.On, lamp.State);
            Assert.False(lamp.Dark.gameObject.activeSelf);
        }

        [Fact]
        public void TheLampPulsesOnlyWhileOnWithBothBlanketsUp() {
            var lamp = Lamp;
            // With only the guest covered, the pulse stays off.
            Host.Drag(GuestX, BlanketY, GuestX, BlanketY + 100f);
            Host.Wait(0.5f);
            Assert.False(lamp.Pulse.enabled);
            Host.Drag(HostX, BlanketY, HostX, BlanketY + 100f);
            Host.Wait(0.6f);
            Assert.True(lamp.Pulse.enabled);
            // A y scale other than 1 shows that the pulse is actually changing the lamp.
            Assert.NotEqual(1f, lamp.transform.localScale.y);
            // Turning the lamp Off stops the pulse even though both blankets are still up.
            Host.Tap(LampX, LampY);
            Host.Wait(1f);
            Assert.False(lamp.Pulse.enabled);
        }

        [Fact]
        public void BothAsleepAndTheLampOffForTwoSecondsDrawsTheCurtainToTheWorld() {
            // Right after AllAsleep the nap is counting down in Timeout. Two seconds later it is
            // Complete, and two more seconds let the curtain reach the world load.
            AllAsleep();
            var nap = Object.FindObjectOfType<NapController>();
            Assert.Equal(NapState.Timeout, nap.State);
            Assert.Empty(EngineHost.Exceptions);
            Host.Wait(2f);
            Assert.Equal(NapState.Complete, nap.State);
            Host.Wait(2f);
            Assert.Contains("load WorldScene", m_Log.ToString());
        }

        // Rules

        [Fact]
        public void AGentleReleaseLetsTheBlanketSlideBackDown() {
            var blanket = Blanket("Host");
            EngineHost.FingerDown(new Vector2(HostX, BlanketY));
            EngineHost.Step();
            // A quick ten-frame pull over 50 pixels, whose speed is then lost while the finger
            // holds still.
            Move(HostX, BlanketY, BlanketY + 50f, 10);
            EngineHost.Step(20);    // held still: no flick left
            EngineHost.FingerUp();
            EngineHost.Step();
            // Let go partway up with no flick, the blanket falls Off with the Down sound and comes
            // to rest at frame 0.
            Assert.Equal(BlanketDrop.Off, blanket.Drop);
            Assert.True(Playing(blanket, "Down"));
            Host.Wait(0.5f);
            Assert.Equal(0, blanket.BlanketAnimator.CurrentFrame);
        }

        [Fact]
        public void AFingerDownOrAFriendWakingStopsTheNapFromEnding() {
            // A finger held away from the items, at 900,700, keeps the nap Active past its
            // two-second timeout. After the finger lifts, a tap on the guest drops its blanket and
            // wakes it, which also keeps the nap Active.
            AllAsleep();
            EngineHost.FingerDown(new Vector2(900f, 700f));
            Host.Wait(3f);
            Assert.Equal(NapState.Active, Object.FindObjectOfType<NapController>().State);
            EngineHost.FingerUp();
            Host.Tap(GuestX, HeroY);
            Host.Wait(3f);
            Assert.Equal(NapState.Active, Object.FindObjectOfType<NapController>().State);
            Assert.DoesNotContain("load WorldScene", m_Log.ToString());
        }
    }
}
