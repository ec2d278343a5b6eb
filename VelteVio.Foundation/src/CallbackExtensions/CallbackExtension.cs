using System;

namespace VelteVio.Foundation.CallbackExtensions {
	/// <summary>
	/// Some useful utilities for <see cref="Callback&lt;T&gt;"/> and its child classes.
	/// </summary>
	public static class CallbackExtension {
		#region Public Methods

		/// <summary>
		/// Invokes if the specified callback is not null.
		/// </summary>
		/// <param name="callback">Callback.</param>
		/// <param name="arg">Argument.</param>
		public static void SafeInvoke<T>(this Callback<T> callback, CallbackResult<T> arg) {
			// Missing callbacks are ignored silently, so callers can pass null for "no listener".
			if (callback!=null)
				callback(arg);
		}

		/// <summary>
		/// Invokes if the specified callback is not null.
		/// </summary>
		/// <param name="callback">Callback.</param>
		/// <param name="arg">Argument.</param>
		public static void SafeInvoke<T>(this Callback<T> callback, T arg) {
			// The value goes through the implicit conversion to CallbackResult, which wraps it as
			// a success.
			if (callback!=null)
				callback(arg);
		}

		/// <summary>
		/// Invokes if the specified callback is not null.
		/// </summary>
		/// <param name="callback">Callback.</param>
		/// <param name="arg">Argument.</param>
		public static void SafeInvoke<T>(this Callback<T> callback, Exception arg) {
			// The exception is wrapped through the implicit conversion, so the listener receives a
			// failed result.
			if (callback!=null)
				callback(arg);
		}

		#endregion
	}
}
