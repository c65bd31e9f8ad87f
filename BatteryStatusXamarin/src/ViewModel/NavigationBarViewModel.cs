/*
 * Drives a slide-in navigation drawer and the page switches it starts. Menu items are built once,
 * and a selection flows through SelectedPageItem and SelectedPageChanged into
 * SelectedPageChangedInternal. That method detaches the drawer view from the current page, clears
 * the modal stack, pushes the chosen page and re-attaches the drawer to it. Touch handlers
 * (ShowBarEdge, HandleBarOnMoveEvent, HandleBarOnUpEvent) drag the drawer layout and fade the
 * overlay, sharing the Opened, EdgeVisible and Manipulating flags plus _lastX and _cancelUpHandle.
 * Nothing animates until View is assigned, which also sets Initialized.
 */
using BatteryStatusXamarin.Helpers;
using BatteryStatusXamarin.Model;
using BatteryStatusXamarin.Pages.Controls;
using BatteryStatusXamarin.Services;
using Xamarin.Forms;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Runtime.CompilerServices;
using System;
using GalaSoft.MvvmLight;
using Shared.Services;
using Task = System.Threading.Tasks.Task;

namespace BatteryStatusXamarin.ViewModel
{
    public class NavigationBarViewModel : ViewModelBase
    {
        /// <summary>
        /// Screen metrics service; it must be set before BarWidth is assigned, because the BarWidth
        /// setter multiplies by its Density.
        /// </summary>
        private IDisplay _display;
        private View _overlay;
        private View _layout;

        /// <summary>
        /// Page that currently hosts the drawer view; its Content is cast to Grid whenever the
        /// drawer is attached or detached.
        /// </summary>
        public ContentPage PageSelection;

        private NavigationBar _view;
        public NavigationBar View
        {
            get
            {
                return _view;
            }
            set
            {
                _view = value;
                // The page content must be a Grid with at least two children: child 0 is the
                // fading overlay and child 1 is the sliding drawer layout.
                _overlay = ((Grid)value.Content).Children[0];
                _layout = ((Grid)value.Content).Children[1];
                Initialized = true;
            }
        }

        /// <summary>
        /// Stays false until View is assigned; OpenBar, CloseBar and the touch handlers return
        /// early while it is false, so they never touch null _overlay or _layout.
        /// </summary>
        private bool Initialized;

        /// <summary>
        /// IgnorePage compares the type name of the topmost modal page against these names.
        /// </summary>
        private string[] _pagesToIgnore = new string[] { nameof(Pages.MainChartPage), nameof(Pages.CalibrateActivities), nameof(Pages.CalibrationResults), nameof(Pages.CalibrationTests), nameof(Pages.DateRangeSelector), nameof(Pages.SettingsGeneral), nameof(Pages.SettingsNotifications), nameof(Pages.SettingsWidget), nameof(Pages.SendFeedback), nameof(Pages.ShareReview) };

        public NavigationBarViewModel()
        {
            // Builds the menu and selects its first item before _display exists; this is fine
            // because the SelectedPageItem setter does not use _display.
            SetMenuItems();
            _display = DependencyService.Get<IDisplay>();
            // BarWidth is in device-independent units; its setter also derives BarWidthPx, e.g.
            // 320 at density 3 gives 960.
            BarWidth = 320;
            // The edge handle is 5% of the screen width, e.g. 18 on a 360-wide screen, which is 54
            // pixels at density 3.
            BarOpenHandleWidth = _display.WidthDp * 0.05;
            BarOpenHandleYPx = 100 * _display.Density;
        }

