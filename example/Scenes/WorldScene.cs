// Scene "WorldScene": the street of the friends' houses, the walking hero and the world's camera, music and home button.
using System.Linq;
using Friends.Easter;
using SagoApp;
using SagoEngine;
using SagoTouch;
using UnityEngine;
using State = WalkingCharacterAnimatorController.WalkingAnimationState;

namespace Friends.Example {
    /// <summary>
    /// Builds the world scene's hierarchy in one call to Build, which places the hero picker, the
    /// walking hero, one house slot per hero, the parallax layers and sky, the Easter eggs, and the
    /// music and ambience under one "World" root.
    /// </summary>
    public static class WorldScene {
        public const string Name = "WorldScene";
        /// <summary>
        /// The order here fixes every per-hero position. Hero i's icon sits at x = -400 + 200·i and
        /// its house slot at x = -1200 + 600·i; for example, "rosy" (i = 3) gets an icon at 200, a
        /// house at 600 and a balloon at 850.
        /// </summary>
        public static readonly string[] Heroes = { "jack", "jinja", "robin", "rosy", "harvey" };

        // Layout: the ground is y 0; the heroes to choose from are up at y 1200, one every 200 from x -400.
        // The houses stand one every 600 from x -1200, each with its balloon 250 to its right.
        public static void Build() {
            Common.Curtain();
            var world = Kit.Make("World");
            world.Add<WorldRoot>();
            var select = Kit.Make("SelectHouseUI", world, 0f, 1200f);
            select.Add<SelectHouseUI>();
            // The camera starts at y 126, the same height the ambience below treats as ground
            // level.
            var camera = Kit.Camera("Main Camera", world.transform, 0f, 126f);
            camera.gameObject.Add<WorldSceneCamera>("focusObject", select.transform);
            Common.HomeButton(camera, true, "Title");
            for (int i = 0; i < Heroes.Length; i++) {
                var icon = Kit.Make(Heroes[i], select, -400f + 200f * i);
                icon.Art(150f, 200f);
                // The icons hit-test on their renderer bounds at priority 20, five above the
                // houses' 15.
                icon.Add<TouchArea>("Camera", camera, "UseRendererBounds", true, "Priority", 20);
                icon.Add<TouchAreaObserver>();
                // The period grows with the index, from 2 s for jack to 3.2 s for harvey, so the
                // icons bob out of step.
                icon.Add<Hover>("hoverDirection", new Vector3(0f, 10f, 0f), "period", 2f + 0.3f * i);
            }

            var hero = Kit.Make("WalkingHero", world);
            var sprite = Kit.Make("Sprite", hero);
            sprite.Art(120f, 160f, false);
            sprite.Animator();
            sprite.Sound("Land", 0.5f);
            // The list is hero-major: each hero gets one clip per WalkingAnimationState name, in
            // enum order. With N states, hero h's state s ends up at index h·N + s.
            var animations = Heroes.SelectMany(h => System.Enum.GetNames(typeof(State)).Select(s => Kit.Anim(h + "_" + s))).ToArray();
            var change = sprite.Add<ChangeHeroWalkingMeshAnimation>("heroAnimations", animations);
            sprite.Add<WalkingCharacterAnimatorController>("animationChangedDelegate", change);
            // The box matches the sprite's 120×160 footprint and adds a depth of 20.
            hero.Add<BoxCollider>("size", new Vector3(120f, 160f, 20f));
            hero.Add<WalkingHeroBehaviour>("spriteGO", sprite);

            // This places the houses at x -1200, -600, 0, 600 and 1200.
            for (int i = 0; i < Heroes.Length; i++) House(world, Heroes[i], -1200f + 600f * i, camera);
            Layers(world, camera);
            Eggs(world);

            var music = Kit.Make("WorldMusic", world);
            music.Sound("WorldMusic", 120f).volume = 1f;
            Common.Defaults(music.Add<WorldMusicController>());
            var ambience = Kit.Make("Ambience", world);
            var birds = ambience.Sound("Birds", 60f);
            birds.loop = true;
            birds.Play(); // in Unity the scene's source plays on awake
            // The ambience volume is 1 at the camera's starting height of 126 and 0.2 at y 520.
            ambience.Add<AdjustAmbientVolumeBasedOnCameraAltitude>("MaxY", 520f, "VolumeAtMaxY", 0.2f, "GroundY", 126f, "VolumeAtGroundY", 1f);
        }

