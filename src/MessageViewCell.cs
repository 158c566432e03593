/*
 * Holds the options that shape a MessageView and the list cells that host one. The generic cell
 * ties the hosted view to the cell's lifecycle. On appearing it refreshes the favourite mark, then
 * starts the view and its tap events; on disappearing it stops both. Recycled cells skip these
 * calls. Favourite added and favourite removed events refresh the favourite mark, and mark-as-read
 * events refresh the read state. MessageViewCell builds a new in-cell MessageView on each item
 * change and sizes the cell from that view's calculated height.
 */
using Xamarin.Forms;
using telvelio;
using telvelio.shared.RPC;


namespace telvelio
{
    class MessageViewOptions
    {
        public bool ShortenString;     // only first portion
        public bool InCell;            // are we display in a cell, full cell width?
        public bool MarkAsReadSupport; // support mark as read (when scrolling out at the top)
        public bool ShowTrendBorder;   
        public bool Excerpt;
        public bool ShowButtons = true;
        public bool ShowEnd = true;
        public bool ShowImage = true;
        public bool ShowDate = true;
    }

    abstract class MessageViewCellGeneric<I> : GenericViewCell<I> where I : MessageViewItemGeneric<I>
	{
		protected I messageItem;
		protected MessageView messageView;

        /// <summary>
        /// While true, OnAppearing and OnDisappear leave the hosted view untouched.
        /// </summary>
        protected bool isRecycledCell = false;

        protected MessageViewCellGeneric()
        {
        }

        public MessageView MessageView
        {
            get { return messageView; }
        }

        protected override void OnAppearing()
		{
			base.OnAppearing();
            if (messageItem != null && messageItem.Message != null && !isRecycledCell)
			{
                messageView.UpdateFavourite();
            }
            if(messageView != null && !isRecycledCell)
			{
				messageView.Appearing();
                messageView.EnableTapEvents();
			}
		}

		protected override void OnDisappearing()
		{
			base.OnDisappearing();

			OnDisappear();
		}

        /// <summary>
        /// Does the same stop steps as OnDisappearing and can be called directly; it does nothing
        /// without a view or on a recycled cell.
        /// </summary>
        public void OnDisappear()
        {
            if (messageView != null && !isRecycledCell)
            {
				messageView.Disappearing();
				messageView.DisableTapEvents();
			}
		}

        /// <summary>
        /// Each event type is tested on its own, so one event triggers only the refresh that
        /// matches its type.
        /// </summary>
        protected override void UpdateEventChanged(IUpdateEvent e)
        {
            if(messageView != null)
            {
                FavouriteRemovedEvent feRemoved = e as FavouriteRemovedEvent;
                if(feRemoved != null)
                {
                    messageView.UpdateFavourite();
                }

                FavouriteAddedEvent feAdded = e as FavouriteAddedEvent;
                if (feAdded != null)
                {
                    messageView.UpdateFavourite();
                }

                MarkAsReadEvent mea = e as MarkAsReadEvent;
                if(mea != null)
                {
                    messageView.MarkAsReadChanged();
                }
            }
        }
	}

    class MessageViewCell : MessageViewCellGeneric<MessageViewItem>
	{
        [Xamarin.Forms.Internals.Preserve]
		public MessageViewCell()	{}

        /// <summary>
        /// messageItem is stored before the view is built so that OnAppearing can check the item's
        /// message.
        /// </summary>
        protected override void ItemChanged(MessageViewItem item)
        {
            messageItem = item;

			var options = new MessageViewOptions
			{
				InCell = true,
			};

			messageView = new MessageView(item.Message, item.Ticker, item.Feed, options);
            View = messageView;
            Height = messageView.CalculatedHeight;
        }
    }
}
