// Scene "WorldScene": the street of the friends' houses, the walking hero and the world's camera, music and home button.
using UnityEngine;

namespace Friends.Example {
    public static class WorldScene {
        public const string Name = "WorldScene";

        public static void Build() {
            Common.Curtain();
            var world = Kit.Make("World");
            world.Add<WorldRoot>();
            var select = Kit.Make("SelectHouseUI", world, 0f, 1200f);
            var camera = Kit.Camera("Main Camera", world.transform, 0f, 126f);
            camera.gameObject.Add<WorldSceneCamera>("focusObject", select.transform);
            Common.HomeButton(camera, true, "Title");

            var hero = Kit.Make("WalkingHero", world);
            var sprite = Kit.Make("Sprite", hero);
            sprite.Art(120f, 160f, false);
            sprite.Animator();
            sprite.Sound("Land", 0.5f);
            var change = sprite.Add<ChangeHeroWalkingMeshAnimation>();
            sprite.Add<WalkingCharacterAnimatorController>("animationChangedDelegate", change);
            hero.Add<BoxCollider>("size", new Vector3(120f, 160f, 20f));
            hero.Add<WalkingHeroBehaviour>("spriteGO", sprite);

            var music = Kit.Make("WorldMusic", world);
            music.Sound("WorldMusic", 120f).volume = 1f;
            Common.Defaults(music.Add<WorldMusicController>());
        }
    }
}