        public void SetMenuItems()
        {
            // Replaces the collection through the property, so bindings get one MenuItems change
            // instead of one per added item.
            MenuItems = new ObservableCollection<NavigationDrawerItem>();

            // Items appear in the drawer in the order they are added; index 0 must stay the main
            // page because it becomes the default selection.
            MenuItems.Add(new NavigationDrawerItem()
            {
                Name = Shared.Resources.AppResources.Dashboard,
                MenuType = MenuType.MainPage,
                Icon = "ic_dashboard",
                StyleId = "Dashboard"
            });
            MenuItems.Add(new NavigationDrawerItem()
            {
                Name = Shared.Resources.AppResources.TimeLeftByActivity,
                MenuType = MenuType.ActivitiesBatteryUsage,
                Icon = "ic_activities",
                StyleId = "TimeLeftByActivity"
            });
            // Choosing this item does not navigate; the SelectedPageItem setter diverts it to a
            // system setting shortcut.
            MenuItems.Add(new NavigationDrawerItem()
            {
                Name = Shared.Resources.AppResources.ShortcutBatteryUsage,
                MenuType = MenuType.BatteryUsage,
                Icon = "ic_batteryusage_white2",
                StyleId = "BatteryUsage"
            });
            MenuItems.Add(new NavigationDrawerItem()
            {
                Name = Shared.Resources.AppResources.Statistics,
                MenuType = MenuType.Statistics,
                Icon = "ic_statistics",
                StyleId = "Statistics"
            });
            MenuItems.Add(new NavigationDrawerItem()
            {
                Name = Shared.Resources.AppResources.Log,
                MenuType = MenuType.Log,
                Icon = "ic_log",
                StyleId = "Log"
            });
            MenuItems.Add(new NavigationDrawerItem()
            {
                Name = Shared.Resources.AppResources.Charts,
                MenuType = MenuType.Charts,
                Icon = "ic_charts",
                StyleId = "Charts"
            });
            MenuItems.Add(new NavigationDrawerItem()
            {
                Name = Shared.Resources.AppResources.CustomModes,
                MenuType = MenuType.CustomModes,
                Icon = "ic_custom_modes",
                StyleId = "CustomModes"
            });
            MenuItems.Add(new NavigationDrawerItem()
            {
                Name = Shared.Resources.AppResources.Settings,
                MenuType = MenuType.Settings,
                Icon = "ic_settings",
                StyleId = "Settings"
            });
            MenuItems.Add(new NavigationDrawerItem()
            {
                Name = Shared.Resources.AppResources.Feedback,
                MenuType = MenuType.Feedback,
                Icon = "ic_favorite_white_48dp",
                StyleId = "Feedback"
            });
            MenuItems.Add(new NavigationDrawerItem()
            {
                Name = Shared.Resources.AppResources.RemoveAdsHeader,
                MenuType = MenuType.GoProPage,
                Icon = "ic_premium_white",
                StyleId = "GoProPage"
            });
            MenuItems.Add(new NavigationDrawerItem()
            {
                Name = Shared.Resources.AppResources.AboutFirstUpper,
                MenuType = MenuType.About,
                Icon = "ic_about",
                StyleId = "About"
            });

            // Selects the main page item through the property setter, which raises
            // SelectedPageItem and leaves _changePage untouched.
            SelectedPageItem = MenuItems[0];
        }

        private bool _changePage = true; // Fix to change the color when clicking on batteryusageview since we are not moving from page to page but from view to view 
        /// <summary>
        /// A false _changePage swallows exactly one call and rearms the flag. The BatteryUsage
        /// branch of the SelectedPageItem setter and the page resync method set it to false, so
        /// their selection change does not start a navigation.
        /// </summary>
        public void SelectedPageChanged(object sender, EventArgs<NavigationDrawerItem> args)
        {
            if (_changePage)
            {
                SelectedPageChangedInternal();
            }
            else
            {
                _changePage = true;
            }
        }


