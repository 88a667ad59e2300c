/*
 * Tests the JSON-backed settings classes: migration from the old line-per-value files, defaults
 * for bad or missing values, and background saving. Every test starts and ends with the listed
 * files deleted, so tests never see each other's files. Saves run on a task after a property
 * changes, so assertions on file contents first poll with WaitForSave.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Threading;
using CommonResource.Utils;
using Xunit;

namespace CommonResource.Tests
{
    /// <summary>
    /// Each test starts and ends without the files it touches. Paths.CfgPath is created first, as
    /// WmiExtensions.Initialize does in the product.
    /// </summary>
    public class ConfigurationTests : IDisposable
    {
        /// <summary>
        /// Every old and new settings file these tests read or write.
        /// </summary>
        private static readonly string[] Files = { "Config2.cfg", "Config3.cfg", "ConfigTwain.cfg", "ConfigTwain2.cfg", "ToolsConfig.cfg" };

        public ConfigurationTests()
        {
            Paths.CfgPath.EnsureDirectory();
            // xUnit builds a new instance for each test, so clearing here removes leftovers from
            // an earlier failed run before every test.
            Dispose();
        }

        public void Dispose()
        {
            foreach (var file in Files)
                File.Delete(Path.Combine(Paths.CfgPath, file));
        }

        private static string Cfg(string name) => Path.Combine(Paths.CfgPath, name);

        /// <summary>
        /// Polls every 50 ms for up to 5 s. It returns silently on timeout and leaves the following
        /// assertion to fail.
        /// </summary>
        private static void WaitForSave(string fileName, string text)
        {
            var watch = Stopwatch.StartNew();
            while (!(File.Exists(fileName) && File.ReadAllText(fileName).Contains(text)) && watch.ElapsedMilliseconds < 5000)
                Thread.Sleep(50);
        }

        [Fact]
        public void RenlaDexConfigurationMigratesTheOldFileAndSavesChanges()
        {
            // The old file holds one value per line by position; the "x" and "y" lines at
            // positions 1 and 2 are not checked.
            File.WriteAllLines(Cfg("Config2.cfg"), new[] { @"C:\Projects", "x", "y", "Date", "Small", "True", "True", @"C:\Here", "85", "PRE" });

            var config = new RenlaDexConfiguration();
            config.Load();

            Assert.Equal(@"C:\Projects", config.ProjectFolder);
            Assert.Equal("Date", config.SortOrder);
            Assert.Equal("Small", config.IconSize);
            Assert.True(config.UseDate);
            Assert.True(config.SetLabel);
            Assert.Equal(@"C:\Here", config.CurrentLocation);
            Assert.Equal(85, config.ImageQuality);
            Assert.Equal("PRE", config.Prefix);
            // Migration deletes the old Config2.cfg and writes Config3.cfg as JSON.
            Assert.False(File.Exists(Cfg("Config2.cfg")));
            Assert.Contains("\"Prefix\": \"PRE\"", File.ReadAllText(Cfg("Config3.cfg")));

            string changed = null;
            config.PropertyChanged += (s, e) => changed = e.PropertyName;
            // Setting a property raises PropertyChanged with its name and schedules a save on its
            // own, with no explicit save call.
            config.Prefix = "NEW";
            Assert.Equal("Prefix", changed);
            WaitForSave(Cfg("Config3.cfg"), "NEW");
            var reloaded = new RenlaDexConfiguration();
            reloaded.Load();
            Assert.Equal("NEW", reloaded.Prefix);
            // ImageQuality survives the reload, so each save writes every property, not only the
            // changed one.
            Assert.Equal(85, reloaded.ImageQuality);
        }

        /// <summary>
        /// Counts the writes it is asked for. Its file is a folder until the test points it at a
        /// file.
        /// </summary>
        private class CountingConfiguration : ConfigurationBase
        {
            private int _value;
            public int Writes;
            public string Target = Path.GetTempPath();
            /// <summary>
            /// Each read of FileName counts as one write attempt. The default target is the temp
            /// folder, a directory, so writing to it fails.
            /// </summary>
            protected override string FileName
            {
                get
                {
                    Interlocked.Increment(ref Writes);
                    return Target;
                }
            }
            /// <summary>
            /// Set is the base helper that stores the value and schedules a save.
            /// </summary>
            public int Value { get => _value; set => Set(ref _value, value); }
        }

        [Fact]
        public void AFailedWriteIsRetriedAThrottlePeriodLater()
        {
            var config = new CountingConfiguration { Value = 1 };
            Thread.Sleep(1000);
            // In one second the failed write is attempted at least once and at most 10 times, so
            // failures are retried after a wait rather than in a tight loop.
            Assert.InRange(config.Writes, 1, 10);

            var file = Path.GetTempFileName();
            config.Target = file;
            // Once Target is a real file, a later retry succeeds with no further change to Value.
            WaitForSave(file, "\"Value\": 1");
            Assert.Contains("\"Value\": 1", File.ReadAllText(file));
            File.Delete(file);
        }

        [Fact]
        public void AChangeMadeWhileTheFileIsWrittenIsSaved()
        {
            var config = new RenlaDexConfiguration { Prefix = "FIRST" };
            // The save task takes the configuration's lock once it has written the file, so it
            // waits here until the second change is made.
            lock (config)
            {
                WaitForSave(Cfg("Config3.cfg"), "FIRST");
                // LAST is set while the save that wrote FIRST is blocked on the lock, so the test
                // passes only if a change made during a save is saved again afterwards.
                config.Prefix = "LAST";
            }
            WaitForSave(Cfg("Config3.cfg"), "LAST");
            Assert.Contains("LAST", File.ReadAllText(Cfg("Config3.cfg")));
        }

        [Fact]
        public void CaptureConfigurationMigratesTheOldFileAndSavesChanges()
        {
            // Old capture file by position; the empty lines and the missing values for other
            // settings must not stop the migration.
            File.WriteAllLines(Cfg("ConfigTwain.cfg"), new[] { "COM3", "19200", "Cam", "Mic", "False", "60", "70", "50.5", "", "False", "False", "", "High" });

            var config = new CaptureConfiguration();
            config.Load();

            Assert.Equal("COM3", config.ComPort);
            Assert.Equal(19200, config.BaudRate);
            Assert.Equal("Cam", config.Camera);
            Assert.Equal("Mic", config.Microphone);
            Assert.False(config.VoiceEnabled);
            Assert.Equal(60, config.HeaderSize);
            Assert.Equal(70, config.FooterSize);
            Assert.Equal(50.5, config.FixedDistance);
            Assert.False(config.Timestamp);
            Assert.False(config.FreeArm);
            Assert.Equal("High", config.CanonResolution);
            // As with the other settings class, the old file is removed once the new JSON file
            // exists.
            Assert.False(File.Exists(Cfg("ConfigTwain.cfg")));
            Assert.True(File.Exists(Cfg("ConfigTwain2.cfg")));

            config.CvZoom = 3;
            WaitForSave(Cfg("ConfigTwain2.cfg"), "\"CvZoom\": 3");
            var reloaded = new CaptureConfiguration();
            reloaded.Load();
            Assert.Equal(3, reloaded.CvZoom);
            Assert.Equal("COM3", reloaded.ComPort);
        }

        [Fact]
        public void CaptureConfigurationKeepsItsDefaultsForEmptyOldLines()
        {
            // Empty lines, an unparsable "x" and a file shorter than the full layout all keep
            // defaults: baud 9600, header and footer 80, fixed distance 91.44.
            File.WriteAllLines(Cfg("ConfigTwain.cfg"), new[] { "COM3", "", "Cam", "Mic", "True", "", "x", "" });

            var config = new CaptureConfiguration();
            config.Load();

            Assert.Equal(9600, config.BaudRate);
            Assert.Equal(80, config.HeaderSize);
            Assert.Equal(80, config.FooterSize);
            Assert.Equal(91.44, config.FixedDistance);
        }

        [Fact]
        public void ToolConfigurationKeepsColoursAndFallsBackOnMalformedOnes()
        {
            var config = new ToolConfiguration();
            config.Color = Color.FromArgb(128, 10, 20, 30);
            // Colours are saved as #AARRGGBB hex, so ARGB(128,10,20,30) becomes #800A141E, alpha
            // included.
            WaitForSave(Cfg("ToolsConfig.cfg"), "#800A141E");
            var reloaded = new ToolConfiguration();
            reloaded.Load();
            Assert.Equal(Color.FromArgb(128, 10, 20, 30).ToArgb(), reloaded.Color.ToArgb());

            File.WriteAllText(Cfg("ToolsConfig.cfg"), "{ \"Color\": \"#12\", \"ChipColor\": \"#GGGGGGGG\", \"GridColor\": \"\" }");
            // The colour strings start as red, so the assertions prove that Load replaces them
            // with fallbacks for a too-short value, non-hex digits and an empty string.
            var malformed = new ToolConfiguration { ColorStr = "#FFFF0000", ChipColorStr = "#FFFF0000", GridColorStr = "#FFFF0000" };
            malformed.Load();
            Assert.Equal(Color.Yellow.ToArgb(), malformed.Color.ToArgb());
            // ChipColor has its own fallback, while Color and GridColor fall back to yellow.
            Assert.Equal(Color.FromArgb(34, 80, 43).ToArgb(), malformed.ChipColor.ToArgb());
            Assert.Equal(Color.Yellow.ToArgb(), malformed.GridColor.ToArgb());
        }
    }
}
