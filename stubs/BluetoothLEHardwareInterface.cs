// Stand-in for the Unity BLE plug-in (BluetoothLEHardwareInterface): not the plug-in, only the members
// the app calls. Behind it are the simulated peripherals of SimulatedPeripheral.cs instead of a radio.
// As with the plug-in, every callback arrives on a later frame, through a receiver GameObject.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;

public class BluetoothDeviceScript : MonoBehaviour
{
    internal readonly List<(float due, Action action)> pending = new List<(float, Action)>();

    void Update()
    {
        var ready = pending.Where(p => p.due <= Time.time).ToList();
        pending.RemoveAll(p => p.due <= Time.time);
        foreach (var p in ready) p.action();
    }
}

public static class BluetoothLEHardwareInterface
{
    static BluetoothDeviceScript receiver;
    static int scanNumber;
    static bool scanning;

    static void Later(Action action, float delay = 0.05f)
    {
        if (receiver != null) receiver.pending.Add((Time.time + delay, action));
    }

    /// <summary>
    /// asCentral, asPeripheral and errorAction are ignored here, and success is always reported a
    /// frame later; the plug-in reports failures such as Bluetooth being off through errorAction.
    /// </summary>
    public static BluetoothDeviceScript Initialize(bool asCentral, bool asPeripheral, Action action, Action<string> errorAction)
    {
        if (receiver == null)
            receiver = new GameObject("BluetoothLEReceiver").AddComponent<BluetoothDeviceScript>();
        Later(action);
        return receiver;
    }

    public static void DeInitialize(Action action)
    {
        scanning = false;
        if (receiver != null) UnityEngine.Object.Destroy(receiver.gameObject);
        receiver = null;
        action?.Invoke();
    }

    /// <summary>
    /// serviceUUIDs is ignored here: every entry of SimulatedPeripheral.Nearby is reported once,
    /// 0.1 s apart. The plug-in passes the UUIDs to the platform scan, so there only peripherals
    /// advertising those services are reported.
    /// </summary>
    public static void ScanForPeripheralsWithServices(string[] serviceUUIDs, Action<string, string> action)
    {
        scanning = true;
        int scan = ++scanNumber;
        int i = 0;
        foreach (var p in SimulatedPeripheral.Nearby)
            Later(() => { if (scanning && scan == scanNumber) action(p.Address, p.Name); }, 0.1f * ++i);
    }

    public static void StopScan() => scanning = false;

    public static void ConnectToPeripheral(string name, Action<string> connectAction, Action<string, string> serviceAction,
        Action<string, string, string> characteristicAction, Action<string> disconnectAction = null)
    {
        var p = SimulatedPeripheral.Find(name);
        if (p == null) return;
        Later(() =>
        {
            p.Connected = true;
            p.OnDisconnected = () => Later(() => disconnectAction?.Invoke(name));
            connectAction?.Invoke(name);
            if (!p.HasUart) return;
            serviceAction?.Invoke(name, SimulatedPeripheral.UartService);
            characteristicAction?.Invoke(name, SimulatedPeripheral.UartService, SimulatedPeripheral.UartRx);
            characteristicAction?.Invoke(name, SimulatedPeripheral.UartService, SimulatedPeripheral.UartTx);
        }, 0.2f);
    }

    public static void DisconnectPeripheral(string name, Action<string> action)
    {
        SimulatedPeripheral.Find(name)?.Disconnect();
        Later(() => action?.Invoke(name));
    }

    public static void SubscribeCharacteristicWithDeviceAddress(string name, string service, string characteristic,
        Action<string, string> notificationAction, Action<string, string, byte[]> action)
    {
        var p = SimulatedPeripheral.Find(name);
        if (p == null || !p.Connected || !string.Equals(characteristic, SimulatedPeripheral.UartTx, StringComparison.OrdinalIgnoreCase)) return;
        p.Notify = bytes => Later(() => action(name, characteristic, bytes), 0.1f);
        Later(() => notificationAction?.Invoke(name, characteristic));
    }

    public static void WriteCharacteristic(string name, string service, string characteristic, byte[] data, int length,
        bool withResponse, Action<string> action)
    {
        var p = SimulatedPeripheral.Find(name);
        if (p == null || !p.Connected || !string.Equals(characteristic, SimulatedPeripheral.UartRx, StringComparison.OrdinalIgnoreCase)) return;
        p.Receive(Encoding.UTF8.GetString(data, 0, length));
        Later(() => action?.Invoke(characteristic));
    }
}
