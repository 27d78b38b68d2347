/*
 * Extends the shared title controller so the next bridge start loads the world scene.
 */
using UnityEngine;

namespace Friends {
    public class TitleSceneController : global::SagoApp.TitleSceneController {
        protected override void Start() {
            base.Start();
            BridgeSceneController.ShouldLoadWorldSceneOnStart = true;
        }
    }
}
