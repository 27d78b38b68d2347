// Replacement of the maker's framework (SagoLayout.Artboard), written from the game's callers.
using UnityEngine;

namespace SagoLayout {
    // A laid-out piece of art; its layer is the layer of everything below it.
    public class Artboard : MonoBehaviour {
        [SerializeField] private int m_Layer;

        // Layer
        public int Layer {
            get {
                return m_Layer;
            }
            set {
                m_Layer = value;
                foreach (Transform t in GetComponentsInChildren<Transform>(true)) {
                    t.gameObject.layer = value;
                }
            }
        }
    }
}
