using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Xunit;

namespace MelraRa.Tests
{
    public class MessagesTests
    {
        const string SignIn = HomeworkTests.SignIn;

        [Fact]
        public void J13_DailyGiftIsClaimedOnceADay()
        {
            using var backend = new Backend();

            var output = App.Run(backend, SignIn + "call UIPublicPanel ToggleSettings true\ncall UIPublicPanel OnGiftButton\nwait 2\n" +
                "call UIPublicPanel ToggleSettings true\ncall UIPublicPanel OnGiftButton\nwait 2");

            Assert.Contains("\"ok\":true,\"amount\":50", output);
            Assert.Contains("InAppReview: gift claimed", output);
            Assert.Contains("\"code\":\"ALREADY_CLAIMED\"", output);
        }

        [Fact]
        public void J14_GroupMessageIsMarkedUntilReadAndFeedbackGoesToTheMailServerOverTls()
        {
            using var backend = new Backend();
            var workDir = Programs.NewFolder();
            // The mail server: it offers STARTTLS, and ends the session when the client starts it.
            var smtp = new TcpListener(IPAddress.Loopback, 0);
            smtp.Start();
            var heard = Task.Run(() =>
            {
                using var client = smtp.AcceptTcpClient();
                using var stream = client.GetStream();
                var reader = new StreamReader(stream, Encoding.ASCII);
                var writer = new StreamWriter(stream, Encoding.ASCII) { AutoFlush = true, NewLine = "\r\n" };
                writer.WriteLine("220 localhost ESMTP");
                var ehlo = reader.ReadLine();
                writer.WriteLine("250-localhost");
                writer.WriteLine("250 STARTTLS");
                return ehlo + "\n" + reader.ReadLine();
            });
            var settings = backend.Settings.Replace($"/smtpPort={backend.Port}", $"/smtpPort={((IPEndPoint)smtp.LocalEndpoint).Port}");

            var first = App.Run(null, SignIn + "wait 1\ndump UIPublicPanel\ncall UIPublicPanel ToggleMessage true\nwait 2\nprint UIPublicPanel.messageText.text\n" +
                "call UIGameTypePanel FeedbackToggle\nset UIFeedbackPanel.message.text \"The abacus is great\"\ncall UIFeedbackPanel Send\nwait 3", settings, workDir);
            var second = App.Run(backend, "wait 7\ndump UIPublicPanel", workDir: workDir);
            smtp.Stop();

            Assert.Contains("NewMessageMark", first);
            Assert.Contains("messageText.text = Lesson on Friday at 17:00", first);
            Assert.True(heard.Wait(1000));
            Assert.StartsWith("EHLO ", heard.Result);
            Assert.EndsWith("\nSTARTTLS", heard.Result);
            Assert.Contains("SmtpException", first);
            Assert.Contains("socialButton", second);
            Assert.DoesNotContain("NewMessageMark", second);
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
