// Replacement of the maker's framework (SagoNavigation.SceneTransition), written from the game's callers.
namespace SagoNavigation {
    // A change of scene, as told to the scene controller that leaves.
    public class SceneTransition {
    }
}
