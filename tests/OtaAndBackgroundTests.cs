/*
 * Exercises the firmware update flow, the prompt shown when no firmware file exists, and the
 * animated background with its timed message popups. Each test builds a new Session, so the phone
 * folder and the captured output start empty. Checks look at printed screen text, named field
 * values and the simulated tracker's state.
 */
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

public class OtaAndBackgroundTests
{
    [Fact]
    public void OtaSendsTheChosenFirmwareFileToTheTracker()
    {
        var s = new Session();
        // Each of the 1000 bytes is i*7 truncated to a byte, so i=40 gives 280 and is stored as
        // 24; the final comparison with Image fails if any byte is dropped or moved.
        byte[] firmware = Enumerable.Range(0, 1000).Select(i => (byte)(i * 7)).ToArray();
        File.WriteAllBytes(Path.Combine(s.PhoneDir, "Download", "wm2_1.5.0.bin"), firmware);
        s.Connect("EVVAZO WM2 865432101234567");
        // The file is picked while the reply to the main menu's +BAS_DATA poll is on its way
        s.Run("tap otaUpdateButton");
        while (!s.Tracker.Received.Contains("+BAS_DATA;")) PlayerLoop.Frame();
        s.Run("tap wm2_1.5.0.bin");
        Assert.StartsWith("Actualizando firmware | Enviando ", s.Get("OTAProgress"));
        s.Run("wait 2");
        // Two seconds after the file is picked, the whole image has reached the tracker and the
        // success message is on screen.
        Assert.Contains("message: Firmware actualizado con éxito.", s.Run("show"));
        Assert.Equal(firmware, s.Tracker.Image);
    }

    [Fact]
    public void OtaWithoutFirmwareFileSaysSoAndCancelCloses()
    {
        var s = new Session();
        s.Connect("EVVAZO WM2 865432101234567");
        s.Run("tap otaUpdateButton");
        Assert.Contains("No se encontraron archivos de firmware (.bin) en la carpeta Download.", s.Get("OTAModal"));
        Assert.Contains("not found", s.Run("tap Cancelar", "get OTAModal"));
    }

    [Fact]
    public void BackgroundIsDrawnAndMessagesCloseWhenTheirTimeBarRunsOut()
    {
        var s = new Session();
        Assert.Contains(PlayerLoop.Objects, o => o.name == "BGImage" && o.transform.parent.gameObject.name == "BackgroundCanvas");
        // Thirty node clones and at least one two-point line exist before any connection is made,
        // so the background is built when the Session starts.
        Assert.Equal(30, PlayerLoop.Objects.Count(o => o.name == "Node(Clone)"));
        Assert.Contains(PlayerLoop.Objects, o => o.name == "Line" && o.GetComponent<LineRenderer>().positionCount == 2);

        s.Connect("EVVAZO WM2 865432101234567");
        s.Run("tap changeConfigButton", "tap configServerButton", "type configServerPort_input 0", "tap configServerSendToDevice_button", "wait 3");
        // Three seconds into the message, TimeBar still reads above 3, so the bar starts above 6;
        // one second later the port error is no longer shown.
        Assert.True(float.Parse(s.Get("TimeBar")) > 3f);
        Assert.Contains("Puerto debe estar entre 1 y 65535.", s.Run("show"));
        s.Run("wait 1");
        Assert.DoesNotContain("Puerto", s.Run("show"));
    }
}
