/*
 * Turns TimeSpan values, hour counts and day or month counts into localized display text, taking
 * unit words and separators from the app's string resources. Most formatters build a string unit
 * by unit, largest first, and call GetResourcesForTime so that each number gets the grammatical
 * form of its unit word. That method picks one of three forms, and GetTimeResourceByType maps the
 * form to a resource string. Two further methods render a TimeSpan as a clock time counted from
 * now, labelled as today, tomorrow or a weekday.
 */
using System;
using System.Globalization;
using Shared.Resources;

namespace Shared.Helpers {
    public static class ParseTime {

        #region GetTimeValueResourceType
        /// <summary>
        /// Selects which unit word GetTimeResourceByType returns.
        /// </summary>
        public enum TimeType {
            Minute,
            Hour,
            Day,
            Month
        }
        #endregion

        #region ParseTimeToText
        /// <summary>
        /// Joins the nonzero days, hours and minutes with the Comma resource and ignores seconds.
        /// Each number is followed by a no-break space, so it never wraps apart from its unit word.
        /// With exact set, a zero minute part is still written: exactly 2 hours gives the hour
        /// part, the comma and "0 minutes", and TimeSpan.Zero gives "0 minutes" instead of an empty
        /// string.
        /// </summary>
        public static void ParseTimeToText(out string output, TimeSpan time, bool exact = false) {
            output = "";
            if (time.Days > 0) {
                output += time.Days.ToString(CultureInfo.InvariantCulture) + "\u00A0";
                output += GetResourcesForTime(time.Days, TimeType.Day);
            }

            if (time.Hours > 0) {
                // The separator is added only after an earlier part, so the text never starts with
                // a comma.
                if (!String.IsNullOrEmpty(output)) output += AppResources.Comma;
                output += time.Hours.ToString(CultureInfo.InvariantCulture) + "\u00A0";
                output += GetResourcesForTime(time.Hours, TimeType.Hour);
            }

            if (time.Minutes > 0) {
                if (!String.IsNullOrEmpty(output)) output += AppResources.Comma;
                output += time.Minutes.ToString(CultureInfo.InvariantCulture) + "\u00A0";
                output += GetResourcesForTime(time.Minutes, TimeType.Minute);
            } else if (exact) {
                if (!String.IsNullOrEmpty(output)) output += AppResources.Comma;
                output += time.Minutes.ToString(CultureInfo.InvariantCulture) + "\u00A0";
                output += GetResourcesForTime(time.Minutes, TimeType.Minute);
            }
        }
        #endregion

        #region EmptyDateTime
        /// <summary>
        /// Adds the span to the current local time. It shows the clock time alone for today,
        /// prefixes Tomorrow for the next calendar date, and prefixes the full weekday name
        /// otherwise; a zero span returns empty. For example, at 22:00 a span of 3 hours lands at
        /// 01:00 on the next date and gives Tomorrow, the spacer and 01:00 in the culture's short
        /// time pattern.
        /// </summary>
        public static string EmptyDateTime(TimeSpan time, bool newLine = false) {
            if (time == TimeSpan.Zero)
                return string.Empty;

            var output = "";
            var comma = AppResources.Comma;
            // A bare comma resource gets a trailing space so the label and time do not run
            // together; any other separator is used as is.
            if (comma == ",")
                comma += " ";
            var spacer = newLine ? Environment.NewLine : comma;
            var now = DateTime.Now;
            var timeWhen = now.Add(time);
            if (timeWhen.Date == now.Date) {
                output = timeWhen.ToString("t");
            } else if (timeWhen.Date == now.AddDays(1).Date) {
                output = $"{AppResources.Tomorrow}{spacer}{timeWhen.ToString("t")}";
            } else {
                var dayName = CultureInfo.CurrentUICulture.DateTimeFormat.GetDayName(timeWhen.DayOfWeek);
                output = $"{dayName}{spacer}{timeWhen.ToString("t")}";
            }

            return output;
        }
        #endregion

