/*
 * A draggable dressup prop that is revealed at a stash spot and attaches to a free socket of a
 * matching kind when it is dropped near one. The socket that holds it is not stored: it is read
 * from the transform parent, which the Socket setter switches between a socket and the stash. Grab
 * detaches the prop, and Release either applies it to the chosen socket or falls back to the base
 * release.
 */
using UnityEngine;

public class DressupProp : ActivityItem
{
    /// <summary>
    /// These are bit flags, so a TypeMask can combine several kinds: a prop with Hair|Head (12)
    /// fits a Head socket (8) but not a Neck socket (16).
    /// </summary>
    public enum Types : int
    {
        Eyes    = 1<<0,
        Face    = 1<<1,
        Hair    = 1<<2,
        Head    = 1<<3,
        Neck    = 1<<4
    }

    public const int      STATE_APPLIED = 3;

    public float          ScaleOnHero;
    public int            TypeMask;

    private SagoEngine.MeshAnimator m_MeshAnimator;
    private DressupPropStash m_Stash;

    /// <summary>
    /// A null socket sends the prop back under the stash. A real socket first moves the prop to the
    /// socket's position and then reparents it.
    /// </summary>
    public DressupPropSocket Socket
    {
        get 
        { 
            return Transform.parent.GetComponent<DressupPropSocket>();
        }
        private set
        { 
            if (value)
            {
                Position = value.Position;
                Transform.parent = value.Transform;
            }
            else
            {
                Transform.parent = DressupItemController.PropStash.Transform;
            }
        }
    }

    public DressupItemController DressupItemController
    {
        get { return (DressupItemController)ItemController; }
    }

    public SagoEngine.MeshAnimator MeshAnimator
    {
        get
        {
            m_MeshAnimator = m_MeshAnimator ?? GetComponent<SagoEngine.MeshAnimator>();
            return m_MeshAnimator;
        }
    }

    public override float RestHeightOnTable
    {
        get
        {
            return DressupItemController.PropStash.LeftSpot.position.y;
        }
    }

    public void Reveal(Vector3 position)
    {
        base.Reveal();
        Transform.parent        = DressupItemController.PropStash.Transform;
        // The y of the given point is dropped and becomes -LocalBounds.min.y, so a bounds minimum
        // of -20 gives y = 20.
        Position                = position.x * Vector3.right + LocalBounds.min.y * Vector3.down + position.z * Vector3.forward;
        DressupItemController.OnPropRevealed(this);

        MeshAnimator.Loop       = -1;

        PlaySound("Reveal", 0.5f);
    }

    protected override void Reset()
    {
        ScaleOnHero       = 1f;
    }

    protected override void Grab(SagoTouch.Touch touch)
    {
        base.Grab(touch);
        RemoveFromSocket();
    }

    protected override void Release()
    {
        var socket     = TestSockets();

        if (socket)
        {
            ApplyToSocket(socket);
        }
        else
        {
            base.Release();
        }
    }

    /// <summary>
    /// Of the sockets that pass TestSocket, this keeps the one with the lowest z; on equal z the
    /// later socket in the list wins. It returns null when none pass.
    /// </summary>
    private DressupPropSocket TestSockets()
    {
        DressupPropSocket result = null;

        foreach (var socket in Sockets)
        {
            if (TestSocket(socket))
            {
                if (!result)
                {
                    result          = socket;
                }
                else
                {
                    result          = result.Position.z < socket.Position.z ? result : socket;
                }
            }
        }

        return result;
    }

    /// <summary>
    /// A socket qualifies only when it is empty, shares at least one bit with TypeMask, and lies
    /// within SocketSnapDistance measured in x and y alone, because the Vector2 cast drops z.
    /// </summary>
    private bool TestSocket(DressupPropSocket socket)
    {
        if (socket.Prop)
        {
            return false;
        }

        if (((int)socket.Type & TypeMask) < 1)
        {
            return false;
        }

        if (((Vector2)(Position - socket.Position)).magnitude > SocketSnapDistance)
        {
            return false;
        }

        return true;
    }

    private void ApplyToSocket(DressupPropSocket socket)
    {
        // Hero sockets are scaled by ScaleOnHero, and all others are kept at one.
        socket.Transform.localScale = (socket.IsHero ?
                                        ScaleOnHero : 
                                        1f) * Vector3.one;
        
        Socket          = socket;
        State           = STATE_APPLIED;
        Touch           = null;
        
        DressupItemController.OnPropApplied(this);
        
        MeshAnimator.Play();
        TriggerBounceScale();
        PlaySound("Apply");
    }

    /// <summary>
    /// Does nothing when the prop is not under a socket. Otherwise it returns the prop to the
    /// stash, resets the socket's scale and stops the mesh animation that ApplyToSocket started.
    /// </summary>
    private void RemoveFromSocket()
    {
        var socket      = Socket;

        if (socket)
        {
            Socket                      = null;
            socket.Transform.localScale = Vector3.one;
            MeshAnimator.Stop();
        }
    }

    private DressupPropSocket[] Sockets
    {
        get { return Transform.root.GetComponentsInChildren<DressupPropSocket>(); }
    }

    private float SocketSnapDistance
    {
        get { return 40f; }
    }
}
