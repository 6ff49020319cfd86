/*
 * Turns report date keywords such as CURMON or PREWEK into a start and an end DateTime, relative
 * to the local DateTime.Today, and formats dates as eight-digit or dashed strings. ParseDate is
 * the entry point for mixed input. It checks IsValidKeyword, then either builds the keyword range
 * through GetDateRangeFromKeyword, which calls the start and end methods, or parses an explicit
 * yyyyMMdd date. Keyword ranges start at 00:00:00 on their first day and end at 23:59:59 on their
 * last. Keywords are matched after ToUpperInvariant, so case does not matter.
 */
using System;
using System.Globalization;

namespace CYBEZA.Common
{
    public sealed class DateUtil
    {
        /// <summary>
        /// The constructor is private, so the class cannot be instantiated, and all its members are
        /// static.
        /// </summary>
        private DateUtil()
        {
        }

        /// <summary>
        /// Converts the dates to YYYYMMdd.
        /// </summary>
        /// <param name="dt">The dt.</param>
        /// <returns></returns>
        public static string ConvertDateToYYYYMMDD(DateTime dt)
        {
            // InvariantInfo uses the Gregorian calendar, so the output does not depend on the
            // thread's culture. FormatDateUS below does not pass it.
            return dt.ToString("yyyyMMdd", DateTimeFormatInfo.InvariantInfo);
        }

        /// <summary>
        /// Converts the dates to yyyy-MM-dd.
        /// </summary>
        /// <param name="dt">The dt.</param>
        /// <returns></returns>
        public static string ConvertDateToShortDisplay(DateTime dt)
        {
            return dt.ToString("yyyy-MM-dd", DateTimeFormatInfo.InvariantInfo);
        }

        /// <summary>
        /// Gets the date end from keyword.
        /// </summary>
        /// <param name="dateKeyword">The date keyword.</param>
        /// <returns></returns>
        public static DateTime GetDateEndFromKeyword(String dateKeyword)
        {
            DateTime retDate;
            // This switch, the one in GetDateStartFromKeyword and the one in IsValidKeyword list
            // the same 23 keywords. A new keyword must be added to all three, or the default
            // branch returns today instead. A null keyword throws at ToUpperInvariant.
            string upper = dateKeyword.ToUpperInvariant();
            switch (upper)
            {
                case "TODAY":
                case "**RNDATE":
                case "RNDATE":
                case "RUNDATE": 
                case "MONTH2DATE": 
                case "WEEK2DATE": 
                case "YEAR2DATE": 
                    // The to-date keywords all end today at 23:59:59, but their starts differ in
                    // the start switch: MONTH2DATE starts on the first of the month, WEEK2DATE on
                    // Sunday and YEAR2DATE on the first day of the year.
                    return new DateTime(DateTime.Today.Year, DateTime.Today.Month, DateTime.Today.Day, 23, 59, 59, CultureInfo.InvariantCulture.Calendar);
					
                case "**CURDAY": 
                case "CURDAY": 
                    retDate = new DateTime(DateTime.Today.Year, DateTime.Today.Month, DateTime.Today.Day, 23, 59, 59, CultureInfo.InvariantCulture.Calendar);
                    // CURDAY, like PREDAY, ends yesterday at 23:59:59, so both keywords cover the
                    // whole of the previous day.
                    return retDate.AddDays(-1);
                    
                case "**CURWEK":
                case "CURWEK":
                    retDate = new DateTime(DateTime.Today.Year, DateTime.Today.Month, DateTime.Today.Day, 23, 59, 59, CultureInfo.InvariantCulture.Calendar);                    
                    // DayOfWeek counts Sunday as 0, so this steps back to the Sunday of the
                    // current week, and the +6 lands on Saturday. On a Wednesday (3), the end is
                    // today - 3 + 6, which is the coming Saturday at 23:59:59.
                    retDate = retDate.AddDays(-1 * (int)DateTime.Today.DayOfWeek);
                    return retDate.AddDays(6);
                    
                case "**CURMON":
                case "CURMON":
                    // DaysInMonth gives the last day of the month, for example 28 or 29 in
                    // February depending on the leap year.
                    return new DateTime(DateTime.Today.Year, DateTime.Today.Month, DateTime.DaysInMonth(DateTime.Today.Year, DateTime.Today.Month), 23, 59, 59, CultureInfo.InvariantCulture.Calendar);
                    
                case "**PREDAY":
                case "PREDAY":
                    retDate = new DateTime(DateTime.Today.Year, DateTime.Today.Month, DateTime.Today.Day, 23, 59, 59, CultureInfo.InvariantCulture.Calendar);
                    return retDate.AddDays(-1);
                    
                case "**PREWEK":
                case "PREWEK":
                    retDate = new DateTime(DateTime.Today.Year, DateTime.Today.Month, DateTime.Today.Day, 23, 59, 59, CultureInfo.InvariantCulture.Calendar);
                    // This goes seven more days back. On a Wednesday, -3 - 7 = -10 days reaches
                    // last week's Sunday, and +6 then gives last week's Saturday.
                    retDate = retDate.AddDays(-1 * (int)DateTime.Today.DayOfWeek - 7);
                    return retDate.AddDays(6);
                    
                case "**PREMON":
                case "PREMON":
                    // AddMonths(-1) only supplies the previous month and year, and its day is
                    // discarded. In January this rolls back to December of the previous year.
                    retDate = new DateTime(DateTime.Today.Year, DateTime.Today.Month, DateTime.Today.Day, 23, 59, 59, CultureInfo.InvariantCulture.Calendar).AddMonths(-1);
                    return new DateTime(retDate.Year, retDate.Month, DateTime.DaysInMonth(retDate.Year, retDate.Month), 23, 59, 59, CultureInfo.InvariantCulture.Calendar);

                case "*CURYEAR":
                case "CURYEAR":
                    // *CURYEAR and *PREYEAR take a single asterisk, unlike the double-asterisk
                    // forms of the other keywords.
                    return new DateTime(DateTime.Today.Year, 12, 31, 23, 59, 59, CultureInfo.InvariantCulture.Calendar);

                case "*PREYEAR":
                case "PREYEAR":
                    return new DateTime(DateTime.Today.Year - 1, 12, 31, 23, 59, 59, CultureInfo.InvariantCulture.Calendar);

                default: 
                   // This branch is reached only for keywords outside the list.
                   // GetDateRangeFromKeyword rejects those before calling here, but direct callers
                   // get today.
                   return new DateTime(DateTime.Today.Year, DateTime.Today.Month, DateTime.Today.Day, 23, 59, 59, CultureInfo.InvariantCulture.Calendar);  
            }
        }
		
