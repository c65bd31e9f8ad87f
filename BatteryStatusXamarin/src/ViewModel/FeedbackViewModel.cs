/*
 * Backs the app's feedback screens: a full feedback page and a smaller rating pop-up on the main
 * page share these bindable texts, icons and commands. The constructor builds the share targets
 * once from the device locale. InitFeedbackPage or InitFeedbackPopUp then sets which mode the view
 * is in. Every button command hides the feedback view through the main view model and then,
 * depending on the button and that mode, opens the store, a share target, a support e-mail or a
 * modal page. ShareOptions is the single place where a chosen destination is turned into an
 * analytics event and a platform call.
 */
using System;
using System.Threading.Tasks;
using BatteryStatusXamarin.Model;
using BatteryStatusXamarin.Services;
using Xamarin.Forms;
using BatteryStatusXamarin.Pages;
using Shared.Services;
using Shared.Resources;
using System.Collections.ObjectModel;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using BatteryStatusXamarin.Helpers;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;

namespace BatteryStatusXamarin.ViewModel
{
    /// <summary>
    /// View model shared by the feedback page and the main-page pop-up. Each bindable property
    /// setter raises PropertyChanged only when the value really changes, so the view is not
    /// refreshed for repeated assignments of the same value.
    /// </summary>
    public class FeedbackViewModel : ViewModelBase
    {
        /// <summary>
        /// Icon resource names used as they stand by the view; they are never changed by this
        /// class, only through their setters.
        /// </summary>
        private string _likeIcon = "ic_mood_white_48dp";
        private string _problemIcon = "ic_feedback_white_48dp";
        private string _proIcon = "ic_premium_white";
        /// <summary>
        /// Mode flag: false for the full feedback page, true for the pop-up on the main page.
        /// LikeAppCmd reads it to choose between going straight to the store and opening the share
        /// page.
        /// </summary>
        private bool _isOnMainPage = false;
        /// <summary>
        /// Remains null until InitFeedbackPage or InitFeedbackPopUp runs, so a view bound before
        /// either call shows empty text.
        /// </summary>
        private string _rateAppQuestion;
        private string _rateAppText;
        /// <summary>
        /// The defaults of this and the font size match what InitFeedbackPage sets, so a view model
        /// used before any Init call behaves like the full page, apart from the two null texts.
        /// </summary>
        private bool _showGoPro = true;
        /// <summary>
        /// Font size for the rating question: 30 in page mode and 18 in pop-up mode.
        /// </summary>
        private double _rateAppQuestionFontSize = 30;

        /// <summary>
        /// Command fields start as null and are filled on first access of their properties. After
        /// that the same instance is returned, so bindings that read a property twice share one
        /// command.
        /// </summary>
        private RelayCommand _likeAppCmd;
        private RelayCommand _problemCmd;
        private RelayCommand _switchToProCmd;
        private RelayCommand _remindLaterCmd;
        private RelayCommand _neverRemindCmd;
        private RelayCommand _sendFeedbackCmd;

        /// <summary>
        /// Typed command whose parameter is the share destination of the tapped item. It is created
        /// lazily, like the fields above.
        /// </summary>
        private RelayCommand<ShareDestination> _shareReviewCmd;
        /// <summary>
        /// Share targets shown to the user. The field is replaced, not filled in place, when
        /// FillShareItems assigns a new list through ShareItems.
        /// </summary>
        private ObservableCollection<ShareItem> _shareItems = new ObservableCollection<ShareItem>();
        /// <summary>
        /// Separate item for leaving a store review. It is kept apart from ShareItems, and no
        /// locale list contains the Store destination.
        /// </summary>
        private ShareItem _storeReviewItem;

        /// <summary>
        /// Share items depend only on the device locale, so they are built once here. The view
        /// model has to be recreated for a locale change to reorder them.
        /// </summary>
        public FeedbackViewModel()
        {
            FillShareItems();
        }

        /// <summary>
        /// Puts the view model into full-page mode: the rating question is large, Go Pro is
        /// visible, and LikeAppCmd will open the share page. Any of these values that is already
        /// set raises no change event.
        /// </summary>
        public void InitFeedbackPage()
        {
            RateAppQuestion = AppResources.FbDoYouLikeThisApp;
            RateAppText = AppResources.FbILikeThisApp;
            IsOnMainPage = false;
            ShowGoPro = true;
            RateAppQuestionFontSize = 30;
        }

        /// <summary>
        /// Puts the view model into pop-up mode: the rating question is smaller, Go Pro is hidden,
        /// and IsOnMainPage is true, so LikeAppCmd sends the user straight to the store.
        /// </summary>
        public void InitFeedbackPopUp()
        {
            RateAppQuestion = AppResources.FbRateQuestion;
            RateAppText = AppResources.FbRateText;
            IsOnMainPage = true;
            ShowGoPro = false;
            RateAppQuestionFontSize = 18;
        }

        /// <summary>
        /// The three icon properties follow the usual pattern: string == compares by value, so
        /// assigning an equal string raises no event.
        /// </summary>
        public string LikeIcon
        {
            get { return _likeIcon; }
            set
            {
                // The early return keeps the view from reacting to an assignment that does not
                // change anything.
                if (_likeIcon == value)
                {
                    return;
                }
                _likeIcon = value;
                RaisePropertyChanged("LikeIcon");
            }
        }

