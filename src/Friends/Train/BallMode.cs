// Where a ball is drawn: in front of the cars, or behind their front side (inside a car).
namespace Friends.Train
{
	/// <summary>
	/// BallController.UpdateMode maps Front to z -1 and Back to z +1.
	/// </summary>
	public enum BallMode
	{
		Front,
		Back
	}
}
