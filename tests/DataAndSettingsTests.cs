/*
 * Drives the app through Session against the simulated WM2 tracker and checks both ends of each
 * exchange: what the screens show after a read, and what the tracker's Sections, Outputs or
 * Password hold after a send. Each test gets a Session from ConnectedTo and feeds it scripted
 * steps such as tap, type, pick, slide, check, wait, back and show. It then asserts on screen text
 * through Get, on the tracker's Received commands or on its stored state. Read-back checks first
 * overwrite the field with a blank or a different value, so the value seen afterwards can only
 * have come from the device reply.
 */
using System.Globalization;
using System.Linq;
using Xunit;

public class DataAndSettingsTests
{
    /// <summary>
    /// Parses the text after the last space with the invariant culture, so '.' is the decimal
    /// point: a label ending in " 21.47" gives 21.47. A text with no space is parsed whole, since
    /// LastIndexOf gives -1 and the substring then starts at 0.
    /// </summary>
    static float Number(string text) => float.Parse(text.Substring(text.LastIndexOf(' ') + 1), CultureInfo.InvariantCulture);

    [Fact]
    public void DataScreensShowTheDeviceReadings()
    {
        var s = Session.ConnectedTo("EVVAZO WM2 865432101234567");
        // Setting output 1 on the tracker makes the BAS_DATA reply carry io_out=100, while io_in
        // is fixed at 1011110; the on/off texts asserted below are how the app shows those two
        // strings.
        s.Tracker.Outputs[0] = '1';
        s.Run("tap showDataButton", "tap showBasDataButton", "wait 2");
        // The IMEI is the last 15 characters of the tracker's name, and the 14 satellites in view
        // come from the fixed gpsV value of the reply.
        Assert.Equal("IMEI: 865432101234567", s.Get("Bas_imei_text"));
        Assert.Equal("Firmware: WM2-1.4.2", s.Get("Bas_firmware_text"));
        Assert.Equal("Satelites en vista: 14", s.Get("Bas_gnss_view_text"));
        Assert.Equal("on", s.Get("Bas_in_ign_text"));
        Assert.Equal("on", s.Get("Bas_in_1_text"));
        Assert.Equal("off", s.Get("Bas_in_2_text"));
        Assert.Equal("off", s.Get("Bas_out_1_text"));
        Assert.Equal("on", s.Get("Bas_out_2_text"));

        // Oil pressure 310, engine time 5400 and 9.8 km per litre are fixed values in the FMS_DATA
        // reply, while the rpm-based keys and fuel level change with Time.time, so only fixed keys
        // are asserted.
        s.Run("back", "tap showFmsDataButton", "wait 2");
        Assert.Equal("\tPresión de aceite [KPa]: 310", s.Get("Fms_oil_presure_text"));
        Assert.Equal("\tTiempo de motor en marcha [m][s]: 5400", s.Get("Fms_engine_time_text"));
        Assert.Equal("\tKm por litro [Km/litros]: 9.8", s.Get("Fms_fuel_rate_2_text"));

        // Ten seconds must produce exactly three +TMP_DATA; requests, matched whole because
        // Received stores each command trimmed and without its terminator. Each request is
        // answered with temp1 = 21 + 3·sin(t/6), rounded to two places, so the readings vary over
        // time and min < max can hold.
        s.Run("back", "tap showTmpDataButton", "wait 10");
        Assert.Equal(3, s.Tracker.Received.Count(c => c == "+TMP_DATA;"));
        Assert.Equal("3 points", s.Get("graphPlotter"));
        float now = Number(s.Get("Tmp_temperature_text")), max = Number(s.Get("Tmp_temperature_max_text")), min = Number(s.Get("Tmp_temperature_min_text"));
        Assert.True(min <= now && now <= max && min < max);
        // Whatever the three readings were, the lowest and highest are expected at y -150 and 150,
        // and the first and last points at x -300 and 300.
        var plot = UnityEngine.PlayerLoop.Objects.Single(o => o.name == "graphPlotter").GetComponent<UnityEngine.LineRenderer>();
        var ys = Enumerable.Range(0, 3).Select(i => plot.GetPosition(i).y).ToList();
        Assert.Equal(new[] { -150f, 150f }, new[] { ys.Min(), ys.Max() });
        Assert.True(plot.GetPosition(0).x == -300f && plot.GetPosition(2).x == 300f);
    }

