/*
 * Splits data type flags into single types for display, and converts dates between UTC and a
 * site's time zone, with null passing through.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BMS.Utils;
using BMS.VistaIntegration.Data;

namespace BMS.VistaIntegration
{
    /// <summary>
    /// Data type flags and conversions between UTC and a site's time.
    /// </summary>
    public static class Utilities
    {
        /// <summary>
        /// Each single type set in the flags, never None.
        /// </summary>
        public static IEnumerable<VistaDataType> GetVistaTypes(VistaDataType types)
        {
            // None is left out because HasFlag(None) is true for any value. Types 5 gives ADT and
            // SA, and ToString then yields "ADT, SA".
            return Enum.GetValues<VistaDataType>().Where(t => t != VistaDataType.None && types.HasFlag(t));
        }

        public static string ToString(VistaDataType types)
        {
            return string.Join(", ", GetVistaTypes(types));
        }

        public static DateTime ConvertToSiteDateTime(VistASite site, DateTime utc)
        {
            // The kind is forced to Utc, so a Local or Unspecified value is read as UTC instead of
            // being shifted.
            return TimeZoneInfo.ConvertTimeFromUtc(DateTime.SpecifyKind(utc, DateTimeKind.Utc), site.TimeZone);
        }

        public static DateTime? ConvertToSiteNullableDateTime(VistASite site, DateTime? utc)
        {
            return utc.HasValue ? ConvertToSiteDateTime(site, utc.Value) : (DateTime?)null;
        }

        public static DateTime? ConvertToUtcNullableDateTime(VistASite site, DateTime? siteDateTime)
        {
            // Forcing Unspecified reads the value as site time and avoids ConvertTimeToUtc's
            // exception for a kind that does not match the zone.
            return siteDateTime.HasValue ? TimeZoneInfo.ConvertTimeToUtc(DateTime.SpecifyKind(siteDateTime.Value, DateTimeKind.Unspecified), site.TimeZone) : (DateTime?)null;
        }
    }
}
