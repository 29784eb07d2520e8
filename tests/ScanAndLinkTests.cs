using Xunit;

public class ScanAndLinkTests
{
    [Fact]
    public void StartShowsTheScanScreenWithTheNearbyDevices()
    {
        var s = new Session();
        string shown = s.Run("show", "wait 1", "show");
        Assert.Contains("screen: ScanDevices_canvas", shown);
        Assert.Contains("Dispositivo encontrado: EVVAZO WM2 865432101234567", shown);
        Assert.Contains("Dispositivo encontrado: EVVAZO IDR 0001", shown);
        Assert.Contains("Dispositivo encontrado: BT Speaker", shown);
    }
}
