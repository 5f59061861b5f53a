/*
 * Formats the current local time as day, month abbreviation, year and 24-hour time with seconds.
 */
namespace NRAR.RestAPI.Server
{
    using System;

    public static class COMMON
    {
        public static string myDateTime
        {
            get { return DateTime.Now.ToString("dd-MMM-yyyy HH:mm:ss"); }
        }
    }
}
