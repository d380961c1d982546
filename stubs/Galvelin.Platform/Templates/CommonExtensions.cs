// Stand-in for the Galvelin.Common helpers: the logging service, the empty checks and the null guard.
using System;
using System.Collections.Generic;
using System.Linq;
using log4net;

namespace Galvelin.Common.Services
{
    public static class LoggingService
    {
        public static ILog Log { get; } = LogManager.GetLogger("Galvelin");
    }
}

namespace Galvelin.Common.Templates
{
    public static class EnumerableExtensions
    {
        public static bool IsNullOrEmpty(this string value)
        {
            return string.IsNullOrEmpty(value);
        }

        public static bool IsNullOrEmpty<T>(this IEnumerable<T> items)
        {
            return items == null || !items.Any();
        }
    }
}

namespace Galvelin.Common.Extensions
{
    public static class GuardExtensions
    {
        public static void ThrowIfNull(this object value, string paramName, string message)
        {
            if (value == null)
            {
                throw new ArgumentNullException(paramName, message);
            }
        }
    }
}

namespace Galvelin.Connectivity.Core.Base
{
    public static class LogExtensions
    {
        public static void ToLog(this string message, log4net.Core.Level level)
        {
            Galvelin.Common.Services.LoggingService.Log.Logger.Log(typeof(LogExtensions), level, message, null);
        }
    }
}
