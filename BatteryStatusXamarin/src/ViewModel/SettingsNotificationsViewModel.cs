/*
 * Backs the notification settings screen by loading every stored notification setting in
 * LoadSettings, which the constructor runs, while the setters of the stored settings write each
 * change straight back through DbHelper. The activities shown in the status bar notification live
 * in one stored string, "ActivitiesOnNotification", made of "position-type" entries joined by ";".
 * The add and remove commands rewrite that string, reload activities, post the notification again
 * through INotificationService and keep SelectedActivities and SettingsNotifications.Instance in
 * step. LoadActivitiesForNotification rebuilds the list from the string. The *IsVisible flags only
 * drive which panels the page shows and are never stored.
 */
using System;
using System.Collections.Generic;
using BatteryStatusXamarin.Helpers;
using BatteryStatusXamarin.Model;
using BatteryStatusXamarin.Pages;
using BatteryStatusXamarin.Services;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using Shared.Helpers;
using Shared.Resources;
using Shared.Services;
using Xamarin.Forms;
using System.Collections.ObjectModel;

namespace BatteryStatusXamarin.ViewModel
{
    /// <summary>
    /// View model for notification settings; setting a stored property both persists it and raises
    /// PropertyChanged, and some setters also call SettingsNotifications.Instance or
    /// INotificationService as side effects.
    /// </summary>
    public class SettingsNotificationsViewModel : ViewModelBase
    {
        /// <summary>
        /// Selected status bar icon number, 1 or 2 in the branches below; it is passed to every
        /// StatusBarNotification call.
        /// </summary>
        private int _statusBarIcon;
        /// <summary>
        /// Highlight colour of the first icon choice; it is SettingActiveColor while icon 1 is
        /// selected.
        /// </summary>
        private Color _statusBarIcon1Bg = Color.Transparent;
        private Color _statusBarIcon2Bg = Color.Transparent;
        private bool _notificationStatusBar;
        private RelayCommand _selectActivityForNotificationCenterCmd;
        private RelayCommand<Activity> _addActivityToNotificationCmd;
        private RelayCommand<int> _removeActivityFromNotificationCmd;
        private RelayCommand<string> _setStatusBarIcon;
        /// <summary>
        /// Header text above the selected activities, set by LoadActivitiesForNotification and by
        /// the add command.
        /// </summary>
        private string _activitiesNotificationLabel;
        private bool _selectActivityForNotificationCenterIsVisible = true;
        /// <summary>
        /// Starts as an empty collection, so bindings see a non-null list before
        /// LoadActivitiesForNotification replaces it.
        /// </summary>
        private ObservableCollection<Activity> _selectedActivities = new ObservableCollection<Activity>();
        /// <summary>
        /// Stays null until the select command first runs; after that the same list of choices is
        /// reused.
        /// </summary>
        private ObservableCollection<Activity> _activitiesList;
        private RelayCommand _hideActivitiesListPanelCmd;
        private bool _activitiesNotificationPanelIsVisible;
        private bool _activitiesListPanelIsVisible;
        private bool _notifyWhenBatteryFull;
        private bool _notifyWhenBatteryFullTillUnplugged;
        private bool _notifyWhenBatteryLow;
        /// <summary>
        /// Matches the default read in LoadSettings, so a stored 25 hits the setter's equality
        /// check and is not written again.
        /// </summary>
        private int _lowBatteryThreshold = 25;
        private bool _lowBatteryThresholdIsVisible;
        private bool _notifyWhenBatteryLowUntilPluggedIn;
        private bool _notifyWhenBatteryDischargingFast;
        private bool _batteryDischargingFastSensitivityIsVisible;
        /// <summary>
        /// Matches the default read in LoadSettings, so a stored 1 is not written again.
        /// </summary>
        private int _batteryDischargingFastSensitivitySelectedIndex = 1;
        private bool _disableNotificationsAtNight;
        /// <summary>
        /// Defaults to 22:00 and 07:00 below, a window that crosses midnight; LoadSettings
        /// overwrites both from storage.
        /// </summary>
        private TimeSpan _notificationsNightModeStart = new TimeSpan(22, 0, 0);
        private TimeSpan _notificationsNightModeEnd = new TimeSpan(7, 0, 0);
        private bool _notificationsNightModeIsVisible;

