/*
 * Keeps a child animator named "Slave" locked to the frame of the animator on the same object. On
 * enable it shows the slave, and every Update it jumps the slave to the master's current frame.
 * DishWasher adds this component to its DryDish animation.
 */
using UnityEngine;


public class DishWasherDryDish : MonoBehaviour {
    private SagoEngine.MeshAnimator m_Master;
    private SagoEngine.MeshAnimator m_Slave;
    private Renderer m_SlaveRenderer;

    public SagoEngine.MeshAnimator Master {
        get { return m_Master = m_Master ?? GetComponent<SagoEngine.MeshAnimator>(); }
    }
    
    public SagoEngine.MeshAnimator Slave {
        get { return m_Slave = m_Slave ?? GetComponent<Transform>().Find("Slave").GetComponent<SagoEngine.MeshAnimator>(); }
    }
    
    public Renderer SlaveRenderer {
        get { return m_SlaveRenderer = m_SlaveRenderer ?? Slave.GetComponent<Renderer>(); }
    }
    
    private void OnEnable() {
        Slave.gameObject.SetActive(true);
        SlaveRenderer.enabled = true;
    }
    
    private void Update() {
        Slave.Jump(Master.CurrentFrame);
    }
}
