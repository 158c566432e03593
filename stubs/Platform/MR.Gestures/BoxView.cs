// Stands in for MR.Gestures (gesture views for Xamarin.Forms): the BoxView with pan and pinch events, raised by
// the Launcher in place of a finger.
using System;
using Xamarin.Forms;

namespace MR.Gestures
{
	public class PanEventArgs : EventArgs
	{
		public PanEventArgs(Point totalDistance)
		{
			TotalDistance = totalDistance;
		}

		/// <summary>
		/// How far the finger moved since the gesture began.
		/// </summary>
		public Point TotalDistance { get; }
	}

	public class PinchEventArgs : EventArgs
	{
		public PinchEventArgs(double totalScale)
		{
			TotalScale = totalScale;
		}

		/// <summary>
		/// The scale of the fingers' spread since the gesture began (1 at its start).
		/// </summary>
		public double TotalScale { get; }
	}

	public class BoxView : Xamarin.Forms.BoxView
	{
		public event EventHandler<PanEventArgs> Panning;
		public event EventHandler<PanEventArgs> Panned;
		public event EventHandler<PinchEventArgs> Pinching;
		public event EventHandler<PinchEventArgs> Pinched;

		/// <summary>
		/// A pan gesture: one Panning per step of the finger's way, then Panned.
		/// </summary>
		public void Pan(params Point[] steps)
		{
			foreach (Point step in steps)
				Panning?.Invoke(this, new PanEventArgs(step));
			Panned?.Invoke(this, new PanEventArgs(steps.Length > 0 ? steps[steps.Length - 1] : Point.Zero));
		}

		/// <summary>
		/// A pinch gesture: one Pinching per step of the spread, then Pinched.
		/// </summary>
		public void Pinch(params double[] scales)
		{
			foreach (double scale in scales)
				Pinching?.Invoke(this, new PinchEventArgs(scale));
			Pinched?.Invoke(this, new PinchEventArgs(scales.Length > 0 ? scales[scales.Length - 1] : 1));
		}
	}
}
