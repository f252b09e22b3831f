/*
 * Builds the chart data for a sales dashboard for one bonus period: target-versus-actual pies per
 * contract type, device brand pies and bars, provision pies and net revenue pies. UpdatePeriod
 * drives everything. It fetches targets, contract counts and contracts through the resolved
 * services, rebuilds the observable collections the view binds to, and then awaits
 * BuildProvisionChartAsync, which appends the provision and revenue charts. Each async step checks
 * a shared generation counter, so only the newest update writes its results. Pointer-down handlers
 * on the slices and columns fill one of three detail row collections and raise the matching open
 * flag; CloseDetails lowers all three flags.
 */
using LiveChartsCore;
using LiveChartsCore.Kernel.Sketches;
using LiveChartsCore.SkiaSharpView;
using LiveChartsCore.SkiaSharpView.Painting;
using Microsoft.Extensions.DependencyInjection;
using SelreTia.Common.Helper;
using SelreTia.Common.Interfaces;
using SelreTia.Common.Models;
using SelreTia.Drawing;
using SkiaSharp;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows.Media;
using Contract = SelreTia.Common.Models.Contract;

namespace SelreTia.Models
{
    public class ChartTargetsViewModel : INotifyPropertyChanged
    {
        /// <summary>Graue Achsenbeschriftung und Stückzahlfarbe.</summary>
        private static readonly SKColor AxisInk = new(90, 90, 90);

        private static readonly SKColor[] ProvisionPalette =
        [
            new(33, 150, 243),   // Blau
            new(156, 39, 176),   // Violett
            new(255, 152, 0),    // Orange
            new(0, 188, 212),    // Cyan
            new(233, 30, 99),    // Pink
            new(76, 175, 80),    // Grün
            new(255, 87, 34),    // Deep Orange
            new(255, 235, 59),   // Gelb
            new(121, 85, 72),    // Braun
            new(96, 125, 139),   // Blaugrau
        ];

        private static readonly SKColor[] ProvisionTypePalette =
        [
            new(33, 150, 243),   // Blau
            new(156, 39, 176),   // Violett
            new(255, 152, 0),    // Orange
            new(0, 188, 212),    // Cyan
            new(233, 30, 99),    // Pink
            new(76, 175, 80),    // Grün
            new(255, 87, 34),    // Deep Orange
            new(121, 85, 72),    // Braun
            new(63, 81, 181),    // Indigo
            new(0, 150, 136),    // Teal
            new(205, 220, 57),   // Lime
            new(103, 58, 183),   // Deep Purple
        ];

        private static readonly SKColor[] GreenPalette =
        [
            new(27, 94, 32),     // Sehr dunkel
            new(46, 125, 50),    // Dunkel
            new(56, 142, 60),    // Mittel-dunkel
            new(76, 175, 80),    // Mittel
            new(0, 150, 136),    // Hell-mittel (Teal)
            new(102, 187, 106),  // Hell
            new(129, 199, 132),  // Heller
            new(165, 214, 167),  // Sehr hell
        ];

        public event PropertyChangedEventHandler? PropertyChanged;

        private readonly IBonusTargetService _bonusTargetService;
        private readonly IContractService _contractService;
        private readonly IProvisionService _provisionService;

        /// <summary>
        /// Target pies, followed by the brand pie and the brand bar chart. UpdatePeriod clears and
        /// refills this collection on every update.
        /// </summary>
        public ObservableCollection<ChartData> Charts { get; } = [];

        private LiveChartsCore.ISeries[] _provisionSeries = [];
        public LiveChartsCore.ISeries[] ProvisionSeries
        {
            get => _provisionSeries;
            set
            {
                _provisionSeries = value;
                OnPropertyChanged(nameof(ProvisionSeries));
            }
        }

        private string _provisionChartTitle = "Provisionen";
        public string ProvisionChartTitle
        {
            get => _provisionChartTitle;
            set
            {
                _provisionChartTitle = value;
                OnPropertyChanged(nameof(ProvisionChartTitle));
            }
        }

        /// <summary>
        /// Provision pies in a fixed contract type order, followed by the two net revenue pies.
        /// BuildProvisionChartAsync clears and refills this collection.
        /// </summary>
        public ObservableCollection<PieChartData> ProvisionCharts { get; } = [];
        public ObservableCollection<ProvisionLegendItem> ProvisionLegend { get; } = [];
        /// <summary>
        /// One entry per performer, with the same shade that performer gets in every target pie.
        /// </summary>
        public ObservableCollection<PerformerLegendItem> PerformerLegend { get; } = [];

        private bool _isProvisionDetailOpen;
        public bool IsProvisionDetailOpen
        {
            get => _isProvisionDetailOpen;
            set
            {
                _isProvisionDetailOpen = value;
                OnPropertyChanged(nameof(IsProvisionDetailOpen));
            }
        }

