/*
 * Plays the Dishwasher scene. xUnit builds a new instance for each test, and the constructor
 * starts the scene and waits 1.5 s, so each test begins with Dish1 Dirty at its wash position. The
 * first test starts the scene again to watch the rise. Helpers find objects by scene name and
 * count only active components. Wash sprays along a fixed row of screen points, one per sud. The
 * tests follow a dish through Rise, Dirty, Clean, Drying and Dry, with the hose revealed or
 * retracted and the friends' reactions.
 */
using System.IO;
using System.Linq;
using Friends.Example;
using UnityEngine;
using Xunit;

namespace Friends.Tests {
    // Dishwasher: the guest (rosy) on the left, the host (jack) on the right, the dish in the middle with five suds across it.
    public class DishwasherTests {
        /// <summary>
        /// Every spray happens at screen y 600. A spray at GuestX lands on the guest instead of the
        /// dish.
        /// </summary>
        const float SprayY = 600f, GuestX = 182f;
        /// <summary>
        /// Indices line up with sud names: spraying at SudXs[2] removes Sud2.
        /// </summary>
        static readonly float[] SudXs = { 432f, 472f, 512f, 552f, 592f };
        readonly StringWriter m_Log = new StringWriter();

        public DishwasherTests() {
            Host.Start(DishwasherScene.Name, m_Log, null, "jack", "rosy");
            Host.Wait(1.5f);
        }

        /// <summary>
        /// Transform.Find also finds inactive children, so Dish(2) can be read while it is still
        /// hidden.
        /// </summary>
        static Dish Dish(int n) { return GameObject.Find("Dishwasher").transform.Find("Dish" + n).GetComponent<Dish>(); }
        static DishWasher Friend(string side) { return GameObject.Find(side).GetComponentInChildren<DishWasher>(); }
        static FaucetHose Hose { get { return Object.FindObjectOfType<FaucetHose>(); } }
        /// <summary>
        /// GetComponentsInChildren without includeInactive counts only active components, which is
        /// why the helper is called Active.
        /// </summary>
        static int Active<T>(string root) where T : Component { return GameObject.Find(root).GetComponentsInChildren<T>().Length; }

        // The finger sprays over each sud in turn (at most three rounds, as a player would until it is clean) and holds on.
        static void Wash(Dish dish) {
            EngineHost.FingerDown(new Vector2(SudXs[0], SprayY));
            EngineHost.Step();
            // Cleanliness is checked only between rounds, so one call can take up to 15 one-second
            // sprays plus the final 0.6 s. global:: reaches the Dish type, because inside this
            // class the name Dish means the helper method.
            for (int round = 0; round < 3 && dish.State != global::Dish.States.Clean; round++)
                foreach (var x in SudXs) {
                    EngineHost.FingerMove(new Vector2(x, SprayY));
                    Host.Wait(1f);
                }
            Host.Wait(0.6f);
        }

        // Jobs

        [Fact]
        public void ADirtyDishRisesWithASplashTheFriendsLookAtItAndTheHoseIsRevealed() {
            Host.Start(DishwasherScene.Name, m_Log, null, "jack", "rosy");
            Host.Wait(0.3f);
            Assert.Equal(global::Dish.States.Rise, Dish(1).State);
            // At 0.3 s at least 20 sink sud particles are active from the rise's splash.
            Assert.True(Active<SinkSudParticle>("SinkSuds") >= 20);
            Host.Wait(1.2f);
            Assert.Equal(global::Dish.States.Dirty, Dish(1).State);
            Assert.Equal(Dish(1).WashPosition, Dish(1).Position);
            Assert.Equal(5, Dish(1).GetComponentsInChildren<DishSud>().Length);
            Assert.False(Dish(2).gameObject.activeSelf);
            foreach (var side in new[] { "Hosts", "Guests" }) {
                Assert.Equal(DishWasher.States.Look, Friend(side).State);
                Assert.Same(Dish(1).Transform, Friend(side).Face.Target);
            }
            Assert.Equal(FaucetHose.States.Reveal, Hose.State);
            Assert.True(Hose.Nozzle.TouchArea.enabled);
            Assert.Empty(EngineHost.Exceptions);
        }

        [Fact]
        public void SprayDissolvesTheSudBelowDripsIntoTheSinkAndMakesAFriendGiggle() {
            // The finger goes down directly over Sud2, so the nozzle is grabbed without dragging
            // it.
            EngineHost.FingerDown(new Vector2(SudXs[2], SprayY));
            Host.Wait(1f);
            Assert.True(Hose.Nozzle.IsGrabbed);
            Assert.True(Active<WaterDrop>("WaterDropManager") > 0);
            Assert.True(Active<WaterDropParticle>("WaterDropManager") > 0);
            var suds = Dish(1).GetComponentsInChildren<DishSud>();
            Assert.DoesNotContain(suds, s => s.name == "Sud2");
            // Expected scale by sud name, to 3 decimals, after one second of spraying Sud2.
            Assert.All(suds, s => Assert.Equal(s.name == "Sud0" ? 0.5f : s.name == "Sud1" ? 0.6f : s.name == "Sud3" ? 0.8f : 0.9f, s.Scale, 3));
            Assert.Contains(GameObject.Find("SinkSuds").GetComponentsInChildren<SinkSudParticle>(), p => p.IsDrip);

            // Moving the spray onto the guest makes the guest spray back or start to, with a
            // Giggle sound, while the host does not spray.
            EngineHost.FingerMove(new Vector2(GuestX, SprayY));
            Host.Wait(1f);
            Assert.Contains(Friend("Guests").State, new[] { DishWasher.States.SprayIn, DishWasher.States.Spray });
            Assert.Contains(Friend("Guests").SoundSet.GetComponentsInChildren<AudioSource>(), s => s.isPlaying && s.name.StartsWith("Giggle"));
            Assert.NotEqual(DishWasher.States.Spray, Friend("Hosts").State);
        }

