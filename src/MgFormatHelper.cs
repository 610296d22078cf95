/*
 * A date-time format string with a dotted date, 24-hour time and milliseconds.
 */
using UnityEngine;

public static class MgFormatHelper
{
	public const string utcDateTimeFormat = "yyyy.MM.dd HH:mm:ss.fff";
}
