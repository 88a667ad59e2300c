/*
 * Holds browsing and capture settings that are stored as JSON under Paths.CfgPath. When only the
 * older line-based file exists, it migrates that file once. Every property setter goes through the
 * base class Set helper.
 */
using Newtonsoft.Json;
using System.IO;

namespace CommonResource.Utils
{
    public class RenlaDexConfiguration : ConfigurationBase
    {
        private string _sortOrder = "Name";
        private string _iconSize = "Large";
        private string _projectFolder;
        private bool _useDate;
        private bool _setLabel;
        private string _currentLocation;
        private int _imageQuality = 80;
        private string _prefix;
        protected override string FileName
        {
            get
            {
                return Path.Combine(Paths.CfgPath, "Config3.cfg");
            }
        }
        /// <summary>
        /// Migration runs only when the old file exists and the new one does not. If both files
        /// exist, the old file is left alone and the base loader runs.
        /// </summary>
        protected override void LoadInternal()
        {
            var oldFileName = Path.Combine(Paths.CfgPath, "Config2.cfg");
            if (File.Exists(oldFileName) && !File.Exists(FileName))
            {
                using (var reader = File.OpenText(oldFileName))
                {
                    // ReadLine returns null at end of file, so a short old file leaves the later
                    // string settings null.
                    _projectFolder = reader.ReadLine();
                    // The second and third lines of the old file are read and thrown away, so the
                    // field order here must match the old layout exactly.
                    reader.ReadLine();
                    reader.ReadLine();
                    _sortOrder = reader.ReadLine();
                    _iconSize = reader.ReadLine();
                    // Only the exact text "True" gives true; "true" or a missing line gives false.
                    _useDate = reader.ReadLine() == "True";
                    _setLabel = reader.ReadLine() == "True";
                    _currentLocation = reader.ReadLine();
                    // A value from 0 to 100 is kept; anything else, including a missing line,
                    // becomes 0 rather than the default 80. For example, "85" gives 85 and "150"
                    // gives 0.
                    _imageQuality = int.TryParse(reader.ReadLine(), out int t) && t >= 0 && t <= 100 ? t : 0;
                    _prefix = reader.ReadLine();
                    reader.Close();
                }
                // The new file is written before the old one is deleted. If the write throws, the
                // old file remains and migration is tried again on the next load.
                File.WriteAllText(FileName, JsonConvert.SerializeObject(this, Formatting.Indented));
                File.Delete(oldFileName);
            }
            else
            {
                base.LoadInternal();
            }
        }
        public string ProjectFolder
        {
            get
            {
                return _projectFolder;
            }
            set
            {
                Set(ref _projectFolder, value);
            }
        }
        public string CurrentLocation
        {
            get
            {
                return _currentLocation;
            }
            set
            {
                Set(ref _currentLocation, value);
            }
        }
        public string SortOrder
        {
            get
            {
                return _sortOrder;
            }
            set
            {
                Set(ref _sortOrder, value);
            }
        }
        public string IconSize
        {
            get
            {
                return _iconSize;
            }
            set
            {
                Set(ref _iconSize, value);
            }
        }
        public bool UseDate
        {
            get
            {
                return _useDate;
            }
            set
            {
                Set(ref _useDate, value);
            }
        }
        public bool SetLabel
        {
            get
            {
                return _setLabel;
            }
            set
            {
                Set(ref _setLabel, value);
            }
        }
        public int ImageQuality
        {
            get
            {
                return _imageQuality;
            }
            set
            {
                Set(ref _imageQuality, value);
            }
        }
        public string Prefix
        {
            get
            {
                return _prefix;
            }
            set
            {
                Set(ref _prefix, value);
            }
        }
    }
}
