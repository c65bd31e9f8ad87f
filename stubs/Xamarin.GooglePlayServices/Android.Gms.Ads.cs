// Stand-in for Google Play services Ads (AdMob): the banner view and its request; no ad is ever served.
using Android.Content;
using Android.Locations;
using Android.Views;

namespace Android.Gms.Ads
{
    public sealed class AdSize : Java.Lang.Object
    {
        AdSize() { }
        public static AdSize SmartBanner { get; } = new AdSize();
    }

    public sealed class AdRequest : Java.Lang.Object
    {
        AdRequest(Location location) { Location = location; }
        internal Location Location { get; }

        public sealed class Builder : Java.Lang.Object
        {
            Location _location;

            public Builder() { }
            public Builder SetLocation(Location location) { _location = location; return this; }
            public AdRequest Build() => new AdRequest(_location);
        }
    }

    /// <summary>An empty banner: a load is never answered with an ad, so the view stays empty.</summary>
    public class AdView : ViewGroup
    {
        public AdView(Context context) : base(context) { }

        public AdSize AdSize { get; set; }
        public string AdUnitId { get; set; }

        public void LoadAd(AdRequest adRequest) { }
    }
}
