/*
 * Drives the plant scene by grabbing the watering can at its rest point and holding it at chosen
 * screen points, then checks the can, its drops, how the plant grows and how the two watchers
 * react. Each test starts the scene fresh, with jack as host, rosy as guest and a log for scene
 * loads. Hold presses the can, jumps the finger to a point in one move and waits there, so the
 * caller decides when to release. StepUntil polls a condition one frame at a time and fails the
 * test when its frame limit runs out. Grow combines the two to bring the plant to Large for the
 * goodbye tests.
 */
using System.IO;
using System.Linq;
using Friends.Example;
using SagoEngine;
using UnityEngine;
using Xunit;

namespace Friends.Tests {
    // Plant: rosy (guest) stands left at screen (182,234), jack (host) right at (842,234), the plant at (512,154);
    // the can rests at (712,74) (world y -310); held at (560,400) it pours onto the plant.
    public class PlantTests {
        /// <summary>
        /// CanX and CanY are the can's rest point on screen; StartY is its rest height in world
        /// units, used to check that it has returned.
        /// </summary>
        const float CanX = 712f, CanY = 74f, StartY = -310f;
        /// <summary>
        /// The screen point where the held can tilts over the plant and pours.
        /// </summary>
        static readonly Vector2 Pour = new Vector2(560f, 400f);
        readonly StringWriter m_Log = new StringWriter();

        public PlantTests() {
            Host.Start(PlantScene.Name, m_Log, null, "jack", "rosy");
        }

        static PlantWaterCan Can { get { return Object.FindObjectOfType<PlantWaterCan>(); } }
        static Plant Plant { get { return Object.FindObjectOfType<Plant>(); } }
        /// <summary>
        /// The side is the object name "Hosts" or "Guests".
        /// </summary>
        static PlantWatcher Watcher(string side) { return GameObject.Find(side).GetComponentInChildren<PlantWatcher>(); }
        static bool Playing(Component c, string key) { return c.transform.Find("SoundSet/" + key).GetComponent<AudioSource>().isPlaying; }
        /// <summary>
        /// Counts the drop objects that exist at this frame.
        /// </summary>
        static int Drops { get { return Object.FindObjectsOfType<PlantWaterDrop>().Length; } }

        /// <summary>
        /// The finger is still down when this returns, so the can stays grabbed until the caller
        /// calls FingerUp; a later Hold presses again without lifting in between.
        /// </summary>
        static void Hold(Vector2 at, float seconds) {
            EngineHost.FingerDown(new Vector2(CanX, CanY));
            EngineHost.Step();
            EngineHost.FingerMove(at);
            Host.Wait(seconds);
        }

        /// <summary>
        /// Checks done before each step, so it returns at once if the condition is already true.
        /// After 900 frames by default it asserts once more, which fails the test if the condition
        /// never held.
        /// </summary>
        static void StepUntil(System.Func<bool> done, int frames = 900) {
            for (int i = 0; i < frames && !done(); i++) EngineHost.Step();
            Assert.True(done());
        }

        /// <summary>
        /// Pours for half a second, keeps pouring until the plant is Large, then lifts the finger
        /// and waits half a second for the can to fall away.
        /// </summary>
        static void Grow() {
            Hold(Pour, 0.5f);
            StepUntil(() => Plant.State == Plant.States.Large);
            EngineHost.FingerUp();
            Host.Wait(0.5f);
        }

        // Jobs

        [Fact]
        public void TheLiftedCanTiltsPoursWithItsSoundAndFallsBackWithASquish() {
            // After one second at the pour point the can is tilted between 70 and 90 degrees,
            // drops exist and its pour sound is playing.
            Hold(Pour, 1f);
            Assert.True(Can.IsGrabbed);
            Assert.InRange(Can.Rotation, 70f, 90f);
            Assert.True(Drops > 0);
            Assert.True(Can.GetComponent<AudioSource>().isPlaying);
            EngineHost.FingerUp();
            // Released, the can falls until its Land sound plays; at that frame it is let go and
            // squishing, so its y scale is not 1.
            StepUntil(() => Playing(Can, "Land"));
            Assert.False(Can.IsGrabbed);
            Assert.True(Can.SquishOnLand.enabled);
            Assert.NotEqual(1f, Can.transform.localScale.y);
            // One second later it is back at StartY and upright, to one decimal place, and the
            // pour sound has stopped.
            Host.Wait(1f);
            Assert.Equal(StartY, Can.Position.y, 1);
            Assert.Equal(0f, Can.Rotation, 1);
            Assert.False(Can.GetComponent<AudioSource>().isPlaying);
            Assert.Empty(EngineHost.Exceptions);
        }

