// Stand-in for LiveChartsCore.SkiaSharpView.WPF (not served): Chart, CartesianChart and PieChart as WPF elements that draw LiveChartsCore's in-memory SkiaSharp charts.
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using LiveChartsCore.Drawing;
using LiveChartsCore.Kernel.Sketches;
using LiveChartsCore.Measure;
using LiveChartsCore.Motion;
using LiveChartsCore.SkiaSharpView.SKCharts;
using SkiaSharp;

namespace LiveChartsCore.SkiaSharpView.WPF;

public abstract class Chart : FrameworkElement
{
    public static readonly DependencyProperty LegendPositionProperty = Register<Chart, LegendPosition>(nameof(LegendPosition), (chart, value) =>
        ((IChartView)chart._chart).LegendPosition = value);

    private readonly InMemorySkiaSharpChart _chart;
    private WriteableBitmap? _bitmap;
    private bool _drawing;

    protected Chart(InMemorySkiaSharpChart chart)
    {
        _chart = chart;
        // The in-memory chart measures only while it draws; an Invalidate from outside (as after a
        // dialog opens) asks for a new frame.
        _chart.CoreCanvas.Invalidated += _ =>
        {
            if (!_drawing) Dispatcher.InvokeAsync(InvalidateVisual);
        };
    }

    public CoreMotionCanvas CoreCanvas => _chart.CoreCanvas;

    public LegendPosition LegendPosition
    {
        get => (LegendPosition)GetValue(LegendPositionProperty);
        set => SetValue(LegendPositionProperty, value);
    }

    protected static DependencyProperty Register<TChart, TValue>(string name, Action<TChart, TValue?> apply) where TChart : Chart =>
        DependencyProperty.Register(name, typeof(TValue), typeof(TChart), new PropertyMetadata(default(TValue), (d, e) =>
        {
            apply((TChart)d, (TValue?)e.NewValue);
            ((Chart)d).InvalidateVisual();
        }));

    protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
    {
        base.OnRenderSizeChanged(sizeInfo);
        InvalidateVisual();
    }

    protected override void OnRender(System.Windows.Media.DrawingContext drawingContext)
    {
        var width = (int)ActualWidth;
        var height = (int)ActualHeight;
        if (width <= 0 || height <= 0) return;

        _chart.Width = width;
        _chart.Height = height;
        _drawing = true;
        try
        {
            using var image = _chart.GetImage();
            if (_bitmap == null || _bitmap.PixelWidth != width || _bitmap.PixelHeight != height)
                _bitmap = new WriteableBitmap(width, height, 96, 96, PixelFormats.Pbgra32, null);
            _bitmap.Lock();
            image.ReadPixels(new SKImageInfo(width, height, SKColorType.Bgra8888, SKAlphaType.Premul),
                _bitmap.BackBuffer, _bitmap.BackBufferStride, 0, 0);
            _bitmap.AddDirtyRect(new Int32Rect(0, 0, width, height));
            _bitmap.Unlock();
        }
        finally
        {
            _drawing = false;
        }
        drawingContext.DrawImage(_bitmap, new Rect(0, 0, width, height));
    }

    // A click hands the points under the pointer to their series, which raise DataPointerDown.
    protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
    {
        // Only a left click is handled here, so this stub shows no tooltips or hover highlights
        // and has no zooming or panning, all of which the library's charts offer.
        base.OnMouseLeftButtonDown(e);
        // Unlike the library, whose Chart is a UserControl hosting a SkiaSharp drawing surface,
        // this stub is a bare FrameworkElement. On each render it copies a fresh in-memory chart
        // image into a WriteableBitmap.
        var view = (IChartView)_chart;
        var position = e.GetPosition(this);
        var points = view.GetPointsAt(new LvcPointD(position.X, position.Y), FindingStrategy.Automatic, FindPointFor.PointerDownEvent);
        foreach (var group in points.GroupBy(point => point.Context.Series).ToList())
            group.Key.OnDataPointerDown(view, group, new LvcPoint((float)position.X, (float)position.Y));
    }
}

public class CartesianChart : Chart
{
    public static readonly DependencyProperty SeriesProperty = Register<CartesianChart, IEnumerable<ISeries>>(nameof(Series), (chart, value) =>
        chart._chart.Series = value ?? []);
    public static readonly DependencyProperty XAxesProperty = Register<CartesianChart, IEnumerable<ICartesianAxis>>(nameof(XAxes), (chart, value) =>
        chart._chart.XAxes = value ?? [new Axis()]);
    public static readonly DependencyProperty YAxesProperty = Register<CartesianChart, IEnumerable<ICartesianAxis>>(nameof(YAxes), (chart, value) =>
        chart._chart.YAxes = value ?? [new Axis()]);

    private readonly SKCartesianChart _chart;

    public CartesianChart() : this(new SKCartesianChart()) { }

    private CartesianChart(SKCartesianChart chart) : base(chart) => _chart = chart;

    public IEnumerable<ISeries>? Series
    {
        get => (IEnumerable<ISeries>?)GetValue(SeriesProperty);
        set => SetValue(SeriesProperty, value);
    }

    public IEnumerable<ICartesianAxis>? XAxes
    {
        get => (IEnumerable<ICartesianAxis>?)GetValue(XAxesProperty);
        set => SetValue(XAxesProperty, value);
    }

    public IEnumerable<ICartesianAxis>? YAxes
    {
        get => (IEnumerable<ICartesianAxis>?)GetValue(YAxesProperty);
        set => SetValue(YAxesProperty, value);
    }
}

public class PieChart : Chart
{
    public static readonly DependencyProperty SeriesProperty = Register<PieChart, IEnumerable<ISeries>>(nameof(Series), (chart, value) =>
        chart._chart.Series = value ?? []);

    private readonly SKPieChart _chart;

    public PieChart() : this(new SKPieChart()) { }

    private PieChart(SKPieChart chart) : base(chart) => _chart = chart;

    public IEnumerable<ISeries>? Series
    {
        get => (IEnumerable<ISeries>?)GetValue(SeriesProperty);
        set => SetValue(SeriesProperty, value);
    }
}
