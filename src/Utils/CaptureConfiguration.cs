/*
 * Holds capture settings such as serial port, camera, microphone, margins, distances and flags.
 * They are persisted as JSON in ConfigTwain2.cfg through ConfigurationBase, whose Set schedules a
 * throttled save whenever a property changes. LoadInternal performs a one-time migration from the
 * older line-per-value ConfigTwain.cfg. It reads values by position, writes them as JSON and
 * deletes the old file. Otherwise it populates the object from the JSON file.
 */
using Newtonsoft.Json;
using System.IO;

namespace CommonResource.Utils
{
    public class CaptureConfiguration : ConfigurationBase
    {
        protected override string FileName => Path.Combine(Paths.CfgPath, "ConfigTwain2.cfg");

        protected override void LoadInternal()
        {
            var oldName = Path.Combine(Paths.CfgPath, "ConfigTwain.cfg");
            // Migration runs only while no JSON file exists, so an existing JSON file always wins
            // and the old file is then left in place.
            if (File.Exists(oldName) && !File.Exists(FileName))
            {
                using (var sr = File.OpenText(oldName))
                {
                    // The order of the ReadLine calls is the old file's layout. Past the end of
                    // the file ReadLine gives null, which leaves strings null, flags false and
                    // unparsable numbers at their field defaults.
                    _comPort = sr.ReadLine();
                    _baudRate = int.TryParse(sr.ReadLine(), out var baudRate) ? baudRate : _baudRate;
                    _camera = sr.ReadLine();
                    _microphone = sr.ReadLine();
                    // Only the exact text "True" counts as true. Any other text, or a missing
                    // line, gives false.
                    _voiceEnabled = sr.ReadLine() == bool.TrueString;
                    _headerSize = int.TryParse(sr.ReadLine(), out var headerSize) ? headerSize : _headerSize;
                    _footerSize = int.TryParse(sr.ReadLine(), out var footerSize) ? footerSize : _footerSize;
                    // double.TryParse here uses the current culture's number format.
                    _fixedDistance = double.TryParse(sr.ReadLine(), out var fixedDistance) ? fixedDistance : _fixedDistance;
                    // This line and the one after FreeArm are skipped as placeholders.
                    sr.ReadLine();
                    _timestamp = sr.ReadLine() == bool.TrueString;
                    _freeArm = sr.ReadLine() == bool.TrueString;
                    sr.ReadLine();
                    _canonResolution = sr.ReadLine();
                    sr.Close();
                }
                // The fields were assigned directly, bypassing Set, so no save was scheduled; this
                // writes the JSON at once. The old file is deleted only after the write, so if the
                // write throws, Load swallows the error and the migration is tried again next
                // time.
                File.WriteAllText(FileName, JsonConvert.SerializeObject(this, Formatting.Indented));
                File.Delete(oldName);
            }
            else
                base.LoadInternal();
        }

        /// <summary>
        /// The initializers are the defaults used when no file exists, a key is absent from the
        /// JSON, or an old-format line fails to parse.
        /// </summary>
        private string _comPort;
        private int _baudRate = 9600;
        private string _camera;
        private string _microphone;
        private bool _voiceEnabled = true;
        private int _headerSize = 80;
        private int _footerSize = 80;
        private double _fixedDistance = 91.44;
        private double _specimenThickness;
        private bool _timestamp = true;
        private string _canonResolution;
        private bool _autoChipScaling;
        private bool _freeArm = true;
        private bool _rotate180;
        private bool _rotate180_2;
        private int _cvZoom = 1;

        /// <summary>
        /// Each setter goes through Set, which starts ScheduleSaving(200) only when the value
        /// actually changes.
        /// </summary>
        public string ComPort { get => _comPort; set => Set(ref _comPort, value); }
        public int BaudRate { get => _baudRate; set => Set(ref _baudRate, value); }
        public string Camera { get => _camera; set => Set(ref _camera, value); }
        public string Microphone { get => _microphone; set => Set(ref _microphone, value); }
        public bool VoiceEnabled { get => _voiceEnabled; set => Set(ref _voiceEnabled, value); }
        public int HeaderSize { get => _headerSize; set => Set(ref _headerSize, value); }
        public int FooterSize { get => _footerSize; set => Set(ref _footerSize, value); }
        public bool FreeArm { get => _freeArm; set => Set(ref _freeArm, value); }
        public bool AutoChipScaling { get => _autoChipScaling; set => Set(ref _autoChipScaling, value); }
        public double FixedDistance { get => _fixedDistance; set => Set(ref _fixedDistance, value); }
        public double SpecimenThickness { get => _specimenThickness; set => Set(ref _specimenThickness, value); }
        public bool Timestamp { get => _timestamp; set => Set(ref _timestamp, value); }
        public string CanonResolution { get => _canonResolution; set => Set(ref _canonResolution, value); }
        public int CvZoom { get => _cvZoom; set => Set(ref _cvZoom, value); }
        public bool Rotate180 { get => _rotate180; set => Set(ref _rotate180, value); }
        public bool Rotate180_2 { get => _rotate180_2; set => Set(ref _rotate180_2, value); }
    }
}
