// Stand-in for Amazon Mobile Ads: no ad is ever served, so each load is answered later, on the main thread, with "failed to load".
using System.Collections.Generic;
using Android.App;
using Android.OS;

namespace com.amazon.mas.cpt.ads
{
    public delegate void AdFailedToLoadDelegate(Ad ad);
    public delegate void AdLoadedDelegate(Ad ad);
    public delegate void AdCollapsedDelegate(Ad ad);
    public delegate void AdDismissedDelegate(Ad ad);
    public delegate void AdExpandedDelegate(Ad ad);
    public delegate void AdResizedDelegate(AdPosition position);

    public enum AdFit { AD_FIT_TO_SCREEN_WIDTH }
    public enum Dock { DOCK_BOTTOM }
    public enum HorizontalAlign { HA_CENTER }

    public class ApplicationKey
    {
        public string StringValue { get; set; }
    }

    public class Placement
    {
        public AdFit AdFit { get; set; }
        public Dock Dock { get; set; }
        public HorizontalAlign HorizontalAlign { get; set; }
    }

    public class Ad
    {
        internal Ad() { }
    }

    public class AdPosition { }

    public class LoadingStarted { }

    public interface IAmazonMobileAds
    {
        void SetCurrentAndroidActivity(Activity activity);
        void SetApplicationKey(ApplicationKey applicationKey);
        void AddAdFailedToLoadListener(AdFailedToLoadDelegate responseDelegate);
        void AddAdLoadedListener(AdLoadedDelegate responseDelegate);
        void AddAdCollapsedListener(AdCollapsedDelegate responseDelegate);
        void AddAdDismissedListener(AdDismissedDelegate responseDelegate);
        void AddAdExpandedListener(AdExpandedDelegate responseDelegate);
        void AddAdResizedListener(AdResizedDelegate responseDelegate);
        Ad CreateFloatingBannerAd(Placement placement);
        LoadingStarted LoadAndShowFloatingBannerAd(Ad ad);
    }

    public abstract class AmazonMobileAdsImpl : IAmazonMobileAds
    {
        public static IAmazonMobileAds Instance { get; } = new Service();

        readonly List<AdFailedToLoadDelegate> _failedToLoad = new List<AdFailedToLoadDelegate>();

        // Nothing is shown and nothing is asked of a server, so neither the activity nor the key is needed.
        public void SetCurrentAndroidActivity(Activity activity) { }
        public void SetApplicationKey(ApplicationKey applicationKey) { }

        public void AddAdFailedToLoadListener(AdFailedToLoadDelegate responseDelegate) => _failedToLoad.Add(responseDelegate);

        // No ad loads, so these events never happen.
        public void AddAdLoadedListener(AdLoadedDelegate responseDelegate) { }
        public void AddAdCollapsedListener(AdCollapsedDelegate responseDelegate) { }
        public void AddAdDismissedListener(AdDismissedDelegate responseDelegate) { }
        public void AddAdExpandedListener(AdExpandedDelegate responseDelegate) { }
        public void AddAdResizedListener(AdResizedDelegate responseDelegate) { }

        public Ad CreateFloatingBannerAd(Placement placement) => new Ad();

        /// <summary>Loading starts, and fails: each failed-to-load listener is called from the main-thread queue.</summary>
        public LoadingStarted LoadAndShowFloatingBannerAd(Ad ad)
        {
            var listeners = _failedToLoad.ToArray();
            new Handler(Looper.MainLooper).Post(() =>
            {
                foreach (var listener in listeners)
                    listener(ad);
            });
            return new LoadingStarted();
        }

        sealed class Service : AmazonMobileAdsImpl { }
    }
}
