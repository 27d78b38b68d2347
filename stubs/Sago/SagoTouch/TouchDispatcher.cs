// Replacement of the maker's framework (SagoTouch.TouchDispatcher), written from the game's callers.
using System.Collections.Generic;
using UnityEngine;

namespace SagoTouch {
    // Reads the fingers each frame and routes them to the observers, highest priority first.
    public class TouchDispatcher : MonoBehaviour {
        private class Entry {
            public ITouchObserver Observer;
            public int Priority;
            public bool Swallows;
            public int Order;
        }

        private static TouchDispatcher s_Instance;

        [System.NonSerialized] private readonly List<Entry> m_Entries = new List<Entry>();
        [System.NonSerialized] private readonly Dictionary<int, Touch> m_Touches = new Dictionary<int, Touch>();
        [System.NonSerialized] private readonly Dictionary<Touch, List<Entry>> m_Bindings = new Dictionary<Touch, List<Entry>>();
        [System.NonSerialized] private int m_NextOrder;

        // Instance
        public static TouchDispatcher Instance {
            get {
                if (!s_Instance) {
                    s_Instance = FindObjectOfType<TouchDispatcher>();
                }
                return s_Instance;
            }
        }

        //-----------------------------------------------------------------------

        // Add: adds the observer, or changes its priority if it is already there.
        public void Add(ITouchObserver observer, int priority = 0, bool swallowsTouches = true) {
            Entry entry = Find(observer);
            if (entry == null) {
                entry = new Entry { Observer = observer, Order = m_NextOrder++ };
                m_Entries.Add(entry);
            }
            entry.Priority = priority;
            entry.Swallows = swallowsTouches;
        }

        // Remove
        public void Remove(ITouchObserver observer) {
            Entry entry = Find(observer);
            if (entry == null) {
                return;
            }
            m_Entries.Remove(entry);
            foreach (List<Entry> bound in m_Bindings.Values) {
                bound.Remove(entry);
            }
        }

        //-----------------------------------------------------------------------

        // Awake
        private void Awake() {
            if (Instance != this) {
                Destroy(GetComponents<Component>().Length > 2 ? (Object)this : gameObject);
                return;
            }
            DontDestroyOnLoad(gameObject);
        }

        // Update
        private void Update() {
            if (s_Instance != this) {
                return;
            }

            var seen = new HashSet<int>();
            foreach (UnityEngine.Touch finger in Input.touches) {
                seen.Add(finger.fingerId);
                Touch touch;
                m_Touches.TryGetValue(finger.fingerId, out touch);

                if (finger.phase == TouchPhase.Began) {
                    if (touch != null) {
                        Finish(touch, touch.Position, TouchPhase.Canceled);
                    }
                    touch = new Touch(finger.fingerId, finger.position);
                    m_Touches[finger.fingerId] = touch;
                    Began(touch);
                } else if (touch != null) {
                    if (finger.phase == TouchPhase.Ended || finger.phase == TouchPhase.Canceled) {
                        Finish(touch, finger.position, finger.phase);
                    } else {
                        bool moved = finger.position != touch.Position;
                        touch.Update(finger.position, finger.phase);
                        if (moved) {
                            Moved(touch);
                        }
                    }
                }
            }

            // A finger gone without an end has been lifted.
            foreach (Touch touch in new List<Touch>(m_Touches.Values)) {
                if (!seen.Contains(touch.Identifier)) {
                    Finish(touch, touch.Position, TouchPhase.Ended);
                }
            }
        }

        // OnDestroy
        private void OnDestroy() {
            if (ReferenceEquals(s_Instance, this)) {
                s_Instance = null;
            }
        }

        //-----------------------------------------------------------------------

