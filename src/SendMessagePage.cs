/*
 * Builds a form page for posting a message with a title, text, optional link, optional uploaded
 * image and image credits to a chosen ticker and feed. The constructor lays out the sections and
 * wires the handlers: tapping the image area opens a picker, fetches an upload token and uploads
 * the picture, keeping the returned media in the image field. Send checks the form through
 * CanSend, posts the request while the page is locked, and on success closes the page and stores
 * the ticker and feed ids as defaults for next time. The uploading and sending flags stop uploads
 * and sends from overlapping.
 */
using System;
using System.IO;
using System.Linq;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms;
using telvelio.system;
using telvelio.shared.RPC;

namespace telvelio
{	
	// -----------------------------------------------------------
	partial class SendMessagePage : StackPage
	{
		/// <summary>
		/// Tickers offered in the ticker picker, kept as passed in by the caller.
		/// </summary>
		private List<RPCTickerEx>	tickerList;

		private ExtendedPicker		tickerPicker;
		private ExtendedPicker		feedPicker;
		private ExtendedEntry		title;
		private ExtendedEditor		message;
		private ExtendedEntry		url;
		private ExtendedEntry		imageCp;
		/// <summary>
		/// Media returned by the last successful upload; null when nothing was uploaded or the
		/// picture was removed, and sent as the post's image either way.
		/// </summary>
		private RPCMedia			image;
		private bool				uploading = false;
		private bool				sending = false;
		/// <summary>
		/// Feed id stored by an earlier successful Send, or 0 when none was stored.
		/// </summary>
		private long				savedFeedSelection;
		/// <summary>
		/// Same instance as message; InitalizeDone focuses it.
		/// </summary>
		private ExtendedEditor		editor;

