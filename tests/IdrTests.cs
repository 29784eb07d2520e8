/*
 * Checks the IDR screens against the simulated IDR, whose line protocol answers GET_key with
 * key:value, SET_key:value with key_OK, and handles WIFI_ON and WIFI_OFF. Assertions cover screen
 * text, the commands the IDR received and its stored Values.
 */
using System.Linq;
using Xunit;

public class IdrTests
{
    [Fact]
    public void ImeiIsReadCheckedScannedAndSent()
    {
        var s = Session.ConnectedTo("EVVAZO IDR 0001");
        s.Run("tap idrConfigImeiButton", "tap idrImeiRead_button", "wait 1");
        Assert.Equal("000000000000000", s.Get("idrImei_input"));

        // A 14-digit IMEI is refused before anything is sent.
        s.Run("type idrImei_input 86543210123456", "tap idrImeiSend_button", "wait 1");
        Assert.Contains("message: IMEI debe tener 15 caracteres.", s.Run("show"));
        Assert.DoesNotContain(s.Idr.Received, c => c.StartsWith("SET_IMEI"));

        // Picking the scanned WM2 entry fills the input with the 15 digits at the end of its name,
        // and SET_IMEI is answered with IMEI_OK.
        s.Run("tap idrImeiScanButton", "wait 1");
        Assert.Equal("EVVAZO WM2 865432101234567", s.Get("idrImeiScrollGO"));
        s.Run("tap EVVAZO WM2 865432101234567", "tap idrImeiSend_button", "wait 1");
        Assert.Equal("865432101234567", s.Get("idrImei_input"));
        Assert.Contains("message: IMEI configurado con éxito. | IMEI_OK", s.Run("show"));
        Assert.Equal("865432101234567", s.Idr.Values["IMEI"]);
    }

    [Fact]
    public void TimesAreSentThenReadBackAndAnOutOfRangeTimeIsRefused()
    {
        var s = Session.ConnectedTo("EVVAZO IDR 0001");
        // A resend time of 9 is below 10; Received staying empty shows that neither SET was sent.
        s.Run("tap idrConfigTimesButton", "type idrResendTime_input 9", "type idrGraceTime_input 30", "tap idrTimesSend_button");
        Assert.Contains("message: Tiempo de reenvío debe estar entre 10 y 86400.", s.Run("show"));
        Assert.Empty(s.Idr.Received);

        s.Run("type idrResendTime_input 120", "type idrGraceTime_input 45", "tap idrTimesSend_button", "wait 1");
        Assert.Equal(new[] { "SET_RESEND:120", "SET_GRACE:45" }, s.Idr.Received);
        Assert.Contains("message: Tiempos configurados con éxito.", s.Run("show"));

        s.Run("type idrResendTime_input ", "type idrGraceTime_input ", "tap idrTimesRead_button", "wait 1");
        Assert.Equal("120", s.Get("idrResendTime_input"));
        Assert.Equal("45", s.Get("idrGraceTime_input"));
        Assert.Contains("message: Tiempos leídos con éxito.", s.Run("show"));
    }

    [Fact]
    public void WifiIsSetTurnedOnAndOff()
    {
        var s = Session.ConnectedTo("EVVAZO IDR 0001");
        s.Run("tap idrConfigWifiButton", "type idrWifiSsid_input oficina", "type idrWifiPassword_input clave", "tap idrWifiSend_button", "wait 1");
        Assert.Contains("message: WiFi configurado con éxito. | WIFI_OK", s.Run("show"));
        Assert.Equal("oficina,clave", s.Idr.Values["WIFI"]);
        // The reply address comes from lengths: "oficina,clave" has 13 characters and "EVVAZO IDR
        // 0001" has 15, giving WIFI_IP:169.254.14.16. Only the prefix is asserted.
        s.Run("tap idrWifiOn_button", "wait 1");
        Assert.Contains("message: WiFi activado. | WIFI_IP:", s.Run("show"));
        Assert.True(s.Idr.WifiOn);
        s.Run("tap idrWifiOff_button", "wait 1");
        Assert.Contains("message: WiFi desactivado. | WIFI_OFF", s.Run("show"));
        Assert.False(s.Idr.WifiOn);
    }
}
