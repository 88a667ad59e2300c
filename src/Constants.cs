/*
 * Holds fixed per-build values: customer display text, licensing fields, a build timestamp, a
 * support address and feature switches. DaysLeft is the only member that can change at run time.
 */
using System;
using System.Windows.Forms;
using System.Globalization;

namespace CommonResource
{
    internal static class Constants
    {
        internal static readonly string CustomerName = "Example General Hospital";
        internal static readonly string HardwareIDs = null;
        internal static readonly string CanonSerials = "000000000000";
        /// <summary>
        /// Invariant culture fixes the month/day order regardless of machine locale. AssumeLocal
        /// reads this text as local time, while BuildTime below reads its text as UTC.
        /// </summary>
        internal static readonly DateTime? ExpirationDate = DateTime.Parse("04/27/2027 00:00:00", CultureInfo.InvariantCulture, DateTimeStyles.AssumeLocal);
        /// <summary>
        /// Nullable, so readers must check HasValue before use.
        /// </summary>
        internal static readonly int? TrialPeriod = null;
        internal static readonly DateTime? BuildTime = DateTime.Parse("04/20/2026 21:06:37", CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal);
        internal static readonly string Email = "support@vendor.example";
        internal static readonly bool ShowTrialMessage = false;
        internal static int DaysLeft { get; set; }
        /// <summary>
        /// A single string whose fields are separated by vertical bars.
        /// </summary>
        internal static readonly string ExtraText = "Prepared for Example General Hospital | 000000000000 | MPO000000 | MCO000000 | customer.example |  100 Example St, Example City, EX 00000 | Jane Doe";
        internal static readonly bool VoiceCommands = false;
        internal static readonly bool PedalCommands = true;

    }
}