        private string _provisionDetailTitle = "";
        public string ProvisionDetailTitle
        {
            get => _provisionDetailTitle;
            set
            {
                _provisionDetailTitle = value;
                OnPropertyChanged(nameof(ProvisionDetailTitle));
            }
        }

        public ObservableCollection<ProvisionDetailRow> ProvisionDetailRows { get; } = [];

        private bool _isDeviceDetailOpen;
        public bool IsDeviceDetailOpen
        {
            get => _isDeviceDetailOpen;
            set
            {
                _isDeviceDetailOpen = value;
                OnPropertyChanged(nameof(IsDeviceDetailOpen));
            }
        }

        private string _deviceDetailTitle = "";
        public string DeviceDetailTitle
        {
            get => _deviceDetailTitle;
            set
            {
                _deviceDetailTitle = value;
                OnPropertyChanged(nameof(DeviceDetailTitle));
            }
        }

        public ObservableCollection<DeviceDetailRow> DeviceDetailRows { get; } = [];

        private bool _isContractDetailOpen;
        public bool IsContractDetailOpen
        {
            get => _isContractDetailOpen;
            set
            {
                _isContractDetailOpen = value;
                OnPropertyChanged(nameof(IsContractDetailOpen));
            }
        }

        private string _contractDetailTitle = "";
        public string ContractDetailTitle
        {
            get => _contractDetailTitle;
            set
            {
                _contractDetailTitle = value;
                OnPropertyChanged(nameof(ContractDetailTitle));
            }
        }

        public ObservableCollection<ContractDetailRow> ContractDetailRows { get; } = [];

        /// <summary>
        /// Creates a DI scope and resolves the three services from it, so they live as long as this
        /// view model.
        /// </summary>
        public ChartTargetsViewModel(IServiceProvider serviceProvider)
        {
            var scope = serviceProvider.CreateScope();
            _bonusTargetService = scope.ServiceProvider.GetRequiredService<IBonusTargetService>();
            _contractService = scope.ServiceProvider.GetRequiredService<IContractService>();
            _provisionService = scope.ServiceProvider.GetRequiredService<IProvisionService>();
        }

