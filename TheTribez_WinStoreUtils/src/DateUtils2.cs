/*
 * Static helpers that read the local clock through the current culture and turn any object into
 * JSON text; the private constructor blocks instances.
 */
using System;
using System.Globalization;
using System.Runtime.InteropServices;
using Newtonsoft.Json;

namespace TheTribez_WinStoreUtils
{

    public sealed class DateUtils2 : IDateUtilsClass
    {
        private DateUtils2(){ }
        public static int GetDayOfWeekNummber()
        {
            DateTime time = DateTime.Now;
            // Sunday gives 0 and Saturday gives 6.
            return (int)time.DayOfWeek;
        }
        public static int GetWeekOfYearNummber()
        {
            DateTime currentTime = DateTime.Now;
            DateTimeFormatInfo currentInfo = DateTimeFormatInfo.CurrentInfo;
            System.Globalization.Calendar cal = currentInfo.Calendar;
            // The week number depends on the current culture's calendar, week rule and first day,
            // so one date can number differently across cultures.
            return cal.GetWeekOfYear(currentTime, currentInfo.CalendarWeekRule, currentInfo.FirstDayOfWeek);
        }
        public static  string JsonText([In] object doc) {
            return JsonConvert.SerializeObject(doc);
        }
    }
}