        public string ProblemIcon
        {
            get { return _problemIcon; }
            set
            {
                if (_problemIcon == value)
                {
                    return;
                }
                _problemIcon = value;
                RaisePropertyChanged("ProblemIcon");
            }
        }

        public string ProIcon
        {
            get { return _proIcon; }
            set
            {
                if (_proIcon == value)
                {
                    return;
                }
                _proIcon = value;
                RaisePropertyChanged("ProIcon");
            }
        }

        /// <summary>
        /// Changed only by the two Init methods in this class. Read by LikeAppCmd when the command
        /// runs, not when it is created, so switching modes later takes effect on the next tap.
        /// </summary>
        public bool IsOnMainPage
        {
            get { return _isOnMainPage; }
            set
            {
                if (_isOnMainPage == value)
                {
                    return;
                }
                _isOnMainPage = value;
                RaisePropertyChanged("IsOnMainPage");
            }
        }

        /// <summary>
        /// Question and text come from localized resources chosen by the Init methods, so the same
        /// labels can show either the page wording or the pop-up wording.
        /// </summary>
        public string RateAppQuestion
        {
            get { return _rateAppQuestion; }
            set
            {
                if (_rateAppQuestion == value)
                {
                    return;
                }
                _rateAppQuestion = value;
                RaisePropertyChanged("RateAppQuestion");
            }
        }
        public string RateAppText
        {
            get { return _rateAppText; }
            set
            {
                if (_rateAppText == value)
                {
                    return;
                }
                _rateAppText = value;
                RaisePropertyChanged("RateAppText");
            }
        }

        public bool ShowGoPro
        {
            get { return _showGoPro; }
            set
            {
                if (_showGoPro == value)
                {
                    return;
                }
                _showGoPro = value;
                RaisePropertyChanged("ShowGoPro");
            }
        }

        /// <summary>
        /// Double equality is exact here. 30 and 18 are the only values set in this class, so there
        /// is no rounding to worry about.
        /// </summary>
        public double RateAppQuestionFontSize
        {
            get { return _rateAppQuestionFontSize; }
            set
            {
                // Assigning 18 when the value is already 18, for example calling InitFeedbackPopUp
                // twice, returns here and raises nothing.
                if (_rateAppQuestionFontSize == value)
                {
                    return;
                }
                _rateAppQuestionFontSize = value;
                RaisePropertyChanged("RateAppQuestionFontSize");
            }
        }

        /// <summary>
        /// The async lambda is turned into a plain Action, so Execute returns at the first await
        /// and the rest runs later. The view cannot await the navigation or observe an exception
        /// thrown from it.
        /// </summary>
        public RelayCommand LikeAppCmd => _likeAppCmd ?? (_likeAppCmd = new RelayCommand(async () =>
                                              {
                                                  // Every button command waits 100 ms before hiding
                                                  // the feedback view. Removing the delay changes when
                                                  // the view disappears relative to the tap.
                                                  await Task.Delay(100);
                                                  App.Locator.Main.HideFeedback();
                                                  // IsOnMainPage is read after the delay. In pop-up
                                                  // mode the user is taken directly to the store; in
                                                  // page mode a share page opens instead.
                                                  if (IsOnMainPage)
                                                  {

                                                      // In pop-up mode the user goes straight to the store
                                                      // through ShareOptions. That path also records a
                                                      // Share analytics event and disables the feedback
                                                      // reminder.
                                                      ShareOptions(ShareDestination.Store);
                                                  }
                                                  else
                                                  {
                                                      // In page mode the ShareReview page is pushed
                                                      // modally on the main page's navigation stack. The
                                                      // push is started but not awaited, so the command
                                                      // ends before the page appears.
                                                      App.Locator.Main.MainPage.Navigation.PushModalAsync(new ShareReview());

                                                  }
                                              }));

        /// <summary>
        /// Hides the feedback view and opens SendFeedback modally. Unlike NeverRemindCmd, it leaves
        /// the reminder state unchanged.
        /// </summary>
        public RelayCommand ProblemCmd => _problemCmd ?? (_problemCmd = new RelayCommand(async () =>
                                              {
                                                  await Task.Delay(100);
                                                  App.Locator.Main.HideFeedback();
                                                  App.Locator.Main.MainPage.Navigation.PushModalAsync(new SendFeedback());

                                              }));

        /// <summary>
        /// The analytics event is recorded before the delay and before the feedback view hides, so
        /// it is logged even if opening the market fails.
        /// </summary>
        public RelayCommand SwitchToProCmd => _switchToProCmd ?? (_switchToProCmd = new RelayCommand(async () =>
                                              {
                                                  DependencyService.Get<IAnalyticsManager>().SetEvent("Pro", "SwitchToProCmd Tap", StoreName());
                                                  await Task.Delay(100);
                                                  App.Locator.Main.HideFeedback();
                                                  // Opens the market listing for a fixed package name
                                                  // written into this call. This differs from the
                                                  // Store share, which uses the running app's own
                                                  // package name from IAppInfo.
                                                  DependencyService.Get<IDevice>().OpenMarket("com.velrezo.batterystatus.droid.pro");

                                              }));

