/*
 * Manages the BLE link: scanning for peripherals, connecting, subscribing to the UART TX
 * characteristic and writing commands to RX. Every incoming notification is decoded and handed to
 * the one handler installed by SubscribeToMessages, which other parts of stateMachine replace as
 * their own exchanges require. SendMessageToDevice is the single outgoing path and can be switched
 * into capture mode, in which the command is stored instead of sent. The file also handles showing
 * one menu canvas at a time, the Android back key and a one-time read of the phone's location.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using UnityEngine.Android;
using UnityEngine.UI;

// Enlace BLE con el equipo, búsqueda de dispositivos y navegación entre pantallas
public partial class stateMachine : MonoBehaviour
{
    /// <summary>
    /// Reset to 0 whenever a command is written or a connection is made.
    /// </summary>
    private float CommandTimeout = 0f;
    private float Elapsed = 0f;
    private float WhitelistElapsed = 0f;
    private int lastCanvasIndex = 0;
    private List<string> _gettingDataFailedSteps = new List<string>();
    private List<float> Tmp_temp_values = new List<float>();
    /// <summary>
    /// Only the latest handler receives messages. Anything arriving while it is null is dropped.
    /// </summary>
    private Action<string> _messageHandler;

    private void CreateUI()
    {
        GameObject scanContentGo = new GameObject("ScanContent", typeof(RectTransform));
        scanContentGo.transform.SetParent(scrollGO.transform, false);
        scrollContent = scanContentGo.GetComponent<RectTransform>();
        scrollContent.anchorMin = new Vector2(0, 1);
        scrollContent.anchorMax = new Vector2(1, 1);
        scrollContent.pivot = new Vector2(0.5f, 1);

        ScrollRect sr = scrollGO.GetComponent<ScrollRect>();
        if (sr != null)
        {
            sr.content = scrollContent;
            sr.vertical = true;
        }

        scanButton.onClick.AddListener(() =>
        {
            StartScan();
        });
    }

    private void UpdateDebug(string text, Text debugText)
    {
        if (debugText != null)
            debugText.text = text;
        Debug.Log(text);
    }

    private void StartScan()
    {
        // Rows from an earlier scan are destroyed so that each scan starts from an empty list.
        foreach (Transform row in scrollContent)
            Destroy(row.gameObject);

        UpdateDebug("Buscando dispositivos...", scan_devices_screen_debug_text);
        BluetoothLEHardwareInterface.ScanForPeripheralsWithServices(null, (address, name) =>
        {
            // With the toggle on, peripherals whose name lacks EVVAZO are not listed.
            if (onlyEVVAZODevices.isOn && !name.Contains("EVVAZO"))
                return;

            GameObject item = ModalBuilder.ListItem(scrollContent);
            ModalBuilder.ListItemText(item, name, 26, Color.white);
            ModalBuilder.ListItemText(item, address, 18, Color.gray);
            item.GetComponent<Button>().onClick.AddListener(() =>
            {
                ConnectToDevice(address, name);
            });
            UpdateDebug("Dispositivo encontrado: " + name, scan_devices_screen_debug_text);
        });
    }

    private void ConnectToDevice(string address, string name)
    {
        BluetoothLEHardwareInterface.StopScan();
        UpdateDebug("Conectando con " + name + "...", scan_devices_screen_debug_text);

        BluetoothLEHardwareInterface.ConnectToPeripheral(address, null, null, (addr, service, characteristic) =>
        {
            // The callback fires per characteristic. Only the UART TX characteristic triggers the
            // subscription and the state change.
            if (!string.Equals(characteristic, UART_TX_UUID, StringComparison.OrdinalIgnoreCase))
                return;

            BluetoothLEHardwareInterface.SubscribeCharacteristicWithDeviceAddress(addr, UART_SERVICE_UUID, UART_TX_UUID, null, (a, c, bytes) =>
            {
                // Each notification's bytes are decoded as UTF-8 and passed to whichever handler
                // is current at that moment.
                _messageHandler?.Invoke(Encoding.UTF8.GetString(bytes));
            });
            connectedAddress = addr;
            CommandTimeout = 0f;
            UpdateDebug("Conectado con " + name, scan_devices_screen_debug_text);
            // A name containing IDR leads to the IDR menu, and any other name leads to the regular
            // main menu.
            _programState = name.Contains("IDR") ? ProgramStates.IDRMainMenu : ProgramStates.MainMenu;
        }, (addr) =>
        {
            UpdateDebug("Desconectado de " + name, scan_devices_screen_debug_text);
            connectedAddress = null;
            _programState = ProgramStates.ScanDevices;
        });
    }

    private void SendMessageToDevice(string message)
    {
        // While StartSendingAllData captures, the command is stored instead of written, and only
        // the last one in a step survives.
        if (_capturingCommand)
        {
            _capturedCommand = message;
            return;
        }
        // With no connection the message is silently discarded.
        if (string.IsNullOrEmpty(connectedAddress))
            return;

        CommandTimeout = 0f;
        byte[] data = Encoding.UTF8.GetBytes(message);
        // This writes to the RX characteristic, passing true for the library's with-response flag.
        BluetoothLEHardwareInterface.WriteCharacteristic(connectedAddress, UART_SERVICE_UUID, UART_RX_UUID, data, data.Length, true, null);
    }

    // Un único receptor para los mensajes del equipo: cada llamada reemplaza al anterior
    private void SubscribeToMessages(Action<string> handler)
    {
        _messageHandler = handler;
    }

    // Reenvía el comando mientras no llegue respuesta, hasta enviarlo "tries" veces en total
    private IEnumerator ResendWhileNoReply(string commandString, MessageCanvas firstMessage, int timeOut, int tries, Func<bool> replied)
    {
        // This makes tries−1 resends. With tries=3 and timeOut=5, it waits 5 s, resends, waits 5 s
        // and resends again, adding 5 s to the message's TimeOut at each resend.
        for (int i = 1; i < tries; i++)
        {
            yield return new WaitForSeconds(timeOut);
            if (replied())
                yield break;
            SendMessageToDevice(commandString);
            firstMessage.TimeOut += timeOut;
        }
    }

    private void ShowOnlyCanvas(GameObject canvas)
    {
        // Remembers the canvas that was visible before switching, for use as lastCanvas.
        GameObject shown = menuCanvases.Find(go => go.activeSelf);
        if (shown != null)
            lastCanvas = shown;
        foreach (GameObject go in menuCanvases)
            go.SetActive(go == canvas);
    }

    // Tecla atrás de Android: hace lo que el botón atrás de la pantalla visible
    private void HandleBackButton()
    {
        foreach (Button back in new[] {
            showDataMenuBackButton, showDataBasMenuBackButton, showDataFmsMenuBackButton, showDataTmpMenuBackButton,
            passwordChangeBackButton, configMenuBackButton, configServerBackButton, configServiceBackButton,
            configDeviceBackButton, configAccBackButton, configFmsBackButton, configWifiBackButton,
            configOneWireBackButton, configBluetoothBackButton, configWhitelistBackButton, commandBackButton,
            configAGNSSBackButton, configFotaGsmBackButton, configFotaWifiBackButton, configOutputsBackButton,
            idrImeiBackButton, idrTimesBackButton, idrWifiBackButton })
        {
            // The first active button in the list above wins, so the order matters when several
            // are active.
            if (back != null && back.gameObject.activeInHierarchy)
            {
                back.onClick.Invoke();
                return;
            }
        }
    }

    private IEnumerator StartPhoneLocationService()
    {
        // The permission request is not awaited. The method continues immediately with whatever
        // state location services are in.
        if (!Permission.HasUserAuthorizedPermission(Permission.FineLocation))
            Permission.RequestUserPermission(Permission.FineLocation);
        if (!Input.location.isEnabledByUser)
            yield break;

        Input.location.Start();
        // Polls once per second until initialization finishes. Any status other than Running
        // leaves phoneLocationReady false.
        while (Input.location.status == LocationServiceStatus.Initializing)
            yield return new WaitForSeconds(1f);
        if (Input.location.status != LocationServiceStatus.Running)
            yield break;

        phoneLatitude = Input.location.lastData.latitude;
        phoneLongitude = Input.location.lastData.longitude;
        phoneLocationReady = true;
    }
}
