// Replacement of the maker's framework (SagoEngine.MeshSet), written from the game's callers.
using System.Collections.Generic;
using UnityEngine;

namespace SagoEngine {
    // A set of animations, one per child holding a MeshAnimator; one of them is shown at a time.
    public class MeshSet : MonoBehaviour {
        public delegate void Block(MeshSetElement element);

        [System.NonSerialized] private MeshSetElement m_ActiveElement;

        // ActiveElement
        public MeshSetElement ActiveElement {
            get { return m_ActiveElement; }
        }

        // Elements
        private List<MeshSetElement> Elements {
            get {
                var elements = new List<MeshSetElement>();
                foreach (Transform child in transform) {
                    MeshAnimator animator = child.GetComponent<MeshAnimator>();
                    if (animator) {
                        elements.Add(new MeshSetElement(child.name, animator, child.GetComponent<Renderer>()));
                    }
                }
                return elements;
            }
        }

        //-----------------------------------------------------------------------

        // FindAnimator: the element with that key, else any animator of that name below the set; null if none.
        public MeshAnimator FindAnimator(string key) {
            MeshSetElement element = FindElement(key);
            if (element != null) {
                return element.Animator;
            }
            foreach (MeshAnimator animator in GetComponentsInChildren<MeshAnimator>(true)) {
                if (animator.name == key) {
                    return animator;
                }
            }
            return null;
        }

        // Play: shows that element and plays it from the start, unless it is already playing.
        public void Play(string key) {
            if (m_ActiveElement != null && m_ActiveElement.Key == key && m_ActiveElement.Animator && m_ActiveElement.Animator.IsPlaying) {
                return;
            }
            Play(key, 0);
        }

        // Play: shows that element, hides and stops the others, and plays it from that frame.
        public void Play(string key, int frame) {
            MeshSetElement target = FindElement(key);
            if (target == null) {
                return;
            }
            foreach (MeshSetElement element in Elements) {
                if (element.Key != key) {
                    element.Animator.Stop();
                    element.Toggle(false);
                }
            }
            target.Toggle(true);
            m_ActiveElement = target;
            target.Animator.Play(frame);
        }

        // Stop: stops that element's animation where it is.
        public void Stop(string key) {
            MeshSetElement element = FindElement(key);
            if (element != null) {
                element.Animator.Stop();
            }
        }

        // Activate: runs activate on the element with that key and deactivate on all the others.
        public void Activate(string key, Block activate, Block deactivate) {
            MeshSetElement target = null;
            foreach (MeshSetElement element in Elements) {
                if (element.Key == key) {
                    target = element;
                } else if (deactivate != null) {
                    deactivate(element);
                }
            }
            m_ActiveElement = target;
            if (target != null && activate != null) {
                activate(target);
            }
        }

        // Each
        public void Each(Block block) {
            foreach (MeshSetElement element in Elements) {
                block(element);
            }
        }

        // FindElement
        private MeshSetElement FindElement(string key) {
            foreach (MeshSetElement element in Elements) {
                if (element.Key == key) {
                    return element;
                }
            }
            return null;
        }
    }
}
