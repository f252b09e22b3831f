/*
 * Keeps a TCP connection to the router's call monitor, reads it line by line and turns each line
 * into an incoming, outgoing, connected or disconnected event carrying the raw line and one field
 * of it. StartListening connects, starts a watchdog and loops over the lines. Any thrown failure
 * is reported through MonitorError and schedules Restart, which stops, waits and starts again. The
 * watchdog shares _lastMessageTime with the read loop and reconnects after a minute of silence.
 * _isRunning keeps a second read loop from starting over a live one, and _watchdogCts ties the
 * watchdog and the loop's wait to StopListening.
 */
using System.IO;
using System.Net.Sockets;
using System.Text;
using SelreTia.Common.Monitoring;

namespace SelreTia.Common.Monitoring;

/// <summary>
/// Timestamp is taken when the args are built, that is when the line was parsed, not from the time
/// stamp inside the line.
/// </summary>
public class CallEventArgs : EventArgs
{
    public string EventType { get; set; }
    public string RawData { get; set; }
    public string PhoneNumber { get; set; }
    public DateTime Timestamp { get; set; }

    public CallEventArgs(string eventType, string rawData, string phoneNumber)
    {
        EventType = eventType;
        RawData = rawData;
        PhoneNumber = phoneNumber;
        Timestamp = DateTime.Now;
    }
}

public class FritzBoxCallMonitor
{
    /// <summary>
    /// Time of the last non-empty line; the watchdog compares it with the current time to detect a
    /// silent connection.
    /// </summary>
    private DateTime _lastMessageTime = DateTime.Now;
    private CancellationTokenSource _watchdogCts = new();
    /// <summary>
    /// Never changed in this class, so every automatic restart waits 30 seconds.
    /// </summary>
    private int _autoRestartInSeconds = 30;

    /// <summary>
    /// Connects to the router's call monitor, by default by host name on port 1012, which sends
    /// one line per call event. The creator may pass another host and port.
    /// </summary>
    private const string FritzBoxIP = "fritz.box";
    private const int CallMonitorPort = 1012;
    private readonly string _host;
    private readonly int _port;
    /// <summary>
    /// True while a session runs; StartListening returns at once when it is set, and StopListening
    /// clears it.
    /// </summary>
    private bool _isRunning;
    private TcpClient _client;

    public event EventHandler<CallEventArgs> IncomingCall;
    public event EventHandler<CallEventArgs> OutgoingCall;
    public event EventHandler<CallEventArgs> CallConnected;
    public event EventHandler<CallEventArgs> CallDisconnected;
    public event EventHandler<string> MonitoringStarted;
    public event EventHandler<string> MonitorMessage;
    public event EventHandler<Exception> MonitorError;

    public FritzBoxCallMonitor(string host = FritzBoxIP, int port = CallMonitorPort)
    {
        _host = host;
        _port = port;
    }

    /// <summary>
    /// Reports the socket state as of its last operation, and false once StopListening has disposed
    /// the client and set it to null.
    /// </summary>
    public bool IsConnected => _client?.Connected ?? false;

