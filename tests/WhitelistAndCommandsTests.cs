/*
 * Checks whitelist editing, filling the AGNSS position from the phone, the real-time command
 * buttons and the typed command, and the resets that drop the link. Each scenario starts from
 * Session.ConnectedTo, so it begins already connected to the tracker. The GPS test sets a
 * process-wide environment variable and clears it in a finally block, so later tests see no phone
 * position.
 */
using System;
using Xunit;

public class WhitelistAndCommandsTests
{
    [Fact]
    public void WhitelistScreenListsTheDeviceListsAndAddAndRemoveChangeWhatItHolds()
    {
        var s = Session.ConnectedTo("EVVAZO WM2 865432101234567");
        // After ten seconds, the whitelist holds one address and the detected list shows that
        // address plus a second one.
        s.Run("tap changeConfigButton", "tap configWhiteListButton", "wait 10");
        Assert.Equal("C4:DE:E2:20:00:01", s.Get("whitelistContent"));
        Assert.Equal("C4:DE:E2:20:00:01 | F0:13:C3:7A:9B:2E", s.Get("detectedListContent"));

        // A tap on "list/address" selects that entry; Add then appends it to the tracker's
        // Whitelist, and the on-screen list matches.
        s.Run("tap detectedListContent/F0:13:C3:7A:9B:2E", "tap configWhitelistAddButton", "wait 1");
        Assert.Equal(new[] { "C4:DE:E2:20:00:01", "F0:13:C3:7A:9B:2E" }, s.Tracker.Whitelist);
        Assert.Equal("C4:DE:E2:20:00:01 | F0:13:C3:7A:9B:2E", s.Get("whitelistContent"));

        // Removing the first address leaves only the added one, on both the device and the screen.
        s.Run("tap whitelistContent/C4:DE:E2:20:00:01", "tap configWhitelistRemoveButton", "wait 1");
        Assert.Equal(new[] { "F0:13:C3:7A:9B:2E" }, s.Tracker.Whitelist);
        Assert.Equal("F0:13:C3:7A:9B:2E", s.Get("whitelistContent"));
    }

    [Fact]
    public void AgnssGpsButtonFillsThePhonePositionOrWarnsWithoutIt()
    {
        var s = Session.ConnectedTo("EVVAZO WM2 865432101234567");
        s.Run("tap changeConfigButton", "tap configAGNSSButton", "tap configAGNSSGpsButton");
        Assert.Contains("message: GPS no disponible. | Verificá que la ubicación esté activada.", s.Run("show"));
        Assert.Equal("", s.Get("configAGNSSLat_input"));

        // The new session and its GPS tap both run while the variable is set; finally clears it
        // even if a step throws.
        Environment.SetEnvironmentVariable("EVVAZO_PHONE_LOCATION", "-31.5,-64.25");
        try
        {
            s = Session.ConnectedTo("EVVAZO WM2 865432101234567");
            s.Run("tap changeConfigButton", "tap configAGNSSButton", "tap configAGNSSGpsButton");
        }
        finally
        {
            Environment.SetEnvironmentVariable("EVVAZO_PHONE_LOCATION", null);
        }
        Assert.Contains("message: Ubicación GPS aplicada.", s.Run("show"));
        // The value "-31.5,-64.25" splits into latitude and longitude, each shown with six
        // decimals: -31.500000 and -64.250000.
        Assert.Equal("-31.500000", s.Get("configAGNSSLat_input"));
        Assert.Equal("-64.250000", s.Get("configAGNSSLon_input"));
    }

    [Fact]
    public void CommandButtonsGetTheirRepliesAndTheTypedCommandShowsTheDevicesReply()
    {
        var s = Session.ConnectedTo("EVVAZO WM2 865432101234567");
        s.Run("tap realTimeOpButton", "tap commandActivateOut3Button", "wait 1");
        Assert.Contains("message: Cambio de estado de salida con éxito. | +OUTPUT_SET_OK;", s.Run("show"));
        // Outputs holds one char per output, so "001" after activating output 3 means its third
        // char is output 3.
        Assert.Equal("001", new string(s.Tracker.Outputs));
        s.Run("tap commandDesactivateOut3Button", "tap commandResetGsmButton", "wait 1");
        Assert.Equal("000", new string(s.Tracker.Outputs));
        Assert.Contains("message: Reinicio GSM aplicado con éxito. | +RESET_GSM_OK;", s.Run("show"));
        s.Run("tap commandClearBufferButton", "wait 1");
        Assert.Contains("message: Buffer vaciado con éxito. | +MEM_CLR_OK;", s.Run("show"));

        s.Run("type commandCommand_input +BT_GET;pass=DEVICE_PASSWORD;", "tap commandSendCommandButton", "wait 1");
        // The typed text is sent unchanged; the message shows the raw reply after an empty line,
        // and the link stays up.
        Assert.Contains("message: Respuesta: |  | +BT_GET:865432101234567;rtime=60;", s.Run("show"));
        Assert.True(s.Tracker.Connected);
    }

    [Fact]
    public void ResetMcuAndFactoryResetEndTheConnectionAfterTheirMessage()
    {
        var s = Session.ConnectedTo("EVVAZO WM2 865432101234567");
        s.Run("tap realTimeOpButton", "tap commandResetMcuButton", "wait 1");
        // The link survives long enough to show the reset message and is closed within the next
        // three seconds.
        Assert.Contains("message: Reinicio aplicado con éxito. |  La app se reiniciará. | +RESET_ESP_OK;", s.Run("show"));
        Assert.True(s.Tracker.Connected);
        s.Run("wait 3");
        Assert.False(s.Tracker.Connected);

        s = Session.ConnectedTo("EVVAZO WM2 865432101234567");
        // srv is changed on the device before the reset, so finding "gps.example.com" afterwards
        // shows the factory reset restored the server value.
        s.Tracker.Sections["SERVER"]["srv"] = "cambiado.com";
        s.Run("tap realTimeOpButton", "tap commandFactoryResetButton", "wait 4");
        Assert.False(s.Tracker.Connected);
        Assert.Equal("gps.example.com", s.Tracker.Sections["SERVER"]["srv"]);
    }
}
