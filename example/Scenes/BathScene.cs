// Scene "Bath": the friends in the tub, the sponge in its bucket, the water and the toys, under the scene controller (world units of 100 pixels).
using Friends.Bath;
using SagoAudio;
using SagoEngine;
using SagoTouch;
using UnityEngine;

namespace Friends.Example {
    public static class BathScene {
        public const string Name = "Bath";
        static readonly string[] Friends = { "jack", "jinja", "robin", "rosy", "harvey" };

        public static void Build() {
            Common.Curtain();

            var bath = Kit.Make("Bath");
            // Size 3.84 gives HomeButton a unit of 3.84 / 384 = 0.01, which is 100 pixels a world
            // unit. The button then sits at (-4.4, 3.0).
            var camera = Kit.Camera("Main Camera", bath.transform, 0f, 0f, 3.84f);
            Common.HomeButton(camera, false, "WorldScene");

            // Guests stand to the left of centre and hosts to the right.
            Bathers(bath, "Guests", ActivateChildByHeroName.HeroTypes.Guest, -1.6f);
            Bathers(bath, "Hosts", ActivateChildByHeroName.HeroTypes.Host, 1.6f);

            // The water: a flat floor at the bottom of the screen, 2.2 deep.
            var water = Kit.Make("Water", bath);
            water.AddComponent<MeshFilter>();
            water.AddComponent<MeshRenderer>();
            // Reset's defaults are applied before the Add call below passes this scene's floor,
            // depth, splash and touch values.
            Common.Defaults(water.Add<Water>());
            // The splash is built with no parent and made an asset, so it is used as a template.
            var splash = Kit.Make("Splash");
            splash.Art(0.4f, 0.4f);
            splash.Animator(Kit.Anim("splash", 12));
            splash.GetComponent<MeshAnimator>().AutoPlay = true;
            EngineHost.MakeAsset(splash);
            // The floor runs 11 units, from x -5.5 to 5.5 at y -3.9. That is a little wider than
            // the 10.24-unit view used by the safe bounds below.
            water.Add<Water>("m_FloorStart", new Vector2(-5.5f, -3.9f), "m_FloorEnd", new Vector2(5.5f, -3.9f), "m_Resolution", 8,
                "m_DepthAtCenter", 2.2f, "m_SplashPrefabs", new[] { splash }, "m_TouchPriority", -1, "m_DebugOptions", new Water.DebugSettings());
            // Meshes are built after the fields are set, so they use this floor, depth and
            // resolution.
            Water.RegenerateMeshes(water.GetComponent<Water>(), 450);
            AudioSet(water.transform, "Splash");

            // The bucket and its sponge; the bubbles and their pops are prefabs.
            var bubble = Kit.Make("SoapBubble");
            bubble.Art(0.2f, 0.2f);
            Common.Defaults(bubble.Add<BathSoapBubble>());
            EngineHost.MakeAsset(bubble);
            var pop = Kit.Make("SoapBubblePop");
            Kit.Make("Particles", pop).AddComponent<ParticleSystem>();
            EngineHost.MakeAsset(pop);
            var bucket = Kit.Make("Bucket", bath, -4.2f, -0.9f);
            bucket.Art(1f, 0.6f);
            // z -1 puts the sponge in front of its bucket.
            var sponge = Kit.Make("Sponge", bucket, 0f, 0f, -1f);
            sponge.Art(0.6f, 0.4f);
            sponge.Add<BoxCollider2D>("size", new Vector2(0.6f, 0.4f));
            // Kinematic, so physics does not move the sponge by itself.
            sponge.Add<Rigidbody2D>("isKinematic", true);
            AudioSet(sponge.transform, "Pick Up Sponge", "Drop Sponge", "Scrub Loop", "Pop");
            Common.Defaults(sponge.Add<BathSponge>());
            sponge.Add<BathSponge>("m_soapBubblePrefab", bubble, "m_soapBubblePopPrefab", pop);

            // The toys: one template each, hidden; the controller brings in copies at the toys' root.
            var toys = Kit.Make("Toys", bath, 3.8f, 2f);
            Toy(toys, "Duck", 0.8f, 0.6f);
            Toy(toys, "Boat", 1f, 0.5f);
            Toy(toys, "Whale", 1.1f, 0.7f);

            Common.Defaults(bath.Add<BathSceneController>());
            // Toys are kept inside x -5.12 to 5.12 and y -3.84 to -0.5, which is the lower part of
            // the view at 100 pixels a unit.
            var safe = new Bounds();
            safe.SetMinMax(new Vector3(-5.12f, -3.84f, -1f), new Vector3(5.12f, -0.5f, 1f));
            bath.Add<BathSceneController>("m_ToysRoot", toys, "m_ToySafeBounds", safe);
        }

        // Bathers: a root that shows the friend named as host or guest; each friend a Bather with its collider and animations.
        static void Bathers(GameObject bath, string name, ActivateChildByHeroName.HeroTypes type, float x) {
            var root = Kit.Make(name, bath, x, -1f);
            root.Add<ActivateChildByHeroName>("HeroType", type);
            foreach (var friend in Friends) {
                var go = Kit.Make(friend, root);
                go.Add<BoxCollider2D>("size", new Vector2(1.6f, 2.4f));
                go.Add<MeshSet>();
                foreach (var key in new[] { "Idle", "Laugh", "GoodbyeIn", "GoodbyeLoop" }) {
                    var element = Kit.Make(key, go);
                    element.Art(1.6f, 2.4f);
                    // Clips are named from the friend and key, for example "jack_bath_idle" at 24
                    // fps. GoodbyeIn and Laugh play once (Loop 0); Idle and GoodbyeLoop repeat
                    // (Loop -1).
                    element.Animator(Kit.Anim(friend + "_bath_" + key.ToLower(), 24)).Loop = key.EndsWith("In") || key == "Laugh" ? 0 : -1;
                }
                go.Add<Bather>();
            }
        }

        static void Toy(GameObject toys, string name, float w, float h) {
            var toy = Kit.Make(name, toys);
            // Each toy starts inactive, since it is only a template.
            toy.SetActive(false);
            toy.Add<Rigidbody2D>("drag", 2f);
            toy.Add<BoxCollider2D>("size", new Vector2(w, h));
            Common.Defaults(toy.Add<Buoyant>());
            Common.Defaults(toy.Add<BathToy>());
            toy.Add<BathToy>("m_Priority", 1);
            var art = Kit.Make("Art", toy);
            art.Art(w, h);
            // Toy names give clips such as "duck_squirt".
            art.Animator(Kit.Anim(name.ToLower() + "_squirt", 12));
            art.Sound("Squirt");
        }

        /// <summary>
        /// One child per key, each playing the sound of that name. The AudioSet is added last,
        /// after its children exist.
        /// </summary>
        static AudioSet AudioSet(Transform parent, params string[] keys) {
            var go = Kit.Make("AudioSet", parent);
            foreach (var key in keys) Kit.Make(key, go).Sound(key);
            return go.Add<AudioSet>();
        }
    }
}
