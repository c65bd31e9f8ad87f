/*
 * Manages the device-settings profiles on the custom modes screen. Each profile covers Wi-Fi,
 * Bluetooth, rotation, sync, brightness, sleep timeout and sound; the code marks which one is
 * active, applies a chosen one to the device through ISettingsService and stores changes through
 * DbHelper. LoadModes is the central refresh: it rebuilds CustomModeList from the database, keeps
 * the entry with Id 1 matched to the device's live settings, and ends by mapping the stored
 * fallback mode to a list index. Commands write first, then call LoadModes or send "LoadModes" to
 * CustomModes recipients. A second part handles weekly schedules: form properties feed
 * SaveScheduledModeCmd, which validates the form, rejects overlaps with stored schedules and
 * registers the new one, while the TimeDependantModes switch schedules or unschedules them all.
 * Each command, LoadModes, ReloadMode and SetFallbackModeIndex reports exceptions to
 * IAppInfo.ExceptionReport instead of rethrowing.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using BatteryStatusXamarin.Pages;
using BatteryStatusXamarin.Services;
using Shared.Helpers;
using Shared.Model;
using Shared.Resources;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Xamarin.Forms;

namespace BatteryStatusXamarin.ViewModel
{
    public class CustomModesViewModel : ViewModelBase
    {
        /// <summary>
        /// Starts as an empty collection rather than null, so Count and FirstOrDefault calls made
        /// before the first LoadModes work on an empty list; LoadModes replaces it with a new
        /// instance each time.
        /// </summary>
        private ObservableCollection<CustomMode> _customModeList = new ObservableCollection<CustomMode>();
        /// <summary>
        /// Set true at the start of LoadModes and false once the list and fallback index are
        /// rebuilt; as a plain public field it raises no change notification.
        /// </summary>
        public bool LoadingAllModes = false;
        /// <summary>
        /// True during the constructor body; the TimeDependantModes setter reads it to skip sending
        /// the "Permission" message while the view model is being built.
        /// </summary>
        private bool _constructor;

        public CustomModesViewModel()
        {
            _constructor = true;

            // Assigning through the property runs the setter's side effects: with a stored true it
            // checks write permission and, if granted, saves the setting, shows the panel, loads
            // modes and reschedules everything. A stored false equals the field's default, so the
            // setter returns at once.
            TimeDependantModes = DbHelper.GetSetting("TimeDependantModes", false);

            _constructor = false;
        }
        /// <summary>
        /// Rebuilds CustomModeList from the database. Id 1 mirrors the device: it is created from
        /// live settings when missing, made active when the enabled saved mode no longer matches
        /// the device, and, while active, replaced by a fresh read. Example: saved mode Id 3 is
        /// enabled with Wi-Fi on, but Wi-Fi was turned off outside the app; the comparison fails,
        /// Id 3 is disabled, Id 1 is enabled and its row is overwritten with the current settings.
        /// </summary>
        public void LoadModes()
        {
            try
            {
                LoadingAllModes = true;
                List<CustomMode> all = DbHelper.GetAllCustomModes();

                // A null result is treated as no saved modes, so a first run still gets the Id 1
                // entry below.
                if (all == null)
                    all = new List<CustomMode>();

                //make app mode according to current system settings
                CustomMode appMode = all.FirstOrDefault(s => s.Id == 1);
                // Read once and reused for creating, comparing and refreshing the Id 1 entry, so
                // all three steps see the same snapshot of the device.
                CustomMode systemMode = GetCurrentSettingsForDefaultMode();

                if (appMode == null)
                {
                    //add current system settings as new mode if none configured previously,
                    appMode = systemMode;
                    // Put at position 0 because the refresh step below removes index 0 when it
                    // swaps in the live settings.
                    all.Insert(0, appMode);
                    DbHelper.InsertCustomMode(appMode);
                }

                //check if there is a previously set and active app mode 
                //(it should always be Id=1, no matter what is enabled - we have to ensure it is the first one on the list)
                CustomMode toRetain = all.FirstOrDefault(s => s.IsEnabled);

                // Only a saved mode other than Id 1 is compared; if Id 1 is the first enabled
                // entry it is refreshed below instead.
                if (toRetain != null && toRetain.Id != 1)
                {
                    //if current system settings are different from current active Custom Mode, 
                    //then current settings are the active ones
                    if (!AreSettingsEqual(toRetain, systemMode))
                    {
                        // Both rows are written so the database, like the list, marks Id 1 rather
                        // than the mismatched mode as active.
                        toRetain.IsEnabled = false;
                        DbHelper.UpdateCustomMode(toRetain);
                        appMode.IsEnabled = true;
                        DbHelper.UpdateCustomMode(appMode);
                    }
                }

                //make sure that app mode is updated if it is active
                if (appMode.IsEnabled)
                {
                    //replace the first entry with the current system settings
                    all.RemoveAt(0);
                    all.Insert(0, systemMode);
                    // systemMode carries Id 1 and IsEnabled true, so this overwrites the stored Id
                    // 1 row with the live settings.
                    DbHelper.UpdateCustomMode(systemMode);
                }

                //update list
                CurrentMode = null;
                // CurrentMode is cleared so the next ModeToggled call only records its argument; a
                // new collection instance makes the setter raise its change notification.
                CustomModeList = new ObservableCollection<CustomMode>(all);

                // The stored fallback Id has to be mapped to its index in the newly built list.
                SetFallbackModeIndex();

                LoadingAllModes = false;
            }
            catch (Exception ex)
            {
                // The error is reported, not rethrown; the list keeps whatever state it had
                // reached.
                DependencyService.Get<IAppInfo>().ExceptionReport(ex, "LoadModes");
            }

        }

        /// <summary>
        /// Builds an unsaved snapshot of the device as the Id 1 mode, named from resources and
        /// marked enabled, so it can stand in for the stored Id 1 row.
        /// </summary>
        private CustomMode GetCurrentSettingsForDefaultMode()
        {
            CustomMode mode = new CustomMode
            {
                Id = 1,
                Name = AppResources.CustomModeCustom,
                IsEnabled = true
            };

            ISettingsService service = DependencyService.Get<ISettingsService>();

            // CheckSettingState returns a pair whose second item is the reading; for on/off
            // settings 1 means on and any other value means off.
            mode.WiFi = service.CheckSettingState(SettingShortcut.Wifi).Item2 == 1;
            mode.AutoRotate = service.CheckSettingState(SettingShortcut.AutoRotate).Item2 == 1;
            mode.AutoSync = service.CheckSettingState(SettingShortcut.Sync).Item2 == 1;
            mode.Bluetooth = service.CheckSettingState(SettingShortcut.Bluetooth).Item2 == 1;
            // Sleep timeout is stored as an index into the mode's choices, not as the raw reading.
            mode.SleepTimeout = CustomMode.GetSleepTimeoutIndexFromValue(service.CheckSettingState(SettingShortcut.SleepTimeout).Item2);
            mode.SoundMode = service.CheckSettingState(SettingShortcut.Sound).Item2;
            int brightness = service.CheckSettingState(SettingShortcut.Brightness).Item2;
            // A negative reading means automatic brightness; the same reading still goes through
            // GetBrightnessNormalValue for the Brightness field.
            mode.IsBrightnessAuto = brightness < 0;
            mode.Brightness = CustomMode.GetBrightnessNormalValue(brightness);

            return mode;
        }

        /// <summary>
        /// Compares the eight device-setting fields only; Id, Name and IsEnabled are ignored, so a
        /// saved mode matches the snapshot exactly when the device is in that configuration.
        /// </summary>
        private bool AreSettingsEqual(CustomMode activeMode, CustomMode systemSettings)
        {
            return (activeMode.WiFi == systemSettings.WiFi &&
                    activeMode.AutoRotate == systemSettings.AutoRotate &&
                    activeMode.AutoSync == systemSettings.AutoSync &&
                    activeMode.Bluetooth == systemSettings.Bluetooth &&
                    activeMode.Brightness == systemSettings.Brightness &&
                    activeMode.IsBrightnessAuto == systemSettings.IsBrightnessAuto &&
                    activeMode.SleepTimeout == systemSettings.SleepTimeout &&
                    activeMode.SoundMode == systemSettings.SoundMode);
        }

        
        public ObservableCollection<CustomMode> CustomModeList
        {
            get { return _customModeList; }
            set
            {
                // Reference check: assigning the same instance raises nothing, while LoadModes
                // assigns a new collection and so always notifies.
                if (_customModeList == value)
                {
                    return;
                }

                _customModeList = value;
                RaisePropertyChanged("CustomModeList");
            }
        }

        private RelayCommand<CustomMode> _modeToggled;

        /// <summary>
        /// Gets the ModeToggled command.
        /// </summary>
        public RelayCommand<CustomMode> ModeToggled
        {
            // Created once and cached, like the other commands. Runs when a mode's switch changes,
            // with p holding its new IsEnabled value. With no CurrentMode, p is only recorded;
            // switching off the current mode is undone, so the active mode cannot be turned off
            // from its own switch; switching on another mode disables the previous one, saves
            // both, applies p to the device and notifies the page. Switching off a mode that is
            // not current does nothing.
            get
            {
                return _modeToggled
                    ?? (_modeToggled = new RelayCommand<CustomMode>(
                    p =>
                    {
                        try
                        {
                            if (p == null)
                                return;

                            if (CurrentMode != null)
                            {
                                if (CurrentMode.Id == p.Id)
                                {
                                    //keep it on
                                    if (!p.IsEnabled)
                                    {
                                        //force back the value
                                        CustomModeList.FirstOrDefault(s => s.Id == p.Id).IsEnabled = true;
                                        // After forcing the value back, CustomModes recipients get
                                        // "LoadModes" so the shown switch can be redrawn.
                                        MessengerInstance.Send<string, CustomModes>("LoadModes");
                                    }
                                }
                                else
                                {
                                    if (p.IsEnabled)
                                    {

                                        // Permission is checked before any row is written, so a
                                        // refused enable leaves the database and CurrentMode
                                        // unchanged; only the list entry is reverted before
                                        // "LoadModes" and "Permission" are sent.
                                        ISettingsService service = DependencyService.Get<ISettingsService>();
                                        //check if we can write settings
                                        if (!service.CanWriteSettings())
                                        {
                                            //uncheck on front end
                                            CustomModeList.FirstOrDefault(s => s.Id == p.Id).IsEnabled = false;

                                            //reload list
                                            MessengerInstance.Send<string, CustomModes>("LoadModes");

                                            //ask for permission to write settings.
                                            MessengerInstance.Send<string, CustomModes>("Permission");

                                            return;
                                        }

                                        // The previous mode is found in the list by Id so the
                                        // instance the page shows is the one switched off; its row
                                        // is written disabled before p's row is written enabled.
                                        CustomMode old = CustomModeList.FirstOrDefault(s => s.Id == CurrentMode.Id);
                                        if (old != null)
                                        {
                                            old.IsEnabled = false;
                                            DbHelper.UpdateCustomMode(old);
                                        }


                                        CurrentMode = p;
                                        // p already has IsEnabled true from the switch, so this
                                        // stores it as the active mode.
                                        DbHelper.UpdateCustomMode(p);

                                        // If the list holds a different instance with p's Id, that
                                        // entry is marked enabled as well.
                                        CustomMode current = CustomModeList.FirstOrDefault(s => s.Id == CurrentMode.Id);
                                        if (current != null)
                                        {
                                            current.IsEnabled = true;
                                        }



                                        ISettingsService settingsService = DependencyService.Get<ISettingsService>();

                                        // Runs after the database writes, so if applying the
                                        // settings throws, the error is reported while the new
                                        // mode stays saved as active.
                                        settingsService.SetSettingsFromMode(p);

                                        MessengerInstance.Send<string, CustomModes>("LoadModes");
                                    }
                                }
                            }
                            else
                            {
                                // First toggle after LoadModes cleared CurrentMode: p is recorded
                                // as current, but nothing is saved or applied, whatever its
                                // IsEnabled value.
                                CurrentMode = p;
                            }
                        }
                        catch (Exception ex)
                        {
                            // The null-conditional reads keep the report itself from throwing.
                            DependencyService.Get<IAppInfo>().ExceptionReport(ex, string.Format("ModeToggled:{0},{1}", p?.Id, p?.IsEnabled));
                        }

                    }));
            }
        }
        
        CustomMode _currentMode;
        /// <summary>
        /// Set by ModeToggled and reset to null by LoadModes; ModeToggled compares its argument's
        /// Id with this one to choose between keeping, switching and recording.
        /// </summary>
        public CustomMode CurrentMode {
            get{
                return _currentMode;
            }
            set
            {
                if (_currentMode == value)
                {
                    return;
                }
                
                _currentMode = value;
                RaisePropertyChanged("CurrentMode");

            }
        }
        
        RelayCommand<CustomMode> _saveModeCmd;
        public RelayCommand<CustomMode> SaveModeCmd
        {
            get
            {
                // Saves a mode from the editor. An enabled mode is saved only when settings can be
                // written, because saving also applies it to the device; otherwise nothing is
                // written and no message is sent. A null p throws at the first check and is only
                // reported.
                return _saveModeCmd
                    ?? (_saveModeCmd = new RelayCommand<CustomMode>(
                    p =>
                    {
                        try
                        {
                            if (p.IsEnabled)
                            {
                                //check if we can write settings
                                if (!DependencyService.Get<ISettingsService>().CanWriteSettings())
                                {
                                    //don't save then
                                    return;
                                }
                            }

                            // Id -1 marks a mode that has no database row yet, so it is inserted;
                            // any other Id updates its row.
                            if (p.Id == -1)
                            {
                                DbHelper.InsertCustomMode(p);
                            }
                            else
                            {
                                DbHelper.UpdateCustomMode(p);
                            }

                            if (p.IsEnabled)
                            {
                                //adapt current configuration to the selected mode

                                DependencyService.Get<ISettingsService>().SetSettingsFromMode(p);
                            }

                            // The rebuild compares the device with the enabled mode again, so if
                            // the applied settings do not match, the active flag moves back to Id
                            // 1.
                            LoadModes();

                            MessengerInstance.Send<string, CustomModes>("LoadModes");

                            SetFallbackModeIndex();
                        }
                        catch (Exception ex)
                        {
                            DependencyService.Get<IAppInfo>().ExceptionReport(ex, string.Format("SaveModeCmd:{0}", p?.Id));
                        }
                    }));
            }
        }
        /// <summary>
        /// Reload mode from db
        /// </summary>
        /// <param name="id"></param>
        public void ReloadMode(int id)
        {
            try
            {
                // -1 is the Id of a mode never saved, so there is no row to read.
                if (id == -1)
                    return;

                // Swaps the entry in place so its position, and any index-based selection, stays
                // the same. If no entry has this Id, IndexOf gives -1, RemoveAt throws, and the
                // exception is only reported.
                CustomMode mode = DbHelper.GetCustomMode(id);
                CustomMode existing = CustomModeList.FirstOrDefault(s => s.Id == id);
                int index = CustomModeList.IndexOf(existing);
                CustomModeList.RemoveAt(index);
                CustomModeList.Insert(index, mode);

                MessengerInstance.Send<string, CustomModes>("LoadModes");

                SetFallbackModeIndex();
            }
            catch (Exception ex)
            {
                DependencyService.Get<IAppInfo>().ExceptionReport(ex, string.Format("ReloadMode:{0}", id));
            }
        }

        RelayCommand<int> _deleteModeCmd;
        public RelayCommand<int> DeleteModeCmd
        {
            get
            {
                // Deletes a mode by Id, then rebuilds the mode list, the schedule list and the
                // fallback index, and re-enables Id 1 if the deleted mode was active.
                return _deleteModeCmd
                    ?? (_deleteModeCmd = new RelayCommand<int>(
                    id =>
                    {
                        try
                        {
                            //check if we are deleting the enabled mode, needs to keep custom enabled if so
                            bool wasEnabled = CustomModeList.FirstOrDefault(s => s.Id == id).IsEnabled;

                            DbHelper.DeleteCustomMode(id);

                            LoadModes();
                            // Schedules are rebuilt against the new CustomModeList, which no
                            // longer holds the deleted mode.
                            ScheduledModeList = ScheduledModesHelper.LoadScheduledModes(DbHelper.Connection, CustomModeList, DependencyService.Get<IAppInfo>());
                            SetFallbackModeIndex();

                            if (wasEnabled)
                            {
                                // Id 1 is in the list because LoadModes recreates it when missing;
                                // it becomes the active mode in place of the deleted one.
                                CustomMode custom = CustomModeList.FirstOrDefault(s => s.Id == 1);
                                custom.IsEnabled = true;
                                DbHelper.UpdateCustomMode(custom);
                            }
                        }
                        catch (Exception ex)
                        {
                            DependencyService.Get<IAppInfo>().ExceptionReport(ex, string.Format("DeleteModeCmd:{0}", id));
                        }
                    }));
            }
        }



        #region Time Dependant

        /// <summary>
        /// Resets the schedule form to seven unchecked days, both times at midnight and the first
        /// mode in CustomModeList. Saving this state as is fails the first check in
        /// SaveScheduledModeCmd, since start and end are equal.
        /// </summary>
        public void InitializeSchedulingMode()
        {
            DayOfWeekSelected = new List<bool> { false, false, false, false, false, false, false };
            ScheduledModeStart = TimeSpan.Zero;
            ScheduledModeEnd = TimeSpan.Zero;
            ModeToScheduleSelectedIndex = 0;
        }

        bool _isTimeDependantModePanelVisible;
		/// <summary>
		/// In this class it is set only by the TimeDependantModes setter: true when schedules are
		/// turned on, false when they are turned off.
		/// </summary>
		public bool IsTimeDependantModePanelVisible
		{
			get
			{
				return _isTimeDependantModePanelVisible;
			}
			set
			{
				if (_isTimeDependantModePanelVisible == value)
				{
					return;
				}

				_isTimeDependantModePanelVisible = value;
                RaisePropertyChanged("IsTimeDependantModePanelVisible");
            }
		}

        bool _timeDependantModes;

		public bool TimeDependantModes
		{
			get
			{
				return _timeDependantModes;
			}
			// Turning on needs write permission: without it the value stays false and is not
			// saved, and outside the constructor the page is asked for permission. With permission
			// the setting is saved, the panel is shown, modes are loaded if the list is empty and
			// all stored schedules are rescheduled. Turning off saves false, hides the panel and
			// unschedules everything. The notification is raised even when a refused enable leaves
			// the value false, so a bound switch rereads it and flips back.
			set
			{
                if (_timeDependantModes == value)
				{
					return;
				}

                bool newValue = value;

                if (value)
                {
                    ISettingsService service = DependencyService.Get<ISettingsService>();

                    //check if we can write settings
                    if (!service.CanWriteSettings())
                    {
                        if (!_constructor) //never invoke permission stuff when the application is starting
                        {
                            MessengerInstance.Send<string, CustomModes>("Permission");
                        }

                        newValue = false;
                    }
                    else
                    {
                        DbHelper.SetSetting("TimeDependantModes", newValue);
                        IsTimeDependantModePanelVisible = true;
                        // RescheduleAllModes receives CustomModeList, so an empty list, as during
                        // construction, is filled first.
                        if (CustomModeList == null || CustomModeList.Count == 0)
                            LoadModes();

                        ScheduledModesHelper.RescheduleAllModes(DbHelper.Connection, CustomModeList, DependencyService.Get<IAppInfo>(), DependencyService.Get<ISettingsService>());
                    }
                }
                else
                {
                    newValue = false;
                    DbHelper.SetSetting("TimeDependantModes", newValue);
                    IsTimeDependantModePanelVisible = false;
                    if (CustomModeList == null || CustomModeList.Count == 0)
                        LoadModes();

                    ScheduledModesHelper.UnscheduleAllModes(DbHelper.Connection, CustomModeList, DependencyService.Get<IAppInfo>(), DependencyService.Get<ISettingsService>());
                }

                _timeDependantModes = newValue;
                RaisePropertyChanged("TimeDependantModes");
                
            }
		}


        int _fallbackModeSelectedIndex;
        public int FallbackModeSelectedIndex
        {
            get
            {
                return _fallbackModeSelectedIndex;
            }
            set
            {
                if (_fallbackModeSelectedIndex == value)
                {
                    return;
                }

                // Out-of-range values such as -1 change the property but are not saved; in range,
                // the Id of the mode at that index is stored, not the index, so the choice
                // survives changes to the list order.
                if (value >= 0 && value < CustomModeList.Count)
                {
                    DbHelper.SetSetting("FallbackModeId", CustomModeList[value].Id);
                }

                _fallbackModeSelectedIndex = value;
                RaisePropertyChanged("FallbackModeSelectedIndex");
            }
        }

        /// <summary>
        /// Maps the stored FallbackModeId (default 1) to its index in CustomModeList, falling back
        /// to the Id 1 entry. Example: stored Id 5 was deleted, so the lookup misses, Id 1 sits at
        /// index 0, and index 0 is selected; the setter stores FallbackModeId 1 only if the index
        /// actually changed.
        /// </summary>
        public void SetFallbackModeIndex()
        {
            try
            {
                //default mode here as a value instead of current mode because currently, 
                //whenever the user selects any mode, the current devices has been already set to this configuration
                CustomMode defaultMode = CustomModeList.FirstOrDefault(s => s.Id == DbHelper.GetSetting("FallbackModeId", 1));
                if (defaultMode == null)
                    defaultMode = CustomModeList.FirstOrDefault(s => s.Id == 1);
                FallbackModeSelectedIndex = CustomModeList.IndexOf(defaultMode);
                // -1 from IndexOf, when the list holds neither mode, becomes 0; with an empty list
                // both values are out of range, so nothing is stored.
                if (FallbackModeSelectedIndex < 0)
                    FallbackModeSelectedIndex = 0;
            }
            catch (Exception ex)
            {
                DependencyService.Get<IAppInfo>().ExceptionReport(ex, "SetFallbackModeIndex");
            }
        }

        int _modeToScheduleSelectedIndex;
        /// <summary>
        /// An index into CustomModeList, not a mode Id; SaveScheduledModeCmd turns it into the Id
        /// of the mode at that position, so it must fit the list as currently loaded.
        /// </summary>
        public int ModeToScheduleSelectedIndex
        {
            get
            {
                return _modeToScheduleSelectedIndex;
            }
            set
            {
                if (_modeToScheduleSelectedIndex == value)
                {
                    return;
                }

                _modeToScheduleSelectedIndex = value;
                RaisePropertyChanged("ModeToScheduleSelectedIndex");
            }
        }

        List<bool> _dayOfWeekSelected;
        /// <summary>
        /// Seven flags, one per weekday. The saved schedule keeps this same list instance as its
        /// DaysOfWeekList. The setter compares references, so changing items in place raises no
        /// notification.
        /// </summary>
        public List<bool> DayOfWeekSelected
        {
            get
            {
                return _dayOfWeekSelected;
            }
            set
            {
                if (_dayOfWeekSelected == value)
                {
                    return;
                }

                _dayOfWeekSelected = value;
                RaisePropertyChanged("DayOfWeekSelected");
            }
        }

        TimeSpan _scheduledModeStart;
        /// <summary>
        /// Only hours and minutes are used when saving; seconds and any whole days are dropped.
        /// </summary>
        public TimeSpan ScheduledModeStart
        {
            get
            {
                return _scheduledModeStart;
            }
            set
            {
                if (_scheduledModeStart == value)
                {
                    return;
                }

                _scheduledModeStart = value;
                RaisePropertyChanged("ScheduledModeStart");
            }
        }

        TimeSpan _scheduledModeEnd;
        public TimeSpan ScheduledModeEnd
        {
            get
            {
                return _scheduledModeEnd;
            }
            set
            {
                if (_scheduledModeEnd == value)
                {
                    return;
                }

                _scheduledModeEnd = value;
                RaisePropertyChanged("ScheduledModeEnd");
            }
        }

        RelayCommand _saveScheduledModeCmd;
        public RelayCommand SaveScheduledModeCmd
        {
            get
            {
                return _saveScheduledModeCmd ??
                       (_saveScheduledModeCmd = new RelayCommand(
                           () =>
                           {
                               try
                               {
                                   // Both times are pinned to 1 Jan 1970 so schedules compare as
                                   // plain DateTime values whatever days they run on.
                                   DateTime start = new DateTime(1970, 1, 1, ScheduledModeStart.Hours, ScheduledModeStart.Minutes, 0);
                                   DateTime end = new DateTime(1970, 1, 1, ScheduledModeEnd.Hours, ScheduledModeEnd.Minutes, 0);

                                   // Equal times give an empty range, so they are rejected before
                                   // the midnight shift below could turn them into a full day.
                                   if (start == end)
                                   {
                                       //invalid values
                                       MessengerInstance.Send<string, CustomModeSchedule>("ScheduledModeStartEndTimeEqual");
                                       return;
                                   }

                                   // Example: 22:00 to 02:00 becomes 1 Jan 22:00 to 2 Jan 02:00,
                                   // so the end always lies after the start.
                                   if (end < start) {
                                       end = end.AddDays(1);
                                   }

                                    // Checked after the time checks, so a form with equal times
                                    // and no days reports only the time error.
                                    if (DayOfWeekSelected.Count(s => s) == 0)
                                    {
                                        //invalid values
                                        MessengerInstance.Send<string, CustomModeSchedule>("ScheduledModeNoDaysSelected");
                                        return;
                                    }

                                   // Stored as bool.ToString text, e.g.
                                   // "False,True,False,False,False,False,False"; HasConflicts
                                   // turns stored text back into flags with ParseDayList.
                                   string days = string.Join(",",DayOfWeekSelected.Select(s=>s.ToString()));
                                   // ModeId is read through the selected index; an out-of-range
                                   // index throws here and the error is only reported, before
                                   // anything is saved.
                                   ScheduledCustomMode scm = new ScheduledCustomMode
                                   {
                                       DaysOfWeek = days,
                                       DaysOfWeekList = DayOfWeekSelected,
                                       StartTime = start,
                                       EndTime = end,
                                       ModeId = CustomModeList[ModeToScheduleSelectedIndex].Id
                                   };

                                   List<ScheduledCustomMode> all = DbHelper.GetAllScheduledCustomModes();
                                   
                                   // The new schedule is checked against every stored schedule,
                                   // whichever mode each one runs.
                                   if (HasConflicts(scm, all))
                                   {
                                       MessengerInstance.Send<string, CustomModeSchedule>("ScheduledModeConflict");
                                       return;
                                   }
                                   
                                   //we can save it, no conflicts
                                   DbHelper.InsertScheduledCustomMode(scm);

                                   ScheduledModesHelper.ScheduleMode(scm, DependencyService.Get<ISettingsService>());

                                   MessengerInstance.Send<string, CustomModeSchedule>("ScheduledModeSuccess");

                                   // The list is rebuilt from the database rather than appended
                                   // to, so it matches what LoadScheduledModes returns for all
                                   // rows.
                                   ScheduledModeList = ScheduledModesHelper.LoadScheduledModes(DbHelper.Connection, CustomModeList, DependencyService.Get<IAppInfo>());

                                   MessengerInstance.Send<string, CustomModes>("LoadScheduledModes");
                               }
                               catch (Exception ex)
                               {
                                   DependencyService.Get<IAppInfo>().ExceptionReport(ex, "SaveScheduledModeCmd");
                               }
                           }));
            }
        }

        /// <summary>
        /// Two schedules conflict when they share at least one weekday and their time ranges
        /// overlap. Ranges are half-open: one ending at 10:00 and another starting at 10:00 do not
        /// conflict. Times that wrap past midnight were moved to 2 Jan 1970 before saving, so the
        /// comparison is on full DateTime values. A range stored as 22:00 to 02:00 (next day) on
        /// Monday is also compared with the ranges of Tuesday, so 01:00 to 03:00 on Tuesday is
        /// caught.
        /// </summary>
        bool HasConflicts(ScheduledCustomMode newMode, List<ScheduledCustomMode> modes)
        {
            foreach (ScheduledCustomMode scm in modes)
            {
                // Stored rows get their flag list rebuilt from the DaysOfWeek text before
                // positions are compared.
                scm.DaysOfWeekList = ScheduledCustomMode.ParseDayList(scm.DaysOfWeek);

                for (int i = 0; i < newMode.DaysOfWeekList.Count; i++)
                {
                    if (newMode.DaysOfWeekList[i] && scm.DaysOfWeekList[i])
                    {
                        // Each range must start before the other ends; both sit on the same 1 Jan
                        // base, so a range shifted onto 2 Jan still compares correctly.
                        if (newMode.StartTime < scm.EndTime && scm.StartTime < newMode.EndTime)
                        {
                            return true;
                        }
                    }
                    // A range that crosses midnight also covers the start of the next weekday
                    // (Sunday's runs into Monday), where the other range starts one day later.
                    int next = (i + 1) % newMode.DaysOfWeekList.Count;
                    // The last position wraps to the first. Only the shifted start is compared
                    // with the other range's end; the other half of the overlap test always holds,
                    // because the shifted range ends on 2 Jan or later while a start saved by
                    // SaveScheduledModeCmd lies on 1 Jan. This check runs for every position,
                    // shared day or not, and the first conflict ends the scan.
                    if (newMode.DaysOfWeekList[i] && scm.DaysOfWeekList[next] && scm.StartTime.AddDays(1) < newMode.EndTime ||
                        scm.DaysOfWeekList[i] && newMode.DaysOfWeekList[next] && newMode.StartTime.AddDays(1) < scm.EndTime)
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        ObservableCollection<ScheduledCustomMode> _scheduledModeList;
        /// <summary>
        /// In this class it is assigned only from LoadScheduledModes results, after a schedule is
        /// saved or deleted or a mode is deleted.
        /// </summary>
        public ObservableCollection<ScheduledCustomMode> ScheduledModeList
        {
            get
            {
                return _scheduledModeList;
            }
            set
            {
                if (_scheduledModeList == value)
                {
                    return;
                }

                _scheduledModeList = value;
                RaisePropertyChanged("ScheduledModeList");
            }
        }


        RelayCommand<int> _deleteScheduledModeCmd;
        public RelayCommand<int> DeleteScheduledModeCmd
        {
            get
            {
                return _deleteScheduledModeCmd
                    ?? (_deleteScheduledModeCmd = new RelayCommand<int>(
                    id =>
                    {
                        try
                        {
                            // The schedule is taken from the shown list and unscheduled before its
                            // row is deleted; the list is then rebuilt from the database. If
                            // ScheduledModeList is still null, the lookup throws and nothing is
                            // deleted.
                            ScheduledCustomMode target = ScheduledModeList.FirstOrDefault(s => s.Id == id);
                            //unregister notification
                            ScheduledModesHelper.UnscheduleMode(target, DependencyService.Get<ISettingsService>());


                            DbHelper.DeleteScheduledCustomMode(id);

                            
                            ScheduledModeList = ScheduledModesHelper.LoadScheduledModes(DbHelper.Connection, CustomModeList, DependencyService.Get<IAppInfo>());
                            MessengerInstance.Send<string, CustomModes>("LoadScheduledModes");
                        }
                        catch (Exception ex)
                        {
                            DependencyService.Get<IAppInfo>().ExceptionReport(ex, string.Format("DeleteScheduledModeCmd:{0}", id));
                        }
                    }));
            }
        }

        #endregion
    }
}
