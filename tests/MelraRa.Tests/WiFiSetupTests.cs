using Xunit;

namespace MelraRa.Tests
{
    public class WiFiSetupTests
    {
        // The Windows player's Wi-Fi helper, with the home network and an abacus hotspot in range.
        const string Air = "/platform=WindowsPlayer /wifi=HomeNet:secret123,e-soroban-01";

        // The wizard from the monitor's button to the password page: Blue LED, the hotspot found, the home network picked.
        const string ToPassword = @"wait 4
call ESMonitor ShowSetup
wait 1
call StartPage OnBlueLed
wait 12
call SetupPages NextPage
wait 6
call SetupPages/WiFiSelectPage/content/eabacusItemPrefab(Clone) OnSelect
wait 1
";

        // The abacus's hotspot is 127.0.0.1:<its port>; once set up it joins the home network at lan:8081.
        static string Settings(Backend backend, Abacus abacus, string lan) =>
            backend.Settings.Replace("/setupAddress=ws://127.0.0.1:8081/", $"/setupAddress=ws://127.0.0.1:{abacus.Port}/")
                .Replace("/scanIps=127.0.0.1", "/scanIps=" + lan) + " " + Air;

        static string Lan() => $"127.0.0.{100 + Programs.FreePort() % 150}";

        [Fact]
        public void J32_BlueSetupPushesTheHomeNetworkAndTheAbacusRejoinsOnIt()
        {
            var lan = Lan();
            using var backend = new Backend();
            using var abacus = new Abacus("--lan " + lan, Programs.FreePort());

            var output = App.Run(null, ToPassword + "set PasswordPage.passwordInputField.text secret123\ncall SetupPages NextPage\nwait 40\ndump SetupPages\nprint WifiAir.Connected",
                Settings(backend, abacus, lan));

            Assert.Contains("\"HomeNet\" saved", abacus.Log);
            Assert.Contains("RESET after Wi-Fi setup", abacus.Log);
            Assert.Contains("countText text=\"Abacuses set up: 1\"", output);
            // The phone is back on the home network.
            Assert.Contains("WifiAir.Connected = HomeNet", output);
            // The Windows player's OS string is read, and the check passes.
            Assert.Contains("Operating System: Windows 10  (10.0.19045) 64bit", output);
            Assert.DoesNotContain("FormatException", output);
            Assert.DoesNotContain("panel/error/save", backend.Log);
        }

        [Fact]
        public void NextOnTheNetworkListTakesThePreselectedNetworkToThePasswordPage()
        {
            using var backend = new Backend();
            using var abacus = new Abacus("", Programs.FreePort());

            // The phone is on another network in range than the first of the list, which is preselected.
            var output = App.Run(null, ToPassword.Replace("call SetupPages/WiFiSelectPage/content/eabacusItemPrefab(Clone) OnSelect", "set WifiAir.Connected Cafe\ncall SetupPages NextPage") +
                "print PasswordPage.ssidInputField.text", Settings(backend, abacus, "127.0.0.1").Replace(",e-soroban-01", ",Cafe,e-soroban-01"));

            Assert.Contains("PasswordPage.ssidInputField.text = HomeNet", output);
        }

        [Fact]
        public void WhereWiFiSetupIsNotSupportedStoppingTheScanThrowsNothing()
        {
            using var backend = new Backend();

            var output = App.Run(backend, "wait 4\ncall ESMonitor ShowSetup\nwait 1\ncall StartPage OnGreenLed\nwait 2\ncall SetupPages StopLoading\nwait 1");

            Assert.DoesNotContain("NotImplementedException", output);
        }

        [Fact]
        public void WrongHomePasswordReturnsToThePasswordPageAndNothingReachesTheAbacus()
        {
            using var backend = new Backend();
            using var abacus = new Abacus("", Programs.FreePort());

            var output = App.Run(null, ToPassword + "set PasswordPage.passwordInputField.text guess\ncall SetupPages NextPage\nwait 6\ndump SetupPages",
                Settings(backend, abacus, "127.0.0.1"));

            Assert.Contains("errorConnectText", output.Substring(output.LastIndexOf("> dump")));
            Assert.DoesNotContain("connected from", abacus.Log);
        }
    }
}
