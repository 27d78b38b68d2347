// Replacement of the maker's framework (SagoTouch.ITouchObserver), written from the game's callers.
namespace SagoTouch {
    // What TouchDispatcher.Add takes: a single-touch observer, an unbound one, or both at once.
    public interface ITouchObserver {
    }
}