    [Theory]
    [InlineData("configServerButton", "configServer", "configServerName_input", "gps.nuevo.com", "SERVER", "srv")]
    [InlineData("configServiceButton", "configService", "configServiceUsr_input", "flota", "SERVICE", "usr")]
    [InlineData("configDeviceButton", "configDevice", "configDeviceMaxSpeed_input", "95", "DEVICE", "maxSpeed")]
    [InlineData("configAccButton", "configAcc", "configAccRestTime_input", "450", "ACC", "t2")]
    [InlineData("configCanBusButton", "configFms", "configFmsRpm_input", "2500", "FMS", "rpm")]
    [InlineData("configOneWireButton", "configOneWire", "configOneWireTempOffset_input", "-5", "ONEWIRE", "offset")]
    [InlineData("configBluetoothButton", "configBluetooth", "configBluetoothReportTime_input", "45", "BT", "rtime")]
    [InlineData("configAGNSSButton", "configAGNSS", "configAGNSSServer_input", "agnss.nuevo.com", "AGNSS", "srvA")]
    [InlineData("configFotaGsmButton", "configFotaGsm", "configFotaGsmVersion_input", "2.0.1", "FOTA_GSM", "fv")]
    [InlineData("configFotaWifiButton", "configFotaWifi", "configFotaWifiPath_input", "/fw/nuevo.bin", "FOTA_WIFI", "path")]
    public void SettingsScreenSendsWhatWasTypedAndAReadBringsItBack(string open, string screen, string field, string value, string section, string key)
    {
        var s = Session.ConnectedTo("EVVAZO WM2 865432101234567");
        // Reading first fills the screen from the tracker's factory section, so only the one field
        // typed next differs from what the device holds.
        s.Run("tap changeConfigButton", "tap " + open, "tap " + screen + "ReadFromDevice_button", "wait 1");
        s.Run("type " + field + " " + value, "tap " + screen + "SendToDevice_button", "wait 1");
        // The simulator's _SET handler stores every key of the command except cn into the named
        // section, creating the section if absent, so the typed value must land under exactly this
        // section and key.
        Assert.Equal(value, s.Tracker.Sections[section][key]);
        // Blanking the field before the second read makes the value checked next come from the
        // _GET reply rather than from what was typed.
        s.Run("type " + field + " ", "tap " + screen + "ReadFromDevice_button", "wait 1");
        Assert.Equal(value, s.Get(field));
    }

    [Fact]
    public void AccSlidersReachTheDeviceWithADecimalPointOnACommaLocale()
    {
        var s = Session.ConnectedTo("EVVAZO WM2 865432101234567");
        var culture = CultureInfo.CurrentCulture;
        // es-ES uses a comma as its decimal separator, so a slider value formatted with the
        // current culture would read 2,5. The finally block restores the culture so later code on
        // this thread runs as before.
        CultureInfo.CurrentCulture = new CultureInfo("es-ES");
        try
        {
            s.Run("tap changeConfigButton", "tap configAccButton", "tap configAccReadFromDevice_button", "wait 1", "slide configAccTriggerValue_slider 2.5", "tap configAccSendToDevice_button", "wait 1");
        }
        finally
        {
            CultureInfo.CurrentCulture = culture;
        }
        Assert.Equal("2.5", s.Tracker.Sections["ACC"]["a"]);
    }

