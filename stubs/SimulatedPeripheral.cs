// Stand-in for the devices near the phone: a simulated EVVAZO WM2 tracker, an IDR accessory and a
// speaker that is not EVVAZO's. They are reached only through the BLE stand-in. The tracker keeps its
// settings per section as key=value and answers the text protocol generically from what it holds;
// the IDR does the same with its line protocol.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using UnityEngine;

public class SimulatedPeripheral
{
    public const string UartService = "6e400001-b5a3-f393-e0a9-e50e24dcca9e";
    public const string UartRx = "6e400002-b5a3-f393-e0a9-e50e24dcca9e";
    public const string UartTx = "6e400003-b5a3-f393-e0a9-e50e24dcca9e";

    public static List<SimulatedPeripheral> Nearby = new List<SimulatedPeripheral>();

    public static void CreateNearby()
    {
        Nearby = new List<SimulatedPeripheral>
        {
            new SimulatedTracker("EVVAZO WM2 865432101234567", "C4:DE:E2:10:23:45"),
            new SimulatedIdr("EVVAZO IDR 0001", "C4:DE:E2:20:00:01"),
            new SimulatedPeripheral("BT Speaker", "F0:13:C3:7A:9B:2E", -71),
        };
    }

    public static SimulatedPeripheral Find(string address) => Nearby.FirstOrDefault(p => p.Address == address);

    public readonly string Name, Address;
    public readonly int Rssi;
    public bool Connected;
    public readonly List<string> Received = new List<string>();
    internal Action<byte[]> Notify;
    internal Action OnDisconnected;
    string received = "";

    public SimulatedPeripheral(string name, string address, int rssi)
    {
        Name = name;
        Address = address;
        Rssi = rssi;
    }

    public virtual bool HasUart => false;
    protected virtual string Terminator => "\n";
    protected virtual string Answer(string command) => null;

    internal void Receive(string text)
    {
        received += text;
        int end;
        while ((end = received.IndexOf(Terminator, StringComparison.Ordinal)) >= 0)
        {
            string command = received.Substring(0, end).Trim();
            received = received.Substring(end + Terminator.Length);
            Received.Add(command);
            string reply = Answer(command);
            if (reply != null) Notify?.Invoke(Encoding.UTF8.GetBytes(reply));
        }
    }

    internal void Disconnect()
    {
        if (!Connected) return;
        Connected = false;
        Notify = null;
        received = "";
        Debug.Log("[" + Name + "] la app cerró la conexión BLE");
        OnDisconnected?.Invoke();
    }
}

public class SimulatedTracker : SimulatedPeripheral
{
    static readonly string[] Factory =
    {
        "SERVER:srv=gps.example.com;port=5000;p=0",
        "SERVICE:apn=internet.movil;usr=;pass=;mode=0",
        "DEVICE:ignOnTime=60;ignOffTime=3600;cornerAngle=30;maxSpeed=120;speeding=110;speedingTr=10;wifi=0;bt=1",
        "ACC:a=10;d=5;t=100;t2=300;on=1",
        "FMS:p=0;fcm=0;rpm=3000;tmp=90;ign=0;mcp=0",
        "ONEWIRE:rTime=60;on=0;offset=0",
        "BT:rtime=60",
        "WIFI_AP:ssid=EVVAZO_AP;ps=evvazo1234;ips1=192;ips2=168;ips3=4;ips4=1",
        "AGNSS:srvA=agnss.example.com;portA=8080;modeA=2;lat=-34.603722;lon=-58.381592",
        "FOTA_GSM:fv=1.4.2;srv=fota.example.com;port=21;au=0",
        "FOTA_WIFI:srv=fota.example.com;path=/fw/wm2.bin;port=80",
    };

    public readonly string Imei;
    public string Password = "DEVICE_PASSWORD";
    public string Firmware = "WM2-1.4.2";
    public Dictionary<string, Dictionary<string, string>> Sections;
    public List<string> Whitelist;
    public char[] Outputs = { '0', '0', '0' };
    public byte[] Image;
    List<byte> incoming = new List<byte>();
    int expectedSize;

