/*
 * The constructor starts the Birdhouse scene fresh for each test, since xUnit makes a new class
 * instance per test. The scene starts with jack as host and rosy as guest, logging to a writer.
 * Tests press, move and lift fingers at nail tops or at a free point, and check the hammer, the
 * nails, the birdhouse, the bird and both friends. WaitFor steps the engine until a condition
 * holds or a step budget runs out. DriveAllNails and Complete are the shared lead-ins for tests
 * that start from a finished house.
 */
using System;
using System.IO;
using System.Linq;
using Friends.Birdhouse;
using Friends.Example;
using UnityEngine;
using Xunit;

namespace Friends.Tests {
    // Birdhouse: rosy (guest) left at screen x 179, jack (host) right at x 845; the nails' tops at (384|640, 627|371),
    // the bird in the house at (512,512), the hammer on the table at (512,128); (850,700) is clear of every nail.
    public class BirdhouseTests {
        /// <summary>
        /// No nail is near this point, so a press here grabs the hammer instead of aiming at a
        /// nail.
        /// </summary>
        const float FreeX = 850f, FreeY = 700f;
        readonly StringWriter m_Log = new StringWriter();

        public BirdhouseTests() {
            Host.Start(BirdhouseScene.Name, m_Log, null, "jack", "rosy");
        }

        /// <summary>
        /// SingleOrDefault gives null once no hammer is found, which the reveal test uses to see
        /// that it was stashed.
        /// </summary>
        static HammerItem Hammer { get { return UnityEngine.Object.FindObjectsOfType<HammerItem>().SingleOrDefault(); } }
        static BirdhouseController House { get { return UnityEngine.Object.FindObjectOfType<BirdhouseController>(); } }
        static SceneController Scene { get { return UnityEngine.Object.FindObjectOfType<SceneController>(); } }
        static HeroController Rosy { get { return Scene.Guest; } }
        static HeroController Jack { get { return Scene.Host; } }
        static NailController[] Nails { get { return House.Nails; } }
        static Vector2 Screen(Transform t) { return Camera.main.WorldToScreenPoint(t.position); }
        static Vector2 Top(NailController nail) { return Screen(nail.Top); }
        static bool Played(Component c, string key) { return c.transform.Find("SoundSet/" + key).GetComponent<AudioSource>().isPlaying; }
        static string Shown(HeroController hero) { return hero.CurrentAnimator.name; }

        /// <summary>
        /// Takes at most seconds * 60 steps and stops early once done holds. For example, the
        /// default 5 gives up to 300 steps. The result is a final check of done, so a timeout
        /// returns false.
        /// </summary>
        static bool WaitFor(Func<bool> done, float seconds = 5f) {
            for (int i = 0; i < seconds * 60 && !done(); i++) EngineHost.Step();
            return done();
        }

        // Every nail driven home by a finger held on each in turn.
        static void DriveAllNails() {
            // One finger stays down and is moved from nail to nail. Each nail must reach Complete
            // within WaitFor's default budget before the finger moves on.
            EngineHost.FingerDown(Top(Nails[0]));
            foreach (var nail in Nails) {
                EngineHost.FingerMove(Top(nail));
                Assert.True(WaitFor(() => nail.State == NailState.Complete));
            }
            EngineHost.FingerUp();
            EngineHost.Step();
        }

        static void Complete() {
            DriveAllNails();
            Assert.True(WaitFor(() => House.State == BirdhouseState.Complete, 8f));
        }

        // Jobs

        [Fact]
        public void ATouchOnNothingGrabsTheHammerTheFriendsPuppetAndGoBackToIdleTwoSecondsAfterItIsLetGo() {
            // Held for 3 s, rosy keeps the Puppet animation, showing there is no timeout while the
            // hammer is grabbed. After release jack is still in Puppet at 1.5 s and Idle by 2.5 s.
            // The PuppetToIdle animation plays before Idle.
            EngineHost.FingerDown(new Vector2(FreeX, FreeY));
            EngineHost.Step();
            Assert.Equal(ActivityItem.STATE_GRABBED, Hammer.State);
            Assert.Equal(HeroState.Puppet, Rosy.State);
            Assert.Same(Hammer.transform, Jack.Face.Target);
            Host.Wait(3f);    // held: no timeout
            Assert.Equal("Puppet", Shown(Rosy));
            Assert.True((Screen(Hammer.transform) - new Vector2(FreeX, FreeY)).magnitude < 80f);
            EngineHost.FingerUp();
            Host.Wait(1.5f);
            Assert.Equal(HeroState.Puppet, Jack.State);
            Host.Wait(1f);
            Assert.Equal(HeroState.Idle, Jack.State);
            Assert.Equal("PuppetToIdle", Shown(Jack));
            Host.Wait(1f);
            Assert.Equal("Idle", Shown(Jack));
            Assert.Empty(EngineHost.Exceptions);
        }