        #region EmptyDateTimeShort
        /// <summary>
        /// Makes the same choice as EmptyDateTime but with short labels, and reports which branch
        /// produced the text through resultType: -1 for a zero span, 0 for today, 1 for tomorrow
        /// and 2 for another weekday.
        /// </summary>
        public static string EmptyDateTimeShort(TimeSpan time, bool newLine, out int resultType) {
            resultType = -1;
            if (time == TimeSpan.Zero)
                return string.Empty;

            var output = "";
            var comma = AppResources.Comma;
            if (comma == ",")
                comma += " ";
            var spacer = newLine ? Environment.NewLine : comma;
            var now = DateTime.Now;
            var timeWhen = now.Add(time);
            if (timeWhen.Date == now.Date) {
                output = timeWhen.ToString("t");
                resultType = 0;
            } else if (timeWhen.Date == now.AddDays(1).Date) {
                output = $"{AppResources.TomorrowShort}{spacer}{timeWhen.ToString("t")}";
                resultType = 1;
            } else {
                var dayName = CultureInfo.CurrentUICulture.DateTimeFormat.GetAbbreviatedDayName(timeWhen.DayOfWeek);
                output = $"{dayName}{spacer}{timeWhen.ToString("t")}";
                resultType = 2;
            }

            return output;
        }
        #endregion

        #region ParseTimeToTextShort
        /// <summary>
        /// Puts each nonzero unit on its own line as the number, a space and a short unit label, so
        /// 1 day 0 hours 5 minutes gives two lines; an all-zero span gives an empty string.
        /// </summary>
        public static void ParseTimeToTextShort(out string output, TimeSpan time) {
            output = "";
            if (time.Days > 0) {
                output += $"{time.Days.ToString(CultureInfo.InvariantCulture)} {AppResources.DayFirstLetter}";
            }

            if (time.Hours > 0) {
                if (!String.IsNullOrEmpty(output)) output += "\n";
                output += $"{time.Hours.ToString(CultureInfo.InvariantCulture)} {AppResources.HourFirstLetter}";
            }

            if (time.Minutes > 0) {
                if (!String.IsNullOrEmpty(output)) output += "\n";
                output += $"{time.Minutes.ToString(CultureInfo.InvariantCulture)} {AppResources.MinuteShort}";
            }
        }
        #endregion

        #region ParseTimeForWidget
        /// <summary>
        /// Shows at most the two largest units, and the second only when the first is nonzero: days
        /// with hours, hours with minutes, or minutes alone. So 1 day 3 hours 40 minutes gives the
        /// day and hour parts only, and a span under a minute or a negative span gives an empty
        /// string.
        /// </summary>
        public static string ParseTimeForWidget(TimeSpan time) {
            var output = "";
            if (time.Days > 0) {
                output += time.Days.ToString(CultureInfo.InvariantCulture) + AppResources.DayFirstLetter;
                if (time.Hours > 0) {
                    output += ", " + time.Hours.ToString(CultureInfo.InvariantCulture) + AppResources.HourFirstLetter;
                }
            } else if (time.Hours > 0) {
                output += time.Hours.ToString(CultureInfo.InvariantCulture) + AppResources.HourFirstLetter;
                if (time.Minutes > 0) {
                    output += ", " + time.Minutes.ToString(CultureInfo.InvariantCulture) + AppResources.MinuteFirstLetter;
                }
            } else if (time.Minutes > 0) {
                output += time.Minutes.ToString(CultureInfo.InvariantCulture) + AppResources.MinuteFirstLetter;
            }

            return output;
        }

        /// <summary>
        /// Uses the same unit selection as ParseTimeForWidget, but with full unit words that agree
        /// with the number and a line break between the two parts.
        /// </summary>
        public static string ParseTimeForWidgetWide(TimeSpan time) {
            var output = "";
            if (time.Days > 0) {
                output += $"{time.Days.ToString(CultureInfo.InvariantCulture)} {GetResourcesForTime(time.Days, TimeType.Day)}";
                if (time.Hours > 0) {
                    output += $"{Environment.NewLine}{time.Hours.ToString(CultureInfo.InvariantCulture)} {GetResourcesForTime(time.Hours, TimeType.Hour)}";
                }
            } else if (time.Hours > 0) {
                output += $"{time.Hours.ToString(CultureInfo.InvariantCulture)} {GetResourcesForTime(time.Hours, TimeType.Hour)}";
                if (time.Minutes > 0) {
                    output += $"{Environment.NewLine}{time.Minutes.ToString(CultureInfo.InvariantCulture)} {GetResourcesForTime(time.Minutes, TimeType.Minute)}";
                }
            } else if (time.Minutes > 0) {
                output += $"{time.Minutes.ToString(CultureInfo.InvariantCulture)} {GetResourcesForTime(time.Minutes, TimeType.Minute)}";
            }

            return output;
        }
        #endregion

