using System;
using Xamarin.Forms;

namespace BrileRo.Classes {
	/// <summary>
	/// Pan update data carrying the recognizer's CommandParameter. It also carries Canceled events
	/// raised by timeout, which have no travel.
	/// </summary>
	public class PullAndSwipeEventArgs : EventArgs {
		/// <summary>
		/// The id of the original gesture, as determined by iOS.
		/// </summary>
		public int GestureId { get; }

		/// <summary>
		/// The updated status of the gesture.
		/// </summary>
		public GestureStatus StatusType { get; }

		/// <summary>
		/// The total X travel for the gesture, from the start of the gesture.
		/// </summary>
		public double TotalX { get; }

		/// <summary>
		/// The total Y travel for the gesture, from the start of the gesture.
		/// </summary>
		public double TotalY { get; }

		/// <summary>
		/// The parameter that was attached to the gesture
		/// </summary>
		public object Parameter { get; }

		/// <summary>
		/// PullAndSwipeEventArgs is constructed from the parent's parameters, plus the event args from a normal pan gesture.
		/// </summary>
		/// <param name="parameter">The value that was set in PanGestureRecognizer.CommandParameter</param>
		/// <param name="type">The current state of the gesture.</param>
		/// <param name="gestureId">A unique identifier for the gesture.</param>
		/// <param name="totalx">The total distance that the element has moved in the horizontal direction.</param>
		/// <param name="totaly">The total distance that the element has moved in the vertical direction.</param>
		public PullAndSwipeEventArgs(object parameter, GestureStatus type, int gestureId,
			double totalx, double totaly)
			: this(parameter, type, gestureId) {
			// Set after the three-argument constructor has filled status, id and parameter.
			TotalX = totalx;
			TotalY = totaly;
		}

		/// <summary>
		/// PullAndSwipeEventArgs is constructed from the parent's parameters, except the event args from a normal pan gesture are missing.
		/// </summary>
		/// <param name="parameter">The value that was set in PanGestureRecognizer.CommandParameter</param>
		/// <param name="type">The current state of the gesture.</param>
		/// <param name="gestureId">A unique identifier for the gesture.</param>
		public PullAndSwipeEventArgs(object parameter, GestureStatus type, int gestureId) {
			// Built through this constructor alone, TotalX and TotalY stay 0, as in timed-out
			// cancellations.
			StatusType = type;
			GestureId = gestureId;
			Parameter = parameter;
		}

		/// <summary>
		/// PullAndSwipeEventArgs is constructed entirely from a normal pan gesture result.
		/// </summary>
		/// <param name="parameter">The value that was set in PanGestureRecognizer.CommandParameter</param>
		/// <param name="e">A standard PanUpdatedEventArgs</param>
		public PullAndSwipeEventArgs(object parameter, PanUpdatedEventArgs e)
			: this(parameter, e.StatusType, e.GestureId,
				  e.TotalX, e.TotalY) {
		}
	}
}
