// Scene "Birdhouse": the friends either side of a birdhouse held by four nails, the hammer on the table, the birds and the sparkles, under the scene controller (world units of 256 pixels: the code's screen is 3 units high).
using Friends.Birdhouse;
using SagoEngine;
using UnityEngine;

namespace Friends.Example {
    public static class BirdhouseScene {
        public const string Name = "Birdhouse";
        static readonly string[] Friends = { "jack", "jinja", "robin", "rosy", "harvey" };
        static readonly string[] HeroKeys = { "Celebrate", "GoodbyeIn", "GoodbyeLoop", "HighFive", "Idle", "IdleToPuppet", "Laugh", "Ooh", "Puppet", "PuppetToIdle" };

        public static void Build() {
            Common.Curtain();

            var root = Kit.Make("Birdhouse");
            var camera = Kit.Camera("Main Camera", root.transform, 0f, 0f, 1.5f);
            Common.HomeButton(camera, false, "WorldScene");

            Heroes(root, "Guests", ActivateChildByHeroName.HeroTypes.Guest, -1.3f);
            Heroes(root, "Hosts", ActivateChildByHeroName.HeroTypes.Host, 1.3f);

            // The birdhouse: its art, the nails at its corners, the point the friends look at, the sparkles, its sound and the birds.
            var house = Kit.Make("House", root, 0f, 0.3f, 1f);
            Kit.Make("Art", house).Art(1.4f, 1.4f);
            foreach (var p in new[] { new Vector2(-0.5f, 0.5f), new Vector2(0.5f, 0.5f), new Vector2(-0.5f, -0.5f), new Vector2(0.5f, -0.5f) }) {
                var nail = Kit.Make("Nail", house, p.x, p.y, -0.1f);
                nail.Art(0.06f, 0.3f);
                Kit.Make("Top", nail, 0f, 0.15f);
                Kit.Make("Bottom", nail, 0f, -0.05f);
                nail.Add<NailController>();
            }
            Kit.Make("FaceTarget", house, 0f, 0.2f);
            var sparkle = Kit.Make("Sparkle", house, 0f, 0f, -0.3f);
            sparkle.Art(1.8f, 1.8f);
            sparkle.Animator(Kit.Anim("sparkle", 12)).Loop = -1;
            sparkle.Add<SparkleController>();
            Kit.Sounds(house.transform, "Sparkle");
            for (int i = 1; i <= 2; i++) {
                var bird = Kit.Make("Bird" + i, house, 0f, 0.2f, -0.2f);
                bird.Add<MeshSet>();
                foreach (var key in new[] { "Appear", "Tweet", "Idle" }) {
                    var element = Kit.Make(key, bird);
                    element.Art(0.4f, 0.4f, false);
                    element.Animator(Kit.Anim("bird" + i + "_" + key.ToLower(), 24)).Loop = key == "Idle" ? -1 : 0;
                }
                bird.Add<BirdController>();
            }
            house.Add<HeroHelper>();
            house.Add<BirdhouseController>();

            // The hammer on the table: its floor is the item controller's height; its head is where it meets a nail.
            var items = Kit.Make("Hammers", root, 0f, -1.3f);
            items.Add<HammerItemController>();
            var hammer = Kit.Make("Hammer", items, 0f, 0.3f, -0.5f);
            var container = Kit.Make("Container", hammer);
            Kit.Make("Head", container, 0f, 0.25f);
            Kit.Make("Animator", container).Art(0.3f, 0.6f);
            Kit.Sounds(hammer.transform, "Swing", "Nail1", "Nail2");
            hammer.Add<HeroHelper>();
            hammer.Add<HammerItem>();

            root.Add<SceneController>();
        }

        // Heroes: a root that shows the friend named as host or guest; each friend with its animations and a face that tracks.
        static void Heroes(GameObject root, string name, ActivateChildByHeroName.HeroTypes type, float x) {
            var side = Kit.Make(name, root, x, -0.5f);
            side.Add<ActivateChildByHeroName>("HeroType", type);
            foreach (var friend in Friends) {
                var go = Kit.Make(friend, side);
                go.Add<MeshSet>();
                foreach (var key in HeroKeys) {
                    var element = Kit.Make(key, go);
                    element.Art(0.9f, 1.2f, false);
                    element.Animator(Kit.Anim(friend + "_birdhouse_" + key.ToLower(), 24)).Loop = key == "Idle" || key == "Puppet" || key == "GoodbyeLoop" ? -1 : 0;
                }
                Common.Defaults(Kit.Make("Face", go, 0f, 0.3f, -0.1f).Add<TargetTrackingFace>());
                go.Add<MeshAnimatorDelegate>();
                go.Add<HeroController>();
            }
        }
    }
}