        /// <summary>
        /// Neuberechnung eines Datumsbereichs. Folge-Aufrufe invalidieren laufende über
        /// das Generation-Token, sodass Ergebnisse aus verworfenen, langsameren Abfragen
        /// das neue Ergebnis nicht mehr überschreiben.
        /// </summary>
        public async void UpdatePeriod(DateOnly periodStart, BonusPeriodType periodType)
        {
            // Takes a new generation number before the first await. Every later IsStale(seq) check
            // compares against it, so a newer call makes this one stop at its next checkpoint.
            var seq = ++_updateSequence;

            var targets = await _bonusTargetService.GetBonusTargetsByPeriodAsync(periodStart, periodType);
            // Example: call A takes seq 1 and call B takes seq 2. When A's query returns,
            // _updateSequence is 2, so A returns without touching any collection.
            if (IsStale(seq)) return;

            // The end date is inclusive. A month starting on day 1 of a 31-day month ends on day
            // 31 (start + 1 month − 1 day), and a week ends six days after its start. Any period
            // type not listed is treated as a month.
            DateOnly periodEnd = periodType switch
            {
                BonusPeriodType.Week => periodStart.AddDays(6),
                BonusPeriodType.Quarter => periodStart.AddMonths(3).AddDays(-1),
                BonusPeriodType.HalfYear => periodStart.AddMonths(6).AddDays(-1),
                BonusPeriodType.Year => periodStart.AddMonths(12).AddDays(-1),
                _ => periodStart.AddMonths(1).AddDays(-1),
            };

            var details = await _contractService.GetContractCountsForPeriodAsync(periodStart, periodEnd);
            if (IsStale(seq)) return;

            // One row per chart: display name, summed target and actual counts. The Hardware row
            // adds three target types but merges only two count groups through MergeDetails.
            var stats = new (string Typ, int Target, ContractTypeCount Detail)[]
            {
                ("Mobilfunk", targets.Where(t => t.ContractType == ContractType.Mobilfunk).Sum(t => t.TargetValue), details.Mobilfunk),
                ("VVL", targets.Where(t => t.ContractType == ContractType.VVL).Sum(t => t.TargetValue), details.VVL),
                ("DSL", targets.Where(t => t.ContractType == ContractType.DSL).Sum(t => t.TargetValue), details.DSL),
                ("DSLVVL", targets.Where(t => t.ContractType == ContractType.DSLVVL).Sum(t => t.TargetValue), details.DSLVVL),
                ("Hardware", targets.Where(t => t.ContractType is ContractType.MyHandy or ContractType.Handykauf or ContractType.Hardware).Sum(t => t.TargetValue), MergeDetails(details.MyHandy, details.Handykauf)),
                ("Versicherung", targets.Where(t => t.ContractType == ContractType.Versicherung).Sum(t => t.TargetValue), details.Versicherung),
                ("Onlineschutz", targets.Where(t => t.ContractType == ContractType.Onlineschutz).Sum(t => t.TargetValue), details.Onlineschutz),
                ("OnlineschutzPlus", targets.Where(t => t.ContractType == ContractType.OnlineschutzPlus).Sum(t => t.TargetValue), details.OnlineschutzPlus),
                ("O2TV", targets.Where(t => t.ContractType == ContractType.O2TV).Sum(t => t.TargetValue), details.O2TV),
                ("Prepaid", targets.Where(t => t.ContractType == ContractType.Prepaid).Sum(t => t.TargetValue), details.Prepaid),
            };

            // Distinct performer names across all types, sorted by name. Index i in this list
            // picks the shade, so a performer keeps the same colour in every pie of one update.
            var performers = stats.SelectMany(s => s.Detail.ByPerformedBy.Keys).Distinct().OrderBy(name => name).ToList();

            var performerColors = new Dictionary<string, SKColor>();
            for (int i = 0; i < performers.Count; i++)
                performerColors[performers[i]] = GetGreenShade(i, performers.Count);

            // The legend needs WPF brushes, so each SkiaSharp colour is copied channel by channel
            // into a WPF colour.
            PerformerLegend.Clear();
            foreach (var (name, color) in performerColors)
            {
                var wpfColor = System.Windows.Media.Color.FromArgb(color.Alpha, color.Red, color.Green, color.Blue);
                PerformerLegend.Add(new PerformerLegendItem(name, new System.Windows.Media.SolidColorBrush(wpfColor)));
            }

            // Charts is cleared here, before the device query awaits. Until the rest of the method
            // finishes, the collection holds only the target pies.
            Charts.Clear();
            foreach (var (typ, target, detail) in stats)
            {
                int ist = detail.Total;
                // Never negative. Example: target 10 and actual 7 give 3 open, while actual 12
                // gives 0 and no open slice.
                int remaining = Math.Max(0, target - ist);

                // Largest count first, so slices are drawn in descending order.
                var performerBreakdown = detail.ByPerformedBy
                    .OrderByDescending(kv => kv.Value)
                    .ToList();

                var series = new List<LiveChartsCore.ISeries>();

                foreach (var (performer, count) in performerBreakdown)
                {
                    // A performer with a count but no contract list gets an empty list, so the
                    // detail panel opens with zero rows instead of failing.
                    var performerContracts = detail.ContractsByPerformedBy
                        .GetValueOrDefault(performer) ?? [];
                    var segmentName = $"{typ} – {performer}";

                    var performerSeries = new PieSeries<double>
                    {
                        Values = [count],
                        DataLabelsFormatter = point => $"{count}",
                        Name = performer,
                        Fill = new SolidColorPaint(performerColors[performer]),
                        DataLabelsPosition = LiveChartsCore.Measure.PolarLabelsPosition.Outer,
                        DataLabelsSize = 14,
                        DataLabelsPaint = new SolidColorPaint(SKColors.White),
                        ToolTipLabelFormatter = point => $"{count}",
                    };
                    // The lambda captures this iteration's segment name and list, so each slice
                    // opens its own contracts.
                    performerSeries.DataPointerDown += (chartView, points) => ShowContractDetail(segmentName, performerContracts);
                    series.Add(performerSeries);
                }

                // If the count has a total but no per-performer breakdown, a single green actual
                // slice keeps the achieved part visible.
                if (performerBreakdown.Count == 0 && ist > 0)
                {
                    series.Add(new PieSeries<double>
                    {
                        Values = [ist],
                        DataLabelsFormatter = point => $"{ist}",
                        Name = "Ist",
                        Fill = new SolidColorPaint(SKColors.Green),
                        DataLabelsPosition = LiveChartsCore.Measure.PolarLabelsPosition.Outer,
                        DataLabelsSize = 14,
                        DataLabelsPaint = new SolidColorPaint(SKColors.White),
                        ToolTipLabelFormatter = point => $"Ist: {ist}",
                    });
                }

                if (remaining > 0)
                {
                    series.Add(new PieSeries<double>
                    {
                        Values = [remaining],
                        DataLabelsFormatter = point => $"{remaining}",
                        Name = "Offen",
                        Fill = new SolidColorPaint(new SKColor(198, 40, 40)),
                        DataLabelsPosition = LiveChartsCore.Measure.PolarLabelsPosition.Outer,
                        DataLabelsSize = 14,
                        DataLabelsPaint = new SolidColorPaint(SKColors.White),
                        ToolTipLabelFormatter = point => $"{remaining}",
                    });
                }

                // Title shows actual/target, e.g. "DSL (7/10)".
                var chart = new PieChartData($"{typ} ({ist}/{target})")
                {
                    Series = series.ToArray()
                };
                Charts.Add(chart);
            }

            var deviceSeries = new List<LiveChartsCore.ISeries>();

            var contracts = await _contractService.GetContractsByDateRangeAsync(periodStart, periodEnd);
            if (IsStale(seq)) return;

            // Brand names with the substrings searched in DeviceDescription. The list order
            // decides which brand wins when a description matches several.
            var companies = new[]
            {
                (name: "Samsung", keywords: new[] { "Samsung" }),
                (name: "Apple", keywords: new[] { "iPhone" }),
                (name: "Xiaomi", keywords: new[] { "Xiaomi" }),
                (name: "Google", keywords: new[] { "Google" }),
                (name: "Huawei", keywords: new[] { "Huawei" }),
                (name: "Oppo", keywords: new[] { "Oppo" }),
                (name: "Motorola", keywords: new[] { "Motorola" }),
                (name: "Sony", keywords: new[] { "Sony" }),
                (name: "ZTE", keywords: new[] { "ZTE" }),
            };

            var deviceContracts = new List<(Contract Contract, string Company)>();
            // Each contract is assigned to the first brand that matches, because of the break.
            // Contracts matching no brand are left out, so every percentage below is a share of
            // matched devices only.
            foreach (var contract in contracts)
            {
                foreach (var c in companies)
                {
                    if (ContainsKeyword(contract.DeviceDescription, c.keywords))
                    {
                        deviceContracts.Add((contract, c.name));
                        break;
                    }
                }
            }

            // Runs CompanyLogos.Warmup for all brand names on the thread pool and awaits it before
            // the brand series are created. The stale check afterwards covers the time spent
            // there.
            await Task.Run(() => CompanyLogos.Warmup(companies.Select(x => x.name)));
            if (IsStale(seq)) return;

            foreach (var company in companies)
            {
                var matching = deviceContracts
                    .Where(x => x.Company == company.name)
                    .Select(x => x.Contract)
                    .ToList();
                var count = matching.Count;

                if (count > 0)
                {
                    var color = ColorFor(company.name);
                    // Example: 3 of 12 matched devices gives 25.0 in the label and 25.00 in the
                    // tooltip.
                    double percentage = (double)count / deviceContracts.Count * 100.0;

                    var companySeries = new CompanyPieSeries
                    {
                        Company = company.name,
                        Values = [count],
                        DataLabelsFormatter = point => $"{company.name}|{percentage:F1}%",
                        Name = company.name,
                        Fill = new SolidColorPaint(color),
                        DataLabelsPosition = LiveChartsCore.Measure.PolarLabelsPosition.Outer,
                        DataLabelsSize = 14,
                        DataLabelsPaint = new SolidColorPaint(SKColors.White),
                        ToolTipLabelFormatter = point => $"{count} ({percentage:F2}%)",
                    };
                    companySeries.DataPointerDown += (chartView, points) => ShowDeviceDetail(company.name, matching);
                    deviceSeries.Add(companySeries);
                }
            }

            var devicePieChart = new PieChartData($"Geräte: Verteilung ({deviceContracts.Count})")
            {
                Series = deviceSeries.ToArray()
            };
            Charts.Add(devicePieChart);
            Charts.Add(BuildDeviceBarChart(deviceContracts));
            // Provision and revenue charts go into a separate collection, and their method repeats
            // the stale checks with the same generation number.
            await BuildProvisionChartAsync(periodStart, periodEnd, seq);
        }

