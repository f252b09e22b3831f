// Platzhalter für den Anrufmonitor der FRITZ!Box (TCP-Port 1012): lauscht auf 127.0.0.1 und sendet jede Zeile der Standardeingabe an den verbundenen FritzBoxCallMonitor.
using System.Net;
using System.Net.Sockets;
using System.Text;

// Aufruf: FritzBox [Port]; ohne Port 1012.
var port = args.Length > 0 ? int.Parse(args[0]) : 1012;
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

while (Console.ReadLine() is { } input)
{
    var line = input.Trim();
    if (line.Length == 0)
        continue;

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
