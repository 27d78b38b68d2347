/*
 * Plays the Bubble scene through the Host and EngineHost harness and asserts the states of the
 * wand, the two characters and the scene controller after taps, drags, raw finger events and timed
 * waits. Every test calls Start first. Start replaces the shared static log and starts the scene
 * again, so the Wand, HostHero and GuestHero properties read whichever current instances that
 * start produced. The first group checks whole interactions and the second checks single rules.
 * Most tests end by asserting that EngineHost.Exceptions is empty, so an exception thrown inside
 * the engine during the run fails the test even when every state check passed.
 */
using System.IO;
using System.Linq;
using Friends.Bubble;
using Friends.Example;
using UnityEngine;
using Xunit;
using State = Friends.Bubble.BubbleCharacter.BubbleCharacterState;
using WandState = Friends.Bubble.BubbleWand.BubbleWandState;

namespace Friends.Tests {
    public class BubbleTests {
        /// <summary>
        /// Static and shared by every test. Start swaps in a new writer, so a test reads only its
        /// own run's log, as the WorldScene check does.
        /// </summary>
        static StringWriter s_Log;
        /// <summary>
        /// Reads BubbleWand.Current on each access rather than caching it, so the value stays valid
        /// after Start builds a new scene. The two character properties below work the same way
        /// through BubbleSceneController.Current.
        /// </summary>
        static BubbleWand Wand { get { return BubbleWand.Current; } }
        static BubbleCharacter HostHero { get { return BubbleSceneController.Current.Host; } }
        static BubbleCharacter GuestHero { get { return BubbleSceneController.Current.Guest; } }

        static void Start() {
            s_Log = new StringWriter();
            Host.Start("Bubble", s_Log, null, "jack", "rosy");
        }

        static Bubble.Bubble[] Free() {
            // Keeps only bubbles that are free and active in the hierarchy, so a popped bubble
            // that has been deactivated is not counted, whatever ActiveBubbles still holds.
            return Wand.ActiveBubbles.Where(b => b.IsFree && b.gameObject.activeInHierarchy).ToArray();
        }

        static Vector3 Screen(Vector3 world) {
            // Gives pixel coordinates with depth in z. Callers compare only x and y with the
            // coordinates they tap.
            return Camera.main.WorldToScreenPoint(world);
        }

        static bool Played(string key) {
            // Transform.Find returns null for a missing child, so an unknown key throws a
            // NullReferenceException rather than returning false.
            return Wand.transform.Find("Sounds/" + key).GetComponent<AudioSource>().isPlaying;
        }

        static string Anim(BubbleCharacter hero) {
            // Compares by the name of the current animator object, as in "BlowHold" or "BlowOut".
            return hero.CurrentAnimator.name;
        }

        [Fact]
        public void WaveMakesBubblesInTurnOfColourAndLetGoDropsTheWand() {
            Start();
            Host.Drag(300f, 300f, 700f, 400f);
            var free = Free();
            Assert.True(free.Length >= 3);
            // If the distinct colour count equals the bubble count, no two free bubbles share a
            // colour.
            Assert.Equal(free.Length, free.Select(b => b.Color).Distinct().Count());
            // Non-kinematic bodies mean physics moves the released bubbles.
            Assert.All(free, b => Assert.False(b.Rigidbody.isKinematic));
            Assert.Equal(State.PuppetBubble, HostHero.State);
            Assert.Equal(State.PuppetBubble, GuestHero.State);
            // The wand is already returning as soon as the drag ends. After 3 more seconds it must
            // be resting in the bucket.
            Assert.Equal(WandState.ReturningToTable, Wand.State);
            Host.Wait(3f);
            Assert.Equal(WandState.WaitingInBucket, Wand.State);
            // Checks only the height, to 3 decimal places, against the wand's parent.
            Assert.Equal(Wand.transform.parent.position.y, Wand.transform.position.y, 3);
            Assert.Empty(EngineHost.Exceptions);
        }

        [Fact]
        public void TapOnAnEmptySpotSendsTheWandThereAndLetsOneBubbleGo() {
            Start();
            Host.Tap(700f, 500f);
            Assert.Equal(WandState.AutoMove, Wand.State);
            Host.Wait(0.5f);
            Assert.Single(Free());
            // The cast to Vector2 drops depth. The loop centre must sit within 3 pixels of the
            // tapped point.
            Assert.True(((Vector2)Screen(Wand.LoopCenter.position) - new Vector2(700f, 500f)).magnitude < 3f);
            Assert.Equal(State.PuppetWand, HostHero.State);
            Host.Wait(0.5f);
            Assert.Equal(WandState.ReturningToTable, Wand.State);
            Assert.Empty(EngineHost.Exceptions);
        }

