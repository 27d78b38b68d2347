/*
 * Drives the world scene from the title screen through a host that taps, holds fingers and steps
 * engine frames, then checks hero animation states, positions, camera height, houses, balloons,
 * windows and Easter eggs. Every test begins with StartWorld, which clears the shared Log and
 * waits for the title to settle. Most then call ChooseJack to drop the hero onto the street before
 * acting. Frames turns a per-frame probe into a list of state changes. NoErrors, run at the end of
 * most tests, reads engine exceptions and the log gathered since StartWorld.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Friends.Easter;
using Friends.Example;
using SagoApp;
using UnityEngine;
using Xunit;
using State = WalkingCharacterAnimatorController.WalkingAnimationState;

namespace Friends.Tests {
    // The world: from the title, jack is at x -400 in the sky UI (screen 112,384); the ground is y 0 and the camera rests at y 126.
    public class WorldTests {
        /// <summary>
        /// Static and shared by every test in the class; StartWorld empties its builder so that
        /// NoErrors only sees the current test's output.
        /// </summary>
        static readonly StringWriter Log = new StringWriter();

        /// <summary>
        /// A null theme lets the host pick; tests pass "easter" or "default" to force one. The tap
        /// at 512,384 and the 3 second wait must come before any tap on a hero icon.
        /// </summary>
        static void StartWorld(string theme = null) {
            Log.GetStringBuilder().Clear();
            Host.Start("Title", Log, theme);
            Host.Tap(512f, 384f);
            Host.Wait(3f);
        }

        /// <summary>
        /// 180 frames is long enough for the fall, the landing and the settle into Idle that the
        /// first test expects.
        /// </summary>
        static List<State> ChooseJack() {
            Host.Tap(112f, 384f);
            return Frames(180, () => Sprite.State);
        }

        /// <summary>
        /// Records a value only when it differs from the last one recorded, so Idle, Idle, Turn,
        /// Walk, Walk becomes Idle, Turn, Walk. A value that comes back after a change is added
        /// again. The first probe runs after the first Step, so the state before stepping is never
        /// seen.
        /// </summary>
        static List<T> Frames<T>(int frames, System.Func<T> probe) {
            var seen = new List<T>();
            for (int i = 0; i < frames; i++) {
                EngineHost.Step();
                if (seen.Count == 0 || !seen[seen.Count - 1].Equals(probe())) seen.Add(probe());
            }
            return seen;
        }

        static GameObject Go(string path) { return GameObject.Find(path); }
        static WalkingHeroBehaviour Hero { get { return WalkingHeroBehaviour.Current; } }
        static WalkingCharacterAnimatorController Sprite { get { return Hero.GetComponentInChildren<WalkingCharacterAnimatorController>(); } }
        static Vector3 CameraPos { get { return Camera.main.transform.position; } }

        /// <summary>
        /// First throws if no dump line starts with "World/WalkingHero ". The value is the text
        /// between the first and second '=', trimmed.
        /// </summary>
        static string HeroState { get { return Host.Dump().Split('\n').First(l => l.StartsWith("World/WalkingHero ")).Split('=')[1].Trim(); } }

        // The walk's frames played per engine frame while a finger holds at screen x.
        static float WalkRate(float x) {
            var ma = Sprite.GetComponent<SagoEngine.MeshAnimator>();
            EngineHost.FingerDown(new Vector2(x, 258f));
            // frames adds the number of animation frames advanced each step, modulo the loop
            // length, so a wrap still counts forward. With LastFrame 9, last 8 and current 1, (1 -
            // 8 + 10) % 10 = 3.
            int frames = 0, steps = 0, last = ma.CurrentFrame;
            for (int i = 0; i < 60; i++) {
                EngineHost.Step();
                // Only steps in Walk_Right count, so the turn before the walk does not lower the
                // rate.
                if (Sprite.State == State.Walk_Right) { frames += (ma.CurrentFrame - last + ma.LastFrame + 1) % (ma.LastFrame + 1); steps++; }
                last = ma.CurrentFrame;
            }
            // The 2 second wait lets the hero come to rest, so a second call starts from standing.
            EngineHost.FingerUp();
            Host.Wait(2f);
            return (float)frames / steps;
        }

        /// <summary>
        /// "no receiver" in the log is treated as a failure even when no exception was thrown.
        /// </summary>
        static void NoErrors() {
            Assert.Empty(EngineHost.Exceptions);
            Assert.DoesNotContain("no receiver", Log.ToString());
        }

        [Fact]
        public void TapOnAHeroInTheSkyMakesItFallOntoTheStreetWithTheCameraAndHidesItsHouse() {
            StartWorld();
            // Precision 0 rounds both values to whole units before comparing.
            Assert.Equal(1200f, CameraPos.y, 0);
            Assert.False(Hero.IsVisible());

            var states = ChooseJack();

            // SkipWhile drops whatever came before the first Fall, and the rest must be exactly
            // these three states in this order.
            Assert.Equal(new[] { State.Fall, State.Fall_Xfer_Idle, State.Idle }, states.SkipWhile(s => s != State.Fall).ToArray());
            Assert.True(Hero.IsVisible());
            Assert.Equal("jack", Hero.heroName);
            Assert.Equal(new Vector3(-400f, 0f, 0f), Hero.transform.position);
            Assert.Equal("jack_Idle", Hero.GetComponentInChildren<SagoEngine.MeshAnimator>().Animation.name);
            Assert.Equal(126f, CameraPos.y, 0);
            Assert.Null(Go("World/Slot_jack/House"));
            Assert.NotNull(Go("World/Slot_jinja/House"));
            Assert.Equal(-1200f, Go("World/Slot_jack/Balloon").transform.position.x, 1);
            NoErrors();
        }

        [Fact]
        public void HeldFingerWalksTheHeroThereWithTheCameraLayersAndWindowsFollowing() {
            StartWorld();
            ChooseJack();
            float camX = CameraPos.x, hillsX = Go("World/Hills").transform.position.x;

            EngineHost.FingerDown(new Vector2(1000f, 258f));
            var states = Frames(240, () => Sprite.State);
            EngineHost.FingerUp();
            Host.Wait(0.5f);

            // The first three recorded changes must be Idle, Turn_Right, Walk_Right, so the turn
            // comes before the walk.
            Assert.Equal(new[] { State.Idle, State.Turn_Right, State.Walk_Right }, states.Take(3).ToArray());
            // A localScale x of -1 is the sprite mirrored while walking right.
            Assert.Equal(-1f, Sprite.transform.localScale.x);
            Assert.True(Hero.transform.position.x > 1500f);
            Assert.True(CameraPos.x - camX > 1500f);
            // The hills must move half as far as the camera, to the nearest unit.
            Assert.Equal((CameraPos.x - camX) * 0.5f, Go("World/Hills").transform.position.x - hillsX, 0);
            Assert.Equal(CameraPos.x, Go("World/Sky").transform.position.x, 1);
            var tiles = Go("World/Hills").GetComponentsInChildren<InfiniteScrolling>().Select(t => t.transform.position.x).ToArray();
            // Samples every 64 units across the 1024 units centred on the camera; each sample must
            // lie inside some tile that starts at or before it and spans 1480 units. For example,
            // with the camera at 2000 the samples run from 1488 to 2512.
            for (float p = CameraPos.x - 512f; p <= CameraPos.x + 512f; p += 64f) Assert.Contains(tiles, x => x <= p && p <= x + 1480f);
            Assert.True(tiles.Length <= 3);
            Assert.All(Go("World/Hills").GetComponentsInChildren<MeshRenderer>(), r => Assert.Equal(200f, r.placeholderSize.y));
            NoErrors();
        }

        [Fact]
        public void AWindowGreetsTheHeroWhileNearAndClosesWhenItWalksAway() {
            StartWorld();
            ChooseJack();
            var window = Go("World/Slot_jinja/House/Window").GetComponent<HouseWindowAnimationController>();
            // currentState is private, so it is read by reflection and compared through ToString.
            var state = typeof(HouseWindowAnimationController).GetField("currentState", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
            Assert.Equal("idle", state.GetValue(window).ToString());

            EngineHost.FingerDown(new Vector2(1000f, 258f));
            // The finger stays down for all 120 frames, and within them the window must go idle,
            // window_out, empty with nothing in between.
            var states = Frames(120, () => state.GetValue(window).ToString());

            Assert.Equal(new[] { "idle", "window_out", "empty" }, states.ToArray());
            NoErrors();
        }

        [Fact]
        public void TapOnABalloonRidesTheHeroUpAndBackToTheChoiceWhichResetsTheBalloons() {
            StartWorld();
            ChooseJack();
            var seat = Go("World/Slot_jinja/Balloon/Seat");
            var art = Go("World/Slot_jinja/Balloon/Seat/Art");

            Host.Tap(376f, 398f);
            // TweenSquish must switch on once and then off again during the ride.
            var squished = Frames(240, () => seat.GetComponent<TweenSquish>().enabled);

            Assert.Equal(new[] { false, true, false }, squished.ToArray());
            Assert.Equal("wait_for_respawn", HeroState);
            Assert.False(Hero.IsVisible());
            Assert.Equal("guest", HostGuestActivities.guestName);
            // After the wait the camera must be back up at the choice height of 1200.
            Host.Wait(3f);
            Assert.Equal(1200f, CameraPos.y, 0);
            Assert.Equal(Vector3.zero, art.transform.localScale);
            Assert.True(seat.transform.position.y > 250f);

            // This tap picks rosy; the balloons are checked as reset only after this second
            // choice.
            Host.Tap(712f, 384f);
            Host.Wait(1.5f);
            Assert.Equal(Vector3.one, art.transform.localScale);
            Assert.Equal(Vector3.zero, seat.transform.localPosition);
            // Jack's balloon sits at -950 here, not at the -1200 it moves to while jack is chosen.
            Assert.Equal(-950f, Go("World/Slot_jack/Balloon").transform.position.x, 1);
            Assert.NotNull(Go("World/Slot_jack/House"));
            Assert.Null(Go("World/Slot_rosy/House"));
            Assert.Equal("rosy", Hero.heroName);
            NoErrors();
        }

        [Fact]
        public void AFastWalkPlaysItsFramesFasterThanASlowOne() {
            StartWorld();
            ChooseJack();
            float slow = WalkRate(600f), fast = WalkRate(1000f);
            // 1000 holds further from the hero than 600, and the faster walk must play more than
            // one and a half times as many frames per engine frame.
            Assert.True(fast > slow * 1.5f);
            NoErrors();
        }

        [Fact]
        public void WithTheEasterThemeATappedEggBouncesPeepsAndLetsOutItsChick() {
            StartWorld("easter");
            ChooseJack();
            var egg = Go("World/Eggs").transform.GetChild(0);
            Assert.Equal(4, Go("World/Eggs").transform.childCount);

            Host.Tap(476f, 218f);
            // Checked before any wait, so the bounce must start on the same frame as the tap.
            Assert.True(egg.localScale.x > 1f);
            Assert.True(egg.GetComponent<BounceScaleBehaviour>().enabled);
            Host.Wait(0.4f);

            Assert.False(egg.GetComponent<Renderer>().enabled);
            Assert.Contains("playing=Peep", Host.Dump());
            Assert.NotNull(GameObject.Find("EggBurst(Clone)"));
            var chick = Object.FindObjectOfType<EasterChickGround>();
            Assert.Equal(EasterChickGround.EasterChickGroundState.Hatch, chick.State);
            float x = chick.transform.position.x;
            Host.Wait(1f);
            Assert.Equal(EasterChickGround.EasterChickGroundState.Run, chick.State);
            Assert.True(chick.transform.position.x > x);
            Assert.Null(GameObject.Find("EggBurst(Clone)"));
            Host.Wait(4f);
            // Unity's overloaded == reports destroyed objects as null, so this checks that the
            // chick and the egg were destroyed.
            Assert.True(chick == null);
            Assert.True(egg == null);
            NoErrors();
        }

        [Fact]
        public void TheSmallBehavioursRunOnTheWorldObjects() {
            StartWorld();
            var icon = Go("World/SelectHouseUI/jack").transform;
            var sun = Go("World/Sky/Sun").transform;
            var bird = Go("World/Bird").transform;
            Host.Wait(0.5f);

            // The icon must have moved off 1200 but stay within 10 units of it.
            Assert.NotEqual(1200f, icon.position.y);
            Assert.InRange(icon.position.y, 1190f, 1210f);
            Assert.NotEqual(Quaternion.identity, sun.rotation);
            Assert.True(bird.position.x > -900f);
            Assert.Equal("petal", ((ParticleSystemRenderer)Go("World/Sky/Petals").GetComponent<Renderer>()).mesh.name);
            Host.Wait(6f);
            // After 6.5 seconds in all, the bird must rest exactly on this point, and its
            // TweenToPosition component must be gone.
            Assert.Equal(new Vector3(900f, 650f, 25f), bird.position);
            Assert.Null(bird.GetComponent<TweenToPosition>());
            NoErrors();
        }

        // Rules the jobs rest on.

        [Fact]
        public void ABalloonSetToGrowOverTwoSecondsReachesFullSizeAtTwo() {
            StartWorld();
            var scale = Object.FindObjectOfType<BalloonScale>();
            // duration is set through Kit by name; Reset must follow so the growth restarts with
            // the new value.
            Kit.Set(scale, "duration", 2f);
            scale.GetComponentInParent<HeavenBalloonRideBehaviour>().Reset();
            // At 1.5 seconds the growth must still be running, and at 2.1 seconds the scale must
            // be 1 to three decimals.
            Host.Wait(1.5f);
            Assert.True(scale.enabled);
            Host.Wait(0.6f);
            Assert.Equal(1f, scale.transform.localScale.x, 3);
        }

        [Fact]
        public void WithoutTheEasterThemeTheEggsRemoveThemselves() {
            StartWorld("default");
            Assert.False(Friends.Easter.Easter.IsEasterNow);
            // With the default theme the Eggs object stays but has no children.
            Assert.Equal(0, Go("World/Eggs").transform.childCount);
        }

        [Fact]
        public void AFingerPutDownWhileTheHeroFallsIsNotFollowed() {
            StartWorld();
            Host.Tap(112f, 384f);
            // The finger goes down while the hero is still falling and stays down for the whole
            // wait, yet the hero must stay at -400.
            EngineHost.FingerDown(new Vector2(1000f, 258f));
            Host.Wait(3f);
            Assert.Equal(-400f, Hero.transform.position.x);
        }

        [Fact]
        public void AmbienceIsLouderOnTheGroundThanUpAtTheChoice() {
            StartWorld();
            var ambience = Go("World/Ambience").GetComponent<AudioSource>();
            // The volume must go from 0.2 up at the choice to 1 on the ground, to two decimals.
            Assert.Equal(0.2f, ambience.volume, 2);
            ChooseJack();
            Assert.Equal(1f, ambience.volume, 2);
            Assert.True(ambience.isPlaying);
        }

        [Fact]
        public void ABalloonTapWhileTheHeroGoesToADoorIsIgnored() {
            StartWorld();
            ChooseJack();
            // This tap sets the hero walking to a house. The balloon tap 0.3 seconds later must
            // leave the state at walking_next_to_house.
            Host.Tap(806f, 298f);
            Host.Wait(0.3f);
            Host.Tap(376f, 398f);
            Host.Wait(0.3f);
            Assert.Equal("walking_next_to_house", HeroState);
        }
    }
}
