/*
 * Applies a saved custom mode when a scheduled broadcast arrives. The intent carries a mode id and
 * a flag saying whether a schedule is starting or ending. On a start the requested mode is
 * applied; on an end the stored "FallbackModeId" setting is applied instead. Modes are read and
 * written under a lock on the shared database connection. Nothing happens unless system settings
 * may be written, and any exception is passed to the app's exception report instead of escaping
 * the receiver.
 */
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using BatteryStatusXamarin.Droid.Helpers;
using BatteryStatusXamarin.Droid.Services;
using Shared;
using Shared.Helpers;
using Shared.Model;

using Context = Android.Content.Context;

namespace BatteryStatusXamarin.Droid.Receivers
{
    [BroadcastReceiver(Enabled = true)]
    public class ScheduledModeReceiver : BroadcastReceiver
    {
        public override void OnReceive(Context context, Intent intent)
        {
            try
            {
                SettingsService ss = new SettingsService();

                if (!ss.CanWriteSettings())
                {
                    return;
                }

                // If the extras are missing, the mode id defaults to 1 and the broadcast is
                // treated as a start.
                int modeId = intent.GetIntExtra("ModeId", 1);

                bool isItStart = intent.GetBooleanExtra("IsItStart", true);

                List<CustomMode> allModes = null;
                int fallbackModeId = 1;
                lock (DbConnection.Connection)
                {
                    allModes = DbHelper.GetAllCustomModes(DbConnection.Connection);

                    // The fallback setting is read only for end events, inside the same lock as
                    // the mode list, so both come from one database access.
                    if (!isItStart)
                    {
                        fallbackModeId = DbHelper.GetSetting(DbConnection.Connection, "FallbackModeId", 1);
                    }
                }

                if (isItStart)
                {
                    UpdateMode(ss, allModes, modeId);
                }
                else
                {
                    UpdateMode(ss, allModes, fallbackModeId);
                }
            }
            catch (System.Exception ex)
            {
                new AppInfo().ExceptionReport(ex, "ScheduledModeReceiver");
            }

        }

        /// <summary>
        /// The mode is switched in four steps: flip IsEnabled in memory, push the mode's settings
        /// to the system, persist both rows, then notify. Only the first enabled mode is switched
        /// off. If the requested mode is already the enabled one, both variables point to the same
        /// object, which ends up enabled and is written twice.
        /// </summary>
        private void UpdateMode(SettingsService ss, List<CustomMode> allModes, int newModeId)
        {
            CustomMode modeToDisable = allModes.FirstOrDefault(s => s.IsEnabled);
            CustomMode modeToEnable = allModes.FirstOrDefault(s => s.Id == newModeId);

            // A mode that no longer exists is not applied; none enabled leaves nothing to switch off.
            if (modeToEnable == null)
                return;
            if (modeToDisable != null)
                modeToDisable.IsEnabled = false;
            modeToEnable.IsEnabled = true;

            // The system settings are applied before the database write. If this call throws, the
            // exception reaches the catch in OnReceive and the rows are not updated.
            ss.SetSettingsFromMode(modeToEnable);

            lock (DbConnection.Connection)
            {
                if (modeToDisable != null)
                    DbHelper.UpdateCustomMode(DbConnection.Connection, modeToDisable);
                DbHelper.UpdateCustomMode(DbConnection.Connection, modeToEnable);
            }

            ss.SystemSettingActivated(modeToEnable);
        }
    }
}
