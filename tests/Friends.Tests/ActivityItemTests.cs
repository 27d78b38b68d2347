/*
 * Builds a small scene in code and checks the rules shared by a hammer and a plain block. The
 * scene holds a camera, a touch dispatcher, a table, a birdhouse with a bird, a nail and the two
 * items. Each test calls Start first, which loads that scene, steps the engine once, caches both
 * items and reveals the block. Tests then drive simulated fingers and frame steps through
 * EngineHost and Host, and check state, depth, bounds, scale and sounds. Screen converts scene
 * units to the pixel points the fingers need.
 */
using Friends.Birdhouse;
using Friends.Example;
using SagoTouch;
using UnityEngine;
using Xunit;

namespace Friends.Tests {
    // The items' shared rules, through the Birdhouse hammer beside a plain item on the Birdhouse's scale
    // (camera size 1.5: 256 pixels a unit, table at y -1).
    public class ActivityItemTests {
        /// <summary>
        /// Set only by Start, so every test must call Start before it touches these fields.
        /// </summary>
        HammerItem m_Hammer;
        ActivityItem m_Block;

        /// <summary>
        /// Build is registered under the scene name before LoadLevel runs it. The items are looked
        /// up only after one engine step. Only the block is revealed here; the hammer gets no
        /// Reveal call.
        /// </summary>
        void Start() {
            EngineHost.RegisterScene("ActivityItemTest", Build);
            EngineHost.Reset();
            Application.LoadLevel("ActivityItemTest");
            EngineHost.Step();
            m_Hammer = Object.FindObjectOfType<HammerItem>();
            m_Block = GameObject.Find("Block").GetComponent<ActivityItem>();
            m_Block.Reveal();
        }

        /// <summary>
        /// The block is placed at z -0.5 and the hammer is left at z 0. The second test's
        /// overlapping touch at x -0.8 is decided by this depth difference. The table at y -1 is
        /// the line that every landing assertion checks Bounds.min.y against.
        /// </summary>
        static void Build() {
            var root = Kit.Make("Root");
            Kit.Camera("Camera", root.transform, 0f, 0f, 1.5f);
            Kit.Make("TouchDispatcher", root).Add<TouchDispatcher>();
            Kit.Make("Table", root, 0f, -1f).Add<ActivityItemTable>();
            var birdhouse = Kit.Make("Birdhouse", root, 0f, 1.2f);
            birdhouse.Add<HeroHelper>();
            birdhouse.Add<BirdhouseController>();
            var bird = Kit.Make("Bird", birdhouse);
            bird.Add<SagoEngine.MeshSet>();
            bird.Add<BirdController>();
            var nail = Kit.Make("Nail", root, 1.6f, 1.2f);
            nail.Art(0.05f, 0.2f);
            Kit.Make("Top", nail, 0f, 0.1f);
            Kit.Make("Bottom", nail, 0f, -0.1f);
            nail.Add<NailController>();

            var items = Kit.Make("Items", root);
            items.Add<HammerItemController>();
            var hammer = Kit.Make("Hammer", items, -1f, 0f);
            hammer.Art(0.6f, 0.3f);
            Kit.Make("Animator", Kit.Make("Container", hammer));
            Kit.Make("Head", hammer.transform.Find("Container"), 0.25f, 0f);
            Kit.Sounds(hammer.transform, "Grab", "Land", "Swing", "Nail1", "Nail2");
            hammer.Add<HeroHelper>();
            hammer.Add<HammerItem>();

            var block = Kit.Make("Block", items, -0.7f, 0f, -0.5f);
            block.Art(0.4f, 0.4f);
            Kit.Sounds(block.transform, "Grab", "Land");
            // Add takes the fields to set as alternating name/value pairs.
            block.Add<ActivityItem>("DragResponse", 0.2f, "Friction", 0.2f, "Gravity", 0.005f, "SquishMaxAmp", 40f, "SquishMaxSpeed", 0.3f, "TableClearance", 0.2f);
        }

        /// <summary>
        /// Maps scene units to pixels at 256 pixels a unit around the screen centre (512,384). For
        /// example, (-1, -0.85) gives (256, 166.4).
        /// </summary>
        static Vector2 Screen(float x, float y) {
            return new Vector2(512f + 256f * x, 384f + 256f * y);
        }

        /// <summary>
        /// Reads whether the key's AudioSource is playing right now. A sound that has already
        /// finished counts as not played, so each check must fall inside the sound's length.
        /// </summary>
        static bool Played(ActivityItem item, string key) {
            return item.SoundSet.transform.Find(key).GetComponent<AudioSource>().isPlaying;
        }

        // Grab and release

