// Scene "Dressup": the friends behind the table with sockets for the props, the doll stash, the prop stash (eyes, face, head, neck),
// the camera (1 pixel a unit, as the 40-unit socket snap assumes; the table top at world y 0, screen y 184) and the curtain.
using SagoEngine;
using UnityEngine;

namespace Friends.Example {
    public static class DressupScene {
        public const string Name = "Dressup";
        static readonly string[] Heroes = { "jack", "jinja", "robin", "rosy", "harvey" };
        static readonly string[] Kinds = { "Eyes", "Face", "Head", "Neck" };
        static readonly string[] Props = { "Glasses", "Mask", "Hat", "Scarf" };

        public static void Build() {
            Common.Curtain();
            var root = Kit.Make("Dressup");
            var camera = Kit.Camera("Main Camera", root.transform, 0f, 200f);
            Common.HomeButton(camera, false, "WorldScene");

            // The table: its top is where the doll and the props rest.
            var table = Kit.Make("Table", root);
            table.Add<ActivityItemTable>();
            Kit.Make("Art", table, 0f, -100f).Art(1024f, 200f);

            Side(root, "Guests", ActivateChildByHeroName.HeroTypes.Guest, -330f);
            Side(root, "Hosts", ActivateChildByHeroName.HeroTypes.Host, 330f);

            var items = Kit.Make("Items", root);
            items.Add<DressupItemController>();

            // The dolls: hidden until one is revealed at the table's middle; pivot at the feet, so the body is above it.
            var dolls = Kit.Make("Dolls", items);
            dolls.Add<DressupDollStash>();
            foreach (var name in new[] { "Bear", "Bunny" }) {
                var doll = Kit.Make(name, dolls);
                doll.SetActive(false);
                Kit.Make("Body", doll, 0f, 120f).Art(160f, 240f);
                doll.Animator(Kit.Anim("doll_" + name.ToLower(), 12));
                Kit.Make("Sparkle", doll, 0f, 120f, -1f).Animator(Kit.Anim("doll_sparkle", 12)).Loop = -1;
                Kit.Sounds(doll.transform, "Sparkle", "Grab", "Land");
                Sockets(doll, false, 180f, 150f, 220f, 80f);
                doll.Add<DressupDoll>();
            }

            // The props: two spots on the table, and per kind a container of hidden props (three, two of which come).
            var props = Kit.Make("Props", items);
            var spots = Kit.Make("Spots", props);
            Kit.Make("Left", spots, -150f, 0f);
            Kit.Make("Right", spots, 150f, 0f);
            for (int k = 0; k < Kinds.Length; k++) {
                var container = Kit.Make(Kinds[k], props);
                for (int i = 1; i <= 3; i++) {
                    var prop = Kit.Make(Props[k] + i, container);
                    prop.SetActive(false);
                    prop.Art(60f, 60f);
                    prop.Animator(Kit.Anim("prop_" + Props[k].ToLower() + i, 12));
                    Kit.Sounds(prop.transform, "Reveal", "Apply", "Grab", "Land");
                    var p = Common.Defaults(prop.Add<DressupProp>());
                    p.TypeMask = (int)System.Enum.Parse(typeof(DressupProp.Types), Kinds[k]);
                }
            }
            props.Add<DressupPropStash>();

            root.Add<DressupPlaySceneController>();
        }

        // Guests or Hosts: one friend per name, the one named as guest or host shown, each with a socket of each kind.
        static void Side(GameObject root, string name, ActivateChildByHeroName.HeroTypes type, float x) {
            var side = Kit.Make(name, root, x, 0f, 5f);
            foreach (var heroName in Heroes) {
                var hero = Kit.Make(heroName, side);
                var set = Kit.Make("MeshSet", hero);
                set.Add<MeshSet>();
                foreach (var anim in new[] { "Idle", "GoodbyeIn", "Goodbye" }) {
                    var element = Kit.Make(anim, set, 0f, 200f);
                    element.Art(280f, 400f);
                    element.Animator(Kit.Anim(heroName + "_dressup_" + anim.ToLower(), 12)).Loop = anim == "Idle" ? -1 : 0;
                }
                Sockets(hero, true, 300f, 250f, 360f, 160f);
                hero.Add<DressupCharacter>();
            }
            side.Add<ActivateChildByHeroName>("HeroType", type);
        }

        // Sockets: one per kind, at these heights above the pivot.
        static void Sockets(GameObject parent, bool hero, params float[] y) {
            for (int k = 0; k < Kinds.Length; k++)
                Kit.Make(Kinds[k] + "Socket", parent, 0f, y[k], -0.5f).Add<DressupPropSocket>("IsHero", hero, "Type", Kinds[k]);
        }
    }
}
