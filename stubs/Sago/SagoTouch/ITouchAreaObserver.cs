// Replacement of the maker's framework (SagoTouch.ITouchAreaObserver), written from the game's callers.
namespace SagoTouch {
    // Told by the TouchArea on the same GameObject.
    public interface ITouchAreaObserver {
        void OnTouchDown(TouchArea touchArea, Touch touch);
        void OnTouchUp(TouchArea touchArea, Touch touch);
        void OnTouchEnter(TouchArea touchArea, Touch touch);
        void OnTouchExit(TouchArea touchArea, Touch touch);
        void OnTouchCancelled(TouchArea touchArea, Touch touch);
    }
}
