// Stands in for the game's ad service (a banner ad unit from the ad network's SDK, not among the game's sources):
// a banner is requested, shown and hidden; nothing is loaded or displayed.
namespace GameCore
{
    public static class AdsProvider
    {
        public static Banner AdUnitBanner;
        public static bool ShowAfterLoadingBanner;

        public static void RequestNewBannerAddUnit(bool showAfterLoading)
        {
            ShowAfterLoadingBanner = showAfterLoading;
            AdUnitBanner = new Banner();
            if (ShowAfterLoadingBanner) AdUnitBanner.Show();
        }

        public class Banner
        {
            public bool Shown { get; private set; }

            public void Show()
            {
                Shown = true;
            }

            public void Hide()
            {
                Shown = false;
            }
        }
    }
}
