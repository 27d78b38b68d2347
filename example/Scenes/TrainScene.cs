// Scene "Train": the engine on its track, three hidden cars, four balls below the screen (the scene keeps three), the friends behind, the camera (200 pixels a unit: a car is 0.8 wide, a ball 0.4) and the curtain.
using Friends.Train;
using SagoEngine;
using UnityEngine;

namespace Friends.Example {
    public static class TrainScene {
        public const string Name = "Train";
        public const float TrackY = -1.3f;
        static readonly string[] Heroes = { "jack", "jinja", "robin", "rosy", "harvey" };

        public static void Build() {
            Common.Curtain();
            var root = Kit.Make("Train");
            var camera = Kit.Camera("Main Camera", root.transform, 0f, 0f, 1.92f);
            Common.HomeButton(camera, false, "WorldScene");

            // The track: the table the engine, cars and balls rest on.
            var track = Kit.Make("Track", root, 0f, TrackY, 2f);
            track.Add<ActivityItemTable>();
            Kit.Make("Rails", track, 0f, -0.05f).Art(5.12f, 0.1f);

            Group(root, "Guests", ActivateChildByHeroName.HeroTypes.Guest, -1.4f);
            Group(root, "Hosts", ActivateChildByHeroName.HeroTypes.Host, 1.4f);

            // The engine: pivot at the bottom, its rear connector on the left.
            var engine = Kit.Make("Engine", root, 0f, TrackY);
            engine.SetActive(false);
            Elements(engine, 1f, 0.7f, "Moving", "Toot");
            Kit.Make("Rear", Kit.Make("Connectors", engine), -0.5f, 0.1f);
            Kit.Sounds(engine.transform, "ReleaseBrake", "Brake", "Grab");
            engine.Add<EngineController>();

            // The cars: hidden until revealed, driven in from the left; front connector on the right.
            for (int i = 1; i <= 3; i++) {
                var car = Kit.Make("Car" + i, root, -3f, TrackY);
                car.SetActive(false);
                Elements(car, 0.8f, 0.32f, "Moving");
                var connectors = Kit.Make("Connectors", car);
                Kit.Make("Front", connectors, 0.4f, 0.1f);
                Kit.Make("Rear", connectors, -0.4f, 0.1f);
                Kit.Sounds(car.transform, "Grab", "Connect");
                Sparkle(car, 0.2f);
                car.Add<CarController>();
            }

            // The balls: active and out of sight below the screen until tossed in.
            for (int i = 1; i <= 4; i++) {
                var ball = Kit.Make("Ball" + i, root, 0f, -2.3f, -1f);
                var set = Kit.Make("MeshSet", ball);
                set.Add<MeshSet>();
                foreach (var key in new[] { "Blue", "Purple", "Red" }) {
                    var element = Kit.Make(key, set);
                    element.Art(0.4f, 0.4f);
                    element.Animator(Kit.Anim("ball_" + key.ToLower(), 1));
                }
                Kit.Sounds(ball.transform, "Grab", "Land");
                Sparkle(ball, 0f);
                ball.Add<BallController>();
            }

            root.Add<Friends.Train.SceneController>();
        }

        // Elements: a MeshSet whose animations show the item's body, standing on the pivot.
        static void Elements(GameObject item, float w, float h, params string[] keys) {
            var set = Kit.Make("MeshSet", item);
            set.Add<MeshSet>();
            foreach (var key in keys) {
                var element = Kit.Make(key, set, 0f, h / 2f);
                element.Art(w, h);
                element.Animator(Kit.Anim(item.name.ToLower() + "_" + key.ToLower(), 12)).Loop = key == "Moving" ? -1 : 0;
            }
        }

        // Sparkle: art in pixels (the controller scales it), looping until its time is up.
        static void Sparkle(GameObject item, float y) {
            var sparkle = Kit.Make("Sparkle", item, 0f, y, -0.1f);
            sparkle.Art(128f, 128f);
            sparkle.Animator(Kit.Anim("sparkle", 12)).Loop = -1;
            sparkle.Sound("Sparkle");
            sparkle.Add<MeshAnimatorDelegate>();
            sparkle.Add<SparkleController>();
        }

        // Guests or Hosts: one friend per name, the one named as guest or host shown.
        static void Group(GameObject root, string name, ActivateChildByHeroName.HeroTypes type, float x) {
            var group = Kit.Make(name, root, x, 0.2f, 5f);
            foreach (var heroName in Heroes) {
                var hero = Kit.Make(heroName, group);
                hero.SetActive(false);
                hero.Add<MeshAnimatorDelegate>();
                var set = Kit.Make("MeshSet", hero);
                set.Add<MeshSet>();
                foreach (var anim in new[] { "Idle", "IdleToPuppet", "Puppet", "PuppetToIdle", "Laugh", "Ooh", "HighFive", "HighFiveFx", "GoodbyeIn", "GoodbyeLoop" }) {
                    var element = Kit.Make(anim, set);
                    element.Art(1f, 1.4f, anim != "HighFiveFx");
                    element.Animator(Kit.Anim(heroName + "_train_" + anim.ToLower(), anim.StartsWith("HighFive") ? 20 : 12)).Loop = anim == "Idle" || anim == "Puppet" || anim == "GoodbyeLoop" ? -1 : 0;
                }
                Common.Defaults(Kit.Make("Face", hero, 0f, 0.4f).Add<TargetTrackingFace>());
                hero.Add<HeroController>();
            }
            group.Add<ActivateChildByHeroName>("HeroType", type);
        }
    }
}