        /// <summary>
        /// Builds one column series per brand, with brands sorted by the current culture. Each
        /// series gets an array with one slot per brand but fills only its own index i, leaving the
        /// other slots null. Each brand therefore shows one column at its own x position. Example:
        /// with three brands, the second series has values [null, count, null].
        /// </summary>
        private BarChartData BuildDeviceBarChart(List<(Contract Contract, string Company)> deviceContracts)
        {
            var groups = deviceContracts
                .GroupBy(x => x.Company)
                .Select(g => (Company: g.Key, Contracts: g.Select(x => x.Contract).ToList()))
                .OrderBy(x => x.Company, StringComparer.CurrentCulture)
                .ToList();

            var series = new List<LiveChartsCore.ISeries>();
            for (int i = 0; i < groups.Count; i++)
            {
                var (company, contracts) = groups[i];
                var count = contracts.Count;
                var percentage = (double)count / deviceContracts.Count * 100.0;
                var values = new double?[groups.Count];
                values[i] = count;

                var columnSeries = new CompanyColumnSeries
                {
                    Company = company,
                    Name = company,
                    Values = values,
                    Fill = new SolidColorPaint(ColorFor(company)),
                    CountColor = AxisInk,
                    IgnoresBarPosition = true,
                    MaxBarWidth = 48,
                    XToolTipLabelFormatter = _ => string.Empty,
                    YToolTipLabelFormatter = _ => $"{count} ({percentage:F2}%)",
                };
                columnSeries.DataPointerDown += (chartView, points) => ShowDeviceDetail(company, contracts);
                series.Add(columnSeries);
            }

            return new BarChartData(
                $"Geräte: Stückzahlen ({deviceContracts.Count})",
                xAxes: [
                    new Axis
                    {
                        // No paint for x labels, so the x axis shows no brand text.
                        LabelsPaint = null,
                        ShowSeparatorLines = false,
                    },
                ],
                yAxes: [
                    new Axis
                    {
                        // The y axis starts at 0, and tick labels are formatted with no decimals
                        // because the values are device counts.
                        MinLimit = 0,
                        Labeler = value => value.ToString("F0"),
                        LabelsPaint = new SolidColorPaint(AxisInk),
                        TextSize = 12,
                    },
                ]
            )
            {
                Series = series.ToArray()
            };
        }

