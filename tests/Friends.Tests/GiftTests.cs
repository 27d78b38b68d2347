/*
 * Plays the Gift scene. The constructor starts the scene and waits 2 s, by which GiftRed rests on
 * the table in Idle. Tests tap, drag or fling the gift, then read the two friends' HeroController
 * states, the gift animator's state and the scene controller's State and LastHero. Helpers look up
 * objects with FindObjectOfType on every access, so values stay current after gifts change. Opened
 * taps a friend and waits for the whole opening sequence to finish.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Friends.Example;
using Friends.Gift;
using SagoEngine;
using UnityEngine;
using Xunit;

namespace Friends.Tests {
    // Gift: rosy (guest) stands left at screen x 332, jack (host) right at 692, both 300 wide, y 214-514;
    // a gift falls from the top and rests on the table at (512,284); a toy rests at y 274.
    public class GiftTests {
        readonly StringWriter m_Log = new StringWriter();

        public GiftTests() {
            Host.Start(GiftScene.Name, m_Log, null, "jack", "rosy");
            Host.Wait(2f);
        }

        static SceneController Scene { get { return Object.FindObjectOfType<SceneController>(); } }
        static GiftItemController Gifts { get { return Object.FindObjectOfType<GiftItemController>(); } }
        /// <summary>
        /// Null while no gift is in play, between one gift leaving and the next arriving.
        /// </summary>
        static GiftItem Gift { get { return Gifts.Current; } }
        static HeroController Rosy { get { return Scene.Guest; } }
        static HeroController Jack { get { return Scene.Host; } }
        static Vector3 Screen(Component c) { return Camera.main.WorldToScreenPoint(c.transform.position); }
        /// <summary>
        /// Treats an animator as shown when its Renderer is enabled.
        /// </summary>
        static bool Shown(MeshAnimator a) { return a.GetComponent<Renderer>().enabled; }
        static bool Playing(string key) { return Gift.ToySoundSet.transform.Find(key).GetComponent<AudioSource>().isPlaying; }

        /// <summary>
        /// y 420 lies inside the friends' 214 to 514 band, so the tap hits the friend at x. The 4 s
        /// covers 0.9 s to Open, 2.1 s to Opened and Ooh, 3.2 s to HighFive and 4.0 s back to Idle.
        /// </summary>
        static void Opened(float x) {
            Host.Tap(x, 420f);
            Host.Wait(4f);
        }

        // Jobs

        [Fact]
        public void AGiftFallsOntoTheTableWhileTheFriendsPuppetTowardIt() {
            // Starts again to watch the fall. At 0.3 s the gift is still above y 300, rosy
            // puppets, jack looks at it and the controller's sound plays. By 1.8 s it rests at
            // (512, 284).
            Host.Start(GiftScene.Name, m_Log, null, "jack", "rosy");
            Host.Wait(0.3f);
            Assert.Equal("GiftRed", Gift.name);
            Assert.True(Screen(Gift).y > 300f);
            Assert.Equal(HeroState.Puppet, Rosy.State);
            Assert.Same(Gift.transform, Jack.Face.Target);
            Assert.True(Gifts.GetComponent<AudioSource>().isPlaying);
            Host.Wait(1.5f);
            Assert.True(Gift.IsRestingOnFloor);
            Assert.Equal(512f, Screen(Gift).x, 1f);
            Assert.Equal(284f, Screen(Gift).y, 1f);
            Assert.Equal(GiftAnimatorState.Idle, Gift.Animator.State);
            Assert.Empty(EngineHost.Exceptions);
        }

        [Fact]
        public void LetGoSlowlyOverAFriendTheGiftGoesToThatFriend() {
            EngineHost.FingerDown(new Vector2(512f, 284f));
            EngineHost.Step();
            Assert.True(Playing("GrabWrapped"));
            // Holding over jack for 0.5 s before release makes this a slow drop, so jack opens it
            // and becomes LastHero.
            EngineHost.FingerMove(new Vector2(692f, 320f));
            Host.Wait(0.5f);
            EngineHost.FingerUp();
            Host.Wait(0.7f);
            Assert.Equal(HeroState.Open, Jack.State);
            Assert.Same(Jack, Scene.LastHero);
            Assert.Equal(GiftAnimatorState.Opening, Gift.Animator.State);
        }

        [Fact]
        public void TheFriendOpensItBothOohAndHighFiveAndTheToyLandsMidTable() {
            // Tapping jack's body, not the gift, sends the gift to jack.
            Host.Tap(692f, 420f);
            Host.Wait(0.9f);
            Assert.Equal(HeroState.Open, Jack.State);
            Assert.Equal(692f, Screen(Gift).x, 15f);
            Assert.Equal(GiftAnimatorState.Opening, Gift.Animator.State);
            Assert.Equal(HeroState.Puppet, Rosy.State);
            var toy = Gift.Animator.ToyAnimator;
            // Exactly one toy animator sits in the gift, named after one of the ten toys.
            Assert.Contains(toy.name, new[] { "Bear", "Car1", "Car2", "Car3", "Duckie", "Koala", "Lion", "Monkey", "Train1", "Train2" });
            Assert.Single(Gift.ToyContainer.GetComponentsInChildren<MeshAnimator>());
            Host.Wait(1.2f);
            Assert.Equal(GiftAnimatorState.Opened, Gift.Animator.State);
            Assert.True(Shown(toy) && Shown(Gift.Animator.SparkleAnimator));
            Assert.Equal(HeroState.Ooh, Jack.State);
            Assert.Equal(HeroState.Ooh, Rosy.State);
            Host.Wait(1.1f);
            Assert.Equal(HeroState.HighFive, Rosy.State);
            // During the high five jack's local y rises above 0.3 while his effect animator plays.
            Assert.True(Jack.transform.localPosition.y > 0.3f);
            Assert.True(Jack.HighFiveFxAnimator.IsPlaying);
            Host.Wait(0.8f);
            Assert.Equal(HeroState.Idle, Jack.State);
            Assert.Equal(HeroState.Idle, Rosy.State);
            // After the reactions the gift is back within 30 pixels of the middle.
            Assert.Equal(512f, Screen(Gift).x, 30f);
            Host.Wait(1f);
            Assert.False(Shown(Gift.Animator.SparkleAnimator));
            Assert.Empty(EngineHost.Exceptions);
        }

        [Fact]
        public void AHostWithoutTheHighFiveEffectStillHighFives() {
            // Removes the host's high-five effect before opening. The sequence must still end in
            // Idle without exceptions.
            Object.DestroyImmediate(Jack.HighFiveFxAnimator.gameObject);
            Opened(692f);
            Assert.Equal(HeroState.Idle, Jack.State);
            Assert.Empty(EngineHost.Exceptions);
        }

        [Fact]
        public void WhenTheToyLeavesTheScreenTheNextGiftComesASecondLater() {
            Opened(692f);
            var red = Gift;
            // Drags the opened toy from its rest height at y 274 off to (1000, 500). Half a second
            // later there is no current gift and the red one is inactive.
            Host.Drag(Screen(red).x, 274f, 1000f, 500f, 10);
            Assert.True(Playing("GrabUnwrapped"));
            Host.Wait(0.5f);
            Assert.Null(Gifts.Current);
            Assert.False(red.gameObject.activeSelf);
            Host.Wait(0.6f);
            // 1.1 s after the drag GiftBlue has arrived and is idle.
            Assert.Equal("GiftBlue", Gift.name);
            Assert.Equal(GiftAnimatorState.Idle, Gift.Animator.State);
            Host.Wait(1f);
            // Drags the blue gift away unopened. The next gift to arrive is the same red object,
            // reused.
            Host.Drag(512f, 284f, 1000f, 500f, 10);
            Host.Wait(1.5f);
            Assert.Same(red, Gift);
        }

        [Fact]
        public void LeftAloneTheGuestThenTheHostSayGoodbyeAndTheCurtainGoesToTheWorld() {
            Opened(692f);
            // Two seconds after the reactions the guest says goodbye while the host is still Idle.
            // A second later the host follows, and the load is logged 3 s after that.
            Host.Wait(2f);
            Assert.Equal(HeroState.Goodbye, Rosy.State);
            Assert.Equal(HeroState.Idle, Jack.State);
            Host.Wait(1f);
            Assert.Equal(HeroState.Goodbye, Jack.State);
            Host.Wait(3f);
            Assert.Contains("load WorldScene", m_Log.ToString());
        }

        // Rules

        [Fact]
        public void APressDuringTheGoodbyeCancelsIt() {
            Opened(692f);
            Host.Wait(2f);
            Assert.Equal(SceneState.Goodbye, Scene.State);
            // A single press during the goodbye returns the scene to Running in one frame. No load
            // follows.
            EngineHost.FingerDown(new Vector2(100f, 600f));
            EngineHost.Step();
            Assert.Equal(SceneState.Running, Scene.State);
            Assert.Equal(HeroState.Idle, Rosy.State);
            EngineHost.FingerUp();
            Host.Wait(1f);
            Assert.Equal(HeroState.Idle, Jack.State);
            Assert.DoesNotContain("load WorldScene", m_Log.ToString());
        }

        [Fact]
        public void NoGoodbyeBeforeAGiftIsOpened() {
            // Six idle seconds without an opening never start the goodbye.
            Host.Wait(6f);
            Assert.Equal(SceneState.Running, Scene.State);
            Assert.Equal(HeroState.Idle, Rosy.State);
        }

        [Fact]
        public void TheBagGivesAllTenToysBeforeAnyRepeats() {
            var toys = new List<string>();
            // Draws and opens a toy 11 times. The first ten must all differ, and the eleventh must
            // not repeat the tenth.
            for (int i = 0; i < 11; i++) {
                toys.Add(Scene.GetCurrentToy());
                Scene.OpenCurrentToy();
            }
            Assert.Equal(10, toys.Take(10).Distinct().Count());
            Assert.NotEqual(toys[9], toys[10]);
        }

        [Fact]
        public void ATapOnTheGiftGoesToTheFriendWhoDidNotOpenTheLastOne() {
            // A tap on the gift itself, with no LastHero yet, sends it to rosy. After that toy
            // leaves, the next tap sends the new gift to jack.
            Host.Tap(512f, 284f);
            Host.Wait(0.7f);
            Assert.Equal(HeroState.Open, Rosy.State);
            Host.Wait(3.5f);
            Host.Drag(Screen(Gift).x, 274f, 1000f, 500f, 10);
            Host.Wait(3f);
            Host.Tap(512f, 284f);
            Host.Wait(0.7f);
            Assert.Equal(HeroState.Open, Jack.State);
        }

        [Fact]
        public void AFastFlingLandsOnTheTableUnopened() {
            // A fast fling to (600, 600) lands the gift unopened on the table, and no one becomes
            // LastHero.
            Host.Drag(512f, 284f, 600f, 600f, 20);
            Host.Wait(3f);
            Assert.True(Gift.IsRestingOnFloor);
            Assert.Equal(GiftAnimatorState.Idle, Gift.Animator.State);
            Assert.Null(Scene.LastHero);
        }

        [Fact]
        public void TheOpeningGiftCannotBeGrabbedAndAnOpenOneIsNotThrownToAFriend() {
            Host.Tap(692f, 420f);
            Host.Wait(1.5f);
            Assert.Equal(GiftAnimatorState.Opening, Gift.Animator.State);
            var x = Screen(Gift).x;
            // Dragging the opening gift leaves it Free and unmoved, to within a pixel.
            Host.Drag(x, 284f, 400f, 500f, 10);
            Assert.Equal(TouchableState.Free, Gift.State);
            Assert.Equal(x, Screen(Gift).x, 1f);
            Host.Wait(3.5f);
            x = Screen(Gift).x;
            // Tapping rosy and then the opened toy must not make rosy open it. LastHero stays
            // jack.
            Host.Tap(332f, 420f);
            Host.Tap(x, 274f);
            Host.Wait(2f);
            Assert.NotEqual(HeroState.Open, Rosy.State);
            Assert.Same(Jack, Scene.LastHero);
        }
    }
}
