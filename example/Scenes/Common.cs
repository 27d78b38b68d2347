// Parts that several scenes hold: the curtain and the home button.
using System.Linq;
using Friends.Buttons;
using SagoTouch;
using UnityEngine;

namespace Friends.Example {
    public static class Common {
        static readonly string[] Colours = { "pink", "purple", "orange", "yellow", "teal" };

        // The roots that live across scenes (a second copy removes itself), as the title holds them;
        // every scene with a curtain holds them too, so that it can be started directly.
        public static GameObject Persistent() {
            Kit.Make("TouchDispatcher").Add<TouchDispatcher>();
            Kit.Make("AudioManager").Add<SagoAudio.AudioManager>();
            return Kit.Make("SceneNavigator").Add<SagoNavigation.SceneNavigator>().gameObject;
        }

        // The curtain: a door that closes in the host's colour, loads the next scene and opens.
        public static CurtainCallToScene Curtain() {
            Persistent();
            var root = Kit.Make("Curtain", (Transform)null, 0f, 0f, -100f);
            var door = Kit.Make("Door", root);
            door.Animator();
            var animations = Colours.SelectMany(c => new[] { Kit.Anim("transition_" + c + "_door_in", 24), Kit.Anim("transition_" + c + "_door_out", 24) });
            var controller = door.Add<DoorTransitionAnimatorController>("doorAnimations", animations.ToArray());
            Kit.Sounds(door.transform, "TransitionIn", "TransitionOut");
            return root.Add<CurtainCallToScene>("doorAnimator", controller);
        }

        // The home button, in a corner of the camera's view.
        public static HomeButtonBehaviour HomeButton(Camera camera, bool resetHostGuest, string nextScene) {
            float unit = camera.orthographicSize / 384f;    // world units per pixel
            var go = Kit.Make("HomeButton", camera.transform, -440f * unit, 300f * unit, 10f);
            go.transform.localScale = Vector3.one * unit;
            var behaviour = go.Add<HomeButtonBehaviour>("resetHostGuest", resetHostGuest, "nextScene", nextScene);
            go.Add<BackButtonListener>();
            var button = Kit.Make("HomeButtonFriends", go);
            button.Art(100f, 100f);
            button.Add<HomeButtonFriends>();
            button.Add<TouchArea>("Camera", camera, "UseRendererBounds", true, "Priority", 100);
            return behaviour;
        }

        // A component's own Reset(), for the author's defaults.
        public static T Defaults<T>(T component) where T : Component {
            typeof(T).GetMethod("Reset", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic).Invoke(component, null);
            return component;
        }
    }
}
