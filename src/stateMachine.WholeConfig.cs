/*
 * Handles whole-configuration work. It reads every setting from the device, sends every screen's
 * settings in sequence, exports or imports them as JSON, and feeds the current configuration to
 * SlotSystem each frame. It also covers the three outputs, the Bluetooth whitelist and the IDR
 * device commands. Request/reply exchanges go through SendAndWait, which installs a one-shot
 * handler, sends, waits up to a timeout and stores the reply for LastReplyContains. Sending all
 * data reuses each screen's own send button. While _capturingCommand is set, SendMessageToDevice
 * stores the command that button builds instead of sending it, and the command is then sent here
 * with SendAndWait. Several sequences replace the single message handler, so only one exchange can
 * be in progress at a time.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.UI;

// Configuración completa (leer todo, enviar todo, exportar, importar, slots), salidas, whitelist e IDR
public partial class stateMachine : MonoBehaviour
{
    /// <summary>
    /// While true, SendMessageToDevice stores the outgoing command in _capturedCommand instead of
    /// writing it.
    /// </summary>
    private bool _capturingCommand = false;
    private string _capturedCommand;
    /// <summary>
    /// Holds the reply from the latest SendAndWait, or null if it timed out.
    /// </summary>
    private string _lastReply;

    // Mientras OTAUpdater envía el firmware, el menú principal no consulta +BAS_DATA
    public bool SendingData
    {
        // false sets the menu state back to MainMenu whatever it was before, so this also ends any
        // other state.
        set { _mainMenuState = value ? MainMenuStates.SendingData : MainMenuStates.MainMenu; }
    }

    private string ConfigFilePath
    {
        // This is the same Download folder OTAUpdater reads firmware from, with a fixed file name,
        // so each export overwrites the previous one.
        get { return Path.Combine(Path.GetDirectoryName(Application.persistentDataPath), "Download", "evvazo_config.json"); }
    }

    void LateUpdate()
    {
        // A new Configuracion is built every frame, so SlotSystem.cfgActual always reflects the
        // latest last_* values.
        SlotSystem slots = GetComponent<SlotSystem>();
        if (slots != null)
            slots.cfgActual = CurrentConfig();
    }

    private Configuracion CurrentConfig()
    {
        // The arrays always have six stations and three outputs, which is the shape
        // ApplyLoadedConfig indexes.
        return new Configuracion
        {
            nombre = "Configuración actual",
            server = last_server_cfg,
            service = last_service_cfg,
            device = last_device_cfg,
            acc = last_acc_cfg,
            fms_cfg = last_fms_cfg,
            wifi_sta = new[] { last_wifi_sta1_cfg, last_wifi_sta2_cfg, last_wifi_sta3_cfg, last_wifi_sta4_cfg, last_wifi_sta5_cfg, last_wifi_sta6_cfg },
            wifi_ap = last_wifi_ap_cfg,
            one_wire = last_one_wire_cfg,
            bluetooth = last_bluetooth_cfg,
            agnss = last_agnss_cfg,
            fota_gsm = last_fota_gsm_cfg,
            fota_wifi = last_fota_wifi_cfg,
            outputs = new[] { last_output1_cfg, last_output2_cfg, last_output3_cfg }
        };
    }

    public void ShowMessage(string text, Color color, float timeOut)
    {
        GameObject go = Instantiate(messageCanvasGo, Vector2.zero, Quaternion.identity);
        MessageCanvas msg = go.GetComponent<MessageCanvas>();
        msg.BackgroundImage.color = color;
        msg.MessageText.text = text;
        msg.TimeOut = timeOut;
    }

    private void ShowResult(List<string> failed, string okText, string failedText)
    {
        // Success messages stay for 3 s. Failures list the failed step names joined by commas and
        // stay for 6 s.
        if (failed.Count == 0)
            ShowMessage(okText, UITheme.Success, 3f);
        else
            ShowMessage(failedText + string.Join(", ", failed.ToArray()), UITheme.Warning, 6f);
    }

    // Envía un comando y espera hasta timeOut segundos la respuesta, que pasa por ProcesarDato.
    // La respuesta a la consulta +BAS_DATA del menú principal no es la de este comando.
    public IEnumerator SendAndWait(string command, float timeOut = 8f)
    {
        string reply = null;
        // Only the first reply that does not start with +BAS_DATA is kept, and later messages are
        // ignored until another handler replaces this one.
        SubscribeToMessages(dato =>
        {
            if (reply == null && !dato.StartsWith("+BAS_DATA"))
                reply = dato;
        });
        SendMessageToDevice(command);
        // Waits frame by frame, adding Time.deltaTime each frame, so the default 8 s means roughly
        // 8 seconds of frames rather than a count of them.
        for (float t = 0f; reply == null && t < timeOut; t += Time.deltaTime)
            yield return null;
        _lastReply = reply;
        // The reply also goes through ProcesarDato, so the matching last_* values and screens
        // update just as they do for unsolicited data.
        if (reply != null)
            ProcesarDato(reply);
    }

    public bool LastReplyContains(string expected)
    {
        // A timed-out exchange has a null reply, so any check of it returns false.
        return _lastReply != null && _lastReply.Contains(expected);
    }

    private IEnumerator StartGettingAllData()
    {
        _gettingDataFailedSteps.Clear();
        _gettingDataWaitingResponse = false;
        commandIndex = 0;
        _mainMenuState = MainMenuStates.GettingData;
        // La respuesta a la consulta +BAS_DATA del menú principal no es la de un paso
        SubscribeToMessages(dato =>
        {
            // Messages arriving while no step is waiting, and +BAS_DATA replies, are not processed
            // here.
            if (!_gettingDataWaitingResponse || dato.StartsWith("+BAS_DATA"))
                return;
            ProcesarDato(dato);
            // Con la contraseña incorrecta el paso no se leyó: vence su tiempo en el próximo frame
            if (dato.Contains("+PASSWORD_ERROR;"))
            {
                Elapsed = 8f;
                return;
            }
            // A valid reply closes the current step and moves commandIndex to the next one.
            _gettingDataWaitingResponse = false;
            commandIndex += 1;
        });
        // The coroutine only resets state and installs the handler. The steps are driven through
        // commandIndex and _gettingDataWaitingResponse rather than by this coroutine.
        yield break;
    }

    private IEnumerator StartSendingAllData()
    {
        _mainMenuState = MainMenuStates.SendingData;
        // The send loop changes the Wi-Fi dropdown to reach each station, so the originally shown
        // station is restored at the end.
        int wifiShown = configWifiChoose_dropdown.value;
        var steps = new List<KeyValuePair<string, Action>>
        {
            new KeyValuePair<string, Action>("SERVER", configServerSendToDevice_button.onClick.Invoke),
            new KeyValuePair<string, Action>("SERVICE", configServiceSendToDevice_button.onClick.Invoke),
            new KeyValuePair<string, Action>("DEVICE", configDeviceSendToDevice_button.onClick.Invoke),
            new KeyValuePair<string, Action>("ACC", configAccSendToDevice_button.onClick.Invoke),
            new KeyValuePair<string, Action>("CAN", configFmsSendToDevice_button.onClick.Invoke),
            new KeyValuePair<string, Action>("1W", configOneWireSendToDevice_button.onClick.Invoke),
            new KeyValuePair<string, Action>("BT", configBluetoothSendToDevice_button.onClick.Invoke),
        };
        // Indices 0–5 send stations WIFI 1 to WIFI 6. Index 6 sends WIFI AP through the same
        // dropdown and button.
        for (int i = 0; i < 7; i++)
        {
            // The copy gives each closure its own index. The for variable is shared, so capturing
            // i directly would make every step see 7.
            int station = i;
            steps.Add(new KeyValuePair<string, Action>(i < 6 ? "WIFI " + (i + 1) : "WIFI AP", () =>
            {
                configWifiChoose_dropdown.value = station;
                configWifiSendToDevice_button.onClick.Invoke();
            }));
        }
        steps.Add(new KeyValuePair<string, Action>("AGNSS", configAGNSSSendToDevice_button.onClick.Invoke));
        steps.Add(new KeyValuePair<string, Action>("FOTA GSM", configFotaGsmSendToDevice_button.onClick.Invoke));
        steps.Add(new KeyValuePair<string, Action>("FOTA WIFI", configFotaWifiSendToDevice_button.onClick.Invoke));
        for (int i = 1; i <= 3; i++)
        {
            int output = i;
            steps.Add(new KeyValuePair<string, Action>("OUTPUT " + i, () =>
            {
                // Invalid output fields mean nothing is sent, and the step is then counted as
                // failed because no command was captured.
                if (OutputsFieldsValid())
                    SendMessageToDevice(OutputSetCommand(output));
            }));
        }

        var failed = new List<string>();
        // There are 20 steps in total: 7 screens, 7 Wi-Fi entries, AGNSS, FOTA GSM, FOTA WIFI and
        // 3 outputs.
        for (int i = 0; i < steps.Count; i++)
        {
            UpdateProgressBar(i, steps.Count, steps[i].Key, "Enviando");
            // Cada pantalla valida sus campos y arma su comando; aquí se toma el comando y se envía esperando respuesta
            _capturedCommand = null;
            _capturingCommand = true;
            // Invoking the button runs the screen's validation and builds its command. Capture
            // mode keeps that command from being written at this point.
            steps[i].Value();
            _capturingCommand = false;
            if (_capturedCommand == null)
            {
                failed.Add(steps[i].Key);
                continue;
            }
            string command = _capturedCommand;
            yield return SendAndWait(command);
            // The expected acknowledgement is the command up to its first ':' or ';'. For example,
            // +OUTPUT_2_SET:tr_on=… gives +OUTPUT_2_SET.
            if (!LastReplyContains(command.Substring(0, command.IndexOfAny(new[] { ':', ';' }))))
                failed.Add(steps[i].Key);
        }
        configWifiChoose_dropdown.value = wifiShown;
        DestroyProgressBar();
        ShowResult(failed, "Configuración enviada con éxito.", "Envío completado con errores.\nNo se pudo enviar: ");
        _mainMenuState = MainMenuStates.MainMenu;
    }

    private void UpdateProgressBar(int index, int total, string step, string action)
    {
        if (_progressBarGO == null)
        {
            ModalBuilder modal = ModalBuilder.Create("ProgressBarModal", 600, 240, 90);
            modal.Title("Configuración del equipo");
            var bar = modal.ProgressBar(new Vector2(0.08f, 0.42f), new Vector2(0.92f, 0.58f), new Vector2(0, 0.12f), new Vector2(1, 0.38f));
            _progressBarFill = bar.fill;
            _progressBarText = bar.text;
            _progressBarGO = modal.Root;
        }
        // The fill shows the steps already completed, while the text counts the current one. For
        // example, index 5 of 20 gives a 0.25 fill and the text "(6/20)".
        _progressBarFill.rectTransform.anchorMax = new Vector2((float)index / total, 1);
        _progressBarText.text = action + " " + step + "... (" + (index + 1) + "/" + total + ")";
    }

    private void DestroyProgressBar()
    {
        if (_progressBarGO != null)
            Destroy(_progressBarGO);
        // The reference is cleared so that the next UpdateProgressBar builds a new modal.
        _progressBarGO = null;
    }

    /// <summary>
    /// wifiSta must hold at least six entries. The structs are always applied, but agnss, fotaGsm
    /// and fotaWifi are applied only when not null, and outputs only when exactly three are given.
    /// </summary>
    public void ApplyLoadedConfig(server_cfg_t server, service_cfg_t service, device_cfg_t device, acc_cfg_t acc, fms_cfg_t fms,
        wifi_cfg_sta_t[] wifiSta, wifi_cfg_ap_t wifiAp, one_wire_cfg_t oneWire, bluetooth_cfg_t bluetooth,
        agnss_cfg_t agnss, fota_gsm_cfg_t fotaGsm, fota_wifi_cfg_t fotaWifi, output_cfg_t[] outputs)
    {
        last_server_cfg = server;
        last_service_cfg = service;
        last_device_cfg = device;
        last_acc_cfg = acc;
        last_fms_cfg = fms;
        last_wifi_sta1_cfg = wifiSta[0];
        last_wifi_sta2_cfg = wifiSta[1];
        last_wifi_sta3_cfg = wifiSta[2];
        last_wifi_sta4_cfg = wifiSta[3];
        last_wifi_sta5_cfg = wifiSta[4];
        last_wifi_sta6_cfg = wifiSta[5];
        last_wifi_ap_cfg = wifiAp;
        last_one_wire_cfg = oneWire;
        last_bluetooth_cfg = bluetooth;

        ApplyServerToUI();
        ApplyServiceToUI();
        ApplyDeviceToUI();
        ApplyAccToUI();
        ApplyFmsToUI();
        for (int i = 0; i < 6; i++)
            ApplyWifiStaToUI(i);
        ApplyWifiApToUI();
        ApplyOneWireToUI();
        ApplyBluetoothToUI();

        if (agnss != null)
        {
            last_agnss_cfg = agnss;
            ApplyAGNSSToUI();
        }
        if (fotaGsm != null)
        {
            last_fota_gsm_cfg = fotaGsm;
            ApplyFotaGsmToUI();
        }
        if (fotaWifi != null)
        {
            last_fota_wifi_cfg = fotaWifi;
            ApplyFotaWifiToUI();
        }
        if (outputs != null && outputs.Length == 3)
        {
            last_output1_cfg = outputs[0];
            last_output2_cfg = outputs[1];
            last_output3_cfg = outputs[2];
            ApplyOutputsToUI();
        }
    }

    private void ExportConfigToFile()
    {
        Configuracion cfg = CurrentConfig();
        // The Download folder is created if missing, so the write does not fail on a fresh
        // install.
        Directory.CreateDirectory(Path.GetDirectoryName(ConfigFilePath));
        // The configuration is written as pretty-printed JSON, which keeps the exported file
        // readable.
        File.WriteAllText(ConfigFilePath, JsonUtility.ToJson(cfg, true));
        ShowMessage("Configuración exportada en:\n" + ConfigFilePath, UITheme.Success, 3f);
    }

    private void ImportConfigFromFile()
    {
        if (!File.Exists(ConfigFilePath))
        {
            ShowMessage("No se encontró el archivo de configuración:\n" + ConfigFilePath, UITheme.Error, 4f);
            return;
        }
        // The import goes through ApplyLoadedConfig, so the last_* values and every screen update
        // together.
        Configuracion cfg = JsonUtility.FromJson<Configuracion>(File.ReadAllText(ConfigFilePath));
        ApplyLoadedConfig(cfg.server, cfg.service, cfg.device, cfg.acc, cfg.fms_cfg, cfg.wifi_sta, cfg.wifi_ap, cfg.one_wire, cfg.bluetooth, cfg.agnss, cfg.fota_gsm, cfg.fota_wifi, cfg.outputs);
        ShowMessage("Configuración importada con éxito.", UITheme.Success, 3f);
    }

    private string OutputSetCommand(int output)
    {
        // Any output number other than 1 or 2 uses the output 3 fields, but the number written in
        // the command stays as given.
        InputField[] fields = output == 1 ? new[] { configOutput1TrOn_input, configOutput1TrOff_input, configOutput1SecOn_input, configOutput1SecOff_input }
            : output == 2 ? new[] { configOutput2TrOn_input, configOutput2TrOff_input, configOutput2SecOn_input, configOutput2SecOff_input }
            : new[] { configOutput3TrOn_input, configOutput3TrOff_input, configOutput3SecOn_input, configOutput3SecOff_input };
        Dropdown mode = output == 1 ? configOutput1Mode_dropdown : output == 2 ? configOutput2Mode_dropdown : configOutput3Mode_dropdown;
        // The mode value comes from DropdownConValor's selected internal value, not from the
        // dropdown's index.
        return "+OUTPUT_" + output + "_SET:tr_on=" + fields[0].text + ";tr_off=" + fields[1].text + ";secOn=" + fields[2].text +
            ";secOff=" + fields[3].text + ";mode=" + mode.GetComponent<DropdownConValor>().GetValorSeleccionado().ToString() + ";cn=22;\n$$ENDBLE$$";
    }

    private IEnumerator ReadAllOutputs()
    {
        var failed = new List<string>();
        for (int output = 1; output <= 3; output++)
        {
            // Each read includes the password from devicePasswordText. An output counts as read
            // only if the reply contains its "+OUTPUT_n_GET:" header.
            yield return SendAndWait("+OUTPUT_" + output + "_GET;pass=" + devicePasswordText.text + ";\n$$ENDBLE$$");
            if (!LastReplyContains("+OUTPUT_" + output + "_GET:"))
                failed.Add("Salida " + output);
        }
        ShowResult(failed, "Salidas leídas con éxito.", "No se pudo leer: ");
    }

    private IEnumerator SendAllOutputs()
    {
        var failed = new List<string>();
        for (int output = 1; output <= 3; output++)
        {
            yield return SendAndWait(OutputSetCommand(output));
            if (!LastReplyContains("+OUTPUT_" + output + "_SET"))
                failed.Add("Salida " + output);
        }
        ShowResult(failed, "Salidas configuradas con éxito.", "No se pudo configurar: ");
    }

    private void RequestWhitelist()
    {
        SendMessageToDevice("+WHITELIST_GET;pass=" + devicePasswordText.text + ";\n$$ENDBLE$$");
    }

    private void RequestDetectedDevices()
    {
        SendMessageToDevice("+BTDETECTED_GET;pass=" + devicePasswordText.text + ";\n$$ENDBLE$$");
    }

    private void SendAddWhitelist(string mac)
    {
        SendMessageToDevice("+WHITELIST_ADD:addr=" + mac + ";cn=22;\n$$ENDBLE$$");
        // The whitelist is re-requested right after the change, without waiting for the add's
        // reply.
        RequestWhitelist();
    }

    private void SendRemoveWhitelist(string mac)
    {
        SendMessageToDevice("+WHITELIST_DEL:addr=" + mac + ";cn=22;\n$$ENDBLE$$");
        RequestWhitelist();
    }

    private void PopulateList(Transform content, string[] macs)
    {
        foreach (Transform row in content)
            Destroy(row.gameObject);

        foreach (string mac in macs)
        {
            GameObject item = ModalBuilder.ListItem(content, 600, 70);
            ModalBuilder.ListItemText(item, mac, 22, Color.white);
            // Tapping a row copies its MAC into the whitelist input, ready for an add or delete.
            item.GetComponent<Button>().onClick.AddListener(() =>
            {
                configWhitelistMac_input.text = mac;
            });
        }
    }

    private void StartIDRImeiScan()
    {
        foreach (Transform row in idrImeiScrollContent)
            Destroy(row.gameObject);

        BluetoothLEHardwareInterface.ScanForPeripheralsWithServices(null, (address, name) =>
        {
            // Only peripherals whose name contains 15 consecutive digits are listed, and the first
            // such run is used as the IMEI.
            Match imei = Regex.Match(name, @"\d{15}");
            if (!imei.Success)
                return;

            GameObject item = ModalBuilder.ListItem(idrImeiScrollContent, 600, 90);
            ModalBuilder.ListItemText(item, name, 22, Color.white);
            item.GetComponent<Button>().onClick.AddListener(() =>
            {
                // Choosing a row stops the scan and fills the IMEI input with the matched digits.
                BluetoothLEHardwareInterface.StopScan();
                idrImei_input.text = imei.Value;
            });
        });
    }

    private IEnumerator IDRReadTimesSequence()
    {
        var failed = new List<string>();
        // IDR commands are plain text lines ending in a newline, without the $$ENDBLE$$ terminator
        // used by the other commands.
        yield return SendAndWait("GET_RESEND\n");
        if (!LastReplyContains("RESEND:"))
            failed.Add("reenvío");
        yield return SendAndWait("GET_GRACE\n");
        if (!LastReplyContains("GRACE:"))
            failed.Add("gracia");
        ShowResult(failed, "Tiempos leídos con éxito.", "No se pudo leer el tiempo de: ");
    }

    private IEnumerator IDRSendTimesSequence()
    {
        var failed = new List<string>();
        // The times are sent exactly as typed in the inputs. Each is confirmed only by a reply
        // containing RESEND_OK or GRACE_OK.
        yield return SendAndWait("SET_RESEND:" + idrResendTime_input.text + "\n");
        if (!LastReplyContains("RESEND_OK"))
            failed.Add("reenvío");
        yield return SendAndWait("SET_GRACE:" + idrGraceTime_input.text + "\n");
        if (!LastReplyContains("GRACE_OK"))
            failed.Add("gracia");
        ShowResult(failed, "Tiempos configurados con éxito.", "No se pudo configurar el tiempo de: ");
    }
}
