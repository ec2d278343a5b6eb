/*
 * Reports the outcome of an operation as a success flag and an optional exception, and in the
 * generic form also a result. Implicit conversions let code return a bool, an Exception or a T
 * wherever the event args are expected.
 */
namespace VelteVio.Multiplayer
{
	using System;

	public class OperationEventArgs : EventArgs
	{
		public OperationEventArgs(bool success = true)
		{
			this.Success = success;
		}

		public OperationEventArgs(Exception exception)
		{
			// Passing null counts as success, giving Success true with no Exception.
			this.Success = exception == null;
			this.Exception = exception;
		}

		public bool Success { get; private set; }
		public Exception Exception { get; private set; }

		public static implicit operator OperationEventArgs(bool success)
		{
			return new OperationEventArgs(success);
		}

		public static implicit operator OperationEventArgs(Exception exception)
		{
			return new OperationEventArgs(exception);
		}

        public override string ToString()
        {
            return string.Format("[OperationEventArgs: Success={0}, Exception={1}]", Success, Exception);
        }
	}


	public class OperationEventArgs<T> : OperationEventArgs
	{
		/// <summary>
		/// This constructor always reports success. Failures go through the Exception constructor,
		/// which leaves Result at default(T).
		/// </summary>
		public OperationEventArgs(T result) : base(true)
		{
			this.Result = result;
		}

		public OperationEventArgs(Exception exception) : base(exception) {}

		public T Result { get; private set; }

		public static implicit operator OperationEventArgs<T>(T result)
		{
			return new OperationEventArgs<T>(result);
		}

		public static implicit operator OperationEventArgs<T>(Exception exception)
		{
			return new OperationEventArgs<T>(exception);
		}

        public override string ToString()
        {
            return string.Format("[{1} Result={0}]", Result, base.ToString());
        }
	}
}
