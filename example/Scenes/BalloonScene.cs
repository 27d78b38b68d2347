// Scene "Balloon": a balloon to blow up (its tail a child, copied by the scene controller), the host and guest who watch and react, camera and home button.
using Friends.Balloon;
using SagoEngine;
using SagoTouch;
using UnityEngine;

namespace Friends.Example {
    public static class BalloonScene {
        public const string Name = "Balloon";
        static readonly string[] Heroes = { "jack", "jinja", "robin", "rosy", "harvey" };

        public static void Build() {
            Common.Curtain();
            var root = Kit.Make("Balloon");
            var camera = Kit.Camera("Main Camera", root.transform, 0f, 0f);
            Common.HomeButton(camera, false, "WorldScene");
            Group("Hosts", root, -320f, ActivateChildByHeroName.HeroTypes.Host);
            Group("Guests", root, 320f, ActivateChildByHeroName.HeroTypes.Guest);
            Common.Defaults(root.Add<BalloonSceneController>("m_Balloon", BalloonTemplate()));
        }

        // The balloon: art, touch area, and its tail with the joint and segment templates.
        static BalloonController BalloonTemplate() {
            var balloon = Kit.Make("Balloon", (Transform)null, 0f, -100f);
            EngineHost.MakeAsset(balloon);
            balloon.Art(160f, 200f);
            balloon.Add<TouchArea>();
            var tail = Kit.Make("Tail", balloon);
            tail.AddComponent<LineRenderer>();
            tail.Add<BalloonTail>("Length", 200f, "NumSegments", 8);
            Kit.Make("Joint", tail).Add<BalloonTailJoint>();
            Kit.Make("Segment", tail).Add<BalloonTailSegment>();
            return Common.Defaults(balloon.Add<BalloonController>());
        }

        // Hosts or Guests: one hero per name, the one named by HostGuestActivities shown.
        static void Group(string name, GameObject root, float x, ActivateChildByHeroName.HeroTypes type) {
            var group = Kit.Make(name, root, x, -200f);
            foreach (var heroName in Heroes) {
                var hero = Kit.Make(heroName, group);
                hero.SetActive(false);
                hero.Add<MeshAnimatorDelegate>();
                var set = Kit.Make("MeshSet", hero);
                set.Add<MeshSet>();
                foreach (var anim in new[] { "Idle", "IdleToPuppet", "Puppet", "PuppetToIdle", "Celebrate", "Laugh", "Ooh", "HighFive", "HighFiveFx", "GoodbyeIn", "GoodbyeLoop" }) {
                    var element = Kit.Make(anim, set);
                    element.Art(200f, 300f, anim != "HighFiveFx");
                    element.Animator(Kit.Anim(anim, anim.StartsWith("HighFive") ? 20 : 12)).Loop = anim == "Idle" || anim == "Puppet" || anim == "GoodbyeLoop" ? -1 : 0;
                }
                Common.Defaults(Kit.Make("Face", hero, 0f, 100f).Add<TargetTrackingFace>());
                hero.Add<HeroController>();
            }
            group.Add<ActivateChildByHeroName>("HeroType", type);
        }
    }
}
