/*
 * Treats a time string as valid when splitting on ':' yields exactly two parts; digits aren't
 * checked.
 */
using System;

namespace ObmeVio
{
    public static class TimeChecker
    {
        public static bool FormatCheck(string time)
        {
            if (time.Contains(":") && time.Split(':').Length == 2)
            {
                return true;
            }
            else
            {
                return false;
            }
        }
    }
}
