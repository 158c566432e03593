/*
 * Builds a page with Start and Close buttons plus a close toolbar icon. Start pushes a
 * SettingePage onto the navigation stack, and Close pops this page through App.Instance.PopModal.
 * InitalizeAsync waits 250 milliseconds and then calls Start itself, so the page moves on to
 * SettingePage without a tap.
 */
using System;
using System.Threading.Tasks;

using Xamarin.Forms;

namespace telvelio
{
    class TestPage : StackPage
    {
        public static bool ShowTestPage = false;

        /// <summary>
        /// Erstellt neue Instanz der Klasse <see cref="TestPage"/> 
        /// </summary>
        public TestPage() : base("TestPage", true)
        {
            if (Device.OS == TargetPlatform.Windows)
                NavigationPage.SetHasNavigationBar(this, false);

            // Setting SkipiOSInset to true tells BaseContentPage to skip the iOS inset for this
            // page.
            base.SkipiOSInset = true;

            AddSpacer(App.SpacerHeight);

            // The text is empty so only the close icon shows, and it runs the same Close as the
            // Close button.
            var toolbar_cancel = new ToolbarItem(String.Empty, "icons/ic_close.png", async () => { await Close();}, ToolbarItemOrder.Default);
            ToolbarItems.Add(toolbar_cancel);

            var start = AddSection("Start");

            AddTextButton("Start", Start);
            AddTextButton("Close", Close);


            EndSection(start, false);          
          
        }

        private async Task Start(object data)
        {
            await Navigation.PushAsync(new SettingePage());
            Console.WriteLine("");

            await Task.Delay(0);
        }

        private async Task Close()
        {
            await App.Instance.PopModal(this, 1);
        } 

        protected override async Task InitalizeAsync()
        {
            await Task.Delay(250);
            await Start(null);
           
        }

    }
}
