/*
 * Builds day-by-day running totals of five contract categories for one month and exposes them to a
 * LiveCharts cartesian chart as stacked area series with a date axis. UpdateMonth computes the
 * month range, loads grouped contracts from the contract service, passing the not-countable tariff
 * list from KeyValueHelper, and hands the result to GenerateSeries. GenerateSeries replaces XAxes
 * and Series, whose setters raise PropertyChanged so a bound chart redraws. YAxes is fixed and
 * never reassigned by this code.
 */
using LiveChartsCore;
using LiveChartsCore.Defaults;
using LiveChartsCore.Kernel.Sketches;
using LiveChartsCore.SkiaSharpView;
using LiveChartsCore.SkiaSharpView.Painting;
using Microsoft.Extensions.DependencyInjection;
using SelreTia.Common.Helper;
using SelreTia.Common.Interfaces;
using SelreTia.Common.Models;
using SkiaSharp;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows.Threading;

namespace SelreTia.Models
{
    public class ChartAnalyzeViewModel : INotifyPropertyChanged
    {
        private readonly IContractService _contractService;

        public event PropertyChangedEventHandler? PropertyChanged;

        public ChartAnalyzeViewModel(IServiceProvider serviceProvider)
        {
            // The contract service is resolved from a new scope created from the given provider,
            // not from the provider itself.
            var scope = serviceProvider.CreateScope();
            _contractService = scope.ServiceProvider.GetRequiredService<IContractService>();
        }

        private ISeries[] _series;
        /// <summary>
        /// The setter is private so only GenerateSeries replaces the series, and each replacement
        /// notifies bindings.
        /// </summary>
        public ISeries[] Series
        {
            get => _series;
            private set
            {
                _series = value;
                OnPropertyChanged();
            }
        }