        /// <summary>
        /// async void, so callers cannot await it and exceptions are not returned to them. Steps
        /// run in order: close the drawer instantly, detach it from the old page, pop the old
        /// modals, record the page, place the drawer in the new grid, push the new page and
        /// re-attach the drawer.
        /// </summary>
        private async void SelectedPageChangedInternal()
        {
            if(View != null)
            {
                CloseBar(true);
            }
            // Detaching has to happen while PageSelection still points at the old page, because
            // the helper reads the grid from PageSelection.
            RemoveNavigationBarFromCurrentPage();
            // Pops without animation until the modal stack is empty, so the new page is pushed
            // onto a bare main page rather than on top of older modals.
            while (PageSelection != null && PageSelection.Navigation.ModalStack.Count > 0)
            {
                await PageSelection.Navigation.PopModalAsync(false);
            }

            // Both services receive the enum name, e.g. "Statistics", as the page identifier.
            Xamarin.Forms.DependencyService.Get<IAppInfo>().Trait(SelectedPageItem.MenuType.ToString());
            Xamarin.Forms.DependencyService.Get<IAnalyticsManager>().SetPage(SelectedPageItem.MenuType.ToString());

            // Row 1 is the default, and only the main page overrides it to row 0. These spans must
            // match SetNavigationBarGrid, which restores the same placement without navigating.
            Grid.SetRow(View, 1);
            switch (SelectedPageItem.MenuType)
            {
                case MenuType.MainPage: 
                    // The main page is reused from the locator rather than created, and it is
                    // never pushed because it sits beneath the modal stack.
                    PageSelection = App.Locator.Main.MainPage;
                    Grid.SetRow(View, 0);
                    Grid.SetRowSpan(View, 1);
                    Grid.SetColumnSpan(View, 1);
                    ((Pages.MainPage)PageSelection).SetChargingMarkers();
                    break;
                case MenuType.ActivitiesBatteryUsage: 
                    // Every branch except the main page builds a fresh page instance, so each
                    // selection starts that page with new state.
                    PageSelection = new Pages.ActivitiesBatteryUsage(); 
                    Grid.SetRowSpan(View, 2);
                    Grid.SetColumnSpan(View, 1);
                    await App.Locator.Main.MainPage.Navigation.PushModalAsync(PageSelection);
                    break;
                case MenuType.Statistics: 
                    PageSelection = new Pages.Statistics();
                    Grid.SetRowSpan(View, 2);
                    Grid.SetColumnSpan(View, 1);
                    await App.Locator.Main.MainPage.Navigation.PushModalAsync(PageSelection);
                    break;
                case MenuType.Log: 
                    PageSelection = new Pages.Log();
                    Grid.SetRowSpan(View, 4);
                    Grid.SetColumnSpan(View, 1);
                    await App.Locator.Main.MainPage.Navigation.PushModalAsync(PageSelection); 
                    break;
                case MenuType.Charts: 
                    PageSelection = new Pages.Charts();
                    Grid.SetRowSpan(View, 3);
                    Grid.SetColumnSpan(View, 1);
                    await App.Locator.Main.MainPage.Navigation.PushModalAsync(PageSelection);
                    break;
                case MenuType.CustomModes: 
                    PageSelection = new Pages.CustomModes();
                    Grid.SetRowSpan(View, 1);
                    Grid.SetColumnSpan(View, 1);
                    await App.Locator.Main.MainPage.Navigation.PushModalAsync(PageSelection);
                    break;
                case MenuType.Settings:
                    PageSelection = new Pages.Settings();
                    Grid.SetRowSpan(View, 2);
                    Grid.SetColumnSpan(View, 1);
                    await App.Locator.Main.MainPage.Navigation.PushModalAsync(PageSelection);
                    break;
                case MenuType.Feedback: 
                    PageSelection = new Pages.Feedback();
                    Grid.SetRowSpan(View, 1);
                    Grid.SetColumnSpan(View, 1);
                    await App.Locator.Main.MainPage.Navigation.PushModalAsync(PageSelection);
                    break;
                case MenuType.GoProPage: 
                    PageSelection = new Pages.GoProPage();
                    Grid.SetRowSpan(View, 1);
                    Grid.SetColumnSpan(View, 1);
                    await App.Locator.Main.MainPage.Navigation.PushModalAsync(PageSelection);
                    break;
                case MenuType.About: 
                    PageSelection = new Pages.About();
                    Grid.SetRowSpan(View, 1);
                    Grid.SetColumnSpan(View, 1);
                    await App.Locator.Main.MainPage.Navigation.PushModalAsync(PageSelection);
                    break;
            }
            // Runs after the awaited push, so the drawer is added to the grid of the page that was
            // just shown.
            AddNavigationBarToNewPage();
        }

