/*
 * Drives the train scene with drags on the engine, cars and balls, then checks coupling, reveals,
 * loading, the friends' reactions and the goodbye. Positions are read back from the scene on every
 * call and turned into screen points with the main camera, so each drag aims at where the item is
 * now. Couple and Load are one-gesture helpers. CoupleAll couples the three cars with waits that
 * give each next car time to arrive, and LoadAll builds on it, waiting for the balls to run and
 * then putting one into each car. Each test starts the scene fresh, with jack as host and rosy as
 * guest.
 */
using System.IO;
using System.Linq;
using Friends.Example;
using Friends.Train;
using UnityEngine;
using Xunit;

namespace Friends.Tests {
    // Train: 200 pixels a unit; the track at screen y 124, the engine starts at x 512, a car waits at x 96.
    public class TrainTests {
        /// <summary>
        /// The screen y at which cars are grabbed and dragged, just above the track at 124.
        /// </summary>
        const float CarY = 150f;
        readonly StringWriter m_Log = new StringWriter();

        public TrainTests() {
            Host.Start(TrainScene.Name, m_Log, null, "jack", "rosy");
        }

        static Friends.Train.SceneController Scene { get { return Object.FindObjectOfType<Friends.Train.SceneController>(); } }
        static EngineController Engine { get { return Scene.Engine; } }
        /// <summary>
        /// Screen x of the object's world position through the main camera; At returns both x and
        /// y.
        /// </summary>
        static float X(Component c) { return Camera.main.WorldToScreenPoint(c.transform.position).x; }
        static Vector2 At(Component c) { return Camera.main.WorldToScreenPoint(c.transform.position); }
        static bool Playing(Component item, string key) { return item.transform.Find("SoundSet/" + key).GetComponent<AudioSource>().isPlaying; }
        static bool OnTrack(BallController b) { return Mathf.Abs(At(b).y - 164f) < 5f; }    // pulsing on the track, its centre a radius above it
        static bool Sparkling(ItemController item) { return item.Sparkle.Renderer.enabled; }

        // Couple: the waiting car dragged until its front connector passes the train's free one.
        static void Couple(CarController car) {
            // gap is how far the car's front connector lies behind the train's free connector;
            // dragging 30 pixels beyond it carries the front connector past that point.
            float gap = X(Engine.CurrentConnector) - X(car.FrontConnector);
            Host.Drag(X(car), CarY, X(car) + gap + 30f, CarY);
        }

        /// <summary>
        /// The three-second wait before the last car lets the train move over so the third car
        /// comes onto the screen.
        /// </summary>
        static void CoupleAll() {
            Host.Wait(1f);
            Couple(Scene.Cars[0]);
            Host.Wait(1f);
            Couple(Scene.Cars[1]);
            Host.Wait(3f);
            Couple(Scene.Cars[2]);
        }

        // Load: the ball lifted over the car and let go gently.
        static void Load(BallController ball, CarController car) {
            // Drags the ball to 300 pixels up over the car's x and lets go there, then waits one
            // second for it to drop in.
            Host.Drag(At(ball).x, At(ball).y, X(car), 300f);
            Host.Wait(1f);
        }

        static void LoadAll() {
            CoupleAll();
            Host.Wait(4f);
            // Ball i goes to car 2 - i, so the first ball loads the last car coupled.
            for (int i = 0; i < 3; i++) Load(Scene.Balls[i], Scene.Cars[2 - i]);
        }

        // Jobs

        [Fact]
        public void SetUpKeepsThreeBallsRevealsTheEngineThenTheFirstCarAndTheFriendsPuppetIt() {
            Host.Wait(1f);
            Assert.Equal(3, Object.FindObjectsOfType<BallController>().Length);
            Assert.Equal(new[] { BallColor.Blue, BallColor.Purple, BallColor.Red }, Scene.Balls.Select(b => b.Color));
            // Ball positions are in world units, so at 200 pixels a unit the balls sit 200 pixels
            // apart.
            Assert.Equal(new[] { -1f, 0f, 1f }, Scene.Balls.Select(b => b.Position.x));
            Assert.True(Scene.Balls.All(b => b.State == 0));
            Assert.Equal(512f, X(Engine), 1);
            Assert.Equal(CarState.Revealed, Scene.Cars[0].State);
            Assert.Equal(96f, X(Scene.Cars[0]), 1);
            Assert.False(Scene.Cars[1].gameObject.activeSelf);
            // The guest is in Puppet and the host's face tracks the first waiting car.
            Assert.Equal(HeroState.Puppet, Scene.Guest.State);
            Assert.Equal(Scene.Cars[0].transform, Scene.Host.Face.Target);
            Assert.Empty(EngineHost.Exceptions);
        }

