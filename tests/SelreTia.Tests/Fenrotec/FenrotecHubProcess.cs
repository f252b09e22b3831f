/*
 * Starts the hub stub as a separate dotnet process on a free loopback port and queues each line it
 * writes to standard output. Tests can then wait for a line containing given text. The constructor
 * returns only after the hub has printed its address, and disposing kills the process.
 */
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using SelreTia.Common.Fenrotec.API;

namespace SelreTia.Tests.Fenrotec;

/// <summary>Starts stubs/FenrotecHub on a free loopback port and collects what it prints.</summary>
sealed class FenrotecHubProcess : IDisposable
{
    public const string Tenant = "filiale", Email = "laden@example.org", Password = "Geheim-123";

    private readonly Process _process;
    private readonly BlockingCollection<string> _lines = new();

    public FenrotecHubProcess()
    {
        // Port 0 lets the OS pick a free port, and the listener is stopped at once so the hub can
        // bind that port.
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        Address = $"http://127.0.0.1:{port}";

        // Uses the dotnet host named in DOTNET_HOST_PATH when that variable is set, otherwise
        // "dotnet" from the path.
        var dotnet = Environment.GetEnvironmentVariable("DOTNET_HOST_PATH") ?? "dotnet";
        var hub = Path.Combine(AppContext.BaseDirectory, "FenrotecHub.dll");
        _process = Process.Start(new ProcessStartInfo(dotnet, [hub, port.ToString(), Tenant, Email, Password]) { RedirectStandardOutput = true })!;
        // Output arrives on another thread; the blocking collection hands each line over to
        // WaitForLine.
        _process.OutputDataReceived += (_, e) => { if (e.Data != null) _lines.Add(e.Data); };
        _process.BeginOutputReadLine();
        WaitForLine(Address);
    }

    public string Address { get; }

    /// <summary>A connection as Settings' "Verbindung prüfen" builds it from the typed-in values.</summary>
    public Connection Connect(string password = Password) => new(Address, Email, password, Tenant);

    public string WaitForLine(string part)
    {
        // Lines without the text are taken and dropped, so a later wait never sees them; each wait
        // gives up after 60 seconds without a new line.
        while (_lines.TryTake(out var line, TimeSpan.FromSeconds(60)))
            if (line.Contains(part))
                return line;
        throw new TimeoutException($"FenrotecHub printed no line with '{part}'.");
    }

    public void Dispose()
    {
        _process.Kill();
        _process.Dispose();
    }
}
