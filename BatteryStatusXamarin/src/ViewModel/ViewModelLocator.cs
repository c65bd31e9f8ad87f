/*
 * Registers the app's view model types with MvvmLight's SimpleIoc once, in the static constructor.
 * Each type is exposed as a property that resolves it through ServiceLocator.Current for bindings
 * to read. SimpleIoc hands back one cached instance per type, so every read of a property returns
 * the same view model. Its constructor, such as the settings load in SettingsSoundsViewModel, runs
 * on the first read only. Two public flags record whether the Activity and SettingsGeneral
 * properties have been read.
 */
using CommonServiceLocator;
using GalaSoft.MvvmLight.Ioc;
using Shared.Helpers;

namespace BatteryStatusXamarin.ViewModel
{
    /// <summary>
    /// This class contains static references to all the view models in the
    /// application and provides an entry point for the bindings.
    /// </summary>
    public class ViewModelLocator
    {
        /// <summary>
        /// Set to true the first time Activity is read on this locator and never reset here. Each
        /// new locator starts with both flags false, while the view models behind them are shared
        /// through SimpleIoc.Default.
        /// </summary>
        public bool ActivityVMCreated = false;
        public bool SettingsGeneralVMCreated = false;

        /// <summary>
        /// Initializes a new instance of the ViewModelLocator class.
        /// </summary>
        public ViewModelLocator()
        {
        }

        /// <summary>
        /// Runs once, before the first use of ViewModelLocator, so the provider and all
        /// registrations exist before any property getter resolves a type.
        /// </summary>
        static ViewModelLocator()
        {
            // Points ServiceLocator.Current at SimpleIoc.Default, which every getter below relies
            // on.
            ServiceLocator.SetLocatorProvider(() => SimpleIoc.Default);
            // Registering a type does not construct it. SimpleIoc creates the instance on the
            // first GetInstance call for that type.
            SimpleIoc.Default.Register<MainViewModel>();
            SimpleIoc.Default.Register<MainChartViewModel>();
            SimpleIoc.Default.Register<NavigationBarViewModel>();
            SimpleIoc.Default.Register<StatsViewModel>();
            SimpleIoc.Default.Register<LogViewModel>();
            SimpleIoc.Default.Register<ChartsViewModel>();
            SimpleIoc.Default.Register<ActivityViewModel>();
            SimpleIoc.Default.Register<SettingsGeneralViewModel>();
            SimpleIoc.Default.Register<SettingsNotificationsViewModel>();
            SimpleIoc.Default.Register<SettingsWidgetViewModel>();
            SimpleIoc.Default.Register<FeedbackViewModel>();
            SimpleIoc.Default.Register<SettingsSoundsViewModel>();
            SimpleIoc.Default.Register<CustomModesViewModel>();
        }

        public MainViewModel Main
        {
            get
            {
                // Each getter resolves through ServiceLocator.Current instead of keeping its own
                // field, so all of them return what SimpleIoc.Default holds for the type.
                return ServiceLocator.Current.GetInstance<MainViewModel>();
            }
        }

        public MainChartViewModel MainChart
        {
            get
            {
                return ServiceLocator.Current.GetInstance<MainChartViewModel>();
            }
        }

        public NavigationBarViewModel NavigationBar
        {
            get
            {
                return ServiceLocator.Current.GetInstance<NavigationBarViewModel>();
            }
        }

        public StatsViewModel Stats
        {
            get
            {
                return ServiceLocator.Current.GetInstance<StatsViewModel>();
            }
        }

        public LogViewModel Log
        {
            get
            {
                return ServiceLocator.Current.GetInstance<LogViewModel>();
            }
        }

        public ChartsViewModel Charts
        {
            get
            {
                return ServiceLocator.Current.GetInstance<ChartsViewModel>();
            }
        }

        public ActivityViewModel Activity
        {
            get
            {
                // Only flips the flag on the first read. The instance returned comes from
                // SimpleIoc either way.
                if (!ActivityVMCreated)
                {
                    ActivityVMCreated = true;
                }
                return ServiceLocator.Current.GetInstance<ActivityViewModel>();
            }
        }

        public SettingsGeneralViewModel SettingsGeneral
        {
            get
            {
                // Same pattern as Activity: the flag records the first read, and the view model is
                // still the shared SimpleIoc instance.
                if (!SettingsGeneralVMCreated)
                {
                    SettingsGeneralVMCreated = true;
                }
                return ServiceLocator.Current.GetInstance<SettingsGeneralViewModel>();
            }
        }

        public SettingsNotificationsViewModel SettingsNotifications
        {
            get
            {
                return ServiceLocator.Current.GetInstance<SettingsNotificationsViewModel>();
            }
        }

        public SettingsSoundsViewModel SettingsSounds
        {
            get
            {
                // The first read constructs SettingsSoundsViewModel, which starts its background
                // settings load. Later reads return that same instance without loading again.
                return ServiceLocator.Current.GetInstance<SettingsSoundsViewModel>();
            }
        }

        public SettingsWidgetViewModel SettingsWidget
        {
            get
            {
                return ServiceLocator.Current.GetInstance<SettingsWidgetViewModel>();
            }
        }

        public FeedbackViewModel Feedback
        {
            get
            {
                return ServiceLocator.Current.GetInstance<FeedbackViewModel>();
            }
        }
        
        public CustomModesViewModel CustomModes
        {
            get
            {
                // Resolves CustomModesViewModel, the last type registered in the static
                // constructor, as a shared instance like the rest.
                return ServiceLocator.Current.GetInstance<CustomModesViewModel>();
            }
        }
    }
}
