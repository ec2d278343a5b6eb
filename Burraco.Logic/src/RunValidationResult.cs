namespace Burraco.Logic
{
	/// <summary>
	/// Rappresenta il risultato della validazione di una scala (sequence o run che dir si voglia).
	/// Le caratteristiche "burraco" riguardano lo status di "pulito", di "con asso" e il più complesso,
	/// la collocazione di un Jolly da pinella e non.
	/// </summary>
	public class RunValidationResult
	{
		/// <summary>
		/// A bare validity gives a result that is not clean, has a JollyRank of 0 and does not run
		/// from the ace.
		/// </summary>
		public RunValidationResult(RunValidity validity, bool pulito = false,
			int jollyRank = 0, bool sequenceFromAce = false)
		{
			Result = validity;
			Pulito = pulito;
			JollyRank = jollyRank;
			SequenceFromAce = sequenceFromAce;
		}

		public RunValidity Result { get; private set; }
		public bool Pulito { get; private set; }
		public int JollyRank { get; private set; }
		public bool SequenceFromAce { get; private set; }

		/// <summary>
		/// Only ValidGroup and ValidSequence are true; a null result is false.
		/// </summary>
		public static implicit operator bool(RunValidationResult result)
		{
			return result != null &&
				(result.Result == RunValidity.ValidGroup || result.Result == RunValidity.ValidSequence);
		}

		/// <summary>
		/// Lets a plain RunValidity be returned where a full result is expected.
		/// </summary>
		public static implicit operator RunValidationResult(RunValidity validity)
		{
			return new RunValidationResult(validity);
		}

		public override string ToString()
		{
			return string.Format("[RunValidationResult: Result={0}, Pulito={1}, JollyRank={2}, SequenceFromAce={3}]",
				Result, Pulito, JollyRank, SequenceFromAce);
		}
	}
}
