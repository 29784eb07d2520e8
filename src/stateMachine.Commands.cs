/*
 * Sends text commands to the connected BLE device and turns its replies into popups and filled-in
 * configuration screens. ApplyCommand sends a command, shows a waiting popup, registers a reply
 * handler and starts a resend coroutine that reads a shared reply flag. The handler passes every
 * reply to ProcesarDato. ProcesarDato matches the reply's prefix, shows the matching config
 * canvas, stores the parsed result in a last_*_cfg field, writes it to the UI and then shows
 * lastCanvas again. The get*Message methods build "+X_GET;pass=...;" requests ending in
 * "\n$$ENDBLE$$", and DisconnectBLE tears down Bluetooth before relaunching the Android app.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System.Globalization;
using System;

public partial class stateMachine : MonoBehaviour
{
    /// <summary>
    /// Sends a command and tracks its reply: timeOut is both the waiting popup's TimeOut and the
    /// resend coroutine's argument, and tries is passed only to that coroutine; with rebootApp set,
    /// the BLE teardown and app restart are tied to the reply popup.
    /// </summary>
    private void ApplyCommand(string commandString, string firstMessage, string messageToApply, string onMsgApplied, string onMsgFailed, int timeOut, int tries, bool rebootApp = false)
    {
        // While _capturingCommand is set the command is only sent, with no popup, no reply handler
        // and no resend coroutine.
        if (_capturingCommand)
        {
            SendMessageToDevice(commandString);
            return;
        }
        // The waiting popup is created before the command goes out, and its MessageCanvas
        // reference is captured by the reply handler below.
        GameObject mensaje = Instantiate(messageCanvasGo, new Vector2(0, 0), Quaternion.identity);

        SendMessageToDevice(commandString);
        MessageCanvas messageCanvas = mensaje.GetComponent<MessageCanvas>();
        messageCanvas.MessageText.text = firstMessage;
        messageCanvas.TimeOut = timeOut;
        // Local flag shared by the handler and the coroutine's lambda; only the handler sets it,
        // and the coroutine reads it through the closure, so it sees the change made after it
        // started.
        bool replied = false;
        SubscribeToMessages((dato) => {
            replied = true;
            // The waiting popup's TimeOut is set to 0 as soon as any reply arrives, and a separate
            // reply popup with a TimeOut of 3 is created.
            messageCanvas.TimeOut = 0;
            GameObject mensajeRespuesta = Instantiate(messageCanvasGo, new Vector2(0, 0), Quaternion.identity);
            MessageCanvas messageCanvasData = mensajeRespuesta.GetComponent<MessageCanvas>();
            messageCanvasData.TimeOut = 3;
            // Success is a plain substring test: a messageToApply of "OK" counts a reply "+X_OK;"
            // as applied, and any reply lacking it is shown as failed, with the raw reply appended
            // to the chosen text.
            if (dato.Contains(messageToApply))
            {
                messageCanvasData.BackgroundImage.color = UITheme.Success;
                messageCanvasData.MessageText.text = onMsgApplied + dato;
                // Both branches pass the reply to ProcesarDato, so a GET-style reply still fills
                // its screen even when it doesn't contain messageToApply.
                ProcesarDato(dato);
            }
            else
            {
                messageCanvasData.BackgroundImage.color = UITheme.Error;
                messageCanvasData.MessageText.text = onMsgFailed + dato;
                ProcesarDato(dato);
            }
            if (rebootApp)
            {
                // DisconnectBLE is set as the reply popup's OnDestroyed callback, so the restart
                // happens when that popup is destroyed, after the result has been shown.
                mensajeRespuesta.AddComponent<OnDestroyCallback>().OnDestroyed = () =>
                {
                    DisconnectBLE();
                };
            }
        });
        // The lambda is passed instead of the bool's value; a copied false would never change,
        // while the closure reports the handler's update.
        StartCoroutine(ResendWhileNoReply(commandString, messageCanvas, timeOut, tries, () => replied));
    }

    /// <summary>
    /// Routes one device reply; only the first matching branch runs, so the order of tests matters,
    /// and a reply that matches nothing is ignored.
    /// </summary>
    private void ProcesarDato(string dato)
    {
        // Each config branch first activates that menu's canvas so the Apply*ToUI call writes into
        // an active screen, then shows lastCanvas so the user stays on the screen they were on.
        if (dato.Contains("+SERVER_GET:"))
        {
            ShowOnlyCanvas(ConfigServerMenu_canvas);
            last_server_cfg = ParseServerCfg(dato);
            ApplyServerToUI();
            ShowOnlyCanvas(lastCanvas);
        }
        else if (dato.Contains("+SERVICE_GET:"))
        {
            ShowOnlyCanvas(ConfigServiceMenu_canvas);
            last_service_cfg = ParseServiceCfg(dato);
            ApplyServiceToUI();
            ShowOnlyCanvas(lastCanvas);
        }
        else if (dato.Contains("+DEVICE_GET:"))
        {
            ShowOnlyCanvas(ConfigDeviceMenu_canvas);
            last_device_cfg = ParseDeviceCfg(dato);
            ApplyDeviceToUI();
            ShowOnlyCanvas(lastCanvas);
        }
        else if (dato.Contains("+ACC_GET:"))
        {
            ShowOnlyCanvas(ConfigAccMenu_canvas);
            last_acc_cfg = ParseAccCfg(dato);
            ApplyAccToUI();
            ShowOnlyCanvas(lastCanvas);
        }
        else if (dato.Contains("+FMS_GET:"))
        {
            ShowOnlyCanvas(ConfigFmsMenu_canvas);
            last_fms_cfg = ParseFmsCfg(dato);
            ApplyFmsToUI();
            ShowOnlyCanvas(lastCanvas);
        }
        else if (dato.Contains("+ONEWIRE_GET:"))
        {
            ShowOnlyCanvas(ConfigOneWireMenu_canvas);
            last_one_wire_cfg = ParseOneWireCfg(dato);
            ApplyOneWireToUI();
            ShowOnlyCanvas(lastCanvas);
        }
        else if (dato.Contains("+BT_GET:"))
        {
            ShowOnlyCanvas(ConfigBluetoothMenu_canvas);
            last_bluetooth_cfg = ParseBluetoothCfg(dato);
            ApplyBluetoothToUI();
            ShowOnlyCanvas(lastCanvas);
        }
        else if (dato.StartsWith("+WHITELIST_GET:"))
        {
            ShowOnlyCanvas(ConfigWhitelistMenu_canvas);
            // Turns the comma list into one "addr=" line per entry, for example
            // "+WHITELIST_GET:AA,BB;" becomes "addr=AA\naddr=BB" and then the lines "addr=AA" and
            // "addr=BB".
            string[] lines = dato.Replace("+WHITELIST_GET:", "addr=").Replace(",", "\naddr=").Replace(";", "")
                                      .Split(new[] { '\n', '\r' }, StringSplitOptions.RemoveEmptyEntries);

            List<string> macs = new List<string>();
            foreach (string line in lines)
            {
                // Lines without "addr=" are skipped; the address runs from just after "addr=" to
                // the next comma or the end of the line.
                int index = line.IndexOf("addr=");
                if (index != -1)
                {
                    int start = index + 5;
                    // Every comma was already turned into a line break above, so here end is
                    // normally the line length.
                    int end = line.IndexOf(",", start);
                    if (end == -1)
                    {
                        end = line.Length;
                    }
                    string mac = line.Substring(start, end - start);
                    macs.Add(mac);
                }
            }

            PopulateList(whitelistContent, macs.ToArray());
            ShowOnlyCanvas(lastCanvas);
        }
        else if (dato.StartsWith("+BTDETECTED_GET:"))
        {
            ShowOnlyCanvas(ConfigWhitelistMenu_canvas);
            // Here commas are kept, so each line is one device and only the text between "addr="
            // and the first following comma is kept, for example "addr=AA,x=1" gives "AA".
            string[] lines = dato.Replace("+BTDETECTED_GET:", "")
                                      .Replace(";", "")
                                      .Split(new[] { '\n', '\r' }, StringSplitOptions.RemoveEmptyEntries);

            var macs = new List<string>();
            foreach (string line in lines)
            {
                int index = line.IndexOf("addr=");
                if (index != -1)
                {
                    int start = index + 5;
                    int end = line.IndexOf(",", start);
                    if (end == -1) {
                        end = line.Length;
                    }
                    string mac = line.Substring(start, end - start);
                    macs.Add(mac);
                }
            }

            // Fills the detected-devices list while the whitelist canvas is the one shown for the
            // update.
            PopulateList(detectedListContent, macs.ToArray());
            ShowOnlyCanvas(lastCanvas);
        }
        else if (dato.Contains("+WIFI_1_GET:"))
        {
            // The WiFi branches save the dropdown's current slot in lastCanvasIndex, show the
            // sub-canvas for the reply's slot (0 to 5 are stations, 6 is the access point), apply
            // the parsed values and then restore the saved slot.
            ShowOnlyCanvas(ConfigWifiMenu_canvas);
            lastCanvasIndex = configWifiChoose_dropdown.value;
            SelectSsidCanvas(0);
            last_wifi_sta1_cfg = ParseWifiStaCfg(dato);
            ApplyWifiStaToUI(0);
            SelectSsidCanvas(lastCanvasIndex);
            ShowOnlyCanvas(lastCanvas);
        }
        else if (dato.Contains("+WIFI_2_GET:"))
        {
            ShowOnlyCanvas(ConfigWifiMenu_canvas);
            lastCanvasIndex = configWifiChoose_dropdown.value;
            SelectSsidCanvas(1);
            last_wifi_sta2_cfg = ParseWifiStaCfg(dato);
            ApplyWifiStaToUI(1);
            SelectSsidCanvas(lastCanvasIndex);
            ShowOnlyCanvas(lastCanvas);
        }
        else if (dato.Contains("+WIFI_3_GET:"))
        {
            ShowOnlyCanvas(ConfigWifiMenu_canvas);
            lastCanvasIndex = configWifiChoose_dropdown.value;
            SelectSsidCanvas(2);
            last_wifi_sta3_cfg = ParseWifiStaCfg(dato);
            ApplyWifiStaToUI(2);
            SelectSsidCanvas(lastCanvasIndex);
            ShowOnlyCanvas(lastCanvas);
        }
        else if (dato.Contains("+WIFI_4_GET:"))
        {
            ShowOnlyCanvas(ConfigWifiMenu_canvas);
            lastCanvasIndex = configWifiChoose_dropdown.value;
            SelectSsidCanvas(3);
            last_wifi_sta4_cfg = ParseWifiStaCfg(dato);
            ApplyWifiStaToUI(3);
            SelectSsidCanvas(lastCanvasIndex);
            ShowOnlyCanvas(lastCanvas);
        }
        else if (dato.Contains("+WIFI_5_GET:"))
        {
            ShowOnlyCanvas(ConfigWifiMenu_canvas);
            lastCanvasIndex = configWifiChoose_dropdown.value;
            SelectSsidCanvas(4);
            last_wifi_sta5_cfg = ParseWifiStaCfg(dato);
            ApplyWifiStaToUI(4);
            SelectSsidCanvas(lastCanvasIndex);
            ShowOnlyCanvas(lastCanvas);
        }
        else if (dato.Contains("+WIFI_6_GET:"))
        {
            ShowOnlyCanvas(ConfigWifiMenu_canvas);
            lastCanvasIndex = configWifiChoose_dropdown.value;
            SelectSsidCanvas(5);
            last_wifi_sta6_cfg = ParseWifiStaCfg(dato);
            ApplyWifiStaToUI(5);
            SelectSsidCanvas(lastCanvasIndex);
            ShowOnlyCanvas(lastCanvas);
        }
        else if (dato.Contains("+WIFI_AP_GET:"))
        {
            ShowOnlyCanvas(ConfigWifiMenu_canvas);
            lastCanvasIndex = configWifiChoose_dropdown.value;
            SelectSsidCanvas(6);
            last_wifi_ap_cfg = ParseWifiApCfg(dato);
            ApplyWifiApToUI();
            SelectSsidCanvas(lastCanvasIndex);
            ShowOnlyCanvas(lastCanvas);
        }
        else if (dato.Contains("+AGNSS_GET:"))
        {
            ShowOnlyCanvas(ConfigAGNSSMenu_canvas);
            last_agnss_cfg = ParseAGNSSCfg(dato);
            // Missing values get visible fallbacks: a null server gives "PARSE_FAILED", a port of
            // 0 or less gives "0", and a latitude or longitude of exactly 0 gives "NO_LAT" or
            // "NO_LON".
            configAGNSSServer_input.text = last_agnss_cfg.srvA ?? "PARSE_FAILED";
            configAGNSSPort_input.text = last_agnss_cfg.portA > 0 ? last_agnss_cfg.portA.ToString() : "0";
            // "F6" with the invariant culture always uses a dot and six decimals, for example 40.5
            // becomes "40.500000" on any device locale.
            configAGNSSLat_input.text = last_agnss_cfg.lat != 0 ? last_agnss_cfg.lat.ToString("F6", CultureInfo.InvariantCulture) : "NO_LAT";
            configAGNSSLon_input.text = last_agnss_cfg.lon != 0 ? last_agnss_cfg.lon.ToString("F6", CultureInfo.InvariantCulture) : "NO_LON";
            ShowOnlyCanvas(lastCanvas);
        }
        else if (dato.Contains("+FOTA_GSM_GET:"))
        {
            ShowOnlyCanvas(ConfigFotaGsmMenu_canvas);
            last_fota_gsm_cfg = ParseFotaGsmCfg(dato);
            // Null strings become empty fields; the port is printed as parsed, including 0.
            configFotaGsmVersion_input.text = last_fota_gsm_cfg.fv ?? "";
            configFotaGsmServer_input.text = last_fota_gsm_cfg.srv ?? "";
            configFotaGsmPort_input.text = last_fota_gsm_cfg.port.ToString();
            // The au value is applied through the dropdown's DropdownConValor component and not by
            // setting the dropdown index directly.
            configFotaGsmAu_dropdown.GetComponent<DropdownConValor>().SetValor(last_fota_gsm_cfg.au);
            ShowOnlyCanvas(lastCanvas);
        }
        else if (dato.Contains("+FOTA_WIFI_GET:"))
        {
            ShowOnlyCanvas(ConfigFotaWifiMenu_canvas);
            last_fota_wifi_cfg = ParseFotaWifiCfg(dato);
            configFotaWifiServer_input.text = last_fota_wifi_cfg.srv ?? "";
            configFotaWifiPath_input.text = last_fota_wifi_cfg.path ?? "";
            configFotaWifiPort_input.text = last_fota_wifi_cfg.port.ToString();
            ShowOnlyCanvas(lastCanvas);
        }
        else if (dato.Contains("+OUTPUT_1_GET:"))
        {
            ShowOnlyCanvas(ConfigOutputsMenu_canvas);
            last_output1_cfg = ParseOutputCfg(dato);
            // The three output branches are identical apart from which last_output field and which
            // set of inputs they use.
            configOutput1TrOn_input.text = last_output1_cfg.tr_on.ToString();
            configOutput1TrOff_input.text = last_output1_cfg.tr_off.ToString();
            configOutput1SecOn_input.text = last_output1_cfg.secOn.ToString();
            configOutput1SecOff_input.text = last_output1_cfg.secOff.ToString();
            configOutput1Mode_dropdown.GetComponent<DropdownConValor>().SetValor(last_output1_cfg.mode);
            ShowOnlyCanvas(lastCanvas);
        }
        else if (dato.Contains("+OUTPUT_2_GET:"))
        {
            ShowOnlyCanvas(ConfigOutputsMenu_canvas);
            last_output2_cfg = ParseOutputCfg(dato);
            configOutput2TrOn_input.text = last_output2_cfg.tr_on.ToString();
            configOutput2TrOff_input.text = last_output2_cfg.tr_off.ToString();
            configOutput2SecOn_input.text = last_output2_cfg.secOn.ToString();
            configOutput2SecOff_input.text = last_output2_cfg.secOff.ToString();
            configOutput2Mode_dropdown.GetComponent<DropdownConValor>().SetValor(last_output2_cfg.mode);
            ShowOnlyCanvas(lastCanvas);
        }
        else if (dato.Contains("+OUTPUT_3_GET:"))
        {
            ShowOnlyCanvas(ConfigOutputsMenu_canvas);
            last_output3_cfg = ParseOutputCfg(dato);
            configOutput3TrOn_input.text = last_output3_cfg.tr_on.ToString();
            configOutput3TrOff_input.text = last_output3_cfg.tr_off.ToString();
            configOutput3SecOn_input.text = last_output3_cfg.secOn.ToString();
            configOutput3SecOff_input.text = last_output3_cfg.secOff.ToString();
            configOutput3Mode_dropdown.GetComponent<DropdownConValor>().SetValor(last_output3_cfg.mode);
            ShowOnlyCanvas(lastCanvas);
        }
        else if (dato.Contains("IMEI:") && !dato.Contains("IMEI_OK"))
        {
            idrImei_input.text = dato.Replace("IMEI:", "").Trim();
        }
        else if (dato.Contains("RESEND:") && !dato.Contains("RESEND_OK"))
        {
            // Same pattern as the IMEI branch, with "RESEND:" removed and "RESEND_OK" replies
            // excluded.
            idrResendTime_input.text = dato.Replace("RESEND:", "").Trim();
        }
        else if (dato.Contains("GRACE:") && !dato.Contains("GRACE_OK"))
        {
            // Same pattern for "GRACE:", excluding "GRACE_OK" replies.
            idrGraceTime_input.text = dato.Replace("GRACE:", "").Trim();
        }
        else if(dato.Contains("+PASSWORD_ERROR;")){
            // A password error only creates its popup and does not switch canvases.
            Instantiate(messagePasswordErrorCanvasGo, new Vector2(0, 0), Quaternion.identity);
        }
    }

    /// <summary>
    /// Builds a key/value map from a ";"-separated reply. If prefix is found, everything up to and
    /// including the first ";" after it is dropped; otherwise, or when no ";" follows it, the whole
    /// string is parsed.
    /// </summary>
    private Dictionary<string, string> ParseKeyValueData(string dato, string prefix)
    {
        var result = new Dictionary<string, string>();
        var data = dato;
        int prefIndex = data.IndexOf(prefix);
        if (prefIndex >= 0)
        {
            int semiColonIndex = data.IndexOf(';', prefIndex);
            if (semiColonIndex >= 0)
            {
                // For example with prefix "+P" the text "+P:x;a=1;b=2;" becomes "a=1;b=2;", which
                // yields a=1 and b=2.
                data = data.Substring(semiColonIndex + 1); // Trim off the response prefix part
            }
        }
        var pairs = data.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
        foreach (var pair in pairs)
        {
            int eqIndex = pair.IndexOf('=');
            // An eqIndex of -1 means there is no "=" and 0 means an empty key, and both pairs are
            // skipped.
            if (eqIndex <= 0) continue; // skip if no key
            var key = pair.Substring(0, eqIndex).Trim();
            // Only the first "=" splits the pair, so a value may itself contain "="; keys and
            // values are trimmed.
            var valueStr = pair.Substring(eqIndex + 1).Trim();
            // A repeated key keeps the last value seen.
            result[key] = valueStr;
        }

        return result;
    }

    /// <summary>
    /// Shows exactly one WiFi sub-canvas: 0 to 5 pick station canvases 1 to 6 and 6 picks the
    /// access point canvas, while any other value leaves every canvas as it was.
    /// </summary>
    private void SelectSsidCanvas(int selection)
    {
        switch (selection)
        {
            case 0:
                ConfigWifiSta1Menu_canvas.SetActive(true);
                ConfigWifiSta2Menu_canvas.SetActive(false);
                ConfigWifiSta3Menu_canvas.SetActive(false);
                ConfigWifiSta4Menu_canvas.SetActive(false);
                ConfigWifiSta5Menu_canvas.SetActive(false);
                ConfigWifiSta6Menu_canvas.SetActive(false);
                ConfigWifiApMenu_canvas.SetActive(false);
                break;
            case 1:
                ConfigWifiSta1Menu_canvas.SetActive(false);
                ConfigWifiSta2Menu_canvas.SetActive(true);
                ConfigWifiSta3Menu_canvas.SetActive(false);
                ConfigWifiSta4Menu_canvas.SetActive(false);
                ConfigWifiSta5Menu_canvas.SetActive(false);
                ConfigWifiSta6Menu_canvas.SetActive(false);
                ConfigWifiApMenu_canvas.SetActive(false);
                break;
            case 2:
                ConfigWifiSta1Menu_canvas.SetActive(false);
                ConfigWifiSta2Menu_canvas.SetActive(false);
                ConfigWifiSta3Menu_canvas.SetActive(true);
                ConfigWifiSta4Menu_canvas.SetActive(false);
                ConfigWifiSta5Menu_canvas.SetActive(false);
                ConfigWifiSta6Menu_canvas.SetActive(false);
                ConfigWifiApMenu_canvas.SetActive(false);
                break;
            case 3:
                ConfigWifiSta1Menu_canvas.SetActive(false);
                ConfigWifiSta2Menu_canvas.SetActive(false);
                ConfigWifiSta3Menu_canvas.SetActive(false);
                ConfigWifiSta4Menu_canvas.SetActive(true);
                ConfigWifiSta5Menu_canvas.SetActive(false);
                ConfigWifiSta6Menu_canvas.SetActive(false);
                ConfigWifiApMenu_canvas.SetActive(false);
                break;
            case 4:
                ConfigWifiSta1Menu_canvas.SetActive(false);
                ConfigWifiSta2Menu_canvas.SetActive(false);
                ConfigWifiSta3Menu_canvas.SetActive(false);
                ConfigWifiSta4Menu_canvas.SetActive(false);
                ConfigWifiSta5Menu_canvas.SetActive(true);
                ConfigWifiSta6Menu_canvas.SetActive(false);
                ConfigWifiApMenu_canvas.SetActive(false);
                break;
            case 5:
                ConfigWifiSta1Menu_canvas.SetActive(false);
                ConfigWifiSta2Menu_canvas.SetActive(false);
                ConfigWifiSta3Menu_canvas.SetActive(false);
                ConfigWifiSta4Menu_canvas.SetActive(false);
                ConfigWifiSta5Menu_canvas.SetActive(false);
                ConfigWifiSta6Menu_canvas.SetActive(true);
                ConfigWifiApMenu_canvas.SetActive(false);
                break;
            case 6:
                ConfigWifiSta1Menu_canvas.SetActive(false);
                ConfigWifiSta2Menu_canvas.SetActive(false);
                ConfigWifiSta3Menu_canvas.SetActive(false);
                ConfigWifiSta4Menu_canvas.SetActive(false);
                ConfigWifiSta5Menu_canvas.SetActive(false);
                ConfigWifiSta6Menu_canvas.SetActive(false);
                ConfigWifiApMenu_canvas.SetActive(true);
                break;
        }
    }

    /// <summary>
    /// Sends the input text as typed with only the terminator added, and no password field.
    /// </summary>
    private void sendCustomMessage()
    {
        SendMessageToDevice(commandCommand_input.text + "\n$$ENDBLE$$");
    }

    private void getServerConfigMessage()
    {
        // The GET requests all share the form "+NAME_GET;pass=<password>;" followed by a newline
        // and the "$$ENDBLE$$" terminator.
        SendMessageToDevice("+SERVER_GET;pass=" + devicePasswordText.text + ";\n$$ENDBLE$$");
    }

    private void getServiceConfigMessage()
    {
        SendMessageToDevice("+SERVICE_GET;pass=" + devicePasswordText.text + ";\n$$ENDBLE$$");
    }

    private void getDeviceConfigMessage()
    {
        SendMessageToDevice("+DEVICE_GET;pass=" + devicePasswordText.text + ";\n$$ENDBLE$$");
    }

    private void getAccConfigMessage()
    {
        SendMessageToDevice("+ACC_GET;pass=" + devicePasswordText.text + ";\n$$ENDBLE$$");
    }

    private void getFmsConfigMessage()
    {
        SendMessageToDevice("+FMS_GET;pass=" + devicePasswordText.text + ";\n$$ENDBLE$$");
    }

    /// <summary>
    /// Maps a dropdown index to the WiFi GET request for that slot.
    /// </summary>
    private void getWifiConfigMessage(int index)
    {
        // Map index to the proper WiFi command
        string[] wifiCommands = new string[] {
            "+WIFI_1_GET",    // 0
            "+WIFI_2_GET",    // 1
            "+WIFI_3_GET",    // 2
            "+WIFI_4_GET",    // 3
            "+WIFI_5_GET",    // 4
            "+WIFI_6_GET",    // 5
            "+WIFI_AP_GET"    // 6
        };

        // An index outside 0 to 6 sends nothing.
        if (index >= 0 && index < wifiCommands.Length)
        {
            SendMessageToDevice(wifiCommands[index] +
                ";pass=" + devicePasswordText.text + ";\n$$ENDBLE$$");
        }
    }

    private void getOneWireConfigMessage()
    {
        SendMessageToDevice("+ONEWIRE_GET;pass=" + devicePasswordText.text + ";\n$$ENDBLE$$");
    }

    private void getBluetoothMessage()
    {
        SendMessageToDevice("+BT_GET;pass=" + devicePasswordText.text + ";\n$$ENDBLE$$");
    }

    private void getWhitelistMessage()
    {
        // The whitelist request is built in RequestWhitelist.
        RequestWhitelist();
    }

    /// <summary>
    /// Shuts Bluetooth down in order through callbacks, so RestartAndroid runs only after
    /// DeInitialize reports completion.
    /// </summary>
    public void DisconnectBLE()
    {
        // With no connected address the disconnect step is skipped and only DeInitialize runs
        // before the restart.
        if (!string.IsNullOrEmpty(connectedAddress))
        {
            BluetoothLEHardwareInterface.DisconnectPeripheral(connectedAddress, (address) =>
            {
                BluetoothLEHardwareInterface.DeInitialize(() =>
                {
                    RestartAndroid();
                });
            });
        }
        else
        {
            BluetoothLEHardwareInterface.DeInitialize(() =>
            {
                RestartAndroid();
            });
        }
    }

    /// <summary>
    /// Relaunches the app: it starts the package's launch intent in a new task, finishes the
    /// current activity and then kills its own process; in the editor it does nothing.
    /// </summary>
    private static void RestartAndroid()
    {
        if (Application.isEditor)
        {
            return;
        }
        using (var unityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
        {
            var activity = unityPlayer.GetStatic<AndroidJavaObject>("currentActivity");
            var launchIntent = activity.Call<AndroidJavaObject>("getPackageManager").Call<AndroidJavaObject>("getLaunchIntentForPackage", Application.identifier);
            // These are Android's FLAG_ACTIVITY_NEW_TASK and FLAG_ACTIVITY_CLEAR_TASK, so the
            // launch starts a fresh task in place of the existing one.
            launchIntent.Call<AndroidJavaObject>("setFlags", 0x10000000 | 0x00008000);
            activity.Call("startActivity", launchIntent);
            // The process is killed after startActivity, so the relaunched activity starts in a
            // new process.
            activity.Call("finish");
            var process = new AndroidJavaClass("android.os.Process");
            int pid = process.CallStatic<int>("myPid");
            process.CallStatic("killProcess", pid);
        }
    }
}
