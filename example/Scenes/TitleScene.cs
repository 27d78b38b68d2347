// Scene "Title": the title and the roots that live across scenes.
using UnityEngine;

namespace Friends.Example {
    public static class TitleScene {
        public const string Name = "Title";

        /// <summary>
        /// Builds the title scene under one root; the camera, logo and both controllers hang from
        /// it.
        /// </summary>
        public static void Build() {
            var root = Kit.Make("Title");
            Kit.Camera("Camera", root.transform, 0f, 0f, 384f, false);
            Kit.Make("Logo", root, 0f, 100f).Art(600f, 300f);
            root.Add<TitleSceneController>("m_NextScene", "Bridge");
            root.Add<BackButtonListener>("quitOnBack", true);
            // The layer fix goes on Common.Persistent(), not on the title root, so it stays
            // outside that hierarchy.
            Common.Persistent().AddComponent<BootstrapLayerFix>();
        }
    }
}
