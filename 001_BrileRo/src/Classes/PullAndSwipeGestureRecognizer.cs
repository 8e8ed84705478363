using System;
using System.Collections.Generic;
using Xamarin.Forms;

namespace BrileRo.Classes {
	/// <summary>
	/// This class exists to work around a bug in Xamarin.Forms, described here:
	/// bugzilla.xamarin.com/show_bug.cgi?id=46143#c16
	/// PanGestureRecognizer doesn't send events when a gesture is cancelled. This can result in
	/// subtle bugs where a user performs the gesture in a way that iOS doesn't understand, leaving
	/// the ui in a weird state.
	/// </summary>
	public class PullAndSwipeGestureRecognizer : PanGestureRecognizer {
		/// <summary>Uses Tuples instead of new Class to create a Dictionary in place to hold datetime and object</summary>
		private Dictionary<int, Tuple<DateTime, object>> _currentGestures;
		/// <summary>Whether the timer that cancels silent gestures is running</summary>
		private bool _timerRunning;
		/// <summary>Event that is fired by the interior workings of the overriden Recognizer</summary>
		public event EventHandler<PullAndSwipeEventArgs> PanUpdated;

		/// <summary>
		/// Bindable Property holding the parameter that is passed back with each PullAndSwipeEventArgs
		/// </summary>
		public static readonly BindableProperty CommandParameterProperty =
			BindableProperty.Create(nameof(CommandParameter), typeof(object), typeof(PullAndSwipeGestureRecognizer), null);

		/// <summary>Set/Get the CommandParameter which has the gesture to assess validity and data</summary>
		public object CommandParameter {
			get => GetValue(CommandParameterProperty);
			set => SetValue(CommandParameterProperty, value);
		}

		public PullAndSwipeGestureRecognizer() {
			_currentGestures = new Dictionary<int, Tuple<DateTime, object>>();
			// Listens to the base event. The new PanUpdated declared here hides the base one for
			// subscribers.
			base.PanUpdated += ResetPanGestureRecognizer_PanUpdated;
		}

		/// <summary>
		/// Started by the first update of a gesture; polls every 250 ms and cancels any gesture
		/// silent for over 100 ms. A cancellation is therefore reported roughly 100 to 350 ms after
		/// the last update.
		/// </summary>
		void StartTimer() {
			_timerRunning = true;
			Device.StartTimer(new TimeSpan(0, 0, 0, 0, 250), () => {
				// Keys are collected first because removing from a dictionary during its foreach
				// throws.
				var keysToRemove = new List<int>();

				foreach (var gesture in _currentGestures) {
					var gestureTime = gesture.Value.Item1;
					var gestureObject = gesture.Value.Item2;

					if (gestureTime.AddMilliseconds(100) < DateTime.UtcNow) {
						// The sender is the view from that gesture's last update, and the travel
						// is 0.
						PanUpdated?.Invoke(gestureObject, new PullAndSwipeEventArgs(CommandParameter, GestureStatus.Canceled, gesture.Key));
						keysToRemove.Add(gesture.Key);
					}
				}

				foreach (var key in keysToRemove) {
					if (_currentGestures.ContainsKey(key))
						_currentGestures.Remove(key);
				}

				// The timer stops once no gesture is in progress; the next gesture starts it again.
				_timerRunning = _currentGestures.Count > 0;
				return _timerRunning;
			});
		}

		/// <summary>
		/// Is meant to reset the currentGesture each time the gesture is recognized.  Also checks the status of the gesture to ensure it meets requirements
		/// </summary>
		void ResetPanGestureRecognizer_PanUpdated(object sender, PanUpdatedEventArgs e) {
			//e.GestureId looks like it is the 0th, 1st, 2nd etc identifer
			//of the touches on the screen, as iOS understands them.
			//If you drag one finger, a PanGestureRecognizer might return id 0.
			//If you then drag with another finger, id 1 is returned.
			switch (e.StatusType) {
				case GestureStatus.Started:
				case GestureStatus.Running:
					// Each update refreshes the timestamp, so a pan whose updates arrive within
					// 100 ms is never timed out.
					_currentGestures[e.GestureId] = new Tuple<DateTime, object>(DateTime.UtcNow, sender);
					if (!_timerRunning)
						StartTimer();
					break;

				// A real end removes the entry, so the timer won't report a second cancellation.
				case GestureStatus.Completed:
				case GestureStatus.Canceled:
					if (_currentGestures.ContainsKey(e.GestureId)) {
						_currentGestures.Remove(e.GestureId);
					}
					break;
			}

			// Fire PanUpdated with the new event args.
			PanUpdated?.Invoke(sender, new PullAndSwipeEventArgs(CommandParameter, e));
		}
	}
}
