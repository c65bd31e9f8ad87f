/*
 * Holds battery log data in two shapes. One is a bindable object that notifies listeners when its
 * time, percentage, remaining time or charging flag changes. The other is a stored row keyed by
 * timestamp that records charge, power source, radio states, voltage, temperature and health, plus
 * unstored values computed for display.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using SQLite;

namespace Shared.Model {
    /// <summary>
    /// Each setter returns early on an equal value, so PropertyChanged fires only for real changes.
    /// </summary>
    public class Log : INotifyPropertyChanged {
        private DateTime _time;
        public DateTime Time {
            get { return _time; }
            set {
                if (_time == value)
                    return;
                _time = value;
                // The name is passed explicitly here, while the other setters let CallerMemberName
                // supply it; either way listeners receive the property name.
                RaisePropertyChanged("Time");
            }
        }

        private int _percent;
        public int Percent {
            get { return _percent; }
            set {
                if (_percent == value)
                    return;
                _percent = value;
                RaisePropertyChanged();
            }
        }

        private TimeSpan _timeLeft;
        public TimeSpan TimeLeft {
            get { return _timeLeft; }
            set {
                if (_timeLeft == value)
                    return;
                _timeLeft = value;
                RaisePropertyChanged();
            }
        }

        private bool _isCharging;
        public bool IsCharging {
            get { return _isCharging; }
            set {
                if (_isCharging == value)
                    return;
                _isCharging = value;
                RaisePropertyChanged();
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private void RaisePropertyChanged([CallerMemberName] string pn = null) {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(pn));
        }
    }

    public class LogItem {
        /// <summary>
        /// The timestamp is the primary key, so two readings with the same Time cannot both be
        /// stored.
        /// </summary>
        [PrimaryKey]
        public DateTime Time { get; set; }
        public int Percent { get; set; }
        public long TimeLeft { get; set; }
        public int ChargingState { get; set; }
        public int PowerSource { get; set; }

        public bool WifiOn { get; set; }
        public bool CellularOn { get; set; }
        public bool LocationOn { get; set; }
        public bool BluetoothOn { get; set; }
        public bool MusicOn { get; set; }

        public string Network { get; set; }
        public double Voltage { get; set; }

        public double Temperature { get; set; }
        [Ignore]
        public double TemperatureF { get; set; }

        public string Health { get; set; }

        /// <summary>
        /// Computed only from stored fields: charging needs a nonzero PowerSource and a
        /// ChargingState of 1 or 2.
        /// </summary>
        [Ignore]
        public bool IsCharging => PowerSource != 0 && (ChargingState == 1 || ChargingState == 2);

        /// <summary>
        /// The change fields and Background are filled in memory for display and are never written
        /// to the table.
        /// </summary>
        [Ignore]
        public double PercentChange { get; set; }
        [Ignore]
        public double TemperatreChange { get; set; }
        [Ignore]
        public double TemperatreFChange { get; set; }
        [Ignore]
        public double VoltageChange { get; set; }

        [Ignore]
        public Xamarin.Forms.Color Background { get; set; }
    }
}
