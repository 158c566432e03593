/*
 * Base for the app's Xamarin.Forms pages. It makes an AbsoluteLayout the page content and runs the
 * subclass hooks InitalizeAsync, Initalize and InitalizeDone, in that order, on the main thread
 * once a subclass sets done. Text comes from T, which tries a page-scoped key before the global
 * one. The loading indicator and a transparent overlay are shared by Loading, LockPage and
 * UnlockPage. Post checks the request, attaches the page's cancellation token and shows translated
 * errors; OnPopped cancels that token.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using telvelio.shared.RPC;

using Xamarin.Forms;

namespace telvelio {
	abstract class BaseContentPage : ContentPage, IThemeable {
		/// <summary>
		/// When false, OnPopped leaves a disposed token source behind, and Post then falls back to
		/// a default token.
		/// </summary>
		protected bool RenewCancelationToken = false;
		/// <summary>
		/// Number of LockPage calls not yet matched by UnlockPage; the overlay is in the layout
		/// only while this is above zero.
		/// </summary>
		private int lockCounter = 0;
		/// <summary>
		/// The startup loop in the constructor polls this every 100 ms, so subclass setup never
		/// runs until something sets it to true.
		/// </summary>
		protected bool done = false;
		private CancellationTokenSource tokenSource = new CancellationTokenSource();

		/// <summary>
		/// Size from the last OnSizeAllocated call; both stay 0 until the first one.
		/// </summary>
		private double width = 0;
		private double height = 0;
		/// <summary>
		/// Orientation as of the last rotation that was reported; a square size counts as portrait.
		/// </summary>
		private bool landscape;

		public Action<double, double> Rotated;

		protected ExtendedActivityIndicator LoadingIndicator = new ExtendedActivityIndicator();
		private BoxView lockBackground = new BoxView();

		protected bool ShowErrorToasts = true;

		private static EventHandler tf;

		public BaseContentPage(string name) {
			SkipiOSInset = false;

			this.initalized = false;

			this.pageName = name;
			// T adds pageName in front again, so for name "Login" the key "Login.Login.Title" is
			// tried first and "Login.Title" second.
			this.Title = T(name + ".Title");

			this.BackgroundColor = Theme.BackgroundColor;

			this.Absolute = new AbsoluteLayout();

			AbsoluteLayout.SetLayoutFlags(LoadingIndicator, AbsoluteLayoutFlags.PositionProportional);
			AbsoluteLayout.SetLayoutBounds(LoadingIndicator, new Rectangle(0.5, 0.5, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));

			AbsoluteLayout.SetLayoutFlags(lockBackground, AbsoluteLayoutFlags.All);
			AbsoluteLayout.SetLayoutBounds(lockBackground, new Rectangle(0, 0, 1, 1));

			LoadingIndicator.Color = Theme.BaseColor;
			// On Android and iOS the indicator spans the full width at the top; on iOS
			// OnSizeAllocated later moves it again.
			if(Device.OS == TargetPlatform.Android) {
				LoadingIndicator.BackgroundColor = Color.Transparent;
				AbsoluteLayout.SetLayoutFlags(LoadingIndicator, AbsoluteLayoutFlags.WidthProportional);
				AbsoluteLayout.SetLayoutBounds(LoadingIndicator, new Rectangle(0, 0, 1, AbsoluteLayout.AutoSize));
			} else if(Device.OS == TargetPlatform.iOS) {
				AbsoluteLayout.SetLayoutFlags(LoadingIndicator, AbsoluteLayoutFlags.WidthProportional);
				AbsoluteLayout.SetLayoutBounds(LoadingIndicator, new Rectangle(0, -8, 1, AbsoluteLayout.AutoSize));
			}

			lockBackground.Color = Color.Transparent;

			TapGestureRecognizer lockTap = new TapGestureRecognizer();
			// The recognizer makes the overlay take taps while it covers the page; the handler
			// itself does no work.
			lockTap.Tapped += (sender, e) => {
				System.Threading.Tasks.Task.Delay(0).Wait();
			};
			lockBackground.GestureRecognizers.Add(lockTap);

			this.Content = this.Absolute;

			// initalized was set false just above, so this block is always scheduled.
			if(!this.initalized)
				Device.BeginInvokeOnMainThread(async () => {
					while(!this.done)
						await Task.Delay(100);
					// The extra delay runs once after done turns true, before the hooks start.
					await Task.Delay(100);
					await InitalizeAsync();
					this.Initalize();
					this.initalized = true;
					this.InitalizeDone();
				});
		}

		protected string pageName { get; private set; }
		protected AbsoluteLayout Absolute { get; private set; }
		protected bool initalized { get; private set; }

		public bool SkipiOSInset {
			get;
			protected set;
		}

		/// <summary>
		/// Only a setter. Passing false removes the indicator even while LockPage still holds the
		/// page, because both share the same indicator.
		/// </summary>
		protected bool Loading {
			set {
				if (value) {
					LoadingIndicator.IsRunning = true;
					LoadingIndicator.IsEnabled = true;
					LoadingIndicator.IsVisible = true;
					Absolute.Children.Add(LoadingIndicator);
				} else {
					LoadingIndicator.IsRunning = false;
					LoadingIndicator.IsEnabled = false;
					Absolute.Children.Remove(LoadingIndicator);
				}
			}
		}

		/// <summary>
		/// Returns the first ExtendedToolbarItem whose Tag equals tag. Other toolbar items are
		/// skipped, and an empty or null tag never matches.
		/// </summary>
		protected ExtendedToolbarItem GetToolbarItem(string tag) {
			foreach(var child in this.ToolbarItems) {
				if(child is ExtendedToolbarItem) {
					var item = (ExtendedToolbarItem)child;
					if(!string.IsNullOrEmpty(item.Tag) && item.Tag == tag) {
						return item;
					}
				}
			}
			return null;
		}

		protected override void OnSizeAllocated(double width, double height) {
			base.OnSizeAllocated(width, height);

			// On iOS the indicator is placed near the top-right corner with proportional values.
			// For 400x800: x = (1/400)*395 = 0.9875 and y = 5/800 = 0.00625.
			if(width != 0.0 && height != 0.0) {
				if(Device.OS == TargetPlatform.iOS) {
					double px = 1.0 / width;
					double py = 1.0 / height;

					double x = px * (width - 5);
					double y = py * 5;

					AbsoluteLayout.SetLayoutFlags(LoadingIndicator, AbsoluteLayoutFlags.PositionProportional);
					AbsoluteLayout.SetLayoutBounds(LoadingIndicator, new Rectangle(x, y, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
				}
			}
			
			// The first non-zero size only records the orientation. After that, the hooks fire
			// only when the orientation flips. For example, 400x800 then 800x400 fires once, and a
			// later 820x400 returns early.
			if(this.width != width || this.height != height) {
				if(this.width == 0.0f && this.height == 0.0f) {
					landscape = width > height;
					this.width = width;
					this.height = height;
					return;
				}

				this.width = width;
				this.height = height;

				if(landscape && width > height) return;
				if(!landscape && height >= width) return;

				landscape = width > height;

				OnRotated(width, height);
				Rotated?.Invoke(width, height);
			}
		}

		protected virtual void OnRotated(double width, double height) {
		}

		/// <summary>
		/// The catch swallows the exception when the source was already disposed by an earlier pop.
		/// </summary>
		public virtual void OnPopped() {
			try {
				tokenSource.Cancel();
				tokenSource.Dispose();
			} catch {
			}
			if(RenewCancelationToken) {
				tokenSource = new CancellationTokenSource();
			}
		}

		protected CenteredFrame CreateCenteredFrame(string name) {
			// The key passes through T, so pageName ends up in front twice on the first lookup.
			return new CenteredFrame(Absolute, T(pageName + ".Views." + name));
		}

		/// <summary>
		/// Stretches the view over the whole layout, under anything added to Absolute later.
		/// </summary>
		protected void SetRootContent(View view) {
			AbsoluteLayout.SetLayoutFlags(view, AbsoluteLayoutFlags.All);
			AbsoluteLayout.SetLayoutBounds(view, new Rectangle(0.0, 0.0, 1.0, 1.0));
			Absolute.Children.Add(view);
		}

		protected virtual async Task InitalizeAsync() {
			// Default hook. Overrides are awaited by the constructor's startup block before
			// Initalize runs.
			await Task.Delay(10).ConfigureAwait(false);
		}

		protected virtual void Initalize() {
		}

		protected virtual void InitalizeDone() {
		}

		/// <summary>
		/// Only the outermost call adds the overlay, so showIndicator matters only when no lock is
		/// already held.
		/// </summary>
		public void LockPage(bool showIndicator = true) {
			if(lockCounter == 0) {
				Absolute.Children.Add(lockBackground);
				lockBackground.IsEnabled = true;
				lockBackground.Opacity = 1;
				if(showIndicator) {
					Absolute.Children.Add(this.LoadingIndicator);
					this.LoadingIndicator.IsRunning = true;
					this.LoadingIndicator.IsEnabled = true;
				}
			}
			lockCounter++;
		}

		public void UnlockPage() {
			// Clamped at zero, so extra unlock calls do nothing more. At zero it removes the
			// indicator whether or not the lock showed it.
			lockCounter = Math.Max(lockCounter -= 1, 0);

			if(lockCounter == 0) {
				lockBackground.IsEnabled = false;
				Absolute.Children.Remove(lockBackground);
				this.LoadingIndicator.IsRunning = false;
				this.LoadingIndicator.IsEnabled = false;
				Absolute.Children.Remove(this.LoadingIndicator);
			}
		}

		protected string T(string path, params object[] parameters) {
			string text;
			var found = false;
			// Page-scoped key first, for example "Login.Errors.X", then the bare path if that key
			// is not found.
			text = Tr.Get(this.pageName + "." + path, out found, parameters);
			if(!found) {
				text = Tr.Get(path, parameters);
			}
			return text;
		}

		protected T PreviousPage<T>() where T : Page {
			// Returns the page just below this one on the stack. It returns null when the stack
			// has fewer than two pages or that page is not a T.
			if(this.Navigation.NavigationStack.Count < 2) return null;
			var page = this.Navigation.NavigationStack[this.Navigation.NavigationStack.Count - 2];
			return page as T;
		}

		/// <summary>
		/// Completed task that is returned when a wrapped action is refused.
		/// </summary>
		async private Task Void(object data) {
			await Task.Delay(0);
			return;
		}

		protected Func<object, Task> RequiresLogin(Func<object, Task> action) {
			// The user check runs each time the returned delegate is invoked, not when it is
			// wrapped.
			return (object data) => {
				var user = CoreInfo.GetUser();
				if(user == null) {
					Alert("NotLoggedIn");
					return Void(data);
				}
				return action(data);
			};
		}

		protected Func<object, Task> RequiresLogout(Func<object, Task> action) {
			return (object data) => {
				var user = CoreInfo.GetUser();
				if(user != null) {
					Alert("AlreadyLoggedIn");
					return Void(data);
				}
				return action(data);
			};
		}

		public void Notification(string name) {
			var found = false;
			string message;
			// A leading dot selects an absolute key with the dot removed. Otherwise the key is
			// pageName.Notifications.name, then Notifications.name.
			if(name.StartsWith(".")) message = Tr.Get(name.Substring(1), out found); 
			else message = Tr.Get(this.pageName + ".Notifications." + name, out found);
			if(!found) message = Tr.Get("Notifications." + name);
			App.Toast(message);
		}

		public void Alert(string name, string title = null) {
			if(title == null) title = Tr.Get("Common.AppName");
			// Not awaited, so callers continue while the dialog is open.
			AlertAsync(name, title);
		}

		public Task AlertAsync(string name, string title = null) {
			if(title == null) title = Tr.Get("Common.AppName");
			var found = false;
			string message;
			if(name.StartsWith(".")) message = Tr.Get(name.Substring(1), out found);
			else message = Tr.Get(this.pageName + ".Notifications." + name, out found);
			if(!found) message = Tr.Get("Notifications." + name);
			return DisplayAlert(title, message, T("Common.DialogOk"));
		}

		public void AlertText(string text, string title = null) {
			if(title == null) title = Tr.Get("Common.AppName");
			DisplayAlert(title, text, T("Common.DialogOk"));
		}

		public async Task<bool> Confirm(string name, string title = null) {
			if(title == null) title = Tr.Get("Common.AppName");
			var found = false;
			string message;
			if(name.StartsWith(".")) message = Tr.Get(name.Substring(1), out found);
			else message = Tr.Get(this.pageName + ".Notifications." + name, out found);
			if(!found) message = Tr.Get("Notifications." + name);
			// True when the user picks the Yes button.
			return await DisplayAlert(title, message, T("Common.DialogYes"), T("Common.DialogNo"));
		}

		public async Task<bool> ConfirmText(string text, string title = null) {
			if(title == null) title = Tr.Get("Common.AppName");
			return await DisplayAlert(title, text, T("Common.DialogYes"), T("Common.DialogNo"));
		}

		/// <summary>
		/// Connection errors are skipped. maxCount limits how many messages are shown, and all of them are joined into
		/// one dialog, one per line. If nothing is left to show, no dialog appears.
		/// </summary>
		public void ErrorMessage(Dictionary<string, string> errors, int maxCount = int.MaxValue) {
			// A null dictionary shows nothing. Each error's value is passed to Tr.Get as a format
			// parameter.
			if(errors == null) return;
			var messages = new List<string>();
			foreach(var error in errors) {
				if(ErrorCode.ConnectionErrors.Contains(error.Key)) {
					continue;
				}
				var found = false;
				string message = Tr.Get(this.pageName + ".Errors." + error.Key, out found, error.Value);
				if(!found) message = Tr.Get("Errors." + error.Key, error.Value);
				messages.Add(message);
				// With maxCount 1, only the first error that is not a connection error is shown.
				if(messages.Count >= maxCount) break;
			}
			if(messages.Count > 0) {
				string message = string.Join("\r\n", messages);
				DisplayAlert(Tr.Get("Common.AppName"), message, T("Common.DialogOk"));
			}
		}

		protected void ErrorMessage(RPCError rpcError, int maxCount = int.MaxValue) {
			// A missing error or a missing code set shows no dialog.
			if(rpcError == null || rpcError.Codes == null) return;
			ErrorMessage(rpcError.Codes, maxCount);
		}

		async public Task<T> Post<T>(RPCRequest request, bool showErrorMessage = true, bool encrypted = false) where T : IRPCResponse, new() {
			// Local validation runs before any network call. A failure always shows at most one
			// message, even when showErrorMessage is false, and returns a new T carrying the error
			// without posting.
			var error = request.HasError();
			if(error != null) {
				ErrorMessage(error, 1);
				var withError = new T();
				withError.SetError(error);
				return withError;
			}
			var token = default(CancellationToken);
			// Token throws after OnPopped disposed the source without renewing it, and the default
			// token is used then.
			try {
				token = tokenSource.Token;
			} catch {
			}
			var response = await App.Instance.Post<T>(request, false, encrypted, ShowErrorToasts, token, false);
			// Connection errors are left to the toast path controlled by ShowErrorToasts.
			if(response.HasNonConnectionErrors() && showErrorMessage)
				ErrorMessage(response.Error);
			return response;
		}

		async public Task<T> PostEncrypted<T>(RPCRequest request, bool showErrorMessage = true) where T : IRPCResponse, new() {
			return await Post<T>(request, showErrorMessage, true);
		}

		public virtual void ThemeChanged() {
			this.BackgroundColor = Theme.BackgroundColor;
			PropagateThemeChange(Absolute);
		}

		protected void PropagateThemeChange(View view) {
			// Recursion stops at IThemeable views, which handle their own children. Only
			// AbsoluteLayout, StackLayout and Grid are descended; other containers are not.
			if(view is IThemeable)
				(view as IThemeable).ThemeChanged();
			else if(view is AbsoluteLayout) {
				var layout = view as AbsoluteLayout;
				foreach(var child in layout.Children) {
					PropagateThemeChange(child);
				}
			}
			else if(view is StackLayout) {
				var layout = view as StackLayout;
				foreach(var child in layout.Children) {
					PropagateThemeChange(child);
				}
			}
			else if(view is Grid) {
				var layout = view as Grid;
				foreach(var child in layout.Children) {
					PropagateThemeChange(child);
				}
			}
		}
	}
}
