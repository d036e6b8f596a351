/*
 * Turns durations into short localized text. One method takes a total number of seconds and drops
 * the seconds once an hour is reached. Two overloads take the hour, minute and second parts as
 * digits or as strings. Unit words come from AppResources, and a zero unit part is left out when
 * the value is even.
 */
using FenbeVel.FitMate.Forms.Resources;

namespace FenbeVel.FitMate.Forms.Utils
{
    public static class DateTimeUtil
    {
        public static string TotalSecToShortenString(int totalSec)
        {
            if (totalSec == 0) return $"0 {AppResources.SecNoCap}";
            // Any value under 60 other than 0, negatives included, returns the "< 1" minute text
            // rather than a count of seconds.
            if (totalSec < 60) return $"< 1 {AppResources.MinNoCap}";

            // For example, 125 gives min 2 and second 5, so the result is "2:05".
            var second = totalSec % 60;
            var min = totalSec / 60;
            if (min < 60)
            {
                if (second == 0)
                {
                    return $"{min} {AppResources.MinNoCap}";
                }
                else
                {
                    var sec = second.ToString();
                    if (second < 10) sec = "0" + sec;
                    return $"{min}:{sec} {AppResources.MinNoCap}";
                }
            }

            // For example, 3725 gives hr 1 and min 62 % 60 = 2, so the result is "1:02" hours. The
            // 5 leftover seconds are dropped.
            var hr = totalSec / (60 * 60);
            min = min % 60;
            if (min == 0)
            {
                return $"{hr} {AppResources.HrNoCap}";
            }
            else
            {
                var minText = min.ToString();
                if (min < 10) minText = "0" + minText;
                return $"{hr}:{minText} {AppResources.HrNoCap}";
            }
        }
        /// <summary>
        /// Minutes and seconds arrive as single digits. If there are hours and seconds are present,
        /// the result carries no unit word, e.g. "1:05:30". Without hours, min1 * 10 + min2 drops a
        /// leading zero, so (0,5) shows as "5".
        /// </summary>
        public static string ShortenDurationDisplay(int hour, int min1, int min2, int sec1, int sec2)
        {
            if (hour != 0)
            {
                if (sec1 == 0 && sec2 == 0)
                {
                    if (min1 == 0 && min2 == 0)
                        return $"{hour} {AppResources.HrNoCap}";
                    else return $"{hour}:{min1}{min2} {AppResources.HrNoCap}";
                }
                else return $"{hour}:{min1}{min2}:{sec1}{sec2}";
            }
            else if (min1 != 0 || min2 != 0)
            {
                if (sec1 == 0 && sec2 == 0)
                    return $"{min1 * 10 + min2} {AppResources.MinNoCap}";
                else return $"{min1 * 10 + min2}:{sec1}{sec2} {AppResources.MinNoCap}";
            }
            else return $"{sec1 * 10 + sec2} {AppResources.SecNoCap}";
        }

        /// <summary>
        /// A failed TryParse leaves 0, so a null or non-numeric min or sec counts as zero. The hour
        /// branches echo the strings as given, keeping padding such as "05". The minute branch
        /// prints the parsed number, so "05" becomes "5".
        /// </summary>
        public static string ShortenDurationDisplay(string hour, string min, string sec)
        {
            int.TryParse(min, out int minUnpacked);
            int.TryParse(sec, out int secUnpacked);

            if (!string.IsNullOrWhiteSpace(hour) && hour != "0")
            {
                if (secUnpacked == 0)
                {
                    if (minUnpacked == 0)
                        return hour + " " + AppResources.HrNoCap;
                    else return hour + ":" + min + " " + AppResources.HrNoCap;
                }
                else return hour + ":" + min + ":" + sec;
            }
            else if (minUnpacked != 0)
            {
                if (secUnpacked == 0)
                {
                    return $"{minUnpacked} {AppResources.MinNoCap}";
                }
                else return $"{minUnpacked}:{sec} {AppResources.MinNoCap}";
            }
            else return $"{secUnpacked} {AppResources.SecNoCap}";
        }
    }
}
