/*
 * Unix-epoch seconds with fraction; subtraction ignores Kind, so a local date is treated as UTC.
 */
using System;

public static class DateTimeUtilities
{
	private static readonly DateTime EPOCH = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

	public static double get_timestamp_from_epoch_double(DateTime date)
	{
		return (date - EPOCH).TotalSeconds;
	}
}
