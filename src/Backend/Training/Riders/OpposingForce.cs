/*
 * Immutable bundle of the gravity, drag and rolling-resistance terms, with Total fixed at
 * construction as their sum.
 */
namespace Sydenor.Backend.Training.Riders
{
	public readonly struct OpposingForce
	{
		public OpposingForce(double gravity, double drag, double rr)
		{
			Gravity = gravity;
			Drag = drag;
			RollingResistance = rr;
			Total = gravity + drag + rr;
		}

		public double Total { get; }
		public double Gravity { get; }
		public double Drag { get; }
		public double RollingResistance { get; }
	}
}
