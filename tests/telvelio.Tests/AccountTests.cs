/*
 * Drives the app's account screens end to end against a Server started on a free address for each
 * test instance: registering, logging in and out, changing the mail address and password,
 * resetting by a mailed code, and opening the login token. The constructor starts the server, each
 * test calls Start or Register to boot the app onto the Tickers page, and Dispose ends the app
 * before the server. The helpers wait for a view by its text or placeholder before typing, tapping
 * or answering a dialog, so every step blocks until the screen can take it. xUnit builds a new
 * instance per test, so no server, app or user carries over.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using telvelio.launcher;
using telvelio.shared.RPC;
using telvelio.system;
using Xamarin.Forms;
using Xunit;

namespace telvelio.Tests
{
    /// <summary>
    /// xUnit runs the tests of one collection one after another, so classes in the Resolver
    /// collection never overlap.
    /// </summary>
    [Collection("Resolver")]
    public class AccountTests : IDisposable
    {
        readonly telvelio.server.Server server = new telvelio.server.Server();
        readonly string address = AppHost.FreeAddress();
        /// <summary>
        /// Stays null until Start runs, which is why Dispose uses a null-conditional call.
        /// </summary>
        AppHost app;

        public AccountTests()
        {
            // Started before any test body, so the app booted later in Start has a server at this
            // address.
            server.Start(address);
        }

        /// <summary>
        /// Starts the app on the test's own thread, past the welcome page, on the Tickers page.
        /// </summary>
        void Start()
        {
            app = AppHost.Start(address);
            Tap("Next");
            // Tapping Next only starts the move, so the loop waits until the welcome page has gone
            // before opening the menu.
            Assert.True(app.RunUntil(() => !(app.Page is WelcomePage)));
            app.Phone.Menu();
            Tap("Tickers");
        }

        public void Dispose()
        {
            // A test that fails before Start leaves app null, and the server must still be
            // stopped.
            app?.Dispose();
            server.Stop();
        }

        /// <summary>
        /// The first view of that type on the visible page the condition picks, once it shows.
        /// </summary>
        T Wait<T>(Func<Phone.Item, bool> which) where T : Element
        {
            T found = null;
            // Every poll rescans the visible items and keeps the first match in found; if none
            // appears, the assertion fails with the screen dump as its message.
            Assert.True(app.RunUntil(() => (found = app.Phone.Items().Where(i => i.Element is T && which(i)).Select(i => (T)i.Element).FirstOrDefault()) != null), app.Phone.Screen());
            return found;
        }

        /// <summary>
        /// Matches by substring, so the first view whose text contains the fragment wins.
        /// </summary>
        void Tap(string text) => app.Tap(Wait<View>(i => i.Text.Contains(text)));

        /// <summary>
        /// Types each text into the entry with the placeholder before it, then taps the button.
        /// </summary>
        void Submit(string button, params string[] placeholdersAndTexts)
        {
            // The arguments alternate placeholder and text, e.g. "User name", "alice", "Password",
            // "secret1" gives two entries; each entry is awaited before it is typed into.
            for (int i = 0; i < placeholdersAndTexts.Length; i += 2)
                app.Type(Wait<Entry>(item => ((Entry)item.Element).Placeholder == placeholdersAndTexts[i]), placeholdersAndTexts[i + 1]);
            app.Tap(Wait<Button>(item => item.Text == button));
        }

        void Answer(string dialog, string answer)
        {
            // Waits for a dialog whose text contains the fragment; the dialog's text is the
            // failure message.
            Assert.True(app.RunUntil(() => app.Dialog != null && app.Dialog.Contains(dialog)), app.Dialog);
            app.Answer(answer);
        }

        void Register()
        {
            Start();
            Tap("Register");
            Submit("Register", "User name", "alice", "Password", "secret1", "E-mail address", "alice@example.org");
            // Registration ends in the cloud sync dialog, after which the app shows the profile
            // page.
            Answer("Cloud sync is", "OK");
        }

        void Logout()
        {
            app.Tap(Wait<Button>(i => i.Text == "Log out"));
            Answer("log out?", "Yes");
            // After the confirmation, the app must land back on the Tickers page.
            Assert.True(app.RunUntil(() => app.Page is TickersPage));
        }

        void Login(string password)
        {
            Tap("Log in");
            Submit("Log in", "User name", "alice", "Password", password);
        }

        [Fact]
        public void RegisterRefusesAShortNameThenShowsTheProfile()
        {
            Start();
            Tap("Register");
            // The short name is refused by a dialog, and the page keeps the typed password, so the
            // second Submit retypes only the name and adds the mail address.
            Submit("Register", "User name", "al", "Password", "secret1");
            Answer("at least 3 characters", "OK");
            Submit("Register", "User name", "alice", "E-mail address", "alice@example.org");
            Answer("Cloud sync is", "OK");

            Assert.IsType<UserProfilePage>(app.Page);
            Assert.NotNull(app.Find<View>("alice"));
            Assert.NotNull(app.Find<View>("alice@example.org"));
        }

        [Fact]
        public void LoginRefusesAWrongPasswordThenKeepsTheUserOverARestart()
        {
            Register();
            Logout();
            Login("wrong");
            Answer("do not match", "OK");
            Submit("Log in", "Password", "secret1");
            Answer("Cloud sync is", "OK");

            // Stops the phone and clears the user held by CoreInfo, so the name and valid session
            // checked below can only come back through Phone.Start.
            app.Phone.Stop();
            CoreInfo.SetUser(null, null);
            var again = Phone.Start(address);
            // The restarted phone's output is discarded.
            again.Show = line => { };
            Assert.Equal("alice", CoreInfo.GetUser().Name);
            Assert.True(CoreInfo.GetUserSession().Valid());
            again.Stop();
        }

        [Fact]
        public void ChangedMailNeedsThePasswordAndStaysOverARestart()
        {
            Register();
            Tap("alice@example.org");
            // The wrong password is refused and the new mail address stays typed, so only the
            // password is entered again.
            Submit("Save", "E-mail address", "alice@new.example", "Password", "wrong");
            Answer("password is wrong", "OK");
            Submit("Save", "Password", "secret1");

            Assert.True(app.RunUntil(() => app.Page is UserProfilePage && app.Find<View>("alice@new.example") != null));
            // After the restart the menu has to be walked again to reach the profile page.
            app.Restart();
            app.Phone.Menu();
            Tap("Tickers");
            Tap("Profile");
            Wait<View>(i => i.Text.Contains("alice@new.example"));
        }

        [Fact]
        public void TheNextLoginTakesTheChangedPassword()
        {
            Register();
            Tap("Change password");
            Submit("Save", "New password", "newpass2", "Current password", "secret1");
            Assert.True(app.RunUntil(() => app.Page is UserProfilePage));
            Logout();
            Login("newpass2");

            Answer("Cloud sync is", "OK");
            Assert.IsType<UserProfilePage>(app.Page);
        }

        [Fact]
        public void TheMailedResetCodeLogsIn()
        {
            Register();
            Logout();
            // Console output is captured while the reset is requested, because the mailed code is
            // read from it; the original writer is restored once the reset page shows.
            var mail = new StringWriter();
            var console = Console.Out;
            Console.SetOut(mail);
            Tap("Forgot password");
            Submit("Send", "User name or e-mail", "alice@example.org");
            Assert.True(app.RunUntil(() => app.Page is UserResetPasswordPage));
            Console.SetOut(console);

            // The first run of digits after "token is" in the captured text is entered as the
            // code.
            Submit("Log in", "Code from the e-mail", Regex.Match(mail.ToString(), @"token is (\d+)").Groups[1].Value);
            Answer("Cloud sync is", "OK");
            Assert.Equal("alice", CoreInfo.GetUser().Name);
        }

        [Fact]
        public void LogoutEndsTheSessionOnTheServer()
        {
            Register();
            // The session and the token request are built before logging out, so the request
            // carries the session that logout must end.
            var session = CoreInfo.GetUserSession();
            var request = new RPCUserGenerateTokenRequest { Device = CoreInfo.GetDevice(), User = CoreInfo.GetUser(), Session = session };
            Logout();

            Assert.NotNull(app.Find<View>("Log in"));
            // Posted directly, past the UI; RunUntil keeps the app running until the server's
            // answer arrives, and that answer must carry UserSessionInvalid.
            var answer = new Client(request, false, false, default).Post<RPCUserGenerateTokenResponse>();
            Assert.True(app.RunUntil(() => answer.IsCompleted));
            Assert.True(answer.Result.HasErrorCode(ErrorCode.UserSessionInvalid));
        }

        [Fact]
        public void TheProfileShowsALoginToken()
        {
            Register();
            Tap("Login token");

            Assert.True(app.RunUntil(() => app.Page is UserTokenPage && app.Find<Label>("Your token") != null));
        }
    }
}
