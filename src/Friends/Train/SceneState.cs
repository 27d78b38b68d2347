// The train scene's steps: cars, balls, the timeout and the goodbye.
namespace Friends.Train
{
	/// <summary>
	/// The values pair up: each Running step is followed by its Complete step.
	/// </summary>
	public enum SceneState
	{
		CarsRunning,
		CarsComplete,
		BallsReveal,
		BallsRunning,
		BallsComplete,
		TimeoutRunning,
		TimeoutComplete,
		GoodbyeRunning,
		GoodbyeComplete
	}
}
