/*
 * Makes the dress-up activity's pieces work together: the friends who watch and say goodbye, the
 * doll, the doll stash and the item controller. DressupCharacter shows one MeshSet element per
 * state, and each stopped animation moves it from GoodbyeIn to Goodbye and then to
 * GoodbyeCompleteAction. DressupItemController reveals props from the prop stash and checks for
 * completion when the doll is released, a prop is applied or no props are left. Completion needs
 * the doll out of its stash and no active props; it then plays the doll's sparkle and starts a
 * timer. When the timer passes 3 s the guest starts its goodbye, and after 3.5 s the host does.
 * Holding the mouse button cancels both goodbyes and restarts the timer.
 */
using UnityEngine;

public class DressupCharacter : UnityEngine.MonoBehaviour, SagoEngine.IMeshAnimatorDelegate
{
    public enum States
    {
        Idle,
        GoodbyeIn,
        Goodbye,
    }

    /// <summary>
    /// If the state is already Idle, ActivateState does nothing, so calling this every frame the
    /// button is held does not restart the Idle animation.
    /// </summary>
    public void CancelGoodbye ()
    {
        State = States.Idle;
    }

    public void StartGoodbye ()
    {
        // Only Idle may start a goodbye, so the per-frame calls from the controller don't restart
        // a goodbye that is already under way.
        if (State is States.Idle)
            State = States.GoodbyeIn;
    }

    public SagoEngine.MeshAnimator Animator {
        get { return MeshSet.ActiveElement.Animator; }
    }

    public System.Action GoodbyeCompleteAction { get; set; }

    public bool IsGuest {
        // Any parent not named "Guests" makes this character count as the host.
        get { return Transform.parent.name == "Guests"; }
    }

    public bool IsHost {
        get { return !IsGuest; }
    }

    public SagoEngine.MeshSet MeshSet {
        get {
            m_MeshSet = m_MeshSet ?? GetComponentInChildren<SagoEngine.MeshSet>();
            return m_MeshSet;
        }
    }

    public States State {
        get { return m_State; }
        set { ActivateState(value); }
    }

    public UnityEngine.Transform Transform {
        get {
            m_Transform = m_Transform ?? GetComponent<UnityEngine.Transform>();
            return m_Transform;
        }
    }

    private void Start ()
    {
        // m_State already starts at Idle, the enum's first value, so without force no element
        // would be activated or played.
        ActivateState(States.Idle, true);
    }

    public void OnMeshAnimatorFrame (SagoEngine.MeshAnimator animator)
    {
        PlayMeshAudio(animator);
    }

    public void OnMeshAnimatorPlay (SagoEngine.MeshAnimator animator)
    {
    }

    /// <summary>
    /// A stopped animation drives the goodbye: GoodbyeIn moves on to Goodbye, and a finished
    /// Goodbye fires the completion action. A stop in any other state is ignored.
    /// </summary>
    public void OnMeshAnimatorStop (SagoEngine.MeshAnimator animator)
    {
        switch (State)
        {
            case States.GoodbyeIn:
                State = States.Goodbye;
                break;
            case States.Goodbye:
                OnGoodbyeComplete();
                break;
        }
    }

    private void PlayMeshAudio (SagoEngine.MeshAnimator animator)
    {
        UnityEngine.AudioClip[] audioClips = null;

        // The animation or its audio may be absent. Otherwise, every clip attached to the current
        // frame index is played at this character's position.
        if (animator.Animation != null && animator.Animation.Audio != null)
            audioClips = animator.Animation.Audio.GetAudioClips(animator.CurrentIndex);

        if (audioClips != null)
            foreach (var audioClip in audioClips)
                SagoAudio.AudioManager.Instance.Play(audioClip, transform);
    }

    private void OnActivateState (States state)
    {
    }

    private void ActivateState (States state, bool force = false)
    {
        if (State != state || force)
        {
            // Becoming the delegate routes the frame and stop callbacks back here, and Play(0)
            // restarts the element from its first frame.
            SagoEngine.MeshSet.Block activateBlock = (SagoEngine.MeshSetElement element) =>
            {
                element.Renderer.gameObject.SetActive(true);
                element.Animator.Delegate = this;
                element.Animator.Play(0);
            };
            SagoEngine.MeshSet.Block deactivateBlock = (SagoEngine.MeshSetElement element) =>
            {
                element.Renderer.gameObject.SetActive(false);
            };

            // The state's name is the element key, so each States value needs a MeshSet child with
            // exactly that name.
            MeshSet.Activate(state.ToString(), activateBlock, deactivateBlock);
            m_State = state;
            OnActivateState(state);
        }
    }

