/*
 * Holds one annotation shape, such as a rectangle, table, ellipse, arrow, freehand path, image,
 * text block, measurement shape or grid, and draws, hit-tests, moves and resizes it. Draw renders
 * the shape onto a Graphics and uses pixelsPerMeter to turn pixel sizes into labelled lengths and
 * areas, while DrawSelection adds the selection outline and handles on top. A caller first asks
 * DistanceFromPoint or the MouseLeft, MouseRight, MouseTop and MouseBottom checks where the
 * pointer is, then sets the resize flags or calls StartDrag, feeds pointer positions to Resize or
 * Drag, and ends with StopResize or StopDrag. Freehand shapes keep their points relative to the
 * origin, and Reposition shifts that origin to the points' top-left corner. Persisted state
 * travels through XML-friendly properties (Pen_Color_Value, ImageValue) or through binary
 * serialization in Clone, which leaves the NonSerialized mouse state behind.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using System.Drawing.Imaging;
using CommonResource.Utils;
using System.Reflection;
using System.Runtime.Serialization.Formatters.Binary;

namespace CommonResource
{
    /// <summary>
    /// Binary serialization copies every field not marked NonSerialized, and Clone depends on this.
    /// The NonSerialized group below holds pointer and editing state, so a clone always starts with
    /// those fields at zero or false.
    /// </summary>
    [Serializable()]
    public class DrawShape
    {
        /// <summary>
        /// Offset from the pointer to the origin, recorded by StartDrag. Drag subtracts it so the
        /// point that was grabbed stays under the pointer instead of the origin jumping to it.
        /// </summary>
        [NonSerialized()]
        private int _dragX;
        [NonSerialized()]
        private int _dragY;

        /// <summary>
        /// Set by the caller while the shape is still being drawn. Draw reads it to leave enclosed
        /// paths open, to skip their fill, and to hold back path measurement labels until drawing
        /// ends.
        /// </summary>
        [NonSerialized()]
        private bool _isDrawing;
        [NonSerialized()]
        private bool _isDragging;
        /// <summary>
        /// Set by the caller once a Mouse* check has hit. Resize tests left before right and top
        /// before bottom, so at most one horizontal edge and one vertical edge move on each call.
        /// </summary>
        [NonSerialized()]
        private bool _isResizeLeft;
        [NonSerialized()]
        private bool _isResizeRight;
        [NonSerialized()]
        private bool _isResizeTop;
        [NonSerialized()]
        private bool _isResizeBottom;
        /// <summary>
        /// Selection in _Text as a start index and a length. Draw counts each line break as one
        /// position because each split line gets a trailing space.
        /// </summary>
        [NonSerialized()]
        private int _textSelectStart;
        [NonSerialized()]
        private int _textSelectLength;
        /// <summary>
        /// Distance from the pointer to the grabbed edge, stored by the matching Mouse* check and
        /// subtracted in Resize so the edge keeps its offset from the pointer. Each check resets
        /// its offset to 0 when it misses.
        /// </summary>
        [NonSerialized()]
        private int _mouseOffsetLeft;
        [NonSerialized()]
        private int _mouseOffsetRight;
        [NonSerialized()]
        private int _mouseOffsetTop;
        [NonSerialized()]
        private int _mouseOffsetBottom;
        /// <summary>
        /// The origin can sit on any corner, because _Width and _Height go negative when a shape is
        /// drawn leftward or upward. Left, Right, Top and Bottom turn this into a normalised box.
        /// </summary>
        private int _X;
        private int _Y;
        private DrawShapeType _Shape_Type;
        private System.Drawing.Color _Pen_Color = System.Drawing.Color.Yellow;
        private bool _isSelected = false;
        private bool _ArrowBegin = false;
        private bool _ArrowEnd = false;
        /// <summary>
        /// Cached pixel area of a MeasurePathEnclosed shape. NaN means not yet computed, and Draw
        /// fills it once by rasterising the outline and reuses it on later calls.
        /// </summary>
        private double _pixelArea = double.NaN;
        private int _Width;
        private int _Height;
        private string _ArrowPos = "  ";
        /// <summary>
        /// The first character picks the vertical label side (N or S) and the second picks the
        /// horizontal side (W or E). DrawLabel centres the label on any other character, and it
        /// reads both characters, so the string needs at least two.
        /// </summary>
        private string _LabelPos = "SE";
        private bool _isBold = false;
        private bool _isItalic = false;
        private bool _hasCursor = false;
        private float _Pen_Width = 4;
        private string _Text = "";
        private string _Font = "";
        private float _Font_Size = 12;
        private bool _isDrawBox = false;
        private bool _isFilled = false;
        /// <summary>
        /// Percentage from 0 to 100. Draw maps it to alpha as (100 - Transparency) * 255 / 100, so
        /// 40 gives 153 and 0 gives fully opaque.
        /// </summary>
        private int _Transparency = 0;
        /// <summary>
        /// Bitmap shown by Image shapes. ImageValue gives the same picture as PNG bytes for
        /// serializers that cannot store a Bitmap.
        /// </summary>
        public System.Drawing.Bitmap Image;
        /// <summary>
        /// Grid spacing in the shape's unit. MeasureGrid doubles it on screen until the lines are
        /// at least 20 pixels apart.
        /// </summary>
        private int _GridWidth = 10;
        private bool _isGridText = true;
        private bool _ArrowHead = true;
        private string _UnitOfMeas = Units.Mm;
        /// <summary>
        /// Segments of a freehand shape, relative to _X and _Y. Draw runs its curves through each
        /// EndX and EndY, while the length labels and hit-testing use the straight Start-to-End
        /// segments.
        /// </summary>
        public List<LineToDraw> PathPoints = new List<LineToDraw>();
        /// <summary>
        /// Number of cells across and down for a Table shape. Draw divides the box width and height
        /// by these to space the inner lines.
        /// </summary>
        private int _TableColumns = 4;
        private int _TableRows = 4;
        /// <summary>
        /// Byte form of Image. Each read encodes a fresh PNG, so repeated reads cost a full encode,
        /// and setting null clears the bitmap.
        /// </summary>
        public byte[] ImageValue
        {
            get
            {
                if (Image == null)
                    return null;
                else
                {
                    // The stream can be disposed here because ToArray returns its own array,
                    // unlike the setter below, whose stream must outlive the Bitmap.
                    using(MemoryStream ms = new MemoryStream())
                    {
                        Image.Save(ms, System.Drawing.Imaging.ImageFormat.Png);
                        return ms.ToArray();
                    }
                }
            }
            set
            {
                if (value == null)
                    Image = null;
                else
                    // GDI+ reads from the stream for as long as the Bitmap lives, so it stays open.
                    Image = new System.Drawing.Bitmap(new MemoryStream(value));
            }
        }

        /// <summary>
        /// Short debug text built from type, origin and raw size. Example: a Rectangle at 10,20
        /// with size 30 by 40 prints "Rectangle|10;20|30x40".
        /// </summary>
        public override string ToString()
        {
            return $"{Shape_Type}|{X};{Y}|{Width}x{Height}";
        }

        /// <summary>
        /// Create a new DrawShape
        /// </summary>
        public DrawShape() { }
        /// <summary>
        /// Sets only the origin and type. Width and Height stay 0 until the caller sets them or
        /// Reposition derives them from PathPoints.
        /// </summary>
        public DrawShape(int x, int y, DrawShapeType shapeType)
        {
            this._X = x;
            this._Y = y;
            this._Shape_Type = shapeType;
        }

        #region Property
        /// <summary>
        /// Start of the text selection as a character index into _Text, with each line break
        /// counted as one position. The blue highlight and the cursor in Draw both begin here.
        /// </summary>
        public int TextSelectStart
        {
            get { return _textSelectStart; }
            set { _textSelectStart = value; }
        }

        public int TextSelectLength
        {
            get { return _textSelectLength; }
            set { _textSelectLength = value; }
        }

        /// <summary>
        /// Width
        /// </summary>
        public int Width
        {
            get { return _Width; }
            set { _Width = value; }
        }

        /// <summary>
        /// Height
        /// </summary>
        public int Height
        {
            get { return _Height; }
            set { _Height = value; }
        }

        /// <summary>
        /// X
        /// </summary>
        public int X
        {
            get { return _X; }
            set { _X = value; }
        }

        /// <summary>
        /// Y
        /// </summary>
        public int Y
        {
            get { return _Y; }
            set { _Y = value; }
        }

        /// <summary>
        /// Draw box around text
        /// </summary>
        public bool isDrawBox
        {
            get { return _isDrawBox; }
            set { _isDrawBox = value; }
        }

        /// <summary>
        /// Fill shape with pencolor
        /// </summary>
        public bool isFilled
        {
            get { return _isFilled; }
            set { _isFilled = value; }
        }

        /// <summary>
        /// GridWidth
        /// </summary>
        public int GridWidth
        {
            get { return _GridWidth; }
            set { _GridWidth = value; }
        }

        public int TableColumns
        {
            get => _TableColumns;
            set => _TableColumns = value;
        }

        public int TableRows
        {
            get => _TableRows;
            set => _TableRows = value;
        }

        /// <summary>
        /// isGridText
        /// </summary>
        public bool isGridText
        {
            get { return _isGridText; }
            set { _isGridText = value; }
        }

        public DrawShapeType Shape_Type
        {
            get { return _Shape_Type; }
            set { _Shape_Type = value; }
        }

        public bool isDrawing
        {
            get => _isDrawing;
            set => _isDrawing = value;
        }
        /// <summary>
        /// Read-only from outside, because only StartDrag and StopDrag change the dragging flag.
        /// </summary>
        public bool isDragging => _isDragging;

        public bool isResizeLeft
        {
            get => _isResizeLeft;
            set => _isResizeLeft = value;
        }

        public bool isResizeRight
        {
            get => _isResizeRight;
            set => _isResizeRight = value;
        }
        public bool isResizeTop
        {
            get => _isResizeTop;
            set => _isResizeTop = value;
        }
        public bool isResizeBottom
        {
            get => _isResizeBottom;
            set => _isResizeBottom = value;
        }

        /// <summary>
        /// Is drawing, moving or resizing the shape
        /// </summary>
        public bool IsChanging
        {
            // True while any edit is under way. The resize flags here are the ones the caller set,
            // so this also covers a resize that has not yet moved the pointer.
            get => _isResizeBottom || _isResizeTop || _isResizeRight || _isResizeLeft || _isDragging || _isDrawing;
        }

        /// <summary>
        /// Left
        /// </summary>
        public int Left
        {
            // Normalises a negative width. Example: X 50 and Width -20 give Left 30 and Right 50;
            // Top and Bottom do the same with Y and Height.
            get => Math.Min(_X, _X + _Width);
        }
        /// <summary>
        /// Right
        /// </summary>
        public int Right
        {
            get => Math.Max(_X, _X + _Width);
        }
        /// <summary>
        /// Top
        /// </summary>
        public int Top
        {
            get => Math.Min(_Y, _Y + _Height);
        }
        /// <summary>
        /// Bottom
        /// </summary>
        public int Bottom
        {
            get => Math.Max(_Y, _Y + _Height);
        }

        /// <summary>
        /// Pen Width
        /// </summary>
        public float Pen_Width
        {
            get { return _Pen_Width; }
            set { _Pen_Width = value; }
        }

        /// <summary>
        /// Pen Color
        /// </summary>
        [XmlIgnore()]
        public System.Drawing.Color Pen_Color
        {
            get { return _Pen_Color; }
            set { _Pen_Color = value; }
        }

        /// <summary>
        /// ARGB integer form of the colour, alpha included. It lets XmlSerializer store the colour
        /// while Pen_Color itself is XmlIgnore.
        /// </summary>
        public int Pen_Color_Value
        {
            get => _Pen_Color.ToArgb();
            set => _Pen_Color = System.Drawing.Color.FromArgb(value);
        }

        /// <summary>
        /// Arrow Position
        /// </summary>
        public string ArrowPos
        {
            get { return _ArrowPos; }
            set { _ArrowPos = value; }
        }
        public string LabelPos
        {
            get { return _LabelPos; }
            set { _LabelPos = value; }
        }

        /// <summary>
        /// ToBegin
        /// </summary>
        public bool ArrowBegin
        {
            get { return _ArrowBegin; }
            set { _ArrowBegin = value; }
        }


        /// <summary>
        /// ArrowBeginToEnd
        /// </summary>
        public bool ArrowEnd
        {
            get { return _ArrowEnd; }
            set { _ArrowEnd = value; }
        }

        /// <summary>
        /// Text
        /// </summary>
        public string Text
        {
            get { return _Text; }
            set { _Text = value; }
        }

        /// <summary>
        /// Font
        /// </summary>
        public string Font
        {
            get { return _Font; }
            set { _Font = value; }
        }

        /// <summary>
        /// Font_Size
        /// </summary>
        public float Font_Size
        {
            get { return _Font_Size; }
            set { _Font_Size = value; }
        }

        /// <summary>
        /// Font_Bold
        /// </summary>
        public bool isBold
        {
            get { return _isBold; }
            set { _isBold = value; }
        }

        /// <summary>
        /// Font_Italic
        /// </summary>
        public bool isItalic
        {
            get { return _isItalic; }
            set { _isItalic = value; }
        }

        /// <summary>
        /// IsSelect
        /// </summary>
        public bool isSelected
        {
            get { return _isSelected; }
            set { _isSelected = value; }
        }

        /// <summary>
        /// Cursor
        /// </summary>
        public bool hasCursor
        {
            get { return _hasCursor; }
            set { _hasCursor = value; }
        }

        /// <summary>
        /// Transparency
        /// </summary>
        public int Transparency
        {
            get { return _Transparency; }
            set { _Transparency = value; }
        }


        /// <summary>
        /// ArrowHead
        /// </summary>
        public bool ArrowHead
        {
            get { return _ArrowHead; }
            set { _ArrowHead = value; }
        }

        /// <summary>
        /// UnitOfMeas
        /// </summary>
        public string UnitOfMeas
        {
            get { return _UnitOfMeas; }
            set { _UnitOfMeas = value; }
        }
        #endregion

        /// <summary>
        /// Draw
        /// </summary>
        /// <param name="g">Graphics</param>
        public void Draw(System.Drawing.Graphics g, double pixelsPerMeter)
        {
            // The pen and the fill brush share the transparency-scaled alpha. Example:
            // Transparency 25 gives 75 * 255 / 100 = 191 after integer division.
            var pen = new System.Drawing.Pen(new System.Drawing.SolidBrush(System.Drawing.Color.FromArgb(((100 - Transparency) * 255) / 100, Pen_Color)), Pen_Width);
            System.Drawing.Brush brush = new System.Drawing.SolidBrush(System.Drawing.Color.FromArgb(((100 - Transparency) * 255) / 100, Pen_Color));

            // Built from the normalised edges, so negative sizes still give a valid GDI+
            // rectangle.
            var rect = new System.Drawing.Rectangle(Left, Top, Math.Abs(Width), Math.Abs(Height));
            // The font is _Font_Size × 3 pixels. Example: the default 12 gives a 36-pixel font. An
            // empty or blank font name falls back to Arial.
            var drawFont = new System.Drawing.Font(new System.Drawing.FontFamily(string.IsNullOrWhiteSpace(_Font)? "Arial":_Font), _Font_Size * 3,
                            isBold && isItalic ?
                            System.Drawing.FontStyle.Bold | System.Drawing.FontStyle.Italic : isBold ?
                            System.Drawing.FontStyle.Bold : isItalic ?
                            System.Drawing.FontStyle.Italic : System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);

            // The text brush uses Pen_Color without the transparency alpha, so text, grid numbers
            // and measurement labels stay opaque.
            var fontBrush = new System.Drawing.SolidBrush(Pen_Color);

            // Each branch draws one shape type. Measurement branches also call DrawLabel, which
            // must run before the disposals at the end of the method.
            if (Shape_Type == DrawShapeType.Rectangle)
            {
                if (_isFilled)
                    g.FillRectangle(brush, rect);
                else
                    g.DrawRectangle(pen, rect);
            }
            else if (Shape_Type == DrawShapeType.Table)
            {
                if (_isFilled)
                {
                    // A filled table gets a quarter-strength fill (64 instead of 255 as the alpha
                    // base), so the grid lines stay visible over it. Transparency 0 gives alpha
                    // 64.
                    brush = new System.Drawing.SolidBrush(System.Drawing.Color.FromArgb(((100 - Transparency) * 64) / 100, Pen_Color));
                    g.FillRectangle(brush, rect);
                }
                g.DrawRectangle(pen, rect);
                // Inner lines use two thirds of the pen width, so 4 becomes about 2.67, and this
                // keeps the outer frame the heaviest line.
                pen = new System.Drawing.Pen(new System.Drawing.SolidBrush(System.Drawing.Color.FromArgb(((100 - Transparency) * 255) / 100, Pen_Color)), Pen_Width / 3 * 2);
                // Skipped when the width is zero. Example: width 200 with 4 columns gives spacing
                // 50 and lines at Left + 50, 100 and 150; the loop stops before Right so the frame
                // edge is not drawn twice.
                if (rect.Width > 0)
                {
                    var spacing = (float)rect.Width / TableColumns;
                    var pos = rect.Left + spacing;
                    while (pos < rect.Right)
                    {
                        g.DrawLine(pen, pos, rect.Top, pos, rect.Bottom);
                        pos += spacing;
                    }
                }
                if (rect.Height > 0)
                {
                    var spacing = (float)rect.Height / TableRows;
                    var pos = rect.Top + spacing;
                    while (pos < rect.Bottom)
                    {
                        g.DrawLine(pen, rect.Left, pos, rect.Right, pos);
                        pos += spacing;
                    }
                }
            }
            else if (Shape_Type == DrawShapeType.Ellipse)
            {
                if (_isFilled)
                    g.FillEllipse(brush, rect);
                else
                    g.DrawEllipse(pen, rect);
            }
            else if (Shape_Type == DrawShapeType.Arrow)
            {
                // GDI+ sizes custom caps in multiples of the pen width, so the 5 by 5 head grows
                // with Pen_Width. A head is added at each end whose flag is set.
                if (_ArrowHead)
                {
                    var cap = new System.Drawing.Drawing2D.AdjustableArrowCap(5, 5);

                    pen.SetLineCap(System.Drawing.Drawing2D.LineCap.Round, System.Drawing.Drawing2D.LineCap.Round, System.Drawing.Drawing2D.DashCap.Round);
                    if (_ArrowEnd)
                        pen.CustomEndCap = cap;
                    if (_ArrowBegin)
                        pen.CustomStartCap = cap;
                }
                // Uses the raw origin and signed size, not the normalised box, so the line keeps
                // the direction in which it was drawn and the arrow head sits on the correct end.
                g.DrawLine(pen, X, Y, X + Width, Y + Height);
            }
            else if (Shape_Type == DrawShapeType.Path)
            {
                // A curve needs at least two points. The points are the segment endpoints shifted
                // by the shape origin, joined by a cardinal spline.
                if (PathPoints.Count > 1)
                {
                    pen.SetLineCap(System.Drawing.Drawing2D.LineCap.Round, System.Drawing.Drawing2D.LineCap.Round, System.Drawing.Drawing2D.DashCap.Round);
                    g.DrawCurve(pen, PathPoints.Select(p => new System.Drawing.PointF(_X + p.EndX, _Y + p.EndY)).ToArray());
                }
            }
            else if (Shape_Type == DrawShapeType.PathEnclosed)
            {
                // Needs at least three points to enclose anything. The curve uses tension 0.5, and
                // the straight closing line is added only once drawing has finished, so the
                // outline stays open while the user is still adding points.
                if (PathPoints.Count > 2)
                {
                    pen.SetLineCap(System.Drawing.Drawing2D.LineCap.Round, System.Drawing.Drawing2D.LineCap.Round, System.Drawing.Drawing2D.DashCap.Round);
                    var points = PathPoints.Select(p => new System.Drawing.PointF(_X + p.EndX, _Y + p.EndY)).ToArray();
                    var path = new System.Drawing.Drawing2D.GraphicsPath()
                    {
                        FillMode = System.Drawing.Drawing2D.FillMode.Alternate
                    };
                    path.AddCurve(points, 0.5f);
                    if (!isDrawing)
                        path.AddLine(points.Last().X, points.Last().Y, points.First().X, points.First().Y);
                    if (_isFilled && !isDrawing)
                        g.FillPath(brush, path);
                    else
                        g.DrawPath(pen, path);
                }
            }
            else if (Shape_Type == DrawShapeType.Image)
            {
                if (Image != null)
                {
                    // A new ColorMatrix starts as identity, and Matrix33 scales alpha.
                    // Transparency 30 draws the bitmap at 70 % opacity.
                    var cmPic = new ColorMatrix();
                    cmPic.Matrix33 = (100 - Transparency) / 100.0f;
                    var iaPic = new ImageAttributes();
                    iaPic.SetColorMatrix(cmPic, ColorMatrixFlag.Default, ColorAdjustType.Bitmap);
                    // The whole source bitmap is stretched into the normalised box, so resizing
                    // the shape scales the picture.
                    g.DrawImage(Image, rect, 0, 0, Image.Width, Image.Height, System.Drawing.GraphicsUnit.Pixel, iaPic);
                }
            }
            else if (Shape_Type == DrawShapeType.MeasureLine)
            {
                // A measurement line gets heads at both ends whenever ArrowHead is on, regardless
                // of ArrowBegin and ArrowEnd.
                if (_ArrowHead)
                {
                    var cap = new System.Drawing.Drawing2D.AdjustableArrowCap(5, 5);

                    pen.CustomStartCap = cap;
                    pen.CustomEndCap = cap;
                }
                g.DrawLine(pen, X, Y, X + Width, Y + Height);
                // The label shows the straight length in pixels turned into units. Example: width
                // 300 and height 400 give 500 px, which at 10000 px/m in millimetres is 50 mm.
                DrawLabel(FormatLength(Math.Sqrt(Width * Width + Height * Height), pixelsPerMeter, _UnitOfMeas));
            }
            else if (Shape_Type == DrawShapeType.MeasureRectangle)
            {
                if (_isFilled)
                    g.FillRectangle(brush, rect);
                else
                    g.DrawRectangle(pen, rect);
                double side1 = Math.Abs(Width);
                double side2 = Math.Abs(Height);
                // Area is width times height and perimeter is twice their sum. Example: 100 by 50
                // px gives 5000 px² and 300 px before unit conversion.
                DrawLabel(FormatArea(side1 * side2, pixelsPerMeter, _UnitOfMeas) + "\n" + FormatLength((side1 + side2) * 2, pixelsPerMeter, _UnitOfMeas));
            }
            else if (Shape_Type == DrawShapeType.MeasureEllipse)
            {
                if (_isFilled)
                    g.FillEllipse(brush, rect);
                else
                    g.DrawEllipse(pen, rect);
                var r1 = Math.Abs(Width) / 2f;
                var r2 = Math.Abs(Height) / 2f;
                // The perimeter uses the approximation 4 * (πab + (a − b)²) / (a + b) with a and b
                // as the radii. A circle of radius 10 gives 4 * 100π / 20 = 20π, which is its
                // exact circumference.
                DrawLabel(FormatArea(Math.PI * r1 * r2, pixelsPerMeter, _UnitOfMeas) + "\n" + FormatLength(4 * ((Math.PI * r1 * r2 + Math.Pow(Math.Max(r1, r2) - Math.Min(r1, r2), 2)) / (r1 + r2)), pixelsPerMeter, _UnitOfMeas));
            }
            else if (Shape_Type == DrawShapeType.MeasurePath)
            {
                if (PathPoints.Count > 1)
                {
                    pen.SetLineCap(System.Drawing.Drawing2D.LineCap.Round, System.Drawing.Drawing2D.LineCap.Round, System.Drawing.Drawing2D.DashCap.Round);
                    var points = PathPoints.Select(p => new System.Drawing.PointF(_X + p.EndX, _Y + p.EndY));
                    g.DrawCurve(pen, points.ToArray());
                    // The length label waits until drawing ends. It sums the straight Start-to-End
                    // segment lengths, not the length of the smoothed curve drawn above.
                    if (PathPoints.Count > 1 && !_isDrawing)
                    {
                        var sum = PathPoints.Sum(line => Math.Sqrt(Math.Pow(line.EndX - line.StartX, 2) + Math.Pow(line.EndY - line.StartY, 2)));
                        DrawLabel(FormatLength(sum, pixelsPerMeter, _UnitOfMeas));
                    }
                }
            }
            else if (Shape_Type == DrawShapeType.MeasurePathEnclosed)
            {
                if (PathPoints.Count > 2)
                {
                    pen.SetLineCap(System.Drawing.Drawing2D.LineCap.Round, System.Drawing.Drawing2D.LineCap.Round, System.Drawing.Drawing2D.DashCap.Round);
                    var points = PathPoints.Select(p => new System.Drawing.PointF(_X + p.EndX, _Y + p.EndY)).ToArray();
                    var path = new System.Drawing.Drawing2D.GraphicsPath()
                    {
                        FillMode = System.Drawing.Drawing2D.FillMode.Alternate
                    };
                    path.AddCurve(points, 0.5f);
                    if (!isDrawing)
                        path.AddLine(points.Last().X, points.Last().Y, points.First().X, points.First().Y);

                    if (_isFilled && !isDrawing)
                        g.FillPath(brush, path);
                    else
                        g.DrawPath(pen, path);
                    // Area and perimeter are measured only on the finished, closed shape, matching
                    // the closing line added above.
                    if (!isDrawing)
                    {
                        var perimeter = PathPoints.Sum(line => Math.Sqrt(Math.Pow(line.EndX - line.StartX, 2) + Math.Pow(line.EndY - line.StartY, 2)));
                        // Adds the closing edge from the last endpoint back to the first endpoint,
                        // the same edge that the closing line draws.
                        perimeter += Math.Sqrt(Math.Pow(PathPoints[PathPoints.Count - 1].EndX - PathPoints[0].EndX, 2) + Math.Pow(PathPoints[PathPoints.Count - 1].EndY - PathPoints[0].EndY, 2));

                        // The area is counted in pixels by filling the shape white on a black
                        // bitmap with a 5-pixel margin on each side. The bitmap is the point span
                        // plus 10 after truncation, so a span of 100.0 gives 110 pixels.
                        if (double.IsNaN(_pixelArea))
                        {
                            var minPointX = points.Min(p => p.X);
                            var minPointY = points.Min(p => p.Y);
                            var width = points.Max(p => p.X) - minPointX;
                            var height = points.Max(p => p.Y) - minPointY;
                            using (var bitmap = new Bitmap((int)(width + 10.5), (int)(height + 10.5)))
                            {
                                using (var areaGraph = Graphics.FromImage(bitmap))
                                {
                                    areaGraph.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
                                    areaGraph.Clear(Color.Black);
                                    // Tension 0 joins the points with straight lines, so the
                                    // counted area is that of the polygon through the points, not
                                    // of the 0.5-tension curve drawn on screen.
                                    areaGraph.FillClosedCurve(Brushes.White, points.Select(p => new PointF(p.X - minPointX + 5, p.Y - minPointY + 5)).ToArray(), System.Drawing.Drawing2D.FillMode.Alternate, 0);
                                    // A new Bitmap(width, height) is 32-bit ARGB, so each pixel is
                                    // one uint and the stride has no padding. This lets the loop
                                    // below index pixels as a flat array of width × height
                                    // entries.
                                    var data = bitmap.LockBits(new Rectangle(0, 0, bitmap.Width, bitmap.Height), System.Drawing.Imaging.ImageLockMode.ReadOnly, bitmap.PixelFormat);
                                    try
                                    {
                                        _pixelArea = 0;
                                        var length = bitmap.Width * bitmap.Height;
                                        unsafe
                                        {
                                            uint* pixel = (uint*)data.Scan0;
                                            for (int i = 0; i < length; i++)
                                            {
                                                // The low byte is the blue channel. White adds 1,
                                                // black adds 0, and anti-aliased edge pixels add a
                                                // fraction, so partly covered pixels count in part.
                                                _pixelArea += (pixel[i] & 0xff) / 255.0;
                                            }
                                        }
                                    }
                                    finally
                                    {
                                        bitmap.UnlockBits(data);
                                    }
                                }
                            }
                        }
                        DrawLabel(FormatArea(_pixelArea, pixelsPerMeter, _UnitOfMeas) + "\n" + FormatLength(perimeter, pixelsPerMeter, _UnitOfMeas));
                    }
                }
            }
            else if (Shape_Type == DrawShapeType.Text)
            {
                // The box uses the size stored before this call, because _Width and _Height are
                // refreshed from MeasureString just below.
                if (isDrawBox)
                    g.DrawRectangle(pen, rect);

                var textSizeTest = g.MeasureString(_Text, drawFont);
                // Text shapes take their size from the rendered text on every Draw, so hit-testing
                // and the selection frame follow the text as it changes.
                _Width = (int)textSizeTest.Width;
                _Height = (int)textSizeTest.Height;
                int x, y, width, height;
                string measuredText;
                RectangleF rf;
                Rectangle rect2;

                int offset = 0;
                if (_textSelectLength > 0)
                {
                    textSizeTest = g.MeasureString(_Text.Substring(0, 1).Replace(" ", "."), drawFont);
                    // Line step for the highlight rows: the height of the first character minus a
                    // sixtieth-scale amount of the font size, so a 36-pixel font loses 2 pixels.
                    var vsp = (int)(textSizeTest.Height - drawFont.Size / 18f);
                    string[] vsplit = _Text.Split(new System.Char[] { '\r', '\n' });
                    for (int i = 0; i < vsplit.Length; i++) vsplit[i] += " ";

                    var selectStart = new int[vsplit.Length];
                    var selectLength = new int[vsplit.Length];
                    int selectIndex = _textSelectStart;
                    offset = _textSelectLength;

                    for (int i = 0; i < vsplit.Length; i++)
                    {
                        if (offset > 0 && selectIndex < vsplit[i].Length && selectIndex >= 0)
                        {
                            selectStart[i] = selectIndex;
                            selectLength[i] = offset > vsplit[i].Length - selectStart[i] ? vsplit[i].Length - selectStart[i] : offset;
                            offset -= selectLength[i];
                        }
                        else
                        {
                            selectStart[i] = 0;
                            selectLength[i] = 0;
                        }
                        // Moves the index into the next line's coordinates. When the selection ran
                        // to the end of this line the result is 0, so the next line is selected
                        // from its start.
                        selectIndex = selectIndex - vsplit[i].Length + selectLength[i];
                    }

                    for (int i = 0; i < vsplit.Length; i++)
                        if (selectLength[i] > 0)
                        {
                            // Spaces are swapped for dots before measuring, because a space adds
                            // no outline to a GraphicsPath and would not widen its bounds.
                            measuredText = vsplit[i].Substring(0, selectStart[i]).Replace(" ", ".");
                            var gp = new System.Drawing.Drawing2D.GraphicsPath();
                            gp.AddString(measuredText, drawFont.FontFamily, (int)drawFont.Style, drawFont.Size, new System.Drawing.Point(0, 0), System.Drawing.StringFormat.GenericDefault);
                            rf = gp.GetBounds();
                            x = X + (int)(rf.Left + rf.Width + 1);
                            y = Y + vsp * i;
                            // With nothing before the selection the prefix has no bounds, so the
                            // left bearing of the first character is used to place the highlight
                            // instead.
                            if (selectStart[i] == 0)
                            {
                                measuredText = vsplit[i].Substring(0, 1).Replace(" ", ".");
                                var gp2 = new System.Drawing.Drawing2D.GraphicsPath();
                                gp2.AddString(measuredText, drawFont.FontFamily, (int)drawFont.Style, drawFont.Size, new System.Drawing.Point(0, 0), System.Drawing.StringFormat.GenericDefault);
                                rf = gp2.GetBounds();
                                x += (int)(rf.Left + 1);
                            }
                            measuredText = vsplit[i].Substring(selectStart[i], selectLength[i]).Replace(" ", ".");
                            var gp3 = new System.Drawing.Drawing2D.GraphicsPath();
                            gp3.AddString(measuredText, drawFont.FontFamily, (int)drawFont.Style, drawFont.Size, new System.Drawing.Point(0, 0), System.Drawing.StringFormat.GenericDefault);
                            rf = gp3.GetBounds();
                            width = (int)rf.Width;
                            height = vsp;
                            // The highlight is filled before DrawString at the end of this branch,
                            // so the text is drawn over it.
                            System.Drawing.SolidBrush brush2 = new System.Drawing.SolidBrush(System.Drawing.Color.Blue);
                            rect2 = new System.Drawing.Rectangle(x, y, width, height);
                            g.FillRectangle(brush2, rect2);
                        }
                }
                // The cursor is a 3-pixel bar at TextSelectStart on the line where that index
                // falls. It reuses offset from the selection pass, which is 0 when nothing is
                // selected.
                if (hasCursor && _Text.Length > 0)
                {
                    textSizeTest = g.MeasureString(_Text.Substring(0, 1).Replace(" ", "."), drawFont);
                    var vsp = (int)(textSizeTest.Height - drawFont.Size / 18f);
                    string[] vsplit = _Text.Split(new System.Char[] { '\r', '\n' });
                    for (int i = 0; i < vsplit.Length; i++) vsplit[i] += " ";

                    var selectStart = new int[vsplit.Length];
                    var selectLength = new int[vsplit.Length];
                    int selectIndex = _textSelectStart;

                    for (int i = 0; i < vsplit.Length; i++)
                    {
                        if (selectIndex < vsplit[i].Length && selectIndex >= 0)
                        {
                            selectStart[i] = selectIndex;
                            selectLength[i] = offset > vsplit[i].Length - selectStart[i] ? vsplit[i].Length - selectStart[i] : offset;
                            offset -= selectLength[i];
                            measuredText = vsplit[i].Substring(0, selectStart[i]).Replace(" ", ",");
                            var gp = new System.Drawing.Drawing2D.GraphicsPath();
                            gp.AddString(measuredText, drawFont.FontFamily, (int)drawFont.Style, drawFont.Size, new System.Drawing.Point(0, 0), System.Drawing.StringFormat.GenericDefault);
                            rf = gp.GetBounds();
                            x = X + (int)(rf.Left + rf.Width / 1.03f) - 1;
                            y = Y + vsp * i;
                            if (selectStart[i] == 0)
                            {
                                measuredText = vsplit[i].Substring(0, 1).Replace(" ", ".");
                                var gp2 = new System.Drawing.Drawing2D.GraphicsPath();
                                gp2.AddString(measuredText, drawFont.FontFamily, (int)drawFont.Style, drawFont.Size, new System.Drawing.Point(0, 0), System.Drawing.StringFormat.GenericDefault);
                                rf = gp2.GetBounds();
                                x += (int)(rf.Left + 1);
                            }
                            width = 3;
                            height = vsp;
                            System.Drawing.SolidBrush brush2 = new System.Drawing.SolidBrush(System.Drawing.Color.Blue);
                            rect2 = new System.Drawing.Rectangle(x, y, width, height);
                            g.FillRectangle(brush2, rect2);
                        }
                        // Lines before the cursor's line subtract their full length, including the
                        // trailing space, until the index lands inside a line.
                        selectIndex = selectIndex - vsplit[i].Length + selectLength[i];
                    }
                }
                // Drawn last so the text sits on top of any box, highlight or cursor.
                g.DrawString(_Text, drawFont, fontBrush, new System.Drawing.PointF(_X, _Y));
            }
            else if (Shape_Type == DrawShapeType.MeasureGrid)
            {
                var gridWidth = GridWidth;
                // pixelsPerUnit is pixels per chosen unit, or 1 for unknown units or an
                // uncalibrated image. Example: 5000 px/m in mm gives 5 px per mm, so a grid of 10
                // mm is 50 px.
                var pixelsPerUnit = pixelsPerMeter <= 0 ? 1 :
                    _UnitOfMeas == Units.Micron ? pixelsPerMeter / 1000000 :
                    _UnitOfMeas == Units.Mm ? pixelsPerMeter / 1000 :
                    _UnitOfMeas == Units.Cm ? pixelsPerMeter / 100 :
                    _UnitOfMeas == Units.Inch ? pixelsPerMeter / 1000 * 25.4 : 1;
                var gridWidthPixels = gridWidth * pixelsPerUnit;
                // Doubles the step until lines are at least 20 pixels apart, and the label step
                // doubles with it. Example: 1 px per mm with a 10 mm grid gives 10 px, then 20 px
                // with labels every 20 mm.
                while (gridWidthPixels < 20)
                {
                    gridWidthPixels *= 2;
                    gridWidth *= 2;
                }

                var vformat = new System.Drawing.StringFormat
                {
                    LineAlignment = System.Drawing.StringAlignment.Far,
                    Alignment = System.Drawing.StringAlignment.Center
                };

                // X and Y are multiplied by pixelsPerUnit, so for a grid they act as an origin in
                // the chosen unit. Lines left of the clip area are skipped but still counted, so
                // the numbers stay measured from that origin.
                var xpos = X * pixelsPerUnit;
                var xval = 0;
                while (xpos <= g.ClipBounds.Right)
                {
                    if (xpos >= g.ClipBounds.Left)
                    {
                        g.DrawLine(pen, (float)xpos, (float)(Y * pixelsPerUnit), (float)xpos, g.ClipBounds.Bottom);

                        if (_isGridText)
                            g.DrawString(xval.ToString("0"), drawFont, fontBrush, new System.Drawing.PointF((float)xpos, (float)(Y * pixelsPerUnit)), vformat);
                    }

                    xpos += gridWidthPixels;
                    xval += gridWidth;
                }

                var hformat = new System.Drawing.StringFormat
                {
                    LineAlignment = System.Drawing.StringAlignment.Center,
                    Alignment = System.Drawing.StringAlignment.Far
                };

                var ypos = Y * pixelsPerUnit;
                var yval = 0;
                var first = true;
                while (ypos <= g.ClipBounds.Bottom)
                {
                    if (ypos >= g.ClipBounds.Top)
                    {
                        g.DrawLine(pen, (float)(X * pixelsPerUnit), (float)ypos, g.ClipBounds.Right, (float)ypos);

                        // The first horizontal line gets no number, so the 0 at the grid corner is
                        // written only once, by the vertical pass.
                        if (_isGridText && !first)
                            g.DrawString(yval.ToString("0"), drawFont, fontBrush, new System.Drawing.PointF((float)(X * pixelsPerUnit), (float)ypos), hformat);
                    }

                    first = false;
                    ypos += gridWidthPixels;
                    yval += gridWidth;
                }
            }
            // Every drawing object created above is released here. DrawLabel is called from the
            // branches before this point, so it still sees live objects.
            pen.Dispose();
            brush.Dispose();
            drawFont.Dispose();
            fontBrush.Dispose();

            // Draws a measurement label centred at a point beside the shape, chosen by LabelPos,
            // using the enclosing method's pen, font and text brush.
            void DrawLabel(string contents)
            {
                var size = g.MeasureString(contents, drawFont);
                var hPadding = pen.Width / 2f + 2f;
                var vPadding = pen.Width / 2f;
                var labelOffset = isDrawBox ? pen.Width : pen.Width / 2f;
                // W places the label's centre left of Left by half its width, the pen offset and
                // the padding. Example: Left 100, label width 40, pen 4 and no box give 100 − 20 −
                // 2 − 4 = 74.
                var labelX = _LabelPos.Substring(1, 1) == "W" ? Left - size.Width / 2f - labelOffset - hPadding * (isDrawBox ? 2 : 1) :
                    _LabelPos.Substring(1, 1) == "E" ? Right + size.Width / 2f + labelOffset + hPadding * (isDrawBox ? 2 : 1) :
                    Left + Math.Abs(_Width) / 2f;
                var labelY = _LabelPos.Substring(0, 1) == "N" ? Top - size.Height / 2f - labelOffset - vPadding * (isDrawBox ? 2 : 1) :
                    _LabelPos.Substring(0, 1) == "S" ? Bottom + size.Height / 2f + labelOffset + vPadding * (isDrawBox ? 2 : 1) :
                    Top + Math.Abs(_Height) / 2f;
                if (isDrawBox)
                {
                    // The box is centred on the label position and padded by half the pen width
                    // plus the padding on each side, so its line does not touch the text.
                    var box = new Rectangle(
                        (int)Math.Round(labelX - size.Width / 2f - pen.Width / 2f - hPadding),
                        (int)Math.Round(labelY - size.Height / 2f - Pen_Width / 2f - vPadding),
                        (int)Math.Round(size.Width + pen.Width + hPadding * 2f),
                        (int)Math.Round(size.Height + pen.Width + vPadding * 2f));
                    g.DrawRectangle(pen, box);
                }
                // Centre alignment makes labelX and labelY the middle of the text, as the
                // placement above assumes.
                g.DrawString(contents, drawFont, fontBrush, new PointF(labelX, labelY), new StringFormat
                {
                    LineAlignment = StringAlignment.Center,
                    Alignment = StringAlignment.Center
                });
            }
        }

        /// <summary>
        /// Radius is scale × 15 but at least 9, and maxRadius caps it last, so scale 1 gives 15
        /// while maxRadius 10 gives 10. Each handle is a black ring with a white ring at 90 %
        /// inside it.
        /// </summary>
        static void DrawControlPoints(IList<PointF> points, Graphics g, float scale, float maxRadius)
        {
            float radius = Math.Min(maxRadius, Math.Max(9, scale * 15));
            float innerRadius = radius * 0.9f;
            var pen1 = new Pen(Brushes.Black, Math.Max(2, scale * 2));
            var pen2 = new Pen(Brushes.White, Math.Max(2, scale * 2));
            points.ForEach(p =>
            {
                g.DrawEllipse(pen1, p.X - radius / 2, p.Y - radius / 2, radius, radius);
                g.DrawEllipse(pen2, p.X - innerRadius / 2, p.Y - innerRadius / 2, innerRadius, innerRadius);
            });
            pen1.Dispose();
            pen2.Dispose();
        }

        /// <summary>
        /// Draws a solid white line first and a dotted violet line over it, so the outline shows on
        /// light and dark backgrounds. Handle size is capped at a third of the shorter side.
        /// </summary>
        private void DrawSelectionFrame(Graphics g, float scale, bool drawFrame, bool drawHandles, bool isEllipse)
        {
            var pen1 = new Pen(Brushes.White, Math.Max(2, scale * 2));
            var pen2 = new Pen(Brushes.BlueViolet, Math.Max(2, scale * 2))
            {
                DashStyle = System.Drawing.Drawing2D.DashStyle.Dot
            };
            pen1.SetLineCap(System.Drawing.Drawing2D.LineCap.Round, System.Drawing.Drawing2D.LineCap.Round, System.Drawing.Drawing2D.DashCap.Round);
            pen2.SetLineCap(System.Drawing.Drawing2D.LineCap.Round, System.Drawing.Drawing2D.LineCap.Round, System.Drawing.Drawing2D.DashCap.Round);
            var rect = new RectangleF(Left, Top, Math.Abs(Width), Math.Abs(Height));

            if (drawFrame)
            {
                if (isEllipse)
                {
                    g.DrawEllipse(pen1, rect);
                    g.DrawEllipse(pen2, rect);
                }
                else
                {
                    g.DrawRectangle(pen1, rect.X, rect.Y, rect.Width, rect.Height);
                    g.DrawRectangle(pen2, rect.X, rect.Y, rect.Width, rect.Height);
                }
            }
            if (drawHandles)
            {
                var points = GetControlPoints();
                DrawControlPoints(points, g, scale, Math.Min(rect.Width, rect.Height) / 3);
            }
            pen1.Dispose();
            pen2.Dispose();
        }

        /// <summary>
        /// Returns the four corners and four edge midpoints from the raw origin and signed size, in
        /// the order top row, middle row, bottom row. With negative sizes they still land on the
        /// box edges.
        /// </summary>
        private IList<PointF> GetControlPoints()
        {
            return new[] {
                            new PointF(_X,               _Y),
                            new PointF(_X + _Width / 2f, _Y),
                            new PointF(_X + _Width,      _Y),
                            new PointF(_X,               _Y + _Height / 2f),
                            new PointF(_X + _Width,      _Y + _Height / 2f),
                            new PointF(_X,               _Y + _Height),
                            new PointF(_X + _Width / 2f, _Y + _Height),
                            new PointF(_X + _Width,      _Y + _Height)
                         };
        }

        /// <summary>
        /// Outlines the path with the same curve as Draw, and closes it only when close is set,
        /// drawing has finished and there are at least three points. Paths get no handles.
        /// </summary>
        private void DrawSelectedPath(Graphics g, bool close, float scale)
        {
            if (PathPoints.Count > 1)
            {
                var pen1 = new Pen(Brushes.White, Math.Max(2, scale * 2));
                var pen2 = new Pen(Brushes.BlueViolet, Math.Max(2, scale * 2))
                {
                    DashStyle = System.Drawing.Drawing2D.DashStyle.Dot
                };
                pen1.SetLineCap(System.Drawing.Drawing2D.LineCap.Round, System.Drawing.Drawing2D.LineCap.Round, System.Drawing.Drawing2D.DashCap.Round);
                pen2.SetLineCap(System.Drawing.Drawing2D.LineCap.Round, System.Drawing.Drawing2D.LineCap.Round, System.Drawing.Drawing2D.DashCap.Round);
                var points = PathPoints.Select(p => new PointF(_X + p.EndX, _Y + p.EndY)).ToArray();
                var path = new System.Drawing.Drawing2D.GraphicsPath()
                {
                    FillMode = System.Drawing.Drawing2D.FillMode.Alternate
                };
                path.AddCurve(points, 0.5f);
                if (!isDrawing && close && points.Length > 2)
                    path.AddLine(points.Last().X, points.Last().Y, points.First().X, points.First().Y);
                g.DrawPath(pen1, path);
                g.DrawPath(pen2, path);
                pen1.Dispose();
                pen2.Dispose();
                path.Dispose();
            }
        }

        /// <summary>
        /// Outlines the line and puts a handle on each end. The handle radius is capped at half the
        /// line length so the two handles do not overlap.
        /// </summary>
        private void DrawSelectedArrow(Graphics g, float scale)
        {
            var pen1 = new Pen(Brushes.White, Math.Max(2, scale * 2));
            var pen2 = new Pen(Brushes.BlueViolet, Math.Max(2, scale * 2))
            {
                DashStyle = System.Drawing.Drawing2D.DashStyle.Dot
            };
            pen1.SetLineCap(System.Drawing.Drawing2D.LineCap.Round, System.Drawing.Drawing2D.LineCap.Round, System.Drawing.Drawing2D.DashCap.Round);
            pen2.SetLineCap(System.Drawing.Drawing2D.LineCap.Round, System.Drawing.Drawing2D.LineCap.Round, System.Drawing.Drawing2D.DashCap.Round);
            var points = new[] { new PointF(X, Y), new PointF(X + Width, Y + Height) };
            var length = Math.Sqrt((points[0].X - points[1].X) * (points[0].X - points[1].X) + (points[0].Y - points[1].Y) * (points[0].Y - points[1].Y));
            g.DrawLine(pen1, points[0], points[1]);
            g.DrawLine(pen2, points[0], points[1]);
            pen1.Dispose();
            pen2.Dispose();
            DrawControlPoints(points, g, scale, (float)(length / 2));
        }

        /// <summary>
        /// Returns the smallest distance from p to the shape's outline, 0 when p is inside a filled
        /// shape, an image or text, and positive infinity for types not handled here or paths with
        /// fewer than two points.
        /// </summary>
        public double DistanceFromPoint(Point p)
        {
            if (_Shape_Type.IsIn(new[] { DrawShapeType.Arrow, DrawShapeType.MeasureLine }))
            {
                return GeometryHelper.DistanceToSegment(p, _X, _Y, _X + _Width, _Y + _Height);
            }
            if (_Shape_Type.IsIn(new[] { DrawShapeType.Path, DrawShapeType.MeasurePath }))
            {
                if (PathPoints.Count > 1)
                {
                    // Path segments are stored relative to the origin, so the query point is moved
                    // into that frame instead of moving every segment.
                    var p0 = new PointF(p.X - _X, p.Y - _Y);
                    return PathPoints.Min(s => GeometryHelper.DistanceToSegment(p0, s.StartX, s.StartY, s.EndX, s.EndY));
                }
            }
            if (_Shape_Type.IsIn(new[] { DrawShapeType.PathEnclosed, DrawShapeType.MeasurePathEnclosed, DrawShapeType.SelectPath }))
            {
                if (PathPoints.Count > 1)
                {
                    var p0 = new PointF(p.X - _X, p.Y - _Y);
                    // Adds a closing segment from the last end to the first start so the edge
                    // between them is also hit-testable.
                    return PathPoints.Append(new LineToDraw { StartX = PathPoints.Last().EndX, StartY = PathPoints.Last().EndY, EndX = PathPoints.First().StartX, EndY = PathPoints.First().StartY }).Min(s => GeometryHelper.DistanceToSegment(p0, s.StartX, s.StartY, s.EndX, s.EndY));
                }
            }
            // Tests the four edges of the box and adds 0 when p is inside a filled box; images and
            // text always count as filled.
            if (_Shape_Type.IsIn(new[] { DrawShapeType.Rectangle, DrawShapeType.Table, DrawShapeType.MeasureRectangle, DrawShapeType.SelectRectangle, DrawShapeType.Image, DrawShapeType.Text }))
            {
                return new[] {
                    GeometryHelper.DistanceToSegment(p, _X, _Y, _X + _Width, _Y),
                    GeometryHelper.DistanceToSegment(p, _X, _Y + _Height, _X + _Width, _Y + _Height),
                    GeometryHelper.DistanceToSegment(p, _X + _Width, _Y, _X + _Width, _Y + _Height),
                    GeometryHelper.DistanceToSegment(p, _X, _Y, _X, _Y + _Height),
                    (_isFilled || _Shape_Type.IsIn(new[] { DrawShapeType.Image, DrawShapeType.Text })) && p.X >= Left && p.X <= Right && p.Y >= Top && p.Y <= Bottom ? 0 : double.PositiveInfinity
                }.Min();
            }
            if (_Shape_Type.IsIn(new[] { DrawShapeType.Ellipse, DrawShapeType.MeasureEllipse, DrawShapeType.SelectEllipse }))
            {
                // A flat ellipse is treated as a line segment, which also keeps the zero axis out
                // of the divisions below.
                if (_Width == 0)
                    return GeometryHelper.DistanceToSegment(p, _X, _Y, _X, _Y + _Height);
                if (_Height == 0)
                    return GeometryHelper.DistanceToSegment(p, _X, _Y, _X + _Width, _Y);

                // Finds the nearest ellipse point in the first quadrant using mirrored
                // coordinates. Each of three passes takes the current ellipse point and its centre
                // of curvature (ex, ey), moves along the ray towards the query point, clamps to
                // the quadrant and renormalises (tx, ty) to unit length, starting from equal
                // components.
                var center = new PointF(_X + _Width / 2f, _Y + _Height / 2f);
                var hAxis = Math.Abs(_Width / 2f);
                var vAxis = Math.Abs(_Height / 2f);
                var p0 = new PointF(p.X - center.X, p.Y - center.Y);
                var px = Math.Abs(p0.X);
                var py = Math.Abs(p0.Y);
                var tx = 0.70710678118;
                var ty = 0.70710678118;
                for (int i = 0; i < 3; i++)
                {
                    var x = hAxis * tx;
                    var y = vAxis * ty;
                    var ex = (hAxis * hAxis - vAxis * vAxis) * (tx * tx * tx) / hAxis;
                    var ey = (vAxis * vAxis - hAxis * hAxis) * (ty * ty * ty) / vAxis;
                    var rx = x - ex;
                    var ry = y - ey;
                    var qx = px - ex;
                    var qy = py - ey;
                    var r = Math.Sqrt(rx * rx + ry * ry);
                    var q = Math.Sqrt(qy * qy + qx * qx);
                    tx = Math.Min(1, Math.Max(0, (qx * r / q + ex) / hAxis));
                    ty = Math.Min(1, Math.Max(0, (qy * r / q + ey) / vAxis));
                    var t = Math.Sqrt(tx * tx + ty * ty);
                    tx /= t;
                    ty /= t;
                }
                // Restores the signs of the query point's quadrant to the nearest point found in
                // the mirrored quadrant.
                var closestOnE = new PointF((float)(hAxis * (p0.X < 0 ? -tx : tx)), (float)(vAxis * (p0.Y < 0 ? -ty : ty)));
                // Distances to the eight handles are included, so a point near a corner handle
                // outside the curve still counts as close. The ellipse equation gives 0 for points
                // inside a filled ellipse.
                return new[] { GetControlPoints().Select(cp => GeometryHelper.DistanceToPoint(p, cp.X, cp.Y)).ToArray(), new[] { GeometryHelper.DistanceToPoint(p0, closestOnE.X, closestOnE.Y), _isFilled && p0.X * p0.X / (hAxis * hAxis) + p0.Y * p0.Y / (vAxis * vAxis) <= 1 ? 0 : double.PositiveInfinity } }.SelectMany(a => a).Min();
            }
            return double.PositiveInfinity;
        }

        /// <summary>
        /// True when p is within range of any of the three handles on the side at _X, which is the
        /// visual right side when Width is negative. On a hit it stores the pointer's offset from
        /// that edge for Resize.
        /// </summary>
        public bool MouseLeft(Point p, double range)
        {
            var result = new[] { new PointF(_X, _Y), new PointF(_X, _Y + _Height / 2f), new PointF(_X, _Y + _Height) }.Any(cp => GeometryHelper.DistanceToPoint(cp, p.X, p.Y) < range);
            _mouseOffsetLeft = result ? p.X - _X : 0;
            return result;
        }

        public bool MouseRight(Point p, double range)
        {
            var result = new[] { new PointF(_X + _Width, _Y), new PointF(_X + _Width, _Y + _Height / 2f), new PointF(_X + _Width, _Y + _Height) }.Any(cp => GeometryHelper.DistanceToPoint(cp, p.X, p.Y) < range);
            _mouseOffsetRight = result ? p.X - _X - _Width : 0;
            return result;
        }
        public bool MouseTop(Point p, double range)
        {
            var result = new[] { new PointF(_X, _Y), new PointF(_X + _Width / 2f, _Y), new PointF(_X + _Width, _Y) }.Any(cp => GeometryHelper.DistanceToPoint(cp, p.X, p.Y) < range);
            _mouseOffsetTop = result ? p.Y - _Y : 0;
            return result;
        }
        public bool MouseBottom(Point p, double range)
        {
            var result = new[] { new PointF(_X, _Y + _Height), new PointF(_X + _Width / 2f, _Y + _Height), new PointF(_X + _Width, _Y + _Height) }.Any(cp => GeometryHelper.DistanceToPoint(cp, p.X, p.Y) < range);
            _mouseOffsetBottom = result ? p.Y - _Y - _Height : 0;
            return result;
        }

        /// <summary>
        /// Stores where inside the shape the pointer grabbed it. Drag needs this call first,
        /// because otherwise the stored offset is stale or zero.
        /// </summary>
        public void StartDrag(Point p)
        {
            _dragX = p.X - _X;
            _dragY = p.Y - _Y;
            _isDragging = true;
        }

        public void Drag(Point p)
        {
            _X = p.X - _dragX;
            _Y = p.Y - _dragY;
        }

        public void StopDrag() => _isDragging = false;

        /// <summary>
        /// Moving the _X edge changes both origin and width, so the opposite edge stays put.
        /// Example: X 100, Width 50, grabbed at 103 (offset 3); the pointer at 83 gives change −20,
        /// so X becomes 80 and Width 70, and the right edge stays at 150.
        /// </summary>
        public void Resize(Point p)
        {
            if (_isResizeLeft)
            {
                var widthChange = p.X - _X - _mouseOffsetLeft;
                _X += widthChange;
                _Width -= widthChange;
            }
            else if (_isResizeRight)
            {
                var widthChange = p.X - (_X + _Width) - _mouseOffsetRight;
                _Width += widthChange;
            }

            if (_isResizeTop)
            {
                var heightChange = p.Y - _Y - _mouseOffsetTop;
                _Y += heightChange;
                _Height -= heightChange;
            }
            else if (_isResizeBottom)
            {
                var heightChange = p.Y - (_Y + _Height) - _mouseOffsetBottom;
                _Height += heightChange;
            }
        }

        /// <summary>
        /// Clears only the flags. The stored offsets are replaced by the next Mouse* check.
        /// </summary>
        public void StopResize()
        {
            _isResizeLeft = false;
            _isResizeRight = false;
            _isResizeTop = false;
            _isResizeBottom = false;
        }

        /// <summary>
        /// Lists the types whose geometry lives in PathPoints rather than in the box. Reposition
        /// only acts on these.
        /// </summary>
        public static bool IsFreehand(DrawShapeType shapeType)
        {
            switch (shapeType)
            {
                case DrawShapeType.Path:
                case DrawShapeType.MeasurePath:
                case DrawShapeType.PathEnclosed:
                case DrawShapeType.MeasurePathEnclosed:
                case DrawShapeType.SelectPath:
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Converts pixels to metres, then to the unit, with at most one decimal. Example: 254 px
        /// at 10000 px/m in inches is 0.0254 m, which prints as 1. A non-positive calibration or an
        /// unknown unit gives pixels.
        /// </summary>
        private static string FormatLength(double pixelLength, double pixelsPerMeter, string units)
        {
            if (pixelsPerMeter > 0)
            {
                var length = pixelLength / pixelsPerMeter;
                return units == Units.Micron ? $"{length * 1000000:0.#} {units}" :
                    units == Units.Mm ? $"{length * 1000:0.#} {units}" :
                    units == Units.Cm ? $"{length * 100:0.#} {units}" :
                    units == Units.Inch ? $"{length * 1000 / 25.4:0.#} {units}" : $"{pixelLength: 0.#} px";
            }
            return $"{pixelLength: 0.#} px";
        }

        /// <summary>
        /// Divides by pixelsPerMeter twice because area is squared. Example: 5000 px² at 1000 px/m
        /// is 0.005 m², printed as 5000 with the millimetre unit and a squared sign.
        /// </summary>
        private static string FormatArea(double pixelArea, double pixelsPerMeter, string units)
        {
            if (pixelsPerMeter > 0)
            {
                var area = pixelArea / pixelsPerMeter / pixelsPerMeter;
                return units == Units.Micron ? $"{area * 1000000 * 1000000:0.#} {units}²" :
                    units == Units.Mm ? $"{area * 1000 * 1000:0.#} {units}²" :
                    units == Units.Cm ? $"{area * 100 * 100:0.#} {units}²" :
                    units == Units.Inch ? $"{area * 1000 * 1000 / 25.4 / 25.4:0.#} {units}²" : $"{pixelArea: 0.#} px²";
            }
            return $"{pixelArea: 0.#} px²";
        }

        /// <summary>
        /// Moves the origin to the smallest endpoint and shifts every segment back by the same
        /// amount, so the shape stays in place on screen while Width and Height become the endpoint
        /// span. Example: _X 10 with EndX from 5 to 25 gives _X 15, points from 0 to 20 and Width
        /// 20.
        /// </summary>
        public void Reposition()
        {
            if (IsFreehand(Shape_Type))
            {
                var minX = PathPoints.Any() ? PathPoints.Min(p => p.EndX) : 0;
                var minY = PathPoints.Any() ? PathPoints.Min(p => p.EndY) : 0;
                _X += minX;
                _Y += minY;
                _Width = PathPoints.Any() ? PathPoints.Max(p => p.EndX - minX) : 0;
                _Height = PathPoints.Any() ? PathPoints.Max(p => p.EndY - minY) : 0;
                PathPoints?.ForEach(p =>
                {
                    p.StartX -= minX;
                    p.StartY -= minY;
                    p.EndX -= minX;
                    p.EndY -= minY;
                });
            }
        }

        /// <summary>
        /// Lists the five types that draw a measurement label; MeasureGrid is not among them.
        /// </summary>
        public static bool IsMeasure(DrawShapeType shapeType)
        {
            return shapeType == DrawShapeType.MeasureEllipse ||
                shapeType == DrawShapeType.MeasureLine ||
                shapeType == DrawShapeType.MeasurePath ||
                shapeType == DrawShapeType.MeasureRectangle ||
                shapeType == DrawShapeType.MeasurePathEnclosed;
        }

        /// <summary>
        /// Chooses the selection style by type. drawHandles only affects box-framed shapes, arrows
        /// and measurement lines always get end handles, and paths never get handles.
        /// </summary>
        public static void DrawSelection(DrawShape shape, Graphics g, float scale, bool drawHandles = true)
        {
            if (shape.Shape_Type == DrawShapeType.Arrow || shape.Shape_Type == DrawShapeType.MeasureLine)
            {
                shape.DrawSelectedArrow(g, scale);
            }
            else if (shape.Shape_Type == DrawShapeType.Path || shape.Shape_Type == DrawShapeType.MeasurePath)
            {
                shape.DrawSelectedPath(g, false, scale);
            }
            else if (shape.Shape_Type == DrawShapeType.PathEnclosed || shape.Shape_Type == DrawShapeType.MeasurePathEnclosed || shape.Shape_Type == DrawShapeType.SelectPath)
            {
                shape.DrawSelectedPath(g, true, scale);
            }
            else if (shape.Shape_Type == DrawShapeType.Ellipse || shape.Shape_Type == DrawShapeType.MeasureEllipse || shape.Shape_Type == DrawShapeType.SelectEllipse)
            {
                shape.DrawSelectionFrame(g, scale, true, drawHandles, true);
            }
            else
            {
                shape.DrawSelectionFrame(g, scale, true, drawHandles, false);
            }
        }

        /// <summary>
        /// Deep-copies through binary serialization with the binder. The clone is a separate object
        /// graph, so its PathPoints list is its own, and its NonSerialized editing state starts at
        /// defaults.
        /// </summary>
        public DrawShape Clone()
        {
            var binary = new BinaryFormatter() { Binder = DrawShapeSerializationBinder.Default };
            using (var stream = new MemoryStream())
            {
                binary.Serialize(stream, this);
                // Serialize leaves the stream at its end, so it must be rewound before reading
                // back.
                stream.Seek(0, SeekOrigin.Begin);
                return (DrawShape)binary.Deserialize(stream);
            }
        }
    }
}