    [Fact]
    public void WifiStationsAndApAreSentAndReadBackThroughTheChosenScreen()
    {
        var s = Session.ConnectedTo("EVVAZO WM2 865432101234567");
        // Dropdown entry 4 selects station 5. FactoryReset names each WIFI_n network redn, so red5
        // shows that the read went to section WIFI_5.
        s.Run("tap changeConfigButton", "tap configWiFiButton", "pick configWifiChoose_dropdown 4", "tap configWifiReadFromDevice_button", "wait 1");
        Assert.Equal("red5", s.Get("configWifiSta5Ssid_input"));
        // Turning DHCP off must reach the device as dhcp=0 in WIFI_5.
        s.Run("type configWifiSta5Ssid_input taller", "check configWifiDhcp5_toggle off", "type configWifiSta5Ip4_input 20", "tap configWifiSendToDevice_button", "wait 1");
        Assert.Equal("taller", s.Tracker.Sections["WIFI_5"]["ssid"]);
        Assert.Equal("0", s.Tracker.Sections["WIFI_5"]["dhcp"]);
        // Clearing the SSID and turning the toggle back on before reading proves that the taller
        // and off values checked below came from the reply.
        s.Run("type configWifiSta5Ssid_input ", "check configWifiDhcp5_toggle on", "tap configWifiReadFromDevice_button", "wait 1");
        Assert.Equal("taller", s.Get("configWifiSta5Ssid_input"));
        Assert.Equal("off", s.Get("configWifiDhcp5_toggle"));

        // Entry 6 switches to the access point screen, whose fields map to WIFI_AP. The factory
        // values there are ps=evvazo1234 and ips3=4, and they are changed here to nueva123 and 9.
        s.Run("pick configWifiChoose_dropdown 6", "tap configWifiReadFromDevice_button", "wait 1");
        s.Run("type configWifiApPassword_input nueva123", "type configWifiApIp3_input 9", "tap configWifiSendToDevice_button", "wait 1");
        Assert.Equal("nueva123", s.Tracker.Sections["WIFI_AP"]["ps"]);
        s.Run("type configWifiApPassword_input ", "type configWifiApIp3_input ", "tap configWifiReadFromDevice_button", "wait 1");
        Assert.Equal("nueva123", s.Get("configWifiApPassword_input"));
        Assert.Equal("9", s.Get("configWifiApIp3_input"));
        Assert.Contains("screen: ConfigWifiApMenu_canvas", s.Run("show"));
    }

    [Fact]
    public void OutputsAreSentAndReadAllThreeInTurn()
    {
        var s = Session.ConnectedTo("EVVAZO WM2 865432101234567");
        // The three outputs are separate sections OUTPUT_1 to OUTPUT_3, each starting with
        // secOff=5 and mode=0.
        s.Run("tap changeConfigButton", "tap configOutputsButton", "tap configOutputsReadFromDevice_button", "wait 2");
        Assert.Contains("message: Salidas leídas con éxito.", s.Run("show"));
        s.Run("type configOutput3SecOff_input 12", "pick configOutput2Mode_dropdown 2", "tap configOutputsSendToDevice_button", "wait 2");
        Assert.Contains("message: Salidas configuradas con éxito.", s.Run("show"));
        Assert.Equal("12", s.Tracker.Sections["OUTPUT_3"]["secOff"]);
        Assert.Equal("2", s.Tracker.Sections["OUTPUT_2"]["mode"]);
        // Typing 0 and picking entry 0 before the read means 12 and entry 2 can only return from
        // OUTPUT_3 and OUTPUT_2; entry 2 is shown with its label as "2 (Opción 2)".
        s.Run("type configOutput3SecOff_input 0", "pick configOutput2Mode_dropdown 0", "tap configOutputsReadFromDevice_button", "wait 2");
        Assert.Equal("12", s.Get("configOutput3SecOff_input"));
        Assert.Equal("2 (Opción 2)", s.Get("configOutput2Mode_dropdown"));
    }

