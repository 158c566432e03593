/*
 * Builds an info screen: a logo block is put at the top of the app section, followed by a rate
 * button, three link buttons with colored icons and an About button, all added through StackPage
 * helpers between AddSection and EndSection. Rate hands off to App.RateApp, and About pushes an
 * AboutPage onto the navigation stack.
 */
using System.Threading.Tasks;
using Xamarin.Forms;

namespace telvelio {
	class RatePage : StackPage {
		public RatePage () : base ("RatePage", true) {
			// img
			var img = new ExtendedImage {
				Source = ImageSource.FromFile ("logo.png"),
				HorizontalOptions = LayoutOptions.Center,
				WidthRequest = 220,
				HeightRequest = 70
			};

			// app section
			var appSection = AddSection ("TelvelioSection");
			// Each insert goes to index 0, so these run in reverse of the shown order: the result
			// is spacer, image, spacer, ahead of whatever AddSection already placed in the layout.
			appSection.Layout.Children.Insert (0, new Spacer (15));
			appSection.Layout.Children.Insert (0, img);
			appSection.Layout.Children.Insert (0, new Spacer (15));

			// info section
			AddLabel ("Info");

			var rateButton = AddIconButton ("Rate", Rate);
			rateButton.Icon = "\uf005"; 
			rateButton.IconColor = Color.FromRgb (220, 220, 0);
			rateButton.IconSize = 28;

			var facebookButton = AddLinkButton ("Facebook", "https://app.example/facebook");
			facebookButton.Icon = "\uf230";
			facebookButton.IconColor = Color.FromRgb (59, 89, 152);
			facebookButton.IconSize = 28;

			var twitterButton = AddLinkButton ("Twitter", "https://app.example/twitter");
			twitterButton.Icon = "\uf099";
			twitterButton.IconColor = Color.FromRgb (29, 202, 255);
			twitterButton.IconSize = 28;

			var redditButton = AddLinkButton ("Reddit", "https://app.example/reddit");
			redditButton.Icon = "\uf281";
			redditButton.IconColor = Color.FromRgb (255, 87, 0);
			redditButton.IconSize = 26;

			AddTextButton ("About", About);

			EndSection (appSection);
		}

		async Task About (object data) {
			await Navigation.PushAsync (new AboutPage ());
		}

		async Task Rate () {
			await Task.Delay (0);
			App.RateApp ();
		}
	}
}
