/*
 * Places a translucent, outlined rectangle on a Canvas that the user can move, resize from any
 * edge or corner, or delete by double-click. Moving the pointer over the rectangle picks a resize
 * direction from its distance to the edges. The next left-button press reads that direction to
 * start either a move or a resize, and mouse capture keeps events coming until release. Every
 * position change rebuilds eight red marker squares and raises RectangeUpdate, as do UpdateSize
 * and Remove, so listeners can re-read GetRectangleDimension.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using SelreTia.Common.Models;
using SelreTia.UI.UserControls;

namespace SelreTia.UI.Models;

public class DragResizableRectangle
{
    private const double ResizeThreshold = 15; // Schwellenwert für Maus-Nähe zum Rand
    private const double HandleSize = 10; // Größe der Gripper

    private readonly Rectangle _rectangle;
    private readonly Canvas _canvas;
    /// <summary>
    /// Last pointer position in canvas coordinates; set on press and advanced after every move step
    /// so Move applies only the delta since the previous event.
    /// </summary>
    private Point _startMousePos;
    private bool _isResizing;
    private bool _isMoving;
    /// <summary>
    /// Chosen while hovering and kept fixed during a resize, because OnMouseMove skips the edge
    /// test while _isResizing is set; None makes a press move the rectangle.
    /// </summary>
    private ResizeDirection _resizeDirection;

    public delegate void RectangeUpdateHandler();

    public event RectangeUpdateHandler RectangeUpdate;
    /// <summary>
    /// Marker squares currently on the canvas; emptied and refilled on each rebuild, so it holds at
    /// most eight.
    /// </summary>
    private readonly List<Rectangle> _resizeHandles = new List<Rectangle>();


    public DragResizableRectangle(Canvas canvas, double x, double y, double width, double height, Color color)
    {
        _canvas = canvas;

        _rectangle = new Rectangle
        {
            Width = width,
            Height = height,
            Fill = new SolidColorBrush(color) { Opacity = 0.4 },
            Stroke = new SolidColorBrush(color),
            StrokeThickness = 2,
            Cursor = Cursors.SizeAll,
            Tag = RectangleType.IgnoreSection,
            ToolTip = new ToolTip { Content = "Doppelklick zum Löschen" }
        };

        Canvas.SetLeft(_rectangle, x);
        Canvas.SetTop(_rectangle, y);

        _canvas.Children.Add(_rectangle);

        _rectangle.MouseEnter += OnMouseEnter;
        _rectangle.MouseLeave += OnMouseLeave;
        _rectangle.MouseLeftButtonDown += OnMouseDown;
        _rectangle.MouseLeftButtonUp += OnMouseUp;
        _rectangle.MouseMove += OnMouseMove;
    }

    private void OnMouseEnter(object sender, MouseEventArgs e)
    {
        ShowHandles();
    }

    private void OnMouseLeave(object sender, MouseEventArgs e)
    {
        HideHandles();
    }

    private void ShowHandles()
    {
        UpdateHandles();
    }

    private void HideHandles()
    {
        foreach (var handle in _resizeHandles)
        {
            _canvas.Children.Remove(handle);
        }
        _resizeHandles.Clear();
    }

    /// <summary>
    /// Removes the old markers and places one 10-unit square centered on each corner and edge
    /// midpoint; for a rectangle at (100, 50) sized 200 by 80 the top-left marker starts at (95,
    /// 45) and the right-edge marker at (295, 85).
    /// </summary>
    private void UpdateHandles()
    {
        HideHandles();

        var left = Canvas.GetLeft(_rectangle);
        var top = Canvas.GetTop(_rectangle);
        var right = left + _rectangle.Width;
        var bottom = top + _rectangle.Height;
        var horizontalCenter = left + _rectangle.Width / 2;
        var verticalCenter = top + _rectangle.Height / 2;

        var handlePositions = new[]
        {
            new Point(left - HandleSize / 2, top - HandleSize / 2), // TopLeft
            new Point(right - HandleSize / 2, top - HandleSize / 2), // TopRight
            new Point(left - HandleSize / 2, bottom - HandleSize / 2), // BottomLeft
            new Point(right - HandleSize / 2, bottom - HandleSize / 2), // BottomRight
            new Point(horizontalCenter - HandleSize / 2, top - HandleSize / 2), // Top
            new Point(horizontalCenter - HandleSize / 2, bottom - HandleSize / 2), // Bottom
            new Point(left - HandleSize / 2, verticalCenter - HandleSize / 2), // Left
            new Point(right - HandleSize / 2, verticalCenter - HandleSize / 2) // Right
        };

        foreach (var pos in handlePositions)
        {
            var handle = new Rectangle
            {
                Width = HandleSize,
                Height = HandleSize,
                Fill = Brushes.Red,
                Stroke = Brushes.Red,
                StrokeThickness = 0.0
            };

            Canvas.SetLeft(handle, pos.X);
            Canvas.SetTop(handle, pos.Y);
            // Index 0 puts the markers first in the child list, so with equal ZIndex they render
            // beneath the rectangle and the other children.
            _canvas.Children.Insert(0, handle);
            _resizeHandles.Add(handle);
        }
        
        // Raised on every rebuild, which includes merely hovering into the rectangle, not only
        // actual size or position changes.
        RectangeUpdate?.Invoke();
    }

    private void OnMouseMove(object sender, MouseEventArgs e)
    {
        // Classifies the pointer against the edges with a 15-unit tolerance, corners first; for a
        // 200-wide rectangle at left 100, a pointer at X 110 away from top and bottom gives Left,
        // and at X 200 gives None with the move cursor.
        var mousePos = e.GetPosition(_canvas);
        var left = Canvas.GetLeft(_rectangle);
        var top = Canvas.GetTop(_rectangle);
        var right = left + _rectangle.Width;
        var bottom = top + _rectangle.Height;

        // Cursor ändern basierend auf Position zum Rand
        if (_isResizing)
        {
            Resize(mousePos);
            return;
        }
        else if (Math.Abs(mousePos.X - left) <= ResizeThreshold && Math.Abs(mousePos.Y - top) <= ResizeThreshold)
        {
            SetCursorAndDirection(Cursors.SizeNWSE, ResizeDirection.TopLeft);
        }
        else if (Math.Abs(mousePos.X - right) <= ResizeThreshold && Math.Abs(mousePos.Y - top) <= ResizeThreshold)
        {
            SetCursorAndDirection(Cursors.SizeNESW, ResizeDirection.TopRight);
        }
        else if (Math.Abs(mousePos.X - left) <= ResizeThreshold && Math.Abs(mousePos.Y - bottom) <= ResizeThreshold)
        {
            SetCursorAndDirection(Cursors.SizeNESW, ResizeDirection.BottomLeft);
        }
        else if (Math.Abs(mousePos.X - right) <= ResizeThreshold && Math.Abs(mousePos.Y - bottom) <= ResizeThreshold)
        {
            SetCursorAndDirection(Cursors.SizeNWSE, ResizeDirection.BottomRight);
        }
        else if (Math.Abs(mousePos.X - left) <= ResizeThreshold)
        {
            SetCursorAndDirection(Cursors.SizeWE, ResizeDirection.Left);
        }
        else if (Math.Abs(mousePos.X - right) <= ResizeThreshold)
        {
            SetCursorAndDirection(Cursors.SizeWE, ResizeDirection.Right);
        }
        else if (Math.Abs(mousePos.Y - top) <= ResizeThreshold)
        {
            SetCursorAndDirection(Cursors.SizeNS, ResizeDirection.Top);
        }
        else if (Math.Abs(mousePos.Y - bottom) <= ResizeThreshold)
        {
            SetCursorAndDirection(Cursors.SizeNS, ResizeDirection.Bottom);
        }
        else
        {
            SetCursorAndDirection(Cursors.SizeAll, ResizeDirection.None);
        }

        if (_isResizing && e.LeftButton == MouseButtonState.Pressed)
        {
            Resize(mousePos);
            return;
        }

        if (_isMoving && e.LeftButton == MouseButtonState.Pressed)
        {
            Move(mousePos);
        }
    }

    /// <summary>
    /// A single press uses the direction picked by the last hover move to choose between moving and
    /// resizing.
    /// </summary>
    private void OnMouseDown(object sender, MouseButtonEventArgs e)
    {
        if (e.ClickCount == 2)
        {
            Remove();
            e.Handled = false;
            return;
        }

        _startMousePos = e.GetPosition(_canvas);
        _isMoving = _resizeDirection == ResizeDirection.None;
        _isResizing = !_isMoving;
        // Capturing the pointer keeps MouseMove and MouseLeftButtonUp arriving at the rectangle
        // when a fast drag leaves its bounds; OnMouseUp releases it.
        Mouse.Capture(_rectangle);
    }

    private void OnMouseUp(object sender, MouseButtonEventArgs e)
    {
        _isMoving = false;
        _isResizing = false;
        _resizeDirection = ResizeDirection.None;
        Mouse.Capture(null);
    }

    /// <summary>
    /// A press at (50, 40) followed by a move to (60, 35) shifts the rectangle 10 right and 5 up,
    /// and the next step is measured from (60, 35).
    /// </summary>
    private void Move(Point mousePos)
    {
        var offsetX = mousePos.X - _startMousePos.X;
        var offsetY = mousePos.Y - _startMousePos.Y;

        Canvas.SetLeft(_rectangle, Canvas.GetLeft(_rectangle) + offsetX);
        Canvas.SetTop(_rectangle, Canvas.GetTop(_rectangle) + offsetY);

        _startMousePos = mousePos;
        UpdateHandles();
    }

    /// <summary>
    /// Only the sides named by the direction follow the pointer while the others stay put; width
    /// and height are then clamped to at least 10, so with left 100 and a Right drag to X 105 the
    /// width becomes 10, not 5.
    /// </summary>
    private void Resize(Point mousePos)
    {
        var left = Canvas.GetLeft(_rectangle);
        var top = Canvas.GetTop(_rectangle);
        var right = left + _rectangle.Width;
        var bottom = top + _rectangle.Height;

        switch (_resizeDirection)
        {
            case ResizeDirection.TopLeft:
                left = mousePos.X;
                top = mousePos.Y;
                break;
            case ResizeDirection.TopRight:
                right = mousePos.X;
                top = mousePos.Y;
                break;
            case ResizeDirection.BottomLeft:
                left = mousePos.X;
                bottom = mousePos.Y;
                break;
            case ResizeDirection.BottomRight:
                right = mousePos.X;
                bottom = mousePos.Y;
                break;

            case ResizeDirection.Left:
                left = mousePos.X;
                break;
            case ResizeDirection.Right:
                right = mousePos.X;
                break;
            case ResizeDirection.Top:
                top = mousePos.Y;
                break;
            case ResizeDirection.Bottom:
                bottom = mousePos.Y;
                break;
        }

        _rectangle.Width = Math.Max(HandleSize, right - left);
        _rectangle.Height = Math.Max(HandleSize, bottom - top);
        Canvas.SetLeft(_rectangle, left);
        Canvas.SetTop(_rectangle, top);
        
        UpdateHandles();
    }

    /// <summary>
    /// Top-left corner as X1/Y1 and bottom-right as X2/Y2 in canvas coordinates, from the attached
    /// position plus the current size.
    /// </summary>
    public RectangleDimension GetRectangleDimension
    {
        get
        {
            var left = Canvas.GetLeft(_rectangle);
            var top = Canvas.GetTop(_rectangle);
            var right = left + _rectangle.Width;
            var bottom = top + _rectangle.Height;


            return new RectangleDimension()
            {
                X1 = left,
                Y1 = top,
                X2 = right,
                Y2 = bottom
            };
        }
    }

    private void SetCursorAndDirection(Cursor cursor, ResizeDirection direction)
    {
        _rectangle.Cursor = cursor;
        _resizeDirection = direction;
    }

    /// <summary>
    /// A width or height below 10 rejects the whole call, matching the minimum Resize keeps; the
    /// markers are not rebuilt here, only listeners are notified.
    /// </summary>
    public void UpdateSize(double x, double y, double width, double height)
    {
        if (width < HandleSize || height < HandleSize)
            return;

        _rectangle.Width = width;
        _rectangle.Height = height;
        Canvas.SetLeft(_rectangle, x);
        Canvas.SetTop(_rectangle, y);
        
        RectangeUpdate?.Invoke();
    }

    /// <summary>
    /// Takes the markers and the rectangle off the canvas and notifies listeners.
    /// </summary>
    public void Remove()
    {
        HideHandles();
        _canvas.Children.Remove(_rectangle);
        
        RectangeUpdate?.Invoke();
    }

    enum ResizeDirection
    {
        None,
        TopLeft,
        TopRight,
        BottomLeft,
        BottomRight,
        Left,
        Right,
        Top,
        Bottom
    }
}
