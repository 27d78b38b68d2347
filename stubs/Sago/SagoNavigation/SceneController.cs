// Replacement of the maker's framework (SagoNavigation.SceneController), written from the game's callers.
using UnityEngine;

namespace SagoNavigation {
    // The root script of a scene the SceneNavigator navigates to.
    public class SceneController : MonoBehaviour {
        // IsReady: the navigator waits for it before it lets the previous scene go.
        public virtual bool IsReady {
            get { return true; }
        }

        // OnSceneDidTransitionOut
        public virtual void OnSceneDidTransitionOut(SceneController sceneController, SceneTransition transition) {
        }

        // Awake
        protected virtual void Awake() {
            if (SceneNavigator.Instance) {
                SceneNavigator.Instance.OnSceneControllerAwake(this);
            }
        }
    }
}
