using System;
using System.Globalization;
using System.IO;
using System.Reflection;

namespace WelvaTra.Shared.Revit
{
    public static class AssemblyUtils
    {
        public static string AssemblyVersion => Assembly.GetExecutingAssembly().GetName().Version.ToString();

        /// <summary>
        /// Reads a date such as "2026-12-13"; text that is no date gives the assembly file's date.
        /// </summary>
        public static DateTime GetBuildDateFromResourceString(string buildDate)
        {
            return DateTime.TryParse(buildDate, CultureInfo.InvariantCulture, DateTimeStyles.AssumeLocal, out var date)
                ? date
                : File.GetLastWriteTime(Assembly.GetExecutingAssembly().Location);
        }
    }
}