        [Fact]
        public void ACleanDishRetractsTheHoseAndOnceLetGoTheHostDriesItThenTheNextDishRises() {
            Wash(Dish(1));
            Assert.Equal(global::Dish.States.Clean, Dish(1).State);
            Assert.Equal(FaucetHose.States.Retract, Hose.State);
            Assert.False(Hose.Nozzle.TouchArea.enabled);
            // A clean dish retracts the hose, but the host does not start drying while the finger
            // is still down.
            Assert.NotEqual(DishWasher.States.DryDish, Friend("Hosts").State);
            EngineHost.FingerUp();
            Host.Wait(0.2f);
            // Within 0.2 s of release the host dries. The dish's own renderer hides while the
            // host's DryDish animation shows its Slave object.
            Assert.Equal(DishWasher.States.DryDish, Friend("Hosts").State);
            Assert.Equal(global::Dish.States.Drying, Dish(1).State);
            Assert.False(Dish(1).Renderer.enabled);
            Assert.True(GameObject.Find("Hosts").transform.Find("jack/Animations/DryDish/Slave").gameObject.activeInHierarchy);
            Host.Wait(1.2f);
            // 1.2 s later the dish is Dry, Dish2 is active and assigned to the host, and the hose
            // is revealed again.
            Assert.Equal(global::Dish.States.Dry, Dish(1).State);
            Assert.True(Dish(2).gameObject.activeSelf);
            Assert.Same(Dish(2), Friend("Hosts").Dish);
            Assert.Equal(FaucetHose.States.Reveal, Hose.State);
        }

        [Fact]
        public void AfterTheLastDishTheFriendsHighFiveAndTheHomeActionLeadsToWorldScene() {
            Wash(Dish(1));
            EngineHost.FingerUp();
            // The 2 seconds let Dish2 rise before it is washed.
            Host.Wait(2f);
            Wash(Dish(2));
            EngineHost.FingerUp();
            DishWasher host = Friend("Hosts"), guest = Friend("Guests");
            bool met = false;
            // Steps up to 300 frames, stopping once the world scene load is logged. met latches
            // true if, in any frame, both friends are in HighFive, their markers are within 1
            // world unit, and HighFiveBurst exists. A destroyed or missing object converts to
            // false.
            for (int i = 0; i < 300 && !m_Log.ToString().Contains("load WorldScene"); i++, EngineHost.Step())
                met |= host.State == DishWasher.States.HighFive && guest.State == DishWasher.States.HighFive
                    && (host.HighFiveMarker.position - guest.HighFiveMarker.position).magnitude < 1f && GameObject.Find("HighFiveBurst");
            Assert.True(met);
            Assert.Contains("load WorldScene", m_Log.ToString());
            Assert.Empty(EngineHost.Exceptions);
        }

        [Fact]
        public void SoapBubblesRiseFromTheSinkAndBurst() {
            var emitter = Object.FindObjectOfType<SoapBubbleEmitter>();
            var bubbles = emitter.GetComponentsInChildren<SoapBubble>();
            Assert.NotEmpty(bubbles);
            Assert.All(bubbles, b => Assert.True(b.Position.y >= emitter.Transform.position.y));
            // Pooled bubbles plus active ones must total 10.
            Assert.Equal(10, emitter.BubblePool.childCount + bubbles.Length);
            int bursts = 0;
            // Adds up burst particle counts frame by frame over 120 steps, so one particle is
            // counted once per frame it lives. Only the sign of the total is checked.
            for (int i = 0; i < 120; i++, EngineHost.Step()) bursts += emitter.GetComponentsInChildren<SoapBubbleParticle>().Length;
            Assert.True(bursts > 0);
        }

        // Rules

        [Fact]
        public void TheNozzleHoldsUntilTwentyDropsAndIsUntouchableWhileRetracted() {
            EngineHost.FingerDown(new Vector2(GuestX, SprayY));
            // A 6-frame press and release still leaves the nozzle grabbed one frame later. It is
            // released within 0.6 s.
            EngineHost.Step(6);
            EngineHost.FingerUp();
            EngineHost.Step();
            Assert.True(Hose.Nozzle.IsGrabbed);
            Host.Wait(0.6f);
            Assert.False(Hose.Nozzle.IsGrabbed);

            // Once the hose is retracted, a tap at the same spot must not grab the nozzle.
            Hose.Retract();
            Host.Tap(GuestX, SprayY);
            Assert.False(Hose.Nozzle.IsGrabbed);
        }

        [Fact]
        public void ADishIsCleanOnlyWhenItsLastSudIsGoneAndASudGoesAtZero() {
            var suds = Dish(1).GetComponentsInChildren<DishSud>();
            // One Disolve call sets Sud0's scale to 0.4.
            suds[0].Disolve();
            Assert.Equal(0.4f, suds[0].Scale, 3);
            foreach (var sud in suds.Skip(1)) sud.gameObject.SetActive(false);
            EngineHost.Step();
            // The dish stays Dirty while any sud is active, even with the other four switched off
            // by hand.
            Assert.Equal(global::Dish.States.Dirty, Dish(1).State);
            for (int i = 0; i < 3; i++) suds[0].Disolve();
            Assert.True(suds[0].gameObject.activeSelf);
            // Three more calls leave the sud active and the fourth deactivates it. With no finger
            // down, one step later the dish already reads Drying.
            suds[0].Disolve();
            Assert.False(suds[0].gameObject.activeSelf);
            EngineHost.Step();
            Assert.Equal(global::Dish.States.Drying, Dish(1).State);
        }
    }
}
