// Stand-in for the Galvelin.Connect date helpers the messenger uses: FromUtcToLocalDateTime
// (Services.Extensions) and MessengerConstants (Messenger). (ToFormattedString for dates and
// decimals is Galvelin.Common.Extensions', in the Platform stand-in.)
using System;
using System.Globalization;

namespace Galvelin.Connect.Services.Extensions
{
    public static class DateTimeZoneExtensions
    {
        /// <summary>
        /// The UTC time in the time zone (a Galvelin.Common.DateTimeZones id: a Windows id, an IANA
        /// id, or one of the known ids, which fall back to their fixed offset when the system has no
        /// such zone).
        /// </summary>
        public static DateTime FromUtcToLocalDateTime(this DateTime utcDateTime, string timeZoneId)
        {
            DateTime utc = DateTime.SpecifyKind(utcDateTime, DateTimeKind.Utc);
            foreach (string id in new[] { timeZoneId, GetIanaId(timeZoneId) })
            {
                if (string.IsNullOrEmpty(id))
                {
                    continue;
                }

                try
                {
                    return DateTime.SpecifyKind(TimeZoneInfo.ConvertTimeFromUtc(utc, TimeZoneInfo.FindSystemTimeZoneById(id)), DateTimeKind.Unspecified);
                }
                catch (TimeZoneNotFoundException)
                {
                }
                catch (InvalidTimeZoneException)
                {
                }
            }

            TimeSpan? offset = GetFixedOffset(timeZoneId);
            if (offset == null)
            {
                throw new TimeZoneNotFoundException($"Time zone '{timeZoneId}' is not found.");
            }

            return DateTime.SpecifyKind(utc + offset.Value, DateTimeKind.Unspecified);
        }

        private static string GetIanaId(string timeZoneId)
        {
            switch (timeZoneId)
            {
                case Galvelin.Common.DateTimeZones.SAUDI_ARABIA_TIME_ZONE:
                    return "Asia/Riyadh";
                case Galvelin.Common.DateTimeZones.UAE_TIME_ZONE:
                    return "Asia/Dubai";
                default:
                    return null;
            }
        }

        private static TimeSpan? GetFixedOffset(string timeZoneId)
        {
            switch (timeZoneId)
            {
                case Galvelin.Common.DateTimeZones.SAUDI_ARABIA_TIME_ZONE:
                case "Asia/Riyadh":
                    return TimeSpan.FromHours(3);
                case Galvelin.Common.DateTimeZones.UAE_TIME_ZONE:
                case "Asia/Dubai":
                    return TimeSpan.FromHours(4);
                default:
                    return null;
            }
        }
    }
}

namespace Galvelin.Connect.Messenger
{
    public static class MessengerConstants
    {
        /// <summary>The day VAT was introduced (1 January 2018).</summary>
        public static readonly DateTime VAT_INTRODUCTION_DATE = new DateTime(2018, 1, 1);
    }
}