        private void RemoveNavigationBarFromCurrentPage()
        {
            if(View != null)
            {
                if(PageSelection != null)
                {
                    // Throws if the page's Content is not a Grid; every page that hosts the drawer
                    // must use a Grid root.
                    Grid parentContent = (Grid)PageSelection.Content;
                    // The Contains check makes removal a no-op when the drawer was never attached
                    // or was already removed.
                    if (parentContent.Children.Contains(View))
                    {
                        parentContent.Children.Remove(View);
                    }
                }
            }
        }

        private void AddNavigationBarToNewPage()
        {
            if (View != null && PageSelection != null)
            {
                Grid parentContent = (Grid)PageSelection.Content;
                // Guards against adding the same view twice when both navigation paths attach to
                // the page that already hosts it.
                if (!parentContent.Children.Contains(View))
                {
                    // The drawer becomes the grid's last child, placed by the row and span values
                    // set earlier.
                    parentContent.Children.Add(View);
                }
            }
        }

        /// <summary>
        /// Same row and span table as in SelectedPageChangedInternal, for the case where the page
        /// already exists and only the drawer's placement must change.
        /// </summary>
        private void SetNavigationBarGrid(MenuType type)
        {
            Grid.SetRow(View, 1);
            switch (type)
            {
                case MenuType.MainPage: Grid.SetRow(View, 0); Grid.SetRowSpan(View, 1); Grid.SetColumnSpan(View, 1); break;
                case MenuType.ActivitiesBatteryUsage: Grid.SetRowSpan(View, 2); Grid.SetColumnSpan(View, 1); break;
                case MenuType.Statistics: Grid.SetRowSpan(View, 2); Grid.SetColumnSpan(View, 1); break;
                case MenuType.Log: Grid.SetRowSpan(View, 4); Grid.SetColumnSpan(View, 1); break;
                case MenuType.Charts: Grid.SetRowSpan(View, 3); Grid.SetColumnSpan(View, 1); break;
                case MenuType.CustomModes: Grid.SetRowSpan(View, 1); Grid.SetColumnSpan(View, 1); break;
                case MenuType.Settings: Grid.SetRowSpan(View, 2); Grid.SetColumnSpan(View, 1); break;
                case MenuType.Feedback: Grid.SetRowSpan(View, 1); Grid.SetColumnSpan(View, 1); break;
                case MenuType.GoProPage: Grid.SetRowSpan(View, 1); Grid.SetColumnSpan(View, 1); break;
                case MenuType.About: Grid.SetRowSpan(View, 1); Grid.SetColumnSpan(View, 1); break;
            }
        }



        /// <summary>
        /// Returns true when the top page's type name is in _pagesToIgnore. If the main page is
        /// null, the null-conditional count is null, the comparison is false and the method returns
        /// false.
        /// </summary>
        public bool IgnorePage()
        {
            if(App.Locator.Main.MainPage?.Navigation.ModalStack.Count >= 0)
            {
                string name = GetLastPageOnStackName();
                return (_pagesToIgnore.Contains(name));
            }
            return false;
        }

        /// <summary>
        /// Returns the type name of the topmost modal page, or "MainPage" when the stack is empty.
        /// Any exception, such as a null main page, falls back to "MainPage" as well.
        /// </summary>
        public string GetLastPageOnStackName()
        {
            try
            {
                return App.Locator.Main.MainPage.Navigation.ModalStack.Count > 0 ? App.Locator.Main.MainPage.Navigation.ModalStack.Last().GetType().Name : nameof(Pages.MainPage);
            }
            catch { }
            return nameof(Pages.MainPage);
        }

