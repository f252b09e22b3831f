namespace SelreTia.Common.Helper;

/// <summary>
/// Countdown that restarts on every user interaction. It ticks once a second with the remaining
/// seconds (-1 while the remaining time is above the display threshold) and raises
/// InactivityTimerElapsed when it reaches zero. Events come from a thread-pool thread.
/// </summary>
public class InactivityTimer : IDisposable
{
    private readonly Timer _timer;
    private readonly object _lock = new();
    private int _inactivitySeconds;
    private int _countdownDisplayThreshold;
    private int _remainingSeconds;
    private bool _isStarted;

    public event EventHandler? InactivityTimerElapsed;
    public event EventHandler<int>? SecondsCounterTimerElapsedInt;

    public InactivityTimer()
    {
        _timer = new Timer(OnTick, null, Timeout.Infinite, Timeout.Infinite);
    }

    public void Start(int inactivitySeconds, int countdownDisplayThreshold)
    {
        lock (_lock)
        {
            _inactivitySeconds = inactivitySeconds;
            _countdownDisplayThreshold = countdownDisplayThreshold;
            _remainingSeconds = inactivitySeconds;
            _isStarted = true;
            _timer.Change(1000, 1000);
        }
    }

    public void Stop()
    {
        lock (_lock)
        {
            _isStarted = false;
            _timer.Change(Timeout.Infinite, Timeout.Infinite);
        }
    }

    /// <summary>
    /// Mouse and key handler: the countdown starts again from the full time, also after it has
    /// elapsed.
    /// </summary>
    public void OnUserInteraction(object sender, EventArgs e)
    {
        lock (_lock)
        {
            if (!_isStarted) return;
            if (_remainingSeconds <= 0)
                _timer.Change(1000, 1000);
            _remainingSeconds = _inactivitySeconds;
        }
    }

    private void OnTick(object? state)
    {
        int remaining;
        lock (_lock)
        {
            if (!_isStarted || _remainingSeconds <= 0) return;
            remaining = --_remainingSeconds;
            if (remaining <= 0)
                _timer.Change(Timeout.Infinite, Timeout.Infinite);
        }

        SecondsCounterTimerElapsedInt?.Invoke(this, remaining <= _countdownDisplayThreshold ? remaining : -1);
        if (remaining <= 0)
            InactivityTimerElapsed?.Invoke(this, EventArgs.Empty);
    }

    public void Dispose()
    {
        Stop();
        _timer.Dispose();
    }
}