    public SimulatedTracker(string name, string address) : base(name, address, -58)
    {
        Imei = name.Substring(name.Length - 15);
        FactoryReset();
    }

    public override bool HasUart => true;
    protected override string Terminator => "\n$$ENDBLE$$";

    void FactoryReset()
    {
        Sections = Factory.ToDictionary(s => s.Substring(0, s.IndexOf(':')), s => Pairs(s.Substring(s.IndexOf(':') + 1)));
        for (int n = 1; n <= 6; n++)
            Sections["WIFI_" + n] = Pairs("ssid=red" + n + ";ps=;ips1=0;ips2=0;ips3=0;ips4=0;ipg1=0;ipg2=0;ipg3=0;ipg4=0;dhcp=1");
        for (int n = 1; n <= 3; n++)
            Sections["OUTPUT_" + n] = Pairs("tr_on=0;tr_off=0;secOn=5;secOff=5;mode=0");
        Password = "DEVICE_PASSWORD";
        Whitelist = new List<string> { "C4:DE:E2:20:00:01" };
    }

    static Dictionary<string, string> Pairs(string text) =>
        text.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries).Where(p => p.Contains('='))
            .GroupBy(p => p.Substring(0, p.IndexOf('=')).Trim())
            .ToDictionary(g => g.Key, g => g.Last().Substring(g.Last().IndexOf('=') + 1).Trim());

    static string Text(IEnumerable<KeyValuePair<string, string>> values) => string.Concat(values.Select(kv => kv.Key + "=" + kv.Value + ";"));

    static string F(double value) => value.ToString("0.######", CultureInfo.InvariantCulture);

    protected override string Answer(string command)
    {
        if (!command.StartsWith("+")) return "+ERROR:" + command + ";";
        int sep = command.IndexOfAny(new[] { ':', ';' });
        string name = sep < 0 ? command.Substring(1) : command.Substring(1, sep - 1);
        string body = sep < 0 ? "" : command.Substring(sep + 1);
        var args = Pairs(body);
        float t = Time.time;

        if (name.EndsWith("_GET"))
        {
            if (!args.TryGetValue("pass", out var pass) || pass != Password) return "+PASSWORD_ERROR;";
            string section = name.Substring(0, name.Length - 4);
            if (section == "WHITELIST") return "+WHITELIST_GET:" + string.Join(",", Whitelist) + ";";
            if (section == "BTDETECTED")
                return "+BTDETECTED_GET:" + string.Concat(Nearby.Where(p => p != this).Select(p => "\naddr=" + p.Address + ",rssi=" + p.Rssi)) + ";";
            if (!Sections.TryGetValue(section, out var held)) return null;
            return "+" + name + ":" + Imei + ";" + Text(held);
        }
        if (name.EndsWith("_SET") && name != "PASSWORD_SET")
        {
            string section = name.Substring(0, name.Length - 4);
            if (!Sections.TryGetValue(section, out var held)) Sections[section] = held = new Dictionary<string, string>();
            foreach (var kv in args.Where(kv => kv.Key != "cn")) held[kv.Key] = kv.Value;
            return "+" + name + "_OK;";
        }
        switch (name)
        {
            case "PASSWORD_SET":
                if (!args.TryGetValue("pass", out var old) || old != Password) return "+PASSWORD_ERROR;";
                if (!args.TryGetValue("npass", out var npass) || npass == "" || npass != args.GetValueOrDefault("rpass")) return "+PASS_SET_ERROR;";
                Password = npass;
                return "+PASS_SET_OK;";
            case "BAS_DATA":
                return "+BAS_DATA:" + Imei + ";" + Text(new Dictionary<string, string>
                {
                    ["imei"] = Imei, ["firm"] = Firmware, ["timestamp"] = DateTimeOffset.UtcNow.ToUnixTimeSeconds().ToString(),
                    ["gpsS"] = (8 + (int)(t / 10) % 4).ToString(), ["gpsV"] = "14", ["gsmS"] = (18 + (int)(t / 7) % 5).ToString(),
                    ["lat"] = F(-34.603722 + t * 1e-5), ["lon"] = F(-58.381592 + t * 1e-5), ["alt"] = "25",
                    ["spd"] = F(Math.Round(40 + 10 * Math.Sin(t / 5), 1)), ["heading"] = F((int)(t * 3) % 360),
                    ["accX"] = F(Math.Round(0.02 * Math.Sin(t), 3)), ["accY"] = "0.01", ["accZ"] = "0.98",
                    ["pitch"] = "1.5", ["roll"] = "-0.5",
                    ["io_in"] = "1011110", ["io_out"] = new string(Outputs),
                });
            case "FMS_DATA":
                double rpm = Math.Round(1500 + 500 * Math.Sin(t / 4));
                return "+FMS_DATA:" + Imei + ";" + Text(new Dictionary<string, string>
                {
                    ["el"] = F(Math.Round(rpm / 40)), ["et"] = "88", ["op"] = "310", ["map"] = "101", ["rpm"] = F(rpm),
                    ["sp"] = F(Math.Round(rpm / 30)), ["ert"] = "5400", ["acc"] = F(Math.Round(rpm / 60)), ["fl"] = F(Math.Round(75 - t / 60, 1)),
                    ["tfc"] = F(Math.Round(1520.5 + t / 100, 2)), ["odo"] = F(Math.Round(48210 + t / 90, 1)),
                    ["lh"] = "6.2", ["kml"] = "9.8", ["lr"] = "0.4",
                });
            case "TMP_DATA":
                return "+TMP_DATA:" + Imei + ";temp1=" + F(Math.Round(21 + 3 * Math.Sin(t / 6), 2)) + ";";
            case "OUTPUT":
                int output = int.Parse(args["o_p"]) - 1;
                Outputs[output] = args["o_s"] == "1" ? '1' : '0';
                return "+OUTPUT_SET_OK;";
            case "WHITELIST_ADD":
                if (!Whitelist.Contains(args["addr"])) Whitelist.Add(args["addr"]);
                return "+WHITELIST_ADD_OK;";
            case "WHITELIST_DEL":
                return Whitelist.Remove(args["addr"]) ? "+WHITELIST_DEL_OK;" : "+WHITELIST_DEL_ERROR;";
            case "FACTORY_RESET":
                FactoryReset();
                return "+FACTORY_SET_OK;";
            case "RESET_ESP":
            case "RESET_GSM":
            case "MEM_CLR":
                return "+" + name + "_OK;";
            case "OTA_START":
                expectedSize = int.Parse(args["size"]);
                incoming = new List<byte>();
                return "+OTA_START_OK;";
            case "OTA_DATA":
                incoming.AddRange(Convert.FromBase64String(body.TrimEnd(';')));
                return "+OTA_DATA_OK:" + incoming.Count + ";";
            case "OTA_END":
                if (incoming.Count != expectedSize) return "+OTA_END_ERROR:" + incoming.Count + ";";
                Image = incoming.ToArray();
                return "+OTA_END_OK;";
        }
        return "+ERROR:" + name + ";";
    }
}

public class SimulatedIdr : SimulatedPeripheral
{
    public Dictionary<string, string> Values = new Dictionary<string, string>
    {
        ["IMEI"] = "000000000000000", ["RESEND"] = "60", ["GRACE"] = "30", ["WIFI"] = "",
    };
    public bool WifiOn;

    public SimulatedIdr(string name, string address) : base(name, address, -64) { }

    public override bool HasUart => true;

    protected override string Answer(string command)
    {
        if (command == "WIFI_ON")
        {
            if (Values["WIFI"] == "") return "WIFI_ERROR";
            WifiOn = true;
            return "WIFI_IP:169.254." + (Values["WIFI"].Length % 250 + 1) + "." + (Name.Length % 250 + 1);
        }
        if (command == "WIFI_OFF")
        {
            WifiOn = false;
            return "WIFI_OFF";
        }
        if (command.StartsWith("GET_") && Values.TryGetValue(command.Substring(4), out var value))
            return command.Substring(4) + ":" + value;
        int colon = command.IndexOf(':');
        if (command.StartsWith("SET_") && colon > 4)
        {
            string key = command.Substring(4, colon - 4);
            Values[key] = command.Substring(colon + 1);
            return key + "_OK";
        }
        return "ERROR:" + command;
    }
}