        /// <summary>
        /// Brings the selection and the drawer's host page back in line with whatever page is
        /// actually on top.
        /// </summary>
        public async void FixPageSelection()
        {
            // Matching relies on page class names equalling MenuType names, e.g. the Statistics
            // page matches MenuType.Statistics. A page with no such enum name gives null.
            NavigationDrawerItem currentMenu = MenuItems.FirstOrDefault(s => s.MenuType.ToString() == GetLastPageOnStackName());

            // && binds tighter than ||, so it returns when nothing matched, or when the main page
            // is on top with no modals and is already selected.
            if (currentMenu == null || currentMenu.MenuType == MenuType.MainPage && (App.Locator.Main.MainPage == null || App.Locator.Main.MainPage?.Navigation.ModalStack.Count == 0) && _selectedPageItem != null && _selectedPageItem.MenuType == MenuType.MainPage)
                return;

            // Writes the backing field directly, without a change notification, so the later
            // property assignment is the only one bindings see.
            _selectedPageItem = currentMenu;
            RemoveNavigationBarFromCurrentPage();

            // Fix pageselection if app is not fully loaded
            if (App.Locator.Main.MainPage?.Navigation.ModalStack.Count > 0)
            {
                // Takes the topmost modal as the host page; this cast throws if that modal is not
                // a ContentPage.
                PageSelection = (ContentPage)App.Locator.Main.MainPage.Navigation.ModalStack.Last();
            }
            else
            {
                PageSelection = App.Locator.Main.MainPage;
            }

            SetNavigationBarGrid(currentMenu.MenuType);
            AddNavigationBarToNewPage();
            // Arms the one-shot guard so that the SelectedPageChanged raised by the coming
            // assignment does not navigate again.
            _changePage = false;
            await Task.Delay(100);
            // After the 100 ms delay the setter raises SelectedPageItem even though the field
            // already holds this item, because the setter has no equality check.
            SelectedPageItem = currentMenu;
        }
        private ObservableCollection<NavigationDrawerItem> _menuItems = new ObservableCollection<NavigationDrawerItem>();
        public ObservableCollection<NavigationDrawerItem> MenuItems
        {
            get { return _menuItems; }
            set
            {
                // Reference equality: assigning the same collection raises nothing.
                if (_menuItems == value)
                {
                    return;
                }
                _menuItems = value;
                RaisePropertyChanged("MenuItems");
            }
        }

        private NavigationDrawerItem _selectedPageItem;
        public NavigationDrawerItem SelectedPageItem
        {
            get
            {
                return _selectedPageItem;
            }
            set
            {
                // Use Battery instead of BatteryUsage-viewmodel since we are not moving from page to page
                if (value != null && value.MenuType == MenuType.BatteryUsage)
                {
                    _changePage = false; // Variable to not get back the SelectedPageItem when changing color
                    try
                    {
                        Xamarin.Forms.DependencyService.Get<IAppInfo>().Trait("BatteryUsageByApps");
                        Xamarin.Forms.DependencyService.Get<IAnalyticsManager>().SetPage("BatteryUsageByApps");
                        Xamarin.Forms.DependencyService.Get<ISettingsService>().OpenSetting(Shared.Model.SettingShortcut.BatteryUsage);
                    }
                    catch { }
                }
                else
                {
                    _selectedPageItem = value;
                    // Raised on every assignment, even when value equals the current item.
                    RaisePropertyChanged("SelectedPageItem");
                }
            }
        }

        private bool _opened;
        public bool Opened
        {
            get { return _opened; }
            set
            {
                if (_opened == value)
                {
                    return;
                }
                _opened = value;
                RaisePropertyChanged("Opened");
            }
        }

        private bool _edgeVisible;
        public bool EdgeVisible
        {
            get { return _edgeVisible; }
            set
            {
                if (_edgeVisible == value)
                {
                    return;
                }
                _edgeVisible = value;
                RaisePropertyChanged("EdgeVisible");
            }
        }

        private bool _manipulating;
        public bool Manipulating
        {
            get { return _manipulating; }
            set
            {
                if (_manipulating == value)
                {
                    return;
                }
                _manipulating = value;
                RaisePropertyChanged("Manipulating");
            }
        }