        // A house slot: the house (window, door with its host) and the balloon beside it.
        static void House(GameObject world, string owner, float x, Camera camera) {
            var slot = Kit.Make("Slot_" + owner, world, x);
            var house = Kit.Make("House", slot, 0f, 100f, 1f);
            house.Art(400f, 300f);
            // This area ignores the renderer and covers only the door. Its centre (80, -60) is the
            // Door's local position, and its extents 60×90 span 120×180 around the 100×180 door
            // art.
            house.Add<TouchArea>("Camera", camera, "UseRendererBounds", false, "Center", new Vector3(80f, -60f, 0f), "Extents", new Vector3(60f, 90f, 1f), "Priority", 15);
            house.Add<TouchAreaObserver>();
            house.Add<CharacterHouse>("ownerName", owner, "HeroOffset", 100f);

            var window = Kit.Make("Window", house, -90f, 40f);
            window.Art(80f, 80f);
            // The clips keep the order empty, window_in, idle, window_out, and the first of them
            // is the window's starting clip.
            var windowAnims = new[] { "empty", "window_in", "idle", "window_out" }.Select(n => Kit.Anim(owner + "_" + n)).ToArray();
            window.Animator(windowAnims[0]);
            window.Add<HouseWindowAnimationController>("windowAnimations", windowAnims);

            var host = Kit.Make("Door", house, 80f, -60f);
            host.Art(100f, 180f);
            // The same closed-door clip serves as the door's starting clip and as the controller's
            // closedDoor.
            var closed = Kit.Anim(owner + "_door_closed");
            host.Animator(closed);
            host.Add<HouseDoorAnimatorController>("closedDoor", closed, "openingDoor", Kit.Anim(owner + "_door_opening"), "openDoor", Kit.Anim(owner + "_door_open"),
                "hostOpenAnimation", Kit.Anim(owner + "_host_opening"), "hostWaveAnimation", Kit.Anim(owner + "_host_waving", 24));

            var balloon = Kit.Make("Balloon", slot, 250f);
            var seat = Kit.Make("Seat", balloon);
            // The squish and the BalloonScale start disabled, and nothing in this file turns them
            // on.
            seat.Add<TweenSquish>("duration", 0.5f, "squashAxes", new Vector3(0.2f, 0.2f, 0f)).enabled = false;
            var art = Kit.Make("Art", seat, 0f, 140f);
            art.Art(160f, 240f);
            art.Sound("BalloonPop");
            art.Add<BalloonScale>().enabled = false;
            balloon.Add<TouchArea>("Camera", camera, "UseRendererBounds", true, "Priority", 20);
            balloon.Add<TouchAreaObserver>();
            // The ride targets the Seat, so the seat carries the art placed 140 above it.
            balloon.Add<HeavenBalloonRideBehaviour>("target", seat.transform);
        }