        [Fact]
        public void TheDraggedEngineRunsAlongTheTrackAndItsMotorBringsItBackWithTheBrakes() {
            Host.Wait(1f);
            // Grabs the engine at 430,200 and pulls it to 1020,260 in one move; the engine follows
            // along the track, so its screen y stays at 124 while its x passes 1090.
            EngineHost.FingerDown(new Vector2(430f, 200f));
            EngineHost.Step();
            EngineHost.FingerMove(new Vector2(1020f, 260f));
            Host.Wait(1f);
            Assert.True(X(Engine) > 1090f);
            Assert.Equal(124f, At(Engine).y, 1);
            // After release, 120 frames are watched for any frame with the ReleaseBrake sound, the
            // Brake sound and the Moving mesh; by the end the engine has settled at x 1024.
            EngineHost.FingerUp();
            bool releaseBrake = false, brake = false, moving = false;
            for (int i = 0; i < 120; i++) {
                EngineHost.Step();
                releaseBrake |= Playing(Engine, "ReleaseBrake");
                brake |= Playing(Engine, "Brake");
                // ?. keeps a frame with no active element from throwing.
                moving |= Engine.GetComponentInChildren<SagoEngine.MeshSet>().ActiveElement?.Key == "Moving";
            }
            Assert.True(releaseBrake && brake && moving);
            Assert.Equal(1024f, X(Engine), 1);
        }

        [Fact]
        public void ACarDraggedToTheEngineCouplesTootsRevealsTheNextAndSparklesAndThenPullsTheTrain() {
            Host.Wait(1f);
            var car = Scene.Cars[0];
            // Coupling shows the engine's Toot, plays Connect on the car, sparkles it, moves the
            // train's free connector to the car's rear and reveals the next car.
            Couple(car);
            Assert.Equal(CarState.Connected, car.State);
            Assert.Equal("Toot", Engine.GetComponentInChildren<SagoEngine.MeshSet>().ActiveElement.Key);
            Assert.True(Playing(car, "Connect"));
            Assert.True(Sparkling(car));
            Assert.Equal(car.RearConnector, Engine.CurrentConnector);
            Assert.Equal(CarState.Revealed, Scene.Cars[1].State);

            Host.Wait(1f);
            float engineX = X(Engine);
            // Dragging the coupled car 100 pixels pulls the engine more than 50 pixels along, and
            // the engine's rear connector stays on the car's front connector to within a pixel.
            Host.Drag(X(car), CarY, X(car) + 100f, CarY);
            Assert.True(X(Engine) > engineX + 50f);
            Assert.Equal(X(Engine.RearConnector), X(car.FrontConnector), 1);
            Assert.Equal(CarState.Connected, car.State);
            Assert.Equal(ActivityItemState.Free, Engine.State);
        }

        [Fact]
        public void WithAllCarsCoupledTheFriendsHighFiveTheBallsComeAndLoadOrFlyOff() {
            CoupleAll();
            // Just after the third coupling both friends high-five; four seconds later the balls
            // are running, free, on the track.
            Host.Wait(0.1f);
            Assert.Equal(HeroState.HighFive, Scene.Host.State);
            Assert.Equal(HeroState.HighFive, Scene.Guest.State);
            Host.Wait(4f);
            Assert.Equal(SceneState.BallsRunning, Scene.State);
            Assert.True(Scene.Balls.All(b => b.State == ActivityItemState.Free && OnTrack(b)));

            var ball = Scene.Balls[0];
            Load(ball, Scene.Cars[2]);
            Assert.Equal(BallState.Connected, ball.State);
            Assert.Equal(ball, Scene.Cars[2].Ball);
            Assert.True(Sparkling(ball));

            ball = Scene.Balls[1];
            // A fast three-step drag toward the upper left flings the ball off. After 0.3 seconds
            // its object has been destroyed, which Unity's overloaded == reports as null, and both
            // friends laugh.
            Host.Drag(At(ball).x, At(ball).y, 0f, 400f, 3);
            Host.Wait(0.3f);
            Assert.True(ball == null);
            Assert.Equal(HeroState.Laugh, Scene.Guest.State);
            Assert.Equal(HeroState.Laugh, Scene.Host.State);
            Assert.Empty(EngineHost.Exceptions);
        }

