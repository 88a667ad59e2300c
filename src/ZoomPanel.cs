/*
 * Scrollable, zoomable viewport. The host draws content of ContentSize logical pixels at scale
 * Zoom in its ContentPaint handler, onto an inner panel sitting beside two scroll bars in a 2×2
 * table. Scroll bar values are in zoomed pixels. HScrollPercent and VScrollPercent keep the
 * position as a fraction, so resizing and re-zooming can restore it. Dragging with the right
 * button pans; other mouse events are re-raised with positions mapped to content coordinates
 * through PointToContent, together with the last paint arguments. Reset must supply a content size
 * first, because UpdateScrollBars does nothing while ContentSize is empty.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace CommonResource
{
    public class ZoomPanel : Control
    {
        private readonly VScrollBar _vScrollBar;
        private readonly HScrollBar _hScrollBar;
        
        /// <summary>
        /// The drawing surface: its size, paint and mouse events drive all of the logic below.
        /// </summary>
        private readonly OwnerDrawnPanel _content;

        public event ContentPaintEventHandler ContentPaint;
        public event ContentMouseEventHandler ContentMouseMove;
        public event ContentMouseEventHandler ContentMouseDown;
        public event ContentMouseEventHandler ContentMouseUp;
        public event ContentMouseEventHandler ContentMouseWheel;

        public Size ContentSize { get; private set; }
        /// <summary>
        /// Fraction of the scrollable range, from 0 to 1. The default 0.5 centres the view.
        /// </summary>
        public float VScrollPercent { get; private set; } = 0.5f;
        public float HScrollPercent { get; private set; } = 0.5f;
        public float Zoom { get; private set; } = 1;
        public float MaxZoom { get; private set; } = 1000;
        public float MinZoom { get; private set; } = 0.001f;

        public ZoomPanel()
        {
            var table = new TableLayoutPanel
            {
                Dock = DockStyle.Fill,
                RowCount = 2,
                ColumnCount = 2,
                ColumnStyles =
                    {
                        new ColumnStyle(SizeType.Percent, 100),
                        new ColumnStyle(SizeType.AutoSize)
                    },
                RowStyles =
                    {
                        new RowStyle(SizeType.Percent, 100),
                        new RowStyle(SizeType.AutoSize)
                    }
            };
            table.Controls.Add(_vScrollBar = new VScrollBar() { Visible = true, Dock = DockStyle.Right, Margin = Padding.Empty });
            table.Controls.Add(_hScrollBar = new HScrollBar() { Visible = true, Dock = DockStyle.Bottom, Margin = Padding.Empty });
            table.Controls.Add(_content = new OwnerDrawnPanel { Dock = DockStyle.Fill, Margin = Padding.Empty });
            // Spacer in the bottom-right cell, sized to the bar thicknesses, so that the two bars
            // meet at a square corner.
            table.Controls.Add(new Panel() { Padding = Padding.Empty, Width = _vScrollBar.Width, Height = _hScrollBar.Height }, 1, 1);

            table.SetColumn(_content, 0);
            table.SetRow(_content, 0);
            table.SetColumn(_vScrollBar, 1);
            table.SetRow(_vScrollBar, 0);
            table.SetColumn(_hScrollBar, 0);
            table.SetRow(_hScrollBar, 1);

            Controls.Add(table);

            _content.SizeChanged += OnContentSizeChanged;
            _content.Paint += OnContentPaint;
            _content.MouseMove += OnContentMouseMove;
            _content.MouseDown += OnContentMouseDown;
            _content.MouseUp += OnContentMouseUp;
            _content.MouseWheel += OnContentMouseWheel;
            _vScrollBar.ValueChanged += OnVScrollBarValueChanged;
            _hScrollBar.ValueChanged += OnHScrollBarValueChanged;
        }

        /// <summary>
        /// Re-derives the bar ranges from the stored fractions, so the view keeps its relative
        /// position while the panel resizes.
        /// </summary>
        private void OnContentSizeChanged(object sender, EventArgs e)
        {
            UpdateScrollBars();
            _content.Invalidate();
        }

        /// <summary>
        /// Fit-to-window reset. For an 800×600 client and 4000×3000 content: zoom = 0.2. minZoom =
        /// min(0.2, max(0.01, 0.025)) = 0.025, which lets the larger side shrink to 100 px. maxZoom
        /// = max(0.2, min(50, 8)) = 8, which caps the larger side at 32000 px. The fit zoom always
        /// lies inside [minZoom, maxZoom].
        /// </summary>
        public void Reset(Size contentSize)
        {
            var zoom = Math.Min((float)this.ClientRectangle.Width / contentSize.Width, (float)this.ClientRectangle.Height / contentSize.Height);
            var minZoom = Math.Min(zoom, Math.Max(0.01f, Math.Min(100.0f / contentSize.Width, 100.0f / contentSize.Height)));
            var maxZoom = Math.Max(zoom, Math.Min(50f, Math.Min(32000.0f / contentSize.Width, 32000.0f / contentSize.Height)));
            Reset(contentSize, zoom, minZoom, maxZoom);
        }

        /// <summary>
        /// Also recentres both axes. Refresh then repaints synchronously rather than just
        /// invalidating.
        /// </summary>
        public void Reset(Size contentSize, float zoom, float minZoom, float maxZoom)
        {
            HScrollPercent = 0.5f;
            VScrollPercent = 0.5f;

            Zoom = zoom;
            MinZoom = minZoom;
            MaxZoom = maxZoom;
            ContentSize = contentSize;

            this.UpdateScrollBars();
            this.Refresh();
        }

        /// <summary>
        /// While panning, _dragStart is the screen point of the right-button press and
        /// _scrollDragStart the scroll values at that moment.
        /// </summary>
        private bool _isDragging;
        private Point _dragStart;
        private Point _scrollDragStart;

        private void OnContentMouseUp(object sender, MouseEventArgs e)
        {
            var pos = this.PointToScreen(new Point(e.X, e.Y));
            if (_isDragging)
            {
                _isDragging = false;
                // A release 10 px or more from the press counts as a pan and is not forwarded. A
                // shorter right click reaches handlers only as ContentMouseUp, because the
                // right-button press is never forwarded.
                if (GeometryHelper.DistanceToPoint(pos, _dragStart.X, _dragStart.Y) >= 10)
                    return;
            }
            ContentMouseUp?.Invoke(this, new ContentMouseEventArgs(e.Button, e.Clicks, PointToContent(pos), e.Delta, _paintArgs));
        }

        private void OnContentMouseDown(object sender, MouseEventArgs e)
        {
            var pos = this.PointToScreen(new Point(e.X, e.Y));
            if (e.Button == MouseButtons.Right)
            {
                _isDragging = true;
                _dragStart = pos;
                _scrollDragStart = new Point(_hScrollBar.Value, _vScrollBar.Value);
                return;
            }

            ContentMouseDown?.Invoke(this, new ContentMouseEventArgs(e.Button, e.Clicks, PointToContent(pos), e.Delta, _paintArgs));
        }

        private void OnContentMouseMove(object sender, MouseEventArgs e)
        {
            var pos = this.PointToScreen(new Point(e.X, e.Y));

            if (_isDragging)
            {
                // The content follows the cursor: moving it 30 px right lowers Value by 30. The
                // clamp Maximum − LargeChange + 1 is the largest value the bar's own UI can reach.
                if (_hScrollBar.Visible)
                    _hScrollBar.Value = Math.Min(_hScrollBar.Maximum - _hScrollBar.LargeChange + 1, Math.Max(0, _scrollDragStart.X - pos.X + _dragStart.X));

                if (_vScrollBar.Visible)
                    _vScrollBar.Value = Math.Min(_vScrollBar.Maximum - _vScrollBar.LargeChange + 1, Math.Max(0, _scrollDragStart.Y - pos.Y + _dragStart.Y));
                return;
            }
            ContentMouseMove?.Invoke(this, new ContentMouseEventArgs(e.Button, e.Clicks, PointToContent(pos), e.Delta, _paintArgs));
        }

        private void OnContentMouseWheel(object sender, MouseEventArgs e)
        {
            var pos = this.PointToScreen(new Point(e.X, e.Y));
            ContentMouseWheel?.Invoke(this, new ContentMouseEventArgs(e.Button, e.Clicks, PointToContent(pos), e.Delta, _paintArgs));
        }

        /// <summary>
        /// Set while UpdateScrollBars writes bar properties, so the ValueChanged handlers do not
        /// overwrite the stored fractions with intermediate values.
        /// </summary>
        private volatile bool _isUpdatingScrollBars;

        private void OnHScrollBarValueChanged(object sender, EventArgs e)
        {
            if (_hScrollBar.Visible && !_isUpdatingScrollBars)
            {
                // For example, with Maximum 2000 and LargeChange 800, a Value of 600 gives
                // 600/1200 = 0.5. The result is clamped to [0, 1].
                HScrollPercent = Math.Min(1, Math.Max(0, (float)_hScrollBar.Value / (_hScrollBar.Maximum - _hScrollBar.LargeChange)));
                _content.Invalidate();
            }
        }

        private void OnVScrollBarValueChanged(object sender, EventArgs e)
        {
            if (_vScrollBar.Visible && !_isUpdatingScrollBars)
            {
                VScrollPercent = Math.Min(1, Math.Max(0, (float)_vScrollBar.Value / (_vScrollBar.Maximum - _vScrollBar.LargeChange)));
                _content.Invalidate();
            }
        }

        /// <summary>
        /// Arguments of the latest paint, attached to every forwarded mouse event. This stays null
        /// until a paint runs with a ContentPaint handler.
        /// </summary>
        private ContentPaintEventArgs _paintArgs;

        private void OnContentPaint(object sender, PaintEventArgs e)
        {
            // Without a handler the panel is only cleared to white.
            if (ContentPaint == null)
            {
                e.Graphics.Clear(Color.White);
                return;
            }

            // SrcRectF is the visible part in content units, or the whole extent on an axis with
            // no bar. DstRectF is where that part lands on the panel. DstRect places the whole
            // zoomed content shifted by −Value, or centred. For example, content width 1000, zoom
            // 0.5 and panel width 800 with no bar give x = (800 − 500)/2 = 150 and width 500.
            var args = _paintArgs = new ContentPaintEventArgs
            {
                Graphics = e.Graphics,
                Zoom = this.Zoom,
                ContentSize = ContentSize,
                SrcRectF = new RectangleF(
                        _hScrollBar.Visible ? _hScrollBar.Value / Zoom : 0,
                        _vScrollBar.Visible ? _vScrollBar.Value / Zoom : 0,
                        _hScrollBar.Visible ? _hScrollBar.LargeChange / Zoom : ContentSize.Width,
                        _vScrollBar.Visible ? _vScrollBar.LargeChange / Zoom : ContentSize.Height),
                DstRectF = new RectangleF(
                        _hScrollBar.Visible ? 0 : (_content.Width - ContentSize.Width * Zoom) / 2,
                        _vScrollBar.Visible ? 0 : (_content.Height - ContentSize.Height * Zoom) / 2,
                        _hScrollBar.Visible ? _hScrollBar.LargeChange : ContentSize.Width * Zoom,
                        _vScrollBar.Visible ? _vScrollBar.LargeChange : ContentSize.Height * Zoom),
                DstRect = new Rectangle(
                        (int)Math.Round(_hScrollBar.Visible ? -_hScrollBar.Value : ((_content.Width - ContentSize.Width * Zoom) / 2)),
                        (int)Math.Round(_vScrollBar.Visible ? -_vScrollBar.Value : ((_content.Height - ContentSize.Height * Zoom) / 2)),
                        (int)Math.Round(ContentSize.Width * Zoom),
                        (int)Math.Round(ContentSize.Height * Zoom)),
                ClipRect = _content.ClientRectangle
            };

            ContentPaint(this, args);
        }

        /// <summary>
        /// setValue false recomputes ranges but leaves Value alone; SetZoom uses this to place the
        /// value itself.
        /// </summary>
        private void UpdateScrollBars(bool setValue = true)
        {
            if (ContentSize.IsEmpty)
                return;

            _isUpdatingScrollBars = true;
            try
            {

                var rc = ClientRectangle;
                if (rc.IsEmpty)
                    return;

                // allowHScroll is true when the zoomed content is taller than the client and
                // allowVScroll when it is wider. Each bar below is shown when its axis overflows,
                // or when the other bar's thickness makes it overflow. For example, with an
                // 800×600 client and 790×1000 zoomed content, the vertical bar shows (taller). The
                // horizontal bar then shows too if the vertical bar is wider than 10 px, since 790
                // plus its width exceeds 800.
                var allowHScroll = rc.Height < Math.Round(ContentSize.Height * Zoom);
                var allowVScroll = rc.Width < Math.Round(ContentSize.Width * Zoom);

                var vScroll = allowVScroll ? (rc.Height < ((ContentSize.Height * Zoom) + _hScrollBar.Height)) : allowHScroll;
                var hScroll = allowHScroll ? (rc.Width < ((ContentSize.Width * Zoom) + _vScrollBar.Width)) : allowVScroll;

                _hScrollBar.Visible = hScroll;
                _vScrollBar.Visible = vScroll;

                // The viewport is what remains after the visible bars' thickness is removed.
                if (vScroll)
                    rc.Width -= _vScrollBar.Width;
                if (hScroll)
                    rc.Height -= _hScrollBar.Height;

                if (hScroll)
                {
                    // Maximum is the full zoomed extent and LargeChange the viewport width. Value
                    // is restored from the stored fraction of the scrollable span.
                    _hScrollBar.Maximum = (int)Math.Ceiling(ContentSize.Width * Zoom);
                    _hScrollBar.LargeChange = rc.Width;
                    // One arrow step is a twentieth of the viewport, but never less than 10 px.
                    _hScrollBar.SmallChange = Math.Max(10, _hScrollBar.LargeChange / 20);
                    if (setValue)
                        _hScrollBar.Value = (int)Math.Min(_hScrollBar.Maximum, Math.Max(0, Math.Round((_hScrollBar.Maximum - _hScrollBar.LargeChange) * HScrollPercent)));
                }

                if (vScroll)
                {
                    _vScrollBar.Maximum = (int)Math.Ceiling(ContentSize.Height * Zoom);
                    _vScrollBar.LargeChange = rc.Height;
                    _vScrollBar.SmallChange = Math.Max(10, _vScrollBar.LargeChange / 20);
                    if (setValue)
                        _vScrollBar.Value = (int)Math.Min(_vScrollBar.Maximum, Math.Max(0, Math.Round((_vScrollBar.Maximum - _vScrollBar.LargeChange) * VScrollPercent)));
                }
            }
            catch
            {

            }
            finally
            {
                // Cleared on every path, including the early return for an empty client area and
                // any swallowed exception.
                _isUpdatingScrollBars = false;
            }
        }

        /// <summary>
        /// Clamps the zoom to [MinZoom, MaxZoom]. With relativeToCursor, the content point under
        /// the cursor stays put. For example, a cursor at panel x 100 over content x 400 at new
        /// zoom 2 gives Value 800 − 100 = 700. The ValueChanged handlers are detached during this,
        /// so the fractions are set directly from the new values. On an axis without a bar, the
        /// content is centred instead.
        /// </summary>
        public void SetZoom(float newZoom, bool relativeToCursor)
        {
            newZoom = Math.Min(MaxZoom, Math.Max(MinZoom, newZoom));

            if (relativeToCursor)
            {
                // Both the content point and the panel point are taken before Zoom changes, so
                // they refer to the old mapping.
                var pos = this.PointToContent(Cursor.Position);
                var posClient = _content.PointToClient(Cursor.Position);
                Zoom = newZoom;
                UpdateScrollBars(false); //if scrollbars are visible, then client area is changed, try updating it
                if (_hScrollBar.Visible)
                {
                    _hScrollBar.ValueChanged -= OnHScrollBarValueChanged;
                    var newVal = pos.X * Zoom - posClient.X;
                    var max = _hScrollBar.Maximum - _hScrollBar.LargeChange;
                    _hScrollBar.Value = Math.Min(max, Math.Max(0, (int)Math.Round(newVal)));
                    HScrollPercent = Math.Min(1, Math.Max(0, (float)_hScrollBar.Value / max));
                    _hScrollBar.ValueChanged += OnHScrollBarValueChanged;
                }

                if (_vScrollBar.Visible)
                {
                    _vScrollBar.ValueChanged -= OnVScrollBarValueChanged;
                    var newVal = pos.Y * Zoom - posClient.Y;
                    var max = _vScrollBar.Maximum - _vScrollBar.LargeChange;
                    _vScrollBar.Value = Math.Min(max, Math.Max(0, (int)Math.Round(newVal)));
                    VScrollPercent = Math.Min(1, Math.Max(0, (float)_vScrollBar.Value / max));
                    _vScrollBar.ValueChanged += OnVScrollBarValueChanged;

                }
            }
            else
            {
                // Without a cursor anchor, the stored fractions keep the same relative scroll
                // position at the new zoom.
                Zoom = newZoom;
                UpdateScrollBars();
            }
            _content.Invalidate();
        }

        /// <summary>
        /// Inverse of the paint mapping. A scrolled axis gives (client + Value)/Zoom; a centred
        /// axis first subtracts the centring offset. For example, panel 800, content 1000 and zoom
        /// 0.5 give offset 150, so panel x 400 maps to (400 − 150)/0.5 = 500.
        /// </summary>
        public PointF PointToContent(Point screenPoint)
        {
            var clientPoint = this._content.PointToClient(screenPoint);
            return new PointF
            (
                x: _hScrollBar.Visible
                    ? (clientPoint.X + _hScrollBar.Value) / Zoom
                    : (clientPoint.X - (_content.Width - ContentSize.Width * Zoom) / 2) / Zoom,
                y: _vScrollBar.Visible
                    ? (clientPoint.Y + _vScrollBar.Value) / Zoom
                    : (clientPoint.Y - (_content.Height - ContentSize.Height * Zoom) / 2) / Zoom
            );
        }

        /// <summary>
        /// Maps the top-left and bottom-right screen corners separately, so the size follows the
        /// zoom: a 100 px wide rectangle at zoom 2 becomes 50 content units wide.
        /// </summary>
        public RectangleF RectangleToContent(Rectangle screenRect)
        {
            var p1 = PointToContent(screenRect.Location);
            var p2 = PointToContent(new Point(screenRect.Right, screenRect.Bottom));
            return new RectangleF(p1.X, p1.Y, p2.X - p1.X, p2.Y - p1.Y);
        }


    }
}