        // Parallax layers with infinite tiles, the sky that keeps up with the camera, its clouds, sun, bird and petals.
        static void Layers(GameObject world, Camera camera) {
            // Each layer sits at z 20. The tile is shifted by -740 and its art by +740, so the art
            // stays centred on the layer, and boundsWidth equals the 1480 art width.
            foreach (var (name, factor, y, h) in new[] { ("Mountains", 0.2f, 250f, 300f), ("Hills", 0.5f, 120f, 200f) }) {
                var layer = Kit.Make(name, world, 0f, y, 20f);
                layer.Add<ParallaxLayerBehaviour>("moveFactor", factor);
                var tile = Kit.Make(name + "Tile", layer, -740f);
                Kit.Make("Art", tile, 740f).Art(1480f, h);
                tile.Add<InfiniteScrolling>("boundsWidth", 1480f, "useObjectPool", true);
            }

            var sky = Kit.Make("Sky", world, 0f, 0f, 30f);
            // The sky follows the camera's x, so the sun, clouds and petals stay in view while the
            // hero walks.
            sky.Add<MatchTargetXPos>("target", camera.transform);
            var clouds = Kit.Make("Clouds", sky);
            // This parentless cloud becomes an asset and is the only template SkyScroller spawns
            // from. The two clouds below are just the first ones on screen.
            var cloud = Kit.Make("Cloud", (Transform)null, 0f, 700f);
            cloud.Art(200f, 100f);
            EngineHost.MakeAsset(cloud);
            Kit.Make("Cloud", clouds, -200f, 700f).Art(200f, 100f);
            Kit.Make("Cloud", clouds, 300f, 850f).Art(200f, 100f);
            clouds.Add<SkyScroller>("cloudPrefabs", new[] { cloud }, "verticalRange", new Vector2(0f, 300f));
            var sun = Kit.Make("Sun", sky, 350f, 1000f);
            sun.Art(200f, 200f);
            sun.Add<Rotate>("rotateRate", 10f);
            var petals = Kit.Make("Petals", sky, 0f, 500f);
            petals.AddComponent<ParticleSystem>().Play();
            petals.AddComponent<ParticleSystemRenderer>();
            // The mesh asset is built in memory around an empty mesh named "petal".
            var mesh = ScriptableObject.CreateInstance<MeshAsset>();
            mesh.Mesh = new Mesh { name = "petal" };
            petals.Add<SetSagoMeshForParticleEmitter>("sagoMeshAsset", mesh);

            var bird = Kit.Make("Bird", world, -900f, 600f, 25f);
            bird.Art(60f, 40f);
            // Over 6 seconds the bird moves from (-900, 600) to (900, 650), staying at depth 25.
            bird.Add<TweenToPosition>("duration", 6f, "targetPosition", new Vector3(900f, 650f, 25f));
        }

        // Easter: eggs on the ground and in the sky; a tapped egg bursts and lets out its chick.
        static void Eggs(GameObject world) {
            var burst = Kit.Make("EggBurst");
            burst.Art(120f, 120f);
            burst.Add<FadeInAndDie>();
            // The burst, like the chicks below, becomes an asset and is passed to every egg as a
            // prefab, not as a live object.
            EngineHost.MakeAsset(burst);
            var groundChick = Chick<EasterChickGround>("ChickGround", "Run");
            var skyChick = Chick<EasterChickSky>("ChickSky", "Fly");

            var eggs = Kit.Make("Eggs", world);
            // The first two eggs sit on the ground at y -40, with no bob and the running chick.
            // The last two sit at y 900 and 1000, bob with amplitude 10 and frequency 0.5, and use
            // the flying chick.
            foreach (var (x, y, sky) in new[] { (-250f, -40f, false), (450f, -40f, false), (-200f, 900f, true), (250f, 1000f, true) }) {
                var egg = Kit.Make("Egg", eggs, x, y);
                egg.Art(60f, 80f);
                egg.Add<BounceScaleBehaviour>();
                egg.Add<EasterEgg>("m_BurstPrefab", burst, "m_ChickPrefab", sky ? skyChick : groundChick, "m_BobAmplitude", sky ? 10f : 0f, "m_BobFrequency", sky ? 0.5f : 0f);
            }
        }

        // A chick prefab: a MeshSet of "Hatch" (once, with its peep) and the looping run or flight.
        static GameObject Chick<T>(string name, string move) where T : MonoBehaviour {
            var chick = Kit.Make(name);
            var set = Kit.Make("Set", chick);
            set.Add<MeshSet>();
            var hatch = Kit.Anim(name + "_Hatch");
            hatch.Audio = new MeshAnimationAudio();
            // The hatch clip's first audio slot gets a single 0.5 s "Peep", so hatching plays the
            // peep while the movement clip stays silent.
            hatch.Audio.Clips[0] = new[] { new AudioClip { name = "Peep", length = 0.5f } };
            Kit.Make("Hatch", set).Animator(hatch).gameObject.Art(50f, 50f);
            var moving = Kit.Make(move, set).Animator(Kit.Anim(name + "_" + move));
            // Only the movement loops (-1), while Hatch keeps the animator's default loop setting.
            moving.Loop = -1;
            moving.gameObject.Art(50f, 50f);
            Common.Defaults(chick.Add<T>());
            // The chick is turned into an asset only after its component has received its
            // defaults.
            EngineHost.MakeAsset(chick);
            return chick;
        }
    }
}
