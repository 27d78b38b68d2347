// Replacement of the maker's framework (SagoEngine.MeshSetElement), written from the game's callers.
using UnityEngine;

namespace SagoEngine {
    // One animation of a MeshSet: a child holding a MeshAnimator and its Renderer, keyed by the child's name.
    public class MeshSetElement {
        internal MeshSetElement(string key, MeshAnimator animator, Renderer renderer) {
            Key = key;
            Animator = animator;
            Renderer = renderer;
        }

        // Key
        public string Key { get; private set; }

        // Animator
        public MeshAnimator Animator { get; private set; }

        // Renderer
        public Renderer Renderer { get; private set; }

        // Toggle: shows or hides the element.
        public void Toggle(bool visible) {
            if (visible && !Animator.gameObject.activeSelf) {
                Animator.gameObject.SetActive(true);
            }
            if (Renderer) {
                Renderer.enabled = visible;
            }
        }
    }
}