        /// <summary>
        /// Loading runs in the constructor, so any setter side effect, such as a RefreshView call
        /// or posting the notification, already happens while the object is being built.
        /// </summary>
        public SettingsNotificationsViewModel()
        {
            LoadSettings();
        }

        /// <summary>
        /// Assigns through the public setters, not the fields, so a stored value that differs from
        /// the field default also runs that setter's side effects and writes the value back.
        /// </summary>
        public void LoadSettings()
        {
            // Night mode times are kept as a DateTime with a fixed date part; only TimeOfDay is
            // used, so the date carries no meaning.
            NotificationsNightModeStart = DbHelper.GetSetting("NotificationsNightModeStart", new DateTime(2013, 1, 1, 22, 0, 0), true).TimeOfDay;
            NotificationsNightModeEnd = DbHelper.GetSetting("NotificationsNightModeEnd", new DateTime(2013, 1, 1, 7, 0, 0), true).TimeOfDay;
            // The icon is read into the field before NotificationStatusBar is assigned below,
            // because that setter posts the notification with _statusBarIcon when the stored value
            // is true.
            _statusBarIcon = DbHelper.GetSetting("StatusBarIcon", 1);
            // A stored value other than 1 or 2 matches neither branch and leaves both backgrounds
            // transparent.
            if (_statusBarIcon == 1)
            {
                StatusBarIcon1Bg = GlobalConstants.SettingActiveColor;
                StatusBarIcon2Bg = Color.Transparent;
            }
            else if(_statusBarIcon == 2)
            {
                StatusBarIcon1Bg = Color.Transparent;
                StatusBarIcon2Bg = GlobalConstants.SettingActiveColor;
            }
            // The field starts false, so a stored true runs the setter: the activities panel is
            // shown and the status bar notification is posted. A stored false returns early and
            // posts nothing.
            NotificationStatusBar = DbHelper.GetSetting("NotificationStatusBar", true);
            NotifyWhenBatteryFull = DbHelper.GetSetting("NotifyWhenBatteryFull", true);
            NotifyWhenBatteryFullTillUnplugged = DbHelper.GetSetting("NotifyWhenBatteryFullTillUnplugged", false);
            // A stored true also sets LowBatteryThresholdIsVisible and resets
            // NotificationBatteryLowSent through the setter; a stored false leaves the visibility
            // flag at its false default.
            NotifyWhenBatteryLow = DbHelper.GetSetting("NotifyWhenBatteryLow", true);
            NotifyWhenBatteryLowUntilPluggedIn = DbHelper.GetSetting("NotifyWhenBatteryLowUntilPluggedIn", false);
            // Same pattern as above: a stored true shows the sensitivity picker and calls
            // RefreshView.
            NotifyWhenBatteryDischargingFast = DbHelper.GetSetting("NotifyWhenBatteryDischargingFast", true);
            // A stored true shows the night mode time pickers through the setter.
            DisableNotificationsAtNight = DbHelper.GetSetting("DisableNotificationsAtNight", false);
            LowBatteryThreshold = DbHelper.GetSetting("LowBatteryThreshold", 25);
            BatteryDischargingFastSensitivitySelectedIndex = DbHelper.GetSetting("BatteryDischargingFastSensitivitySelectedIndex", 1);
        }

        /// <summary>
        /// Resets the activity choice panel to hidden, for example when the page is shown again.
        /// </summary>
        public void SetStartProperties()
        {
            ActivitiesListPanelIsVisible = false;
        }

        /// <summary>
        /// Persists the flag, shows or hides the activities panel, and then posts or removes the
        /// status bar notification.
        /// </summary>
        public bool NotificationStatusBar
        {
            get { return _notificationStatusBar; }
            set
            {
                // The early return keeps an unchanged value from posting or removing the
                // notification again.
                if (_notificationStatusBar == value) return;
                DbHelper.SetSetting("NotificationStatusBar", value);
                ActivitiesNotificationPanelIsVisible = value;
                
                // The second argument is true whenever the power source is not the battery.
                if (value)
                    DependencyService.Get<INotificationService>().StatusBarNotification( _statusBarIcon, App.Battery.PowerSource != PowerSource.Battery);
                else
                    DependencyService.Get<INotificationService>().RemoveStatusBarNotification();

                // The field changes only after the service call, so the getter still returns the
                // old value while StatusBarNotification or RemoveStatusBarNotification runs.
                _notificationStatusBar = value;
                RaisePropertyChanged("NotificationStatusBar");
            }
        }