        [Fact]
        public void GrabbedHammerFollowsTheFingerInFrontAndOnReleaseFallsOntoTheTableAtItsDepth() {
            // The finger lands at x -1, the hammer's own x. While the hammer is held its z must be
            // below the block's -0.5. Sixty steps give it time to bring its bounds centre within
            // 0.02 of the finger. On release the hammer's z snaps straight back to 0, and 0.6 s is
            // enough for it to reach the table.
            Start();
            Host.Wait(1f);
            EngineHost.FingerDown(Screen(-1f, -0.85f));
            EngineHost.Step();
            Assert.Equal(ActivityItem.STATE_GRABBED, m_Hammer.State);
            Assert.True(Played(m_Hammer, "Grab"));
            Assert.True(m_Hammer.IsBouncingOrSquishing);
            Assert.True(m_Hammer.Position.z < m_Block.Position.z);
            EngineHost.FingerMove(Screen(-0.3f, 0.5f));
            EngineHost.Step(60);
            Assert.InRange(((Vector2)m_Hammer.Bounds.center - new Vector2(-0.3f, 0.5f)).magnitude, 0f, 0.02f);

            EngineHost.FingerUp();
            EngineHost.Step();
            Assert.Equal(ActivityItem.STATE_FREE, m_Hammer.State);
            Assert.Equal(0f, m_Hammer.Position.z);
            Host.Wait(0.6f);
            Assert.InRange(m_Hammer.Bounds.min.y, -1.01f, -0.99f);
            Assert.True(Played(m_Hammer, "Land"));
            Assert.Empty(EngineHost.Exceptions);
        }

        [Fact]
        public void FrontItemTakesAnOverlappingTouchAndTheOneBehindComesToTheFrontWhileHeld() {
            Start();
            Host.Wait(1f);
            // x -0.8 lies over both items, and the block at z -0.5 takes the touch. x -1.1 reaches
            // only the hammer. The hammer's z drops below the block's while it is held and returns
            // to 0 on release, so the block wins at -0.8 again.
            EngineHost.FingerDown(Screen(-0.8f, -0.85f));
            EngineHost.Step();
            Assert.Equal(ActivityItem.STATE_GRABBED, m_Block.State);
            Assert.Equal(ActivityItem.STATE_FREE, m_Hammer.State);
            EngineHost.FingerUp();
            EngineHost.Step(30);

            EngineHost.FingerDown(Screen(-1.1f, -0.85f));
            EngineHost.Step();
            Assert.Equal(ActivityItem.STATE_GRABBED, m_Hammer.State);
            Assert.True(m_Hammer.Position.z < m_Block.Position.z);
            EngineHost.FingerUp();
            EngineHost.Step();
            Assert.Equal(0f, m_Hammer.Position.z);
            EngineHost.FingerDown(Screen(-0.8f, -0.85f));
            EngineHost.Step();
            Assert.Equal(ActivityItem.STATE_GRABBED, m_Block.State);
        }

        // Landing on the table

        [Fact]
        public void ItemDroppedFromHighLandsWithASquishSlidesToRestAndOneLetGoBelowTheTableIsTossedBackOntoIt() {
            Start();
            Host.Wait(1f);
            Assert.InRange(m_Block.Bounds.min.y, -1.01f, -0.99f);
            Host.Drag(Screen(-0.6f, -0.8f).x, Screen(-0.6f, -0.8f).y, Screen(-0.2f, 1f).x, Screen(-0.2f, 1f).y, 40);
            // The squish and the landing sound are both brief, so each frame of the loop ORs them
            // into a flag instead of checking once at the end.
            bool squished = false, landed = false;
            for (int i = 0; i < 120; i++) {
                EngineHost.Step();
                squished |= m_Block.transform.localScale.y < 0.9f;
                landed |= Played(m_Block, "Land");
            }
            Assert.True(squished && landed);
            float x = m_Block.Position.x;
            Host.Wait(1f);
            // An x unchanged to three decimals after another second shows the slide has stopped.
            Assert.Equal(x, m_Block.Position.x, 3);
            Assert.InRange(m_Block.Bounds.min.y, -1.01f, -0.99f);
            Assert.Equal(Vector3.one, m_Block.transform.localScale);

            // Dragging down to y -1.3 pushes the block's bottom below -1.05. Within five steps its
            // velocity must turn upward, and after two seconds it rests on the table again.
            var at = Screen(x, -0.8f);
            Host.Drag(at.x, at.y, at.x, Screen(x, -1.3f).y, 30);
            Assert.True(m_Block.Bounds.min.y < -1.05f);
            EngineHost.Step(5);
            Assert.True(m_Block.Velocity.y > 0f);
            Host.Wait(2f);
            Assert.InRange(m_Block.Bounds.min.y, -1.01f, -0.99f);
            Assert.Empty(EngineHost.Exceptions);
        }

        // Leaving the screen

        [Fact]
        public void ItemFlungOffTheSideIsStashedButOneComingFromAboveFallsIn() {
            Start();
            Host.Wait(1f);
            var at = Screen(-0.6f, -0.8f);
            // The target x of 1.8 is near the screen edge at x 2 (512 / 256), and the short drag
            // is meant as a fling.
            Host.Drag(at.x, at.y, Screen(1.8f, 0f).x, Screen(1.8f, 0f).y, 8);
            Host.Wait(2f);
            Assert.False(m_Block.gameObject.activeSelf);
            Assert.Equal(0, m_Block.State);

            // A y of 2 is above the top edge at 1.5 (384 / 256), so the revealed block comes in
            // from above and falls onto the table.
            m_Block.Position = new Vector3(0f, 2f, -0.5f);
            m_Block.Reveal();
            Host.Wait(2f);
            Assert.True(m_Block.gameObject.activeSelf);
            Assert.Equal(ActivityItem.STATE_FREE, m_Block.State);
            Assert.InRange(m_Block.Bounds.min.y, -1.01f, -0.99f);
        }
    }
}