    /// <summary>
    /// firstListening = false suppresses the MonitoringStarted message; the watchdog's reconnect
    /// passes false, while Restart uses the default true.
    /// </summary>
    public async Task StartListening(bool firstListening = true)
    {
        if (_isRunning) return;
        _isRunning = true;
        _lastMessageTime = DateTime.Now;
        // A fresh token source is needed for each session, because StopListening cancels the old
        // one and a cancelled source cannot be reset.
        _watchdogCts = new CancellationTokenSource();
        var token = _watchdogCts.Token;

        // Watchdog nur einmal pro Session starten
        _ = Task.Run(() => Watchdog(token));

        try
        {
            _client = new TcpClient();
            await _client.ConnectAsync(_host, _port);
            if (firstListening)
                OnMonitoringStarted("Verbunden mit FRITZ!Box Call-Monitor");

            using (var stream = _client.GetStream())
            using (var reader = new StreamReader(stream, Encoding.UTF8))
            {
                while (_isRunning && _client.Connected && !token.IsCancellationRequested)
                {
                    // ReadLineAsync takes no token here, so the read is raced against an endless
                    // delay that ends only when the session token is cancelled.
                    var readTask = reader.ReadLineAsync();
                    var finished = await Task.WhenAny(readTask, Task.Delay(Timeout.Infinite, token));
                    // When cancellation wins, the loop exits quietly and no restart is scheduled;
                    // only thrown exceptions lead to Restart.
                    if (finished != readTask)
                        break;

                    var data = await readTask;
                    // null: the box has closed the connection; the handlers below report it and restart.
                    if (data == null)
                        throw new IOException("Die FRITZ!Box hat die Verbindung beendet.");
                    // Empty lines are skipped and do not refresh _lastMessageTime, so they do not
                    // keep the watchdog from reconnecting.
                    if (!string.IsNullOrEmpty(data))
                    {
                        _lastMessageTime = DateTime.Now; // <-- Bei jeder Nachricht aktualisieren!
                        VerarbeiteAnruf(data);
                    }
                }
            }
        }
        catch (OperationCanceledException e)
        {
            // A cancellation that surfaces as an exception is reported as an error like any other
            // and still schedules a restart.
            OnMonitorError(new Exception($"Die Verbindung wurde regulär durch Cancellation beendet. " +
                                         $"AutoRestart in {_autoRestartInSeconds} Sekunden."));
            _ = Restart(_autoRestartInSeconds);
        }
        catch (SocketException ex)
        {
            // Verbindung fehlgeschlagen, nicht erreichbar, WLAN weg etc.
            if (ex.ErrorCode == (int)SocketError.ConnectionRefused)
            {
                // A refused connection gets its own message and returns early, but it restarts
                // just like every other socket error.
                OnMonitorError(new Exception($"Verbindung zur FRITZ!Box konnte nicht hergestellt werden! " +
                                             $"AutoRestart in {_autoRestartInSeconds} Sekunden."));
                _ = Restart(_autoRestartInSeconds);
                return;
            }

            OnMonitorError(ex);
            _ = Restart(_autoRestartInSeconds);
        }
        catch (Exception ex)
        {
            // The token is the one StopListening cancels, so a failure after a stop is reported as
            // a stop instead of passing on the raw exception.
            if (token.IsCancellationRequested)
            {
                OnMonitorError(new Exception($"Verbindung wurde durch StopListening() beendet. " +
                                             $"AutoRestart in {_autoRestartInSeconds} Sekunden."));
            }
            else
            {
                OnMonitorError(ex);
            }

            _ = Restart(_autoRestartInSeconds);
        }
        finally
        {
            // A restart scheduled above is not awaited, so failed attempts do not nest; the flag is
            // cleared now and set again when the restart begins.
            _isRunning = false;
            // KEIN await Task.Delay, KEIN Restart hier!
        }
    }


    /// <summary>
    /// stopWatchDog = false would keep the watchdog token alive, but every call in this class uses
    /// the default, so the current session's wait is cancelled as well.
    /// </summary>
    public void StopListening(bool stopWatchDog = true)
    {
        _isRunning = false;
        if (stopWatchDog)
            _watchdogCts?.Cancel();

        try
        {
            if (_client != null)
            {
                if (_client.Connected)
                {
                    try
                    {
                        // An error while closing the stream is reported and the client is closed
                        // anyway.
                        _client.GetStream().Close();
                    }
                    catch (Exception e)
                    {
                        OnMonitorError(e);
                    }

                    _client.Close();
                }

                // The client is disposed and set to null even when it was not connected, so the
                // next StartListening always builds a new TcpClient.
                _client.Dispose();
                _client = null;
            }
        }
        catch (Exception e)
        {
            OnMonitorError(e);
        }
    }

    /// <summary>
    /// Waits the given seconds (30 gives 30000 ms), stops, waits one more second and starts again.
    /// A failing StartListening schedules another Restart, so an unreachable box is retried about
    /// every 31 seconds plus the connect attempt.
    /// </summary>
    private async Task Restart(int seconds)
    {
        await Task.Delay(seconds * 1000);
        StopListening();
        await Task.Delay(1000);
        await StartListening();
    }

