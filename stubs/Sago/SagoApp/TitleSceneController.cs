// Replacement of the maker's framework (SagoApp.TitleSceneController), written from the game's callers.
using SagoNavigation;
using SagoTouch;
using UnityEngine;
using Touch = SagoTouch.Touch;

namespace SagoApp {
    // The title: a tap anywhere navigates to the next scene.
    public class TitleSceneController : SceneController, ISingleTouchObserver {
        [SerializeField] private string m_NextScene;

        [System.NonSerialized] private bool m_IsLeaving;

        // OnTouchBegan
        public bool OnTouchBegan(Touch touch) {
            return !m_IsLeaving;
        }

        // OnTouchMoved
        public void OnTouchMoved(Touch touch) {
        }

        // OnTouchEnded
        public void OnTouchEnded(Touch touch) {
            if (m_IsLeaving || !SceneNavigator.Instance) {
                return;
            }
            m_IsLeaving = true;
            SceneNavigator.Instance.NavigateToScene(m_NextScene);
        }

        // OnTouchCancelled
        public void OnTouchCancelled(Touch touch) {
        }

        //-----------------------------------------------------------------------

        // Start
        protected virtual void Start() {
            if (TouchDispatcher.Instance) {
                TouchDispatcher.Instance.Add(this, 0, true);
            }
        }

        // OnDisable
        protected virtual void OnDisable() {
            if (TouchDispatcher.Instance) {
                TouchDispatcher.Instance.Remove(this);
            }
        }
    }
}
