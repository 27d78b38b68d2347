// Dish: a dish covered in DishSud children that rises from the sink when it is activated, is washed clean and is dried.
using UnityEngine;

public class Dish : MonoBehaviour {
    public enum States {
        Rise,
        Dirty,
        Clean,
        Drying,
        Dry
    }

    private Renderer m_Renderer;
    private SinkSuds m_SinkSuds;
    private Transform m_Transform;

    private Dish.States m_State;

    public Bounds Bounds {
        get { return Renderer.bounds; }
    }
    /// <summary>
    /// Counts only active DishSud children, because GetComponentsInChildren skips inactive objects
    /// by default; a sud that Disolve has deactivated therefore stops counting, and the dish is
    /// clean once the last one goes.
    /// </summary>
    public bool IsClean {
        get { return GetComponentsInChildren<DishSud>().Length == 0; }
    }
    public Vector3 Position {
        get { return Transform.position; }
        set { Transform.position = value; }
    }
    public Renderer Renderer {
        get { return m_Renderer = m_Renderer ?? GetComponent<Renderer>(); }
    }
    public SinkSuds SinkSuds {
        get { return m_SinkSuds = m_SinkSuds ?? FindObjectOfType<SinkSuds>(); }
    }
    public Dish.States State {
        get { return m_State; }
        // Setting Drying or Dry hides the renderer; any other state shows it again.
        set {
            m_State = value;
            Renderer.enabled = (value != States.Drying && value != States.Dry);
        }
    }
    public Transform Transform {
        get { return m_Transform = m_Transform ?? GetComponent<Transform>(); }
    }
    public Vector3 WashPosition {
        get;
        private set;
    }
    
    // The water line: the top of the sink's suds.
    private float WaterLine {
        get { return SinkSuds.Bounds.max.y; }
    }

    /// <summary>
    /// The placed position becomes the wash position. The dish then drops so that its top meets the
    /// water line: with its top at 5 and the water line at 2, it moves down by 3.
    /// </summary>
    private void Awake() {
        WashPosition = Position;
        Position = WashPosition + (Bounds.max.y - WaterLine) * Vector3.down;
        State = States.Rise;
    }

    private void Update() {
        if (State == States.Rise) {
            UpdateRise();
        } else if (State == States.Dirty && IsClean) {
            State = States.Clean;
        }
    }

    private void UpdateRise() {
        float lastY = Position.y;
        
        // Closes a tenth of the remaining gap each frame, so the rise slows as it nears the wash
        // position: a gap of 3 becomes 2.7, then 2.43.
        Position += 0.1f * (WashPosition - Position);
        
        // Splashes only on the one frame when the pivot crosses the water line from below.
        if (lastY < WaterLine && Position.y >= WaterLine) {
            SinkSuds.CreateSplashForDish(this);
        }
        
        // A tenth-per-frame approach never quite arrives, so the dish snaps into place once within
        // 0.5 units. It then waits as Dirty until Update sees no active suds.
        if ((WashPosition - Position).magnitude < 0.5f) {
            Position = WashPosition;
            State = States.Dirty;
        }
    }
}
