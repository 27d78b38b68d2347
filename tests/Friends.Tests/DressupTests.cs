/*
 * Plays the Dressup scene and moves props between the table, the two friends and the doll. Put
 * presses at one screen point, drags to another, holds, then releases. The constructor starts the
 * scene and waits 1.2 s, by which the doll stands at x 512 and the first pair of props lies at the
 * Left and Right spots. Tests check which socket a prop ends up parented to, states, sounds, touch
 * areas and the goodbye sequence. Most coordinates come from the layout described in the class
 * comment.
 */
using System.IO;
using System.Linq;
using Friends.Example;
using SagoTouch;
using UnityEngine;
using Xunit;

namespace Friends.Tests {
    // Dressup (1 pixel a unit): the table top at screen y 184, props revealed at (362,214) and (662,214), the doll 160x240 standing at x 512;
    // sockets (eyes, face, head, neck) at y 484/434/544/344 on rosy (x 182) and jack (x 842), at y 364/334/404/264 on the doll.
    public class DressupTests {
        /// <summary>
        /// Screen x or y positions from the layout: prop spots on the table, each friend's x and
        /// the doll's x.
        /// </summary>
        const float Left = 362f, Right = 662f, PropY = 214f, Rosy = 182f, Jack = 842f, Doll = 512f;
        readonly StringWriter m_Log = new StringWriter();

        public DressupTests() {
            Host.Start(DressupScene.Name, m_Log, null, "jack", "rosy");
            Host.Wait(1.2f);
        }

        static DressupItemController Items { get { return Object.FindObjectOfType<DressupItemController>(); } }
        /// <summary>
        /// Null until the doll has arrived.
        /// </summary>
        static DressupDoll TheDoll { get { return Items.DollStash.Doll; } }
        static DressupProp[] Loose { get { return Items.PropStash.ActiveProps; } }
        static Vector3 Screen(Component c) { return Camera.main.WorldToScreenPoint(c.transform.position); }
        /// <summary>
        /// Finds the one loose prop within 1 pixel of screen x. Single throws if there is none or
        /// more than one.
        /// </summary>
        static DressupProp At(float x) { return Loose.Single(p => Mathf.Abs(Screen(p).x - x) < 1f); }
        static bool Playing(Component item, string key) { return item.transform.Find("SoundSet/" + key).GetComponent<AudioSource>().isPlaying; }

        // Put: a finger down, moved there, held while the item follows, let go.
        static void Put(float x1, float y1, float x2, float y2) {
            EngineHost.FingerDown(new Vector2(x1, y1));
            EngineHost.Step();
            EngineHost.FingerMove(new Vector2(x2, y2));
            Host.Wait(0.5f);
            EngineHost.FingerUp();
            Host.Wait(0.5f);
        }

        /// <summary>
        /// Places the four pairs in reveal order. The eyes go to rosy and the doll, the face props
        /// to rosy and jack, the head props to the doll and jack, and the neck props to rosy and
        /// jack. Each call assumes the left and right props sit at the Left and Right spots.
        /// </summary>
        static void DressAll() {
            Put(Left, PropY, Rosy, 484f); Put(Right, PropY, Doll, 364f);
            Put(Left, PropY, Rosy, 434f); Put(Right, PropY, Jack, 434f);
            Put(Left, PropY, Doll, 404f); Put(Right, PropY, Jack, 544f);
            Put(Left, PropY, Rosy, 344f); Put(Right, PropY, Jack, 344f);
        }

        // Jobs

        [Fact]
        public void TheDollComesThenTheFirstPairOfEyes() {
            // Starts again to watch the doll arrive. There is no doll at 0.4 s, and at 0.6 s it is
            // Queued with its origin on the table top at (512, 184).
            Host.Start(DressupScene.Name, m_Log, null, "jack", "rosy");
            Host.Wait(0.4f);
            Assert.Null(TheDoll);
            Host.Wait(0.2f);
            Assert.Equal(ActivityItem.States.Queued, TheDoll.State);
            Assert.Single(Items.DollStash.GetComponentsInChildren<DressupDoll>());
            Assert.Equal(Doll, Screen(TheDoll).x, 0.01f);
            Assert.Equal(184f, Screen(TheDoll).y, 0.01f);
            Assert.Empty(Loose);
            Host.Wait(0.5f);
            // The sorted screen x values must equal the two spots exactly, not within a tolerance.
            Assert.Equal(new[] { Left, Right }, Loose.Select(p => Screen(p).x).OrderBy(x => x));
            Assert.All(Loose, p => Assert.Equal(PropY, Screen(p).y, 1f));
            Assert.All(Loose, p => Assert.Equal((int)DressupProp.Types.Eyes, p.TypeMask));
            Assert.True(Playing(Loose[0], "Reveal"));
            Assert.Equal(DressupCharacter.States.Idle, Items.Host.State);
            Assert.Equal(DressupCharacter.States.Idle, Items.Guest.State);
            Assert.Empty(EngineHost.Exceptions);
        }

