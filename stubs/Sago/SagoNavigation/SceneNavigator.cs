// Replacement of the maker's framework (SagoNavigation.SceneNavigator), written from the game's callers.
using System.Collections;
using SagoAudio;
using SagoTouch;
using UnityEngine;

namespace SagoNavigation {
    // Survives scene loads; loads the next scene beside the current one and lets the current one go once the next is ready.
    public class SceneNavigator : MonoBehaviour {
        private static SceneNavigator s_Instance;

        [System.NonSerialized] private SceneController m_CurrentSceneController;
        [System.NonSerialized] private SceneController m_IncomingSceneController;
        [System.NonSerialized] private bool m_IsNavigating;

        // Instance
        public static SceneNavigator Instance {
            get {
                if (!s_Instance) {
                    s_Instance = FindObjectOfType<SceneNavigator>();
                }
                return s_Instance;
            }
        }

        // CurrentSceneController
        public SceneController CurrentSceneController {
            get { return m_CurrentSceneController; }
        }

        // NavigateToScene
        public void NavigateToScene(string sceneName) {
            if (!m_IsNavigating) {
                StartCoroutine(NavigateAsync(sceneName));
            }
        }

        //-----------------------------------------------------------------------

        // OnSceneControllerAwake: the controller a navigation brings becomes current at once; else the first one when there is none.
        internal void OnSceneControllerAwake(SceneController sceneController) {
            if (m_IsNavigating) {
                if (!m_IncomingSceneController) {
                    m_IncomingSceneController = sceneController;
                    m_CurrentSceneController = sceneController;
                }
            } else if (!m_CurrentSceneController) {
                m_CurrentSceneController = sceneController;
            }
        }

        // Awake
        private void Awake() {
            if (Instance != this) {
                Destroy(GetComponents<Component>().Length > 2 ? (Object)this : gameObject);
                return;
            }
            DontDestroyOnLoad(gameObject);
            if (!m_CurrentSceneController) {
                m_CurrentSceneController = FindObjectOfType<SceneController>();
            }
        }

        // OnDestroy
        private void OnDestroy() {
            if (ReferenceEquals(s_Instance, this)) {
                s_Instance = null;
            }
        }

        // NavigateAsync
        private IEnumerator NavigateAsync(string sceneName) {
            m_IsNavigating = true;
            SceneController outgoing = m_CurrentSceneController;
            m_IncomingSceneController = null;

            AsyncOperation operation = Application.LoadLevelAdditiveAsync(sceneName);
            while (!operation.isDone) {
                yield return null;
            }

            SceneController incoming = m_IncomingSceneController;
            if (!incoming) {
                foreach (SceneController sceneController in FindObjectsOfType<SceneController>()) {
                    if (sceneController != outgoing) {
                        incoming = sceneController;
                        m_CurrentSceneController = incoming;
                        break;
                    }
                }
            }

            if (incoming) {
                while (incoming && !incoming.IsReady) {
                    yield return null;
                }
                if (outgoing && outgoing != incoming) {
                    outgoing.OnSceneDidTransitionOut(outgoing, new SceneTransition());
                    GameObject root = outgoing.transform.root.gameObject;
                    Destroy(HoldsServices(root) ? (Object)outgoing : root);
                }
            }

            m_IncomingSceneController = null;
            m_IsNavigating = false;
        }

        // HoldsServices: a root that also holds the objects which survive loads.
        private static bool HoldsServices(GameObject root) {
            return root.GetComponentInChildren<SceneNavigator>(true) || root.GetComponentInChildren<TouchDispatcher>(true) || root.GetComponentInChildren<AudioManager>(true);
        }
    }
}
