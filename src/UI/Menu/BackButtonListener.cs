using UnityEngine;

public class BackButtonListener : MonoBehaviour {
    public bool quitOnBack;

    void Update() {
#if !UNITY_IPHONE
        if (Input.GetKeyDown(KeyCode.Escape)) {
            if (quitOnBack) {
                Application.Quit();
            } else {
                var h = GetComponent<HomeButtonBehaviour>();
                h.HomeButton.Action();
            }
        }
#endif
    }
}