        [Fact]
        public void TapOnAFriendMakesItBlowABubbleTowardTheOther() {
            Start();
            // Tapping at (842, 284) hits the guest, so the wand auto-moves to the guest and the
            // host puppets the other character.
            Host.Tap(842f, 284f);
            Assert.Equal(WandState.AutoMoveGuest, Wand.State);
            Assert.Equal(State.PuppetOtherCharacter, HostHero.State);
            // At 1.5 s the guest holds its breath with the Blow sound and no bubble exists yet. At
            // 3.1 s exactly one free bubble appears and the guest plays BlowOut.
            Host.Wait(1.5f);
            Assert.Equal("BlowHold", Anim(GuestHero));
            Assert.True(Played("Blow"));
            Assert.Empty(Free());
            Host.Wait(1.6f);
            var blown = Assert.Single(Free());
            Assert.Equal("BlowOut", Anim(GuestHero));
            Assert.Equal(State.Ooh, HostHero.State);
            // A negative x velocity means the blown bubble leaves moving toward smaller world x.
            Assert.True(blown.Rigidbody.velocity.x < 0f);
            Assert.True(blown.TargetRadius > 0.2f);
            Assert.Empty(EngineHost.Exceptions);
        }

        [Fact]
        public void TapOnAFreeBubblePopsItAndTheFriendWatchingCelebrates() {
            Start();
            Host.Drag(300f, 300f, 700f, 400f);
            Host.Wait(1f);
            // Picks the bubble the host is looking at. First throws if the host's face target is
            // not a free bubble after 1 second.
            var bubble = (Bubble.Bubble)Free().First(b => b.Transform == HostHero.Face.Target);
            // Sums the live particles of every particle system before the tap, so the count after
            // the pop can be compared with it.
            var pops = Object.FindObjectsOfType<ParticleSystem>().Sum(p => p.particleCount);
            Vector3 p = Screen(bubble.Transform.position);
            Host.Tap(p.x, p.y);
            Assert.False(bubble.gameObject.activeSelf);
            Assert.True(Played("Pop"));
            // Single demands that exactly one particle system has particles after the tap. It
            // fails if any other system is still emitting.
            var particles = Object.FindObjectsOfType<ParticleSystem>().Single(s => s.particleCount > 0);
            var emitted = new ParticleSystem.Particle[particles.particleCount];
            particles.GetParticles(emitted);
            Assert.True(emitted.Length > pops);
            // Every emitted particle must carry the popped bubble's colour.
            Assert.All(emitted, e => Assert.Equal(bubble.Color, e.color));
            Assert.Equal(State.Celebrate, HostHero.State);

            // Chooses the most isolated free bubble, the one whose nearest neighbour is farthest
            // away. A lone bubble scores 9. For bubbles at x 0, 1 and 5, the nearest distances are
            // 1, 1 and 4, so the bubble at 5 is picked. Free() is queried again inside the lambda
            // for each bubble.
            var other = Free().OrderByDescending(b => Free().Where(o => o != b).Select(o => (o.Transform.position - b.Transform.position).magnitude).DefaultIfEmpty(9f).Min()).First();
            p = Screen(other.Transform.position);
            Host.Tap(p.x, p.y);
            Assert.False(other.gameObject.activeSelf);
            // Popping this second bubble makes both characters laugh, not only the one watching.
            Assert.Equal(State.Laugh, HostHero.State);
            Assert.Equal(State.Laugh, GuestHero.State);
            Assert.Empty(EngineHost.Exceptions);
        }

        [Fact]
        public void LeftAloneTheFriendsSayGoodbyeAndTheHomeButtonLeadsToTheWorld() {
            Start();
            Host.Tap(700f, 500f);
            // With no further input after the tap, the guest is in Goodbye at 5.2 s and the host
            // is not. The host follows by 6.4 s, and bubbles still exist at that point.
            Host.Wait(5.2f);
            Assert.Equal(State.Goodbye, GuestHero.State);
            Assert.NotEqual(State.Goodbye, HostHero.State);
            Host.Wait(1.2f);
            Assert.Equal(State.Goodbye, HostHero.State);
            Assert.NotEmpty(Object.FindObjectsOfType<Bubble.Bubble>());
            Host.Wait(0.8f);
            // At 7.2 s the controller reaches Exit and no Bubble objects remain. The world scene
            // load appears in the log 3 seconds later.
            Assert.Equal(BubbleSceneController.BubbleSceneControllerState.Exit, BubbleSceneController.Current.State);
            Assert.Empty(Object.FindObjectsOfType<Bubble.Bubble>());
            Assert.Empty(EngineHost.Exceptions);
            Host.Wait(3f);
            Assert.Contains("load WorldScene", s_Log.ToString());
        }
        // The rules the jobs rest on.

