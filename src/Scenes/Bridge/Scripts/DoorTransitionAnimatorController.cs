
/*
 * Plays door closing and opening mesh animations in a colour chosen from the current host, and
 * reports the end of each to a listener. BeginDoorTransition picks the colour and plays the
 * closing animation, and FinishDoorTransition plays the opening one. Update waits for the last
 * frame, returns to idle, then calls DoorCloseComplete or DoorOpenComplete. Assets are looked up
 * by names built from the colour and the state.
 */
using SagoEngine;

using System.Collections.Generic;
using UnityEngine;

public class DoorTransitionAnimatorController : MonoBehaviour {
    #region Delegate
    public IDoorTransitionListener notificationDelegate;
    #endregion

    #region State Machine
    enum DoorTransitionState {
        idle, door_in, door_out
    }
    #endregion

    DoorTransitionState currentState;

    MeshAnimator ma;
    [SerializeField] MeshAnimationAsset[] doorAnimations;

    Dictionary<string, MeshAnimationAsset> maLookup;

    string doorColor;

    #region MonoBehavior METHODS
    // Start
    void Start() {
        ma = GetComponent<MeshAnimator>();

        maLookup = new Dictionary<string, MeshAnimationAsset>();
        // Asset names must be unique, or Add throws, and they must match the keys built in
        // SwitchState.
        foreach (var a in doorAnimations)
            maLookup.Add(a.name, a);
    }
    #endregion

    static Dictionary<string, string> heroToColor = new Dictionary<string, string>() { { "jack", "pink" }, { "jinja", "purple" }, { "robin", "orange" }, { "rosy", "yellow" }, { "harvey", "teal" } };

    protected SoundSet m_SoundSet;
    public SoundSet SoundSet { get { m_SoundSet = m_SoundSet ? m_SoundSet : GetComponentInChildren<SoundSet>(); return m_SoundSet; } }

    #region Public METHODS
    public void BeginDoorTransition() {
        if (currentState != DoorTransitionState.idle)
            return;

        // Host names not in the table fall back to orange.
        string hostName = HostGuestActivities.hostName.ToLower();
        if(heroToColor.ContainsKey(hostName))
            doorColor = heroToColor[hostName];
        else
            doorColor = "orange";

        SwitchState(DoorTransitionState.door_in);
        this.SoundSet.Play("TransitionIn");
    }

    public void FinishDoorTransition() {
        SwitchState(DoorTransitionState.door_out);
        this.SoundSet.Play("TransitionOut");
    }
    #endregion

    #region Private METHODS
    void SwitchState(DoorTransitionState nextState) {
        if (currentState == nextState)
            return;

        currentState = nextState;

        if (currentState != DoorTransitionState.idle) {
            // The key uses the enum name: purple in door_in gives transition_purple_door_in, and a
            // missing asset makes the lookup throw.
            string animationKey = string.Format("transition_{0}_{1}", doorColor, currentState.ToString());
            ma.Animation = maLookup[animationKey];
            ma.Play(0);
        }
    }
    #endregion

    // Update
    void Update() {
        switch (currentState) {
        case DoorTransitionState.door_in:
            // Uses >= so that overshooting the last frame still ends the stage.
            if (ma.CurrentFrame >= ma.LastFrame) {
                SwitchState(DoorTransitionState.idle);
                notificationDelegate.DoorCloseComplete();
            }
            break;

        case DoorTransitionState.door_out:
            if (ma.CurrentFrame >= ma.LastFrame) {
                SwitchState(DoorTransitionState.idle);
                notificationDelegate.DoorOpenComplete();
            }
            break;

        case DoorTransitionState.idle:
            break;
        }
    }
}