        [Fact]
        public void APropSnapsOntoAFriendFallsElsewhereComesOffAgainAndTheNextPairFollows() {
            var glasses = At(Left);
            var other = At(Right);
            EngineHost.FingerDown(new Vector2(Left, PropY));
            EngineHost.Step();
            EngineHost.FingerMove(new Vector2(Rosy, 484f));
            Host.Wait(0.5f);
            EngineHost.FingerUp();
            EngineHost.Step();
            // One frame after release the prop is still scaling, so its scale is not yet one.
            Assert.NotEqual(Vector3.one, glasses.transform.localScale);
            Host.Wait(0.5f);
            var socket = Items.Guest.transform.Find("EyesSocket");
            Assert.Same(socket, glasses.transform.parent);
            Assert.Equal(DressupProp.STATE_APPLIED, glasses.State);
            // After 0.5 s the glasses are parented to rosy's EyesSocket and sit exactly on its
            // screen point of (182, 484).
            Assert.Equal(new Vector2(Rosy, 484f), (Vector2)Screen(glasses));
            Assert.True(glasses.MeshAnimator.IsPlaying);
            Assert.True(Playing(glasses, "Apply"));
            Assert.Equal(Vector3.one, glasses.transform.localScale);
            Assert.Equal(new[] { other }, Loose);
            // (700, 650) is not a socket, so the prop returns to the table and is Queued again a
            // second later.
            Put(Right, PropY, 700f, 650f);
            Host.Wait(1f);
            Assert.Equal(ActivityItem.States.Queued, other.State);
            Assert.Equal(PropY, Screen(other).y, 1f);
            // Pulling the glasses off rosy empties her socket, puts them back under PropStash and
            // stops their animation.
            Put(Rosy, 484f, 300f, 600f);
            Assert.Null(socket.GetComponent<DressupPropSocket>().Prop);
            Assert.Same(Items.PropStash.transform, glasses.transform.parent);
            Assert.False(glasses.MeshAnimator.IsPlaying);
            Host.Wait(1f);
            // Grabs each prop at its current x, since props may have settled elsewhere on the
            // table.
            Put(Screen(glasses).x, PropY, Jack, 484f);
            Put(Screen(other).x, PropY, Doll, 364f);
            Assert.Same(TheDoll.transform.Find("EyesSocket"), other.transform.parent);
            // Once both eyes props are applied, the face pair is revealed.
            Assert.Equal(2, Loose.Length);
            Assert.All(Loose, p => Assert.Equal((int)DressupProp.Types.Face, p.TypeMask));
            Assert.Empty(EngineHost.Exceptions);
        }

        [Fact]
        public void ADollPushedOffScreenComesBackAndAPropThatLeavesBringsTheNextPair() {
            // The doll is dragged from (512, 304) to y -300, below the screen, and returns to its
            // stand at (512, 184) in Queued.
            Put(Doll, 304f, Doll, -300f);
            Assert.Equal(Doll, Screen(TheDoll).x, 0.01f);
            Assert.Equal(184f, Screen(TheDoll).y, 0.01f);
            Assert.Equal(ActivityItem.States.Queued, TheDoll.State);
            var gone = At(Right);
            // A prop dragged to x 1150 is deactivated and leaves only the left one loose. Pushing
            // that one off at x -100 brings the face pair.
            Put(Right, PropY, 1150f, 300f);
            Assert.False(gone.gameObject.activeSelf);
            Assert.Equal(new[] { At(Left) }, Loose);
            Put(Left, PropY, -100f, 300f);
            Assert.All(Loose, p => Assert.Equal((int)DressupProp.Types.Face, p.TypeMask));
            Assert.Equal(2, Loose.Length);
        }

        [Fact]
        public void WithAllPropsOnTheDollSparklesThenGoodbyesAndTheHostsEndLeadsHome() {
            DressAll();
            Assert.Empty(Loose);
            // The index reads 4 after all four pairs are used.
            Assert.Equal(4, Items.PropStash.PropContainerIndex);
            Assert.True(TheDoll.Sparkle.IsPlaying);
            Assert.True(Playing(TheDoll, "Sparkle"));
            // At 2.6 s the guest starts GoodbyeIn while the host is still Idle. The host follows
            // by 3.1 s and reaches Goodbye by 3.7 s.
            Host.Wait(2.6f);
            Assert.Equal(DressupCharacter.States.GoodbyeIn, Items.Guest.State);
            Assert.Equal(DressupCharacter.States.Idle, Items.Host.State);
            Host.Wait(0.5f);
            Assert.Equal(DressupCharacter.States.GoodbyeIn, Items.Host.State);
            Host.Wait(0.6f);
            Assert.Equal(DressupCharacter.States.Goodbye, Items.Host.State);
            // Touch areas stay enabled at the start of the host's Goodbye and are all disabled 0.5
            // s later. All over no touch areas would pass trivially.
            Assert.True(Object.FindObjectsOfType<TouchArea>().All(t => t.enabled));
            Host.Wait(0.5f);
            Assert.True(Object.FindObjectsOfType<TouchArea>().All(t => !t.enabled));
            Host.Wait(2f);
            Assert.Contains("load WorldScene", m_Log.ToString());
            Assert.Empty(EngineHost.Exceptions);
        }

