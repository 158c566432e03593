/*
 * Payload classes passed as events. Each carries only public fields with defaults such as 0, null
 * or an empty string, so a sender sets just the fields it needs. Some implement IUpdateEvent. The
 * FavouriteListItem events derive from the favourite events, so a type test for the base class
 * also matches them.
 */
using System;

using Xamarin.Forms;

using telvelio.shared.RPC;

namespace telvelio
{
	internal class PushTestEvent
	{
		public PushTestEvent ()
		{
		}
	}

	internal class FavouriteAddedEvent : IUpdateEvent
	{
		public long MessageId = 0;
		public long TickerId = 0;

		public FavouriteAddedEvent ()
		{
		}
	}

	internal class FavouriteListItemAddedEvent : FavouriteAddedEvent
	{
		public FavouriteListItem ListItem = null;

		public FavouriteListItemAddedEvent ()
		{
		}
	}

	internal class FavouriteRemovedEvent : IUpdateEvent
	{
		public long MessageId = 0;
		public long TickerId = 0;

		public FavouriteRemovedEvent ()
		{
		}
	}

	internal class FavouriteListItemRemovedEvent : FavouriteRemovedEvent
	{
		public FavouriteListItem ListItem = null;

		public FavouriteListItemRemovedEvent ()
		{
		}
	}

	internal class ThemeChangedEvent
	{
		public ThemeChangedEvent ()
		{
		}
	}

	internal class MessageDeletedEvent
	{
		public RPCMessage Message = null;

		public MessageDeletedEvent ()
		{
		}
	}

	internal class MarkAsReadEvent : IUpdateEvent
	{
		/// <summary>
		/// -1 is the MessageId value named for marking every message at once.
		/// </summary>
		public const long MarkAllMessageId = -1;
		public long MessageId;
		
		public MarkAsReadEvent()
		{

		}
	}

	internal class CloudSyncUpdatedEvent
	{
		public CloudSyncUpdatedEvent ()
		{
		}
	}

	internal class AndroidNotificationSoundPickedEvent
	{
		/// <summary>
		/// Starts as an empty string rather than null.
		/// </summary>
		public string Uri = string.Empty;

		public AndroidNotificationSoundPickedEvent ()
		{
		}
	}

	internal class PushPageEvent
	{
		public BaseContentPage Page;

		public PushPageEvent()
		{
		}
	}

	internal class AdEvent
	{
		public Color BackgroundColor;

		public byte[] ImageData;

		public int Recurrence;

		public AdEvent()
		{

		}
	}
}
