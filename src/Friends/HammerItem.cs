/*
 * Adds nail hammering to a draggable ActivityItem. A grabbed hammer held over a nail moves so its
 * head sits on the nail top, then swings, then drives the nail. Afterwards it chains to the next
 * nail under the finger or goes back to normal dragging. TouchDispatcher delivers input: touches
 * on a nail aim the hammer, and unbound touches grab it. A dwell timer requires the touch to stay
 * over the same nail for TimeoutDuration before a new swing starts. During the Nails phase, a
 * hammer that drops out of view is eased back up from below; in any later phase it is stashed.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using SagoTouch;
using Touch = SagoTouch.Touch;

// ========================================================================== //

namespace Friends
{
    namespace Birdhouse
    {
        public class HammerItem : ActivityItem, ISingleTouchObserver, IUnboundSingleTouchObserver
        {
            /// <summary>
            /// These values share the inherited integer State field, so they must not collide with
            /// the base states such as STATE_FLOAT and STATE_GRABBED.
            /// </summary>
            public const int STATE_PREPARE_TO_SWING  = 3;
            public const int STATE_SWING             = 4;   // Swinging at a nail.
            public const int STATE_DRIVE             = 5;   // Driving the nail.
            public const int STATE_RESPAWN           = 6;   // Resetting the hammer.

// -------------------------------------------------------------------------- //

            private BirdhouseController Birdhouse { get; set; }

            private Transform Head
            {
                get { return GetComponent<Transform>().Find("Container/Head"); }
            }

            private NailController Nail { get; set; }

            private NailController NextNail { get; set; }

            private NailController TimeoutNail { get; set; }

            /// <summary>
            /// True when no nail is being timed, or when the touch has stayed over the timed nail
            /// for at least TimeoutDuration seconds.
            /// </summary>
            private bool TimeoutComplete
            {
                get { return TimeoutNail == null || TimeoutElapsed >= TimeoutDuration; }
            }

            private float TimeoutElapsed { get; set; }

            private float TimeoutDuration { get; set; }

// -------------------------------------------------------------------------- //

            protected override void Awake()
            {
                base.Awake();
                // Found once; most methods below use it without a null check.
                Birdhouse = FindObjectOfType(typeof(BirdhouseController)) as BirdhouseController;

                DragResponse = 0.2f;
                Friction = 0.2f;
                Gravity = 0.005f;
                SquishMaxAmp = 40f;
                SquishMaxSpeed = 0.3f;
                TableClearance = 0.2f;
                // In seconds, since UpdateTimeout adds Time.deltaTime. At 60 fps, about six frames
                // over one nail.
                TimeoutDuration = 0.1f;

                Reveal();
            }

// -------------------------------------------------------------------------- //

            protected virtual void OnEnable()
            {
                // Registration happens only if a dispatcher exists, and OnDisable removes it, so a
                // disabled hammer gets no touch callbacks.
                if (TouchDispatcher.Instance != null)
                {
                    TouchDispatcher.Instance.Add(this, 1, true);
                }
            }

            protected virtual void OnDisable()
            {
                if (TouchDispatcher.Instance != null)
                {
                    TouchDispatcher.Instance.Remove(this);
                }
            }

// -------------------------------------------------------------------------- //

            protected override void Update()
            {
                UpdateLocalGrabPoint();
                // The timeout advances before base.Update, so anything the base update triggers
                // this frame, such as UpdateGrabbed, sees the current dwell time.
                UpdateTimeout();

                base.Update();

                // Alignment and drive decisions run after base.Update and act on the state it
                // leaves.
                UpdatePrepareToSwing();
                UpdateDrive();
            }

// -------------------------------------------------------------------------- //

            public bool OnTouchBegan(Touch touch)
            {
                var nail = FindNearestNail(touch);
                if (nail != null)
                {
                    // A floating hammer tapped on an idle nail is grabbed and aimed straight away.
                    // Otherwise, for example when tapping mid-drive, the nail is queued as
                    // NextNail for UpdateDrive.
                    if (State == STATE_FLOAT && nail.State == NailState.Idle)
                    {
                        Grab(touch);
                        PrepareToSwing(nail);
                    }
                    else
                    {
                        NextNail = nail;
                        ResetTimeout();
                    }
                    // Returns true only when the touch falls within some nail's radius.
                    return true;
                }
                return false;
            }

            public void OnTouchMoved(Touch touch) { /* Do nothing. */ }

            public void OnTouchEnded(Touch touch) { /* Do nothing. */ }

            public void OnTouchCancelled(Touch touch) { /* Do nothing. */ }

