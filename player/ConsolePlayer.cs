// The start: a console player that does the host's part in place of Unity. It builds the scene the
// app's scripts expect (one GameObject with stateMachine, SlotSystem and OTAUpdater, a GameObject for
// each of their public fields, the message prefabs, the background), runs frames, and reads one
// action a line: tap NAME, type NAME TEXT, pick NAME INDEX, check NAME on|off, slide NAME VALUE,
// back, wait SECONDS, show, get NAME. Each action is followed by 0.2 s of game time.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.UI;

public class ConsolePlayer
{
    public readonly GameObject App;

    public static void Main()
    {
        // Falls back to evvazo-phone under the temp folder; the loop ends at end of input, where
        // ReadLine gives null.
        var player = new ConsolePlayer(Environment.GetEnvironmentVariable("EVVAZO_PHONE_DIR") ?? Path.Combine(Path.GetTempPath(), "evvazo-phone"));
        string line;
        while ((line = Console.ReadLine()) != null)
            player.Do(line);
    }

    public ConsolePlayer(string phoneDir)
    {
        // Must come first: Reset clears the object list and sets Time.time to 0, so objects made
        // before it would drop out of the frame loop.
        PlayerLoop.Reset(phoneDir);
        SimulatedPeripheral.CreateNearby();

        App = new GameObject("App");
        var machine = App.AddComponent<stateMachine>();
        App.AddComponent<SlotSystem>();
        App.AddComponent<OTAUpdater>();

        var fields = typeof(stateMachine).GetFields(BindingFlags.Public | BindingFlags.Instance);
        // All screens exist before the loop, because ScreenOf may ask for a screen whose field
        // comes later.
        var screens = fields.Where(f => f.Name.EndsWith("_canvas")).ToDictionary(f => f.Name, f => new GameObject(f.Name));
        // The last non-station screen met in GetFields order; controls with no rule in ScreenOf go
        // under it, or under nothing while it is still null.
        GameObject section = null;
        foreach (var field in fields)
        {
            string name = field.Name;
            object value = null;
            if (screens.TryGetValue(name, out var screen))
            {
                // Station screens (one digit, or Ap) go under ConfigWifiMenu_canvas with only
                // station 1 shown, and they never become the section.
                if (Regex.IsMatch(name, "^ConfigWifi(Sta\\d|Ap)Menu_canvas$"))
                {
                    screen.transform.SetParent(screens["ConfigWifiMenu_canvas"].transform);
                    screen.SetActive(name == "ConfigWifiSta1Menu_canvas");
                }
                else section = screen;
                value = screen;
            }
            else if (field.FieldType == typeof(GameObject) && name.EndsWith("CanvasGo"))
                value = MessagePrefab(name, name.Contains("PasswordError") ? "Contraseña del dispositivo incorrecta." : "Enviando comando...");
            else if (field.FieldType == typeof(GameObject) || typeof(Component).IsAssignableFrom(field.FieldType))
            {
                var go = new GameObject(name);
                go.transform.SetParent(ScreenOf(name, section, screens)?.transform);
                value = field.FieldType == typeof(GameObject) ? go : Control(go, field.FieldType);
            }
            if (value != null) field.SetValue(machine, value);
        }

        var background = new GameObject("NodeNetwork");
        var network = background.AddComponent<NodeNetwork>();
        network.nodePrefab = new GameObject("Node");
        // As a prefab the node template stays out of Objects, so it gets no frames and Find skips
        // it; only its copies appear.
        PlayerLoop.MarkPrefab(network.nodePrefab);
        network.lineMaterial = new Material();
        // 0.2 s is six frames, so every script has had Start before the first action.
        PlayerLoop.Run(0.2f);
    }

