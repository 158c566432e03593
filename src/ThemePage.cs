/*
 * Lists four theme colors as buttons in one section. Each button opens a ColorPickerPage seeded
 * with the current value from ThemeManager.Settings and passes a callback that stores the picked
 * color and then awaits ThemeManager.ThemeUpdated.
 */
using System.Threading.Tasks;
using Xamarin.Forms;

namespace telvelio {
	class ThemePage : StackPage {
		public ThemePage () : base ("ThemePage", true) {
			// para
			AddSpacer (App.SpacerHeight);

			// color section
			var colorSection = AddSection ("ColorSection");
			AddTextButton ("TextColor", TextColor);
			AddTextButton ("NavigationColor", NavColor);
			AddTextButton ("BackgroundColor", BgColor);
			AddTextButton ("BackgroundMarkAsReadColor", BgColorRead);

			EndSection (colorSection);
		}

		async Task TextColor () {
			// The setting is written before ThemeUpdated is awaited, so the refresh reads the new
			// color; the other three handlers keep this same order for their own setting.
			await Navigation.PushAsync (new ColorPickerPage (ThemeManager.Settings.TextColor, async (newColor) => {
				ThemeManager.Settings.TextColor = newColor;
				await ThemeManager.ThemeUpdated (true);
			}));
		}

		async Task NavColor () {
			await Navigation.PushAsync (new ColorPickerPage (ThemeManager.Settings.NavigationColor, async (newColor) => {
				ThemeManager.Settings.NavigationColor = newColor;
				await ThemeManager.ThemeUpdated (true);
			}));
		}

		async Task BgColor () {
			await Navigation.PushAsync (new ColorPickerPage (ThemeManager.Settings.BackgroundColor, async (newColor) => {
				ThemeManager.Settings.BackgroundColor = newColor;
				await ThemeManager.ThemeUpdated (true);
			}));
		}

		async Task BgColorRead () {
			await Navigation.PushAsync (new ColorPickerPage (ThemeManager.Settings.BackgroundColorMarkAsRead, async (newColor) => {
				ThemeManager.Settings.BackgroundColorMarkAsRead = newColor;
				await ThemeManager.ThemeUpdated (true);
			}));
		}
	}
}
