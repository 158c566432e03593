using System;
using System.Threading.Tasks;
using telvelio.shared;
using telvelio.shared.RPC;
using telvelio.system;

namespace telvelio
{
	/// <summary>
	/// The ad of the day for the app's region: loaded from the ad data file the resolver names
	/// when the app resumes, shown by the ad rows and opened when tapped.
	/// </summary>
	internal static class AdManager
	{
		private static RPCAdvertisingData current;

		/// <summary>
		/// Loads today's ad; without one (no file, or no answer) no ad is shown.
		/// </summary>
		public static void Resume()
		{
			Task.Run(async () =>
			{
				var region = App.RegionCode();
				var uri = Resolver.Current.ResolveAdUri(region, AdvertisingId.GetCurrentId(region));
				try
				{
					var response = await new Client().Get<RPCAdvertisingDataResponse>(uri).ConfigureAwait(false);
					current = response.HasError() ? null : response.Result;
				}
				catch (Exception ex)
				{
					current = null;
					EH.Handle(ex, typeof(AdManager));
				}
			});
		}

		public static long AdTickerId()
		{
			return current != null ? current.TickerId : 0;
		}

		public static async Task AdTapped()
		{
			var ad = current;
			if (ad == null)
				return;
			if (ad.ActionType == AdvertisingActionType.Ticker)
				AdTickerTapped();
			else if (ad.ActionType == AdvertisingActionType.Message)
				await App.Instance.CurrentPage.Navigation.PushAsync(new MessagePage(ad.MessageId, 0, 0, ad.TickerId));
			else if (!string.IsNullOrEmpty(ad.LinkAndroid ?? ad.Link))
				App.OpenUrl(new Uri(ad.LinkAndroid ?? ad.Link));
		}

		public static void AdTickerTapped()
		{
			if (AdTickerId() > 0)
				TickerManager.OpenTickerPage(AdTickerId(), -1).FireAndForget();
		}
	}
}