// -------------------------------------------------------------------------- //

            public bool OnUnboundTouchBegan(Touch touch)
            {
                // During a respawn outside the Nails phase, the touch is refused.
                if (State == STATE_RESPAWN && Birdhouse.State != BirdhouseState.Nails)
                {
                    return false;
                }
                StopCoroutine("RespawnImpl");
                // Forces FLOAT from any state, which cancels a swing in progress because Drive
                // checks for STATE_SWING. It also lets Grab's state check pass. The method returns
                // true even when Grab does nothing outside the Nails phase.
                State = STATE_FLOAT;
                Grab(touch);
                return true;
            }

            public bool OnUnboundTouchMoved(Touch touch) { return false; }

            public bool OnUnboundTouchEnded(Touch touch) { return false; }

            public bool OnUnboundTouchCancelled(Touch touch) { return false; }

// -------------------------------------------------------------------------- //

            protected override void ApplyFloor()
            {
                // The floor applies only during Nails; later the hammer can fall out of view,
                // where UpdateInvisible stashes it.
                if (Birdhouse.State == BirdhouseState.Nails)
                {
                    base.ApplyFloor();
                }
            }

            protected virtual void Drive()
            {
                if (State == STATE_SWING && Nail != null)
                {
                    // The int Random.Range excludes its maximum, so this plays Nail1 or Nail2.
                    GetComponentInChildren<SoundSet>().Play(string.Format("Nail{0}", Random.Range(1, 3)));
                    Nail.Drive(0.2f);
                    State = STATE_DRIVE;
                }
            }

            protected override void Grab(Touch touch)
            {
                // Grabbing works only from FLOAT and only during the Nails phase. The reset means
                // the dwell timer starts fresh for the new hold.
                if (State == STATE_FLOAT && Birdhouse.State == BirdhouseState.Nails)
                {
                    base.Grab(touch);
                    ResetTimeout();
                    MakeHeroesLookAtHammer();
                }
            }

            protected virtual void PrepareToSwing(NailController nail)
            {
                // Clearing NextNail and the timer keeps a queued tap or an old dwell from
                // retargeting the hammer during this swing.
                Nail = nail;
                NextNail = null;
                ResetTimeout();
                State = STATE_PREPARE_TO_SWING;
            }

            protected virtual void Respawn()
            {
                // Stopping first ensures only one RespawnImpl runs at a time.
                StopCoroutine("RespawnImpl");
                StartCoroutine("RespawnImpl");
                State = STATE_RESPAWN;
            }

            private IEnumerator RespawnImpl()
            {
                if (Birdhouse.State != BirdhouseState.Nails)
                {
                    yield break;
                }

                float elapsed = 0f;
                float duration = 0.25f;
                float time = 0f;
                // The offset is measured from the bounds centre, so the bounds centre, not the
                // pivot, ends up on the path. For example, with Position 0.1 right of the centre,
                // the hammer ends with its centre at (0, -0.5).
                Vector3 offset = Position - Bounds.center;
                offset.z = 0f;
                Vector3 inital = Vector3.down * 1.6f;
                inital += offset;
                inital.z = 0f;
                Vector3 target = Vector3.down * 0.5f;
                target += offset;
                target.z = 0f;

                // The hammer waits half a second before rising from 1.6 below the origin to 0.5
                // below it over 0.25 seconds, with a sine ease-out.
                yield return new WaitForSeconds(0.5f);
                while (elapsed < duration)
                {
                    elapsed += Time.deltaTime;
                    // Clamping makes the last frame land exactly on target, even when deltaTime
                    // overshoots the duration.
                    time = Mathf.Clamp(elapsed / duration, 0f, 1f);
                    Position = SagoEasing.Sine.EaseOut(inital, target, time);
                    yield return null;
                }
                Velocity = Vector3.zero;
                // Zeroing velocity keeps the hammer from resuming the fall that took it off
                // screen.
                State = STATE_FLOAT;
            }

            protected virtual void Swing()
            {
                // Only a fully aligned hammer can swing; UpdatePrepareToSwing calls this once
                // alignment is reached.
                if (State == STATE_PREPARE_TO_SWING)
                {
                    GetComponentInChildren<SoundSet>().Play("Swing");
                    StopCoroutine("SwingImpl");
                    StartCoroutine("SwingImpl");
                    State = STATE_SWING;
                }
            }

            private IEnumerator SwingImpl()
            {
                var shape = GetComponent<Transform>().Find("Container/Animator");
                // The swing starts from the 90-degree pose UpdatePrepareToSwing settled on and
                // returns to upright. The exponential ease-in makes it accelerate into the nail
                // over 0.2 seconds.
                Quaternion initialRotation = Quaternion.Euler(0f, 0f, 90f);
                Quaternion targetRotation = Quaternion.identity;
                float elapsed = 0f;
                float duration = 0.2f;
                float time = 0f;
                while (elapsed < duration)
                {
                    elapsed += Time.deltaTime;
                    time = SagoEasing.Exponential.EaseIn(0f, 1f, Mathf.Clamp(elapsed / duration, 0f, 1f));
                    shape.localRotation = Quaternion.Slerp(initialRotation, targetRotation, time);
                    yield return null;
                }
                shape.localRotation = targetRotation;
                // Drive checks that the state is still SWING, so a hammer grabbed away mid-swing
                // drives nothing.
                Drive();
            }

            protected virtual void UpdateDrive()
            {
                if (State == STATE_DRIVE)
                {
                    // A tap on the nail currently being driven waits here until that nail stops
                    // driving. If the nail is Idle again by then, the next branch retargets it, so
                    // the tap becomes another hit.
                    if (NextNail != null && NextNail == Nail && Nail.State == NailState.Drive && !Nail.IsCompleting)
                    {
                        return;
                    }
                    else if (NextNail && NextNail.State == NailState.Idle)
                    {
                        // A queued idle nail is swung at only after the dwell timer allows it.
                        if (TimeoutComplete)
                        {
                            PrepareToSwing(NextNail);
                        }
                    }
                    else if (Touch == null || Touch.IsCancelledOrEnded)
                    {
                        // With the finger lifted, the hammer drops its nail and is released.
                        Nail = null;
                        Release();
                    }
                    else
                    {
                        NailController nail = FindNearestNail(Touch);
                        // While the finger is still down, the hammer chains to an idle nail under
                        // it after the dwell. With no nail under the finger it returns to normal
                        // dragging. In any other case it stays in DRIVE.
                        if (nail != null && nail.State == NailState.Idle && TimeoutComplete)
                        {
                            PrepareToSwing(nail);
                        }
                        else if (nail == null)
                        {
                            State = STATE_FLOAT;
                            Grab(Touch);
                        }
                    }
                }
            }
            
