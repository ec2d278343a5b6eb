/*
 * Defines the EventArgs payloads raised for chat presence, notifications, room and user property
 * changes, connection recovery and broadcasts. Most of them have public setters and are filled in
 * after construction, but ChatOnlineStatusEventArgs fixes its values in the constructor.
 */
namespace VelteVio.Multiplayer
{
	using System;
	using System.Collections.Generic;

	public class ChatOnlineStatusEventArgs : EventArgs
	{
		public ChatOnlineStatusEventArgs(string friend, ChatStatusCode status)
		{
			Friend = friend;
			Status = status;
		}

		public string Friend { get; private set; }
		public ChatStatusCode Status { get; private set; }
	}

	public class NotificationMessageEventArgs : EventArgs
	{
		public NotificationMessageEventArgs()
		{
		}

		public string Sender { get; set; }
		public string Message { get; set; }
	}

	/// <summary>
	/// TRoom lets handlers receive the concrete Room subtype for both the old and new snapshots.
	/// </summary>
	public class RoomPropertiesChangedEventArgs<TRoom> : EventArgs where TRoom : Room
	{
		public RoomPropertiesChangedEventArgs()
		{
		}

		public TRoom OldRoom { get; set; }
		public TRoom NewRoom { get; set; }
		/// <summary>
		/// Holds the changed property names as plain strings, not their values.
		/// </summary>
		public List<string> PropertiesChanged { get; set; }
	}

	public class UserPropertiesChangedEventArgs : EventArgs
	{
		public UserPropertiesChangedEventArgs()
		{
		}

		public User OldUser { get; set; }
		public User NewUser { get; set; }
		public List<string> PropertiesChanged { get; set; }
	}

	public class RecoverStartEventArgs : EventArgs
	{
		public RecoverStartEventArgs()
		{
		}

		/// <summary>
		/// Each Will flag has a matching Did flag on RecoverEndEventArgs, so a planned step can be
		/// compared with its outcome.
		/// </summary>
		public bool WillReconnect { get; set; }
		public bool WillRejoinLobby { get; set; }
		public bool WillRejoinRoom { get; set; }
		public bool AbortRecover { get; set; }
	}

	public class RecoverEndEventArgs : EventArgs
	{
		public RecoverEndEventArgs()
		{
		}

		public bool DidReconnect { get; set; }
		public bool DidRejoinLobby { get; set; }
		public bool DidRejoinRoom { get; set; }
	}

	public class BroadcastEventArgs : EventArgs
	{
		public BroadcastEventArgs()
		{
		}

		public string Sender { get; set; }
		public byte[] Message { get; set; }
	}	
}
