/*
 * Contract for device facts such as SDK level, manufacturer, model, board, brand, emulator check,
 * locale and device id, and for device actions such as keeping the screen awake, opening the store
 * or a web page, and sharing text. Enum values here are explicit integers rather than sequential,
 * so their order in source carries no meaning.
 */
namespace BatteryStatusXamarin.Services
{
    public enum AndroidVersionCodes
    {
        Base = 1,
        Base11 = 2,
        Cupcake = 3,
        CurDevelopment = 10000,
        Donut = 4,
        Eclair = 5,
        Eclair01 = 6,
        EclairMr1 = 7,
        Froyo = 8,
        Gingerbread = 9,
        GingerbreadMr1 = 10,
        Honeycomb = 11,
        HoneycombMr1 = 12,
        HoneycombMr2 = 13,
        IceCreamSandwich = 14,
        IceCreamSandwichMr1 = 15,
        JellyBean = 16,
        JellyBeanMr1 = 17,
        JellyBeanMr2 = 18,
        Kitkat = 19,
        KitkatWatch = 20,
        Lollipop = 21,
        LollipopMr1 = 22
    }

    public enum DisplayMetricsDensity
    {
        D400 = 400,
        D560 = 560,
        /// <summary>
        /// Default and Medium share 160, so converting 160 to text may yield either name.
        /// </summary>
        Default = 160,
        High = 240,
        Low = 120,
        Medium = 160,
        Tv = 213,
        Xhigh = 320,
        Xxhigh = 480,
        Xxxhigh = 640
    }

    public interface IDevice
    {
        AndroidVersionCodes SdkVersion { get; }
        string Manufacturer { get; }
        string Model { get; }
        string Board { get; }
        string DeviceIndustrial { get; }
        string Brand { get; }
        void KeepAwake(bool keep);
        void InitializeOrientation();
        bool IsEmulator();
        void OpenMarket(string appPackageName);
        void OpenWebpage(string address);
        void ShareOnGooglePlus(string text, string url);
        void SendAction(string subject, string text, string package);
        string GetLocale();
        string GetUniqueDeviceId();
    }
}
