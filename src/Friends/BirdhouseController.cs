/*
 * Sequences the birdhouse activity: Nails, Reveal, Bird, React, then Complete. Awake keeps one
 * randomly chosen child bird, collects every NailController in the scene and enters Nails. Each
 * frame, Update tests the exit condition of the current phase. It polls nail states, the bird's
 * state and the heroes' Celebrate and Laugh states. OnStateDidChange runs the entry actions:
 * heroes celebrate with a bounce, sound and sparkle, then the bird appears while heroes face it,
 * then heroes laugh. Other objects read State and IsHeroOwner to adapt their behaviour.
 */
using UnityEngine;
using SagoApp;

// ========================================================================== //

namespace Friends
{
    namespace Birdhouse
    {
        public class BirdhouseController : MonoBehaviour
        {
            /// <summary>
            /// Filled lazily by BounceScale; not serialized, so every load starts without one.
            /// </summary>
            [System.NonSerialized]
            private BounceScaleBehaviour m_BounceScale = null;

            [System.NonSerialized]
            private BirdhouseState m_State = default(BirdhouseState);

// -------------------------------------------------------------------------- //

            public BirdController Bird { get; set; }

            /// <summary>
            /// Becomes true once the chosen bird reaches Complete after its first tweet.
            /// </summary>
            public bool BirdComplete
            {
                get
                {
                    return Bird.State == BirdState.Complete;
                }
            }

            public BounceScaleBehaviour BounceScale
            {
                get
                {
                    // Unity's bool conversion also treats a destroyed component as missing, so a
                    // fresh one is added in that case too.
                    if (!m_BounceScale)
                    {
                        m_BounceScale = gameObject.AddComponent<BounceScaleBehaviour>();
                        // Tuning for the reveal bounce, applied only when the component is first
                        // added here.
                        m_BounceScale.AmplitudeInPercent = 30f;
                        m_BounceScale.DurationInFrames = 90;
                        m_BounceScale.Damping = 0.15f;
                        m_BounceScale.Strength = 0.15f;
                    }
                    return m_BounceScale;
                }
            }

            /// <summary>
            /// True while the birdhouse itself is directing the heroes (celebrating in Reveal,
            /// laughing in React). HammerItem checks it before puppeting heroes toward the hammer.
            /// </summary>
            public bool IsHeroOwner
            {
                get { return State == BirdhouseState.Reveal || State == BirdhouseState.React; }
            }

            public NailController[] Nails { get; protected set; }

            public bool NailsComplete
            {
                get
                {
                    // An empty Nails array counts as complete, so a scene without nails moves to
                    // Reveal on the first Update.
                    foreach (var nail in Nails)
                    {
                        if (nail.State != NailState.Complete)
                        {
                            return false;
                        }
                    }
                    return true;
                }
            }

            public bool ReactComplete
            {
                get
                {
                    // True once no hero is in Laugh, which includes the case of no heroes at all.
                    bool complete = true;
                    GetComponent<HeroHelper>().EachHero(delegate(HeroController hero)
                    {
                        if (hero.State == HeroState.Laugh)
                        {
                            complete = false;
                        }
                    });
                    return complete;
                }
            }

            public bool RevealComplete
            {
                get
                {
                    // True once no hero is in Celebrate, which includes the case of no heroes at
                    // all.
                    bool complete = true;
                    GetComponent<HeroHelper>().EachHero(delegate(HeroController hero)
                    {
                        if (hero.State == HeroState.Celebrate)
                        {
                            complete = false;
                        }
                    });
                    return complete;
                }
            }

            public SoundSet SoundSet
            {
                get { return GetComponentInChildren<SoundSet>(); }
            }

            public SparkleController Sparkle
            {
                get { return GetComponentInChildren<SparkleController>(); }
            }

            public BirdhouseState State
            {
                get
                {
                    return this.m_State;
                }
                set
                {
                    var oldState = this.m_State;
                    var newState = value;
                    if (oldState != newState)
                    {
                        OnStateWillChange(oldState, newState);
                        this.m_State = value;
                        OnStateDidChange(oldState, newState);
                    }
                }
            }

// -------------------------------------------------------------------------- //

            private void Awake()
            {
                // The bird must be chosen and the nails gathered before entering Nails, because
                // Update reads both from the first frame. OnStateDidChange has no case for Nails,
                // so nothing is triggered here.
                Bird = ChooseBird();
                Nails = FindObjectsOfType(typeof(NailController)) as NailController[];
                State = BirdhouseState.Nails;
            }

            private void Update()
            {
                // The checks are sequential rather than else-if, so several phases can pass in one
                // frame whenever each next condition already holds.
                if (State == BirdhouseState.Nails && NailsComplete)
                {
                    State = BirdhouseState.Reveal;
                }

                if (State == BirdhouseState.Reveal && RevealComplete)
                {
                    State = BirdhouseState.Bird;
                }

                if (State == BirdhouseState.Bird && BirdComplete)
                {
                    State = BirdhouseState.React;
                }

                if (State == BirdhouseState.React && ReactComplete)
                {
                    State = BirdhouseState.Complete;
                }
            }

// -------------------------------------------------------------------------- //

            private void OnStateWillChange(BirdhouseState oldState, BirdhouseState newState)
            {
                // Do nothing.
            }

            private void OnStateDidChange(BirdhouseState oldState, BirdhouseState newState)
            {
                switch (newState)
                {
                    case BirdhouseState.Reveal:
                        // Entering Reveal makes every hero celebrate. RevealComplete then waits
                        // until none is still in Celebrate before the bird is shown.
                        GetComponent<HeroHelper>().EachHero(delegate(HeroController hero)
                        {
                            hero.Celebrate();
                        });
                        BounceScale.Trigger();
                        SoundSet.Play("Sparkle");
                        Sparkle.StartSparkling(2f);
                        break;
                    case BirdhouseState.Bird:
                        // The bird starts its appear animation, and heroes are aimed at the child
                        // named FaceTarget; if no such child exists, Find yields null.
                        Bird.Appear();
                        GetComponent<HeroHelper>().EachHero(delegate(HeroController hero)
                        {
                            hero.Puppet(transform.Find("FaceTarget"));
                        });
                        break;
                    case BirdhouseState.React:
                        // React ends only when ReactComplete sees that no hero is still laughing.
                        GetComponent<HeroHelper>().EachHero(delegate(HeroController hero)
                        {
                            hero.Laugh();
                        });
                        break;
                }
            }

// -------------------------------------------------------------------------- //

            private BirdController ChooseBird()
            {
                var birds = GetComponentsInChildren<BirdController>();
                // Random.Range with ints excludes the maximum, so with three birds the index is 0,
                // 1 or 2. At least one BirdController child is required, or the indexing throws.
                var bird = birds[Random.Range(0, birds.Length)];
                foreach (var b in birds)
                {
                    if (b != bird)
                    {
                        // Every unchosen bird is deactivated, so only the chosen one can appear or
                        // take touches.
                        b.gameObject.SetActive(false);
                    }
                }
                return bird;
            }
        }
    }
}
