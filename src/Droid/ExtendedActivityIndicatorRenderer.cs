/*
 * Android renderer for the extended activity indicator that shows an indeterminate horizontal
 * progress bar instead of the default spinner.
 */
using System;
using Android.Widget;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using ProgressBar = Android.Widget.ProgressBar;

[assembly: ExportRenderer(typeof(telvelio.ExtendedActivityIndicator), typeof(telvelio.Droid.ExtendedActivityIndicatorRenderer))]

namespace telvelio.Droid
{
	public class ExtendedActivityIndicatorRenderer : ActivityIndicatorRenderer
	{
		public ExtendedActivityIndicatorRenderer():base()
		{			
		}

		protected override void OnElementChanged (ElementChangedEventArgs<ActivityIndicator> e)
		{
			// The horizontal bar is installed before the base call, so the base renderer works
			// with this control; it is created only when no native control exists yet.
			if (Control == null)
			{
				ProgressBar bar = new ProgressBar(Context, null, Android.Resource.Attribute.ProgressBarStyleHorizontal) { Indeterminate = true };
				SetNativeControl(bar);
			}
			base.OnElementChanged (e);
		}
	}
}
