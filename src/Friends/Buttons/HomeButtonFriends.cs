/*
 * Keeps the home button's renderer hidden from Awake until Show is called, and runs Action on a
 * touch up only while the button is visible. The other ITouchAreaObserver callbacks do nothing.
 */
using SagoTouch;
using UnityEngine;
using Touch = SagoTouch.Touch;

namespace Friends.Buttons {
    // The home button: hidden until shown, then a tap on it runs its Action.
    [RequireComponent(typeof(TouchArea))]
    public class HomeButtonFriends : MonoBehaviour, ITouchAreaObserver {
        public System.Action Action { get; set; }

        void Awake() {
            GetComponent<Renderer>().enabled = false;
        }

        public void Show() {
            GetComponent<Renderer>().enabled = true;
        }

        public void OnTouchUp(TouchArea touchArea, Touch touch) {
            // A tap while the Action is unset is skipped.
            if (GetComponent<Renderer>().enabled && Action != null)
                Action();
        }

        public void OnTouchDown(TouchArea touchArea, Touch touch) { }
        public void OnTouchEnter(TouchArea touchArea, Touch touch) { }
        public void OnTouchExit(TouchArea touchArea, Touch touch) { }
        public void OnTouchCancelled(TouchArea touchArea, Touch touch) { }
    }
}