    [Fact]
    public void EmptyOrOutOfRangeFieldShowsTheValidatorMessageAndSendsNothing()
    {
        var s = Session.ConnectedTo("EVVAZO WM2 865432101234567");
        // The port field's Image colour is captured before any refusal, so the end of the test can
        // check that it was restored.
        var port = UnityEngine.PlayerLoop.Objects.Single(o => o.name == "configServerPort_input").GetComponent<UnityEngine.UI.Image>();
        var color = port.color;
        // A blank server name and port 70000, which is above 65535, fail together, and the two
        // messages are joined by " | " into one message line.
        s.Run("tap changeConfigButton", "tap configServerButton", "type configServerName_input  ", "type configServerPort_input 70000", "tap configServerSendToDevice_button");
        string shown = s.Run("show");
        Assert.Contains("message: Servidor no puede estar vacío. | Puerto debe estar entre 1 y 65535.", shown);
        // A second refusal while the field is still marked leaves it back in its colour once both end
        s.Run("tap configServerSendToDevice_button", "wait 4");
        Assert.Equal(color, port.color);
        // Gateway octet 256 is over 255; the field Gw2 is reported as octet 2 of WiFi 1.
        s.Run("back", "tap configWiFiButton", "type configWifiStaGw2_input 256", "tap configWifiSendToDevice_button", "wait 1");
        Assert.Contains("WiFi 1 Gateway octeto 2 debe estar entre 0 y 255.", s.Run("show"));
        // Received holds every complete command the tracker got, so the absence of any _SET entry
        // means neither refused screen sent anything.
        Assert.DoesNotContain(s.Tracker.Received, c => c.Contains("_SET"));
    }

    [Fact]
    public void MissingKeyInAReplyLeavesItsDefault()
    {
        var s = Session.ConnectedTo("EVVAZO WM2 865432101234567");
        // With port removed from SERVER and srv removed from FOTA_GSM, the _GET replies simply
        // omit those keys, because Text writes only the pairs a section holds.
        s.Tracker.Sections["SERVER"].Remove("port");
        s.Tracker.Sections["FOTA_GSM"].Remove("srv");
        s.Run("tap changeConfigButton", "tap configServerButton", "tap configServerReadFromDevice_button", "wait 1");
        // The missing keys leave their fields at 0 and empty, while the keys still present are
        // read as usual: gps.example.com here and port 21 below.
        Assert.Equal("0", s.Get("configServerPort_input"));
        Assert.Equal("gps.example.com", s.Get("configServerName_input"));
        s.Run("back", "tap configFotaGsmButton", "tap configFotaGsmReadFromDevice_button", "wait 1");
        Assert.Equal("", s.Get("configFotaGsmServer_input"));
        Assert.Equal("21", s.Get("configFotaGsmPort_input"));
    }

    [Fact]
    public void PasswordChangeWorksAndTheOldPasswordThenFails()
    {
        var s = Session.ConnectedTo("EVVAZO WM2 865432101234567");
        // PASSWORD_SET succeeds only when pass equals the current password and npass is non-empty
        // and equal to rpass. Its +PASS_SET_OK; reply is shown after the app's own text.
        s.Run("tap passwordChangeButton", "type oldPassword_input DEVICE_PASSWORD", "type newPassword_input Clave2024", "type repeatPassword_input Clave2024", "tap passwordChangeAcept_button", "wait 1");
        Assert.Contains("message: Cambio de contraseña con éxito. | +PASS_SET_OK;", s.Run("show"));
        Assert.Equal("Clave2024", s.Tracker.Password);

        // Because the tracker's password is now Clave2024, this read fails the _GET pass check
        // with +PASSWORD_ERROR;, and the app shows its wrong-password message.
        s.Run("back", "tap changeConfigButton", "tap configBluetoothButton", "tap configBluetoothReadFromDevice_button", "wait 1");
        Assert.Contains("message: Contraseña del dispositivo incorrecta.", s.Run("show"));
        // Once the new password is entered in devicePasswordText, the read succeeds; 60 is BT's
        // factory rtime, and the field was blanked first.
        s.Run("type devicePasswordText Clave2024", "type configBluetoothReportTime_input ", "tap configBluetoothReadFromDevice_button", "wait 1");
        Assert.Equal("60", s.Get("configBluetoothReportTime_input"));
    }
}