        [Fact]
        public void AHammerDroppedOffScreenComesBackUp() {
            // Dragging to x 1020, near the right edge, drops the hammer off screen. It respawns
            // unseen, is free after 0.8 s around y -0.5, and one second later rests with its
            // bottom at -1.3.
            Host.Drag(FreeX, FreeY, 1020f, FreeY, 20);
            Assert.True(WaitFor(() => Hammer.State == HammerItem.STATE_RESPAWN));
            Assert.False(Hammer.Renderer.isVisible);
            Host.Wait(0.8f);
            Assert.Equal(ActivityItem.STATE_FREE, Hammer.State);
            Assert.Equal(-0.5f, Hammer.Bounds.center.y, 1);
            Host.Wait(1f);
            Assert.Equal(-1.3f, Hammer.Bounds.min.y, 2);    // back on the table
        }

        [Fact]
        public void ATapAtANailsTopSwingsTheHammerAndTheFourthHitDrivesItHome() {
            var nail = Nails[0];
            var y0 = nail.transform.position.y;
            Host.Tap(Top(nail).x, Top(nail).y);
            Assert.Equal(HammerItem.STATE_PREPARE_TO_SWING, Hammer.State);
            Assert.True(WaitFor(() => Hammer.State == HammerItem.STATE_SWING));
            Assert.True(Played(Hammer, "Swing"));
            Assert.True(((Vector2)nail.Top.position - (Vector2)Hammer.transform.Find("Container/Head").position).magnitude < 0.01f);
            Assert.True(WaitFor(() => nail.State == NailState.Drive));
            Assert.True(Played(Hammer, "Nail1") || Played(Hammer, "Nail2"));
            Assert.True(WaitFor(() => nail.State == NailState.Idle));
            // The first hit sinks the nail 0.04. After the fourth hit the total drop is 0.2, so
            // hits two to four cover the remaining 0.16.
            Assert.Equal(y0 - 0.04f, nail.transform.position.y, 3);    // a fifth of Top to Bottom
            for (int hit = 2; hit <= 4; hit++) {
                Assert.NotEqual(NailState.Complete, nail.State);
                Host.Wait(1f);
                Host.Tap(Top(nail).x, Top(nail).y);
                // Each next tap waits until the drive is over, the nail is no longer completing
                // and the hammer is free again.
                Assert.True(WaitFor(() => nail.State != NailState.Drive && !nail.IsCompleting && Hammer.State == ActivityItem.STATE_FREE));
            }
            Assert.Equal(NailState.Complete, nail.State);
            Assert.False(nail.GetComponent<Renderer>().enabled);
            Assert.Equal(y0 - 0.2f, nail.transform.position.y, 3);
        }

        [Fact]
        public void TheHammerHeldOverANailSwingsAgainAndAgainAndATapOnAnotherNailIsQueued() {
            // A hammer held over nail 1 keeps swinging until that nail is complete, while nail 0,
            // never aimed at, stays Idle. A second finger, index 1, taps nail 3 while nail 2 is
            // being driven. That tap must be served after the current drive.
            EngineHost.FingerDown(new Vector2(FreeX, FreeY));
            EngineHost.Step();
            EngineHost.FingerMove(Top(Nails[1]));
            Assert.True(WaitFor(() => Hammer.State == HammerItem.STATE_PREPARE_TO_SWING, 0.5f));
            Assert.True(WaitFor(() => Nails[1].State == NailState.Complete));
            Assert.Equal(NailState.Idle, Nails[0].State);

            EngineHost.FingerMove(Top(Nails[2]));
            Assert.True(WaitFor(() => Nails[2].State == NailState.Drive));
            EngineHost.FingerDown(Top(Nails[3]), 1);    // another finger taps the last nail
            EngineHost.Step();
            EngineHost.FingerUp(1);
            EngineHost.FingerUp();
            Assert.True(WaitFor(() => Nails[3].State == NailState.Drive));
            Assert.True(Nails[2].transform.position.y < Nails[2].Offset.y);
        }

