// Scene "Bubble": the wand in its bucket on the table, the host and the guest either side, bubble prefabs as assets; in metres (1 unit = 100 px).
using Friends.Bubble;
using SagoAudio;
using SagoEngine;
using SagoTouch;
using UnityEngine;

namespace Friends.Example {
    public static class BubbleScene {
        public const string Name = "Bubble";

        static readonly string[] Heroes = { "jack", "jinja", "robin", "rosy", "harvey" };
        static readonly string[] Once = { "IdleToPuppet", "PuppetToIdle", "Laugh", "Celebrate", "BlowIn", "BlowOut", "GoodbyeIn", "Ooh" };
        static readonly string[] Looping = { "Idle", "Puppet", "BlowHold", "GoodbyeLoop" };

        public static void Build() {
            Common.Curtain();

            // Prefabs: one bubble per colour, and the pop.
            var assets = Kit.Make("Assets");
            // The container is made an asset, so the bubbles and pop built under it are templates
            // and not scene objects.
            EngineHost.MakeAsset(assets);
            var bubbles = new GameObject[5];
            for (int i = 0; i < bubbles.Length; i++) {
                bubbles[i] = Kit.Make("Bubble" + i, assets);
                Common.Defaults(bubbles[i].Add<Bubble.Bubble>());
                // Light gravity and drag make each bubble fall slowly.
                bubbles[i].Add<Rigidbody2D>("gravityScale", 0.05f, "drag", 1f);
                Kit.Make("Sphere", bubbles[i]).Art(2f, 2f);
            }
            var pop = Kit.Make("BubblePop", assets);
            Kit.Make("Particles", pop).AddComponent<ParticleSystem>().startSize = 0.1f;

            var root = Kit.Make("BubbleScene");
            var controller = Common.Defaults(root.Add<BubbleSceneController>());
            // The table's collision box is centred at y -3.3 and is 1.4 high, so it spans y -4.0
            // to -2.6. The bucket below sits at its top edge, at -2.6.
            Kit.Set(controller, "m_TableCollisionBounds", new Bounds(new Vector3(0f, -3.3f, 0f), new Vector3(4f, 1.4f, 2f)));
            Kit.Set(controller, "m_OffscreenMinY", -5f);
            Kit.Set(controller, "m_DefaultAutoMoveTarget", Kit.Make("AutoMoveTarget", root, 0f, 0f));
            // At size 3.84, HomeButton's unit is 0.01, which is 100 pixels a world unit.
            var camera = Kit.Camera("Main Camera", root.transform, 0f, 0f, 3.84f);
            Common.HomeButton(camera, false, "WorldScene");
            Kit.Make("Table", root, 0f, -3.3f).Art(4f, 1.2f);

            // The wand rests in its bucket on the table.
            var bucket = Kit.Make("Bucket", root, 0f, -2.6f);
            bucket.Art(0.8f, 0.6f);
            var wand = Kit.Make("BubbleWand", bucket);
            wand.Art(0.15f, 1f);
            // The collider is 0.5 by 1.4 and raised by 0.2, larger than the wand's 0.15 by 1 art,
            // so a touch beside the wand still meets it.
            wand.Add<BoxCollider2D>("size", new Vector2(0.5f, 1.4f), "offset", new Vector2(0f, 0.2f));
            var sounds = Kit.Make("Sounds", wand);
            foreach (var key in new[] { "Pick Up Sponge", "Drop Sponge", "Create", "CreateBlow", "Blow", "Pop" }) Kit.Make(key, sounds).Sound(key);
            sounds.Add<AudioSet>();
            var loop = Kit.Make("LoopCenter", wand, 0f, 0.6f);
            Common.Defaults(wand.Add<BubbleWand>());
            // The first coloured bubble also serves as the single prefab. The pool holds 10
            // bubbles, and the regular material is a new one named "Bubble".
            wand.Add<BubbleWand>("m_LoopCenter", loop, "m_GrabOffset", new Vector2(0f, -0.3f), "m_BubblePrefab", bubbles[0], "m_BubblePrefabs", bubbles,
                "m_BubblePopPrefab", pop, "m_BubblePoolSize", 10, "m_RegularBubbleMaterial", new Material { name = "Bubble" });

            // The host stands on the left facing right (+1); the guest stands on the right facing
            // left (-1).
            Side(ActivateChildByHeroName.HeroTypes.Host, -3.3f, 1f);
            Side(ActivateChildByHeroName.HeroTypes.Guest, 3.3f, -1f);
        }

        // Hosts or Guests: one BubbleCharacter per hero, the one named by HostGuestActivities stays active; facing is +1 to the right.
        static void Side(ActivateChildByHeroName.HeroTypes type, float x, float facing) {
            // The enum name plus "s" gives "Hosts" or "Guests". The side has no parent, at y -1.
            var side = Kit.Make(type + "s", (Transform)null, x, -1f);
            side.Add<ActivateChildByHeroName>("HeroType", type);
            foreach (var hero in Heroes) {
                var go = Kit.Make(hero, side);
                go.Add<BoxCollider2D>("size", new Vector2(2f, 3f));
                go.Add<MeshAnimatorDelegate>();
                // Facing mirrors these points. For the host, the mouth is at (0.6, 0.9) and the
                // blow point at (1, 0.9) turned -30°. For the guest, they are at (-0.6, 0.9) and
                // (-1, 0.9), turned +30°.
                var mouth = Kit.Make("Mouth", go, 0.6f * facing, 0.9f);
                var blow = Kit.Make("BlowPosition", go, 1f * facing, 0.9f);
                blow.transform.localEulerAngles = new Vector3(0f, 0f, -30f * facing);
                go.Add<BubbleCharacter>("m_Mouth", mouth, "m_BlowPosition", blow);

                var set = Kit.Make("Animations", go);
                set.Add<MeshSet>();
                // One-shot clips run at 12 fps except GoodbyeIn at 24. Looping clips take
                // Kit.Anim's default rate and Loop -1, and HighFive runs at 24.
                foreach (var name in Once) Kit.Make(name, set).Art(2f, 3f).gameObject.Animator(Kit.Anim(name, name == "GoodbyeIn" ? 24 : 12));
                foreach (var name in Looping) Kit.Make(name, set).Art(2f, 3f).gameObject.Animator(Kit.Anim(name)).Loop = -1;
                Kit.Make("HighFive", set).Art(2f, 3f).gameObject.Animator(Kit.Anim("HighFive", 24));

                var face = Kit.Make("Face", go, 0.4f * facing, 0.9f);
                Common.Defaults(face.Add<TargetTrackingFace>());
                foreach (var eye in new[] { "EyeLeft", "EyeRight" }) {
                    // The eyes sit 0.1 either side of the face's centre, and each blinks at 6 fps.
                    var part = Kit.Make(eye, face, eye == "EyeLeft" ? -0.1f : 0.1f, 0f);
                    part.Art(0.1f, 0.1f);
                    part.Animator(Kit.Anim("Blink", 6));
                    part.Add<TargetTrackingFacePart>();
                }
            }
        }
    }
}