        /// <summary>
        /// Only hides the feedback view; the reminder stays enabled, so it can be shown again
        /// later.
        /// </summary>
        public RelayCommand RemindLaterCmd => _remindLaterCmd ?? (_remindLaterCmd = new RelayCommand(async () =>
                                              {
                                                  await Task.Delay(100);
                                                  App.Locator.Main.HideFeedback();

                                              }));

        /// <summary>
        /// Hides the feedback view and then turns off future reminders. The order means the view is
        /// hidden even if Disable throws.
        /// </summary>
        public RelayCommand NeverRemindCmd => _neverRemindCmd ?? (_neverRemindCmd = new RelayCommand(async () =>
                                              {
                                                  await Task.Delay(100);
                                                  App.Locator.Main.HideFeedback();
                                                  FeedbackReminderHelper.Disable();

                                              }));

        /// <summary>
        /// Runs synchronously, with no delay and no hiding of the feedback view. Sending feedback
        /// counts as a final answer, so the reminder is disabled before the e-mail is built.
        /// </summary>
        public RelayCommand SendFeedbackCmd
            => _sendFeedbackCmd ?? (_sendFeedbackCmd = new RelayCommand(() =>
            {
                // The reminder is disabled before SendSupportEmail runs, so it stays off even if
                // building or opening the mail fails and only an alert appears.
                FeedbackReminderHelper.Disable();
                SendSupportEmail();
            }));

        /// <summary>
        /// Builds a support e-mail that carries device, display, app and locale details and opens
        /// it in the mail client. A failure is shown as an alert; the caller cannot tell whether a
        /// mail client opened.
        /// </summary>
        public void SendSupportEmail()
        {
            try
            {
                // The store label is fixed; it appears only in the Store line of the device block.
                string storeName = "";
                storeName = "Google Play";

                string emailto = "support@mail.example";
                string titlemail = AppResources.FeedbackEmailTitle + " [Android]";

                IDevice device = DependencyService.Get<IDevice>();
                IDisplay display = DependencyService.Get<IDisplay>();
                IAppInfo appInfo = DependencyService.Get<IAppInfo>();
                // Combines the pixel size, the density-independent size and both density values
                // into one line, for example "1080x1920 px, 360x640 dp, d: 3, dd: 480".
                string displayResolution = $"{display.WidthPx}x{display.HeightPx} px, {display.WidthDp}x{display.HeightDp} dp, d: {display.Density}, dd: {display.DensityDpi}";

                // Builds one labelled line per detail. The SDK version is cast to int so it prints
                // as a number. A null from any dependency service throws here, and the catch below
                // turns that into an alert.
                string info = $"Manufacturer: {device.Manufacturer}{Environment.NewLine}Model: {device.Model}{Environment.NewLine}SDK version: {(int)device.SdkVersion}{Environment.NewLine}" +
                               $"Device: {device.DeviceIndustrial}{Environment.NewLine}Brand: {device.Brand}{Environment.NewLine}Board: {device.Board}{Environment.NewLine}" +
                               $"Display: {displayResolution}{Environment.NewLine}App version: {appInfo.VersionName} ({appInfo.VersionCode}) {Environment.NewLine}Store: {storeName} {Environment.NewLine}" +
                               $"Id: {appInfo.PackageName} {Environment.NewLine}Locale: {device.GetLocale()} {Environment.NewLine}";

                // The body begins with three line breaks and a separator line, then the device
                // block, so the draft starts with empty lines above the details.
                var body = $"{Environment.NewLine}{Environment.NewLine}{Environment.NewLine}===============" +
                     $"{Environment.NewLine}" +
                     $"{info}";

                // The subject and body are escaped, as their spaces and line breaks would make the
                // mailto URI invalid or cut it short; the mail client receives the text exactly as
                // built above. Any exception here, whether from a dependency service or from Uri
                // parsing, is shown to the user as an alert.
                Device.OpenUri(new Uri($"mailto:{emailto}?subject={Uri.EscapeDataString(titlemail)}&body={Uri.EscapeDataString(body)}"));

            }
            catch
            {
                // The alert uses the generic "app not installed" text with the e-mail share name
                // filled in. It is skipped without error when MainPage is null.
                App.Locator.Main.MainPage?.DisplayAlert(AppResources.SomethingWentWrong,
                                string.Format(AppResources.FbAppErrorIsInstalled, AppResources.FbShareEmail),
                                AppResources.okLowerCase);
            }
        }

        /// <summary>
        /// Assigned once by FillShareItems from the constructor. The setter compares by reference,
        /// so assigning the same collection again raises no event.
        /// </summary>
        public ObservableCollection<ShareItem> ShareItems
        {
            get { return _shareItems; }
            set
            {
                // ObservableCollection does not overload ==, so this is a reference check; a
                // different list with the same items still raises a change.
                if (_shareItems == value)
                {
                    return;
                }

                _shareItems = value;
                RaisePropertyChanged("ShareItems");
            }
        }

