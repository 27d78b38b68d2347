/*
 * A point where a dressup prop can attach, tagged with one prop kind and a hero flag. Its occupant
 * is any DressupProp found on it or its children, and Transform is cached on first use.
 */
using UnityEngine;

public class DressupPropSocket : MonoBehaviour
{
    public bool                 IsHero;
    public DressupProp.Types    Type;

    private Transform           m_Transform;

    public Vector3 Position
    {
        get { return Transform.position; }
        set { Transform.position = value; }
    }

    public DressupProp Prop
    {
        get { return GetComponentInChildren<DressupProp>(); }
    }
    
    public Transform Transform
    {
        get
        {
            m_Transform = m_Transform ?? GetComponent<Transform>();
            return m_Transform;
        }
    }
}
