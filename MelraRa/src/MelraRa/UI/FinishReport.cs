/*
 * Report page that shows a localized count of successful abacus runs and lets the user either
 * advance to the next setup page or go to the error page.
 */
using TMPro;
using Utils;

namespace MelraRa.UI
{
    class FinishReport : Page
    {
        public TextMeshProUGUI countText;
        public Page errorPage;
        
        public void Init(int numAbacusSuccess)
        {
            // The localized template takes the count as its {0} argument.
            countText.text = string.Format(Session.GetLanguageString("FinishReportText"), numAbacusSuccess);
        }

        public void Yes()
        {
            Singleton<SetupPages>.I.NextPage();
        }

        public void No()
        {
            Singleton<SetupPages>.I.ShowPage(errorPage);
        }
    }
}
