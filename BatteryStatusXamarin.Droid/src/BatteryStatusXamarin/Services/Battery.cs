/*
 * Supplies battery data to Xamarin.Forms on Android. The constructor reads the sticky
 * battery-changed broadcast once and stores level, power source, charging state, technology and
 * health in static fields that every instance shares. The Level and Charging setters raise static
 * events, so a subscriber added through any instance hears changes made through any other. The
 * remaining setters only store their value. A separate method reads a percentage from a system
 * file and returns -1 when that fails.
 */
using System;
using Android.Content;
using Android.OS;
using System.IO;
using BatteryStatusXamarin.Droid.Helpers;
using BatteryStatusXamarin.Helpers;
using Application = Android.App.Application;
using Environment = System.Environment;

[assembly: Xamarin.Forms.Dependency(typeof(BatteryStatusXamarin.Services.Battery))]

namespace BatteryStatusXamarin.Services
{
    public class Battery : IBattery
    {
        #region Fields
        
        /// <summary>
        /// Static, so each new instance's Init overwrites the values that earlier instances return.
        /// </summary>
        private static int level;
        private static bool chargerConnected;

        private static PowerSource powerSource;
        private static ChargingState chargingState;
        private static string technology;
        private static BatteryHealth health;

        #endregion

        #region Events

        public event EventHandler<EventArgs<int>> OnLevelChange
        {
            add { onLevelChange += value; }
            remove { onLevelChange -= value; }
        }

        public event EventHandler<EventArgs<System.Tuple<PowerSource, ChargingState>>> OnChargerStatusChanged
        {
            add { onChargerStatusChanged += value; }
            remove { onChargerStatusChanged -= value; }
        }

        /// <summary>
        /// Static backing events: the public add and remove accessors route every instance's
        /// handlers here.
        /// </summary>
        private static event EventHandler<EventArgs<int>> onLevelChange;
        private static event EventHandler<EventArgs<System.Tuple<PowerSource, ChargingState>>> onChargerStatusChanged;

        private string path = "/sys/class/power_supply/battery/charge_counter";

        #endregion

        #region Ctor

        public Battery()
        {
            Init(Application.Context);
        }

        private void Init(Context context)
        {
            var filter = new IntentFilter(Intent.ActionBatteryChanged);
            // A null receiver returns the current sticky battery intent without registering
            // anything. The result is null if no battery broadcast exists yet.
            Intent intent = context.RegisterReceiver(null, filter);
            
            // On a null intent, the fields keep their previous values, or their defaults on first
            // use.
            if (intent != null)
            {
                level = BatteryInfo.GetMonitorLevel(intent);
                powerSource = BatteryInfo.GetPowerSource(intent);
                chargingState = BatteryInfo.GetChargingStateInternal(intent);
                technology = BatteryInfo.GetTechnology(intent);
                health = (BatteryHealth) BatteryInfo.GetHealth(intent);
                // Example: source AC with state Full gives true. An Unknown source gives false
                // even while Charging.
                chargerConnected =
                    powerSource != PowerSource.Unknown &&
                    (chargingState == ChargingState.Charging || chargingState == ChargingState.Full);
            }
        }

        #endregion

        #region Properties

        public int Level
        {
            get
            {
                return level;
            }
            set
            {
                // Setting the same value returns early, so the event fires only on a real change.
                if (level == value)
                    return;

                level = value;

                EventExtensions.Invoke(onLevelChange, this, level);
            }
        }

        public bool Charging
        {
            get
            {
                return chargerConnected;
            }
            set
            {
                // This fires on every set, even an unchanged one. It sends the current source and
                // state, so set PowerSource and ChargingState first to get the new values in the
                // event.
                chargerConnected = value;

                EventExtensions.Invoke(onChargerStatusChanged, this, new System.Tuple<PowerSource, ChargingState>(powerSource, chargingState));
            }
        }

        public PowerSource PowerSource
        {
            get { return powerSource; }
            set {
                powerSource = value;
            }
        }

        public ChargingState ChargingState
        {
            get { return chargingState; }
            set {
                chargingState = value;
            }
        }

        public string Technology
        {
            get { return technology; }
            set
            {
                technology = value;
            }
        }

        public BatteryHealth Health
        {
            get { return health; }
            set
            {
                health = value;
            }
        }

        public int GetBatteryPercentFromHack()
        {
            // Returns -1 when the file is missing, unreadable, non-numeric or outside 1..100. For
            // example, "57\n" gives 57, while "0" or "150" gives -1.
            if (!File.Exists(path))
                return -1;

            string text = "";

            // A read error is swallowed. The text stays "", TryParse fails and the result is -1.
            try
            {
                text = File.ReadAllText(path);
            }
            catch
            {
                
            }

            if (text == null)
                return -1;
            
            text = text.Trim();
            int percent = -1;

            if (!int.TryParse(text, out percent))
                return -1;

            // allow only nomal charges
            if (percent <= 0 || percent > 100)
                return -1;

            return percent;
        }

        #endregion
    }
}
