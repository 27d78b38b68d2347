// Scene "Gift": two friends behind a table, the gifts that fall onto it with a toy inside, the camera (100 pixels a unit, as the code's constants assume) and the curtain.
using Friends.Gift;
using SagoEngine;
using UnityEngine;

namespace Friends.Example {
    public static class GiftScene {
        public const string Name = "Gift";
        static readonly string[] Heroes = { "jack", "jinja", "robin", "rosy", "harvey" };
        static readonly string[] HeroAnims = { "Celebrate", "GoodbyeIn", "GoodbyeLoop", "HighFive", "Idle", "IdleToPuppet", "Laugh", "Ooh", "Open", "Puppet", "PuppetToIdle" };
        static readonly string[] Toys = { "Bear", "Car1", "Car2", "Car3", "Duckie", "Koala", "Lion", "Monkey", "Train1", "Train2" };

        public static void Build() {
            Common.Curtain();
            var root = Kit.Make("Gift");
            var camera = Kit.Camera("Main Camera", root.transform, 0f, 0f, 3.84f);
            Common.HomeButton(camera, false, "WorldScene");

            Side(root, "Guests", ActivateChildByHeroName.HeroTypes.Guest, -1.8f);
            Side(root, "Hosts", ActivateChildByHeroName.HeroTypes.Host, 1.8f);

            // The table: its top is where the gifts rest.
            var table = Kit.Make("Table", root, 0f, -1.5f, 1f);
            table.Add<ActivityItemTable>();
            Kit.Make("Art", table, 0f, -1.1f).Art(9f, 2.2f);

            // The gifts wait hidden under their controller (identity transform), which brings one in at a time.
            var gifts = Kit.Make("Gifts", root);
            gifts.Sound("GiftArrive");
            gifts.Add<GiftItemController>();
            Gift(gifts, "GiftRed");
            Gift(gifts, "GiftBlue");

            // Last, so that the friends are chosen before it looks them up.
            root.Add<SceneController>();
        }

        // One side: the five friends (only the host's or guest's stays active), each with its animations and a tracking face;
        // 300 pixels wide, so that a gift thrown from the middle (it rests ~7% short on the table) still stops in the middle tenth that opens it.
        static void Side(GameObject root, string name, ActivateChildByHeroName.HeroTypes type, float x) {
            var parent = Kit.Make(name, root, x, -0.2f);
            parent.Add<ActivateChildByHeroName>("HeroType", type);
            foreach (var friend in Heroes) {
                var hero = Kit.Make(friend, parent);
                hero.Add<MeshAnimatorDelegate>();
                hero.Add<MeshSet>();
                foreach (var key in HeroAnims) Element(hero, friend + "_gift_", key, 3f, 3f, key == "Idle" || key == "Puppet" || key == "GoodbyeLoop" ? -1 : 0);
                if (type == ActivateChildByHeroName.HeroTypes.Host) Element(hero, friend + "_gift_", "HighFiveFx", 1f, 1f, 0);
                Common.Defaults(Kit.Make("Face", hero, 0f, 0.8f).Add<TargetTrackingFace>());
                hero.Add<HeroController>();
            }
        }

        static void Element(GameObject parent, string prefix, string key, float w, float h, int loop, int frames = 24) {
            var element = Kit.Make(key, parent);
            element.Art(w, h, false);
            element.Animator(Kit.Anim(prefix + key, frames)).Loop = loop;
        }

        // A gift: its sounds, its wrapped, opening, sparkle and toy animations; hidden until the controller brings it in.
        static void Gift(GameObject gifts, string name) {
            var gift = Kit.Make(name, gifts);
            gift.SetActive(false);
            gift.Sound("ToyReveal");
            gift.Add<MeshAnimatorDelegate>();
            Kit.Sounds(gift.transform, "Grab", "Land");
            var animators = Kit.Make("Animators", gift);
            Element(animators, name + "_", "Idle", 1f, 1f, -1);
            Element(animators, name + "_", "Open", 1.4f, 1.4f, 0, 30);
            Element(animators, name + "_", "OpenFx", 2f, 2f, 0, 30);
            Element(animators, name + "_", "Sparkle", 1.2f, 0.8f, -1);
            var toys = Kit.Make("Toys", animators);
            foreach (var toy in Toys) Element(toys, "toy_", toy, 0.8f, 0.8f, -1);
            Kit.Sounds(toys.transform, "GrabWrapped", "GrabUnwrapped");
            gift.Add<GiftAnimator>();
            gift.Add<GiftItem>();
        }
    }
}
