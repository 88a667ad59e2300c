/*
 * Holds settings for drawing tools, text, sequence numbering, grid and tables, saved in
 * ToolsConfig.cfg under Paths.CfgPath. Plain values go through the base Set helper. Each Color is
 * marked JsonIgnore and paired with a string property that carries its JSON name and converts to
 * and from an eight-digit ARGB hex form. Invalid colour text on load falls back to that colour's
 * default instead of failing.
 */
using Newtonsoft.Json;
using System.Drawing;
using System.Globalization;
using System.IO;

namespace CommonResource.Utils
{
    public class ToolConfiguration : ConfigurationBase
    {
        /// <summary>
        /// Alpha is 255 here, so this default serializes as "#FF22502B".
        /// </summary>
        private Color _chipColor = Color.FromArgb(34, 80, 43);
        private float _penWidth = 4F;
        /// <summary>
        /// Color.Yellow is ARGB 0xFFFFFF00 and so serializes as "#FFFFFF00"; the grid colour shares
        /// this default.
        /// </summary>
        private Color _color = Color.Yellow;
        private bool _fill;
        private int _transparency;
        /// <summary>
        /// Arrow heads are on by default; every other bool setting in this class starts false.
        /// </summary>
        private bool _arrowHeads = true;
        /// <summary>
        /// Text defaults to Arial at size 12.
        /// </summary>
        private string _font = "Arial";
        private float _fontSize = 12F;
        private bool _bold;
        private bool _italic;
        private bool _drawBox;
        private string _labelPos = "SE";
        /// <summary>
        /// Sequence prefix, suffix and format start null; only the start value has a default, the
        /// string "1".
        /// </summary>
        private string _sequencePrefix;
        private string _sequenceSuffix;
        private string _sequenceStart = "1";
        private string _sequenceFormat;
        private Color _gridColor = Color.Yellow;
        /// <summary>
        /// Grid pen width and grid transparency start at 0, while the main pen width starts at 4.
        /// </summary>
        private float _gridPenWidth;
        private int _gridTransparency;
        private string _gridFont = "Arial";
        private float _gridFontSize = 12F;
        private bool _gridBold;
        private bool _gridItalic;
        private bool _gridDisplayText;
        /// <summary>
        /// Grid width and both grid offsets default to 10.
        /// </summary>
        private double _gridWidth = 10;
        private double _gridX = 10;
        private double _gridY = 10;
        private string _personalDictionary;
        private string _units = "mm";
        private int _tableRows = 4, _tableColumns = 4;