    /// <summary>
    /// Checks every 15 seconds, so a silent connection is recycled between 60 and 75 seconds after
    /// its last line. The loop ends once _isRunning is false or the token is cancelled.
    /// </summary>
    private async Task Watchdog(CancellationToken token)
    {
        try
        {
            while (_isRunning && !token.IsCancellationRequested)
            {
                await Task.Delay(15000, token); // Jede 15s prüfen
                if ((DateTime.Now - _lastMessageTime).TotalSeconds > 60)
                {
                    // 60s keine Nachricht: reconnect!
                    StopListening();
                    await Task.Delay(1000);
                    await StartListening(false);
                    return; // Beende diesen Task, denn StartListening startet einen neuen
                }
            }
        }
        catch (TaskCanceledException)
        {
        }
        catch (Exception ex)
        {
            OnMonitorError(ex);
        }
    }

    /// <summary>
    /// DISCONNECT must be tested before CONNECT because DISCONNECT contains the text CONNECT. A
    /// line that matches none of the four words raises no event.
    /// </summary>
    private void VerarbeiteAnruf(string data)
    {
        try
        {
            if (data.Contains("RING"))
            {
                // Eingehender Anruf: 25.01.25 14:52:14;RING;0;<Anrufer>;<Eigene Nummer>;SIP0;
                var parts = data.Split(';');
                // Field 3 is the caller field in the RING layout shown above; a line with fewer
                // than four fields raises no event.
                if (parts.Length > 3)
                {
                    var phoneNumber = parts[3];
                    OnIncomingCall(data, phoneNumber);
                }
            }
            else if (data.Contains("CALL"))
            {
                // Ausgehender Anruf: 25.01.25 14:53:49;CALL;2;<Nebenstelle>;<Angerufener>;SIP0;
                var parts = data.Split(';');
                if (parts.Length > 4)
                {
                    var phoneNumber = parts[5];
                    OnOutgoingCall(data, phoneNumber);
                }
            }
            else if (data.Contains("DISCONNECT"))
            {
                // 31.01.25 13:09:48;DISCONNECT;1;0;
                string phone = string.Empty;

                var parts = data.Split(';');
                if (parts.Length > 3)
                {
                    // The phone argument gets the third field, which is 1 in the sample above;
                    // that sample line carries no number.
                    phone = parts[2];
                }

                OnCallDisconnected(data, phone);
            }

            else if (data.Contains("CONNECT"))
            {
                // 31.01.25 13:11:16;CONNECT;0;1;<Rufnummer>;
                string phone = string.Empty;
                var parts = data.Split(';');
                if (parts.Length > 3)
                {
                    // Field 4 is the number field of the sample above; the trailing semicolon adds
                    // an empty sixth entry after the split.
                    phone = parts[4];
                }

                OnCallConnected(data, phone);
            }
        }
        catch (Exception ex)
        {
            // A parse failure is reported and swallowed here, so the read loop goes on with the
            // next line.
            OnMonitorError(ex);
        }
    }

    /// <summary>
    /// Each raiser tags the args with a fixed event-type string; because they are virtual, a
    /// subclass can intercept a single event kind.
    /// </summary>
    protected virtual void OnIncomingCall(string rawData,
        string phoneNumber) => IncomingCall?.Invoke(this, new CallEventArgs("RING", rawData, phoneNumber));

    protected virtual void OnOutgoingCall(string rawData,
        string phoneNumber) => OutgoingCall?.Invoke(this, new CallEventArgs("CALL", rawData, phoneNumber));

    protected virtual void OnCallConnected(string rawData,
        string phoneNumber) => CallConnected?.Invoke(this, new CallEventArgs("CONNECT", rawData, phoneNumber));

    protected virtual void OnCallDisconnected(string rawData,
        string phoneNumber) => CallDisconnected?.Invoke(this, new CallEventArgs("DISCONNECT", rawData, phoneNumber));

    protected virtual void OnMonitorMessage(string message) => MonitorMessage?.Invoke(this, message);
    protected virtual void OnMonitoringStarted(string message) => MonitoringStarted?.Invoke(this, message);
    protected virtual void OnMonitorError(Exception ex) => MonitorError?.Invoke(this, ex);
}