        /// <summary>
        /// Fixed colour per brand, shared by the pie and the bar chart. Any other name gets the
        /// default green.
        /// </summary>
        private static SKColor ColorFor(string company) => company switch
        {
            "Samsung" => new SKColor(20, 40, 160),
            "Apple" => new SKColor(90, 90, 90),
            "Xiaomi" => new SKColor(255, 105, 0),
            "Google" => new SKColor(66, 133, 244),
            "Huawei" => new SKColor(255, 0, 0),
            "Oppo" => new SKColor(45, 104, 61),
            "Motorola" => new SKColor(92, 146, 250),
            "Sony" => new SKColor(0, 0, 0),
            "ZTE" => new SKColor(0, 191, 254),
            _ => new SKColor(76, 175, 80),
        };

        /// <summary>
        /// Turns each contract into zero or more (contract, type, provision type, amount) entries.
        /// The main entry comes from ProvisionClass, and extra entries come from the numeric codes
        /// in ContractOptions. One pie per contract type in chartOrder then sums these amounts.
        /// </summary>
        private async Task BuildProvisionChartAsync(DateOnly periodStart, DateOnly periodEnd, int sequence)
        {
            var contracts = await _contractService.GetContractsByDateRangeAsync(periodStart, periodEnd);
            if (IsStale(sequence)) return;

            var provisions = await _provisionService.GetAllProvisionsAsync();
            if (IsStale(sequence)) return;

            var viaProvision = new List<(Contract contract, ContractType contractType, ProvisionType? provType, decimal wert)>();

            foreach (var contract in contracts)
            {
                // Without a type or start date, no rate can be looked up, so such a contract
                // contributes nothing, not even its options.
                if (contract.ContractType is null) continue;
                if (contract.StartDate is null) continue;

                var provType = ProvisionClassHelper.GetProvisionType(contract.ProvisionClass);
                if (provType is not null)
                {
                    // Takes the BonusAmount of the latest provision for this type and provision
                    // type whose ProvisionStart is not after the contract start, or 0 if none
                    // exists. Example: if rates start before and after the contract start, the
                    // earlier one applies.
                    var wert = provisions
                        .Where(p => p.ContractType == contract.ContractType
                                 && p.ProvisionType == provType.Value
                                 && p.ProvisionStart <= contract.StartDate.Value)
                        .OrderByDescending(p => p.ProvisionStart)
                        .FirstOrDefault()?.BonusAmount ?? 0m;

                    viaProvision.Add((contract, contract.ContractType.Value, provType, wert));
                }

                if (!string.IsNullOrWhiteSpace(contract.ContractOptions))
                {
                    // Options are semicolon-separated and trimmed, with empty parts dropped, e.g.
                    // "3; 7;" gives "3" and "7".
                    var options = contract.ContractOptions.Split(';',
                        StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);

                    foreach (var opt in options)
                    {
                        // Skips a token unless it is an integer defined in ProvisionType and maps
                        // to a contract type. The option is then valued under that mapped type,
                        // not under the contract's own type.
                        if (!int.TryParse(opt, out int optInt)) continue;
                        if (!Enum.IsDefined(typeof(ProvisionType), optInt)) continue;

                        var optProvType = (ProvisionType)optInt;
                        var optContractType = ProvisionClassHelper.GetContractTypeForProvisionType(optProvType);
                        if (optContractType is null) continue;

                        var wertOpt = provisions
                            .Where(p => p.ContractType == optContractType.Value
                                     && p.ProvisionType == optProvType
                                     && p.ProvisionStart <= contract.StartDate.Value)
                            .OrderByDescending(p => p.ProvisionStart)
                            .FirstOrDefault()?.BonusAmount ?? 0m;

                        viaProvision.Add((contract, optContractType.Value, optProvType, wertOpt));
                    }
                }
            }

            // Only these types get a pie and count toward totalProvision. Entries of any other
            // type are collected but not shown or summed.
            var chartOrder = new[]
            {
                ContractType.Mobilfunk,
                ContractType.VVL,
                ContractType.DSL,
                ContractType.DSLVVL,
                ContractType.MyHandy,
                ContractType.Versicherung,
                ContractType.Onlineschutz,
                ContractType.OnlineschutzPlus,
                ContractType.O2TV,
                ContractType.Prepaid,
            };

            ProvisionCharts.Clear();
            ProvisionLegend.Clear();
            decimal totalProvision = 0m;

            foreach (var ct in chartOrder)
            {
                var ctList = viaProvision.Where(cp => cp.contractType == ct).ToList();
                var viaSum = ctList.Sum(cp => cp.wert);

                totalProvision += viaSum;

                var name = ct.ToString();

                // Segments are provision types ordered by summed amount, largest first. A null
                // provision type forms its own group.
                var segmentsData = ctList
                    .GroupBy(cp => cp.provType)
                    .OrderByDescending(g => g.Sum(cp => cp.wert))
                    .Select(g => (g.Key, g.Sum(cp => cp.wert), g.Count()))
                    .ToList();

                var series = new List<LiveChartsCore.ISeries>();
                // The colour index restarts in every pie and follows the amount rank, so a given
                // provision type can get different colours in different pies.
                int colorIdx = 0;
                foreach (var (prov, sum, count) in segmentsData)
                {
                    var legendName = prov?.ToString() ?? "–";
                    var col = ProvisionTypePalette[colorIdx % ProvisionTypePalette.Length];
                    colorIdx++;

                    // Detail rows for this slice are the entries with the same provision type,
                    // including null matching null.
                    var detailData = ctList
                        .Where(cp => cp.provType == prov)
                        .Select(g => (g.contract, g.provType, g.wert))
                        .ToList();
                    var segmentName = $"{name} – {legendName}";

                    var provisionSeries = new PieSeries<double>
                    {
                        Values = [(double)sum],
                        Name = legendName,
                        Fill = new SolidColorPaint(col),
                        DataLabelsPosition = LiveChartsCore.Measure.PolarLabelsPosition.Outer,
                        DataLabelsSize = 12,
                        DataLabelsPaint = new SolidColorPaint(SKColors.White),
                        DataLabelsFormatter = _ => sum > 0m ? $"{sum:N2}" : "",
                        ToolTipLabelFormatter = _ => $"{sum:N2} € ({count} Verträge)",
                    };
                    provisionSeries.DataPointerDown += (chartView, points) =>
                        ShowProvisionDetail(segmentName, detailData);
                    series.Add(provisionSeries);
                }

                var pieData = new PieChartData($"{name} ({viaSum:N2} €)")
                {
                    Series = series.ToArray()
                };
                ProvisionCharts.Add(pieData);
            }

            // Net revenue charts use contracts that carry a positive NetRevenuePerMonth.
            var contractsWithNetRevenue = contracts
                .Where(c => c.NetRevenuePerMonth is not null && c.NetRevenuePerMonth > 0m)
                .ToList();

            // Adds the Mobilfunk+DSL revenue pie first, then the all-types one, after the
            // provision pies.
            AddUmsatzChart(contractsWithNetRevenue, all: false);
            AddUmsatzChart(contractsWithNetRevenue, all: true);

            ProvisionChartTitle = $"Provisionen ({totalProvision:N2} €)";
            // The bound series array is emptied, so only ProvisionCharts and the title carry the
            // results.
            ProvisionSeries = [];
        }

