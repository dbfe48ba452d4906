/*
 * Error page whose forward step also restarts blue-mode setup through the start page's blue
 * handler.
 */
namespace MelraRa.UI
{
    class Page2Error : Page
    {
        public override void ToNext()
        {
            base.ToNext();
            Singleton<SetupPages>.I.GetPage<StartPage>().OnBlueLed();
        }
    }
}