        #region ParseStringToDaysOrMonths
        /// <summary>
        /// Any type other than 0 is treated as months.
        /// </summary>
        public static void ParseStringToDaysOrMonths(out string output, int value, int type) {
            output = value + " ";
            if (type == 0) {
                output += GetResourcesForTime(value, TimeType.Day);
            } else {
                output += GetResourcesForTime(value, TimeType.Month);
            }
        }
        #endregion

        #region ParseHours
        /// <summary>
        /// Splits fractional hours into whole hours and minutes rounded half away from zero, so 1.5
        /// gives one hour, a comma and 30 minutes in resource words. When both parts are zero, as
        /// with 0.004 hours where 0.24 minutes rounds to 0, it falls back to "0" and the Minute3
        /// word.
        /// </summary>
        public static void ParseHours(double hours, out string output) {
            output = "";
            var h = (int) Math.Floor(hours);
            var min = Math.Round((hours - h) * 60, 0, MidpointRounding.AwayFromZero);
            if (h > 0) {
                output += h + "\u00A0";
                output += GetResourcesForTime(h, TimeType.Hour);
            }

            if (min > 0) {
                if (!String.IsNullOrEmpty(output)) output += AppResources.Comma;
                output += min + "\u00A0";
                output += GetResourcesForTime(min, TimeType.Minute);
            }

            if (h == 0 && min == 0)
                output = "0 " + AppResources.Minute3;
        }
        #endregion

        #region GetResourcesForTime
        /// <summary>
        /// Picks form 1 only for exactly one. It picks form 2 when the last digit of the whole part
        /// is 2 to 4, unless the last two digits are 12 to 14, and form 3 for everything else.
        /// Traced: 3 and 22 give form 2, while 12, 21 and 5 give form 3. A fractional value such as
        /// 1.5 floors to 1 but fails the equality test, so it gets form 3.
        /// </summary>
        public static string GetResourcesForTime(double timeValue, TimeType type) {
            var whole = (int) Math.Floor(timeValue);
            int lastDigit = whole%10;
            int lastTwoDigits = whole%100;
            if (timeValue == 1)
                return GetTimeResourceByType(type, 1);
            // lastTwoDigits below 10 or above 20 excludes the teens, so 13 falls through to form 3
            // while 23 gets form 2.
            if (lastDigit > 1 && lastDigit < 5) {
                if (lastTwoDigits < 10 || lastTwoDigits > 20)
                    return GetTimeResourceByType(type, 2);
            }

            return GetTimeResourceByType(type, 3);
        }

        /// <summary>
        /// Day has only two resource words, so forms 2 and 3 both return Day2; a type outside the
        /// enum returns an empty string.
        /// </summary>
        private static string GetTimeResourceByType(TimeType type, int number) {
            switch (type) {
                case TimeType.Minute:
                    switch (number) {
                        case 2:
                            return AppResources.Minute2;
                        case 1:
                            return AppResources.Minute1;
                        default:
                            return AppResources.Minute3;
                    }

                case TimeType.Hour:
                    switch (number) {
                        case 2:
                            return AppResources.Hour2;
                        case 1:
                            return AppResources.Hour1;
                        default:
                            return AppResources.Hour3;
                    }

                case TimeType.Day:
                    if (number == 1)
                        return AppResources.Day1;
                    return AppResources.Day2;
                case TimeType.Month:
                    switch (number) {
                        case 2:
                            return AppResources.Month2;
                        case 1:
                            return AppResources.Month1;
                        default:
                            return AppResources.Month3;
                    }
            }

            return "";
        }
        #endregion
    }
}