        /// <summary>
        /// Adds one net revenue pie chart grouped by contract type, sized by the monthly
        /// net revenue (NetRevenuePerMonth) instead of the provision.
        /// </summary>
        private void AddUmsatzChart(List<Contract> contractsWithNetRevenuePerMonthNotNull, bool all)
        {
            // Filters to Mobilfunk and DSL when all is false. Otherwise the list passed in is used
            // as is.
            var umsatzList = all
                ? contractsWithNetRevenuePerMonthNotNull
                : contractsWithNetRevenuePerMonthNotNull
                    .Where(c => c.ContractType == ContractType.Mobilfunk
                             || c.ContractType == ContractType.DSL)
                    .ToList();

            var umsatzSeries = new List<LiveChartsCore.ISeries>();

            var umsatzSegments = umsatzList
                .GroupBy(cp => cp.ContractType)
                .Select(g => new
                {
                    ContractType = g.Key,
                    TotalNetRevenue = g.Sum(cp => cp.NetRevenuePerMonth ?? 0m),
                    Count = g.Count(),
                    Contracts = g.ToList(),
                })
                .OrderByDescending(g => g.TotalNetRevenue)
                .ToList();

            int colorIdx = 0;
            // The title total is the sum of the segments, so it equals the sum of the slices.
            var totalUmsatz = umsatzSegments.Sum(cp => cp.TotalNetRevenue);
            var titlePrefix = all ? "Ums. gesamt" : "Ums. Mobil + DSL";
            foreach (var ug in umsatzSegments)
            {
                var legendName = ug.ContractType?.ToString() ?? "–";
                var sum = ug.TotalNetRevenue;
                var count = ug.Count;
                var col = ProvisionTypePalette[colorIdx % ProvisionTypePalette.Length];
                colorIdx++;

                // Reuses the provision detail row shape: the provision type comes from
                // ProvisionClass and the amount column holds monthly net revenue.
                var detailData = ug.Contracts
                    .Select(c => (c, ProvisionClassHelper.GetProvisionType(c.ProvisionClass), c.NetRevenuePerMonth ?? 0m))
                    .ToList();
                var segmentName = $"{titlePrefix} – {legendName}";

                var revenueSeries = new PieSeries<double>
                {
                    Values = [(double)sum],
                    Name = legendName,
                    Fill = new SolidColorPaint(col),
                    DataLabelsPosition = LiveChartsCore.Measure.PolarLabelsPosition.Outer,
                    DataLabelsSize = 12,
                    DataLabelsPaint = new SolidColorPaint(SKColors.White),
                    DataLabelsFormatter = _ => sum > 0m ? $"{sum:N2}" : "",
                    ToolTipLabelFormatter = _ => $"{sum:N2} € ({count} Verträge)",
                };
                revenueSeries.DataPointerDown += (chartView, points) =>
                    ShowProvisionDetail(segmentName, detailData);
                umsatzSeries.Add(revenueSeries);
            }

            var umsatzPieData = new PieChartData($"{titlePrefix} ({totalUmsatz:N2} €)")
            {
                Series = umsatzSeries.ToArray()
            };
            ProvisionCharts.Add(umsatzPieData);
        }

