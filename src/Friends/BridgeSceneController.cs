/*
 * Runs the bridge scene that sits between activities. It reports that it is ready only after it
 * has, when asked, loaded the world scene additively. A static flag, which the title controller
 * sets, decides whether that load happens on start. Create clears the flag and loads the bridge
 * only when a navigator exists but has no current scene controller. CleanupWorldScene runs when
 * this controller transitions out, and the curtain transition also calls it before loading its
 * next scene.
 */
using SagoAudio;
using SagoNavigation;
using SagoTouch;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Friends {
    public class BridgeSceneController : SceneController {
        /// <summary>
        /// The flag is used once: StartAsync sets it back to false before loading, so a later
        /// bridge start loads the world scene again only if something sets the flag again.
        /// </summary>
        [NonSerialized] public static bool ShouldLoadWorldSceneOnStart;

        [NonSerialized] private bool m_IsReady;
        [SerializeField] private string m_NextScene;

        // IsReady
        public override bool IsReady {
            get {
                return m_IsReady;
            }
        }

        //-----------------------------------------------------------------------
        // Delegates

        // OnSceneDidTransitionOut
        public override void OnSceneDidTransitionOut(SceneController sceneController, SceneTransition transition) {
            // Reacts only to this controller's own transition out, and passes its own root so that
            // root survives the cleanup.
            if (sceneController == this)
                CleanupWorldScene(GetComponent<Transform>());
        }

        //-----------------------------------------------------------------------

        // Start
        public void Start() {
            StartCoroutine(StartAsync());
        }

        // StartAsync
        IEnumerator StartAsync() {
            // IsReady stays false until the additive load finishes, so anything polling IsReady
            // waits for the world scene.
            m_IsReady = false;

            if (ShouldLoadWorldSceneOnStart) {
                ShouldLoadWorldSceneOnStart = false;
                yield return Application.LoadLevelAdditiveAsync("WorldScene");
            }

            m_IsReady = true;
        }

        //-----------------------------------------------------------------------
        // Static

        // Create
        public static void Create() {
            if (SceneNavigator.Instance)
                if (SceneNavigator.Instance.CurrentSceneController == null) {
                    ShouldLoadWorldSceneOnStart = false;
                    Application.LoadLevelAdditive("Bridge");
                }
        }

        // CleanupWorldScene
        public static void CleanupWorldScene(Transform caller) {
            // Collects distinct root transforms to destroy. The caller's root is kept, as are
            // roots holding the audio manager, any scene controller, the navigator, the touch
            // dispatcher, the back button or the biz controller. For example, three objects under
            // one unprotected root add that root once and destroy it once.
            var roots = new HashSet<Transform>();

            foreach (var t in FindObjectsOfType<Transform>()) {
                var r = t.root;

                if (roots.Contains(r))
                    continue;
                if (r == caller)
                    continue;
                if (r.GetComponent<AudioManager>())
                    continue;
                if (r.GetComponent<SceneController>())
                    continue;
                if (r.GetComponent<SceneNavigator>())
                    continue;
                if (r.GetComponent<TouchDispatcher>())
                    continue;
                if (r.GetComponent<SagoApp.BackButtonController>())
                    continue;
                if (r.GetComponent<SagoBiz.Controller>())
                    continue;

                roots.Add(r);
            }

            foreach (var r in roots)
                Destroy(r.gameObject);
        }
    }
}