		// -----------------------------------------------------------
		public SendMessagePage(List<RPCTickerEx> tickerList) : base("SendMessagePage", true)
		{
			this.tickerList = tickerList;

			string sendIcon=null;
			string sendText=T("Views.Send");
			if (Device.OS == TargetPlatform.Windows) {
				sendIcon="icons/ic_white_arrow.png";
			}

			var send=new ToolbarItem(sendText, sendIcon, async () => {
				await Send();
			});

			// Stays disabled until the message editor holds non-whitespace text.
			send.IsEnabled=false;
			ToolbarItems.Add(send);

			AddSpacer(App.SpacerHeight);
			StackPage.Section section=AddSection("TickerSection");
			feedPicker=new ExtendedPicker();
			var dict=new Dictionary<string, string>();

			// Keys are ticker ids as strings, which Send and CanSend later parse back to long; a
			// duplicate ticker id makes Dictionary.Add throw.
			foreach (var t in tickerList) {
				dict.Add(t.TickerId.ToString(), t.Name);
			}

			// Read before the ticker is chosen below: TickerChanged fills the feed picker and
			// preselects this last feed.
			savedFeedSelection=App.Instance.GetProp<long>("POSTFEEDID", 0);
			tickerPicker=new ExtendedPicker(dict);
			// Attached before the initial selection is made below, so that selection goes through
			// TickerChanged.
			tickerPicker.SelectedIndexChanged += TickerChanged;

			// Restores the last ticker; an id of 0, or one SetSelection cannot find (say 42 when
			// no ticker 42 is listed), falls back to the first ticker.
			long id=App.Instance.GetProp<long>("POSTTICKERID", 0);

			if (id > 0) {
				if (!tickerPicker.SetSelection(id.ToString())) {
					tickerPicker.SelectedIndex=0;
				}
			}
			else {
				tickerPicker.SelectedIndex=0;
			}

			AddView(tickerPicker);	
			AddRuler();
			AddSpacer(App.SpacerHeight);
			AddView(feedPicker);
			AddRuler();
			EndSection(section, false);
			
			//---
			section=AddSection("MessageSection");
			title=new ExtendedEntry();
			title.Placeholder=T("Views.Title");
			AddView(title);
			AddRuler();
			AddSpacer(App.SpacerHeight);
			// Text changes only toggle the toolbar item; full validation still happens in CanSend.
			editor = message = new ExtendedEditor();
			message.HeightRequest=150;
			message.TextChanged += (sender, e) => 
			{
				send.IsEnabled=!string.IsNullOrWhiteSpace(editor.Text);
			};

			AddView(editor);
			AddRuler();
			AddSpacer(App.SpacerHeight);
			url=new ExtendedEntry();
			url.Placeholder=T("Views.Url");
			AddSpacer(App.SpacerHeight);
			AddView(url);
			AddRuler();
			EndSection(section, false);
			
			//--
			section=AddSection("ImageSection");
			var absolute=new AbsoluteLayout();
			// Image area height follows screen width, e.g. 360 wide gives 108.
			absolute.HeightRequest=(App.ScreenWidth * 0.3);

			var imageOverlay=new BoxView {
				Color=Theme.BaseColor.MultiplyAlpha(0.3)
			};

			AbsoluteLayout.SetLayoutBounds(imageOverlay, new Rectangle(0, 0, 1, 1));
			AbsoluteLayout.SetLayoutFlags(imageOverlay, AbsoluteLayoutFlags.All);
			
			var uploadIndicator=new ActivityIndicator {
				Color=Theme.BaseColor,
				IsRunning=true,
			};

			AbsoluteLayout.SetLayoutBounds(uploadIndicator, new Rectangle(0.5, 0.5, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
			AbsoluteLayout.SetLayoutFlags(uploadIndicator, AbsoluteLayoutFlags.PositionProportional);
						
			var camera = new ExtendedImage {
				WidthRequest=50, 
				HeightRequest=50,
				Source=ImageSource.FromFile("icons/ic_camera.png")
			};

			AbsoluteLayout.SetLayoutBounds (camera, new Rectangle(0.5, 0.5, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
			AbsoluteLayout.SetLayoutFlags (camera, AbsoluteLayoutFlags.PositionProportional);

			absolute.Children.Add(camera);

			var remove=new ExtendedImage	{
				WidthRequest=30, 
				HeightRequest=30,
				BackgroundColor=Theme.BaseColor,
				Source=ImageSource.FromFile ("icons/ic_close.png")
			};

			AbsoluteLayout.SetLayoutBounds (remove, new Rectangle (1, 0, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
			AbsoluteLayout.SetLayoutFlags (remove, AbsoluteLayoutFlags.PositionProportional);

			// This local shadows the image field, so the field is reached as this.image in the
			// handlers below.
			var image=new ExtendedImage {
				Aspect=Aspect.AspectFill,
				Source=ImageSource.FromFile("Transparent.png")
			};

			var imageTap=new TapGestureRecognizer();
			imageTap.Tapped += (sender, e) => {
				// Ignores taps while an upload is running, so only one upload runs at a time.
				if (uploading) {
					return;
				}

				App.OpenImagePicker(async (imageInfo) => {
					uploading=true;
					image.Source=new ExtendedFileImageSource {
						File=imageInfo.Path
					};

					// Overlay and spinner cover the preview until the upload finishes.
					absolute.Children.Add(imageOverlay);
					absolute.Children.Add(uploadIndicator);

					var user=CoreInfo.GetUser();
					var session=CoreInfo.GetUserSession();
					long tickId=long.Parse(tickerPicker.GetSelection());
					
					// With no feed selected nothing is uploaded; the picked file stays as preview
					// and the field keeps its previous value.
					if (feedPicker.GetSelection() != null) {
						var tokenRequest=new RPCUploadTokenRequest {
							UserId=user.UserId,
							TickerId=tickId,
							Session=session
						};

						// A token is fetched first; without TokenData the upload is reported as
						// failed.
						var tokenResponse=await PostEncrypted<RPCUploadTokenResponse>(tokenRequest);

						var tokenData=tokenResponse.TokenData;
						RPCUploadImageResponse uploadImageResult=null;

						if (tokenData != null) {
							var imageRequest=new RPCUploadImageRequest {
								TokenData=tokenData,
								Options=GetImageOptions(),
								TargetType=RPCMediaType.JPG,
								TargetOptions=RPCMediaOptions.SMALLPREVIEW
							};

							var fileInfo=new RPCFileInfo {
								LocalFile=imageInfo.Path,
								FileName=Path.GetFileName(imageInfo.Path),
							};

							imageRequest.AddFileInfo(fileInfo);

							// Loops only to follow cluster redirects: an inactive cluster with a
							// next id other than RPCMedia.InvalidClusterId switches the media cluster
							// and retries; every other outcome leaves through the break below.
							while (true) {
								uploadImageResult=await Post<RPCUploadImageResponse>(imageRequest, false, true);

								if (!uploadImageResult.ClusterActive) {
									var nextId=uploadImageResult.NextClusterId;

									// RPCMedia.InvalidClusterId marks that no other cluster is available, so
									// uploads are reported as disabled.
									if (nextId != RPCMedia.InvalidClusterId) {		// just retry with new id
										Resolver.Current.MediaCluserId=nextId;
										continue;
									}
									else {
										Alert("MediaUploadDisabled");
										image.Source=ImageSource.FromFile("Transparent.png");
									}
								}
								else if (!uploadImageResult.HasResult()) {
									Alert("MediaUploadFailed");
									image.Source=ImageSource.FromFile("Transparent.png");
								}
								else {
									// Only on this path is the field set and the remove button
									// shown.
									this.image=uploadImageResult.Result;
									absolute.Children.Add(remove);
								}

								break;
							}
						}
						else {
							Alert("MediaUploadFailed");
							image.Source=ImageSource.FromFile("Transparent.png");
						}
					}
					
					// Reached after every outcome above, restoring the image area and allowing the
					// next pick.
					absolute.Children.Remove(imageOverlay);
					absolute.Children.Remove(uploadIndicator);
					uploading=false;

				}, GetImageOptions());
			};

			image.GestureRecognizers.Add(imageTap);
			AbsoluteLayout.SetLayoutBounds(image, new Rectangle(0, 0, 1, 1));
			AbsoluteLayout.SetLayoutFlags(image, AbsoluteLayoutFlags.All);
			absolute.Children.Add(image);
						
		    var removeImage=new TapGestureRecognizer();
		    removeImage.Tapped += (sender, e) => {
				// Clearing the field means Send posts no image; the preview is reset to the
				// transparent placeholder.
				this.image=null;
				absolute.Children.Remove(remove);
				image.Source=ImageSource.FromFile("Transparent.png");
			};
			
			remove.GestureRecognizers.Add(removeImage);
			AddView(absolute);
			AddRuler();
			
			AddSpacer(App.SpacerHeight);
			imageCp=new ExtendedEntry();
			imageCp.Placeholder=T("Views.Credits");
			AddView(imageCp);
			AddRuler();
			EndSection(section, false);

			//--
			AddSubmitButton("Send", (Func<Task>)Send);
		}

		// -----------------------------------------------------------
		private Task Send(object data)
		{
			// Adapter for callers that pass an argument; the argument is ignored.
			return Send();
		}
		
		// -----------------------------------------------------------
		private async Task Send()
		{
			// Alerts the user about the first failed check.
			if (!CanSend(true)) {
				return;
			}

			// Set only after the checks; CanSend refuses while it is set, so a second tap during
			// the post does nothing.
			sending=true;

			var user=CoreInfo.GetUser();
			var session=CoreInfo.GetUserSession();
			long tickerId=long.Parse(tickerPicker.GetSelection());
			// CanSend has already confirmed both selections parse as long.
			long feedId=long.Parse(feedPicker.GetSelection());

			var request=new RPCFeedPostMessageRequest {
				UserId=user.UserId,
				Session=session,
				TickerId=tickerId,
				FeedId=feedId
			};

			request.Title=title.Text;
			request.Message=message.Text;
			request.Url=url.Text;
			request.ImageCopyright=imageCp.Text;
			request.Image=image;
			// The page stays locked only for the duration of the post.
			LockPage();
			var result=await Post<RPCFeedPostMessageResponse>(request);
			UnlockPage();

			// On failure the page stays open with its input and sending is cleared, so the user
			// can send again.
			if (result.Success == true) {
				await Navigation.PopAsync();
				Notification("MessageSent");
				// Stored defaults are read back by the constructor on the next visit.
				App.Instance.SetProp("POSTTICKERID", tickerId);
				App.Instance.SetProp("POSTFEEDID", feedId, true);
			}

			sending=false;
		}

		// -----------------------------------------------------------
		bool CanSend(bool verbose)
		{
			// Checks run in a fixed order: upload, message, URL, ticker, feed, then sending; the
			// first failure decides the alert.
			if (uploading) {
				if (verbose) {
					Alert("Uploading");
				}

				return false;
			}

			if (string.IsNullOrWhiteSpace(message.Text)) {
				if (verbose) {
					Alert("InvalidMessage");
				}

				return false;
			}

			// The URL is optional; only non-blank text is validated.
			if (!String.IsNullOrWhiteSpace(url.Text)) {
				if (!App.CheckUrl(url.Text)) {
					if (verbose) {
						Alert("InvalidUrl");
					}

					return false;
				}
			}

			string selection=tickerPicker.GetSelection();
			long id=0;

			// The parsed value is discarded; this only checks that the selection is numeric, e.g.
			// "abc" fails.
			if (string.IsNullOrWhiteSpace(selection) || !long.TryParse(selection, out id)) {
				if (verbose) {
					Alert("InvalidTicker");
				}

				return false;
			}

			selection=feedPicker.GetSelection();

			if (string.IsNullOrWhiteSpace(selection) || !long.TryParse(selection, out id)) {
				if (verbose) {
					Alert("InvalidFeed");
				}

				return false;
			}

			// Refuses silently, even when verbose, since a send is already running.
			if (sending) {
				return false;
			}

			return true;
		}

		// -----------------------------------------------------------
		ImageOptions GetImageOptions()
		{
			// Used both for the picker and the upload request: JPEG output, at most
			// RPCMedia.MaxImageSize, aspect ratio kept.
			return new ImageOptions {
				AsPNG=false,
				ForceResize=false,
				MaxSize=RPCMedia.MaxImageSize,
				KeepAspect=true,
			};
		}
		
		// -----------------------------------------------------------
		protected override void InitalizeDone()
		{
			base.InitalizeDone();

			// Focus is posted to the main thread after initialisation so the cursor starts in the
			// message editor.
			Device.BeginInvokeOnMainThread(() => {
				if (editor == null) {
					return;
				}

				editor.Focus();
			});
		}
	}
}
