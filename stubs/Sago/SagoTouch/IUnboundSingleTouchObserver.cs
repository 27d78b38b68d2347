// Replacement of the maker's framework (SagoTouch.IUnboundSingleTouchObserver), written from the game's callers.
namespace SagoTouch {
    // Offered the touches no observer has taken; true on a begin or a move takes the touch.
    public interface IUnboundSingleTouchObserver : ITouchObserver {
        bool OnUnboundTouchBegan(Touch touch);
        bool OnUnboundTouchMoved(Touch touch);
        bool OnUnboundTouchEnded(Touch touch);
        bool OnUnboundTouchCancelled(Touch touch);
    }
}