    // The screen a control sits on: the section it is declared in, with the WiFi stations' own screens
    // and the buttons that open a screen from another one.
    static GameObject ScreenOf(string field, GameObject section, Dictionary<string, GameObject> screens)
    {
        // Only the start of the name counts: configWifiDhcp2_toggle gives station 2, configWifiSta
        // with no digit gives station 1, and configWifiChoose_dropdown matches nothing and falls
        // through to the later rules.
        var station = Regex.Match(field, "^config(WifiSta(\\d)?|WifiDhcp(\\d)?_toggle|WifiAp)");
        if (station.Success && field.StartsWith("configWifiAp")) return screens["ConfigWifiApMenu_canvas"];
        string number = station.Groups[2].Value + station.Groups[3].Value;
        if (station.Success) return screens["ConfigWifiSta" + (number == "" ? "1" : number) + "Menu_canvas"];
        if (Regex.IsMatch(field, "^config(AGNSS|FotaGsm|FotaWifi|Outputs)Button$")) return screens["ConfigMenu_canvas"];
        if (field == "disconnectButton") return screens["MainMenu_canvas"];
        return section;
    }

    static object Control(GameObject go, Type type)
    {
        if (type == typeof(Transform)) return go.AddComponent<RectTransform>();
        if (type == typeof(InputField)) go.AddComponent<Image>();
        // With sizeDelta 600 by 300 and a centred pivot, rect is (-300, -150, 600, 300), the box
        // PlotData draws in.
        if (type == typeof(TempGraphPlotter)) go.AddComponent<RectTransform>().sizeDelta = new Vector2(600, 300);
        var control = go.AddComponent(type);
        // Range 0 to 100; with the default maxValue of 1, slide 50 would clamp to 1.
        if (control is Slider slider) slider.maxValue = 100;
        // Index 6 is AP. Other dropdowns get DropdownConValor entries but keep an empty options
        // list, so pick on them leaves value at 0.
        if (control is Dropdown dropdown && go.name == "configWifiChoose_dropdown")
            dropdown.options.AddRange(new[] { "WiFi 1", "WiFi 2", "WiFi 3", "WiFi 4", "WiFi 5", "WiFi 6", "AP" }.Select(t => new Dropdown.OptionData(t)));
        else if (control is Dropdown)
            go.AddComponent<DropdownConValor>().opciones.AddRange(Enumerable.Range(0, 3).Select(i => new OpcionDropdown { textoVisible = "Opción " + i, valorInterno = i }));
        return control;
    }

    static GameObject MessagePrefab(string name, string text)
    {
        var prefab = new GameObject(name);
        var message = prefab.AddComponent<MessageCanvas>();
        message.MessageText = new GameObject("Text", typeof(Text)).GetComponent<Text>();
        message.MessageText.text = text;
        message.TimeSlider = new GameObject("TimeBar", typeof(Slider)).GetComponent<Slider>();
        message.BackgroundImage = new GameObject("Background", typeof(Image)).GetComponent<Image>();
        foreach (Component part in new Component[] { message.MessageText, message.TimeSlider, message.BackgroundImage })
            part.transform.SetParent(prefab.transform);
        // Done after the children are attached, since MarkPrefab only walks the children present
        // at the time of the call.
        PlayerLoop.MarkPrefab(prefab);
        return prefab;
    }

    public void Do(string line)
    {
        line = line.Trim();
        // Blank and # lines return before any frames run; every other line, even a failed one, is
        // followed by 0.2 s.
        if (line == "" || line.StartsWith("#")) return;
        string verb = line.Split(' ')[0];
        string rest = line.Substring(verb.Length).Trim();
        // tap and get take the whole rest, so a button label with spaces works; for type ssid My
        // Net the target is ssid and the argument is My Net.
        string target = verb == "tap" || verb == "get" ? rest : rest.Split(' ')[0];
        string argument = rest.Substring(target.Length).Trim();
        try
        {
            Act(verb, target, argument);
        }
        catch (Exception e)
        {
            // The error is printed, the inner exception when there is one, and the session goes
            // on.
            Console.WriteLine("[error] " + line + ": " + (e.InnerException ?? e).Message);
        }
        PlayerLoop.Run(0.2f);
    }

