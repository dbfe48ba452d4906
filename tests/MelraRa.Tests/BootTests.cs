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
    }
}