        [Fact]
        public void WhenEveryNailIsHomeTheBirdhouseSparklesTheHammerFallsAwayAndABirdMovesIn() {
            DriveAllNails();
            Assert.True(WaitFor(() => House.State == BirdhouseState.Reveal, 1f));
            Assert.Equal(HeroState.Celebrate, Rosy.State);
            Assert.Equal(SparkleState.Running, House.Sparkle.State);
            Assert.True(Played(House, "Sparkle"));
            Assert.True(House.BounceScale.enabled);
            // The hammer is cached before it vanishes, so its state can still be read after it has
            // been stashed.
            var hammer = Hammer;
            Assert.True(WaitFor(() => !Hammer, 1f));    // fell off the screen and was stashed
            Assert.Equal(0, hammer.State);

            Assert.True(WaitFor(() => House.State == BirdhouseState.Bird));
            Assert.Equal(BirdState.Appear, House.Bird.State);
            Assert.Equal(HeroState.Puppet, Jack.State);
            Assert.Same(House.transform.Find("FaceTarget"), Jack.Face.Target);
            Assert.True(WaitFor(() => House.Bird.State == BirdState.Tweet));
            Assert.True(WaitFor(() => House.State == BirdhouseState.React));
            Assert.Equal(SparkleState.Stopped, House.Sparkle.State);
            Assert.Equal(HeroState.Laugh, Rosy.State);
            Assert.True(WaitFor(() => House.State == BirdhouseState.Complete));
            Assert.Empty(EngineHost.Exceptions);
        }

        [Fact]
        public void TappingTheSettledBirdMakesItTweetAndATapDuringATweetAsksForOneMore() {
            Complete();
            var bird = House.Bird;
            var at = Screen(bird.transform);
            // The second tap at 0.5 s only sets the flag. At 1.1 s a second tweet is playing, and
            // the bird reaches Complete within another 1.1 s.
            Host.Tap(at.x, at.y);
            Assert.Equal(BirdState.Tweet, bird.State);
            Host.Wait(0.5f);
            Host.Tap(at.x, at.y);
            Assert.True(bird.TouchedWhileTweeting);
            Host.Wait(0.6f);    // the first tweet is over: a second one plays
            Assert.Equal(BirdState.Tweet, bird.State);
            Assert.True(WaitFor(() => bird.State == BirdState.Complete, 1.1f));
        }

        [Fact]
        public void LeftAloneTheGuestThenTheHostSayGoodbyeAndTheCurtainGoesToTheWorldAPressCancels() {
            Complete();
            // The guest says goodbye within 2.2 s of completion and the host one second later. A
            // press then returns both to Idle, and the scene keeps running as long as the finger
            // stays down.
            Assert.True(WaitFor(() => Scene.State == SceneState.Goodbye, 2.2f));
            Assert.Equal(HeroState.Goodbye, Rosy.State);
            Assert.Equal(HeroState.Idle, Jack.State);
            Host.Wait(1f);
            Assert.Equal(HeroState.Goodbye, Jack.State);
            EngineHost.FingerDown(new Vector2(FreeX, FreeY));
            EngineHost.Step();
            Assert.Equal(HeroState.Idle, Rosy.State);
            Assert.Equal(HeroState.Idle, Jack.State);
            Host.Wait(3f);    // no timeout while the finger is down
            Assert.Equal(SceneState.Running, Scene.State);
            EngineHost.FingerUp();
            Host.Wait(6f);
            Assert.Contains("load WorldScene", m_Log.ToString());
        }

        // Rules

        [Fact]
        public void ADrivenNailTakesNoMoreHitsAndATapAtItGrabsTheHammerInstead() {
            var nail = Nails[0];
            EngineHost.FingerDown(Top(nail));
            Assert.True(WaitFor(() => nail.State == NailState.Complete));
            EngineHost.FingerUp();
            Host.Wait(1f);
            var y = nail.transform.position.y;
            // Drive on a completed nail returns false and leaves its y unchanged. A press at its
            // top grabs the hammer instead and keeps it grabbed.
            Assert.False(nail.Drive(0.2f));
            EngineHost.FingerDown(Top(nail));
            EngineHost.Step();
            Assert.Equal(ActivityItem.STATE_GRABBED, Hammer.State);
            Host.Wait(1f);
            Assert.Equal(ActivityItem.STATE_GRABBED, Hammer.State);
            Assert.Equal(y, nail.transform.position.y);
        }
    }
}
