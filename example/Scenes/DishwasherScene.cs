// Scene "Dishwasher": the sink with its suds and soap bubbles, two dishes under the controller, the faucet's hose and nozzle, the drops, the friends either side; in pixels (1 unit = 1 px), as the code's constants are.
using SagoEngine;
using UnityEngine;

namespace Friends.Example {
    public static class DishwasherScene {
        public const string Name = "Dishwasher";
        static readonly string[] Heroes = { "jack", "jinja", "robin", "rosy", "harvey" };
        static readonly string[] Once = { "ShowDish", "LookIn", "LookOut", "SprayIn", "SprayOut" };
        static readonly string[] Looping = { "Idle", "Look", "Spray" };

        public static void Build() {
            Common.Curtain();
            var root = Kit.Make("Dishwasher");
            var camera = Kit.Camera("Main Camera", root.transform, 0f, 0f);
            Common.HomeButton(camera, false, "WorldScene");

            // The sink; its suds' top is the water line, with a pool of suds particles.
            Kit.Make("Sink", root, 0f, -260f, 5f).Art(700f, 250f);
            var suds = Kit.Make("SinkSuds", root, 0f, -190f, -5f);
            suds.Art(700f, 60f);
            suds.Add<SinkSuds>();
            Pool(suds, "ParticlePool", "Particle", 40, 30f, go => go.Add<SinkSudParticle>());

            // The soap bubbles rising from the sink.
            var bubbles = Kit.Make("SoapBubbles", root, -220f, -170f, -6f);
            bubbles.Add<SoapBubbleEmitter>("Color", new Color(0.8f, 0.9f, 1f, 1f), "IntervalInFrames", 30);
            Pool(bubbles, "BubblePool", "Bubble", 10, 40f, go => go.Add<SoapBubble>());
            Pool(bubbles, "ParticlePool", "Particle", 24, 10f, go => go.Add<SoapBubbleParticle>());

            // The dishes: hidden until the controller brings each up; suds of scale 0.5 to 1 on each.
            root.Add<DishWasherController>();
            for (int d = 0; d < 2; d++) {
                var dish = Kit.Make("Dish" + (d + 1), root, 0f, 20f);
                dish.SetActive(false);
                dish.Art(220f, 220f);
                for (int s = 0; s < 5; s++) {
                    var sud = Kit.Make("Sud" + s, dish, -80f + 40f * s, 40f * ((s % 3) - 1), -1f);
                    sud.transform.localScale = (0.5f + 0.1f * s) * Vector3.one;
                    sud.Art(50f, 50f);
                    sud.Add<CircleCollider2D>("radius", 25f);
                    sud.Add<DishSud>();
                }
                dish.Add<Dish>();
            }

            // The faucet: the hose hangs from above the screen, the nozzle at its end; joint and segment templates.
            var hose = Kit.Make("FaucetHose", root, 0f, 600f, -2f);
            Kit.Make("Joint", hose).Add<FaucetHoseJoint>();
            var segment = Kit.Make("Segment", hose);
            Kit.Make("Art", segment, 0.5f, 0f).Art(1f, 20f);
            segment.Add<FaucetHoseSegment>();
            var nozzle = Kit.Make("FaucetNozzle", hose, 0f, -180f);
            nozzle.Art(40f, 60f);
            nozzle.Sound("Water");
            Kit.Make("Left", nozzle, -10f, -30f);
            Kit.Make("Center", nozzle, 0f, -40f);
            Kit.Make("Right", nozzle, 10f, -30f);
            nozzle.Add<FaucetNozzle>();
            hose.Add<FaucetHose>("NumSegments", 10, "HoseMass", 2f, "NozzleMass", 1f);

            // The drops and their splash particles.
            var drops = Kit.Make("WaterDropManager", root, 0f, 0f, -3f);
            drops.Add<WaterDropManager>("SplashColor", new Color(0.6f, 0.8f, 1f, 1f));
            Pool(drops, "DropPool", "Drop", 60, 12f, go => go.Add<WaterDrop>());
            Pool(drops, "ParticlePool", "Particle", 40, 8f, go => go.Add<WaterDropParticle>());

            var burst = Kit.Make("HighFiveBurst", root, 0f, 100f, -4f);
            burst.Art(120f, 120f);
            burst.Animator(Kit.Anim("HighFiveBurst", 12));

            Side(root, ActivateChildByHeroName.HeroTypes.Guest, -330f);
            Side(root, ActivateChildByHeroName.HeroTypes.Host, 330f);
        }

        // An inactive pool of objects with a renderer each.
        static void Pool(GameObject parent, string name, string item, int count, float size, System.Action<GameObject> add) {
            var pool = Kit.Make(name, parent);
            pool.SetActive(false);
            for (int i = 0; i < count; i++) {
                var go = Kit.Make(item + i, pool);
                go.Art(size, size);
                add(go);
            }
        }

        // Hosts or Guests: one DishWasher per hero (the one named stays active), with colliders, animations, face, marker and giggles.
        static void Side(GameObject root, ActivateChildByHeroName.HeroTypes type, float x) {
            var side = Kit.Make(type + "s", root, x, -120f);
            side.Add<ActivateChildByHeroName>("HeroType", type);
            foreach (var hero in Heroes) {
                var go = Kit.Make(hero, side);
                var colliders = Kit.Make("Colliders", go);
                Kit.Make("Default", colliders, 0f, 60f).Add<CircleCollider2D>("radius", 110f);
                Kit.Make("Spray", colliders, 0f, 60f).Add<CircleCollider2D>("radius", 110f);
                Kit.Make("HighFiveMarker", go, -Mathf.Sign(x) * 120f, 120f);

                var set = Kit.Make("Animations", go);
                set.Add<MeshSet>();
                foreach (var key in Once) Kit.Make(key, set).Art(260f, 360f).gameObject.Animator(Kit.Anim(hero + "_" + key, 24));
                foreach (var key in Looping) Kit.Make(key, set).Art(260f, 360f).gameObject.Animator(Kit.Anim(hero + "_" + key, 24)).Loop = -1;
                Kit.Make("HighFive", set).Art(260f, 360f).gameObject.Animator(Kit.Anim(hero + "_HighFive", 24));
                var dry = Kit.Make("DryDish", set);
                dry.Art(260f, 360f);
                dry.Animator(Kit.Anim(hero + "_DryDish", 30));
                var slave = Kit.Make("Slave", dry, 0f, 0f, -1f);
                slave.Art(220f, 220f);
                slave.Animator(Kit.Anim("DryDish_dish", 30));

                var face = Kit.Make("Face", go, 0f, 100f, -1f);
                face.Add<TargetTrackingFace>("LookResponse", 0.25f, "MaxLookAngle", 15f);
                foreach (var eye in new[] { "EyeLeft", "EyeRight" }) {
                    var part = Kit.Make(eye, face, eye == "EyeLeft" ? -25f : 25f, 0f);
                    part.Art(16f, 16f);
                    part.Animator(Kit.Anim("Blink", 6));
                    part.Add<TargetTrackingFacePart>();
                }
                Kit.Sounds(go.transform, "Giggle1", "Giggle2", "Giggle3", "Giggle4", "Giggle5");
                go.Add<DishWasher>();
            }
        }
    }
}
