using System;
using System.Linq;
using System.Threading.Tasks;

namespace telvelio
{
	/// <summary>
	/// The favourite messages, one row per ticker, newest first; follows favourites added and
	/// removed anywhere in the app.
	/// </summary>
	internal class FavouritesPage : BaseContentPage
	{
		public static FavouritesPage Instance { get; private set; }

		private ListViewLayout<FavouriteListItem, FavouriteListItemViewCell> listViewLayout;
		private CenteredFrame emptyFrame;

		public FavouritesPage() : base("FavouritesPage")
		{
			Instance = this;
			listViewLayout = new ListViewLayout<FavouriteListItem, FavouriteListItemViewCell>(this, Absolute);
			listViewLayout.ListView.IsPullToRefreshEnabled = false;
			// The page stays locked until InitalizeAsync has loaded the favourites.
			LockPage(true);

			PubSub.Subscribe<FavouriteListItemAddedEvent>(this, e => Update(e.ListItem));
			PubSub.Subscribe<FavouriteListItemRemovedEvent>(this, e => Update(e.ListItem));

			done = true;
		}

		public void ScrollToTop()
		{
			listViewLayout.ScrollToTop();
		}

		protected override async Task InitalizeAsync()
		{
			await base.InitalizeAsync();

			var items = await FavouriteManager.LoadFavouriteListItems();
			if (items.Count > 0)
				listViewLayout.Items.AddRange(items, true);
			ShowEmpty();

			UnlockPage();
		}

		/// <summary>
		/// A ticker's row is replaced by its changed item, at the top; a row without messages goes.
		/// </summary>
		private void Update(FavouriteListItem item)
		{
			if (item == null || listViewLayout.Items == null)
				return;
			var index = listViewLayout.Items.ToList().FindIndex(i => i.TickerId == item.TickerId);
			if (index >= 0)
				listViewLayout.Items.RemoveAt(index);
			if (item.MessageCount > 0)
				listViewLayout.Items.Insert(0, item);
			ShowEmpty();
		}

		private void ShowEmpty()
		{
			if (emptyFrame == null)
				emptyFrame = CreateCenteredFrame("Empty");
			emptyFrame.ShowCenteredFrame(listViewLayout.Items.Count == 0);
		}
	}
}
