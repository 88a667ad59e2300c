/*
 * Central folder locations and sets of recognised media file extensions.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace CommonResource
{
    public static class Paths
    {
        /// <summary>
        /// Beside the common desktop folder on Windows; where the system has none (Mono), under the
        /// folder for data common to all users.
        /// </summary>
        public static readonly string CfgPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonDesktopDirectory) == "" ? Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) : Path.GetDirectoryName(Environment.GetFolderPath(Environment.SpecialFolder.CommonDesktopDirectory)) ?? "", "WelriTo", "RenlaDex");
        public static readonly string DownloadPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),"Welrito","RenlaDex","Capture");
        /// <summary>
        /// The entries include the leading dot, matching what Path.GetExtension returns, and they
        /// compare case-insensitively, so ".JPG" matches.
        /// </summary>
        public static readonly HashSet<string> ImageExtensions = new HashSet<string>(StringComparer.OrdinalIgnoreCase) {".jpg", ".png", ".jpeg" };
        public static readonly HashSet<string> VideoExtensions = new HashSet<string>(StringComparer.OrdinalIgnoreCase) {".mpeg", ".mpg", ".mov", ".mp4", ".avi" };
        public static readonly HashSet<string> AudioExtensions = new HashSet<string>(StringComparer.OrdinalIgnoreCase) {".wav" };
        /// <summary>
        /// Static fields initialise in textual order, so this union must stay below the three sets
        /// it reads; moved above them, it would read null at type load.
        /// </summary>
        public static readonly HashSet<string> AllExtensions = ImageExtensions.Concat(VideoExtensions).Concat(AudioExtensions).ToHashSet(StringComparer.OrdinalIgnoreCase);				
    }
}
