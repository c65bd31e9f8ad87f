// Stand-in for the maker's web service client BatteryStatusWcf: promo codes and promotions are refused; calibration results are kept in memory.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace BatteryStatusXamarin.Services {
    public static class BatteryStatusWcf {
        static readonly List<Tuple<string, string, long, long>> _results = new List<Tuple<string, string, long, long>>();

        /// <summary>1 = invalid code: a promo code is never accepted here.</summary>
        public static Task<int> UseCode(string promoCode, string deviceId) {
            return Task.FromResult(1);
        }

        public static Task<List<Tuple<int, string>>> RestorePromotions(string deviceId) {
            return Task.FromResult(new List<Tuple<int, string>>());
        }

        public static Task<List<Tuple<int, int, string, string, string>>> GetActivePromotions(DateTime installationDate) {
            return Task.FromResult(new List<Tuple<int, int, string, string, string>>());
        }

        public static Task SavePromotion(string deviceId, int promotionId) {
            return Task.CompletedTask;
        }

        public static Task AddCalibrationResultAsync(string manufacturer, string model, int sdk, string[] names, int[] values, int[] durations, DateTime[] dates) {
            lock (_results) {
                for (int i = 0; i < names.Length; i++)
                    _results.Add(Tuple.Create(Key(manufacturer, model, sdk), names[i], (long)values[i], (long)durations[i]));
            }
            return Task.CompletedTask;
        }

        /// <summary>Per test name, the mean value and mean duration of the results kept for that device.</summary>
        public static Task<Dictionary<string, Tuple<long, long>>> GetCalibrationResultAsync(string manufacturer, string model, int sdk) {
            lock (_results) {
                return Task.FromResult(_results.Where(r => r.Item1 == Key(manufacturer, model, sdk)).GroupBy(r => r.Item2)
                    .ToDictionary(g => g.Key, g => Tuple.Create((long)g.Average(r => r.Item3), (long)g.Average(r => r.Item4))));
            }
        }

        static string Key(string manufacturer, string model, int sdk) {
            return manufacturer + "|" + model + "|" + sdk;
        }
    }
}