        [Fact]
        public void AllBallsLoadedAndTwoQuietSecondsTheFriendsSayGoodbyeAndTheCurtainGoesToTheWorld() {
            // Right after the last load the scene counts down. The guest says goodbye within 1.5
            // seconds, the host about a second later, and then the curtain leads to the world.
            LoadAll();
            Assert.Equal(SceneState.TimeoutRunning, Scene.State);
            Host.Wait(1.5f);
            Assert.Equal(HeroState.Goodbye, Scene.Guest.State);
            Assert.NotEqual(HeroState.Goodbye, Scene.Host.State);
            Host.Wait(1f);
            Assert.Equal(HeroState.Goodbye, Scene.Host.State);
            Host.Wait(2f);
            Assert.Contains("load WorldScene", m_Log.ToString());
            Assert.Empty(EngineHost.Exceptions);
        }

        // Rules

        [Fact]
        public void ATouchDuringTheGoodbyeCancelsItAndTheFriendsGoBackToIdle() {
            LoadAll();
            // By 2.5 seconds the goodbye has started.
            Host.Wait(2.5f);
            Assert.Equal(SceneState.GoodbyeRunning, Scene.State);
            // A finger held away from the items for three seconds sends the scene back to
            // BallsRunning and both friends back to Idle. Once the finger lifts, the countdown
            // runs again and reaches the world within five seconds.
            EngineHost.FingerDown(new Vector2(900f, 700f));
            Host.Wait(3f);
            Assert.Equal(SceneState.BallsRunning, Scene.State);
            Assert.Equal(HeroState.Idle, Scene.Guest.State);
            Assert.Equal(HeroState.Idle, Scene.Host.State);
            Assert.DoesNotContain("load WorldScene", m_Log.ToString());
            EngineHost.FingerUp();
            Host.Wait(5f);
            Assert.Contains("load WorldScene", m_Log.ToString());
        }

        [Fact]
        public void TheEngineDraggedOntoTheWaitingCarCouplesItToo() {
            Host.Wait(1f);
            // Grabs the engine at car height and drags it left to x 200, onto the car waiting at
            // 96, which couples the car from the engine's side.
            Host.Drag(X(Engine), CarY, 200f, CarY);
            Assert.Equal(CarState.Connected, Scene.Cars[0].State);
        }

        [Fact]
        public void TheNextCarWaitsOffScreenUntilTheTrainHasMovedOver() {
            Host.Wait(1f);
            Couple(Scene.Cars[0]);
            Host.Wait(1f);
            Couple(Scene.Cars[1]);
            // Right after the second coupling the third car is still left of the screen; three
            // seconds later, with the engine past 650, it has arrived at 96.
            Assert.True(X(Scene.Cars[2]) < 0f);
            Host.Wait(3f);
            Assert.True(X(Engine) > 650f);
            Assert.Equal(96f, X(Scene.Cars[2]), 1);
        }

        [Fact]
        public void ABallLetGoOverALoadedCarFallsBackToTheTrack() {
            CoupleAll();
            Host.Wait(4f);
            Load(Scene.Balls[0], Scene.Cars[2]);
            var ball = Scene.Balls[1];
            // Car 2 already holds a ball, so the second ball is not taken: it stays Free, goes
            // back to the track, and car 1 remains empty.
            Load(ball, Scene.Cars[2]);
            Assert.Equal(ActivityItemState.Free, ball.State);
            Assert.True(OnTrack(ball));
            Assert.Null(Scene.Cars[1].Ball);
        }
    }
}