        private int _barWidth;
        public int BarWidth
        {
            get { return _barWidth; }
            set
            {
                if (_barWidth == value)
                {
                    return;
                }
                _barWidth = value;
                // Keeps the pixel width in step, e.g. 320 at density 3 gives 960.
                // HandleBarOnMoveEvent compares raw touch X against that pixel value.
                BarWidthPx = value * _display.Density;
                RaisePropertyChanged("BarWidth");
            }
        }

        private double _barWidthPx;
        public double BarWidthPx
        {
            get { return _barWidthPx; }
            set
            {
                if (_barWidthPx == value)
                {
                    return;
                }
                _barWidthPx = value;
                RaisePropertyChanged("BarWidthPx");
            }
        }
        
        private double _barOpenHandleWidth;
        public double BarOpenHandleWidth
        {
            get { return _barOpenHandleWidth; }
            set
            {
                if (_barOpenHandleWidth == value)
                {
                    return;
                }
                _barOpenHandleWidth = value;
                // Same dp-to-pixel conversion as BarWidth; ShowBarEdge and HandleBarOnMoveEvent
                // compare raw X against the pixel value.
                BarOpenHandleWidthPx = value * _display.Density;
                RaisePropertyChanged("BarOpenHandleWidth");
            }
        }
        private double _barOpenHandleWidthPx;
        public double BarOpenHandleWidthPx
        {
            get { return _barOpenHandleWidthPx; }
            set
            {
                if (_barOpenHandleWidthPx == value)
                {
                    return;
                }
                _barOpenHandleWidthPx = value;
                RaisePropertyChanged("BarOpenHandleWidthPx");
            }
        }
        
        private double _barOpenHandleYPx;
        public double BarOpenHandleYPx
        {
            get { return _barOpenHandleYPx; }
            set
            {
                if (_barOpenHandleYPx == value)
                {
                    return;
                }
                _barOpenHandleYPx = value;
                RaisePropertyChanged("BarOpenHandleYPx");
            }
        }

        private bool _cancelUpHandle;
        /// <summary>
        /// True when feedback is to be shown while the main page has no modals on top. Opening,
        /// peeking and dragging are then refused, but CloseBar still works.
        /// </summary>
        private bool KeepClosed
        {
            get
            {
                return App.Locator.Main.ShowFeedback && App.Locator.Main.MainPage.Navigation.ModalStack.Count == 0;
            }
        }

        /// <summary>
        /// force sets _cancelUpHandle so that an up-event handler already queued skips its open or
        /// close decision. fast sets the final position with no animation.
        /// </summary>
        public async void OpenBar(bool force = false, bool fast = false)
        {
            if (KeepClosed || !Initialized)
                return;
            if (force)
            {
                _cancelUpHandle = true;
            }
            View.Content.IsVisible = true;
            if (fast)
            {
                _layout.TranslationX = 0;
                _overlay.Opacity = 1;
            }
            else
            {
                // The slide is not awaited, so it runs alongside the 250 ms fade. Opened and
                // EdgeVisible change only after the fade completes.
                _layout.TranslateTo(0, 0, 250, Easing.CubicOut);
                await _overlay.FadeTo(1, 250, Easing.CubicOut);
            }
            Opened = true;
            EdgeVisible = true;
        }

        /// <summary>
        /// Does not check KeepClosed, so the drawer can always be closed once initialized.
        /// </summary>
        public async void CloseBar(bool fast = false)
        {
            if (!Initialized)
                return;
            if (fast)
            {
                // Moves the layout fully off-screen to the left, e.g. TranslationX -320 for a
                // width of 320.
                _layout.TranslationX = -BarWidth;
                _overlay.Opacity = 0;
            }
            else
            {
                _layout.TranslateTo(-BarWidth, 0, 200, Easing.CubicOut);
                await _overlay.FadeTo(0, 250, Easing.CubicOut);
            }
            // The content is hidden only after the fade completes, so the overlay stays visible
            // until it is transparent.
            View.Content.IsVisible = false;
            Opened = false;
            EdgeVisible = false;
        }

