/*
 * Declares two enums: MenuType lists navigable pages, and ShareDestination lists targets for
 * sharing. Neither has explicit values, so each member's number is its position counting from
 * zero, and reordering members changes stored or compared values.
 */
using GalaSoft.MvvmLight;
using Xamarin.Forms;
using BatteryStatusXamarin.Helpers;

namespace BatteryStatusXamarin.Model
{
    public enum MenuType
    {
        MainPage,     
        Statistics,
        Log,
        Charts,
        Settings,
        About,
        Feedback,
        GoProPage,
        ActivitiesBatteryUsage,
        CalibrateActivities,
        CalibrationTests,
        CalibrationResults,
        MainChart,
        BatteryUsage,
        CustomModes
    }

    public enum ShareDestination
    {
        Store,
        Facebook,
        Twitter,
        GooglePlus,
        Email,
        Apps,
        Weibo,
        Line,
        WhatsApp,
        KakaoTalk,
        WeChat,
        VK
    }
}
