// Stand-in for Galvelin.Common.DateTimeZones: the time zone ids the messenger converts UTC times to
// (see Galvelin.Connect.Services.Extensions.DateTimeExtensions.FromUtcToLocalDateTime).
namespace Galvelin.Common
{
    public static class DateTimeZones
    {
        /// <summary>Saudi Arabia (UTC+3, no daylight saving).</summary>
        public const string SAUDI_ARABIA_TIME_ZONE = "Arab Standard Time";

        /// <summary>United Arab Emirates (UTC+4, no daylight saving).</summary>
        public const string UAE_TIME_ZONE = "Arabian Standard Time";
    }
}