        /// <summary>
        /// Gets the date start from keyword.
        /// </summary>
        /// <param name="dateKeyword">The date keyword.</param>
        /// <returns></returns>
        public static DateTime GetDateStartFromKeyword(String dateKeyword)
        {
            string upper = dateKeyword.ToUpperInvariant();
            switch (upper)
            {
                case "TODAY":
                case "**RNDATE":
                case "RNDATE":
                case "RUNDATE":
                    return new DateTime(DateTime.Today.Year, DateTime.Today.Month, DateTime.Today.Day, 0, 0, 0, CultureInfo.InvariantCulture.Calendar);

                case "**CURDAY":
                case "CURDAY":
                    // Yesterday at 00:00:00, which pairs with the end switch to cover exactly one
                    // day.
                    return new DateTime(DateTime.Today.Year, DateTime.Today.Month, DateTime.Today.Day, 0, 0, 0, CultureInfo.InvariantCulture.Calendar).AddDays(-1);

                case "**CURWEK":
                case "CURWEK":
                case "WEEK2DATE":
                    // Sunday of the current week at 00:00:00. For WEEK2DATE this pairs with an end
                    // of today instead of Saturday.
                    return new DateTime(DateTime.Today.Year, DateTime.Today.Month, DateTime.Today.Day, 0, 0, 0, CultureInfo.InvariantCulture.Calendar).AddDays(-1 * (int)DateTime.Today.DayOfWeek);

                case "**CURMON":
                case "CURMON":
                case "MONTH2DATE": 
                    return new DateTime(DateTime.Today.Year, DateTime.Today.Month, 1, 0, 0, 0, CultureInfo.InvariantCulture.Calendar);

                case "**PREDAY":
                case "PREDAY": 
                    return new DateTime(DateTime.Today.Year, DateTime.Today.Month, DateTime.Today.Day, 0, 0, 0, CultureInfo.InvariantCulture.Calendar).AddDays(-1);

                case "**PREWEK":
                case "PREWEK": 
                    // Last week's Sunday at 00:00:00. It pairs with the end switch's Saturday to
                    // cover seven days.
                    return new DateTime(DateTime.Today.Year, DateTime.Today.Month, DateTime.Today.Day, 0, 0, 0, CultureInfo.InvariantCulture.Calendar).AddDays(-1 * (int)DateTime.Today.DayOfWeek - 7);

                case "**PREMON":
                case "PREMON": 
                    // The first of the current month moved back one month, so in March this gives
                    // the first of February.
                    return new DateTime(DateTime.Today.Year, DateTime.Today.Month, 1, 0, 0, 0, CultureInfo.InvariantCulture.Calendar).AddMonths(-1);

                case "*CURYEAR":
                case "CURYEAR":
                case "YEAR2DATE": 
                    return new DateTime(DateTime.Today.Year, 1, 1, 0, 0, 0, CultureInfo.InvariantCulture.Calendar);

                case "*PREYEAR":
                case "PREYEAR": 
                    return new DateTime(DateTime.Today.Year - 1, 1, 1, 0, 0, 0, CultureInfo.InvariantCulture.Calendar);

                default:
                    return new DateTime(DateTime.Today.Year, DateTime.Today.Month, DateTime.Today.Day, 0, 0, 0, CultureInfo.InvariantCulture.Calendar);
            }
        }

