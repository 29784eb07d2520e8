using System;
using System.IO;
using System.Linq;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Runs the console player as a person would, on a fresh phone folder, and keeps what it printed.
public class Session
{
    /// <summary>
    /// Each session gets its own phone folder under the temp path, so files written by one test
    /// never turn up in another.
    /// </summary>
    public readonly string PhoneDir = Path.Combine(Path.GetTempPath(), "evvazo-test-" + Guid.NewGuid().ToString("N"));
    public readonly ConsolePlayer Player;
    readonly StringWriter output = new StringWriter();

    public Session()
    {
        // Console output is redirected for the whole process, which is why parallel test runs are
        // turned off for the assembly.
        Console.SetOut(output);
        Player = new ConsolePlayer(PhoneDir);
    }

    /// <summary>
    /// Single throws unless exactly one simulated tracker is nearby.
    /// </summary>
    public SimulatedTracker Tracker => SimulatedPeripheral.Nearby.OfType<SimulatedTracker>().Single();
    public SimulatedIdr Idr => SimulatedPeripheral.Nearby.OfType<SimulatedIdr>().Single();

    // Runs the lines and returns what they printed.
    public string Run(params string[] lines)
    {
        // Run returns only the text these lines printed, starting from this offset.
        int start = output.GetStringBuilder().Length;
        foreach (var line in lines) Player.Do(line);
        return output.ToString().Substring(start);
    }

    /// <summary>
    /// Takes the first "name = value" line. First throws if the player printed no such line.
    /// </summary>
    public string Get(string name) => Run("get " + name).Split('\n').First(l => l.StartsWith(name + " = ")).Substring(name.Length + 3);

    public string Connect(string device) => Run("wait 1", "tap " + device, "wait 1");

    public static Session ConnectedTo(string device)
    {
        var s = new Session();
        s.Connect(device);
        return s;
    }
}