    void Act(string verb, string target, string argument)
    {
        switch (verb)
        {
            // These need no visible object; wait reads its seconds from the target word, with a
            // dot as the decimal sign.
            case "back": PlayerLoop.PressKey(KeyCode.Escape); return;
            case "wait": PlayerLoop.Run(float.Parse(target, CultureInfo.InvariantCulture)); return;
            case "show": Show(); return;
            case "get": Console.WriteLine(target + " = " + Value(Find(target, false))); return;
        }
        // Looked up before the verb is checked, so an unknown verb on a missing target reports not
        // found; a control without the expected component gives a null reference, which Do
        // reports.
        var go = Find(target, true);
        switch (verb)
        {
            case "tap": go.GetComponent<Button>().onClick.Invoke(); break;
            case "type": go.GetComponent<InputField>().text = argument; break;
            case "pick": go.GetComponent<Dropdown>().value = int.Parse(argument); break;
            case "check": go.GetComponent<Toggle>().isOn = argument == "on"; break;
            case "slide": go.GetComponent<Slider>().value = float.Parse(argument, CultureInfo.InvariantCulture); break;
            default: Console.WriteLine("[error] unknown action: " + verb); break;
        }
    }

    void Show()
    {
        // Messages are listed whether active or not, as long as they are not templates or
        // destroyed.
        foreach (var go in PlayerLoop.Objects.Where(o => o.activeInHierarchy && (o.name.EndsWith("_canvas") || o.name == "SlotPanel")))
            Console.WriteLine("screen: " + go.name);
        foreach (var go in PlayerLoop.Objects.Where(o => o.GetComponent<MessageCanvas>() != null))
            Console.WriteLine("message: " + go.GetComponent<MessageCanvas>().MessageText.text.Replace("\n", " | "));
    }

    // A GameObject by name, by the text its button shows, or by a path parent/child.
    GameObject Find(string path, bool visible)
    {
        // Earlier parts must be ancestors in that order, at any depth; the first active match
        // wins, and with visible false an inactive one is returned when no active one exists.
        var parts = path.Split('/');
        var found = PlayerLoop.Objects.Where(o => Names(o).Contains(parts[parts.Length - 1]) && Under(o.transform.parent, parts, parts.Length - 2)).ToList();
        var shown = found.FirstOrDefault(o => o.activeInHierarchy);
        if (shown == null && (visible || found.Count == 0))
            throw new Exception(found.Count == 0 ? "not found" : "not on screen");
        return shown ?? found[0];
    }

    static IEnumerable<string> Names(GameObject go)
    {
        yield return go.name;
        // So that tap can name a button by any label on it or below it.
        if (go.GetComponent<Button>() != null)
            foreach (var text in Texts(go)) yield return text.text;
    }

    static IEnumerable<Text> Texts(GameObject go) =>
        go.transform.children.SelectMany(c => Texts(c.gameObject)).Prepend(go.GetComponent<Text>()).Where(t => t != null);

    /// <summary>
    /// Climbs until an ancestor is named parts[index], then searches above it for the previous
    /// part; for a/b/c, c must lie under some b, which lies under some a.
    /// </summary>
    static bool Under(Transform parent, string[] parts, int index)
    {
        if (index < 0) return true;
        for (; parent != null; parent = parent.parent)
            if (parent.gameObject.name == parts[index]) return Under(parent.parent, parts, index - 1);
        return false;
    }

    /// <summary>
    /// The first matching component decides; a dropdown gives a value such as 6 (AP), and other
    /// objects give their texts joined by bars, empty when they have none.
    /// </summary>
    static string Value(GameObject go)
    {
        if (go.GetComponent<InputField>() is InputField input) return input.text;
        if (go.GetComponent<Toggle>() is Toggle toggle) return toggle.isOn ? "on" : "off";
        if (go.GetComponent<Slider>() is Slider slider) return slider.value.ToString(CultureInfo.InvariantCulture);
        if (go.GetComponent<Dropdown>() is Dropdown dropdown) return dropdown.value + (dropdown.options.Count > dropdown.value ? " (" + dropdown.options[dropdown.value].text + ")" : "");
        if (go.GetComponent<LineRenderer>() is LineRenderer line) return line.positionCount + " points";
        return string.Join(" | ", Texts(go).Select(t => t.text.Replace("\n", " | ")));
    }
}
