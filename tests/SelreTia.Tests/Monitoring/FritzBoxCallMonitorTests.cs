/*
 * Tests FritzBoxCallMonitor against a TcpListener on loopback that plays the box. Lines in the
 * box's semicolon-separated format must raise the matching event with its number, while a
 * malformed line or a closed connection must reach MonitorError. If the port is unreachable, the
 * listening task must end after one error. RunAgainstLoopbackBox wires every event into one queue
 * in the order raised and collects a fixed count.
 */
using System.Collections.Concurrent;
using System.Net;
using System.Net.Sockets;
using SelreTia.Common.Monitoring;

namespace SelreTia.Tests.Monitoring;

public class FritzBoxCallMonitorTests
{
    [Fact]
    public async Task CallMonitorLines_RaiseTheirEventsWithTheNumber()
    {
        // With the fields counted from zero, the reported number is field 3 for RING, field 4 for
        // CONNECT and field 5 for CALL.
        var events = await RunAgainstLoopbackBox(4, [
            "25.01.25 14:52:14;RING;0;01701234567;0301234567;SIP0;",
            "25.01.25 14:52:20;CONNECT;0;1;01701234567;",
            "25.01.25 14:53:10;DISCONNECT;0;50;",
            "25.01.25 14:53:49;CALL;2;4;0301234567;0897654321;SIP0;"]);

        Assert.Equal(["RING 01701234567", "CONNECT 01701234567", "DISCONNECT", "CALL 0897654321"], events);
    }

    [Fact]
    public async Task LineTooShortForItsEvent_ReachesMonitorError_AndTheNextLineIsRead()
    {
        // The CALL line splits into only five fields, so reading field 5 for the number fails. The
        // test expects that error to be reported and the RING line after it still to be handled.
        var events = await RunAgainstLoopbackBox(2, [
            "25.01.25 14:53:49;CALL;2;4;",
            "25.01.25 14:52:14;RING;0;01701234567;0301234567;SIP0;"]);

        Assert.Equal(["ERROR IndexOutOfRangeException", "RING 01701234567"], events);
    }

    [Fact]
    public async Task BoxClosesTheConnection_ReachesMonitorError()
    {
        // The box side closes right after the one line, so the monitor's next read is expected to
        // fail with IOException.
        var events = await RunAgainstLoopbackBox(2, ["25.01.25 14:52:14;RING;0;01701234567;0301234567;SIP0;"], closeAfterLines: true);

        Assert.Equal(["RING 01701234567", "ERROR IOException"], events);
    }

    [Fact]
    public async Task BoxUnreachable_ReachesMonitorError_AndTheAttemptEndsWhileTheRestartWaits()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var monitor = new FritzBoxCallMonitor("127.0.0.1", ((IPEndPoint)listener.LocalEndpoint).Port);
        // Stopping the listener after taking its port leaves a port on which the connection is
        // refused.
        listener.Stop();
        var errors = 0;
        monitor.MonitorError += (_, _) => errors++;

        // Each failed attempt only schedules the next one, so attempts do not nest without end.
        var listening = monitor.StartListening();
        // The listening task must finish within ten seconds rather than stay pending until a
        // scheduled retry.
        Assert.Same(listening, await Task.WhenAny(listening, Task.Delay(TimeSpan.FromSeconds(10))));
        Assert.Equal(1, errors);
        monitor.StopListening();
    }

    /// <summary>
    /// Connects a monitor to a listener on loopback, sends the lines as the box would and collects
    /// the first <paramref name="count"/> events; closes the connection after them when asked.
    /// </summary>
    private static async Task<List<string>> RunAgainstLoopbackBox(int count, string[] lines, bool closeAfterLines = false)
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var monitor = new FritzBoxCallMonitor("127.0.0.1", ((IPEndPoint)listener.LocalEndpoint).Port);
        // The monitor raises events from its own reads, and the blocking queue lets the test wait
        // for them.
        var raised = new BlockingCollection<string>();
        monitor.IncomingCall += (_, e) => raised.Add($"RING {e.PhoneNumber}");
        monitor.OutgoingCall += (_, e) => raised.Add($"CALL {e.PhoneNumber}");
        monitor.CallConnected += (_, e) => raised.Add($"CONNECT {e.PhoneNumber}");
        monitor.CallDisconnected += (_, _) => raised.Add("DISCONNECT");
        monitor.MonitorError += (_, e) => raised.Add($"ERROR {e.GetType().Name}");

        // Not awaited, since the task keeps running until StopListening.
        _ = monitor.StartListening();
        using var box = await listener.AcceptTcpClientAsync();
        // CRLF line ends and AutoFlush send each line to the monitor as soon as it is written.
        await using var writer = new StreamWriter(box.GetStream()) { NewLine = "\r\n", AutoFlush = true };
        foreach (var line in lines)
            await writer.WriteLineAsync(line);
        if (closeAfterLines)
            box.Close();

        var events = new List<string>();
        // Stops at count or when ten seconds pass without an event, so a missing event shows up as
        // a shorter list in the assertion instead of a hang.
        while (events.Count < count && raised.TryTake(out var item, TimeSpan.FromSeconds(10)))
            events.Add(item);

        monitor.StopListening();
        listener.Stop();
        return events;
    }
}