        // Rules

        [Fact]
        public void TheDollIsTouchedOverItsWholeHeight() {
            // The box's half height is 120 and its centre is 120 above the origin, so it spans 0
            // to 240 above the doll's feet. y 415 is 231 pixels above the table top at 184, just
            // inside.
            Assert.Equal(120f, TheDoll.TouchArea.Extents.y, 0.01f);
            Assert.Equal(120f, TheDoll.TouchArea.Center.y, 0.01f);
            EngineHost.FingerDown(new Vector2(Doll, 415f));
            EngineHost.Step();
            Assert.Equal(ActivityItem.States.Grabbed, TheDoll.State);
        }

        [Fact]
        public void APropTakesOnlyAFreeSocketOfItsKindWithinReach() {
            var glasses = At(Left);
            var other = At(Right);
            // Eyes dropped on rosy's face socket at 434 are rejected, because a prop takes only a
            // socket of its own type.
            Put(Left, PropY, Rosy, 434f);
            Assert.Equal(ActivityItem.States.Queued, glasses.State);
            Host.Wait(1f);
            Put(Screen(glasses).x, PropY, Rosy, 484f);
            Assert.Equal(DressupProp.STATE_APPLIED, glasses.State);
            // Rosy's eyes socket is now taken, so the second pair of eyes dropped 20 pixels away
            // goes back to the table.
            Put(Right, PropY, Rosy + 20f, 484f);
            Host.Wait(1f);
            Assert.Equal(ActivityItem.States.Queued, other.State);
            // At one pixel per unit, a drop 42 pixels from jack's eyes socket is out of reach and
            // 38 is in reach.
            Put(Screen(other).x, PropY, Jack + 42f, 484f);
            Host.Wait(1f);
            Assert.Equal(ActivityItem.States.Queued, other.State);
            Put(Screen(other).x, PropY, Jack + 38f, 484f);
            Assert.Same(Items.Host.transform.Find("EyesSocket"), other.transform.parent);
        }

        [Fact]
        public void PropsOnTheDollMoveWithIt() {
            var glasses = At(Left);
            Put(Left, PropY, Doll, 364f);
            // Drags the doll by its body from x 512 to x 312. The applied glasses follow to within
            // 0.01 of the doll's x and stay near y 364.
            Put(Doll, 250f, Doll - 200f, 250f);
            Host.Wait(1f);
            Assert.Equal(Screen(TheDoll).x, Screen(glasses).x, 0.01f);
            Assert.Equal(Doll - 200f, Screen(glasses).x, 5f);
            Assert.Equal(364f, Screen(glasses).y, 5f);
        }

        [Fact]
        public void TouchingAgainCancelsTheGoodbyeAndTakingAPropOffStopsTheFinish() {
            DressAll();
            Host.Wait(2.7f);
            Assert.Equal(DressupCharacter.States.GoodbyeIn, Items.Guest.State);
            // A press held anywhere, here at (700, 700), cancels the started goodbye, and both
            // friends return to Idle.
            EngineHost.FingerDown(new Vector2(700f, 700f));
            Host.Wait(5f);
            Assert.Equal(DressupCharacter.States.Idle, Items.Guest.State);
            Assert.Equal(DressupCharacter.States.Idle, Items.Host.State);
            EngineHost.FingerUp();
            EngineHost.Step();
            // Taking jack's neck prop off turns completion off, and the guest stays Idle for 6 s.
            Put(Jack, 344f, 650f, 300f);
            Assert.False(Items.ActivityCompleteEnabled);
            Host.Wait(6f);
            Assert.Equal(DressupCharacter.States.Idle, Items.Guest.State);
            // Putting the only loose prop back turns completion on again, and the goodbye restarts
            // after 2.7 s.
            Put(Screen(Loose.Single()).x, PropY, Jack, 344f);
            Assert.True(Items.ActivityCompleteEnabled);
            Host.Wait(2.7f);
            Assert.Equal(DressupCharacter.States.GoodbyeIn, Items.Guest.State);
        }
    }
}