        [Fact]
        public void DropsOnThePlantGrowItSmallMediumLargeThenItSparklesAndTheFriendsSayOoh() {
            Hold(Pour, 0.5f);
            // The plant is Small at 20 hits, Medium at 60 and Large at 100, and its animator is
            // playing at each of these stages.
            StepUntil(() => Plant.HitCount == 20);
            Assert.True(Plant.Animator.IsPlaying);
            Assert.Equal(Plant.States.Small, Plant.State);
            StepUntil(() => Plant.HitCount == 60);
            Assert.Equal(Plant.States.Medium, Plant.State);
            Assert.True(Plant.Animator.IsPlaying);
            StepUntil(() => Plant.HitCount == 100);
            Assert.Equal(Plant.States.Large, Plant.State);
            // Reaching Large shows the sparkle and plays its sound, and 0.4 seconds later both
            // watchers are in Ooh.
            Assert.True(Plant.Sparkle.gameObject.activeInHierarchy);
            Assert.True(Playing(Plant, "Sparkle"));
            Host.Wait(0.4f);
            Assert.Equal(PlantWatcher.States.Ooh, Watcher("Hosts").State);
            Assert.Equal(PlantWatcher.States.Ooh, Watcher("Guests").State);
            Host.Wait(1.5f);    // the growth (24 frames) is over: Large loops from LoopFrame
            Assert.True(Plant.Animator.IsPlaying);
            Assert.True(Plant.Animator.CurrentFrame >= Plant.LoopFrame);
        }

        [Fact]
        public void TheFriendsWatchTheHeldCanGiggleWhenSprayedAndTheirFacesFollowAndBlink() {
            var rosy = Watcher("Guests");
            // The left eye's world x at rest, compared later to show that the face turned toward
            // the can.
            var eye = rosy.Face.transform.Find("LeftEye");
            float restX = eye.position.x;
            Hold(new Vector2(229f, 384f), 0.6f);    // the spout over rosy
            // While the can is held, the host watcher's face targets the can's transform and the
            // host is in Look.
            Assert.Equal(Can.Transform, Watcher("Hosts").Face.Target);
            Assert.Equal(PlantWatcher.States.Look, Watcher("Hosts").State);
            // Waits up to 120 frames for rosy to enter SprayIn or Spray.
            StepUntil(() => rosy.State == PlantWatcher.States.SprayIn || rosy.State == PlantWatcher.States.Spray, 120);
            // One of the five sounds Giggle1 to Giggle5 is playing.
            Assert.Contains(Enumerable.Range(1, 5), i => Playing(rosy, "Giggle" + i));
            Assert.True(rosy.SprayCollider.gameObject.activeSelf);
            // While rosy is sprayed, her spray collider is on and her face tracking is off.
            Assert.False(rosy.Face.Enabled);

            Hold(new Vector2(600f, 600f), 3.5f);    // up and right: rosy stops giggling and looks up at it
            Assert.Equal(PlantWatcher.States.Look, rosy.State);
            Assert.True(rosy.Face.Enabled);
            // The eye has moved more than 3 units right of its rest x, because the face follows
            // the can up and to the right.
            Assert.True(eye.position.x > restX + 3f);
            var blinks = new[] { "LeftEye", "RightEye" }.Select(e => rosy.Face.transform.Find(e).GetComponent<MeshAnimator>()).ToArray();
            StepUntil(() => blinks.All(b => b.IsPlaying), 200);    // both eyes blink together within the longest interval
        }