        // Began: offered by priority until an observer that swallows takes it; if nobody takes it, it is unbound.
        private void Began(Touch touch) {
            var bound = new List<Entry>();
            m_Bindings[touch] = bound;
            foreach (Entry entry in Sorted()) {
                var observer = entry.Observer as ISingleTouchObserver;
                if (observer == null || !IsLive(entry)) {
                    continue;
                }
                if (observer.OnTouchBegan(touch)) {
                    if (m_Entries.Contains(entry) && !bound.Contains(entry)) {
                        bound.Add(entry);
                    }
                    if (entry.Swallows) {
                        break;
                    }
                }
            }
            if (bound.Count == 0) {
                Unbound(touch, TouchPhase.Began);
            }
        }

        // Moved
        private void Moved(Touch touch) {
            List<Entry> bound = Bound(touch);
            if (bound.Count == 0) {
                Unbound(touch, TouchPhase.Moved);
                return;
            }
            foreach (Entry entry in bound) {
                if (IsLive(entry)) {
                    ((ISingleTouchObserver)entry.Observer).OnTouchMoved(touch);
                }
            }
        }

        // Finish: the touch ends or is cancelled; it is told to its observers and forgotten.
        private void Finish(Touch touch, Vector2 position, TouchPhase phase) {
            touch.Update(position, phase);
            m_Touches.Remove(touch.Identifier);
            List<Entry> bound = Bound(touch);
            m_Bindings.Remove(touch);
            if (bound.Count == 0) {
                Unbound(touch, phase);
                return;
            }
            foreach (Entry entry in bound) {
                if (!IsLive(entry)) {
                    continue;
                }
                var observer = (ISingleTouchObserver)entry.Observer;
                if (phase == TouchPhase.Canceled) {
                    observer.OnTouchCancelled(touch);
                } else {
                    observer.OnTouchEnded(touch);
                }
            }
        }

        // Unbound: offered by priority to the unbound observers until one returns true, which takes the touch.
        private void Unbound(Touch touch, TouchPhase phase) {
            foreach (Entry entry in Sorted()) {
                var observer = entry.Observer as IUnboundSingleTouchObserver;
                if (observer == null || !IsLive(entry)) {
                    continue;
                }
                bool taken;
                switch (phase) {
                case TouchPhase.Began:
                    taken = observer.OnUnboundTouchBegan(touch);
                    break;
                case TouchPhase.Moved:
                    taken = observer.OnUnboundTouchMoved(touch);
                    break;
                case TouchPhase.Canceled:
                    taken = observer.OnUnboundTouchCancelled(touch);
                    break;
                default:
                    taken = observer.OnUnboundTouchEnded(touch);
                    break;
                }
                if (taken) {
                    List<Entry> bound;
                    if (m_Bindings.TryGetValue(touch, out bound) && entry.Observer is ISingleTouchObserver && m_Entries.Contains(entry)) {
                        bound.Add(entry);
                    }
                    return;
                }
            }
        }

        //-----------------------------------------------------------------------

        // Bound: the live observers that took the touch.
        private List<Entry> Bound(Touch touch) {
            List<Entry> bound;
            if (!m_Bindings.TryGetValue(touch, out bound)) {
                return new List<Entry>();
            }
            return new List<Entry>(bound);
        }

        // Sorted: a copy of the observers, highest priority first, then in the order they were added.
        private List<Entry> Sorted() {
            var sorted = new List<Entry>(m_Entries);
            sorted.Sort((a, b) => a.Priority != b.Priority ? b.Priority.CompareTo(a.Priority) : a.Order.CompareTo(b.Order));
            return sorted;
        }

        // IsLive: still added, not destroyed, and not a disabled component.
        private bool IsLive(Entry entry) {
            if (!m_Entries.Contains(entry)) {
                return false;
            }
            var target = entry.Observer as Object;
            if (!ReferenceEquals(target, null) && !target) {
                m_Entries.Remove(entry);
                return false;
            }
            var behaviour = entry.Observer as Behaviour;
            return behaviour == null || behaviour.isActiveAndEnabled;
        }

        // Find
        private Entry Find(ITouchObserver observer) {
            foreach (Entry entry in m_Entries) {
                if (ReferenceEquals(entry.Observer, observer)) {
                    return entry;
                }
            }
            return null;
        }
    }
}
