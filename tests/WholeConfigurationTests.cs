/*
 * Exercises the whole-configuration operations: read all, send all, export and import of a JSON
 * file in Download, and numbered slots. Tests change the simulated tracker's Sections and
 * Whitelist directly, then run a read or a send and compare screen fields with device values.
 * Failure cases remove a section or type values that a screen refuses. They then check that the
 * summary message names exactly the failed steps.
 */
using System.IO;
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;

public class WholeConfigurationTests
{
    [Fact]
    public void ReadAllFillsEveryScreenAndReportsSuccess()
    {
        var s = Session.ConnectedTo("EVVAZO WM2 865432101234567");
        s.Tracker.Sections["SERVICE"]["apn"] = "apn.leida";
        s.Tracker.Sections["WIFI_6"]["ssid"] = "sexta";
        s.Tracker.Sections["OUTPUT_3"]["tr_on"] = "77";
        // These four values differ from the tracker's starting data, so each can only appear on
        // screen if read all fetched it.
        s.Tracker.Whitelist.Add("AA:BB:CC:DD:EE:FF");
        // Read all is tapped while the reply to the main menu's +BAS_DATA poll is on its way
        while (!s.Tracker.Received.Contains("+BAS_DATA;")) PlayerLoop.Frame();
        s.Run("tap readFromDeviceConfigButton", "wait 1");
        // One second in, the progress text still starts with "Leyendo", so the read is under way;
        // four more seconds complete it.
        Assert.StartsWith("Leyendo ", s.Get("ProgressText"));
        s.Run("wait 4");
        Assert.Contains("message: Configuración leída con éxito.", s.Run("show"));
        Assert.Equal("apn.leida", s.Get("configServiceApn_input"));
        Assert.Equal("sexta", s.Get("configWifiSta6Ssid_input"));
        Assert.Equal("77", s.Get("configOutput3TrOn_input"));
        // The untouched AGNSS latitude is filled as well, shown with six decimals.
        Assert.Equal("-34.603722", s.Get("configAGNSSLat_input"));
        Assert.Equal("C4:DE:E2:20:00:01 | AA:BB:CC:DD:EE:FF", s.Get("whitelistContent"));
        s.Run("tap changeConfigButton", "tap configWiFiButton");
        string shown = s.Run("show");
        // After a read, the WiFi menu opens on the station 1 screen and not the AP screen.
        Assert.Contains("screen: ConfigWifiSta1Menu_canvas", shown);
        Assert.DoesNotContain("screen: ConfigWifiApMenu_canvas", shown);
    }

    [Fact]
    public void ReadAllListsAStepWithoutReplyAsFailed()
    {
        var s = Session.ConnectedTo("EVVAZO WM2 865432101234567");
        s.Tracker.Sections.Remove("FOTA_GSM");
        s.Run("tap readFromDeviceConfigButton", "wait 12");
        // Only FOTA GSM is named, and the FOTA WiFi path still gets filled, so one step without a
        // reply does not stop the later steps.
        Assert.Contains("message: Lectura completada con errores. | No se pudo obtener: FOTA GSM", s.Run("show"));
        Assert.Equal("/fw/wm2.bin", s.Get("configFotaWifiPath_input"));
    }

    [Fact]
    public void ReadAllWithAWrongPasswordListsEveryStepAsNotRead()
    {
        var s = Session.ConnectedTo("EVVAZO WM2 865432101234567");
        s.Run("type devicePasswordText WRONG", "tap readFromDeviceConfigButton", "wait 5");
        string shown = s.Run("show");
        Assert.Contains("message: Contraseña del dispositivo incorrecta.", shown);
        // With a wrong password, nine step names from SERVER to WIFI 1 are listed as not read,
        // alongside the password error.
        Assert.Contains("message: Lectura completada con errores. | No se pudo obtener: SERVER, SERVICE, DEVICE, ACC, CAN, 1W, BT, WL, WIFI 1", shown);
    }

    [Fact]
    public void SendAllLeavesTheDeviceHoldingTheChangedFields()
    {
        var s = Session.ConnectedTo("EVVAZO WM2 865432101234567");
        s.Run("tap readFromDeviceConfigButton", "wait 5", "tap changeConfigButton");
        // Each change is typed on its own screen and left with back; the final two backs in the
        // next lines return to the menu that holds the send button.
        s.Run("tap configDeviceButton", "type configDeviceIgnOnTime_input 30", "back");
        // Picking dropdown index 1 shows the second station's fields, so the typed SSID ends up in
        // WIFI_2.
        s.Run("tap configWiFiButton", "pick configWifiChoose_dropdown 1", "type configWifiSta2Ssid_input segunda", "back");
        s.Run("tap configOutputsButton", "type configOutput1SecOn_input 8", "back", "back");
        s.Run("tap sendToDeviceConfigButton", "wait 1");
        Assert.StartsWith("Enviando ", s.Get("ProgressText"));
        s.Run("wait 1");
        Assert.Contains("message: Configuración enviada con éxito.", s.Run("show"));
        Assert.Equal("30", s.Tracker.Sections["DEVICE"]["ignOnTime"]);
        Assert.Equal("segunda", s.Tracker.Sections["WIFI_2"]["ssid"]);
        Assert.Equal("8", s.Tracker.Sections["OUTPUT_1"]["secOn"]);
        // srvA was not edited and keeps the value read earlier after the send.
        Assert.Equal("agnss.example.com", s.Tracker.Sections["AGNSS"]["srvA"]);
    }

