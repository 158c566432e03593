/*
 * Shows one remote image full screen with pan, pinch and mouse-wheel zoom, plus a translucent
 * footer holding a caption, a save icon and a close icon. A transparent overlay is laid over the
 * image to receive the gestures and applies them to the image's translation and scale. The save
 * icon appears only once the source reports loading is done. Leaving the page cancels the source's
 * load.
 */
using System;
using Xamarin.Forms;
using telvelio.shared;

namespace telvelio
{
	class ImagePage : BaseContentPage
	{
		ExtendedUriImageSource source;
		string comment;
		public ImagePage(ExtendedUriImageSource source,string comment) : base("ImagePage")
		{
			NavigationPage.SetHasNavigationBar(this, false);

			// A null source closes the page from the main thread and skips setup, so the source
			// and comment fields stay unset.
			if(source==null)
			{
				Device.BeginInvokeOnMainThread(async () => 
				{ 
					await App.Instance.PopModal(this,1);
				});
				return;
			}

			this.source = source;
			this.comment = comment;
			SetupPage();	
			done = true;
		}

		void SetupPage()
		{
			BackgroundColor = Theme.NavigationColor;

			var layout = Absolute;

			var image = new ExtendedImage() { Aspect = Aspect.AspectFit };
			var overlay = new MrBoxView() { BackgroundColor = Color.Transparent };

			var footerLayout = new Grid()
			{
				HorizontalOptions = LayoutOptions.FillAndExpand,
				ColumnSpacing = 0d,
				Padding = new Thickness(10d, 0d, 0d, 0d),
				HeightRequest = 50,
				BackgroundColor = Color.Black.MultiplyAlpha(0.4d)
			};
			// The caption column takes the remaining width; the save and close icons get 50 units
			// each.
			footerLayout.ColumnDefinitions.Add(new ColumnDefinition() );
			footerLayout.ColumnDefinitions.Add(new ColumnDefinition() { Width =  50});
			footerLayout.ColumnDefinitions.Add(new ColumnDefinition() {Width =  50 });

			var close = new ExtendedImage() { HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.Center };
			close.Source = ImageSource.FromFile("icons/ic_close.png");
			var iconSize = 30;
			close.HeightRequest = iconSize;
			close.WidthRequest = iconSize;
			var tap = new TapGestureRecognizer();
			tap.Command = new Command(async() =>
			{
				await App.Instance.PopModal(this,1);
			});
			close.GestureRecognizers.Add(tap);

			var title = new ExtendedLabel() { HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.Center };
			title.TextColor = Color.White;
			title.Text = comment.ShortenString(80,100);
			title.FontFamily = App.DefaultFont();
			title.FontSize = (int)App.SmallTextSize;

			var save = new ExtendedImage() { HorizontalOptions = LayoutOptions.EndAndExpand, VerticalOptions = LayoutOptions.Center };
			save.Source = ImageSource.FromFile("icons/ic_save.png");
			save.HeightRequest = iconSize;
			save.WidthRequest = iconSize;
			save.IsVisible = false;
			tap = new TapGestureRecognizer();
			tap.Command = new Command(async(obj) =>
			{
				var result = await Confirm("Save");
				if(result)
				{
					try
					{
						// Any exception from reading the stream or saving is caught, and the tap
						// ends without further action.
						var bytes = await source.GetImageStream();
						App.SaveImageToPhotoLibrary(bytes,comment);
					}
					catch
					{
						
					}
				}
			});
			save.GestureRecognizers.Add(tap);

			footerLayout.Children.Add(title,0,0);
			footerLayout.Children.Add(save,1,0);
			footerLayout.Children.Add(close,2,0);

			bool panning = false;
			double tX=0;
			double tY=0;
			overlay.Panning += (sender, e) =>
			{
				// The first Panning event only records the starting translation; later events add
				// the gesture's total distance, multiplied by the current scale, to that base.
				if(!panning)
				{
					panning = true;
					tX = image.TranslationX;
					tY = image.TranslationY;
				}
				else
				{
					image.TranslationX = tX+e.TotalDistance.X*image.Scale;
					image.TranslationY = tY+e.TotalDistance.Y*image.Scale;
				}
			};

			overlay.Panned += (sender, e) =>
			{
				panning = false;
			};

			bool zooming = false;
			double totalScale=0;
			double imageScale=0;
			overlay.Pinching += (sender, e) =>
			{
				if(!zooming)
				{
					zooming = true;
					totalScale = e.TotalScale;
					imageScale = image.Scale;
				}
				else
				{
					// Growth depends on the current scale: at scale 1 with the pinch going from
					// 1.0 to 1.2, diff = 0.2 × 2¹ × 0.5 = 0.2, giving 1.2; the result is clamped
					// to 0.5..3.
					var diff = (e.TotalScale - totalScale)*Math.Pow(2, image.Scale)*0.5;
					var s = imageScale + diff; 
					if(s<0.5)
						s = 0.5;
					else if(s>3)
						s = 3;
					image.Scale = s;
				}
			};
			overlay.Pinched += (sender, e) =>
			{
				zooming = false;
			};

			overlay.MouseWheel=(delta)=>
			{
				// Only the sign of the delta is used: each notch changes the scale by 0.2 within
				// the same 0.5..3 range.
				var diff = delta>0?0.2:-0.2;
				var s = image.Scale + diff ; 
				if(s<0.5)
					s = 0.5;
				else if(s>3)
					s = 3;
				image.Scale = s;
			};

			source.LoadingDone = ()=>
			{
				// The save icon follows the footer's visibility instead of simply becoming true.
				save.IsVisible = footerLayout.IsVisible;
			};

			layout.Children.Add(image);
			// Added after the image so it sits on top and receives the touches.
			layout.Children.Add(overlay);
			AbsoluteLayout.SetLayoutFlags(footerLayout, AbsoluteLayoutFlags.XProportional | AbsoluteLayoutFlags.YProportional | AbsoluteLayoutFlags.WidthProportional);
			// Proportional X, Y and width with bounds (0, 1, 1, auto) pin the footer to the bottom
			// edge at full width.
			AbsoluteLayout.SetLayoutBounds(footerLayout, new Rectangle(0d, 1d, 1d, AbsoluteLayout.AutoSize));
			layout.Children.Add(footerLayout);

			Loading = true;
			// The spinner tracks the image's IsLoading property, so it stops when the image
			// finishes.
			LoadingIndicator.SetBinding(ActivityIndicator.IsRunningProperty, "IsLoading");
			LoadingIndicator.BindingContext = image;

			AbsoluteLayout.SetLayoutFlags(image, AbsoluteLayoutFlags.SizeProportional);
			AbsoluteLayout.SetLayoutBounds(image, new Rectangle(0d, 0d, 1d, 1d));
			AbsoluteLayout.SetLayoutFlags(overlay, AbsoluteLayoutFlags.SizeProportional);
			AbsoluteLayout.SetLayoutBounds(overlay, new Rectangle(0d, 0d, 1d, 1d));
			// The source is assigned last, after the bindings and layout are in place.
			image.Source = source;
		}

		protected override  void OnDisappearing()
		{
			base.OnDisappearing();
			try
			{
				// Any exception from Cancel is caught so that leaving the page still completes.
				source.Cancel();
			}
			catch 
			{
			}
		}

	}

	class MrBoxView : MR.Gestures.BoxView
	{
		/// <summary>
		/// Delegate set by ImagePage; it receives a signed wheel delta.
		/// </summary>
		public Action<int> MouseWheel;
	}
}