    private void OnGoodbyeComplete ()
    {
        GoodbyeCompleteAction?.Invoke();
    }

    private SagoEngine.MeshSet m_MeshSet;
    private States m_State;
    private UnityEngine.Transform m_Transform;
}



public class DressupDoll : ActivityItem
{
    public override UnityEngine.Bounds Bounds {
        get { return Renderer.bounds; }
    }

    public override UnityEngine.Bounds LocalBounds {
        get {
            var bounds = Bounds;
            // Converts the world bounds' center and max corner into local space. The Vector2 casts
            // drop z, so the result is flat. Example: with the doll at (2,0) and unscaled, a world
            // center of (2,1) and max of (3,2) give a local center of (0,1) and extents of (1,1).
            var center = (UnityEngine.Vector2)Transform.InverseTransformPoint(bounds.center);
            var max = (UnityEngine.Vector2)Transform.InverseTransformPoint(bounds.max);

            bounds.center = center;
            bounds.extents = max - center;
            return bounds;
        }
    }

    public SagoEngine.MeshAnimator MeshAnimator {
        get {
            m_MeshAnimator = m_MeshAnimator ?? GetComponent<SagoEngine.MeshAnimator>();
            return m_MeshAnimator;
        }
    }

    public SagoEngine.MeshAnimator Sparkle {
        get {
            m_Sparkle = m_Sparkle ?? Transform.Find("Sparkle").GetComponent<SagoEngine.MeshAnimator>();
            return m_Sparkle;
        }
    }

    public override void Reveal ()
    {
        base.Reveal();
        Position = PositionForReveal;
        var bounds = LocalBounds;
        // The touch area is fixed to the bounds taken at reveal time rather than following the
        // renderer.
        TouchArea.UseRendererBounds = false;
        TouchArea.Center = bounds.center;
        TouchArea.Extents = bounds.extents;
    }

    public void Reappear ()
    {
        // Called by the controller when the doll drops off screen. It is put back at its reveal
        // spot with no leftover velocity.
        gameObject.SetActive(true);
        Position = PositionForReveal;
        Velocity = UnityEngine.Vector3.zero;
    }

    protected override void UpdateInvisible ()
    {
        if (!Renderer.isVisible)
        {
            // Only a Queued doll that is below the screen, and not also on or above it, is
            // reported as gone.
            if (State is States.Queued && IsBelowScreen && !IsOnOrAboveScreen)
                ItemController.OnItemExitScreen(this);
        }
    }

    private void PlayAnimation ()
    {
        if (!MeshAnimator.IsPlaying)
            MeshAnimator.Play();
    }

    protected UnityEngine.Vector3 PositionForReveal {
        // x and z come from the table rest position, and y is minus the local bottom. Example: a
        // local min.y of -0.5 gives y 0.5, so the renderer's bottom lands at y 0.
        get { return RestPositionOnTable.x * UnityEngine.Vector3.right + LocalBounds.min.y * UnityEngine.Vector3.down + RestPositionOnTable.z * UnityEngine.Vector3.forward; }
    }



    private SagoEngine.MeshAnimator m_MeshAnimator;
    private SagoEngine.MeshAnimator m_Sparkle;
}



public class DressupDollStash : UnityEngine.MonoBehaviour
{
    public UnityEngine.Transform Transform {
        get {
            m_Transform = m_Transform ?? GetComponent<UnityEngine.Transform>();
            return m_Transform;
        }
    }

    public DressupDoll Doll {
        get { return GetComponentInChildren<DressupDoll>(); }
    }

    public void RevealDoll ()
    {
        // Doll only sees an active DressupDoll child, so a new random doll is revealed only when
        // none is showing.
        if (!Doll)
            RandomDoll.Reveal();
    }

    private DressupDoll RandomDoll {
        get {
            if (Transform.childCount < 1)
                throw new System.InvalidOperationException(string.Format("Not enough DressupDoll instances in {0}", Transform));

            // Random.Range with int arguments excludes the maximum, so any child index from 0 to
            // childCount-1 can be picked.
            return Transform.GetChild(Random.Range(0, Transform.childCount)).GetComponent<DressupDoll>();
        }
    }

    private UnityEngine.Transform m_Transform;
}



public class DressupItemController : ActivityItemController
{
    public bool ActivityCompleteEnabled { get; private set; }
    public float ActivityCompleteTimestamp { get; private set; }

    public DressupDollStash DollStash {
        get {
            m_DollStash = m_DollStash ?? GetComponentInChildren<DressupDollStash>();
            return m_DollStash;
        }
    }

