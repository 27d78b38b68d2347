// Scene "Title": the title and the roots that live across scenes.
using SagoAudio;
using SagoNavigation;
using SagoTouch;
using UnityEngine;

namespace Friends.Example {
    public static class TitleScene {
        public const string Name = "Title";

        public static void Build() {
            var root = Kit.Make("Title");
            Kit.Camera("Camera", root.transform, 0f, 0f, 384f, false);
            Kit.Make("Logo", root, 0f, 100f).Art(600f, 300f);
            root.Add<TitleSceneController>();
            var navigator = Kit.Make("SceneNavigator");
            navigator.Add<SceneNavigator>();
            navigator.Add<BootstrapLayerFix>();
            Kit.Make("TouchDispatcher").Add<TouchDispatcher>();
            Kit.Make("AudioManager").Add<AudioManager>();
        }
    }
}
