/*
 * Android label renderer that also holds the typeface cache used by the other custom renderers.
 * CacheTypeFace resolves a font name to a Typeface, trying app assets first, then system font
 * families, then a default, and keeps results in a static dictionary under a lock. The renderer
 * re-applies formatted text or the element's font when the element is attached and when its text,
 * text color or font changes.
 */
using System;
using Android.Content.Res;
using Android.Graphics;
using Android.Widget;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using System.ComponentModel;
using Android.Graphics.Drawables;
using Android.Content;
using System.Collections.Generic;

[assembly: ExportRenderer(typeof(telvelio.ExtendedLabel), typeof(telvelio.Droid.ExtendedLabelRenderer))]

namespace telvelio.Droid
{
	public class ExtendedLabelRenderer : LabelRenderer
	{
		public ExtendedLabelRenderer():base()
		{
		}

		public static Typeface CacheTypeFace(string name)
		{
			Typeface typeFace = null;
			// Locking this prevents possible crashes
			lock (typeFaces) {
				TypefaceStyle style = TypefaceStyle.Normal;
				// Names containing "-Regular" or "-Semibold" get a bold style, so "X-Semibold.ttf"
				// is loaded from assets and then wrapped as bold.
				if (name.Contains("-Regular") || name.Contains("-Semibold"))
				{
					style = TypefaceStyle.Bold;
				}
				if (typeFaces.TryGetValue (name, out typeFace)) {
					return typeFace;
				}

				try {
					typeFace = Typeface.CreateFromAsset(Forms.Context.Assets, name);			
					if (style != TypefaceStyle.Normal)
					{
						typeFace = Typeface.Create(typeFace, style);
					}
					typeFaces [name] = typeFace;
				}
				catch {
					try
					{					
						typeFace = Typeface.Create(name, style);
						typeFaces [name] = typeFace;
					}
					catch
					{						
					}
				}
				// Reached when both loaders failed. This fallback is returned but not cached, so
				// the next call tries loading again.
				if (typeFace == null) {
					typeFace = Typeface.Create (Typeface.Default, style);
				}
				return typeFace;
			}
		}

		protected override void OnElementChanged (ElementChangedEventArgs<Label> e)
		{
			base.OnElementChanged (e);
			UpdateText();
		}
		protected override void OnElementPropertyChanged (object sender, PropertyChangedEventArgs e)
		{
			base.OnElementPropertyChanged (sender, e);
			if (e.PropertyName == Label.TextColorProperty.PropertyName)
			{
				UpdateText();
			}
			else if (e.PropertyName == Label.FontProperty.PropertyName)
			{
				UpdateText();
			}
			else if (e.PropertyName == Label.TextProperty.PropertyName || e.PropertyName == Label.FormattedTextProperty.PropertyName)
			{
				UpdateText();
			}		
		}

		private void UpdateText()
		{
			// Only formatted text takes the attributed path; plain text just gets its typeface
			// from the element's font.
			if (Element.FormattedText != null )
			{
				var nativelabel = Control;
				FormattedString str = Element.FormattedText ?? Element.Text;
				nativelabel.TextFormatted = str.ToAttributed(Element.Font, Element.TextColor, nativelabel);
			}
			else
			{				
				UpdateFont ();
			}
		}

		private void UpdateFont()
		{
			Control.Typeface = Element.Font.ToTypeface ();
		}

		private static Dictionary<string, Typeface> typeFaces = new Dictionary<string, Typeface>();
	}
}
