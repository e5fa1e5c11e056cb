/*
 * Counts the days from 1 January of the year to 1 January of the next: 366 in leap years, 365
 * otherwise.
 */
using System;

public class DaysInYear
{
	public static int GetDaysInYear(int year)
	{
		DateTime start = new DateTime(year, 1, 1);
		DateTime end = new DateTime(year + 1, 1, 1);
		TimeSpan diff = end - start;
		return diff.Days;
	}
}
