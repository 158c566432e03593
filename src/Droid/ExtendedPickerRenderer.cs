/*
 * Android picker renderer. After the base renderer builds the native text field, it turns off
 * keyboard suggestions, applies the normal text size, default font and theme text color, and
 * clears the background.
 */
using Android.Content;
using Android.Text;
using Android.Widget;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: ExportRenderer(typeof(telvelio.ExtendedPicker), typeof(telvelio.Droid.ExtendedPickerRenderer))]

namespace telvelio.Droid
{
	public class ExtendedPickerRenderer : PickerRenderer
	{
		public ExtendedPickerRenderer() :base()
		{
		}

		protected override void OnElementChanged (ElementChangedEventArgs<Picker> e)
		{
			base.OnElementChanged (e);
			if (Control != null)
			{
				// OR-ing keeps the input type flags that are already set.
				Control.InputType = Control.InputType | InputTypes.TextFlagNoSuggestions;
				Control.TextSize = (float)App.NormalTextSize;
				Control.Typeface = ExtendedLabelRenderer.CacheTypeFace(App.DefaultFont(FontAttributes.None));
                Control.SetTextColor(Theme.TextColor.ToAndroid());
                try
				{
					Control.Background = null;
				}
				catch { }
			}
		}
	}
}
