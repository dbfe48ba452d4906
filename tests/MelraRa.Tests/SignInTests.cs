/*
 * Covers signing in to the pupil app. Scripted runs check profile choice, saved credentials and
 * sign-out, guest entry and the tutorial, a wrong password, and token renewal. They assert on the
 * app's printed output, the backend's request log and the run folder's PlayerPrefs file.
 * In-process tests reach the internal IndexEx type by reflection to test the offline sign-in
 * window and the clock-back lock, after Prefs.Fresh gives them a clean data folder. Runs that must
 * share saved state pass the same work folder to each App.Run.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;

namespace MelraRa.Tests
{
    public class SignInTests
    {
        /// <summary>
        /// Compared with the school suite's script, this waits 4 before starting and 2 after the
        /// start button, and takes the email and password as arguments.
        /// </summary>
        static string SignIn(string email, string password) =>
            "wait 4\ncall UIGreetings OnStartBtn\ncall UIUserTypePanel OnUser\n" +
            $"set UIAuthorizationPanel.login.text {email}\nset UIAuthorizationPanel.password.text {password}\n" +
            "call UIAuthorizationPanel OnStartButton\nwait 2\n";

        /// <summary>
        /// Escaping makes the part match literally, so a dot in a log line is not read as "any
        /// character".
        /// </summary>
        static int Count(string text, string part) => Regex.Matches(text, Regex.Escape(part)).Count;

        // The PlayerPrefs file of a run's folder holds the SecurePlayerPrefs key under its MD5.
        internal static bool Saved(string workDir, string key) =>
            File.ReadAllText(Path.Combine(workDir, "data", "PlayerPrefs.json")).Contains(SecurePlayerPrefs.GenerateMD5(key));

        /// <summary>
        /// Two runs share one folder. The first signs in with a family account and turns on a
        /// profile toggle. The second has no sign-in script, so the saved credentials must sign in
        /// alone, and it then logs out.
        /// </summary>
        [Fact]
        public void J02_ProfileChosenFromTheListThenSavedCredentialsSignInAgainUntilSignOut()
        {
            using var backend = new Backend();
            var workDir = Programs.NewFolder();

            var first = App.Run(backend, SignIn("family@example.com", "family") +
                "dump UIAuthorizationPanel\nset userTogglePrefab(Clone).isOn true\nwait 4\nprint Session.UserName\ndump UIPrimeController", workDir: workDir);

            // Both profile names appear in the authorization panel's dump, so the account offers
            // more than one profile before one is chosen.
            Assert.Contains("nameLabel text=\"Bohdan Melnyk\"", first);
            Assert.Contains("nameLabel text=\"Iryna Shevchuk\"", first);
            Assert.Contains("Session.UserName = Bohdan Melnyk", first);
            Assert.Contains("homeworkPanel", first);
            Assert.Contains("POST /panel/auth/profile-selection -> 200", backend.Log);

            var second = App.Run(backend, "wait 6\nprint Session.UserName\ncall UIPublicPanel LogOut\nwait 2\nprint Session.IsGuest\ndump UIPrimeController", workDir: workDir);

            Assert.Contains("Session.UserName = Bohdan Melnyk", second);
            // Two login calls over both runs: the typed sign-in and the automatic one at the
            // second start.
            Assert.Equal(2, Count(backend.Log, "POST /panel/auth/login -> 200"));
            Assert.Contains("Session.IsGuest = True", second);
            Assert.Contains("greetingsPanel", second);
            // After LogOut, the login key's MD5 no longer appears in the PlayerPrefs file.
            Assert.False(Saved(workDir, "login"));
        }

        [Fact]
        public void J02_GuestEntersTheGamesWithoutSigningIn()
        {
            using var backend = new Backend();

            // The guest path must make no request under panel/auth/ at all.
            var output = App.Run(backend, "wait 4\ncall UIGreetings OnStartBtn\ncall UIUserTypePanel OnGuest\nwait 4\nprint Session.IsGuest\ndump UIPrimeController");

            Assert.Contains("Session.IsGuest = True", output);
            Assert.Contains("gameTypePanel", output);
            Assert.DoesNotContain("panel/auth/", backend.Log);
        }

        /// <summary>
        /// Player drives one app step by step through the tutorial. A second run in Player's work
        /// folder must then skip the tutorial.
        /// </summary>
        [Fact]
        public void J38_FirstGuestEntryWalksTheTutorialToItsEndAndTheNextSkipsIt()
        {
            using var backend = new Backend();
            using var app = new Player(backend, Player.Guest);

            app.Type("dump tutorialPanel");
            app.Choose("Plus");
            // The answer is read from the game panel with Print and sent back through Answer, so
            // the example is always solved right.
            app.Type("wait 2\ncall GameSettings OnSpeedChange 8\ncall ManualStarter OnStartBtn\nwait 8");
            app.Answer(int.Parse(app.Print("UISorobanGamePanel.nextCorrectAnswer")));
            // The walk part opens the building panel, walks, triggers the chest by calling
            // OnTriggerEnter with the player object, and presses Escape before continuing the
            // tutorial.
            app.Type("wait 5\ncall UISorobanPanel OnQuit\ncall UIGameTypePanel GoBuildingConstructPanel\nwait 2\ndump tutorialPanel\n" +
                "call UIBuildingConstructPanel OnWalk\nwait 2\ncall chestPrefab(Clone) OnTriggerEnter walkingGrandpaPrefab(Clone)/player\nwait 2\nkey Escape\nwait 2\ncall UITutorialPanel Continue\nwait 1");
            var first = app.Quit();
            var second = App.Run(backend, Player.Guest + "\ndump UIPrimeController", workDir: app.WorkDir);

            // Carriage returns are removed so the indented child line can be matched right under
            // tutorialPanel.
            Assert.Contains("tutorialPanel\n  UITutorialGameSelection", first.Replace("\r", ""));
            Assert.Contains("tutorialPanel\n  UITutorialGoWalk", first.Replace("\r", ""));
            Assert.Contains("TutorialCompleted", first);
            // A stack-trace line from a tutorial class would contain this text.
            Assert.DoesNotContain("at UITutorial", first);
            // Only output after the dump command's echo is searched.
            Assert.DoesNotContain("tutorialPanel", second.Split("> dump UIPrimeController")[1]);
        }

        [Fact]
        public void WrongPasswordShowsTheFormAgainAndKeepsNoCredentials()
        {
            using var backend = new Backend();
            var workDir = Programs.NewFolder();

            // The placeholder is printed because the error is expected there, and the password
            // field must come back empty.
            var output = App.Run(backend, SignIn("student@example.com", "wrong") + "print UIAuthorizationPanel.password.placeholder.text\nprint UIAuthorizationPanel.password.text\nprint Session.IsGuest", workDir: workDir);

            Assert.Contains("Wrong login or password", output);
            // With carriage returns removed, the empty value is followed directly by the newline.
            Assert.Contains("UIAuthorizationPanel.password.text = \n", output.Replace("\r", ""));
            Assert.Contains("Session.IsGuest = True", output);
            Assert.False(Saved(workDir, "login"));
        }

        [Fact]
        public void OutdatedTokenIsRenewedWithTheRefreshTokenAndTheRequestRepeated()
        {
            // The backend's --token-life 4 set against the script's wait 5 makes the message
            // request fail with 401. The app must then call resume and repeat it.
            using var backend = new Backend("--token-life 4");

            var output = App.Run(backend, SignIn("student@example.com", "student") + "wait 5\ncall UIPublicPanel ToggleMessage true\nwait 2\nprint UIPublicPanel.messageText.text");

            Assert.Contains("GET /panel/groups/getmessage -> 401", backend.Log);
            Assert.Contains("POST /panel/auth/resume -> 200", backend.Log);
            Assert.Contains("messageText.text = Lesson on Friday", output);
        }

        // IndexEx (internal): the offline window after the last online sign-in, and the lock when the clock goes back.
        static readonly Type IndexEx = typeof(Session).Assembly.GetType("IndexEx");

        /// <summary>
        /// Takes the first static non-public IndexEx method with this name and argument count and
        /// invokes it with no instance; overloads with the same count are not told apart.
        /// </summary>
        static object Call(string name, params object[] args) =>
            IndexEx.GetMethods(BindingFlags.Static | BindingFlags.NonPublic).First(m => m.Name == name && m.GetParameters().Length == args.Length).Invoke(null, args);

        /// <summary>
        /// Milliseconds since the Unix epoch as a decimal string, with the fraction dropped by the
        /// cast to ulong.
        /// </summary>
        static string UnixMs(DateTime at) => ((ulong)(at - DateTime.UnixEpoch).TotalMilliseconds).ToString();

        /// <summary>
        /// Builds an unsigned token in JWT form: an alg none header, a payload with user_id, iat
        /// now and exp an hour later, and x as the third part.
        /// </summary>
        static string Jwt(int userId)
        {
            // Base64url: padding trimmed, and + and / swapped for - and _.
            static string B64(string s) => Convert.ToBase64String(Encoding.UTF8.GetBytes(s)).TrimEnd('=').Replace('+', '-').Replace('/', '_');
            var now = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
            return B64("{\"alg\":\"none\"}") + "." + B64($"{{\"user_id\":{userId},\"iat\":{now},\"exp\":{now + 3600}}}") + ".x";
        }

        /// <summary>
        /// The two cases sit on either side of seven days: 6 is inside the window and 8 is outside.
        /// </summary>
        [Theory]
        [InlineData(6, true)]
        [InlineData(8, false)]
        public void OfflineWindowIsSevenDaysAfterTheLastOnlineSignIn(int daysAgo, bool allowed)
        {
            // Gives a new data folder and empty PlayerPrefs, so no earlier test's dates remain.
            Prefs.Fresh();
            SecurePlayerPrefs.SetString("dateOnline", UnixMs(DateTime.UtcNow.AddDays(-daysAgo)));

            Assert.Equal(allowed, (bool)Call("CheckUser"));
        }

        [Fact]
        public void ClockSetBackLocksTheOfflineSignInUntilTheNextOnlineOne()
        {
            Prefs.Fresh();
            SecurePlayerPrefs.SetString("dateOnline", UnixMs(DateTime.UtcNow.AddDays(-1)));
            // date is set an hour after now, a time later than the clock, and CheckUser refuses it
            // even though the last online sign-in is recent.
            SecurePlayerPrefs.SetString("date", UnixMs(DateTime.UtcNow.AddHours(1)));

            Assert.False((bool)Call("CheckUser"));
            // Moving date back into the past does not lift the lock.
            SecurePlayerPrefs.SetString("date", UnixMs(DateTime.UtcNow.AddDays(-1)));
            Assert.False((bool)Call("CheckUser"));

            // Only UpdateTransactionKey with a fresh token, as an online sign-in would give, lets
            // CheckUser pass again.
            Call("UpdateTransactionKey", Jwt(1001));
            Assert.True((bool)Call("CheckUser"));
        }

        /// <summary>
        /// The cases require a non-empty name before a single @ and a domain that contains a dot
        /// but does not start with one.
        /// </summary>
        [Theory]
        [InlineData("student@example.com", true)]
        [InlineData("student@example", false)]
        [InlineData("@example.com", false)]
        [InlineData("student@.example.com", false)]
        [InlineData("student@@example.com", false)]
        public void SignInAcceptsOnlyAProperEmail(string email, bool proper)
        {
            Assert.Equal(proper, email.IsProperEmail());
        }
    }

    /// <summary>
    /// In-process runs of the project's classes: the engine's data folder (PlayerPrefs, persistent data) in a fresh folder.
    /// </summary>
    static class Prefs
    {
        /// <summary>
        /// Changes static state that the caller must restore if later code needs the old folder: it
        /// points the engine's data folder at a new folder, clears PlayerPrefs, and returns the
        /// path.
        /// </summary>
        public static string Fresh()
        {
            EngineHost.DataPath = Programs.NewFolder();
            PlayerPrefs.DeleteAll();
            return EngineHost.DataPath;
        }
    }
}