        /// <summary>
        /// Passes the bound parameter straight to ShareOptions, so a tapped ShareItem's Id decides
        /// the branch. Unlike LikeAppCmd, it neither delays nor hides the feedback view.
        /// </summary>
        public RelayCommand<ShareDestination> ShareReviewCmd => _shareReviewCmd ?? (_shareReviewCmd = new RelayCommand<ShareDestination>(p =>
                                             {
                                                 ShareOptions(p);
                                             }));

        /// <summary>
        /// Set from FillShareItems before ShareItems, so a view that binds both sees the store item
        /// first.
        /// </summary>
        public ShareItem StoreReviewItem
        {
            get { return _storeReviewItem; }
            set
            {
                if (_storeReviewItem == value)
                {
                    return;
                }

                _storeReviewItem = value;
                RaisePropertyChanged("StoreReviewItem");
            }
        }

        /// <summary>
        /// Turns a destination into one platform action. Each branch either calls a dependency
        /// service or opens a URI; most app-specific branches catch a failure and fall back to a
        /// web page or an alert. An enum value with no case falls through the switch, leaving only
        /// the analytics event.
        /// </summary>
        private void ShareOptions(ShareDestination dest)
        {
            // The analytics label is the enum name, except for Store, which uses StoreName(). For
            // example, Twitter logs "Share Twitter" and Store logs "Share Google Play Store".
            var destS = dest.ToString();
            if (dest == ShareDestination.Store)
            {
                destS = StoreName();
            }
            DependencyService.Get<IAnalyticsManager>().SetEvent("Share", "Share Tap", $"Share {destS}");
            // The link is the store details address with this app's package name as its id query
            // value, built by AppLink.
            string link = AppLink(DependencyService.Get<IAppInfo>().PackageName);
            string part1 = AppResources.FbShareText0;
            string part2 = AppResources.FbShareText1;
            // The share text is both resource parts joined by one space. shareText adds a line
            // break and then the link, while the Twitter, Email and Weibo branches combine text
            // and link their own way.
            string text = $"{part1} {part2}";
            string shareText = $@"{text}{Environment.NewLine}{link}";
            switch (dest)
            {
                // The Store case disables the reminder as well, so leaving a review from the
                // pop-up or the share page stops further prompts.
                case ShareDestination.Store:
                    FeedbackReminderHelper.Disable();
                    DependencyService.Get<IDevice>().OpenMarket(DependencyService.Get<IAppInfo>().PackageName);
                    break;
                case ShareDestination.Twitter:
                    // Text and link are inserted into the query unencoded. Only the WhatsApp, Line
                    // and Email branches encode their text.
                    string url = string.Format("https://twitter.com/intent/tweet?text={0}", (text + " " + link));
                    DependencyService.Get<IDevice>().OpenWebpage(url);
                    break;
                case ShareDestination.Facebook:

                    try
                    {
                        // Only the link is sent, not the text, directed at the Facebook app
                        // package. Any exception from the dependency service, including when the
                        // app is missing, sends the user to the web sharer.
                        DependencyService.Get<IDevice>().SendAction("", link, "com.facebook.katana");
                    }
                    catch (Exception)
                    {
                        // The web fallback carries only the link, as its u parameter.
                        string url2 = @"http://www.facebook.com/sharer.php?u=" + link;
                        DependencyService.Get<IDevice>().OpenWebpage(url2);
                    }

                    break;
                case ShareDestination.GooglePlus:

                    try
                    {
                        // Passes text and link separately to the platform implementation. If that
                        // throws, the web share page is opened with only the link.
                        DependencyService.Get<IDevice>().ShareOnGooglePlus(text, link);

                    }
                    catch (Exception)
                    {
                        string url2 = "https://plus.google.com/share?url=" +
                                              link;
                        DependencyService.Get<IDevice>().OpenWebpage(url2);
                    }

                    break;
                case ShareDestination.Email:
                    // The body puts the share text first, then an empty line, then the link. The
                    // mailto address before the query is left empty, so the draft has no recipient
                    // filled in.
                    var body = $"{text}{Environment.NewLine}{Environment.NewLine}{link}";
                    Device.OpenUri(new Uri($"mailto:{""}?subject={Uri.EscapeDataString(AppResources.FbShareEmailSubject)}&body={Uri.EscapeDataString(body)}"));
                    break;
                case ShareDestination.Apps:
                    // An empty target package is passed with the full share text, unlike the other
                    // SendAction calls, which name one app.
                    DependencyService.Get<IDevice>().SendAction("", shareText, "");

                    break;
                case ShareDestination.WhatsApp:
                    // WebUtility.UrlEncode writes a space as "+" and percent-encodes the line
                    // break, so "a b" becomes "a+b". Uri.EscapeDataString in the e-mail paths
                    // would write "a%20b".
                    string urlW = "whatsapp://send?text=";

                    // Encoding the whole shareText puts text, line break and link into the single
                    // text parameter. Without it the link's own "?" and "=" would split the query.
                    string encodedUrlW = System.Net.WebUtility.UrlEncode(shareText);
                    urlW += encodedUrlW;
                    try
                    {
                        Device.OpenUri(new Uri(urlW));
                    }
                    catch (Exception)
                    {
                        // The alert is shown on the ShareReview page's static instance, with the
                        // WhatsApp share name put into the "app not installed" message.
                        ShareReview.Instance.DisplayAlert(AppResources.SomethingWentWrong,
                                        string.Format(AppResources.FbAppErrorIsInstalled, AppResources.FbShareWhatsApp),
                                        AppResources.okLowerCase);
                    }

                    break;

                case ShareDestination.Line:
                    // The encoded text is appended straight to the path, with no parameter name.
                    // The same encoded string is reused by the web fallback below.
                    string urlL = "line://msg/text/";
                    string encodedUrl = System.Net.WebUtility.UrlEncode(shareText);
                    urlL += encodedUrl;
                    try
                    {
                        Device.OpenUri(new Uri(urlL));
                    }
                    catch (Exception)
                    {
                        // The web form takes the encoded text after "?" as the whole query.
                        urlL = "http://line.me/R/msg/text/?";
                        urlL += encodedUrl;
                        Device.OpenUri(new Uri(urlL));

                    }

                    break;
                case ShareDestination.KakaoTalk:
                    try
                    {
                        // Sends the full share text to the KakaoTalk package; on any exception
                        // only an alert is shown, with no web fallback.
                        DependencyService.Get<IDevice>().SendAction("", shareText, "com.kakao.talk");


                    }
                    catch (Exception)
                    {
                        ShareReview.Instance.DisplayAlert(AppResources.SomethingWentWrong,
                                        string.Format(AppResources.FbAppErrorIsInstalled,
                                            AppResources.FbShareKakaoTalk),
                                        AppResources.okLowerCase);
                    }

                    break;
                case ShareDestination.Weibo:
                    try
                    {
                        // Sends the full share text to the Weibo app package. On failure the web
                        // share page gets the link and the text as separate url and title
                        // parameters.
                        DependencyService.Get<IDevice>().SendAction("", shareText, "com.sina.weibo");
                    }
                    catch (Exception)
                    {
                        // Uses the link and the plain text as they are, without encoding.
                        string url2 = $@"http://service.weibo.com/share/share.php?url={link}&title={text}";
                        DependencyService.Get<IDevice>().OpenWebpage(url2);

                    }

                    break;
                case ShareDestination.WeChat:
                    try
                    {
                        // WeChat and VK, below, follow the KakaoTalk pattern: app intent first,
                        // then an alert naming the service if that throws.
                        DependencyService.Get<IDevice>().SendAction("", shareText, "com.tencent.mm");
                    }
                    catch (Exception)
                    { 
                    
                        ShareReview.Instance.DisplayAlert(AppResources.SomethingWentWrong,
                                   string.Format(AppResources.FbAppErrorIsInstalled, AppResources.FbShareWeChat),
                                   AppResources.okLowerCase);
                    }

                    break;
                case ShareDestination.VK:
                    try
                    {
                        DependencyService.Get<IDevice>().SendAction("", shareText, "com.vkontakte.android");


                    }
                    catch (Exception)
                    {

                        ShareReview.Instance.DisplayAlert(AppResources.SomethingWentWrong,
                                       string.Format(AppResources.FbAppErrorIsInstalled, AppResources.FbShareVK),
                                       AppResources.okLowerCase);
                    }

                    break;
            }
        }
        /// <summary>
        /// Builds the store review item and one list of eleven share targets. Every locale list
        /// holds the same eleven destinations, all but Store, and only their order differs; Email
        /// and Apps come last in each one. ShareItems is assigned once at the end, so the view
        /// receives a single change event.
        /// </summary>
        private void FillShareItems()
        {
            string icon = "";
            string shortName = "";
            // The locale string is compared exactly against "zh", "ja", "ko" and "ru". Any other
            // value, including null or a region-qualified code, falls to the default order.
            string locale = DependencyService.Get<IDevice>().GetLocale();

            icon = "ic_google_play_white_48dp";
            shortName = "Google Play";            

            string leaveReview = String.Format(AppResources.FbLeaveReviewInStore, shortName);
            // Starts as null but is assigned in every branch below, so ShareItems never receives
            // null from this method.
            ObservableCollection<ShareItem> list = null;
            // The store item's text is the localized review sentence with the short store name
            // filled in.
            StoreReviewItem = new ShareItem()
            {
                Id = ShareDestination.Store,
                Text = leaveReview,
                Icon = icon,
                BackgroundColor = GlobalConstants.GreenColor
            };
            // For "zh" the Weibo and WeChat entries come first, ahead of Line and WhatsApp.
            if (locale == "zh")
            {
                // The Chinese order, eleven items, with Email and Apps last.
                list = new ObservableCollection<ShareItem>
                {
                  
                    new ShareItem()
                    {
                        Id = ShareDestination.Weibo,
                        Text = AppResources.FbShareWeibo,
                        Icon = "ic_weibo_white",
                        BackgroundColor = Color.FromHex("#e6162d") //0xE6 0x16 0x2D
                    },
                    new ShareItem()
                    {
                        Id = ShareDestination.WeChat,
                        Text = AppResources.FbShareWeChat,
                        Icon = "ic_wechat_white",
                        BackgroundColor = Color.FromHex("#7bb32e") //0x7b 0xb3 0x2e
                    },
                    new ShareItem()
                    {
                        Id = ShareDestination.Line,
                        Text = AppResources.FbShareLine,
                        Icon = "ic_line_white",
                        BackgroundColor =  Color.FromHex("#00c300") //00c300
                    },

                    new ShareItem()
                    {
                        Id = ShareDestination.WhatsApp,
                        Text = AppResources.FbShareWhatsApp,
                        Icon = "ic_whatsapp_white_48dp",
                        BackgroundColor =  Color.FromHex("#4dc247") //4dc247
                    },
                    
                    new ShareItem()
                    {
                        Id = ShareDestination.KakaoTalk,
                        Text = AppResources.FbShareKakaoTalk,
                        Icon = "ic_kakao_talk_white",
                        BackgroundColor =  Color.FromHex("#3b1e1d") //3b1e1d   
                    },
                    
                    new ShareItem()
                    {
                        Id = ShareDestination.VK,
                        Text = AppResources.FbShareVK,
                        Icon = "ic_vk_white_48dp",
                        BackgroundColor =  Color.FromHex("#4d75a3") //4d75a3
                    },
                    
                    new ShareItem()
                    {
                        Id = ShareDestination.Twitter,
                        Text = AppResources.FbShareTwitter,
                        Icon = "ic_twitter_white_48dp",
                        BackgroundColor =  Color.FromHex("#55ACEE") //55acee
                    },

                    new ShareItem()
                    {
                        Id = ShareDestination.Facebook,
                        Text = AppResources.FbShareFacebook,
                        Icon = "ic_facebook_white",
                        BackgroundColor =  Color.FromHex("#3B5998")
                    },
                    new ShareItem()
                    {
                        Id = ShareDestination.GooglePlus,
                        Text = AppResources.FbShareGooglePlus,
                        Icon = "ic_google_plus_white_48dp",
                        BackgroundColor =  Color.FromHex("#DC4E41")
                    },

                    new ShareItem()
                    {
                        Id = ShareDestination.Email,
                        Text = AppResources.FbShareEmail,
                        Icon = "ic_email_white_48dp",
                        BackgroundColor = Color.FromHex("#795548")//795548
                    },
                    new ShareItem()
                    {
                        Id = ShareDestination.Apps,
                        Text = AppResources.FbShareApp,
                        Icon = "ic_share_variant_white_48dp",
                        BackgroundColor =  Color.FromHex("#f4b400") //f4b400
                    },
                };
            }
            else if (locale == "ja")
            {
                // The Japanese order starts with Line and Google Plus; the other entries follow in
                // a different order from zh.
                list = new ObservableCollection<ShareItem>
                {
                 
                    new ShareItem()
                    {
                        Id = ShareDestination.Line,
                        Text = AppResources.FbShareLine,
                        Icon = "ic_line_white",
                        BackgroundColor = Color.FromHex("#00c300")//00c300
                    },
                    new ShareItem()
                    {
                        Id = ShareDestination.GooglePlus,
                        Text = AppResources.FbShareGooglePlus,
                        Icon = "ic_google_plus_white_48dp",
                        BackgroundColor =  Color.FromHex("#DC4E41") //DC4E41
                    },
                    new ShareItem()
                    {
                        Id = ShareDestination.Twitter,
                        Text = AppResources.FbShareTwitter,
                        Icon = "ic_twitter_white_48dp",
                        BackgroundColor = Color.FromHex("#55ACEE") //55acee
                    },
                    new ShareItem()
                    {
                        Id = ShareDestination.Facebook,
                        Text = AppResources.FbShareFacebook,
                        Icon = "ic_facebook_white",
                        BackgroundColor =  Color.FromHex("#3B5998")
                    },
                    new ShareItem()
                    {
                        Id = ShareDestination.WeChat,
                        Text = AppResources.FbShareWeChat,
                        Icon = "ic_wechat_white",
                        BackgroundColor =  Color.FromHex("#7bb32e")//7bb32e
                    },
                    new ShareItem()
                    {
                        Id = ShareDestination.KakaoTalk,
                        Text = AppResources.FbShareKakaoTalk,
                        Icon = "ic_kakao_talk_white",
                        BackgroundColor =  Color.FromHex("#3b1e1d") //3b1e1d                            
                    },
                    new ShareItem()
                    {
                        Id = ShareDestination.WhatsApp,
                        Text = AppResources.FbShareWhatsApp,
                        Icon = "ic_whatsapp_white_48dp",
                        BackgroundColor =  Color.FromHex("#4dc247")//4dc247
                    },

                    new ShareItem()
                    {
                        Id = ShareDestination.Weibo,
                        Text = AppResources.FbShareWeibo,
                        Icon = "ic_weibo_white",
                        BackgroundColor =  Color.FromHex("#e6162d") //e6162d
                    },

                    new ShareItem()
                    {
                        Id = ShareDestination.VK,
                        Text = AppResources.FbShareVK,
                        Icon = "ic_vk_white_48dp",
                        BackgroundColor =  Color.FromHex("#4d75a3")
                    },
                    new ShareItem()
                    {
                        Id = ShareDestination.Email,
                        Text = AppResources.FbShareEmail,
                        Icon = "ic_email_white_48dp",
                        BackgroundColor =   Color.FromHex("#795548") //795548
                    },
                    new ShareItem()
                    {
                        Id = ShareDestination.Apps,
                        Text = AppResources.FbShareApp,
                        Icon = "ic_share_variant_white_48dp",
                        BackgroundColor = Color.FromHex("#f4b400") //F4B400
                    },
                };
            }
            else if (locale == "ko")
            {
                // The Korean order starts with KakaoTalk and Line.
                list = new ObservableCollection<ShareItem>
                {
                    new ShareItem()
                    {
                        Id = ShareDestination.KakaoTalk,
                        Text = AppResources.FbShareKakaoTalk,
                        Icon = "ic_kakao_talk_white",
                        BackgroundColor = Color.FromHex("#3b1e1d")//3b1e1d
                    },
                    new ShareItem()
                    {
                        Id = ShareDestination.Line,
                        Text = AppResources.FbShareLine,
                        Icon = "ic_line_white",
                        BackgroundColor = Color.FromHex("#00c300")//00c300
                    },

                    new ShareItem()
                    {
                        Id = ShareDestination.Twitter,
                        Text = AppResources.FbShareTwitter,
                        Icon = "ic_twitter_white_48dp",
                        BackgroundColor = Color.FromHex("#55ACEE") //55acee
                    },
                    new ShareItem()
                    {
                        Id = ShareDestination.Facebook,
                        Text = AppResources.FbShareFacebook,
                        Icon = "ic_facebook_white",
                        BackgroundColor =  Color.FromHex("#3B5998")
                    },
                    new ShareItem()
                    {
                        Id = ShareDestination.GooglePlus,
                        Text = AppResources.FbShareGooglePlus,
                        Icon = "ic_google_plus_white_48dp",
                        BackgroundColor = Color.FromHex("#DC4E41")//DC4E41
                    },
                    new ShareItem()
                    {
                        Id = ShareDestination.WeChat,
                        Text = AppResources.FbShareWeChat,
                        Icon = "ic_wechat_white",
                        BackgroundColor = Color.FromHex("#7bb32e")//7bb32e
                    },

                    new ShareItem()
                    {
                        Id = ShareDestination.WhatsApp,
                        Text = AppResources.FbShareWhatsApp,
                        Icon = "ic_whatsapp_white_48dp",
                        BackgroundColor =  Color.FromHex("#4dc247")//4dc247
                    },
                    
                    new ShareItem()
                    {
                        Id = ShareDestination.Weibo,
                        Text = AppResources.FbShareWeibo,
                        Icon = "ic_weibo_white",
                        BackgroundColor =  Color.FromHex("#e6162d") //e6162d
                    },

                    new ShareItem()
                    {
                        Id = ShareDestination.VK,
                        Text = AppResources.FbShareVK,
                        Icon = "ic_vk_white_48dp",
                        BackgroundColor =  Color.FromHex("#4d75a3") // 4d75a3
                    },
                    new ShareItem()
                    {
                        Id = ShareDestination.Email,
                        Text = AppResources.FbShareEmail,
                        Icon = "ic_email_white_48dp",
                        BackgroundColor =   Color.FromHex("#795548") //795548
                    },
                    new ShareItem()
                    {
                        Id = ShareDestination.Apps,
                        Text = AppResources.FbShareApp,
                        Icon = "ic_share_variant_white_48dp",
                        BackgroundColor =  Color.FromHex("#f4b400") //F4B400
                    },
                };
            }
            else if (locale == "ru")
            {
                // The Russian order starts with VK, then Facebook and Google Plus.
                list = new ObservableCollection<ShareItem>
                {
                    new ShareItem()
                    {
                        Id = ShareDestination.VK,
                        Text = AppResources.FbShareVK,
                        Icon = "ic_vk_white_48dp",
                        BackgroundColor = Color.FromHex("#4d75a3")//4d75a3
                    },
                    new ShareItem()
                    {
                        Id = ShareDestination.Facebook,
                        Text = AppResources.FbShareFacebook,
                        Icon = "ic_facebook_white",
                        BackgroundColor = Color.FromHex("#3B5998")
                    },
                    new ShareItem()
                    {
                        Id = ShareDestination.GooglePlus,
                        Text = AppResources.FbShareGooglePlus,
                        Icon = "ic_google_plus_white_48dp",
                        BackgroundColor =  Color.FromHex("#DC4E41") 
                    },
                    new ShareItem()
                    {
                        Id = ShareDestination.Twitter,
                        Text = AppResources.FbShareTwitter,
                        Icon = "ic_twitter_white_48dp",
                        BackgroundColor =  Color.FromHex("#55ACEE") 
                    },

                    new ShareItem()
                    {
                        Id = ShareDestination.WhatsApp,
                        Text = AppResources.FbShareWhatsApp,
                        Icon = "ic_whatsapp_white_48dp",
                        BackgroundColor =  Color.FromHex("#4dc247") 
                    },
                    new ShareItem()
                    {
                        Id = ShareDestination.Line,
                        Text = AppResources.FbShareLine,
                        Icon = "ic_line_white",
                        BackgroundColor =  Color.FromHex("#00c300") //00c300
                    },
                    new ShareItem()
                    {
                        Id = ShareDestination.KakaoTalk,
                        Text = AppResources.FbShareKakaoTalk,
                        Icon = "ic_kakao_talk_white",
                        BackgroundColor =  Color.FromHex("#3b1e1d") //3b1e1d
                    },
                    new ShareItem()
                    {
                        Id = ShareDestination.WeChat,
                        Text = AppResources.FbShareWeChat,
                        Icon = "ic_wechat_white",
                        BackgroundColor =  Color.FromHex("#7bb32e") //7bb32e
                    },

                    new ShareItem()
                    {
                        Id = ShareDestination.Weibo,
                        Text = AppResources.FbShareWeibo,
                        Icon = "ic_weibo_white",
                        BackgroundColor = Color.FromHex("#e6162d") //e6162d
                    },
                                        new ShareItem()
                    {
                        Id = ShareDestination.Email,
                        Text = AppResources.FbShareEmail,
                        Icon = "ic_email_white_48dp",
                        BackgroundColor =   Color.FromHex("#795548") //795548
                    },
                    new ShareItem()
                    {
                        Id = ShareDestination.Apps,
                        Text = AppResources.FbShareApp,
                        Icon = "ic_share_variant_white_48dp",
                        BackgroundColor =  Color.FromHex("#f4b400") //F4B400
                    },
                };
            }
            else
            {
                // The default order for every other locale starts with Facebook, Twitter and
                // Google Plus.
                list = new ObservableCollection<ShareItem>
                {
                    new ShareItem()
                    {
                        Id = ShareDestination.Facebook,
                        Text = AppResources.FbShareFacebook,
                        Icon = "ic_facebook_white",
                        BackgroundColor = Color.FromHex("#3B5998")//   blue        
                    },
                    new ShareItem()
                    {
                        Id = ShareDestination.Twitter,
                        Text = AppResources.FbShareTwitter,
                        Icon = "ic_twitter_white_48dp",
                        BackgroundColor =   Color.FromHex("#55ACEE") //55acee
                    },
                    new ShareItem()
                    {
                        Id = ShareDestination.GooglePlus,
                        Text = AppResources.FbShareGooglePlus,
                        Icon = "ic_google_plus_white_48dp",
                        BackgroundColor =    Color.FromHex("#DC4E41") //DC4E41
                    },
                    new ShareItem()
                    {
                        Id = ShareDestination.WhatsApp,
                        Text = AppResources.FbShareWhatsApp,
                        Icon = "ic_whatsapp_white_48dp",
                        BackgroundColor =    Color.FromHex("#4dc247") //4dc247
                    },
                    new ShareItem()
                    {
                        Id =ShareDestination.Line,
                        Text = AppResources.FbShareLine,
                        Icon = "ic_line_white",
                        BackgroundColor = Color.FromHex("#00c300") //00c300
                    },
                    new ShareItem()
                    {
                        Id = ShareDestination.VK,
                        Text = AppResources.FbShareVK,
                        Icon = "ic_vk_white_48dp",
                        BackgroundColor = Color.FromHex("#4d75a3") //4d75a3
                    },
                    new ShareItem()
                    {
                        Id = ShareDestination.KakaoTalk,
                        Text = AppResources.FbShareKakaoTalk,
                        Icon = "ic_kakao_talk_white",
                        BackgroundColor = Color.FromHex("#3b1e1d") //3b1e1d
                    },
                    new ShareItem()
                    {
                        Id = ShareDestination.WeChat,
                        Text = AppResources.FbShareWeChat,
                        Icon = "ic_wechat_white",
                        BackgroundColor = Color.FromHex("#7bb32e") //7bb32e
                    },

                    new ShareItem()
                    {
                        Id = ShareDestination.Weibo,
                        Text = AppResources.FbShareWeibo,
                        Icon = "ic_weibo_white",
                        BackgroundColor = Color.FromHex("#e6162d") //e6162d
                    },
                    new ShareItem()
                    {
                        Id = ShareDestination.Email,
                        Text = AppResources.FbShareEmail,
                        Icon = "ic_email_white_48dp",
                        BackgroundColor = Color.FromHex("#795548") //795548
                    },

                    new ShareItem()
                    {
                        Id = ShareDestination.Apps,
                        Text = AppResources.FbShareApp,
                        Icon = "ic_share_variant_white_48dp",
                        BackgroundColor = Color.FromHex("#f4b400") //F4B400
                    },
                };
            }
            // A single assignment through the property raises ShareItems once, after
            // StoreReviewItem has already been set.
            ShareItems = list;
        }

        /// <summary>
        /// Puts the package name into the store details address without encoding; the share
        /// branches use the result as the app link.
        /// </summary>
        public string AppLink(string appPackageName)
        {
            return $"http://play.google.com/store/apps/details?id={appPackageName}";
        }
        /// <summary>
        /// Fixed store label, used as the analytics value for the Store share and for the Go Pro
        /// tap.
        /// </summary>
        public string StoreName()
        {
            return "Google Play Store";
        }

    }
}
