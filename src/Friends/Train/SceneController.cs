/*
 * Drives the train activity as a state machine that advances once per frame. Cars are revealed and
 * connected one at a time, then three balls appear. Once every remaining ball stays connected past
 * a short timeout, both heroes wave goodbye and a curtain leads to the world scene. Awake gathers
 * the balls, cars, engine, guest and host from the children, and Start reveals the engine and the
 * first car. Update advances State, then UpdateHeroes points both heroes at the item being
 * handled, while item callbacks feed the car reveal sequence and the hero reactions.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace Friends.Train {
    public class SceneController : ActivityItemController {

        // AllBallsAllowedToConnect
        public bool AllBallsAllowedToConnect {
            // Null entries are skipped, so balls destroyed after leaving the screen do not block
            // this check; an empty array yields true.
            get {
                foreach (var ball in Balls)
                    if (ball && !ball.IsAllowedToConnect)
                        return false;
            
                return true;
            }
        }

        // AllBallsConnected
        public bool AllBallsConnected {
            // Skips destroyed balls the same way, so only the balls still present decide
            // completion.
            get {
                foreach (var ball in Balls)
                    if (ball && ball.State != BallState.Connected)
                        return false;

                return true;
            }
        }

        // AllCarsConnected
        public bool AllCarsConnected {
            get {
                // True only when every car is connected; an empty Cars array counts as connected.
                foreach (var car in Cars)
                    if (car.State != CarState.Connected)
                        return false;

                return true;
            }
        }

        // AllCarsRevealed
        public bool AllCarsRevealed {
            // Any car still Hidden means the reveal sequence is unfinished; OnCarConnected uses
            // this to decide whether to reveal another.
            get {
                foreach (var car in Cars)
                    if (car.State == CarState.Hidden)
                        return false;

                return true;
            }
        }

        // AllHeroesCanChangeState
        public bool AllHeroesCanChangeState {
            // Heroes may be re-puppeted only while they are in Goodbye, Idle or Puppet. Any other
            // state makes this false, and UpdateHeroes then leaves both heroes alone for that
            // frame.
            get {
                foreach (var hero in Heroes)
                    switch (hero.State) {
                    case HeroState.Goodbye:
                    case HeroState.Idle:
                    case HeroState.Puppet:
                        break;
            
                    default:
                        return false;
                    }

                return true;
            }
        }

        // AnyItemIsGrabbed
        public bool AnyItemIsGrabbed {
            get {
                foreach (var item in AllItems)
                    if (item.State == ActivityItemState.Grabbed)
                        return true;

                return false;
            }
        }

        // Balls
        public BallController[] Balls { get; protected set; }

        // Cars
        public CarController[] Cars { get; protected set; }

        // Engine
        public EngineController Engine { get; protected set; }

        // Guest
        public HeroController Guest { get; protected set; }

        // Heroes
        public HeroController[] Heroes { get; protected set; }

        // Host
        public HeroController Host { get; protected set; }

        // State
        public SceneState State { get; protected set; }

        // TimeoutDuration
        public float TimeoutDuration { get; set; }

        // TimeoutElapsed
        public float TimeoutElapsed { get; set; }

        //-----------------------------------------------------------------------
        // ActivityBehaviour

        // Awake
        void Awake() {
            // Runs before Start, so Start can rely on Engine, Cars[0], Guest and Host. InitBalls
            // may destroy surplus ball objects here, before any frame runs.
            InitBalls   ();
            InitCars    ();
            InitEngine  ();
            InitHeroes  ();
            InitTimeout ();
        }

        // Start
        void Start() {
            // Starts in CarsRunning. RevealNextCar reveals only the first hidden car, and both
            // heroes are puppeted to Cars[0].
            State = SceneState.CarsRunning;

            Engine.Reveal();
            RevealNextCar();

            Guest.Puppet(Cars[0], false);
            Host.Puppet(Cars[0], false);
        }

        // Update
        void Update() {
            // State flow ////////////////////////////////////////////////////////

            // CarsRunning -> CarsComplete
            if (State == SceneState.CarsRunning) {
                // Each stage below is a separate if, so several transitions can happen in one
                // frame when their conditions already hold. For example, BallsComplete moves
                // straight on to TimeoutRunning in the same Update.
                if (AllCarsConnected) {
                    Host.HighFive();
                    Guest.HighFive();

                    State = SceneState.CarsComplete;
                }
            }

            // CarsComplete -> BallsReveal
            if (State == SceneState.CarsComplete) {
                // Waits until both heroes are Idle again before revealing the balls and aiming
                // them at the middle ball.
                if (Guest.State == HeroState.Idle && Host.State == HeroState.Idle) {
                    RevealAllBalls();

                    Guest.Puppet(Balls[1]);
                    Host.Puppet(Balls[1]);

                    State = SceneState.BallsReveal;
                }
            }

            // BallsReveal -> BallsRunning
            if (State == SceneState.BallsReveal) {
                // The state moves on only when every ball still present reports that it is allowed
                // to connect.
                if (AllBallsAllowedToConnect) {
                    Guest.Ooh();
                    Host.Ooh();

                    State = SceneState.BallsRunning;
                }
            }

            // BallsRunning -> BallsComplete
            if (State == SceneState.BallsRunning) {
                if (CheckBallsComplete()) {
                    TimeoutElapsed = 0f;
                    State = SceneState.BallsComplete;
                }
            }

            // BallsComplete -> TimeoutRunning
            if (State == SceneState.BallsComplete) {
                TimeoutElapsed = 0f;
                State = SceneState.TimeoutRunning;
            }

            // BallsTimeoutRunning -> TimeoutComplete || BallsRunning
            if (State == SceneState.TimeoutRunning) {
                // Time accumulates only while the balls stay complete. A disconnected ball or a
                // held mouse button sends the scene back to BallsRunning, and re-entering through
                // BallsComplete resets the timer. With TimeoutDuration at 2, just over 2 seconds
                // of steady completion are needed.
                TimeoutElapsed = TimeoutElapsed + Time.deltaTime;

                if (!CheckBallsComplete()) {
                    State = SceneState.BallsRunning;
                } else if (CheckTimeoutComplete()) {
                    State = SceneState.TimeoutComplete;
                }
            }

            // BallsTimeoutComplete -> GoodbyeRunning
            if (State == SceneState.TimeoutComplete) {
                Guest.Goodbye();
                // The host's goodbye is invoked by name one second after the guest's, which is why
                // the fallback below cancels that pending call.
                Host.Invoke("Goodbye", 1f);

                State = SceneState.GoodbyeRunning;
            }

            // GoodbyeRunning -> GoodbyeComplete || BallsRunning
            if (State == SceneState.GoodbyeRunning) {
                // During goodbye, CheckBallsComplete skips the hero-state test, so only the balls
                // and the mouse button can send the scene back. Any hero already in Goodbye is
                // then returned to Idle.
                if (!CheckBallsComplete()) {
                    if (Guest.State == HeroState.Goodbye)
                        Guest.Idle();

                    if (Host.State == HeroState.Goodbye)
                        Host.Idle();

                    Host.CancelInvoke("Goodbye");
                    State = SceneState.BallsRunning;
                } else if (Guest.CurrentAnimator == Guest.GoodbyeLoopAnimator &&
                           Host.CurrentAnimator == Host.GoodbyeLoopAnimator) {
                    // The scene ends only when both heroes have reached their goodbye loop
                    // animation, and it uses the first CurtainCallToScene found.
                    FindObjectOfType<CurtainCallToScene>().DrawCurtain("WorldScene");

                    State = SceneState.GoodbyeComplete;
                }
            }

            // Runs every frame after the state step, whatever State is.
            UpdateHeroes();
        }

        /// <summary>
        /// Picks one target for both heroes, in this order of priority: the middle ball during
        /// BallsReveal, then any grabbed ball, then the engine if it is grabbed, then the first car
        /// in array order that is grabbed or revealed. Each branch returns after puppeting, and no
        /// branch acts while AllHeroesCanChangeState is false.
        /// </summary>
        void UpdateHeroes() {
            // Set initial puppet state
            if (State == SceneState.BallsReveal)
                if (AllHeroesCanChangeState) {
                    Guest.Puppet(Balls[1]);
                    Host.Puppet(Balls[1]);

                    return;
                }

            // Ball is grabbed
            foreach (var ball in Balls)
                if (ball.State == BallState.Grabbed)
                    if (AllHeroesCanChangeState) {
                        Guest.Puppet(ball);
                        Host.Puppet(ball);

                        return;
                    }

            // Engine is grabbed
            if (Engine.State == ActivityItemState.Grabbed)
                if (AllHeroesCanChangeState) {
                    Guest.Puppet(Engine);
                    Host.Puppet(Engine);

                    return;
                }

            // Car is grabbed
            foreach (var car in Cars) {
                if (car.State == CarState.Grabbed)
                    if (AllHeroesCanChangeState) {
                        Guest.Puppet(car);
                        Host.Puppet(car);

                        return;
                    }

                if (car.State == CarState.Revealed)
                    if (AllHeroesCanChangeState) {
                        Guest.Puppet(car);
                        Host.Puppet(car);

                        return;
                    }
            }
        }

        //-----------------------------------------------------------------------
        // Delegate

        // Floor
        public override Vector3 Floor(ActivityItem item) {
            // Engines and cars keep their x and z but rest at RestHeightOnTable; every other item
            // uses the base floor.
            if (item is EngineController || item is CarController) {
                var result = item.Position;
                result.y = item.RestHeightOnTable;

                return result;
            }

            return base.Floor(item);
        }

        // OnItemExitScreen
        public override void OnItemExitScreen(ActivityItem item) {
            base.OnItemExitScreen(item);

            // Ball is off screen
            if (item is BallController)
                if (item.State == ActivityItemState.Idle) {
                    Guest.Laugh();
                    Host.Laugh();

                    Destroy(item.gameObject);
                }
        }

        //-----------------------------------------------------------------------
        // Methods

        // RevealAllBalls
        public void RevealAllBalls() {
            // The middle ball appears after 1 second, the left one after 1.15 and the right one
            // after 1.3, so the reveal is staggered.
            const float Duration = 1f;

            Balls[0].PrepareToReveal();
            Balls[0].Invoke("Reveal", Duration + 0.15f);

            Balls[1].PrepareToReveal();
            Balls[1].Invoke("Reveal", Duration);

            Balls[2].PrepareToReveal();
            Balls[2].Invoke("Reveal", Duration + 0.3f);
        }

        // OnBallConnected
        public void OnBallConnected(BallController ball) {
        }

        // OnBallDisconnected
        public void OnBallDisconnected(BallController ball) {
        }

        // OnCarRevealed
        public void OnCarRevealed(CarController car) {
            Guest.Puppet(car);
            Host.Puppet(car);
        }

        // OnCarConnected
        public void OnCarConnected(CarController car) {
            // Each connection reveals the next hidden car, so cars appear one by one until none is
            // hidden.
            if (!AllCarsRevealed)
                RevealNextCar();
        }

        // RevealNextCar
        public void RevealNextCar() {
            // Reveals only the first Hidden car in child order; does nothing when no car is
            // hidden.
            foreach (var car in Cars)
                if (car.State == CarState.Hidden) {
                    car.Reveal();
                    break;
                }
        }

        //-----------------------------------------------------------------------
        // Private

        // CheckBallsComplete
        bool CheckBallsComplete() {
            // Completion requires every remaining ball to be connected and the mouse button to be
            // up. Outside GoodbyeRunning, both heroes must also be Idle or Puppet.
            if (!AllBallsConnected)
                return false;

            // User is playing with a ball, but not snapped
            if (Input.GetMouseButton(0))
                return false;

            // Once Goodbye starts, don't check for heroes
            if (State != SceneState.GoodbyeRunning) {
                if (!IsIdleOrPuppet(Guest) ||
                    !IsIdleOrPuppet(Host)) {
                    return false;
                }
            }

            return true;
        }

        // CheckTimeoutComplete
        bool CheckTimeoutComplete() {
            // Strictly greater: the elapsed time must exceed the duration, not just reach it.
            return TimeoutElapsed > TimeoutDuration;
        }

        // IsIdleOrPuppet
        bool IsIdleOrPuppet(HeroController hero) {
            return hero.State == HeroState.Idle ||
                   hero.State == HeroState.Puppet;
        }

        // InitBalls
        void InitBalls() {
            // Includes inactive children. When more than three balls are found, random ones are
            // destroyed until three remain, and at least three are needed because indices 0 to 2
            // are used below.
            var balls = new List<BallController>(GetComponentsInChildren<BallController>(true));

            // Randomly remove excess balls to meet max balls requirement
            while (balls.Count > 3) {
                int index = UnityEngine.Random.Range(0, balls.Count);
                Destroy(balls[index].gameObject);
                balls.RemoveAt(index);
            }

            // The row takes the first ball's y and z, centred on x = 0: blue one unit left, purple
            // in the centre, red one unit right. For example, a first ball at (2, 1, 0) gives (-1,
            // 1, 0), (0, 1, 0) and (1, 1, 0).
            var position = balls[0].Position;
            position.x = 0f;

            balls[0].Color = BallColor.Blue;
            balls[0].Position = position + Vector3.left;

            balls[1].Color = BallColor.Purple;
            balls[1].Position = position + Vector3.zero;

            balls[2].Color = BallColor.Red;
            balls[2].Position = position + Vector3.right;

            Balls = balls.ToArray();
        }

        // InitCars
        void InitCars() {
            // Child order, inactive cars included, is the order in which RevealNextCar reveals
            // them.
            Cars = GetComponentsInChildren<CarController>(true);
        }

        // InitEngine
        void InitEngine() {
            // Takes the first engine among the children, inactive ones included; Engine stays null
            // if there is none.
            foreach (var engine in GetComponentsInChildren<EngineController>(true)) {
                Engine = engine;
                break;
            }
        }

        // InitHeroes
        void InitHeroes() {
            Heroes = new HeroController[2];
            // Needs child transforms named Guests and Hosts, each holding a HeroController. Heroes
            // and the Guest and Host properties reference the same two objects.
            Heroes[0] = Guest = GetComponent<Transform>().Find("Guests").GetComponentInChildren<HeroController>();
            Heroes[1] = Host = GetComponent<Transform>().Find("Hosts").GetComponentInChildren<HeroController>();
        }

        // InitSparkles
        void InitSparkles() {
        }

        // InitTimeout
        void InitTimeout() {
            // The number of seconds of steady ball completion before goodbye starts, compared
            // against TimeoutElapsed.
            TimeoutDuration = 2f;
        }
    }
}
