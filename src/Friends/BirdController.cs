/*
 * Runs a bird through hidden, appear, tweet and idle phases. The State setter fires the change
 * hooks, and OnStateDidChange starts the animation for each phase; for any other state it stops
 * and hides every mesh element. Appear() starts the sequence, and Update polls animator completion
 * to move from Appear to Tweet and from Tweet to Complete. Entering Complete adds a TouchArea and
 * plays Idle. From then on, a touch-down delivered through ITouchAreaObserver replays the tweet.
 */
using UnityEngine;
using SagoEngine;
using SagoTouch;
using Touch = SagoTouch.Touch;

// ========================================================================== //

namespace Friends
{
    namespace Birdhouse
    {
        public class BirdController : MonoBehaviour, ITouchAreaObserver
        {
            /// <summary>
            /// Not serialized, so it starts at default(BirdState) on every load rather than at a
            /// value saved with the scene.
            /// </summary>
            [System.NonSerialized]
            private BirdState m_State = default(BirdState);

// -------------------------------------------------------------------------- //

            public MeshAnimator AppearAnimator
            {
                get { return MeshSet.FindAnimator("Appear"); }
            }

            public MeshAnimator IdleAnimator
            {
                get { return MeshSet.FindAnimator("Idle"); }
            }

            public MeshAnimator TweetAnimator
            {
                get { return MeshSet.FindAnimator("Tweet"); }
            }

            public MeshSet MeshSet
            {
                // Searches this object and its children on every access, and every animator
                // property goes through it, so nothing is cached.
                get { return GetComponentInChildren<MeshSet>(); }
            }

            public BirdState State
            {
                get
                {
                    return this.m_State;
                }
                set
                {
                    var oldState = this.m_State;
                    var newState = value;
                    // The hooks run only on a real change, so assigning the current state again
                    // (as Tweet() does while already tweeting) does nothing.
                    if (oldState != newState)
                    {
                        OnStateWillChange(oldState, newState);
                        this.m_State = value;
                        OnStateDidChange(oldState, newState);
                    }
                }
            }

            public TouchArea TouchArea { get; protected set; }

            /// <summary>
            /// Set by a touch-down during Tweet and cleared each time Tweet is entered. Update uses
            /// it to replay the tweet once the current one ends.
            /// </summary>
            public bool TouchedWhileTweeting { get; protected set; }

// -------------------------------------------------------------------------- //

            private void Awake()
            {
                // The hide branch of OnStateDidChange runs here only if Hidden differs from the
                // default value m_State already holds.
                State = BirdState.Hidden;
            }

            private void Update()
            {
                // Both checks run in the same frame, so a bird that finishes appearing enters the
                // Tweet block immediately.
                bool hasAppeared = (State == BirdState.Appear) && AppearAnimator.IsComplete;
                if (hasAppeared)
                {
                    State = BirdState.Tweet;
                }

                if (State == BirdState.Tweet)
                {
                    if (TweetAnimator.IsComplete)
                    {
                        State = BirdState.Complete;
                    }

                    // This runs after the completion check. If the tweet ended this frame, the
                    // state has just become Complete, and Tweet() sends it straight back to Tweet,
                    // replaying it. While the tweet is still playing, Tweet() assigns the same
                    // state and has no effect, so the request waits.
                    if (TouchedWhileTweeting)
                    {
                        Tweet();
                    }
                }
            }

// -------------------------------------------------------------------------- //

            public void OnTouchCancelled(TouchArea touchArea, Touch touch) { }

            public void OnTouchDown(TouchArea touchArea, Touch touch)
            {
                // Touch-downs in any other state are ignored.
                switch (State)
                {
                    case BirdState.Tweet:
                        TouchedWhileTweeting = true;
                        break;
                    case BirdState.Complete:
                        Tweet();
                        break;
                }
            }

            public void OnTouchExit(TouchArea touchArea, Touch touch) { }

            public void OnTouchUp(TouchArea touchArea, Touch touch) { }

            public void OnTouchEnter(TouchArea touchArea, Touch touch) { }

// -------------------------------------------------------------------------- //

            public void Appear()
            {
                State = BirdState.Appear;
            }

            public void Tweet()
            {
                State = BirdState.Tweet;
            }

// -------------------------------------------------------------------------- //

            private void OnStateWillChange(BirdState oldState, BirdState newState)
            {

            }

            private void OnStateDidChange(BirdState oldState, BirdState newState)
            {
                switch (newState)
                {
                    case BirdState.Appear:
                        MeshSet.Play(AppearAnimator.name, 0);
                        break;
                    case BirdState.Tweet:
                        // Clears any queued replay, so a touch counts only toward the tweet that
                        // is playing when it lands.
                        TouchedWhileTweeting = false; // Reset.
                        MeshSet.Play(TweetAnimator.name, 0);
                        break;
                    case BirdState.Complete:
                        CreateTouchArea();
                        MeshSet.Play(IdleAnimator.name, 0);
                        break;
                    default:
                        // Covers Hidden and any state without its own case: every element's
                        // animator is stopped and the element is switched off.
                        MeshSet.Each((MeshSetElement element) =>
                            {
                                element.Animator.Stop();
                                element.Toggle(false);
                            });
                        break;
                }
            }

// -------------------------------------------------------------------------- //

            private void CreateTouchArea()
            {
                // Guarded so the TouchArea is added only once, even though Complete is re-entered
                // after every tweet.
                if (TouchArea == null)
                {
                    var touchArea = gameObject.AddComponent<TouchArea>();
                    // Needs a SceneController among the parents with a Camera beneath it;
                    // otherwise this line throws on a null reference.
                    touchArea.Camera = GetComponentInParent<SceneController>().GetComponentInChildren<Camera>();
                    touchArea.Priority = 2;
                    touchArea.UseRendererBounds = true;
                    TouchArea = touchArea;
                }
            }
        }
    }
}
