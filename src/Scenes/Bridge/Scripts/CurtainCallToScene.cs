/*
 * Runs one persistent curtain transition: the door closes, the current scene is cleared, the next
 * scene loads additively and the door reopens. Awake keeps the first instance across loads,
 * destroys later ones and registers the survivor as the door animator's listener. DrawCurtain
 * starts the sequence, and Update steps through idle, load_in, load_loop and load_out as the door
 * callbacks flip doorClosed and the load completes. Delegates hear about starts and completions,
 * but the list is cleared before each load, so they must add themselves again to hear about later
 * transitions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

using Friends;

public class CurtainCallToScene : MonoBehaviour, IDoorTransitionListener {
    static CurtainCallToScene instance;
    public static CurtainCallToScene Instance { get { return instance; } }

    List<ICurtainCallNotificationDelegate> m_sceneNotificationDelegates;
    public List<ICurtainCallNotificationDelegate> sceneNotificationDelegates {
        get {
            // The list is created on first access, so callers never receive null.
            m_sceneNotificationDelegates = m_sceneNotificationDelegates ?? new List<ICurtainCallNotificationDelegate>();
                return m_sceneNotificationDelegates;
        }
    }

    #region State Machine
    enum CurtainCallState {
        idle, load_in, load_loop, load_out
    }
    #endregion

    CurtainCallState currentState;
    [SerializeField] DoorTransitionAnimatorController doorAnimator;

    string toScene = "WorldScene";
    AsyncOperation loadOp;

    bool doorClosed = false;

    #region MonoBehavior Methods
    // Awake
    void Awake() {
        // A later duplicate destroys itself, so only the first instance survives and keeps its
        // door animator listener.
        if (instance != null) {
            Destroy(gameObject);
        } else {
            instance = this;
            doorAnimator.notificationDelegate = this;
            DontDestroyOnLoad(gameObject);     
        }
    }

    // Start
    void Start() {
        // Loads the bridge when no scene controller is current, then reports an initial transition
        // in to any delegates already added.
        BridgeSceneController.Create();

        NotifyTransitionInStart();
        NotifySceneIn();
    }
    #endregion

    #region Public Methods
    public void DrawCurtain(string nextScene) {
        // Ignored while a transition is under way, so repeated calls cannot restart it.
        if (currentState != CurtainCallState.idle)
            return;

        toScene = nextScene;

        doorAnimator.BeginDoorTransition();
        NotifyTransitionOutStart();
        SwitchState(CurtainCallState.load_in);
    }

    // DELEGATE METHODS
    public void AddDelegate(ICurtainCallNotificationDelegate del) {
        if (!sceneNotificationDelegates.Contains(del)) {
            sceneNotificationDelegates.Add(del);
        }
    }

    public void RemoveDelegate(ICurtainCallNotificationDelegate del) {
        if (!sceneNotificationDelegates.Contains(del))
            return;

        sceneNotificationDelegates.Remove(del);
    }
    #endregion

    #region Delegate Methods
    void NotifyTransitionInStart() {
        foreach (ICurtainCallNotificationDelegate d in sceneNotificationDelegates) {
            // Only delegates that implement the extras interface receive the start notices, while
            // every delegate receives the completion notices.
            var n = d as ICurtainCallExtrasNotificationDelegate;
            if (n != null) {
                n.TransitionInStart();
            }
        }
    }

    void NotifyTransitionOutStart() {
        foreach (ICurtainCallNotificationDelegate d in sceneNotificationDelegates) {
            var n = d as ICurtainCallExtrasNotificationDelegate;
            if (n != null) {
                n.TransitionOutStart();
            }
        }
    }

    void NotifySceneOut() {
        foreach (ICurtainCallNotificationDelegate n in sceneNotificationDelegates) {
            if (n != null) {
                n.TransitionOutComplete();
            }
        }
    }

    void NotifySceneIn() {
        foreach (ICurtainCallNotificationDelegate n in sceneNotificationDelegates) {
            if (n != null) {
                n.TransitionInComplete();
            }
        }
    }
    #endregion

    #region Private Methods
    void SwitchState(CurtainCallState nextState) {
        if (currentState == nextState)
            return;

        currentState = nextState;
    }
    #endregion

    // Update
    void Update() {
        switch (currentState) {
        case CurtainCallState.idle:
            break;
                
        case CurtainCallState.load_in:
            // Waits for the door-close callback. The cleanup spares this object's own root, and
            // the next scene then loads additively.
            if (doorClosed) {
                NotifySceneOut();

                // Clean up everything
                BridgeSceneController.CleanupWorldScene(GetComponent<Transform>());

                // Clean notification delegates
                sceneNotificationDelegates.Clear();

                Resources.UnloadUnusedAssets();

                loadOp = Application.LoadLevelAdditiveAsync(toScene);

                SwitchState(CurtainCallState.load_loop);
            }
            break;

        case CurtainCallState.load_loop:
            // Once the load is done the door reopens, and load_out waits for DoorOpenComplete to
            // clear doorClosed.
            if (loadOp.isDone) {
                doorAnimator.FinishDoorTransition();

                // Notify that we've loaded in a new scene
                NotifyTransitionInStart();

                SwitchState(CurtainCallState.load_out);
            }
            break;

        case CurtainCallState.load_out:
            if (!doorClosed) {
                NotifySceneIn();

                SwitchState(CurtainCallState.idle);
            }
            break;
        }
    }

    #region DoorTransitionAnimationListener
    /// <summary>
    /// Called by the door animator when its closing animation reaches its last frame.
    /// </summary>
    public void DoorCloseComplete() {
        doorClosed = true;
    }

    public void DoorOpenComplete() {
        doorClosed = false;
    }    
    #endregion
}