        /// <summary>
        /// Rebuilds SelectedActivities from the stored string, e.g. "0-1;1-3" becomes two Activity
        /// objects with positions 0 and 1 and types 1 and 3.
        /// </summary>
        public void LoadActivitiesForNotification()
        {
            // RemoveEmptyEntries makes an empty or missing setting give zero entries, so the loop
            // is skipped and the count is 0.
            var activities = DbHelper.GetSetting("ActivitiesOnNotification", "").Split(";".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
            // A new collection is assigned rather than cleared, so bindings get a PropertyChanged
            // for SelectedActivities.
            SelectedActivities = new ObservableCollection<Activity>();
            foreach (var s in activities)
            {
                // Each entry is "position-type"; a[0] is the position and a[1] the ActivityType
                // number. An entry without both parts, or with non-numeric parts, makes int.Parse
                // or the index throw.
                var a = s.Split("-".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
                SelectedActivities.Add(new Activity((ActivityType) int.Parse(a[1]), int.Parse(a[0])));
            }
            // The cap is 3 activities on a phone and 4 elsewhere; at or above it the add button is
            // hidden. This method only hides it, and the remove command is what shows it again.
            if((DeviceHelper.IsPhone() && SelectedActivities.Count >= 3) || (!DeviceHelper.IsPhone() && SelectedActivities.Count >= 4))
            {
                SelectActivityForNotificationCenterIsVisible = false;
            }
            
            // SettingsNotifications.Instance receives the same collection instance that the view
            // model holds.
            SettingsNotifications.Instance.ActivitiesForNotificationInit(SelectedActivities);
            // The label is reset first and "none" text is added only for an empty list, so an
            // older "none" suffix does not remain after a reload.
            ActivitiesNotificationLabel = AppResources.ActivitiesNotificationLabel1;
            if (SelectedActivities.Count == 0)
                ActivitiesNotificationLabel = ActivitiesNotificationLabel + " " + AppResources.ActivitiesNotificationLabelNone;
        }

        #region SelectActivityForNotificationCenterCmd
        /// <summary>
        /// Opens the panel of activity choices, building the choices on first use.
        /// </summary>
        public RelayCommand SelectActivityForNotificationCenterCmd
        {
            get
            {
                return _selectActivityForNotificationCenterCmd
                       ?? (_selectActivityForNotificationCenterCmd = new RelayCommand(
                                             () =>
                                             {
                                                 if (ActivitiesList == null)
                                                 {
                                                     // Each choice carries 0 as its second constructor
                                                     // argument. That is the value later stored as the
                                                     // position when parsing, and the add command
                                                     // makes a new entry with the real position.
                                                     var list = new ObservableCollection<Activity>();
                                                     list.Add(new Activity(ActivityType.Video, 0));
                                                     list.Add(new Activity(ActivityType.Music, 0));
                                                     list.Add(new Activity(ActivityType.Internet, 0));
                                                     list.Add(new Activity(ActivityType.Reading, 0));
                                                     list.Add(new Activity(ActivityType.Games2d, 0));
                                                     list.Add(new Activity(ActivityType.Games3d, 0));
                                                     list.Add(new Activity(ActivityType.GPS, 0));
                                                     ActivitiesList = list;
                                                 }
                                                 // The panel is shown on every run, even when the
                                                 // list already exists.
                                                 ActivitiesListPanelIsVisible = true;
                                             }));
            }
        }
        #endregion
		
		#region AddActivityToNotificationCmd
        /// <summary>
        /// Appends the chosen activity at the next position in the stored string, refreshes
        /// activity data and the notification, and then updates the in-memory list and the view.
        /// </summary>
        public RelayCommand<Activity> AddActivityToNotificationCmd
        {
            get
            {
                return _addActivityToNotificationCmd
                       ?? (_addActivityToNotificationCmd = new RelayCommand<Activity>(
                                             async (a) =>
                                             {
                                                 //update on db
                                                 var settingValue = DbHelper.GetSetting("ActivitiesOnNotification", "");
                                                 //Insert position-activityId (e.g. 0-1)
                                                 var position = settingValue.Split(";".ToCharArray(),
                                                     StringSplitOptions.RemoveEmptyEntries).Length;
                                                 
                                                 //update var                                             
                                                 var newValue = string.Format("{0}-{1}", position, (int)a.ActivityType);

                                                 // An empty setting takes the entry alone, which
                                                 // avoids a leading ";" (e.g. "0-3"); otherwise it
                                                 // becomes "0-1;1-2;2-3".
                                                 if (string.IsNullOrEmpty(settingValue))
                                                     settingValue = newValue;
                                                 else
                                                     settingValue = settingValue + ";" + newValue;
                                                 // The setting is saved before LoadActivities and
                                                 // StatusBarNotification run, and both are called
                                                 // with the updated string already stored.
                                                 DbHelper.SetSetting("ActivitiesOnNotification", settingValue);

                                                 // Awaited, so the notification is posted only after
                                                 // LoadActivities completes. The lambda is async, so
                                                 // the command returns to its caller at this await.
                                                 await ActivityHelper.LoadActivities(DbHelper.Connection,
                                                         DependencyService.Get<IDevice>(), App.Battery.Level,
                                                         SettingsHelper.GetSetting("ReferenceLevelMin", 0), true, true);
                                                 // Posted with the current icon and whether the power
                                                 // source is anything other than the battery.
                                                 DependencyService.Get<INotificationService>().StatusBarNotification(_statusBarIcon, App.Battery.PowerSource != PowerSource.Battery);
                                                        
                                                 // The position is the count of entries before
                                                 // insertion, so positions stay contiguous from 0.
                                                 // A new entry, so that adding the same choice twice
                                                 // keeps two positions.
                                                 a = new Activity(a.ActivityType, position);
                                                 SelectedActivities.Add(a);
                                                 // The same Activity instance goes to both the view
                                                 // model list and SettingsNotifications.Instance.
                                                 SettingsNotifications.Instance.ActivitiesForNotificationAdd(a);

                                                 //hide ActivitiesListPanel
                                                 ActivitiesListPanelIsVisible = false;
                                                 // Replaces any "none" suffix now that the list has
                                                 // at least one entry.
                                                 ActivitiesNotificationLabel = AppResources.ActivitiesNotificationLabel1;

                                            
                                                 //hide SelectActivityForNotificationCenter?
                                                 if ((DeviceHelper.IsPhone() && SelectedActivities.Count >= 3) ||
                                                     (!DeviceHelper.IsPhone() && SelectedActivities.Count >= 4))
                                                 {
                                                     SelectActivityForNotificationCenterIsVisible = false;
                                                 }
                                             }));
            }
        }
        #endregion
        
        #region RemoveActivityFromNotificationCmd
        /// <summary>
        /// Removes the entry whose stored position equals the parameter p and shifts later
        /// positions down by one so they stay contiguous from 0.
        /// </summary>
        public RelayCommand<int> RemoveActivityFromNotificationCmd
        {
            get
            {
                return _removeActivityFromNotificationCmd
                       ?? (_removeActivityFromNotificationCmd = new RelayCommand<int>(
                                             async(p) =>
                                             {
                                                //update on db
                                                 var settingValue =
                                                     DbHelper.GetSetting("ActivitiesOnNotification", "")
                                                         .Split(";".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
                                                 // Collects the rewritten entries in their original
                                                 // order.
                                                 var list = new List<string>();

                                                 foreach (var line in settingValue)
                                                 {
                                                     var array = line.Split("-".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
                                                     // Only the position part is parsed; the type part is
                                                     // copied as text.
                                                     var position = Int32.Parse(array[0]);
                                                     // Every entry with position equal to p matches
                                                     // neither branch and is dropped. A p that matches no
                                                     // entry drops nothing, and only entries above p are
                                                     // renumbered.
                                                     if (position < p)
                                                     {
                                                         list.Add(line);
                                                     }
                                                     else if (position > p)
                                                     {
                                                         //recalculated and redo position
                                                         //ex. 0-1;1-2;2-15;3-3 remove p=1 >> 0-1;1-15;2-3
                                                         var reLine = string.Format("{0}-{1}", (position - 1), array[1]);
                                                         list.Add(reLine);
                                                     }
                                                 }
                                                 // Removing the last entry gives an empty list, which
                                                 // joins to "" and is stored as an empty setting.
                                                 var newValue = String.Join(";", list);
                                                 DbHelper.SetSetting("ActivitiesOnNotification", newValue);

                                                 // Called with a different final argument than in the
                                                 // add command, after the new string is saved.
                                                 await ActivityHelper.LoadActivities(DbHelper.Connection,
                                                         DependencyService.Get<IDevice>(), App.Battery.Level,
                                                         SettingsHelper.GetSetting("ReferenceLevelMin", 0), true, false);
                                                 DependencyService.Get<INotificationService>().StatusBarNotification(_statusBarIcon, App.Battery.PowerSource != PowerSource.Battery);

                                                 // Reloads SelectedActivities from the string just
                                                 // stored, so in-memory positions match the
                                                 // renumbered ones, and updates the label, including
                                                 // the "none" suffix when the list is empty.
                                                 LoadActivitiesForNotification();
                                                 //show SelectActivityForNotificationCenter?
                                                 if ((DeviceHelper.IsPhone() && SelectedActivities.Count < 3) ||
                                                     (!DeviceHelper.IsPhone() && SelectedActivities.Count < 4))
                                                 {
                                                     SelectActivityForNotificationCenterIsVisible = true;
                                                 }
                                             }));
            }
        }
        #endregion
        
        #region SetIconCmd
        /// <summary>
        /// Takes the icon number as a string command parameter, e.g. "2", then persists it and
        /// highlights the matching choice.
        /// </summary>
        public RelayCommand<string> SetStatusBarIcon
        {
            get
            {
                return _setStatusBarIcon
                       ?? (_setStatusBarIcon = new RelayCommand<string>(
                                             p =>
                                             {
                                                 // A parameter that is not an integer makes int.Parse
                                                 // throw before anything is stored.
                                                 var icon = int.Parse(p);
                                                 DbHelper.SetSetting("StatusBarIcon", icon);
                                                 // The field is updated before the notification call
                                                 // below, which reads _statusBarIcon.
                                                 _statusBarIcon = icon;

                                                 // Values other than 1 or 2 are still stored, but
                                                 // both highlight colours are left as they were.
                                                 if(icon == 1)
                                                 {
                                                     StatusBarIcon1Bg = GlobalConstants.SettingActiveColor;
                                                     StatusBarIcon2Bg = Color.Transparent;
                                                 }
                                                 else if(icon == 2)
                                                 {
                                                     StatusBarIcon1Bg = Color.Transparent;
                                                     StatusBarIcon2Bg = GlobalConstants.SettingActiveColor;
                                                 }
                                                 
                                                 // The notification is posted again only while the
                                                 // status bar notification setting is on.
                                                 if (NotificationStatusBar)
                                                     DependencyService.Get<INotificationService>().StatusBarNotification(_statusBarIcon, App.Battery.PowerSource != PowerSource.Battery);
                                             }));
            }
        }
        #endregion
        
        #region StatusBarIcon1Bg
        /// <summary>
        /// Background of the first icon choice; the equality check skips redundant change events.
        /// </summary>
        public Color StatusBarIcon1Bg
        {
            get
            {
                return _statusBarIcon1Bg;
            }
            set
            {
                if (_statusBarIcon1Bg == value)
                    return;
                _statusBarIcon1Bg = value;
                RaisePropertyChanged("StatusBarIcon1Bg");
            }
        }
        #endregion
        
        #region StatusBarIcon2Bg
        /// <summary>
        /// Background of the second icon choice, set as the mirror of StatusBarIcon1Bg.
        /// </summary>
        public Color StatusBarIcon2Bg
        {
            get
            {
                return _statusBarIcon2Bg;
            }
            set
            {
                if (_statusBarIcon2Bg == value)
                    return;
                _statusBarIcon2Bg = value;
                RaisePropertyChanged("StatusBarIcon2Bg");
            }
        }
        #endregion
        
        #region ActivitiesNotificationLabel
        public string ActivitiesNotificationLabel
        {
            get
            {
                return _activitiesNotificationLabel;
            }
            set
            {
                if (_activitiesNotificationLabel == value)
                    return;
                _activitiesNotificationLabel = value;
                RaisePropertyChanged("ActivitiesNotificationLabel");
            }
        }
        #endregion
        #region SelectActivityForNotificationCenterIsVisible
        /// <summary>
        /// Controls the add activity button; hidden at the cap of 3 on a phone or 4 elsewhere.
        /// </summary>
        public bool SelectActivityForNotificationCenterIsVisible
        {
            get
            {
                return _selectActivityForNotificationCenterIsVisible;
            }
            set
            {
                if (_selectActivityForNotificationCenterIsVisible == value)
                    return;
                _selectActivityForNotificationCenterIsVisible = value;
                RaisePropertyChanged("SelectActivityForNotificationCenterIsVisible");
            }
        }
        #endregion
        #region SelectedActivities
        /// <summary>
        /// Bound list of activities in the notification; the setter compares references, so only a
        /// new collection raises a change.
        /// </summary>
        public ObservableCollection<Activity> SelectedActivities
        {
            get
            {
                return _selectedActivities;
            }
            set
            {
                if (_selectedActivities == value)
                    return;
                _selectedActivities = value;
                RaisePropertyChanged("SelectedActivities");
            }
        }
        #endregion
        #region ActivitiesList
        /// <summary>
        /// Choices shown in the activity panel; each has position 0 and the add command builds a
        /// new entry from it.
        /// </summary>
        public ObservableCollection<Activity> ActivitiesList
        {
            get
            {
                return _activitiesList;
            }
            set
            {
                if (_activitiesList == value)
                    return;
                _activitiesList = value;
                RaisePropertyChanged("ActivitiesList");
            }
        }
        #endregion
        #region HideActivitiesListPanelCmd
        /// <summary>
        /// Closes the activity choice panel without changing any setting.
        /// </summary>
        public RelayCommand HideActivitiesListPanelCmd
        {
            get
            {
                return _hideActivitiesListPanelCmd
                       ?? (_hideActivitiesListPanelCmd = new RelayCommand(
                                             () =>
                                             {
                                                 ActivitiesListPanelIsVisible = false;
                                             }));
            }
        }
        #endregion
        #region ActivitiesNotificationPanelIsVisible
        /// <summary>
        /// Follows NotificationStatusBar; the activities area is visible only while the status bar
        /// notification is on.
        /// </summary>
        public bool ActivitiesNotificationPanelIsVisible
        {
            get
            {
                return _activitiesNotificationPanelIsVisible;
            }
            set
            {
                if (_activitiesNotificationPanelIsVisible == value)
                    return;
                _activitiesNotificationPanelIsVisible = value;
                RaisePropertyChanged("ActivitiesNotificationPanelIsVisible");
            }
        }
        #endregion
        #region ActivitiesListPanelIsVisible
        public bool ActivitiesListPanelIsVisible
        {
            get
            {
                return _activitiesListPanelIsVisible;
            }
            set
            {
                if (_activitiesListPanelIsVisible == value)
                    return;
                _activitiesListPanelIsVisible = value;
                RaisePropertyChanged("ActivitiesListPanelIsVisible");
            }
        }
        #endregion
        

        #region NotifyWhenBatteryFull
        /// <summary>
        /// Persists the flag before updating the field; there are no other side effects.
        /// </summary>
        public bool NotifyWhenBatteryFull
        {
            get
            {
                return _notifyWhenBatteryFull;
            }
            set
            {
                if (_notifyWhenBatteryFull == value)
                    return;
                DbHelper.SetSetting("NotifyWhenBatteryFull", value);
                _notifyWhenBatteryFull = value;
                RaisePropertyChanged("NotifyWhenBatteryFull");
            }
        }
        #endregion
        #region NotifyWhenBatteryFullTillUnplugged
        public bool NotifyWhenBatteryFullTillUnplugged
        {
            get
            {
                return _notifyWhenBatteryFullTillUnplugged;
            }
            set
            {
                if (_notifyWhenBatteryFullTillUnplugged == value)
                    return;
                DbHelper.SetSetting("NotifyWhenBatteryFullTillUnplugged", value);
                _notifyWhenBatteryFullTillUnplugged = value;
                RaisePropertyChanged("NotifyWhenBatteryFullTillUnplugged");
            }
        }
        #endregion
        #region NotifyWhenBatteryLow
        /// <summary>
        /// Persists the flag and clears the stored NotificationBatteryLowSent flag on every change,
        /// so turning it on or off resets that sent state.
        /// </summary>
        public bool NotifyWhenBatteryLow
        {
            get
            {
                return _notifyWhenBatteryLow;
            }
            set
            {
                if (_notifyWhenBatteryLow == value)
                    return;
                DbHelper.SetSetting("NotifyWhenBatteryLow", value);
                DbHelper.SetSetting("NotificationBatteryLowSent", false);
                // The threshold field is shown exactly when low battery notifications are on.
                if (value)
                {
                    LowBatteryThresholdIsVisible = true;
                }
                else
                {
                    LowBatteryThresholdIsVisible = false;
                }
                // RefreshView runs before the field changes and before PropertyChanged, so at that
                // moment the getter still returns the old value.
                SettingsNotifications.Instance.RefreshView();
                _notifyWhenBatteryLow = value;
                RaisePropertyChanged("NotifyWhenBatteryLow");
            }
        }
        #endregion
        #region LowBatteryThreshold
        /// <summary>
        /// Changing the threshold also clears NotificationBatteryLowSent, as turning the low
        /// battery option on or off does.
        /// </summary>
        public int LowBatteryThreshold
        {
            get
            {
                return _lowBatteryThreshold;
            }
            set
            {
                if (_lowBatteryThreshold == value)
                    return;
                DbHelper.SetSetting("LowBatteryThreshold", value);
                DbHelper.SetSetting("NotificationBatteryLowSent", false);
                _lowBatteryThreshold = value;
                RaisePropertyChanged("LowBatteryThreshold");
            }
        }
        #endregion
        #region LowBatteryThresholdIsVisible
        /// <summary>
        /// Not stored; it is derived from NotifyWhenBatteryLow in that setter.
        /// </summary>
        public bool LowBatteryThresholdIsVisible
        {
            get
            {
                return _lowBatteryThresholdIsVisible;
            }
            set
            {
                if (_lowBatteryThresholdIsVisible == value)
                    return;
                _lowBatteryThresholdIsVisible = value;
                RaisePropertyChanged("LowBatteryThresholdIsVisible");
            }
        }
        #endregion
        #region NotifyWhenBatteryLowUntilPluggedIn
        public bool NotifyWhenBatteryLowUntilPluggedIn
        {
            get
            {
                return _notifyWhenBatteryLowUntilPluggedIn;
            }
            set
            {
                if (_notifyWhenBatteryLowUntilPluggedIn == value)
                    return;
                DbHelper.SetSetting("NotifyWhenBatteryLowUntilPluggedIn", value);
                _notifyWhenBatteryLowUntilPluggedIn = value;
                RaisePropertyChanged("NotifyWhenBatteryLowUntilPluggedIn");
            }
        }
        #endregion
        #region NotifyWhenBatteryDischargingFast
        /// <summary>
        /// Persists the flag, shows the sensitivity picker only when it is on, and calls
        /// RefreshView before the field is updated.
        /// </summary>
        public bool NotifyWhenBatteryDischargingFast
        {
            get
            {
                return _notifyWhenBatteryDischargingFast;
            }
            set
            {
                if (_notifyWhenBatteryDischargingFast == value)
                    return;
                DbHelper.SetSetting("NotifyWhenBatteryDischargingFast", value);
                if (value)
                {
                    BatteryDischargingFastSensitivityIsVisible = true;
                }
                else
                {
                    BatteryDischargingFastSensitivityIsVisible = false;
                }
                SettingsNotifications.Instance.RefreshView();
                _notifyWhenBatteryDischargingFast = value;
                RaisePropertyChanged("NotifyWhenBatteryDischargingFast");
            }
        }
        #endregion

        #region BatteryDischargingFastSensitivityIsVisible
        /// <summary>
        /// Not stored; it follows NotifyWhenBatteryDischargingFast.
        /// </summary>
        public bool BatteryDischargingFastSensitivityIsVisible
        {
            get
            {
                return _batteryDischargingFastSensitivityIsVisible;
            }
            set
            {
                if (_batteryDischargingFastSensitivityIsVisible == value)
                    return;
                _batteryDischargingFastSensitivityIsVisible = value;
                RaisePropertyChanged("BatteryDischargingFastSensitivityIsVisible");
            }
        }
        #endregion
        #region BatteryDischargingFastSensitivitySelectedIndex
        /// <summary>
        /// Index of the selected sensitivity option; it is stored as a raw int and defaults to 1 in
        /// LoadSettings.
        /// </summary>
        public int BatteryDischargingFastSensitivitySelectedIndex
        {
            get
            {
                return _batteryDischargingFastSensitivitySelectedIndex;
            }
            set
            {
                if (_batteryDischargingFastSensitivitySelectedIndex == value)
                    return;
                DbHelper.SetSetting("BatteryDischargingFastSensitivitySelectedIndex", value);
                _batteryDischargingFastSensitivitySelectedIndex = value;
                RaisePropertyChanged("BatteryDischargingFastSensitivitySelectedIndex");
            }
        }
        #endregion
        #region DisableNotificationsAtNight
        /// <summary>
        /// Persists the flag, shows the night mode time pickers only when it is on, and calls
        /// RefreshView before the field is updated.
        /// </summary>
        public bool DisableNotificationsAtNight
        {
            get
            {
                return _disableNotificationsAtNight;
            }
            set
            {
                if (_disableNotificationsAtNight == value)
                    return;
                DbHelper.SetSetting("DisableNotificationsAtNight", value);
                if (value)
                {
                    NotificationsNightModeIsVisible = true;
                }
                else
                {
                    NotificationsNightModeIsVisible = false;
                }
                SettingsNotifications.Instance.RefreshView();
                _disableNotificationsAtNight = value;
                RaisePropertyChanged("DisableNotificationsAtNight");
            }
        }
        #endregion
        #region NotificationsNightModeStart
        /// <summary>
        /// Start of the night window; only hours, minutes and seconds are stored, so milliseconds
        /// and any whole days in the TimeSpan are dropped.
        /// </summary>
        public TimeSpan NotificationsNightModeStart
        {
            get
            {
                return _notificationsNightModeStart;
            }
            set
            {
                if (_notificationsNightModeStart == value)
                    return;
                // The date part is fixed and only the time matters; LoadSettings reads it back
                // with TimeOfDay.
                DbHelper.SetSetting("NotificationsNightModeStart",
                    new DateTime(2015, 1, 1, value.Hours, value.Minutes, value.Seconds));
                _notificationsNightModeStart = value;
                RaisePropertyChanged("NotificationsNightModeStart");
            }
        }
        #endregion
        #region NotificationsNightModeEnd
        /// <summary>
        /// End of the night window, stored the same way as the start.
        /// </summary>
        public TimeSpan NotificationsNightModeEnd
        {
            get
            {
                return _notificationsNightModeEnd;
            }
            set
            {
                if (_notificationsNightModeEnd == value)
                    return;
                DbHelper.SetSetting("NotificationsNightModeEnd",
                     new DateTime(2015, 1, 1, value.Hours, value.Minutes, value.Seconds));
                _notificationsNightModeEnd = value;
                RaisePropertyChanged("NotificationsNightModeEnd");
            }
        }
        #endregion
        #region NotificationNightModeIsVisible
        /// <summary>
        /// Not stored; it follows DisableNotificationsAtNight.
        /// </summary>
        public bool NotificationsNightModeIsVisible
        {
            get
            {
                return _notificationsNightModeIsVisible;
            }
            set
            {
                if (_notificationsNightModeIsVisible == value)
                    return;
                _notificationsNightModeIsVisible = value;
                RaisePropertyChanged("NotificationsNightModeIsVisible");
            }
        }
        #endregion
        
    }
}
