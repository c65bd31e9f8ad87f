/*
 * Opens, toggles and reads device settings keyed by SettingShortcut, with states reported as
 * integers per shortcut and changes raised through OnSettingChanged. It also checks and requests
 * permission to write settings, schedules or cancels a custom mode's start or end at a given time,
 * applies a CustomMode's settings, and signals system setting changes with the affected mode.
 */
using BatteryStatusXamarin.Helpers;
using Shared.Model;
using System;
using System.Collections.Generic;

namespace BatteryStatusXamarin.Services
{
    public interface ISettingsService
    {
        void OpenSetting(SettingShortcut id);

        void OpenTextToSpeechSetting();

        int SetSetting(SettingShortcut id);

        void SetSetting(SettingShortcut id, bool value);

        void SetSetting(SettingShortcut id, int value);

        Dictionary<SettingShortcut, int> CheckSettingsState();

        Tuple<SettingShortcut, int> CheckSettingState(SettingShortcut id);

        event EventHandler<EventArgs<Tuple<SettingShortcut, int>>> OnSettingChanged;

        bool CanWriteSettings();

        void StartSettingsPermissionActivity();

        void ScheduleSettingMode(DateTime startTime, int requestCode, int modeId, bool isItStart);

        void CancelSettingMode(int requestCode, int modeId, bool isItStart);

        void SetSettingsFromMode(CustomMode mode);

        event EventHandler<CustomMode> OnSystemSettingChanged;
    }
}