// -------------------------------------------------------------------------- //
            
            protected override void UpdateGrabbed()
            {
                base.UpdateGrabbed();
                
                // While dragged, the hammer swings only after the finger has lingered over one
                // nail, so sweeping across nails does not trigger a hit on each one.
                if (State == STATE_GRABBED && TimeoutNail && TimeoutComplete)
                {
                    PrepareToSwing(TimeoutNail);
                }
            }

            protected override void UpdateInvisible()
            {
                if (!Renderer.isVisible)
                {
                    // Once the Nails phase is over, an off-screen hammer is stashed. During Nails,
                    // only a floating hammer that is not on or above the screen respawns.
                    if (Birdhouse.State != BirdhouseState.Nails)
                    {
                        Stash();
                    }
                    else if (State == STATE_FLOAT && !IsOnOrAboveScreen)
                    {
                        Respawn();
                    }
                }
            }

            protected virtual void UpdateLocalGrabPoint()
            {
                switch (State)
                {
                    case STATE_PREPARE_TO_SWING:
                    case STATE_SWING:
                        // During the swing, the grab point is pinned to the bounds centre.
                        // Otherwise it moves 20% of the remaining gap each frame, so an offset of
                        // 1 becomes 0.8, then 0.64, and so on.
                        LocalGrabPoint = LocalBounds.center;
                        break;
                    default:
                        LocalGrabPoint = Vector3.Lerp(LocalGrabPoint, LocalBounds.center, 0.2f);
                        break;
                }
            }

            protected virtual void UpdatePrepareToSwing()
            {
                if (State == STATE_PREPARE_TO_SWING)
                {
                    Transform transform = GetComponent<Transform>();
                    Transform container = transform.Find("Container");
                    Transform head = container.Find("Head");
                    // This is the root position that puts the Head exactly on the nail top: the
                    // nail top minus the head's offset from the root. The code relies on Nail,
                    // which PrepareToSwing sets.
                    Vector3 target = Nail.Top.position - (head.position - transform.position);
                    target.z = 0f;
                    // Velocity is 20% of the remaining gap, so the approach slows as the hammer
                    // nears the target.
                    Velocity = DragResponse * (target - transform.position);
                    ApplyVelocity();
                    Transform shape = container.Find("Animator");
                    Quaternion rotation = Quaternion.Euler(0f, 0f, 90f);
                    // Each frame closes half of the remaining angle. A 90-degree gap falls under
                    // the 1-degree threshold after seven frames (90/128 ≈ 0.7).
                    shape.rotation = Quaternion.Slerp(shape.rotation, rotation, 0.5f);
                    if ((target - transform.position).magnitude < 0.01f
                        && Quaternion.Angle(rotation, shape.rotation) < 1f)
                    {
                        // Once within 0.01 units and 1 degree, the pose snaps exactly into place
                        // before swinging, so the swing starts from the same pose every time.
                        transform.position = target;
                        shape.rotation = rotation;
                        Swing();
                    }
                }
            }

            protected virtual void ResetTimeout()
            {
                TimeoutElapsed = 0f;
                TimeoutNail = null;
            }

            protected virtual void UpdateTimeout()
            {
                // Without an active touch, nothing is being timed.
                if (Touch == null)
                {
                    ResetTimeout();
                    return;
                }
                NailController nail = TimeoutNail;
                NailController other = FindNearestNail(Touch);
                // A change of nail, or no nail at all, restarts the timer at zero with the new
                // (possibly null) nail. Only consecutive frames over the same nail accumulate
                // time.
                if (other == null || other != nail)
                {
                    TimeoutNail = other;
                    TimeoutElapsed = 0f;
                }
                else
                {
                    TimeoutElapsed += Time.deltaTime;
                }
            }

