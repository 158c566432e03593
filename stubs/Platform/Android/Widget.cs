// Stands in for Android.Widget of Mono.Android: text views, lists and progress bars as plain objects, and toasts
// (shown through the Launcher).
using System;
using Android.Content;
using Android.Graphics;
using Android.Text;
using Android.Util;
using Android.Views;

namespace Android.Widget
{
	public class TextView : View
	{
#pragma warning disable CS0169
		int mCursorDrawableRes;
#pragma warning restore CS0169

		public TextView(Context context) : base(context)
		{
		}

		public string Text { get; set; }
		public InputTypes InputType { get; set; } = InputTypes.ClassText;
		public float TextSize { get; set; } = 14;
		public Typeface Typeface { get; set; }
		public Color TextColor { get; private set; }

		public Java.Lang.ICharSequence TextFormatted
		{
			get => new SpannableString(Text);
			set => Text = value?.ToString();
		}

		public void SetTextColor(Color color)
		{
			TextColor = color;
		}

		public void SetTypeface(Typeface tf, TypefaceStyle style)
		{
			Typeface = Typeface.Create(tf, style);
		}
	}

	public class EditText : TextView
	{
		public EditText(Context context) : base(context)
		{
		}
	}

	public class ProgressBar : View
	{
		public ProgressBar(Context context, IAttributeSet attrs, int defStyleAttr) : base(context)
		{
		}

		public bool Indeterminate { get; set; }
	}

	public class ListView : ViewGroup
	{
		public ListView(Context context) : base(context)
		{
		}

		public int FirstVisiblePosition { get; private set; }

		public void SetSelectionFromTop(int position, int y)
		{
			FirstVisiblePosition = position;
		}

		/// <summary>
		/// Has the rows rebuilt on the next frame: nothing is drawn here, so whoever shows the rows binds them anew.
		/// </summary>
		public void InvalidateViews()
		{
		}
	}

	public class SearchView : ViewGroup
	{
		public SearchView(Context context) : base(context)
		{
			AddView(new EditText(context));
		}
	}

	public enum ToastLength
	{
		Short = 0,
		Long = 1,
	}

	/// <summary>
	/// A short message; Show hands its text to the Launcher.
	/// </summary>
	public class Toast : Java.Lang.Object
	{
		readonly TextView message;

		Toast(Context context, string text)
		{
			message = new TextView(context) { Id = Android.Resource.Id.Message, Text = text };
			var view = new ViewGroup(context);
			view.AddView(message);
			View = view;
		}

		public View View { get; }

		public static Toast MakeText(Context context, string text, ToastLength duration) => new Toast(context, text);

		public void Show()
		{
			Android.App.Host.Show("toast: " + message.Text);
		}
	}
}
