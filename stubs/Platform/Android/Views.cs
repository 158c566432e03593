// Stands in for Android.Views of Mono.Android: views as plain objects (nothing is drawn), the window and the
// view tree observer.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;

namespace Android.Views
{
	public class View : Java.Lang.Object
	{
		public View(Context context)
		{
			Context = context;
		}

		public Context Context { get; }
		public int Id { get; set; }
		public Drawable Background { get; set; }
		/// <summary>
		/// The observer of the window the view is in: the app's one window, so all views share it.
		/// </summary>
		public ViewTreeObserver ViewTreeObserver => window;

		static readonly ViewTreeObserver window = new ViewTreeObserver();

		public void SetBackgroundColor(Color color)
		{
			Background = new ColorDrawable(color);
		}

		/// <summary>
		/// This view or the first of its descendants with that id.
		/// </summary>
		public virtual View FindViewById(int id) => Id == id ? this : null;

		/// <summary>
		/// Runs the action on the main thread.
		/// </summary>
		public bool Post(Action action)
		{
			Looper.MainLooper.Post(action);
			return true;
		}

		/// <summary>
		/// The part of the screen the window shows: all of it below the status bar (24 dp).
		/// </summary>
		public void GetWindowVisibleDisplayFrame(Rect outRect)
		{
			var metrics = Context.Resources.DisplayMetrics;
			outRect.Left = 0;
			outRect.Top = (int)(24 * metrics.Density);
			outRect.Right = metrics.WidthPixels;
			outRect.Bottom = metrics.HeightPixels;
		}
	}

	public class ColorDrawable : Drawable
	{
		public ColorDrawable(Color color)
		{
			Color = color;
		}

		public Color Color { get; }
	}

	public class ViewGroup : View
	{
		readonly List<View> children = new List<View>();

		public ViewGroup(Context context) : base(context)
		{
		}

		public int ChildCount => children.Count;

		public View GetChildAt(int index) => children[index];

		public void AddView(View child) => children.Add(child);

		public override View FindViewById(int id)
		{
			if (Id == id)
				return this;
			foreach (View child in children)
			{
				View found = child.FindViewById(id);
				if (found != null)
					return found;
			}
			return null;
		}
	}

	public sealed class ViewTreeObserver : Java.Lang.Object
	{
		readonly List<IOnPreDrawListener> preDrawListeners = new List<IOnPreDrawListener>();

		public interface IOnPreDrawListener
		{
			bool OnPreDraw();
		}

		public void AddOnPreDrawListener(IOnPreDrawListener listener) => preDrawListeners.Add(listener);

		public void RemoveOnPreDrawListener(IOnPreDrawListener victim) => preDrawListeners.Remove(victim);

		/// <summary>
		/// Tells the listeners that a frame is about to be drawn; true when one of them cancels it.
		/// </summary>
		public bool DispatchOnPreDraw()
		{
			bool cancel = false;
			foreach (IOnPreDrawListener listener in preDrawListeners.ToArray())
				cancel |= !listener.OnPreDraw();
			return cancel;
		}
	}

	public sealed class Window : Java.Lang.Object
	{
		internal Window(Context context)
		{
			DecorView = new ViewGroup(context);
		}

		public View DecorView { get; }
	}
}