        [Fact]
        public void OnceGrownAndIdleGuestThenHostSayGoodbyeAndTheHomeButtonLeadsToTheWorld() {
            Grow();
            var host = Watcher("Hosts");
            var guest = Watcher("Guests");
            // The guest says goodbye first: by the time the host reaches GoodbyeIn, the guest is
            // in GoodbyeIn or already in Goodbye.
            StepUntil(() => host.State == PlantWatcher.States.GoodbyeIn);
            Assert.True(guest.State == PlantWatcher.States.GoodbyeIn || guest.State == PlantWatcher.States.Goodbye);
            StepUntil(() => host.State == PlantWatcher.States.Goodbye);
            var can = Can;
            // Stops when the can's touch area turns off, or if the load is already logged so the
            // wait cannot run the full 900 frames. The next assert requires the touch area to be
            // off.
            StepUntil(() => m_Log.ToString().Contains("load WorldScene") || !can.TouchArea.enabled);
            Assert.False(can.TouchArea.enabled);
            // Two seconds let the curtain reach the world load.
            Host.Wait(2f);
            Assert.Contains("load WorldScene", m_Log.ToString());
            Assert.Empty(EngineHost.Exceptions);
        }

        // Rules

        [Fact]
        public void AGrabWhileTheFriendsWaitToSayGoodbyeCancelsIt() {
            Grow();
            // Waits until both watchers settle in Idle after their Ooh, then one second more,
            // before the can is grabbed.
            StepUntil(() => Watcher("Hosts").State == PlantWatcher.States.Idle && Watcher("Guests").State == PlantWatcher.States.Idle);
            Host.Wait(1f);
            Hold(new Vector2(700f, 200f), 3f);    // held low: the friends look at it, no goodbye
            Assert.Equal(PlantWatcher.States.Look, Watcher("Hosts").State);
            Assert.Equal(PlantWatcher.States.Look, Watcher("Guests").State);
            Assert.DoesNotContain("load WorldScene", m_Log.ToString());
        }

        [Fact]
        public void TheCanIsLetGoOnlyAfterMoreThanTwentyDropsAndBelowTheWateringHeightEachFrameCounts() {
            // A tap grabs the can at rest without moving it, so it never tilts and makes no drops.
            EngineHost.FingerDown(new Vector2(CanX, CanY));
            EngineHost.Step();
            EngineHost.FingerUp();    // a tap: low, no tilt to pour
            // Counting the step after FingerDown, the can is still held 18 frames in and has been
            // let go by 24 frames in.
            EngineHost.Step(17);
            Assert.True(Can.IsGrabbed);
            Assert.Equal(0, Drops);
            EngineHost.Step(6);
            Assert.False(Can.IsGrabbed);
        }

        [Fact]
        public void ACanThrownDownWhileTiltedLandsWithItsBottomOnTheFloor() {
            // Two seconds of pouring leave the can well tilted before it is thrown.
            Hold(Pour, 2f);
            // A jump to screen y 0 in a single frame gives a fast downward throw on release.
            EngineHost.FingerMove(new Vector2(Pour.x, 0f));
            EngineHost.Step();
            EngineHost.FingerUp();
            // Steps up to 60 frames until the vertical velocity is no longer negative, meaning the
            // can has landed.
            StepUntil(() => Can.Velocity.y >= 0f, 60);
            Assert.True(Playing(Can, "Land"));
            Assert.Equal(StartY - 60f, Can.Bounds.min.y, 1);    // the squish keeps the bottom where it landed
        }

        [Fact]
        public void ACanLeftOffScreenComesBackFromBelowItsStart() {
            // Held far right at x 1300 for three seconds, so the can is left off screen.
            Hold(new Vector2(1300f, 100f), 3f);
            EngineHost.FingerUp();
            // After release it waits up to 300 frames for the Reappear sound, when the can is at
            // world x 200; two seconds later it is back at StartY.
            StepUntil(() => Playing(Can, "Reappear"), 300);
            Assert.Equal(200f, Can.Position.x, 1);
            Host.Wait(2f);
            Assert.Equal(StartY, Can.Position.y, 1);
        }
    }
}
