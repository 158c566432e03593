/*
 * Android search bar renderer. It finds the text field inside the native search view and styles it
 * with the theme text color, normal text size, default font and custom cursor, then makes the
 * search view's background transparent.
 */
using System.Collections.Generic;
using Android.Graphics;
using Android.Views;
using Android.Widget;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: ExportRenderer(typeof(telvelio.ExtendedSearchBar), typeof(telvelio.Droid.ExtendenSearchBarRenderer))]

namespace telvelio.Droid
{
	public class ExtendenSearchBarRenderer : SearchBarRenderer
	{
		public ExtendenSearchBarRenderer() : base()
		{
		}

		/// <summary>
		/// Depth-first walk that appends each descendant of type T in child order. A matching view
		/// is not searched further, so matches nested inside it are skipped.
		/// </summary>
		private static void FindView<T>(ViewGroup viewGroup, ref List<T> views)
			where T : Android.Views.View
		{
			for (int index = 0; index < viewGroup.ChildCount; ++index)
			{
				Android.Views.View child = viewGroup.GetChildAt(index);
				if (child is T)
				{
					views.Add((T) child);
				}
				else
				{
					ViewGroup childGroup = child as ViewGroup;
					if (childGroup != null)
						FindView<T>(childGroup, ref views);
				}
			}
		}

		protected override void OnElementChanged (ElementChangedEventArgs<SearchBar> e)
		{
			base.OnElementChanged (e);
			if (Control != null)
			{
				List<EditText> views = new List<EditText>();
				FindView<EditText>(Control, ref views);
				// Only the first EditText found is styled. If there is none, the background is
				// left as it is.
				if (views.Count > 0)
				{
					var editText = views [0];
					editText.SetTextColor(Theme.TextColor.ToAndroid());
					editText.TextSize = (float)App.NormalTextSize;
					editText.Typeface = ExtendedLabelRenderer.CacheTypeFace (App.DefaultFont (FontAttributes.None));
					ExtendedEditorRenderer.UpdateCursor (editText);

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
}
