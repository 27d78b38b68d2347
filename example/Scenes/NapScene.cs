// Scene "Nap": two friends in bed under their blankets, a lamp with its "Dark" child, the camera (100 pixels a unit, as the code's limits assume) and the curtain.
using Friends.Nap;
using SagoApp;
using SagoEngine;
using SagoTouch;
using UnityEngine;

namespace Friends.Example {
    public static class NapScene {
        public const string Name = "Nap";
        static readonly string[] Heroes = { "jack", "jinja", "robin", "rosy", "harvey" };

        public static void Build() {
            Common.Curtain();
            var root = Kit.Make("Nap");
            root.Add<NapController>();
            var camera = Kit.Camera("Main Camera", root.transform, 0f, 0f, 3.84f);
            Common.HomeButton(camera, false, "WorldScene");

            Side(root, "Guests", "GuestBlankets", -2.5f);
            Side(root, "Hosts", "HostBlankets", 2.5f);

            // The lamp: its own renderer first (the hit test takes the first), the switch's sound, squish and hint pulse.
            var lamp = Kit.Make("Lamp", root, 0f, 1f);
            lamp.Art(0.8f, 1.2f);
            lamp.Sound("Switch", 0.3f);
            Common.Defaults(lamp.Add<SquishOnLandBehaviour>());
            lamp.Add<PulseScaleBehaviour>("AmplitudeInPercent", 5f, "PeriodInFrames", 30).enabled = false;
            lamp.Add<LampController>();
            Kit.Make("Dark", lamp, 0f, 0f, -0.1f).Art(0.8f, 1.2f);
        }

        // One side of the room: the five friends (only the host's or guest's stays active) and their blanket below them.
        static void Side(GameObject root, string heroes, string blankets, float x) {
            var parent = Kit.Make(heroes, root, x, 0.5f);
            parent.Add<ActivateChildByHeroName>("HeroType", heroes == "Hosts" ? "Host" : "Guest");
            foreach (var name in Heroes) {
                var hero = Kit.Make(name, parent);
                hero.Add<HeroController>();
                hero.Add<MeshSet>();
                foreach (var key in new[] { "Idle", "IdleToSleep", "Sleep", "Yawn" }) {
                    var element = Kit.Make(key, hero);
                    element.Art(1.6f, 1.6f, false);
                    element.Animator(Kit.Anim(name + "_" + key, 24)).Loop = key == "Idle" || key == "Sleep" ? -1 : 0;
                }
            }

            var blanket = Kit.Make("Blanket", Kit.Make(blankets, root, x, -1.1f));
            blanket.Art(2.2f, 1f);
            blanket.Animator(Kit.Anim("Blanket", 10));
            Kit.Sounds(blanket.transform, "Up", "Down");
            Common.Defaults(blanket.Add<BlanketController>());
        }
    }
}
