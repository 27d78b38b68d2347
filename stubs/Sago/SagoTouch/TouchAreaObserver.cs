// Replacement of the maker's framework (SagoTouch.TouchAreaObserver), written from the game's callers.
using UnityEngine;

namespace SagoTouch {
    // Passes its TouchArea's touch-downs to a delegate.
    public class TouchAreaObserver : MonoBehaviour, ITouchAreaObserver {
        public delegate void TouchAreaDelegate(TouchArea touchArea, Touch touch);

        // TouchDownDelegate
        public TouchAreaDelegate TouchDownDelegate { get; set; }

        // OnTouchDown
        public void OnTouchDown(TouchArea touchArea, Touch touch) {
            if (TouchDownDelegate != null) {
                TouchDownDelegate(touchArea, touch);
            }
        }

        // OnTouchUp
        public void OnTouchUp(TouchArea touchArea, Touch touch) {
        }

        // OnTouchEnter
        public void OnTouchEnter(TouchArea touchArea, Touch touch) {
        }

        // OnTouchExit
        public void OnTouchExit(TouchArea touchArea, Touch touch) {
        }

        // OnTouchCancelled
        public void OnTouchCancelled(TouchArea touchArea, Touch touch) {
        }
    }
}
