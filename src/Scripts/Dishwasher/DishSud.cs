// DishSud: a sud on a dish (with a Collider2D) that a water drop dissolves a little at a time.
using UnityEngine;

public class DishSud : MonoBehaviour {
    private Renderer m_Renderer;
    private SinkSuds m_SinkSuds;
    private Transform m_Transform;

    public Bounds Bounds {
        get { return Renderer.bounds; }
    }
    public Renderer Renderer {
        get { return m_Renderer = m_Renderer ?? GetComponent<Renderer>(); }
    }
    public float Scale {
        get { return Transform.localScale.x; }
        set { Transform.localScale = value * Vector3.one; }
    }
    public SinkSuds SinkSuds {
        get { return m_SinkSuds = m_SinkSuds ?? FindObjectOfType<SinkSuds>(); }
    }
    public Transform Transform {
        get { return m_Transform = m_Transform ?? GetComponent<Transform>(); }
    }

    // <-- TWEAK
    private float ScalePerDrop {
        get { return 0.1f; }
    }

    /// <summary>
    /// Each drop shrinks the sud by a tenth of unit scale, never below zero, and drips a particle
    /// from the sink suds.
    /// </summary>
    public void Disolve() {
        Scale = Mathf.Max(0f, Scale - ScalePerDrop);
        SinkSuds.DripParticleFromDishSud(this);
        
        // A threshold of half a step rather than zero allows for float rounding. A sud at scale 1
        // is deactivated on the tenth drop, and Dish.IsClean then stops counting it.
        if (Scale < 0.5f * ScalePerDrop) {
            gameObject.SetActive(false);
        }
    }
}