        /// <summary>
        /// Gets the date range from keyword.
        /// </summary>
        /// <param name="dateKeyword">The date keyword.</param>
        /// <param name="dateStart">The date start.</param>
        /// <param name="dateEnd">The date end.</param>
        public static void GetDateRangeFromKeyword(
                String dateKeyword,
                out DateTime dateStart,
                out DateTime dateEnd
            )
        {
            // Validation comes first, so an unknown keyword throws ArgumentException instead of
            // falling into the default of today in both switches.
            if (!IsValidKeyword(dateKeyword))
                throw new ArgumentException("Invalid date keyword '" + dateKeyword + "' specified");

            dateStart = GetDateStartFromKeyword(dateKeyword);
            dateEnd =  GetDateEndFromKeyword(dateKeyword);
        }

        /// <summary>
        /// Determines whether [is valid keyword] [the specified date keyword].
        /// </summary>
        /// <param name="dateKeyword">The date keyword.</param>
        /// <returns>
        /// 	<c>true</c> if [is valid keyword] [the specified date keyword]; otherwise, <c>false</c>.
        /// </returns>
        public static bool IsValidKeyword(String dateKeyword)
        {
            switch (dateKeyword.ToUpperInvariant())
            {
                case "RNDATE":
                case "**RNDATE":
                case "RUNDATE":
                case "TODAY":

                case "**CURDAY":
                case "CURDAY":

                case "CURWEK":
                case "**CURWEK":

                case "CURMON":
                case "**CURMON":

                case "PREDAY":
                case "**PREDAY":

                case "PREWEK":
                case "**PREWEK":

                case "PREMON":
                case "**PREMON":

                case "*PREYEAR":
                case "PREYEAR":

                case "*CURYEAR":
                case "CURYEAR":

                case "MONTH2DATE":
                case "WEEK2DATE":
                case "YEAR2DATE": 
                    return true;

                default:
                    return false;
            }
        }

        /// <summary>
        /// Formats the date US.
        /// </summary>
        /// <param name="dateTime">The date time.</param>
        /// <returns></returns>
        public static string FormatDateUS(DateTime dateTime)
        {
            // No format provider is passed, so the current culture's calendar is used. Under a
            // non-Gregorian culture, the year can differ from ConvertDateToYYYYMMDD.
            return dateTime.ToString("yyyyMMdd");
        }

        /// <summary>
        /// Parses the date.
        /// </summary>
        /// <param name="dateOrKeyword">The date or keyword.</param>
        /// <param name="dateRangeStart">The date range start.</param>
        /// <param name="dateRangeEnd">The date range end.</param>
        public static void ParseDate(String dateOrKeyword, out DateTime dateRangeStart, out DateTime dateRangeEnd)
        {
            // A keyword takes precedence, so ParseDate never reaches the ArgumentException in
            // GetDateRangeFromKeyword. Any other text must be an exact eight-digit yyyyMMdd date,
            // or ParseExact throws FormatException.
            if (IsValidKeyword(dateOrKeyword))
            {
                GetDateRangeFromKeyword(dateOrKeyword,
                    out dateRangeStart,
                    out dateRangeEnd
                    );
            }
            else
            {
                CultureInfo en_US = new CultureInfo("en-US");
                dateRangeStart = DateTime.ParseExact(dateOrKeyword,"yyyyMMdd",en_US);
                // A single date gives a start and an end that are both 00:00:00 of that day, not
                // 23:59:59 as keyword ranges end.
                dateRangeEnd = dateRangeStart;
            }

        }
    }
}