// -------------------------------------------------------------------------- //

            private NailController FindNearestNail()
            {
                Vector3 headWorldPoint = Head.position;
                Vector3 grabWorldPoint = TouchToWorldPoint(Touch);
                float headNailDistance = 0f;
                NailController headNail = FindNearestNail(headWorldPoint, out headNailDistance);
                float grabNailDistance = 0f;
                NailController grabNail = FindNearestNail(grabWorldPoint, out grabNailDistance);
                if (headNail != null && grabNail != null && headNail != grabNail)
                {
                    return headNailDistance < grabNailDistance ? headNail : grabNail;
                }
                return headNail ?? grabNail;
            }

            private NailController FindNearestNail(Touch touch)
            {
                // A null touch yields no nail.
                return touch != null ? FindNearestNail(TouchToWorldPoint(touch)) : null;
            }

            private NailController FindNearestNail(Vector3 point)
            {
                float distance = 0f;
                return FindNearestNail(point, out distance);
            }

            private NailController FindNearestNail(Vector3 point, out float distance)
            {
                float nearestDistance = Mathf.Infinity;
                NailController nearestNail = null;
                foreach (NailController nail in Birdhouse.Nails)
                {
                    // Inactive and completed nails are skipped.
                    if (nail.State != NailState.Inactive && nail.State != NailState.Complete)
                    {
                        // Distance is measured in the XY plane only, ignoring depth. A nail
                        // qualifies only inside its own Radius, and on an exact tie the earlier
                        // nail in the array wins.
                        float testDistance = ((Vector2)point - (Vector2)nail.Top.position).magnitude;
                        if (testDistance < nearestDistance && testDistance < nail.Radius)
                        {
                            nearestNail = nail;
                            nearestDistance = testDistance;
                        }
                    }
                }
                // When no nail qualifies, the result is null and the distance is Infinity.
                distance = nearestDistance;
                return nearestNail;
            }

            private void MakeHeroesLookAtHammer()
            {
                // Skipped while the birdhouse is directing the heroes, so grabbing the hammer does
                // not override their celebrate or laugh. With no birdhouse found, the heroes
                // follow the hammer.
                if (!Birdhouse || !Birdhouse.IsHeroOwner)
                {
                    GetComponent<HeroHelper>().EachHero(delegate(HeroController hero)
                    {
                        hero.Puppet(this);
                    });
                }
            }
        }
    }
}
