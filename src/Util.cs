/*
 * Maps three Olson time zone IDs to fixed UTC offset strings such as "-05:00" and returns null for
 * any other ID. A null ID makes TryGetValue throw ArgumentNullException, and the dictionary is
 * rebuilt on each call.
 */
using System.Collections.Generic;

public class Util {

    public static string OlsonTimeZoneToTimeZoneInfo(string olsonTimeZoneId)
    {
        var olsonWindowsTimes = new Dictionary<string, string>()
        {
            { "America/New_York", "-05:00" },
            { "Europe/Barcelona", "+01:00" },
            { "Europe/Madrid", "+01:00" }
        };
        string value = null;
        string dotnetTimeZone = null;
        if (olsonWindowsTimes.TryGetValue(olsonTimeZoneId, out value))
        {
            dotnetTimeZone = value;
        }
        return dotnetTimeZone;
    }
}
