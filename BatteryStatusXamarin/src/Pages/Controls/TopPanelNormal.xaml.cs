/*
 * A header view with a bindable page title that can be hidden, bound to the main view model from
 * App.Locator. After construction it sizes its right-side image and title area from the screen's
 * shorter side, then hides the hamburger menu when the navigation bar ignores the page. A menu tap
 * opens the drawer.
 */
using System;
using System.Linq.Expressions;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using BatteryStatusXamarin.Services;
using System.Threading.Tasks;

namespace BatteryStatusXamarin.Pages.Controls
{
public partial class TopPanelNormal : ContentView
{
    /// <summary>
    /// The title defaults to an empty string.
    /// </summary>
    public static BindableProperty PageTitleProperty = BindableProperty.Create<TopPanelNormal, string> (o => o.PageTitle, string.Empty);

    public string PageTitle {
        get { return (string)GetValue (PageTitleProperty); }
        set { SetValue (PageTitleProperty, value); }
    }

    public static BindableProperty HideTitleProperty = BindableProperty.Create<TopPanelNormal, bool> (o => o.HideTitle, false, propertyChanged: OnHideTitleChanged);

    public bool HideTitle {
        get { return (bool)GetValue (HideTitleProperty); }
        set { SetValue (HideTitleProperty, value); }
    }

    /// <summary>
    /// Runs only when HideTitle actually changes, so the title stays visible until HideTitle is set
    /// to true.
    /// </summary>
    static void OnHideTitleChanged (BindableObject bindable, bool oldvalue, bool newvalue)
    {
        TopPanelNormal topPanel = bindable as TopPanelNormal;
        if (newvalue)
            topPanel.title.IsVisible = false;
        else
            topPanel.title.IsVisible = true;
    }

    public TopPanelNormal ()
    {
        InitializeComponent ();
        BindingContext = App.Locator.Main;
        InitializeUI ();
    }

    public void InitializeUI ()
    {
        // The work is queued asynchronously, so the constructor returns before any sizing has been
        // applied.
        Device.BeginInvokeOnMainThread (async () => {
            var device = DependencyService.Get<IDevice> ();
            // A Japanese locale gets a 100-wide app name grid and every other locale gets 130.
            if (device.GetLocale ().ToLower ().StartsWith ("ja"))
                appNameGrid.WidthRequest = 100;
            else
                appNameGrid.WidthRequest = 130;

            var display = DependencyService.Get<IDisplay> ();
            // Polls every 10 ms until a concrete orientation is reported, so the screen dimensions
            // below can be read.
            while (display.Orientation == Orientation.Any) {
                await Task.Delay (10);
            }

            // The shorter side keeps the size the same in portrait and landscape: 360 gives width
            // 151 and height 151 × 219 / 453 = 73.
            double baseWidth = display.WidthDp > display.HeightDp ? display.HeightDp : display.WidthDp;
            double widthRatio = 0.41944444444444445;
            double width = baseWidth * widthRatio;
            double height = width * 219 / 453;
            TopBgRight3Img.WidthRequest = width;
            TopBgRight3Img.HeightRequest = height;
            RightPanel.HeightRequest = height;

            // The title area takes 70% of the image's width and height.
            titleGrid.WidthRequest = width * 0.7;
            titleGrid.HeightRequest = height * 0.7;

            await Task.Delay (100);

            if (App.Locator.NavigationBar.IgnorePage ())
            hamburgerMenu.IsVisible = false;
        });
    }

    void ShowDrawer (object sender, EventArgs args)
    {
    App.Locator.NavigationBar.OpenBar (true, false);
    }
}
}
