// Scene "Plant": two friends watching a plant in its pot, the watering can on the floor and the water drops, the camera (1 unit a pixel, as the code's constants assume) and the curtain.
using SagoEngine;
using UnityEngine;

namespace Friends.Example {
    public static class PlantScene {
        public const string Name = "Plant";
        static readonly string[] Heroes = { "jack", "jinja", "robin", "rosy", "harvey" };
        static readonly string[] WatcherAnims = { "Idle", "LookIn", "Look", "LookOut", "SprayIn", "Spray", "SprayOut", "Ooh", "GoodbyeIn", "Goodbye" };

        public static void Build() {
            Common.Curtain();
            var root = Kit.Make("Plant");
            var camera = Kit.Camera("Main Camera", root.transform, 0f, 0f);
            Common.HomeButton(camera, false, "WorldScene");

            Side(root, "Guests", ActivateChildByHeroName.HeroTypes.Guest, -330f);
            Side(root, "Hosts", ActivateChildByHeroName.HeroTypes.Host, 330f);

            // The stash of plants in the middle of the floor; it shows one of them.
            var stash = Kit.Make("PlantStash", root, 0f, -230f);
            foreach (var name in new[] { "Daisy", "Tulip", "Sunflower" }) PlantVariant(stash, name);
            stash.Add<PlantStash>();

            // The watering can rests on the floor right of the plant, its spout on the left so that a tilt (+z) pours.
            var can = Kit.Make("WaterCan", root, 200f, -310f, -2f);
            can.Art(160f, 120f);
            can.Sound("Water", 2f).loop = true;
            Kit.Make("Left", can, -100f, 38f);
            Kit.Make("Right", can, -100f, 22f);
            Kit.Make("Center", can, -80f, 30f);
            Kit.Sounds(can.transform, "Grab", "Land", "Reappear");
            can.Add<PlantWaterCan>();

            // The drops and their splashes wait in inactive pools under the manager.
            var drops = Kit.Make("WaterDropManager", root);
            drops.Add<WaterDropManager>("SplashColor", new Color(0.4f, 0.7f, 1f, 1f));
            var dropPool = Kit.Make("DropPool", drops);
            dropPool.SetActive(false);
            for (int i = 0; i < 24; i++) {
                var drop = Kit.Make("WaterDrop", dropPool);
                drop.Art(12f, 16f);
                drop.Add<PlantWaterDrop>();
            }
            var particlePool = Kit.Make("ParticlePool", drops);
            particlePool.SetActive(false);
            for (int i = 0; i < 30; i++) {
                var particle = Kit.Make("WaterDropParticle", particlePool);
                particle.Art(10f, 10f);
                particle.Add<WaterDropParticle>();
            }
        }

        // One side: the five friends (only the host's or guest's stays active), each a PlantWatcher with colliders, animations (the turns in and out half a second), a tracking face and giggles.
        static void Side(GameObject root, string name, ActivateChildByHeroName.HeroTypes type, float x) {
            var parent = Kit.Make(name, root, x, -150f);
            parent.Add<ActivateChildByHeroName>("HeroType", type);
            foreach (var friend in Heroes) {
                var hero = Kit.Make(friend, parent);
                var colliders = Kit.Make("Colliders", hero);
                Kit.Make("Default", colliders).Add<CircleCollider2D>("radius", 120f);
                Kit.Make("Spray", colliders, 0f, 60f).Add<CircleCollider2D>("radius", 90f);
                var animations = Kit.Make("Animations", hero);
                animations.Add<MeshSet>();
                foreach (var key in WatcherAnims) {
                    var element = Kit.Make(key, animations);
                    element.Art(260f, 360f);
                    element.Animator(Kit.Anim(friend + "_plant_" + key, key.EndsWith("In") || key.EndsWith("Out") ? 12 : 24)).Loop = key == "Idle" || key == "Look" || key == "Spray" ? -1 : 0;
                }
                var face = Kit.Make("Face", hero, 0f, 90f, -1f);
                Common.Defaults(face.Add<TargetTrackingFace>());
                foreach (var part in new[] { "LeftEye", "RightEye", "Mouth" }) {
                    var go = Kit.Make(part, face, part == "LeftEye" ? -40f : part == "RightEye" ? 40f : 0f, part == "Mouth" ? -50f : 0f);
                    go.Art(30f, 30f);
                    if (part != "Mouth") go.Animator(Kit.Anim(friend + "_plant_blink", 6));
                    go.Add<TargetTrackingFacePart>("DepthOffset", part == "Mouth" ? 20f : 40f);
                }
                Kit.Sounds(hero.transform, "Giggle1", "Giggle2", "Giggle3", "Giggle4", "Giggle5");
                hero.Add<PlantWatcher>("OohStartFrame", 4);
            }
        }

        // A plant: its collider, its Small/Medium/Large growths (Large loops from LoopFrame), its sparkle and sound.
        static void PlantVariant(GameObject stash, string name) {
            var plant = Kit.Make(name, stash);
            plant.Add<BoxCollider2D>("size", new Vector2(160f, 200f));
            var animations = Kit.Make("Animations", plant);
            animations.Add<MeshSet>();
            foreach (var key in new[] { "Small", "Medium", "Large" }) {
                var element = Kit.Make(key, animations);
                element.Art(200f, 250f);
                element.Animator(Kit.Anim(name.ToLower() + "_" + key.ToLower(), 24));
            }
            var sparkle = Kit.Make("Sparkle", plant, 0f, 60f, -1f);
            sparkle.Art(240f, 240f);
            sparkle.Animator(Kit.Anim(name.ToLower() + "_sparkle", 12)).Loop = -1;
            Kit.Sounds(plant.transform, "Sparkle");
            plant.Add<Plant>("LoopFrame", 12);
        }
    }
}