    public DressupCharacter Guest {
        get {
            // Uses the first active DressupCharacter under "Guests", the one hero activated there,
            // and caches it.
            m_Guest = m_Guest ?? UnityEngine.GameObject.Find("Guests").GetComponentInChildren<DressupCharacter>();
            return m_Guest;
        }
    }

    public DressupCharacter Host {
        get {
            m_Host = m_Host ?? UnityEngine.GameObject.Find("Hosts").GetComponentInChildren<DressupCharacter>();
            return m_Host;
        }
    }

    public DressupPropStash PropStash {
        get {
            m_PropStash = m_PropStash ?? Transform.GetComponentInChildren<DressupPropStash>();
            return m_PropStash;
        }
    }

    /// <summary>
    /// A doll leaving the screen comes back. Any other item leaving it makes room, so the next
    /// props are revealed.
    /// </summary>
    public override void OnItemExitScreen (ActivityItem item)
    {
        if (item is DressupDoll)
            (item as DressupDoll).Reappear();
        else
            RevealNextProps();
    }

    public override void OnItemGrabbed (ActivityItem item)
    {
        // Grabbing anything stops the goodbye countdown; completion is checked again on release or
        // apply.
        CancelActivityComplete();
        base.OnItemGrabbed(item);
    }

    public override void OnItemReleased (ActivityItem item)
    {
        if (item is DressupDoll)
            CheckActivityComplete();

        base.OnItemReleased(item);
    }

    public void OnPropApplied (DressupProp prop)
    {
        UpdateItemTouchPriorities();
        RevealNextProps();
    }

    public void OnPropRevealed (DressupProp prop)
    {
        MoveItemToFront(prop);
        UpdateItemTouchPriorities();
    }

    public void RevealDoll ()
    {
        DollStash.RevealDoll();
    }

    public void RevealNextProps ()
    {
        var didRevealProps = PropStash.RevealNextProps();

        // An empty prop stash is one of the conditions for completion.
        if (!didRevealProps)
            CheckActivityComplete();
    }

    private void Update ()
    {
        UpdateActivityComplete();
    }

    private void UpdateActivityComplete ()
    {
        // The timestamp is reset every frame the button is down, so the delays count from the last
        // touch. Example: released at t=10, the guest's goodbye starts after t=13 and the host's
        // after t=13.5.
        if (UnityEngine.Input.GetMouseButton(0))
        {
            Guest.CancelGoodbye();
            Host.CancelGoodbye();
            ActivityCompleteTimestamp = UnityEngine.Time.time;
        }

        if (ActivityCompleteEnabled)
        {
            var elapsed = UnityEngine.Time.time - ActivityCompleteTimestamp;

            if (elapsed > 3.0f)
                Guest.StartGoodbye();
            if (elapsed > 3.5f)
                Host.StartGoodbye();
        }
    }

    private float BackDepth {
        get { return PropStash.LeftSpot.position.z; }
    }

    protected override void CompactItemDepths ()
    {
        // Each compactable item is placed DepthSpacing below the running back depth. Example: with
        // BackDepth 0 and spacing 0.1, items get z -0.1, then -0.2. Dolls and grabbed items keep
        // their z, but still lower the running depth through the Min.
        var backDepth = BackDepth;

        foreach (var item in AllItemsSortedByDepth)
        {
            if (CanCompactItemDepth(item))
                item.Position += (backDepth - DepthSpacing - item.Position.z) * UnityEngine.Vector3.forward;

            backDepth = UnityEngine.Mathf.Min(item.Position.z, BackDepth);
        }
    }

    private bool CanCompactItemDepth (ActivityItem item)
    {
        return !(item is DressupDoll || item.State is ActivityItem.States.Grabbed);
    }

    private void CancelActivityComplete ()
    {
        Guest.CancelGoodbye();
        Host.CancelGoodbye();
        ActivityCompleteEnabled = false;
    }

    private void CheckActivityComplete ()
    {
        // Completion waits until the doll has left its stash and no props are active. Otherwise
        // the sparkle and the countdown don't start.
        if (DollStash.Doll.State is ActivityItem.States.InStash || PropStash.ActiveProps.Length > 0)
            return;

        DollStash.Doll.Sparkle.Play(0);
        DollStash.Doll.SoundSet.Play("Sparkle");
        ActivityCompleteEnabled = true;
        ActivityCompleteTimestamp = UnityEngine.Time.time;
    }

    private DressupDollStash m_DollStash;
    private DressupPropStash m_PropStash;
    private DressupCharacter m_Guest;
    private DressupCharacter m_Host;
}
