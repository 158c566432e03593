/*
 * Pre-draw listener that keeps asking a native list view to scroll a given position to a given top
 * offset until that position is the first visible one. A static slot under a lock tracks one
 * listener at a time, and a new listener removes the previous one from the list view it is given.
 * It gives up after 15 draw passes or on any error.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Android.Widget;
using Android.Views;
using Android.Content;
using telvelio;

namespace telvelio
{
	class PreDraw : Java.Lang.Object, ViewTreeObserver.IOnPreDrawListener
	{
		static object preLock = new object();
		static PreDraw preDraw = null;
		Android.Widget.ListView listView;
		int position;
		int top;
		int tries;

		public PreDraw(Android.Widget.ListView listView, int position, int top)
		{
			lock (preLock)
			{
				if (preDraw != null)
				{
					try
					{
						listView.ViewTreeObserver.RemoveOnPreDrawListener(preDraw);
					}
					catch { }
				}
				preDraw = this;
			}

			this.listView = listView;
			this.position = position;
			this.top = top;

		}

		void Remove()
		{
			try
			{
				lock (preLock)
				{
					listView.ViewTreeObserver.RemoveOnPreDrawListener(this);
					preDraw = null;
				}

			}
			catch { }
		}

		public bool OnPreDraw()
		{
			tries += 1;
			if (tries >= 15)
			{
				Remove();
				return true;
			}
			try
			{
				if (listView.FirstVisiblePosition == position)
				{
					Remove();
					return true;
				}

				try
				{						
					listView.Post(() =>
						{
							try
							{
								listView.SetSelectionFromTop(position, top);
							}
							catch { }
						});
				}
				catch { }

				// Returning false cancels this draw pass, so the frame is skipped until the scroll
				// posted above takes effect.
				return false;
			}
			catch { }

			Remove();
			return true;
		}
	}
}
