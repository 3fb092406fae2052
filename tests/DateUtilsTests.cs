/*
 * Checks DateUtils2 against the system clock and culture: the day-of-week number, the week-of-year
 * number under two cultures, and the JSON text of an anonymous object.
 */
using System;
using System.Globalization;
using TheTribez_WinStoreUtils;
using Xunit;

public class DateUtilsTests
{
	[Fact]
	public void DayOfWeekNumberIsTodaysWithSundayAsZero()
	{
		// Whole days since a known Sunday, taken modulo 7, count from Sunday as 0. For example, a
		// Wednesday is 3 days after a Sunday, so the result is 3.
		int expected = (DateTime.Now.Date - new DateTime(2023, 1, 1)).Days % 7; // 2023-01-01 was a Sunday
		Assert.Equal(expected, DateUtils2.GetDayOfWeekNummber());
	}

	[Fact]
	public void WeekOfYearNumberFollowsTheCurrentCulture()
	{
		// CurrentCulture belongs to the test thread, so it is restored in finally, or later tests
		// would run under en-US.
		var saved = CultureInfo.CurrentCulture;
		try
		{
			CultureInfo.CurrentCulture = new CultureInfo("de-DE");
			int german = DateUtils2.GetWeekOfYearNummber();
			CultureInfo.CurrentCulture = new CultureInfo("en-US");
			int american = DateUtils2.GetWeekOfYearNummber();
			var today = DateTime.Now;
			// de-DE counts weeks with the four-day rule starting on Monday, and en-US counts from
			// the first day starting on Sunday. The two expected numbers assume these culture
			// settings.
			Assert.Equal(new GregorianCalendar().GetWeekOfYear(today, CalendarWeekRule.FirstFourDayWeek, DayOfWeek.Monday), german);
			Assert.Equal(new GregorianCalendar().GetWeekOfYear(today, CalendarWeekRule.FirstDay, DayOfWeek.Sunday), american);
		}
		finally
		{
			CultureInfo.CurrentCulture = saved;
		}
	}

	[Fact]
	public void JsonTextSerializesAnObject()
	{
		Assert.Equal("{\"name\":\"Tribe\",\"count\":3}", DateUtils2.JsonText(new { name = "Tribe", count = 3 }));
	}
}
