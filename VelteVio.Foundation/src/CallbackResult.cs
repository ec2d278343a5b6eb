using System;

namespace VelteVio.Foundation {
	/// <summary>
	/// Represents a result of a callback, which may be either a value of a specific type or an exception.
	/// </summary>
	public class CallbackResult<TResult> {
		[System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
		private TResult result;

		[System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
		private Exception exception;

		#region Constructors

		/// <summary>
		/// Initializes a new instance of the <see cref="CallbackResult{TResult}"/> class.
		/// </summary>
		/// <param name="result">Result.</param>
		/// <param name="exception">Exception.</param>
		public CallbackResult(TResult result, Exception exception=null) {
			// When an exception is given it wins and the result is dropped, so Result stays
			// default; a non-null exception marks a failed result.
			if (exception==null)
				Result = result;
			else
				Exception = exception;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="CallbackResult{TResult}"/> class.
		/// </summary>
		/// <param name="exception">Exception.</param>
		public CallbackResult(Exception exception) {
			// Result keeps its default value, so callers should check Exception before reading
			// Result.
			Exception = exception;
		}

		#endregion

		#region Properties

		/// <summary>
		/// Gets the data.
		/// </summary>
		/// <value>The data.</value>
		public TResult Result {
			get { return result; }
			private set { result = value; }
		}

		/// <summary>
		/// Gets the exception.
		/// </summary>
		/// <value>The exception.</value>
		public Exception Exception {
			get { return exception; }
			private set { exception = value; }
		}

		#endregion

		#region Implicit Operator

		/// <summary>
		/// Performs an implicit conversion from data of type TResult to <see cref="CallbackResult{TResult}"/>.
		/// </summary>
		/// <param name="result">The data.</param>
		/// <returns>The result of the operation.</returns>
		public static implicit operator CallbackResult<TResult>(TResult result) {
			// Lets a callback be given a plain value directly. If TResult is Exception itself, the
			// two conversions clash.
			return new CallbackResult<TResult>(result);
		}
		/// <summary>
		/// Performs an implicit conversion from <see cref="System.Exception"/> to <see cref="CallbackResult{TResult}"/>.
		/// </summary>
		/// <param name="exception">The exception.</param>
		/// <returns>The result of the operation.</returns>
		public static implicit operator CallbackResult<TResult>(Exception exception) {
			// Lets a callback be given an exception directly. A null exception gives a result with
			// neither value nor error.
			return new CallbackResult<TResult>(exception);
		}

		#endregion

		#region Overrides

		/// <summary>
		/// Returns a <see cref="System.String"/> that represents the current <see cref="CallbackResult&lt;TResult&gt;"/>.
		/// </summary>
		/// <returns>A <see cref="System.String"/> that represents the current <see cref="CallbackResult&lt;TResult&gt;"/>.</returns>
		public override string ToString() {
			return string.Format("[CallbackResult: Result={0}, Exception={1}]", Result, Exception);
		}

		#endregion
	}
}