        /// <summary>
        /// Fills the provision detail panel, sorted by start date, and then opens it. Rows are
        /// replaced, not appended, so only the last clicked slice is shown.
        /// </summary>
        private void ShowProvisionDetail(string contractTypeName, List<(Contract contract, ProvisionType? provType, decimal wert)> entries)
        {
            ProvisionDetailTitle = $"{contractTypeName} – {CountText(entries.Count, "Vertrag", "Verträge")}";
            ProvisionDetailRows.Clear();

            foreach (var (contract, provType, wert) in entries.OrderBy(e => e.contract.StartDate))
            {
                ProvisionDetailRows.Add(new ProvisionDetailRow(
                    $"{contract.FirstName} {contract.LastName}",
                    MobileNumberOf(contract),
                    provType?.ToString() ?? "–",
                    wert,
                    contract.StartDate?.ToString("dd.MM.yyyy") ?? "–",
                    contract
                ));
            }

            IsProvisionDetailOpen = true;
        }

        /// <summary>
        /// Fills the device panel for one brand's contracts, ordered by start date, and opens it.
        /// Both the brand pie and the brand bars call it.
        /// </summary>
        private void ShowDeviceDetail(string company, List<Contract> contracts)
        {
            DeviceDetailTitle = $"{company} – {CountText(contracts.Count, "Gerät", "Geräte")}";
            DeviceDetailRows.Clear();

            foreach (var contract in contracts.OrderBy(c => c.StartDate))
            {
                DeviceDetailRows.Add(new DeviceDetailRow(
                    $"{contract.FirstName} {contract.LastName}",
                    contract.DeviceDescription ?? "–",
                    contract.ContractType?.ToString() ?? "–",
                    contract.StartDate?.ToString("dd.MM.yyyy") ?? "–",
                    contract
                ));
            }

            IsDeviceDetailOpen = true;
        }

        /// <summary>
        /// Fills the contract panel for one performer slice of a target pie and opens it.
        /// </summary>
        private void ShowContractDetail(string segmentName, List<Contract> contracts)
        {
            ContractDetailTitle = $"{segmentName} – {CountText(contracts.Count, "Vertrag", "Verträge")}";
            ContractDetailRows.Clear();

            foreach (var contract in contracts.OrderBy(c => c.StartDate))
            {
                ContractDetailRows.Add(new ContractDetailRow(
                    $"{contract.FirstName} {contract.LastName}",
                    MobileNumberOf(contract),
                    contract.ContractType?.ToString() ?? "–",
                    contract.StartDate?.ToString("dd.MM.yyyy") ?? "–",
                    contract
                ));
            }

            IsContractDetailOpen = true;
        }

