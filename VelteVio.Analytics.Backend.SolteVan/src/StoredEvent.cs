/*
 * Two simple records: a stored event pairing an id with its data string, and a batch-send command
 * carrying one data string.
 */
namespace VelteVio.Analytics.Backend.SolteVan
{
	public class StoredEvent
	{
		public StoredEvent (string id, string data)
		{
			Id = id;
			Data = data;
		}

		public string Id { get; private set; }
		public string Data { get; private set; }
	}

	public class SendEventBatchCommand
	{
		/// <summary>
		/// Being internal, only code in this assembly can create commands.
		/// </summary>
		internal SendEventBatchCommand (string data)
		{
			Data = data;
		}

		public string Data { get; private set; }

		public override string ToString ()
		{
			return string.Format ("[SendEventBatch: Data={0}]", Data);
		}
	}
}
