/*
 * Lists the user's cloud devices and lets each one be renamed or removed. CloudDeviceListPage
 * posts a list request built from CoreInfo's device, session and user id, and turns each returned
 * device into an icon button. Tapping a button pushes a CloudDevicePage that keeps a reference
 * back to the list page. After a successful rename or removal, the detail page calls the list
 * page's Update, so the list shows the server's current state. Both pages lock the UI while a
 * request is in flight and unlock it afterwards.
 */
using System;
using System.Collections.Generic;

using Xamarin.Forms;

using telvelio.shared;
using telvelio.shared.RPC;
using System.Threading.Tasks;

namespace telvelio
{
	internal class CloudDeviceListPage : StackPage
	{
		/// <summary>
		/// Placeholder frame shown when there is nothing to list, either because the request failed
		/// or because it returned no devices.
		/// </summary>
		private CenteredFrame frame;

		public CloudDeviceListPage() : base("CloudDeviceListPage")
		{
			frame = CreateCenteredFrame("Empty");
		}

		/// <summary>
		/// Passes this page to the detail page so that page can refresh the list after a change.
		/// </summary>
		private async Task Device(RPCCloudDevice device)
		{
			await Navigation.PushAsync(new CloudDevicePage(this, device));
		}

		protected async override Task InitalizeAsync()
		{
			await base.InitalizeAsync();
			await Update();
		}

		public async Task Update()
		{
			LockPage();
			// Clears the previous result, both the placeholder and the buttons, so a repeated call
			// does not append duplicates.
			frame.ShowCenteredFrame(false);
			StackLayout.Children.Clear();

			var request = new RPCCloudDeviceListRequest();
			request.Device = CoreInfo.GetDevice();
			request.Session = CoreInfo.GetUserSession();
			request.UserId = CoreInfo.GetUserId();

			var response = await Post<RPCCloudDeviceListResponse>(request);
			// The || short-circuits, so List.Count is read only when HasError() is false.
			if (response.HasError() || response.List.Count == 0)
			{
				frame.ShowCenteredFrame();
			}
			else
			{
				foreach (var device in response.List)
				{
					// Device is passed in as the tap handler, with this device as its argument.
					var button = AddIconButton<RPCCloudDevice>(null, Device, device);
					var date = Helper.UnixTimeStampToDateTime(device.TimeStamp).ToLocalTime();
					SetLabelText(button.Label, device.Name, date.ToShortDateString());

					// OS codes other than these three leave the button's default icon and colour.
					if (device.OS == "ANDR")
					{
						button.Icon = "\uF17B";
						button.IconColor = Color.FromRgb(164, 198, 57);
					}
					else if (device.OS == "IOS")
					{
						button.Icon = "\uF179";
						button.IconColor = Color.FromRgb(153, 153, 153);
					}
					else if (device.OS == "WIN")
					{
						button.Icon = "\uF17A";
						button.IconColor = Color.FromRgb(45, 137, 239);
					}
				}
			}

			UnlockPage();
		}
	}

	internal class CloudDevicePage : StackPage
	{
		private CloudDeviceListPage listPage;
		private RPCCloudDevice device;
		private ExtendedEntry nameEntry;

		public CloudDevicePage(CloudDeviceListPage listPage, RPCCloudDevice device) : base("CloudDevicePage")
		{
			this.listPage = listPage;
			this.device = device;

			var section = AddSection("NameSection");
			nameEntry = AddEntry();
			nameEntry.Text = device.Name;
			EndSection(section);

			AddSpacer();
			AddSubmitButton("Save", UpdateName);

			section = AddSection("DateSection");
			AddSpacer();
			var date = Helper.UnixTimeStampToDateTime(device.TimeStamp).ToLocalTime();
		
			AddLabel(null, date.ToShortDateString());
			EndSection(section);

			AddSpacer();
			AddRuler();
			AddSpacer();

			section = AddSection("PlatformSection");
			AddSpacer();

			var icon = new AwesomeIcon();
			icon.Size = 20;
			icon.HorizontalTextAlignment = TextAlignment.Start;

			if (device.OS == "ANDR")
			{
				icon.Text = "\uF17B";
				icon.TextColor = Color.FromRgb(164, 198, 57);
			}
			else if (device.OS == "IOS")
			{
				icon.Text = "\uF179";
				icon.TextColor = Color.FromRgb(153, 153, 153);
			}
			else if (device.OS == "WIN")
			{
				icon.Text = "\uF17A";
				icon.TextColor = Color.FromRgb(45, 137, 239);
			}

			AddView(icon);
			EndSection(section);

			AddSpacer();
			AddRuler();
			AddSpacer();

			// The Remove button is left out for the device this app is running on, so the current
			// device cannot be removed from this page.
			if (device.DeviceId != CoreInfo.GetDeviceId())
			{
				section = AddSection("Remove");
				var remove = AddSubmitButton("Remove", Delete);
				remove.Button.BackgroundColor = Color.Red;
				EndSection(section);
			}
		}

		private async Task UpdateName ()
		{
			if (string.IsNullOrEmpty(nameEntry.Text)) {
				Alert("NameEmpty");
                return;
            }

			// An unchanged name returns before LockPage, so no request is sent and no unlock is
			// needed.
			if (device.Name == nameEntry.Text)
				return;
			
            LockPage();

			var request = new RPCCloudDeviceRenameRequest();
			request.NewName = nameEntry.Text;
			request.DeviceId = device.DeviceId;
			request.Device = CoreInfo.GetDevice();
			request.Session = CoreInfo.GetUserSession();
			request.UserId = CoreInfo.GetUserId();

			var response = await Post<RPCBoolResponse>(request);
			if (response.Success)
				await listPage.Update();

			UnlockPage();
		}

		private async Task Delete()
		{
			var answer = await Confirm("Remove");
			if (!answer)
				return;

			LockPage();

			var request = new RPCCloudDisableRequest();
			request.DeviceId = device.DeviceId;
			request.Device = CoreInfo.GetDevice();
			request.Session = CoreInfo.GetUserSession();
			request.UserId = CoreInfo.GetUserId();

			var response = await Post<RPCBoolResponse>(request);
			if (response.Success)
			{
				// Pops back to the list before reloading it; if the request fails, the page stays
				// open.
				await Navigation.PopAsync();
				await listPage.Update();
			}

			UnlockPage();
		}
	}
}
