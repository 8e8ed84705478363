/*
 * Resolves the platform INotifierService once through the Xamarin.Forms DependencyService and
 * exposes it statically. Access throws NotImplementedException when nothing was resolved.
 */
using BrileRo.Interfaces;
using System;
using Xamarin.Forms;

namespace BrileRo.Classes {
	public class Notifier {
		/// <summary>
		/// Resolved only once, during type initialization, so a null result is never retried.
		/// </summary>
		static readonly INotifierService _notifier = DependencyService.Get<INotifierService>();

		public static INotifierService Current {
			get => _notifier ?? throw NotImplementedInReferenceAssembly();
		}

		internal static Exception NotImplementedInReferenceAssembly() {
			return new NotImplementedException();
		}

		public Notifier() {
		}
	}
}