    [Fact]
    public void SendAllListsASectionItsScreenRefusesAsFailed()
    {
        var s = Session.ConnectedTo("EVVAZO WM2 865432101234567");
        // Report time 0 and, in the next line, SecOff 300 are values their screens refuse. The
        // summary names BT and all three outputs, so one bad output field fails every output
        // section.
        s.Run("tap readFromDeviceConfigButton", "wait 5", "tap changeConfigButton", "tap configBluetoothButton", "type configBluetoothReportTime_input 0", "back");
        s.Run("tap configOutputsButton", "type configOutput3SecOff_input 300", "back", "back");
        s.Run("tap sendToDeviceConfigButton", "wait 5");
        Assert.Contains("message: Envío completado con errores. | No se pudo enviar: BT, OUTPUT 1, OUTPUT 2, OUTPUT 3", s.Run("show"));
        Assert.Equal("60", s.Tracker.Sections["BT"]["rtime"]);
        Assert.Equal("5", s.Tracker.Sections["OUTPUT_3"]["secOff"]);
        // The FOTA WiFi set is still sent after the failed sections, so the failures do not end
        // the send.
        Assert.Contains(s.Tracker.Received, c => c.StartsWith("+FOTA_WIFI_SET"));
    }

    [Fact]
    public void ExportThenImportBringsTheExportedValuesBack()
    {
        var s = Session.ConnectedTo("EVVAZO WM2 865432101234567");
        s.Run("tap importConfigButton");
        // Before any export, import reports that the configuration file is missing.
        Assert.Contains("message: No se encontró el archivo de configuración:", s.Run("show"));

        s.Run("tap readFromDeviceConfigButton", "wait 5", "tap exportConfigButton");
        Assert.True(File.Exists(Path.Combine(s.PhoneDir, "Download", "evvazo_config.json")));
        // Five fields on five screens are changed after the export; the import must bring each
        // back to its exported value.
        s.Run("tap changeConfigButton", "tap configServerButton", "type configServerName_input otro.com", "back", "tap configWiFiButton", "type configWifiStaSsid_input otra", "back");
        s.Run("tap configAGNSSButton", "type configAGNSSServer_input otro.agnss", "back", "tap configFotaWifiButton", "type configFotaWifiPath_input /otro.bin", "back");
        s.Run("tap configOutputsButton", "type configOutput2TrOn_input 1234", "back", "back");
        s.Run("tap importConfigButton");
        Assert.Contains("message: Configuración importada con éxito.", s.Run("show"));
        Assert.Equal("gps.example.com", s.Get("configServerName_input"));
        Assert.Equal("red1", s.Get("configWifiStaSsid_input"));
        Assert.Equal("agnss.example.com", s.Get("configAGNSSServer_input"));
        Assert.Equal("/fw/wm2.bin", s.Get("configFotaWifiPath_input"));
        Assert.Equal("0", s.Get("configOutput2TrOn_input"));

        // A file exported before it held the outputs: Unity reads the missing list as an empty one
        string path = Path.Combine(s.PhoneDir, "Download", "evvazo_config.json");
        // The regex replaces whatever sits inside the outputs brackets with an empty list, and the
        // import still reports success.
        File.WriteAllText(path, Regex.Replace(File.ReadAllText(path), "\"outputs\": \\[[^\\]]*\\]", "\"outputs\": []"));
        s.Run("wait 4", "tap importConfigButton");
        Assert.Contains("message: Configuración importada con éxito.", s.Run("show"));
    }

    [Fact]
    public void SlotSaveLoadExportAndDelete()
    {
        var s = Session.ConnectedTo("EVVAZO WM2 865432101234567");
        // Saving to slot 2 labels it with the typed name and the server read from the device.
        s.Run("tap readFromDeviceConfigButton", "wait 5", "type InputField flota", "tap SlotContainer_2/Guardar");
        Assert.Equal("SLOT 2: flota - gps.example.com", s.Get("SlotContainer_2/Label"));
        s.Run("tap changeConfigButton", "tap configAccButton", "type configAccSamplingTime_input 999", "back", "back");
        s.Run("tap SlotContainer_2/Cargar");
        // Loading slot 2 puts back 100 in place of the typed 999.
        Assert.Equal("100", s.Get("configAccSamplingTime_input"));

        // Download is deleted first, so the check that slot2.cfg exists shows the export creates
        // the folder again.
        Directory.Delete(Path.Combine(s.PhoneDir, "Download"), true);
        s.Run("tap SlotContainer_2/Exportar");
        Assert.True(File.Exists(Path.Combine(s.PhoneDir, "Download", "slot2.cfg")));
        s.Run("tap SlotContainer_2/Borrar");
        Assert.Equal("SLOT 2: Vacío", s.Get("SlotContainer_2/Label"));
        // Delete resets the label to the empty-slot text and removes the stored file under
        // files/Configs.
        Assert.False(File.Exists(Path.Combine(s.PhoneDir, "files", "Configs", "slot2.cfg")));
    }
}
