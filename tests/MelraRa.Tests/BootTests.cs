using System.Text;
using Xunit;

namespace MelraRa.Tests
{
    public class BootTests
    {
        [Fact]
        public void J01_BootAsksVersionAndBundlesAndShowsGreetings()
        {
            using var backend = new Backend();

            var output = App.Run(backend, "wait 4\ndump UIPrimeController");

            Assert.Contains("version/check", backend.Log);
            Assert.Contains("getDedAsset", backend.Log);
            Assert.Contains("greetingsPanel", output);
            Assert.DoesNotContain("Exception", output);
        }

        [Fact]
        public void J39_ARequestWhileTheBackendIsDownShowsTheOfflinePanelUntilItIsBack()
        {
            var backend = new Backend();
            using var app = new Player(backend, Player.Student);
            app.Print("Session.UserName");

            backend.Dispose();
            app.Type("call UIGameTypePanel OnExercisesLoad\nwait 3");
            var offline = app.Dump("UIPrimeController") + app.Dump("PopupController");
            var log = new StringBuilder();
            var restarted = Programs.Start(Programs.Dll("stubs/Server", "Server"), backend.Port.ToString(), Programs.NewFolder(), log);
            Programs.WaitForPort(backend.Port, restarted, log);
            // The request is tried again every 10 seconds.
            app.Type("wait 12");
            var online = app.Dump("UIPrimeController") + app.Dump("PopupController");
            Programs.Stop(restarted);

            Assert.Contains("offlinePanel", offline);
            Assert.Contains("Offline</color>", offline);
            Assert.Contains("message text=\"No connection\"", offline);
            Assert.DoesNotContain("offlinePanel", online);
            Assert.Contains("message text=\"Connection is stable\"", online);
        }
    }
}
