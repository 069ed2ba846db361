using System;

namespace ZenroLin.Mobile.Core
{
	public static class DateTimeUtil
	{
		/// <summary>
		/// The current time in UTC (stamped on the applied upgrades).
		/// </summary>
		public static DateTime DateTimeUtcNow
		{
			get { return DateTime.UtcNow; }
		}
	}
}
