/*
 * Opens the image named on the command line, turns it upright from its EXIF orientation and shows
 * it in a ZoomPanel with the shapes saved in its annotations side file. All shapes live in a
 * ShapeListUndoStack, and painting, mouse drawing and saving all work on its Current list. A
 * left-button press starts a measure line, moves stretch it and the release finishes it, so _line
 * is non-null only between press and release. Ctrl+Z, Ctrl+Y, Ctrl+S and F2 undo, redo, save and
 * open the settings dialog. Main needs one argument, then sets up logging and WmiExtensions before
 * building the form.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using CommonResource.Forms;
using CommonResource.Utils;

namespace CommonResource.Example
{
    /// <summary>
    /// Shows an image with its saved annotations, and draws measure lines over it.
    /// </summary>
    public class ExampleForm : Form
    {
        private readonly ZoomPanel _zoomPanel = new ZoomPanel { Dock = DockStyle.Fill };
        private readonly RenlaDexConfiguration _config = new RenlaDexConfiguration();
        private readonly ToolConfiguration _tools = new ToolConfiguration();
        private readonly string _path;
        private readonly Bitmap _image;
        private readonly double _pixelsPerMeter;
        private readonly ShapeListUndoStack _undoStack;
        private DrawShape _line;

        public ExampleForm(string path)
        {
            _path = path;
            // AutoRotate applies the EXIF orientation in place; the BitmapExtensions tests show an
            // orientation-6 image turning from 40×20 to 20×40.
            _image = (Bitmap)Image.FromFile(path).AutoRotate();
            // The image's resolution gives its scale: dots per inch over 0.0254 m.
            _pixelsPerMeter = _image.HorizontalResolution / 0.0254;
            // Both Load calls need Paths.CfgPath to exist, which is why Main runs
            // WmiExtensions.Initialize before constructing the form.
            _config.Load();
            _tools.Load();
            // The crop info describes no crop: the same bitmap serves both roles, and the
            // rectangle spans its full size.
            var shapes = new ShapeList { CropInfo = new CropInfo(_image, _image, new Rectangle(Point.Empty, _image.Size)) };
            // The annotations side file is the image path with ".pcam4" appended, as
            // FileExtensionsTests shows.
            shapes.AddRange(ShapeList.Load(path.AnnotationsPath()));
            _undoStack = new ShapeListUndoStack(shapes);

            Text = path;
            ClientSize = new Size(1000, 700);
            KeyPreview = true;
            Controls.Add(_zoomPanel);
            // The view is fitted on Shown, once the form has its final client size.
            Shown += (s, e) => _zoomPanel.Reset(_image.Size);
            _zoomPanel.ContentPaint += OnContentPaint;
            // Zoom is multiplied by 1.25 per wheel step up and 0.8 per step down; since 1.25 × 0.8
            // = 1, one step each way restores the zoom.
            _zoomPanel.MouseWheel += (s, e) => _zoomPanel.SetZoom(_zoomPanel.Zoom * (e.Delta > 0 ? 1.25f : 0.8f), true);
            _zoomPanel.ContentMouseDown += OnContentMouseDown;
            _zoomPanel.ContentMouseMove += OnContentMouseMove;
            _zoomPanel.ContentMouseUp += OnContentMouseUp;
        }

        private void OnContentPaint(object sender, ContentPaintEventArgs e)
        {
            e.Graphics.Clear(BackColor);
            e.Graphics.DrawImage(_image, e.DstRect);
            // After the image fills DstRect, the origin moves to DstRect and is scaled by Zoom, so
            // shapes draw in image pixels; at Zoom 2 with DstRect at (10,20), image point (100,50)
            // lands on (210,120).
            e.Graphics.TranslateTransform(e.DstRect.X, e.DstRect.Y);
            e.Graphics.ScaleTransform(e.Zoom, e.Zoom);
            foreach (var shape in _undoStack.Current)
                shape.Draw(e.Graphics, _pixelsPerMeter);
        }

        private void OnContentMouseDown(object sender, ContentMouseEventArgs e)
        {
            if (e.Button != MouseButtons.Left)
                return;
            // The content point is already in image coordinates and is truncated to int; the line
            // starts with zero size and takes its pen and units from the tool settings.
            _line = new DrawShape((int)e.Point.X, (int)e.Point.Y, DrawShapeType.MeasureLine)
            {
                Pen_Color = _tools.Color,
                Pen_Width = _tools.PenWidth,
                UnitOfMeas = _tools.Units,
                isDrawing = true
            };
            // The line joins Current at once so it paints while it is dragged, but no undo point
            // is recorded until the release.
            _undoStack.Current.Add(_line);
        }

        private void OnContentMouseMove(object sender, ContentMouseEventArgs e)
        {
            if (_line == null)
                return;
            // Width and Height are end minus start, so dragging left or up makes them negative.
            _line.Width = (int)e.Point.X - _line.X;
            _line.Height = (int)e.Point.Y - _line.Y;
            _zoomPanel.SetZoom(_zoomPanel.Zoom, false);
        }

        private void OnContentMouseUp(object sender, ContentMouseEventArgs e)
        {
            if (_line == null)
                return;
            _line.isDrawing = false;
            _line = null;
            // The undo point is taken only after the line is finished, so it holds the line at its
            // final size.
            _undoStack.AddUndoPoint();
            _zoomPanel.SetZoom(_zoomPanel.Zoom, false);
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            // KeyPreview lets the form see keys before the panel. KeyData is compared exactly, so
            // extra modifiers such as Shift do not match.
            if (e.KeyData == (Keys.Control | Keys.Z))
                _undoStack.Undo();
            else if (e.KeyData == (Keys.Control | Keys.Y))
                _undoStack.Redo();
            else if (e.KeyData == (Keys.Control | Keys.S))
                _undoStack.Current.Save(_path.AnnotationsPath(), null);
            else if (e.KeyData == Keys.F2)
                new FormConfig(_config).ShowDialog(this);
            // SetZoom runs with the unchanged zoom after every key, including keys none of the
            // branches handle.
            _zoomPanel.SetZoom(_zoomPanel.Zoom, false);
            base.OnKeyDown(e);
        }

        [STAThread]
        public static void Main(string[] args)
        {
            // With no image path, the usage line goes to stderr and the method returns before
            // logging or any window is set up.
            if (args.Length == 0)
            {
                Console.Error.WriteLine("Usage: CommonResource.Example.exe IMAGE");
                return;
            }
            LogUtils.ConfigureLogger("Example");
            // Initialize creates Paths.CfgPath, which the form's configuration loads depend on.
            WmiExtensions.Initialize();
            Application.EnableVisualStyles();
            Application.Run(new ExampleForm(args[0]));
        }
    }
}