        private ICartesianAxis[] _xAxes;
        public ICartesianAxis[] XAxes
        {
            get => _xAxes;
            private set
            {
                _xAxes = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Set once and raises no change notification; "F0" prints counts without decimals, so 12.6
        /// shows as 13.
        /// </summary>
        public ICartesianAxis[] YAxes { get; private set; }
            = new Axis[]
            {
            new Axis
            {
                Labeler = value => value.ToString("F0")
            }
            };

        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// The range ends one day before the same date next month, so the 1st of a 31-day month
        /// gives the 1st through the 31st, while the 15th would run to the 14th of the next month.
        /// </summary>
        public async void UpdateMonth(DateOnly montDateOnly)
        {
            var from = montDateOnly;
            var to = montDateOnly.AddMonths(1).AddDays(-1);
            var notCountableTarifs = KeyValueHelper.Instance.NotCountableTarifs;
            var filteredContract = await _contractService.GetGroupedContractsAsync(from, to, notCountableTarifs);

            GenerateSeries(filteredContract, from, to);
        }

        /// <summary>
        /// Dictionary keys are StartDate values, so duplicate start dates make ToDictionary throw;
        /// an empty list clears Series but leaves the previous XAxes in place.
        /// </summary>
        public void GenerateSeries(List<GroupedContractResult> groupedContractResultList, DateOnly from, DateOnly to)
        {
            if (groupedContractResultList.Count == 0)
            {
                Series = new ISeries[0];
                return;
            }

            var MobilfunkDataPoints = new List<DateTimePoint>();
            var MobilfunkNotCountableDataPoints = new List<DateTimePoint>();
            var VvlDataPoints = new List<DateTimePoint>();
            var DslDataPoints = new List<DateTimePoint>();
            var MyHandyDataPoints = new List<DateTimePoint>();

            var MobilfunkCum = 0;
            var MobilfunkNotCountableCum = 0;
            var VvlCum = 0;
            var DslCum = 0;
            var MyHandyCum = 0;

            var fromDT = from.ToDateTime(TimeOnly.MinValue);
            var toDT = to.ToDateTime(TimeOnly.MinValue);

            // Points are produced only up to the latest day that has data, even when the range
            // ends later, while the axis still spans the full range.
            var maxDT = groupedContractResultList.Max(x => x.StartDate);

            var groupedContractResultDict = groupedContractResultList
                .ToDictionary(
                    g => g.StartDate.ToDateTime(TimeOnly.MinValue),
                    g => g
                );
            // Comparing against the very end of the latest day keeps that day's midnight in the
            // loop; with a range from the 1st to the 31st and data up to the 10th, ten points per
            // series result.
            for (var date = fromDT; date <= toDT && date <= maxDT.ToDateTime(TimeOnly.MaxValue); date = date.AddDays(1))
            {
                // A day without an entry adds nothing but still gets a point, carrying each
                // running total forward so the areas stay continuous.
                if (groupedContractResultDict.TryGetValue(date, out var dayData))
                {
                    MobilfunkCum += dayData.CountContractTypeMobilfunk;
                    MobilfunkNotCountableCum += dayData.CountContractTypeMobilfunkNotCountable;
                    VvlCum += dayData.CountContractTypeVVL;
                    DslCum += dayData.CountContractTypeDSL;
                    MyHandyCum += dayData.CountContractTypeMyHandy;
                }

                MobilfunkDataPoints.Add(new DateTimePoint(date, MobilfunkCum));
                MobilfunkNotCountableDataPoints.Add(new DateTimePoint(date, MobilfunkNotCountableCum));
                VvlDataPoints.Add(new DateTimePoint(date, VvlCum));
                DslDataPoints.Add(new DateTimePoint(date, DslCum));
                MyHandyDataPoints.Add(new DateTimePoint(date, MyHandyCum));
            }

            // DateTimePoint x values are DateTime ticks, so the labeler turns ticks back into a
            // weekday, day and month label. The limits pad half a day on each side, and UnitWidth
            // is one day of ticks.
            XAxes = new Axis[]
            {
            new Axis
            {
                Labeler = value => new DateTime((long)value).ToString("ddd dd.MM."),
                ShowSeparatorLines = true,
                LabelsRotation = -60,
                MinLimit = fromDT.AddHours(-12).Ticks,
                MaxLimit = toDT.AddHours(12).Ticks,
                UnitWidth = TimeSpan.FromDays(1).Ticks
            }
            };

            // 255 is full opacity for every fill and stroke below.
            var alpha = (byte)255;

            // Stacked area series sit on top of the previous ones in this order, so the top edge
            // of the last layer shows the combined total of all five categories per day;
            // LineSmoothness 0 draws straight segments between days.
            Series = new ISeries[]
            {
                new StackedAreaSeries<DateTimePoint>
                {
                    Values = MobilfunkDataPoints,
                    Name = "Mobilfunk",
                    Fill = new SolidColorPaint(SKColors.Blue.WithAlpha(alpha)),
                    Stroke = new SolidColorPaint(SKColors.Blue.WithAlpha(alpha)),
                    LineSmoothness = 0
                },
                new StackedAreaSeries<DateTimePoint>
                {
                    Values = MobilfunkNotCountableDataPoints,
                    Name = "Nicht zählbar",
                    Fill = new SolidColorPaint(SKColors.LightBlue.WithAlpha(alpha)),
                    Stroke = new SolidColorPaint(SKColors.LightBlue.WithAlpha(alpha)),
                    LineSmoothness = 0
                },

                new StackedAreaSeries<DateTimePoint>
                {
                    Values = VvlDataPoints,
                    Name = "VVL",
                    Fill = new SolidColorPaint(SKColors.Green.WithAlpha(alpha)),
                    Stroke = new SolidColorPaint(SKColors.Green.WithAlpha(alpha)),
                    LineSmoothness = 0
                },
                new StackedAreaSeries<DateTimePoint>
                {
                    Values = DslDataPoints,
                    Name = "DSL",
                    Fill = new SolidColorPaint(SKColors.Red.WithAlpha(alpha)),
                    Stroke = new SolidColorPaint(SKColors.Red.WithAlpha(alpha)),
                    LineSmoothness = 0
                },
                new StackedAreaSeries<DateTimePoint>
                {
                    Values = MyHandyDataPoints,
                    Name = "MyHandy",
                    Fill = new SolidColorPaint(SKColors.Orange.WithAlpha(alpha)),
                    Stroke = new SolidColorPaint(SKColors.Orange.WithAlpha(alpha)),
                    LineSmoothness = 0
                }
            };
        }
    }
}
