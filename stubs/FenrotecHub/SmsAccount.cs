// Stand-in for the Fenrotec hub's SMS accounting: monthly and manual package counters, package options, order and activation.
using System.Security.Cryptography;

/// <summary>SMS-Konto des einen Benutzers: erst zählt das Monatspaket, danach das aktivierte manuelle Paket.</summary>
sealed class SmsAccount
{
    public const int PartLength = 160;
    const int MonthlySize = 100;
    const int MaxAttempts = 3;

    public static readonly PackageOption[] Options =
    [
        new(100, 0.09, "Zum Ausprobieren", false),
        new(500, 0.08, "Für den Alltag", true),
        new(1000, 0.07, "Für Vielversender", false),
    ];

    DateTime _month = FirstOfMonth(DateTime.UtcNow);
    int _monthlyUsed;
    ManualPackage? _manual;
    PendingPackage? _pending;
    DateTime? _lastUsed;

    int MonthlyRemaining => MonthlySize - _monthlyUsed;
    int ManualRemaining => _manual != null && _manual.Expiration > DateTime.UtcNow ? _manual.Size - _manual.Used : 0;

    /// <summary>Zählt den Text in Teile zu 160 Zeichen und bucht sie ab; null, wenn das Guthaben nicht reicht.</summary>
    public int? Take(string message)
    {
        StartNewMonthIfDue();
        var parts = (message.Length + PartLength - 1) / PartLength;
        if (parts > MonthlyRemaining + ManualRemaining)
            return null;

        var fromMonthly = Math.Min(parts, MonthlyRemaining);
        _monthlyUsed += fromMonthly;
        if (parts > fromMonthly)
            _manual!.Used += parts - fromMonthly;
        _lastUsed = DateTime.UtcNow;
        return parts;
    }

    public object Overview()
    {
        StartNewMonthIfDue();
        var renewal = _month.AddMonths(1);
        return new
        {
            monthlyPackage = new { expiration = renewal },
            manualPackage = _manual == null ? null : new { expiration = _manual.Expiration },
            hasManualPackage = ManualRemaining > 0,
            monthlyTotalShortMessages = MonthlySize,
            monthlyRemainingShortMessages = MonthlyRemaining,
            manualTotalShortMessages = _manual?.Size ?? 0,
            manualRemainingShortMessages = ManualRemaining,
            totalRemainingShortMessages = MonthlyRemaining + ManualRemaining,
            totalAvailableShortMessages = MonthlySize + (_manual?.Size ?? 0),
            isMonthlyExhausted = MonthlyRemaining == 0,
            isManualExhausted = ManualRemaining == 0,
            isOutOfShortMessages = MonthlyRemaining + ManualRemaining == 0,
            lastUsedDate = _lastUsed,
            nextMonthlyRenewalDate = renewal,
        };
    }

    /// <summary>Legt ein wartendes manuelles Paket an (ein früheres wartendes verfällt) und gibt seinen Code zurück.</summary>
    public (Guid Id, string Code)? Order(int packageSize)
    {
        if (!Options.Any(o => o.PackageSize == packageSize && o.IsActive))
            return null;
        _pending = new PendingPackage(Guid.NewGuid(), packageSize, RandomNumberGenerator.GetInt32(1_000_000).ToString("D6"));
        return (_pending.Id, _pending.Code);
    }

    /// <summary>Aktiviert das wartende Paket mit seinem Code; nach drei falschen Codes bleibt es gesperrt.</summary>
    public (string? Error, bool MaxAttemptsReached) Activate(Guid id, string code)
    {
        if (_pending == null || _pending.Id != id)
            return ("Kein bestelltes Paket mit dieser Id.", false);
        if (_pending.Attempts >= MaxAttempts)
            return ("Zu viele falsche Bestätigungscodes.", true);
        if (code != _pending.Code)
        {
            _pending.Attempts++;
            return ("Falscher Bestätigungscode.", _pending.Attempts >= MaxAttempts);
        }

        _manual = new ManualPackage(_pending.Size, DateTime.UtcNow.AddYears(1));
        _pending = null;
        return (null, false);
    }

    void StartNewMonthIfDue()
    {
        var month = FirstOfMonth(DateTime.UtcNow);
        if (month != _month)
            (_month, _monthlyUsed) = (month, 0);
    }

    static DateTime FirstOfMonth(DateTime time) => new(time.Year, time.Month, 1, 0, 0, 0, DateTimeKind.Utc);

    sealed record ManualPackage(int Size, DateTime Expiration)
    {
        public int Used { get; set; }
    }

    sealed record PendingPackage(Guid Id, int Size, string Code)
    {
        public int Attempts { get; set; }
    }
}

record PackageOption(int PackageSize, double PricePerShortMessage, string Notes, bool IsPopular, bool IsActive = true)
{
    public double TotalPrice => Math.Round(PackageSize * PricePerShortMessage, 2);
}
