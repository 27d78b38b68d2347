// Scene "Balloon": a balloon to blow up (its tail a child, copied by the scene controller), the host and guest who watch and react, camera (100 pixels a unit, as the code's constants assume) and home button.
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
            var camera = Kit.Camera("Main Camera", root.transform, 0f, 0f, 3.84f);
            Common.HomeButton(camera, false, "WorldScene");
            Group("Hosts", root, -3.2f, ActivateChildByHeroName.HeroTypes.Host);
            Group("Guests", root, 3.2f, ActivateChildByHeroName.HeroTypes.Guest);
            Common.Defaults(root.Add<BalloonSceneController>("m_Balloon", BalloonTemplate()));
        }

        // The balloon: art, touch area, and its tail with the joint and segment templates.
        static BalloonController BalloonTemplate() {
            var balloon = Kit.Make("Balloon", (Transform)null, 0f, -1f);
            EngineHost.MakeAsset(balloon);
            balloon.Art(1.6f, 2f);
            balloon.Add<TouchArea>();
            var tail = Kit.Make("Tail", balloon);
            tail.AddComponent<LineRenderer>();
            tail.Add<BalloonTail>("Length", 2f, "NumSegments", 8);
            Kit.Make("Joint", tail).Add<BalloonTailJoint>();
            Kit.Make("Segment", tail).Add<BalloonTailSegment>();
            return Common.Defaults(balloon.Add<BalloonController>());
        }

        // Hosts or Guests: one hero per name, the one named by HostGuestActivities shown.
        static void Group(string name, GameObject root, float x, ActivateChildByHeroName.HeroTypes type) {
            var group = Kit.Make(name, root, x, -2f);
            foreach (var heroName in Heroes) {
                var hero = Kit.Make(heroName, group);
                hero.SetActive(false);
                hero.Add<MeshAnimatorDelegate>();
                var set = Kit.Make("MeshSet", hero);
                set.Add<MeshSet>();
                foreach (var anim in new[] { "Idle", "IdleToPuppet", "Puppet", "PuppetToIdle", "Celebrate", "Laugh", "Ooh", "HighFive", "HighFiveFx", "GoodbyeIn", "GoodbyeLoop" }) {
                    var element = Kit.Make(anim, set);
                    element.Art(2f, 3f, anim != "HighFiveFx");
                    element.Animator(Kit.Anim(anim, anim.StartsWith("HighFive") ? 20 : 12)).Loop = anim == "Idle" || anim == "Puppet" || anim == "GoodbyeLoop" ? -1 : 0;
                }
                Common.Defaults(Kit.Make("Face", hero, 0f, 1f).Add<TargetTrackingFace>());
                hero.Add<HeroController>();
            }
            group.Add<ActivateChildByHeroName>("HeroType", type);
        }
    }
}