        [Fact]
        public void LoopHeldAtAFriendsMouthMakesThatFriendBlow() {
            Start();
            EngineHost.FingerDown(new Vector2(400f, 200f));
            EngineHost.Step();
            // Moves the finger in 20 equal steps from (400, 200) to (242, 284), one frame each. i
            // / 20f runs from 0.05 to 1, so the last move lands exactly on the target.
            for (int i = 1; i <= 20; i++) {
                EngineHost.FingerMove(Vector2.Lerp(new Vector2(400f, 200f), new Vector2(242f, 284f), i / 20f));
                EngineHost.Step();
            }
            Host.Wait(0.4f);
            // Still Dragging after 0.4 s of holding, but AutoMoveHost by 1.0 s, so the hold needed
            // at the mouth falls between the two waits.
            Assert.Equal(WandState.Dragging, Wand.State);
            Host.Wait(0.6f);
            Assert.Equal(WandState.AutoMoveHost, Wand.State);
            Assert.Equal(State.PuppetOtherCharacter, GuestHero.State);
            EngineHost.FingerUp();
            Host.Wait(1f);
            Assert.Equal(State.Blow, HostHero.State);
            Assert.Empty(EngineHost.Exceptions);
        }

        [Fact]
        public void ABubbleOnTheTableOrOffScreenPopsWithoutAReaction() {
            Start();
            Host.Drag(300f, 300f, 700f, 400f);
            Host.Wait(0.6f);
            var free = Free();
            // Moves the first free bubble to world y -3 and the second to y 10, keeping z. The
            // indexing needs at least two free bubbles after 0.6 s.
            free[0].Transform.position = new Vector3(0f, -3f, free[0].Transform.position.z);
            free[1].Transform.position = new Vector3(0f, 10f, free[1].Transform.position.z);
            Host.Wait(0.1f);
            Assert.False(free[0].gameObject.activeSelf);
            Assert.False(free[1].gameObject.activeSelf);
            // Every other bubble stays active. If there are only two, All over the empty rest
            // passes.
            Assert.True(free.Skip(2).All(b => b.gameObject.activeSelf));
            Assert.True(Played("Pop"));
            // The characters stay in PuppetBubble, which shows these pops cause no reaction.
            Assert.Equal(State.PuppetBubble, HostHero.State);
            Assert.Equal(State.PuppetBubble, GuestHero.State);
            Assert.Empty(EngineHost.Exceptions);
        }

        [Fact]
        public void AWandLetGoBelowTheScreenIsThrownBackToItsBucket() {
            Start();
            EngineHost.FingerDown(new Vector2(600f, 300f));
            EngineHost.Step();
            // Screen y -250 is below the bottom edge of the screen. The finger is held there for a
            // second before release.
            EngineHost.FingerMove(new Vector2(800f, -250f));
            Host.Wait(1f);
            EngineHost.FingerUp();
            Host.Wait(0.5f);
            Assert.Equal(WandState.ReturningToTable, Wand.State);
            Host.Wait(4f);
            Assert.Equal(WandState.WaitingInBucket, Wand.State);
            // Vector3 equality here is exact component by component, so the wand must end exactly
            // on its parent's position.
            Assert.Equal(Wand.transform.parent.position, Wand.transform.position);
            Assert.Empty(EngineHost.Exceptions);
        }

        [Fact]
        public void ATouchDuringGoodbyeBringsThePlayBack() {
            Start();
            Host.Tap(700f, 500f);
            Host.Wait(5.2f);
            // After 5.2 s with no input the controller is Exiting. A new finger down at (300, 600)
            // must return it to Playing within 0.2 s and start a wand drag.
            Assert.Equal(BubbleSceneController.BubbleSceneControllerState.Exiting, BubbleSceneController.Current.State);
            EngineHost.FingerDown(new Vector2(300f, 600f));
            Host.Wait(0.2f);
            Assert.Equal(BubbleSceneController.BubbleSceneControllerState.Playing, BubbleSceneController.Current.State);
            Assert.Equal(WandState.Dragging, Wand.State);
            Assert.NotEqual(State.Goodbye, GuestHero.State);
            Assert.Empty(EngineHost.Exceptions);
        }

        [Fact]
        public void FriendsLeftIdleWithNoBubblesWatchTheWand() {
            Start();
            // No input at all. At 4.5 s the host is Idle, and by 5.5 s both characters puppet the
            // wand with the host looking at the loop centre.
            Host.Wait(4.5f);
            Assert.Equal(State.Idle, HostHero.State);
            Host.Wait(1f);
            Assert.Equal(State.PuppetWand, HostHero.State);
            Assert.Equal(State.PuppetWand, GuestHero.State);
            Assert.Equal(Wand.LoopCenter, HostHero.Face.Target);
        }
    }
}
