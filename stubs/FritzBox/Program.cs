// Platzhalter für den Anrufmonitor der FRITZ!Box (TCP-Port 1012): lauscht auf 127.0.0.1 und sendet jede Zeile der Standardeingabe oder einer Datei an den verbundenen FritzBoxCallMonitor.
using System.Net;
using System.Net.Sockets;
using System.Text;

// Aufruf: FritzBox [Port] [Datei]; ohne Port 1012, ohne Datei die Standardeingabe.
var port = args.Length > 0 ? int.Parse(args[0]) : 1012;
var file = args.Length > 1 ? args[1] : null;
var clients = new List<NetworkStream>();

var listener = new TcpListener(IPAddress.Loopback, port);
listener.Start();
Console.WriteLine($"FRITZ!Box-Anrufmonitor auf 127.0.0.1:{port}. Eine Meldung je Zeile, z. B. RING;0;01701234567;0301234567;SIP0;");

// Der Monitor verbindet sich nach Stille oder Fehlern neu, daher werden Verbindungen dauernd angenommen.
_ = Task.Run(async () =>
{
    while (true)
    {
        var client = await listener.AcceptTcpClientAsync();
        lock (clients) clients.Add(client.GetStream());
        Console.WriteLine("Monitor verbunden.");
    }
});

foreach (var input in file != null ? File.ReadLines(file) : ReadConsole())
{
    var line = input.Trim();
    if (line.Length == 0)
        continue;

    if (file != null)
    {
        // Zeilen aus einer Datei gehen erst nach dem Verbinden und im Abstand von zwei Sekunden hinaus, wie bei einem echten Gespräch.
        while (clients.Count == 0)
            await Task.Delay(200);
        await Task.Delay(2000);
    }

    // Wie die Box: Datum und Uhrzeit vorn; fehlen sie, setzt der Platzhalter die aktuelle Zeit ein.
    if (!char.IsDigit(line[0]))
        line = $"{DateTime.Now:dd.MM.yy HH:mm:ss};{line}";

    var bytes = Encoding.UTF8.GetBytes(line + "\r\n");
    lock (clients)
    {
        foreach (var stream in clients.ToList())
        {
            try
            {
                stream.Write(bytes);
            }
            catch (IOException)
            {
                clients.Remove(stream);
                stream.Dispose();
            }
        }

        Console.WriteLine($"{line} -> {clients.Count} Monitor(e)");
    }
}

// Nach dem Ende der Datei bleiben die Verbindungen offen, bis der Platzhalter beendet wird (Strg+C).
if (file != null)
    await Task.Delay(Timeout.Infinite);

static IEnumerable<string> ReadConsole()
{
    while (Console.ReadLine() is { } line)
        yield return line;
}
