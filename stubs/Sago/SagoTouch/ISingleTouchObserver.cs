// Replacement of the maker's framework (SagoTouch.ISingleTouchObserver), written from the game's callers.
namespace SagoTouch {
    public interface ISingleTouchObserver : ITouchObserver {
        // True takes the touch: the observer then gets its moves and its end.
        bool OnTouchBegan(Touch touch);
        void OnTouchMoved(Touch touch);
        void OnTouchEnded(Touch touch);
        void OnTouchCancelled(Touch touch);
    }
}
