using System;
using System.Linq;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Ioc;
using Shared.Model;
using System.Collections.ObjectModel;
using Xamarin.Forms;

namespace BatteryStatusXamarin.ViewModel
{
    public class LogViewModel : ViewModelBase
    {
        private ObservableCollection<LogItem> _logs2 = new ObservableCollection<LogItem>();

        public LogViewModel()
        {
            App.Locator.MainChart._chartRecalculatedEvent += ChartRecalculatedEvent;
        }

        private void ChartRecalculatedEvent(object sender, EventArgs e)
        {
            // Expects the event sender to be the log collection; a new collection sorted newest
            // first replaces the old one so the setter raises a change notification. Any other
            // sender gives null and the sort throws.
            Logs2 = new ObservableCollection<LogItem>((sender as ObservableCollection<LogItem>).OrderByDescending(s => s.Time));
            for (int i = 0; i < Logs2.Count; i++)
            {
                // Striping runs after sorting so it follows display order: indexes 0, 2, 4 get the
                // lighter shade, odd indexes the darker.
                Logs2[i].Background = i % 2 == 0 ? Color.FromHex("#3b3b3b") : Color.FromHex("#333333");
            }
        }

        public ObservableCollection<LogItem> Logs2
        {
            get { return _logs2; }
            set
            {
                // Reference comparison, so assigning the same instance raises no notification.
                if (_logs2 == value)
                    return;
                _logs2 = value;
                RaisePropertyChanged(() => Logs2);
            }
        }
    }
}
