/*
 * File-name and file-operation helpers. GetNextFileName finds the first numbered name not yet
 * taken in any of several extensions. The Try* methods wrap move, copy and delete so that any
 * failure becomes a false result.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;

namespace CommonResource.Utils
{
    public static class FileExtensions
    {
        /// <summary>
        /// Invalid file-name characters become '_'. Numbers then count up from 01 until no file
        /// with that name exists for any of the extensions. For example, "Scan" with {".jpg",
        /// ".png"} and an existing Scan_01.png gives "Scan_02". An empty extension set returns
        /// "_01" at once, and past 99 the number simply grows to three digits.
        /// </summary>
        public static string GetNextFileName(string dir, string baseName, HashSet<string> extensions)
        {
            var i = 1;
            foreach (var c in Path.GetInvalidFileNameChars())
                baseName = baseName.Replace(c, '_');

            string fileName;
            do
            {
                fileName = $"{baseName}_{i++:00}";
            }
            while (!extensions.All(e => !File.Exists(Path.Combine(dir, fileName + e))));
            return fileName;
        }

        public static void EnsureDirectory(this string path)
        {
            if (!Directory.Exists(path)) Directory.CreateDirectory(path);
        }

        /// <summary>
        /// Adds the hidden attribute while keeping the existing ones. The file must already exist.
        /// </summary>
        public static void SetHidden(this string fileName)
            => File.SetAttributes(fileName, File.GetAttributes(fileName) | FileAttributes.Hidden);


        /// <summary>
        /// Returns true only when the file existed and was deleted. A missing file and any
        /// exception both give false.
        /// </summary>
        public static bool TryDeleteFile(this string fileName)
        {
            try
            {
                if (File.Exists(fileName))
                {
                    File.Delete(fileName);
                    return true;
                }
            }
            catch
            {
            }
            return false;
        }

        /// <summary>
        /// True only when the source existed and File.Move succeeded; a missing source or any
        /// exception gives false.
        /// </summary>
        public static bool TryMoveFile(this string srcName, string dstName)
        {
            try
            {
                if (File.Exists(srcName))
                {
                    File.Move(srcName, dstName);
                    return true;
                }
            }
            catch
            {
            }
            return false;
        }

        /// <summary>
        /// Like TryMoveFile, but copies. overwrite is passed to File.Copy, so an existing target
        /// with overwrite false ends in false.
        /// </summary>
        public static bool TryCopyFile(this string srcName, string dstName, bool overwrite)
        {
            try
            {
                if (File.Exists(srcName))
                {
                    File.Copy(srcName, dstName, overwrite);
                    return true;
                }
            }
            catch
            {
            }
            return false;
        }
    }
}
