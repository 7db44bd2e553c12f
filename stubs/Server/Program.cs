// Stand-in for the sensor server that runs on the PC, which can't be had here. It answers each
// GET on 127.0.0.1:PORT with this machine's own readings, under the app's sensor names. The GPU
// sensors have no source here, so they are left out.
using System.Globalization;
using System.Net;
using System.Text.Json;

CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
var port = args.Length > 0 ? args[0] : "8085";
var listener = new HttpListener();
listener.Prefixes.Add($"http://127.0.0.1:{port}/");
listener.Start();
Console.WriteLine($"Serving sensors on 127.0.0.1:{port}");

long lastIdle = 0, lastTotal = 0;
double cpuLoad = 0;
while (true)
{
    var context = listener.GetContext();
    var readings = new List<object>
    {
        new { Text = "CPU Load", Description = $"{CpuLoad():0.0} %" },
        new { Text = "Memory Usage", Description = $"{MemoryUsage():0.0} %" }
    };
    if (CpuTemp() is double temp)
        readings.Add(new { Text = "CPU Temp", Description = $"{temp:0.0} °C" });
    context.Response.ContentType = "application/json";
    context.Response.Close(JsonSerializer.SerializeToUtf8Bytes(readings), false);
}

// Busy share of the CPU time since the previous request, from /proc/stat.
double CpuLoad()
{
    var ticks = File.ReadLines("/proc/stat").First().Split(' ', StringSplitOptions.RemoveEmptyEntries).Skip(1).Select(long.Parse).ToArray();
    long idle = ticks[3] + ticks[4], total = ticks.Sum();
    if (total > lastTotal)
        cpuLoad = 100.0 * (1 - (double)(idle - lastIdle) / (total - lastTotal));
    (lastIdle, lastTotal) = (idle, total);
    return cpuLoad;
}

double MemoryUsage()
{
    var kilobytes = File.ReadLines("/proc/meminfo").Select(line => line.Split(':'))
        .ToDictionary(pair => pair[0], pair => double.Parse(pair[1].Trim().Split(' ')[0]));
    return 100 * (1 - kilobytes["MemAvailable"] / kilobytes["MemTotal"]);
}

// The first thermal zone that gives a temperature, in thousandths of a degree.
double? CpuTemp()
{
    const string thermal = "/sys/class/thermal";
    foreach (var zone in Directory.Exists(thermal) ? Directory.GetDirectories(thermal, "thermal_zone*") : [])
    {
        try { return long.Parse(File.ReadAllText(Path.Combine(zone, "temp"))) / 1000.0; }
        catch (IOException) { }
    }
    return null;
}
