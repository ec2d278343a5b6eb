/*
 * Wraps a single value as EventArgs. Implicit conversions in both directions let a raw value be
 * raised directly and let handlers read it back without touching Value.
 */
namespace VelteVio.Multiplayer
{
	using System;

	public class SingleEventArgs<T> : EventArgs
	{
		public SingleEventArgs()
		{
		}

		public T Value { get; set; }

		public static implicit operator SingleEventArgs<T>(T value)
		{
			return new SingleEventArgs<T>() { Value = value };
		}

		public static implicit operator T(SingleEventArgs<T> ea)
		{
			return ea.Value;
		}

        public override string ToString()
        {
            return string.Format("[SingleEventArgs: Value={0}]", Value);
        }
	}

}
