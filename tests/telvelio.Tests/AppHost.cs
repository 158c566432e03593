using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;
using telvelio.launcher;
using Xamarin.Forms;
using Xunit;

namespace telvelio.Tests
{
    /// <summary>
    /// The app booted as the Launcher boots it (through MainActivity and the stand-ins), with a fresh data folder,
    /// driven on the test's thread, which becomes the main thread. Tests using it belong to the "Resolver" collection.
    /// </summary>
    public sealed class AppHost : IDisposable
    {
        readonly string home = Path.Combine(Path.GetTempPath(), "telvelio-" + Guid.NewGuid().ToString("N"));
        readonly string oldHome = Environment.GetEnvironmentVariable("TELVELIO_HOME");
        readonly string serverUri;

        public Phone Phone { get; private set; }

        AppHost(string serverUri)
        {
            this.serverUri = serverUri;
            Environment.SetEnvironmentVariable("TELVELIO_HOME", home);
            // A new process starts with no launch info left from an earlier app's link or notification.
            App.LaunchPushInfo = null;
            App.LaunchSchemeInfo = null;
            FreshProcess();
            Phone = Phone.Start(serverUri);
            Phone.Show = line => { };
        }

        /// <summary>
        /// The app's managers as a new process has them: nothing in memory, their files in the new data folder.
        /// </summary>
        static void FreshProcess()
        {
            IO.AndroidStorage.Init(new Android.Content.Context());
            foreach (var type in new[] { typeof(CoreInfo), typeof(TickerManager), typeof(CloudManager), typeof(FavouriteManager),
                typeof(AnnouncementManager), typeof(MarkAsReadManager), typeof(AdManager), typeof(WelcomePage), typeof(ThemeManager), typeof(IO.Storage) })
            {
                foreach (var field in type.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (!field.IsLiteral && !field.IsInitOnly)
                        field.SetValue(null, null);
                if (type.TypeInitializer == null)
                    continue;
                // Reflection runs a type initializer once a process; a call made in IL runs it again.
                var initializer = new DynamicMethod("cctor", null, System.Type.EmptyTypes, type.Module, true);
                var il = initializer.GetILGenerator();
                il.Emit(OpCodes.Call, type.TypeInitializer);
                il.Emit(OpCodes.Ret);
                initializer.Invoke(null, null);
            }
        }

        /// <summary>
        /// Starts the app against the backend at serverUri.
        /// </summary>
        public static AppHost Start(string serverUri) => new AppHost(serverUri);

        /// <summary>
        /// An address on this machine where nothing listens yet.
        /// </summary>
        public static string FreeAddress()
        {
            var port = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
            port.Start();
            var address = "http://127.0.0.1:" + ((System.Net.IPEndPoint)port.LocalEndpoint).Port + "/";
            port.Stop();
            return address;
        }

        /// <summary>
        /// The page the user sees.
        /// </summary>
        public Page Page => Phone.Page;

        /// <summary>
        /// The alert or action sheet waiting for an answer, as one line.
        /// </summary>
        public string Dialog => Phone.PendingDialog;

        /// <summary>
        /// Runs the main thread's queue until the condition holds; false when it did not within the time.
        /// </summary>
        public bool RunUntil(Func<bool> condition, double seconds = 10) => Phone.RunUntil(condition, TimeSpan.FromSeconds(seconds));

        /// <summary>
        /// The first view of that type on the visible page whose shown text contains the text, or null.
        /// </summary>
        /// <summary>
        /// Quits the app and starts it again on the same data folder, as a new process whose managers load their files again.
        /// </summary>
        public void Restart()
        {
            Phone.Stop();
            FreshProcess();
            Phone = Phone.Start(serverUri);
            Phone.Show = line => { };
        }

        /// <summary>
        /// Waits on the first run's welcome page until the device is registered and taps Next.
        /// </summary>
        public void FinishWelcome()
        {
            Assert.True(RunUntil(() => Find<View>("Next") != null, 30), Phone.Screen());
            Tap(Find<View>("Next"));
            RunUntil(() => !(Page is WelcomePage));
        }

        /// <summary>
        /// Opens a page of the side menu.
        /// </summary>
        public void Menu(string entry)
        {
            Phone.Menu();
            Phone.RunPending();
            Tap(Find<View>(entry));
        }

        public T Find<T>(string text) where T : Element => Phone.Items().Where(i => i.Element is T && i.Text.Contains(text)).Select(i => (T)i.Element).FirstOrDefault();

        Phone.Item ItemOf(Element view) => Phone.Items().First(i => i.Element == view);

        public void Tap(Element view) => Do(() => Phone.Tap(ItemOf(view)));

        public void Toggle(Element view) => Do(() => Phone.Toggle(ItemOf(view)));

        /// <summary>
        /// Toggles the switch that follows the label with the text.
        /// </summary>
        public void Toggle(string label)
        {
            var items = Phone.Items();
            Toggle(items.Skip(items.FindIndex(i => i.Text == label)).First(i => i.Element is Switch).Element);
        }

        public void Type(Element view, string text) => Do(() => Phone.Type(ItemOf(view), text));

        public void Answer(string text) => Do(() => Phone.Answer(text));

        void Do(Action touch)
        {
            touch();
            Phone.RunPending();
        }

        public void Dispose()
        {
            Phone.Stop();
            Environment.SetEnvironmentVariable("TELVELIO_HOME", oldHome);
            try
            {
                Directory.Delete(home, true);
            }
            catch (IOException)
            {
            }
        }
    }
}
