/*
 * Android renderer for the extended editor. After the base renderer builds the native EditText, it
 * applies the app's normal text size and default font, swaps the cursor drawable and clears the
 * background. UpdateCursor is shared with the entry and search bar renderers.
 */
using Android.Graphics;
using Android.Widget;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Android.Graphics.Drawables;
using Android.Content;
using Android.Views;
using Android.Text;
using Android.Runtime;
using Java.Lang.Reflect;

[assembly: ExportRenderer(typeof(telvelio.ExtendedEditor), typeof(telvelio.Droid.ExtendedEditorRenderer))]

namespace telvelio.Droid
{
	public class ExtendedEditorRenderer : EditorRenderer
	{
		public ExtendedEditorRenderer() : base()
		{
		}


		protected override void OnElementChanged (ElementChangedEventArgs<Editor> e)
		{
			base.OnElementChanged (e);
			if (Control != null)
			{
				Control.TextSize = (float)App.NormalTextSize;
				Control.Typeface = ExtendedLabelRenderer.CacheTypeFace(App.DefaultFont(FontAttributes.None));
				UpdateCursor (Control);

				try
				{
					Control.Background = null;
				}
				catch { }
			}
		}

		public static void UpdateCursor(EditText editText)
		{
				try
				{
					// Reflection sets TextView's private cursor drawable resource field. If that
					// fails, the error is ignored and the default cursor remains.
					Field field = Java.Lang.Class.FromType(typeof(TextView)).GetDeclaredField("mCursorDrawableRes");
					field.Accessible = true;
					field.Set(editText, new Java.Lang.Integer(Resource.Drawable.cursor));
				}
				catch { }
		}

	}
}
