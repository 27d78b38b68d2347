using UnityEngine;

using CalterelEngine;

public class DishWasherDryDish : MonoBehaviour {
    private CalterelEngine.MeshAnimator m_Master;
    private CalterelEngine.MeshAnimator m_Slave;
    private Renderer m_SlaveRenderer;

    public CalterelEngine.MeshAnimator Master {
        get { return m_Master = m_Master ?? GetComponent<CalterelEngine.MeshAnimator>(); }
    }
    
    public CalterelEngine.MeshAnimator Slave {
        get { return m_Slave = m_Slave ?? GetComponent<Transform>().Find("Slave").GetComponent<CalterelEngine.MeshAnimator>(); }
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
