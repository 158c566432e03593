/*
 * Android renderer for the extended entry. After the base renderer creates the EditText, it sets
 * the normal text size and default font, replaces the cursor through the editor renderer's helper
 * and makes the background transparent.
 */
using Android.Content;
using Android.Graphics;
using Android.Widget;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: ExportRenderer(typeof(telvelio.ExtendedEntry), typeof(telvelio.Droid.ExtendedEntryRenderer))]

namespace telvelio.Droid
{
	public class ExtendedEntryRenderer : EntryRenderer
	{
		public ExtendedEntryRenderer () : base()
		{
		}

		protected override void OnElementChanged (ElementChangedEventArgs<Entry> e)
		{
			base.OnElementChanged (e);
			if (Control != null)
			{
				Control.TextSize = (float)App.NormalTextSize;
				Control.Typeface = ExtendedLabelRenderer.CacheTypeFace (App.DefaultFont (FontAttributes.None));
				ExtendedEditorRenderer.UpdateCursor (Control);
				try
				{
					Control.Background = null;
					Control.SetBackgroundColor (Android.Graphics.Color.Transparent);
				}
				catch { }
			}
		}
	}
}
