/*
 * Covers scanning, connecting, disconnecting, the inactivity timeout, back-key navigation and
 * command retries. Each test drives the player with Session.Run scripts and then checks the screen
 * dump, named field values and the simulated peripherals. Counts of a log line only cover text
 * printed during that Run call, because Run returns output from where it started.
 */
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

public class ScanAndLinkTests
{
    /// <summary>
    /// Escaping makes characters such as '+' or ':' match literally; matches do not overlap, so
    /// "aa" in "aaa" counts 1.
    /// </summary>
    static int Count(string text, string part) => Regex.Matches(text, Regex.Escape(part)).Count;

    [Fact]
    public void StartListsTheNearbyDevicesAndTheToggleHidesOthersOnScanAgain()
    {
        var s = new Session();
        string shown = s.Run("show", "wait 1", "show");
        Assert.Contains("screen: ScanDevices_canvas", shown);
        // Without the filter, three devices appear as name | address pairs, including one whose
        // name lacks the tracker prefix.
        Assert.Equal("EVVAZO WM2 865432101234567 | C4:DE:E2:10:23:45 | EVVAZO IDR 0001 | C4:DE:E2:20:00:01 | BT Speaker | F0:13:C3:7A:9B:2E", s.Get("scrollGO"));

        // After the toggle and a new scan, only the third pair is gone; the first two keep their
        // order.
        s.Run("check onlyEVVAZODevices on", "tap scanButton", "wait 1");
        Assert.Equal("EVVAZO WM2 865432101234567 | C4:DE:E2:10:23:45 | EVVAZO IDR 0001 | C4:DE:E2:20:00:01", s.Get("scrollGO"));
    }

    [Fact]
    public void TappingTheTrackerOpensTheMainMenuAndFillsImeiAndFirmwareEveryFiveSeconds()
    {
        var s = new Session();
        s.Connect("EVVAZO WM2 865432101234567");
        Assert.Contains("screen: MainMenu_canvas", s.Run("show"));
        Assert.True(s.Tracker.Connected);
        // Right after connecting, the IMEI field is empty; five seconds later both IMEI and
        // firmware hold values read from the tracker.
        Assert.Equal("", s.Get("device_imei"));
        s.Run("wait 5");
        Assert.Equal("IMEI del dispositivo: 865432101234567", s.Get("device_imei"));
        Assert.Equal("Versión de firmware:WM2-1.4.2", s.Get("device_firmware"));
    }

    [Fact]
    public void TappingTheIdrOpensTheIdrMenu()
    {
        var s = new Session();
        s.Connect("EVVAZO IDR 0001");
        Assert.Contains("screen: IDRMainMenu_canvas", s.Run("show"));
        Assert.True(s.Idr.Connected);
    }

    [Fact]
    public void DisconnectButtonsEndTheConnectionOnce()
    {
        var s = new Session();
        s.Connect("EVVAZO WM2 865432101234567");
        string log = s.Run("tap disconnectButton", "wait 2");
        Assert.False(s.Tracker.Connected);
        // A count of exactly one means the disconnect is reported once across the tap and the two
        // seconds after it.
        Assert.Equal(1, Count(log, "la app cerró la conexión BLE"));

        s = new Session();
        s.Connect("EVVAZO IDR 0001");
        s.Run("tap idrDisconnectButton");
        Assert.False(s.Idr.Connected);
    }

    [Fact]
    public void ThreeMinutesWithoutACommandEndTheConnection()
    {
        var s = new Session();
        s.Connect("EVVAZO WM2 865432101234567");
        // At 170 s after the last tap the link is still up; 15 s more gives 185 s, past the
        // three-minute limit, and the connection closes exactly once.
        s.Run("tap changeConfigButton", "wait 170");
        Assert.True(s.Tracker.Connected);
        string log = s.Run("wait 15");
        Assert.False(s.Tracker.Connected);
        Assert.Equal(1, Count(log, "la app cerró la conexión BLE"));
    }

    [Fact]
    public void BackKeyDoesWhatTheShownScreensBackButtonDoes()
    {
        var s = new Session();
        s.Connect("EVVAZO WM2 865432101234567");
        s.Run("tap changeConfigButton", "tap configServerButton", "back");
        Assert.Contains("screen: ConfigMenu_canvas", s.Run("show"));
        // Each back leaves the screen shown at that moment, so two more backs go from the config
        // menu to the main menu.
        s.Run("back", "back");
        Assert.Contains("screen: MainMenu_canvas", s.Run("show"));
    }

    [Fact]
    public void ReadWithAWrongPasswordShowsThePasswordErrorMessage()
    {
        var s = new Session();
        s.Connect("EVVAZO WM2 865432101234567");
        s.Run("type devicePasswordText otra", "tap changeConfigButton", "tap configDeviceButton", "tap configDeviceReadFromDevice_button", "wait 1");
        Assert.Contains("message: Contraseña del dispositivo incorrecta.", s.Run("show"));
    }

    [Fact]
    public void CommandWithoutReplyIsSentAsManyTimesAsItsTries()
    {
        var s = new Session();
        s.Connect("EVVAZO WM2 865432101234567");
        // With SERVICE removed, the tracker has no reply for SERVICE_GET, so the count of 2 within
        // 30 seconds is the number of tries.
        s.Tracker.Sections.Remove("SERVICE");
        s.Run("tap changeConfigButton", "tap configServiceButton", "tap configServiceReadFromDevice_button", "wait 30");
        Assert.Equal(2, s.Tracker.Received.Count(c => c.StartsWith("+SERVICE_GET")));

        s.Run("type configServiceApn_input apn", "tap configServiceSendToDevice_button", "wait 2");
        // The set gets its OK reply on the first try, so it is sent once; three seconds later the
        // success message is gone.
        Assert.Equal(1, s.Tracker.Received.Count(c => c.StartsWith("+SERVICE_SET")));
        string shown = s.Run("show");
        Assert.Contains("message: Configuración aplicada con éxito. | +SERVICE_SET_OK;", shown);
        s.Run("wait 3");
        Assert.DoesNotContain("SERVICE_SET_OK", s.Run("show"));
    }
}