        /// <summary>
        /// The field can hold a phone number or an IMEI. Values that pass IsImei are shown as
        /// empty, so the phone column never shows an IMEI.
        /// </summary>
        private static string MobileNumberOf(Contract contract)
        {
            var mobileNumber = contract.MobilNumberOrImei?.Trim() ?? "";
            return IsImei(mobileNumber) ? "" : mobileNumber;
        }

        /// <summary>IMEI: exactly 15 digits and a valid Luhn check digit.</summary>
        private static bool IsImei(string value)
        {
            // Spaces are removed here, so "35 ..." style grouping still counts as 15 digits.
            var v = value.Replace(" ", "");
            if (v.Length != 15 || !v.All(char.IsAsciiDigit))
                return false;

            int sum = 0;
            // Luhn check: counting from the rightmost digit, every second digit is doubled and 9
            // is subtracted if the result is above 9. Example: 7 becomes 14, then 5. The number is
            // valid when the total is a multiple of 10.
            for (int i = 0; i < v.Length; i++)
            {
                int digit = v[v.Length - 1 - i] - '0';
                if (i % 2 == 1)
                {
                    digit *= 2;
                    if (digit > 9) digit -= 9;
                }
                sum += digit;
            }
            return sum % 10 == 0;
        }

        /// <summary>
        /// Chooses the singular only for exactly 1. Zero uses the plural, e.g. "0 Verträge".
        /// </summary>
        private static string CountText(int count, string singular, string plural) =>
            $"{count} {(count == 1 ? singular : plural)}";

        /// <summary>
        /// Only lowers the three open flags. Titles and rows stay until the next Show*Detail call
        /// replaces them.
        /// </summary>
        public void CloseDetails()
        {
            IsProvisionDetailOpen = false;
            IsDeviceDetailOpen = false;
            IsContractDetailOpen = false;
        }

        /// <summary>
        /// Up to eight performers take fixed palette entries by index. Beyond that, lightness is
        /// spread evenly from 25 to 70 at fixed hue and saturation. Example: with 10 performers,
        /// index 0 gives 25 and index 9 gives 25 + 9·45/9 = 70.
        /// </summary>
        private static SKColor GetGreenShade(int index, int total)
        {
            if (total <= GreenPalette.Length)
                return GreenPalette[index % GreenPalette.Length];

            float lightness = 25f + index * 45f / Math.Max(1, total - 1);
            return SKColor.FromHsl(130f, 65f, lightness);
        }

        /// <summary>
        /// Combines count groups by adding totals and per-performer counts and concatenating
        /// per-performer contract lists. The first list for a performer is copied with ToList, so
        /// later AddRange calls leave the input lists unchanged.
        /// </summary>
        private static ContractTypeCount MergeDetails(params ContractTypeCount[] details)
        {
            var merged = new Dictionary<string, int>();
            var mergedContracts = new Dictionary<string, List<Contract>>();

            foreach (var detail in details)
            {
                foreach (var (performer, count) in detail.ByPerformedBy)
                {
                    if (!merged.TryAdd(performer, count))
                        merged[performer] += count;
                }

                foreach (var (performer, contracts) in detail.ContractsByPerformedBy)
                {
                    if (!mergedContracts.TryAdd(performer, contracts.ToList()))
                        mergedContracts[performer].AddRange(contracts);
                }
            }

            return new ContractTypeCount(details.Sum(d => d.Total), merged) { ContractsByPerformedBy = mergedContracts };
        }

        /// <summary>
        /// Monotonically increasing generation token. Every begin of a period recomputation
        /// captures a new value; once any recomputation reads a stale token (because a newer
        /// one started while its queries were in flight) it stops instead of rendering its
        /// now-outdated result over the newer one.
        /// </summary>
        private int _updateSequence;

        /// <summary>
        /// True once any later UpdatePeriod call has taken a newer number.
        /// </summary>
        private bool IsStale(int sequence) => sequence != _updateSequence;

        /// <summary>
        /// Setters in this class pass nameof explicitly, so the caller-name default is only a
        /// fallback.
        /// </summary>
        protected void OnPropertyChanged([CallerMemberName] string? propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Case-insensitive substring match against any of the terms. A null description never
        /// matches.
        /// </summary>
        internal static bool ContainsKeyword(string? description, string[] searchTerms)
        {
            if (description == null) return false;
            return searchTerms.Any(term => description.Contains(term, StringComparison.OrdinalIgnoreCase));
        }
    }
}
