/*
 * Android renderer for icon labels. It loads the typeface from an asset named after the element's
 * FontFamily plus ".ttf", through the shared typeface cache. The font is applied when the control
 * is created and again when the text color changes.
 */
using Android.Content.Res;
using Android.Graphics;
using Android.Widget;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using System.ComponentModel;
using Android.Graphics.Drawables;
using Android.Content;
using Android.App;

[assembly: ExportRenderer(typeof(telvelio.tfIcon), typeof(telvelio.Droid.tfIconRenderer))]

namespace telvelio.Droid
{
	public class tfIconRenderer : LabelRenderer
	{
		public tfIconRenderer():base()
		{
		}

		protected override void OnElementPropertyChanged (object sender, PropertyChangedEventArgs e)
		{
			base.OnElementPropertyChanged (sender, e);
			// Only text color changes re-apply the font; a change to FontFamily alone does not.
			if (e.PropertyName == Label.TextColorProperty.PropertyName)
			{
				UpdateFont();
			}
		}

		protected override void OnElementChanged (ElementChangedEventArgs<Label> e)
		{
			base.OnElementChanged (e);					
			if (Control != null)
			{
				UpdateFont ();
			}

		}

		private void UpdateFont()
		{
			Typeface font = ExtendedLabelRenderer.CacheTypeFace(this.Element.FontFamily + ".ttf");
			Control.Typeface = font;
		}
	}
}