        /// <summary>
        /// rawX is in pixels and is compared with BarOpenHandleWidthPx. The peek leaves
        /// BarOpenHandleWidth visible, e.g. 320 and 18 give TranslationX -302, and the overlay goes
        /// to half opacity.
        /// </summary>
        public async void ShowBarEdge(double rawX)
        {
            if (KeepClosed || !Initialized)
                return;
            if (!Opened && !EdgeVisible && rawX <= BarOpenHandleWidthPx)
            {
                View.Content.IsVisible = true;
                _layout.TranslateTo(-BarWidth + BarOpenHandleWidth, 0, 250, Easing.CubicOut);
                await _overlay.FadeTo(0.5, 250, Easing.CubicOut);
                EdgeVisible = true;
            }
        }

        public void HandleBarOnUpEvent()
        {
            if (!Initialized)
                return;
            // The 10 ms delay on the main thread gives a forced OpenBar on the same gesture time
            // to set _cancelUpHandle before the decision is read.
            Device.BeginInvokeOnMainThread(async () =>
            {
                await Task.Delay(10);
                if (!_cancelUpHandle)
                {
                    // A peeked edge that was never dragged is closed again.
                    if (EdgeVisible && !Opened && !Manipulating)
                    {
                        CloseBar();
                    }
                    else if (Manipulating && !Opened)
                    {
                        // Dragging from closed opens unless under a third of the drawer is
                        // showing, e.g. for 320 it closes when TranslationX is below about -213.3.
                        if (_layout.TranslationX < -BarWidth * (2.0 / 3.0))
                        {
                            CloseBar();
                        }
                        else
                        {
                            OpenBar();
                        }
                    }
                    else if (Manipulating && Opened)
                    {
                        // BarWidth is an int, so this is integer division: -320 / 3 is -106. The
                        // drawer stays open when TranslationX is at or above that.
                        if (_layout.TranslationX >= -BarWidth / 3)
                        {
                            // Within 10 units of fully open it snaps into place with no animation.
                            if (_layout.TranslationX >= -10)
                            {
                                OpenBar(false, true);
                            }
                            else
                            {
                                OpenBar();
                            }
                        }
                        else
                        {
                            CloseBar();
                        }
                    }
                }
                // Reset on every up event, even a cancelled one, so the next gesture starts with
                // no stale drag origin or cancel flag.
                Manipulating = false;
                _lastX = -1;
                _cancelUpHandle = false;
            });
        }

        /// <summary>
        /// -1 means no earlier move sample, so the first move of a drag only records its position.
        /// </summary>
        private double _lastX = -1;
        public void HandleBarOnMoveEvent(double rawX)
        {
            if (KeepClosed || !Initialized)
                return;
            // A drag starts when the drawer is closed and the touch is inside the edge handle, or
            // when it is open and the touch is inside the drawer's pixel width.
            if (!Manipulating && !Opened && rawX <= BarOpenHandleWidthPx)
            {
                Manipulating = true;
            }
            else if (!Manipulating && Opened && rawX <= App.Locator.NavigationBar.BarWidthPx)
            {
                Manipulating = true;
            }

            if (Manipulating)
            {
                if (!View.Content.IsVisible)
                {
                    View.Content.IsVisible = true;
                }
                if (_lastX >= 0)
                {
                    // The delta is applied only while TranslationX lies in [-BarWidth, 0]. Pixels
                    // become units through Density, e.g. a 60 px move at density 3 adds 20.
                    if (_layout.TranslationX <= 0 && _layout.TranslationX >= -BarWidth)
                    {
                        _layout.TranslationX += (rawX - _lastX) / Xamarin.Forms.DependencyService.Get<IDisplay>().Density;
                    }
                    // Clamps any overshoot from the addition back into the allowed range.
                    if (_layout.TranslationX > 0)
                    {
                        _layout.TranslationX = 0;
                    }
                    if (_layout.TranslationX < -BarWidth)
                    {
                        _layout.TranslationX = -BarWidth;
                    }
                    // Overlay opacity follows how much of the drawer shows, e.g. TranslationX -160
                    // with width 320 gives 0.5.
                    _overlay.Opacity = (BarWidth + _layout.TranslationX) / BarWidth;
                }
                _lastX = rawX;
            }
        }
    }
}
