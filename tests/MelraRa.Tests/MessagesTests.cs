/*
 * Drives the app through the daily gift, the group message, feedback mail and the chat against the
 * stub backend. App.Run returns what each run printed, and Backend.Log what the stub received. Two
 * tests run the app twice in one work folder. Their second run has no sign-in commands, so it
 * carries on from what the first run saved: the sign-in, the message already read and the chat so
 * far.
 */
using System;
using System.Text.RegularExpressions;
using Xunit;

namespace MelraRa.Tests
{
    public class MessagesTests
    {
        /// <summary>
        /// Reuses the homework tests' sign-in script, so these runs start as the seeded student.
        /// </summary>
        const string SignIn = HomeworkTests.SignIn;

        [Fact]
        public void J13_DailyGiftIsClaimedOnceADay()
        {
            using var backend = new Backend();

            // The settings panel is opened before each press. The first press is expected to get
            // 50 and the second the ALREADY_CLAIMED code.
            var output = App.Run(backend, SignIn + "call UIPublicPanel ToggleSettings true\ncall UIPublicPanel OnGiftButton\nwait 2\n" +
                "call UIPublicPanel ToggleSettings true\ncall UIPublicPanel OnGiftButton\nwait 2");

            Assert.Contains("\"ok\":true,\"amount\":50", output);
            Assert.Contains("InAppReview: gift claimed", output);
            Assert.Contains("\"code\":\"ALREADY_CLAIMED\"", output);
        }

        [Fact]
        public void J14_GroupMessageIsMarkedUntilReadAndFeedbackIsMailedOverTlsToAServerTheAppTrusts()
        {
            var smtpPort = Programs.FreePort();
            using var backend = new Backend($"--smtp {smtpPort}");
            var workDir = Programs.NewFolder();
            // The mail server listens on its own port, handed to the stub with --smtp. Only the
            // app's smtpPort setting is swapped to it, so every other URL still points at the
            // stub's HTTP port.
            var settings = backend.Settings.Replace($"/smtpPort={backend.Port}", $"/smtpPort={smtpPort}");
            const string Popup = "wait 3\nprint DefaultPopup.UIWarning.message.text";
            // The app trusts the mail server's CA through SSL_CERT_FILE, which .NET on Linux reads.
            Environment.SetEnvironmentVariable("SSL_CERT_FILE", Regex.Match(backend.Log, @"SSL_CERT_FILE=(\S+)").Groups[1].Value);
            string first;
            // The app's process is started after the variable is set here, so it inherits it. The
            // finally clears it so that the second run goes without the CA.
            try
            {
                // No Backend is passed, so the edited settings go in as the app's arguments
                // instead.
                first = App.Run(null, SignIn + "wait 1\ndump UIPublicPanel\ncall UIPublicPanel ToggleMessage true\nwait 2\nprint UIPublicPanel.messageText.text\n" +
                    "call UIGameTypePanel FeedbackToggle\ncall UIFeedbackPanel Send\nprint UIFeedbackPanel.message.placeholder.color\n" +
                    "set UIFeedbackPanel.message.text The abacus is great\ncall UIFeedbackPanel Send\n" + Popup +
                    "\nset UIFeedbackPanel.message.text The village too\ncall UIFeedbackPanel Send\n" + Popup, settings, workDir);
            }
            finally
            {
                Environment.SetEnvironmentVariable("SSL_CERT_FILE", null);
            }
            // Same work folder and no sign-in: the run relies on the saved sign-in, and its Send
            // meets the mail server without the CA.
            var second = App.Run(null, "wait 7\ndump UIPublicPanel\ncall UIGameTypePanel FeedbackToggle\nset UIFeedbackPanel.message.text Untrusted\ncall UIFeedbackPanel Send\n" + Popup,
                settings, workDir);

            Assert.Contains("NewMessageMark", first);
            Assert.Contains("messageText.text = Lesson on Friday at 17:00", first);
            // The empty message is refused on screen and never sent: the mail server gets the two typed ones only.
            Assert.Contains("message.placeholder.color = RGBA(1.000, 0.000, 0.000, 1.000)", first);
            Assert.Contains("UIWarning.message.text = Message sent", first);
            Assert.Contains("smtp: login game@quizmail.example", backend.Log);
            Assert.Equal(2, Regex.Matches(backend.Log, "smtp: mail ").Count);
            Assert.Contains("smtp: mail from student@example.com to feedback@abacus-academy.example, subject \"Soroban: Anna Petrenko\", body \"The abacus is great\"", backend.Log);
            Assert.Contains("body \"The village too\"", backend.Log);
            Assert.Contains("socialButton", second);
            // The mark shown in the first run is gone once that run opened the message.
            Assert.DoesNotContain("NewMessageMark", second);
            // Without the CA the server's certificate is refused, as MailSender's validator intends.
            Assert.Contains("The remote certificate was rejected by the provided RemoteCertificateValidationCallback", second);
        }

        [Fact]
        public void J15_ChatStartsOnceAndAnswersEachMessage()
        {
            using var backend = new Backend();
            var workDir = Programs.NewFolder();
            const string Chat = "call UIGameTypePanel GoChatPanel\nwait 2\nset UIChatPanel.chatInput.text 25+17-8\nkey Return\nwait 2\ndump UIChatPanel";

            var first = App.Run(backend, SignIn + Chat, workDir: workDir);
            var second = App.Run(backend, "wait 7\n" + Chat, workDir: workDir);

            Assert.Contains("text=\"Bot: Hello, Anna!", first);
            Assert.Contains("text=\"You: 25+17-8\"", first);
            Assert.Contains("text=\"Bot: 25+17-8 = 34\"", first);
            // The saved chat goes on: no new greeting, and the answer comes in the same conversation.
            Assert.Single(System.Text.RegularExpressions.Regex.Matches(backend.Log, "/initial-message -> 200"));
            Assert.Contains("text=\"Bot: 25+17-8 = 34\"", second);
        }
    }
}
