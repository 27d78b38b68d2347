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
        static StringWriter s_Log;
        static BubbleWand Wand { get { return BubbleWand.Current; } }
        static BubbleCharacter HostHero { get { return BubbleSceneController.Current.Host; } }
        static BubbleCharacter GuestHero { get { return BubbleSceneController.Current.Guest; } }

        static void Start() {
            s_Log = new StringWriter();
            Host.Start("Bubble", s_Log, null, "jack", "rosy");
        }

        static Bubble.Bubble[] Free() {
            return Wand.ActiveBubbles.Where(b => b.IsFree && b.gameObject.activeInHierarchy).ToArray();
        }

        static Vector3 Screen(Vector3 world) {
            return Camera.main.WorldToScreenPoint(world);
        }

        static bool Played(string key) {
            return Wand.transform.Find("Sounds/" + key).GetComponent<AudioSource>().isPlaying;
        }

        static string Anim(BubbleCharacter hero) {
            return hero.CurrentAnimator.name;
        }

        [Fact]
        public void WaveMakesBubblesInTurnOfColourAndLetGoDropsTheWand() {
            Start();
            Host.Drag(300f, 300f, 700f, 400f);
            var free = Free();
            Assert.True(free.Length >= 3);
            Assert.Equal(free.Length, free.Select(b => b.Color).Distinct().Count());
            Assert.All(free, b => Assert.False(b.Rigidbody.isKinematic));
            Assert.Equal(State.PuppetBubble, HostHero.State);
            Assert.Equal(State.PuppetBubble, GuestHero.State);
            Assert.Equal(WandState.ReturningToTable, Wand.State);
            Host.Wait(3f);
            Assert.Equal(WandState.WaitingInBucket, Wand.State);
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
            Assert.True(((Vector2)Screen(Wand.LoopCenter.position) - new Vector2(700f, 500f)).magnitude < 3f);
            Assert.Equal(State.PuppetWand, HostHero.State);
            Host.Wait(0.5f);
            Assert.Equal(WandState.ReturningToTable, Wand.State);
            Assert.Empty(EngineHost.Exceptions);
        }

        [Fact]
        public void TapOnAFriendMakesItBlowABubbleTowardTheOther() {
            Start();
            Host.Tap(842f, 284f);
            Assert.Equal(WandState.AutoMoveGuest, Wand.State);
            Assert.Equal(State.PuppetOtherCharacter, HostHero.State);
            Host.Wait(1.5f);
            Assert.Equal("BlowHold", Anim(GuestHero));
            Assert.True(Played("Blow"));
            Assert.Empty(Free());
            Host.Wait(1.6f);
            var blown = Assert.Single(Free());
            Assert.Equal("BlowOut", Anim(GuestHero));
            Assert.Equal(State.Ooh, HostHero.State);
            Assert.True(blown.Rigidbody.velocity.x < 0f);
            Assert.True(blown.TargetRadius > 0.2f);
            Assert.Empty(EngineHost.Exceptions);
        }

        [Fact]
        public void TapOnAFreeBubblePopsItAndTheFriendWatchingCelebrates() {
            Start();
            Host.Drag(300f, 300f, 700f, 400f);
            Host.Wait(1f);
            var bubble = (Bubble.Bubble)Free().First(b => b.Transform == HostHero.Face.Target);
            var pops = Object.FindObjectsOfType<ParticleSystem>().Sum(p => p.particleCount);
            Vector3 p = Screen(bubble.Transform.position);
            Host.Tap(p.x, p.y);
            Assert.False(bubble.gameObject.activeSelf);
            Assert.True(Played("Pop"));
            var particles = Object.FindObjectsOfType<ParticleSystem>().Single(s => s.particleCount > 0);
            var emitted = new ParticleSystem.Particle[particles.particleCount];
            particles.GetParticles(emitted);
            Assert.True(emitted.Length > pops);
            Assert.All(emitted, e => Assert.Equal(bubble.Color, e.color));
            Assert.Equal(State.Celebrate, HostHero.State);
            Assert.Empty(EngineHost.Exceptions);
        }

        [Fact]
        public void LeftAloneTheFriendsSayGoodbyeAndTheHomeButtonLeadsToTheWorld() {
            Start();
            Host.Tap(700f, 500f);
            Host.Wait(5.2f);
            Assert.Equal(State.Goodbye, GuestHero.State);
            Assert.NotEqual(State.Goodbye, HostHero.State);
            Host.Wait(1.2f);
            Assert.Equal(State.Goodbye, HostHero.State);
            Assert.NotEmpty(Object.FindObjectsOfType<Bubble.Bubble>());
            Host.Wait(0.8f);
            Assert.Equal(BubbleSceneController.BubbleSceneControllerState.Exit, BubbleSceneController.Current.State);
            Assert.Empty(Object.FindObjectsOfType<Bubble.Bubble>());
            Assert.Empty(EngineHost.Exceptions);
            Host.Wait(3f);
            Assert.Contains("load WorldScene", s_Log.ToString());
        }
    }
}