        /// <summary>
        /// Kept apart from the main configuration file but in the same folder.
        /// </summary>
        protected override string FileName
        {
            get
            {
                return Path.Combine(Paths.CfgPath, "ToolsConfig.cfg");
            }
        }
        /// <summary>
        /// Left out of JSON because the string form below is written under the name "ChipColor"
        /// instead.
        /// </summary>
        [JsonIgnore]
        public Color ChipColor
        {
            get
            {
                return _chipColor;
            }
            set
            {
                Set(ref _chipColor, value);
            }
        }
        /// <summary>
        /// Its setter writes the field directly rather than through Set.
        /// </summary>
        [JsonProperty("ChipColor")]
        public string ChipColorStr
        {
            get
            {
                // ToArgb packs alpha, red, green and blue into one int, and "X8" pads it to eight
                // uppercase hex digits.
                return "#" + _chipColor.ToArgb().ToString("X8");
            }
            set
            {
                // The first character is skipped without checking that it is '#'. Characters 1 to
                // 8 are parsed as hex and any later characters are ignored, so "#80FF0000" gives
                // red with alpha 128. Null, short or non-hex text gives the default chip colour.
                // The uint is cast to int, so an alpha above 127 turns it negative, which FromArgb
                // accepts.
                _chipColor = string.IsNullOrWhiteSpace(value) || value.Length < 9 || !uint.TryParse(value.Substring(1, 8), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out uint t) ? Color.FromArgb(34, 80, 43) : Color.FromArgb((int)t);
            }
        }
        /// <summary>
        /// This and the other numeric settings take any value, including zero or negative, because
        /// Set receives the value unchanged.
        /// </summary>
        public float PenWidth
        {
            get
            {
                return _penWidth;
            }
            set
            {
                Set(ref _penWidth, value);
            }
        }
        public bool Fill
        {
            get
            {
                return _fill;
            }
            set
            {
                Set(ref _fill, value);
            }
        }
        /// <summary>
        /// Uses the same pattern as ChipColor: the Color is skipped in JSON and ColorStr carries
        /// the "Color" key.
        /// </summary>
        [JsonIgnore]
        public Color Color
        {
            get
            {
                return _color;
            }
            set
            {
                Set(ref _color, value);
            }
        }
        [JsonProperty("Color")]
        public string ColorStr
        {
            get
            {
                return "#" + _color.ToArgb().ToString("X8");
            }
            set
            {
                // Parses the same way as ChipColorStr, but falls back to yellow.
                _color = string.IsNullOrWhiteSpace(value) || value.Length < 9 || !uint.TryParse(value.Substring(1, 8), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out uint t) ? Color.Yellow : Color.FromArgb((int)t);
            }
        }
        /// <summary>
        /// No range is enforced; any int is stored.
        /// </summary>
        public int Transparency
        {
            get
            {
                return _transparency;
            }
            set
            {
                Set(ref _transparency, value);
            }
        }
        public bool ArrowHeads
        {
            get
            {
                return _arrowHeads;
            }
            set
            {
                Set(ref _arrowHeads, value);
            }
        }
        /// <summary>
        /// Holds a font family name as text; nothing here checks that the family exists.
        /// </summary>
        public string Font
        {
            get
            {
                return _font;
            }
            set
            {
                Set(ref _font, value);
            }
        }
        public float FontSize
        {
            get
            {
                return _fontSize;
            }
            set
            {
                Set(ref _fontSize, value);
            }
        }
        public bool Bold
        {
            get
            {
                return _bold;
            }
            set
            {
                Set(ref _bold, value);
            }
        }
        public bool Italic
        {
            get
            {
                return _italic;
            }
            set
            {
                Set(ref _italic, value);
            }
        }
        public bool DrawBox
        {
            get
            {
                return _drawBox;
            }
            set
            {
                Set(ref _drawBox, value);
            }
        }
        /// <summary>
        /// Stored as free text with no check against allowed values; the default is "SE".
        /// </summary>
        public string LabelPos
        {
            get
            {
                return _labelPos;
            }
            set
            {
                Set(ref _labelPos, value);
            }
        }
        public string SequencePrefix
        {
            get
            {
                return _sequencePrefix;
            }
            set
            {
                Set(ref _sequencePrefix, value);
            }
        }
        public string SequenceSuffix
        {
            get
            {
                return _sequenceSuffix;
            }
            set
            {
                Set(ref _sequenceSuffix, value);
            }
        }
        /// <summary>
        /// Kept as a string, so it is not checked as a number when set.
        /// </summary>
        public string SequenceStart
        {
            get
            {
                return _sequenceStart;
            }
            set
            {
                Set(ref _sequenceStart, value);
            }
        }
        public string SequenceFormat
        {
            get
            {
                return _sequenceFormat;
            }
            set
            {
                Set(ref _sequenceFormat, value);
            }
        }
        /// <summary>
        /// Grid values are separate from the annotation settings above, so changing Font or Color
        /// does not affect the grid.
        /// </summary>
        public double GridWidth
        {
            get
            {
                return _gridWidth;
            }
            set
            {
                Set(ref _gridWidth, value);
            }
        }
        public float GridPenWidth
        {
            get
            {
                return _gridPenWidth;
            }
            set
            {
                Set(ref _gridPenWidth, value);
            }
        }
        public double GridX
        {
            get
            {
                return _gridX;
            }
            set
            {
                Set(ref _gridX, value);
            }
        }
        public double GridY
        {
            get
            {
                return _gridY;
            }
            set
            {
                Set(ref _gridY, value);
            }
        }
        [JsonIgnore]
        public Color GridColor
        {
            get
            {
                return _gridColor;
            }
            set
            {
                Set(ref _gridColor, value);
            }
        }
        /// <summary>
        /// The grid colour uses the same hex form; invalid text falls back to yellow.
        /// </summary>
        [JsonProperty("GridColor")]
        public string GridColorStr
        {
            get
            {
                return "#" + _gridColor.ToArgb().ToString("X8");
            }
            set
            {
                _gridColor = string.IsNullOrWhiteSpace(value) || value.Length < 9 || !uint.TryParse(value.Substring(1, 8), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out uint t) ? Color.Yellow : Color.FromArgb((int)t);
            }
        }
        public int GridTransparency
        {
            get
            {
                return _gridTransparency;
            }
            set
            {
                Set(ref _gridTransparency, value);
            }
        }
        public string GridFont
        {
            get
            {
                return _gridFont;
            }
            set
            {
                Set(ref _gridFont, value);
            }
        }
        public float GridFontSize
        {
            get
            {
                return _gridFontSize;
            }
            set
            {
                Set(ref _gridFontSize, value);
            }
        }
        public bool GridBold
        {
            get
            {
                return _gridBold;
            }
            set
            {
                Set(ref _gridBold, value);
            }
        }
        public bool GridItalic
        {
            get
            {
                return _gridItalic;
            }
            set
            {
                Set(ref _gridItalic, value);
            }
        }
        public bool GridDisplayText
        {
            get
            {
                return _gridDisplayText;
            }
            set
            {
                Set(ref _gridDisplayText, value);
            }
        }

        public string PersonalDictionary
        {
            get
            {
                return _personalDictionary;
            }
            set
            {
                Set(ref _personalDictionary, value);
            }
        }
        /// <summary>
        /// Defaults to "mm" and is stored as free text.
        /// </summary>
        public string Units
        {
            get
            {
                return _units;
            }
            set
            {
                Set(ref _units, value);
            }
        }
        /// <summary>
        /// Stored as given; zero or negative counts are not rejected here.
        /// </summary>
        public int TableRows
        {
            get
            {
                return _tableRows;
            }
            set
            {
                Set(ref _tableRows, value);
            }
        }

        public int TableColumns
        {
            get
            {
                return _tableColumns;
            }
            set
            {
                Set(ref _tableColumns, value);
            }
        }
    }
}
