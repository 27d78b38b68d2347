// Replacement of the maker's framework (SagoApp.BackButtonController), written from the game's callers.
using UnityEngine;

namespace SagoApp {
    // Marks the root that owns the device's back button; scene cleanup keeps such roots.
    public class BackButtonController : MonoBehaviour {
    }
}
