using Xunit;

namespace MelraRa.Tests
{
    public class ArTests
    {
        [Fact]
        public void J22_CardsListTheIssuedOnesAndTheCardInProgressBecomesTheJigsaw()
        {
            using var backend = new Backend();

            var output = App.Run(backend, SchoolTests.SignIn +
                "print Session.IsARAvailable\ncall Session LoadAR\nwait 3\ndump UICardStatPanel\nprint PuzzleManager.jigsaw.transform.childCount\n" +
                "call itemCardPrefab(Clone) OnClick\nwait 1\nprint UICardStatPanel.loadingImage.activeSelf\n" +
                "call PuzzleManager ToggleVuforia true\nprint PuzzleManager.warningPanel.activeSelf");

            Assert.Contains("Session.IsARAvailable = True", output);
            Assert.Contains("title text=\"Owl\"", output);
            Assert.Contains("title text=\"Fox\"", output);
            Assert.DoesNotContain("title text=\"Bear\"", output);
            // The card in progress (the fox) gives the jigsaw its picture, cut into 3 by 2 pieces.
            Assert.Contains("GET /ar-card/fox/Android/icon.png", backend.Log);
            Assert.Contains("PuzzleManager.jigsaw.transform.childCount = 6", output);
            Assert.Contains("UICardStatPanel.loadingImage.activeSelf = False", output);
            Assert.Contains("PuzzleManager.warningPanel.activeSelf = True", output);
        }

        // A card read with either API: the code (shifted by 3 from 65), the pieces and how many are open.
        [Theory]
        [InlineData(true, 12, 0, 12, 2)]
        [InlineData(true, 65, 0, 68, 2)]
        [InlineData(false, 7, 70, 73, 1)]
        [InlineData(false, 7, 0, 7, 1)]
        public void CardIsReadByTheApiInUse(bool newApi, int arCode, int arCard, int code, int open)
        {
            var wasNewApi = Session.IsNewApi;
            Session.IsNewApi = newApi;
            try
            {
                var card = new CardResponse { ar_code = arCode, ar_card = arCard, pazzle = new[] { 1, 0, 1 }, puzzles = new[] { 0, 0, 3 } };

                Assert.Equal(code, card.ARCode);
                Assert.Equal(open, card.NonZeroCount);
            }
            finally
            {
                Session.IsNewApi = wasNewApi;
            }
        }
    }
}
