/*
 * Sets up the whole app at startup. It fills the device password text, builds the interface,
 * starts phone location and Bluetooth LE, gathers the menu canvases and attaches listeners to the
 * buttons. Navigation buttons only assign the shared _programState field, so which screen shows is
 * decided wherever that state is acted on. Read buttons send a GET command that carries
 * devicePasswordText.text. Send buttons first run a FieldValidator, copy fields into a last_*_cfg
 * record where one exists, and then build a SET string. Most commands go through ApplyCommand with
 * a reply marker, a timeout and a try count, while the WiFi slots and the IDR IMEI send call
 * SendMessageToDevice directly.
 */
using System.Runtime.ExceptionServices;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Android;
using System.Globalization;

public partial class stateMachine : MonoBehaviour
{
    // Start is called before the first frame update
    void Start()
    {

        // Every read listener below reads devicePasswordText.text when it is clicked, not when it
        // is created here. A later change to this text therefore goes into the very next GET
        // command.
        devicePasswordText.text = "DEVICE_PASSWORD";

        CreateUI();
        CreateBackgroundCanvas();
        // Location runs as a coroutine, so Start carries on at once. The AGNSS GPS button further
        // down checks phoneLocationReady before it uses phoneLatitude and phoneLongitude.
        StartCoroutine(StartPhoneLocationService());

        // Bluetooth LE is initialised with the two flags shown. The scan and the switch to
        // ScanDevices happen only inside the success callback. If initialisation reports an error,
        // only a debug line is written to the scan screen and _programState keeps whatever value
        // it had.
        BluetoothLEHardwareInterface.Initialize(true, false, () =>
        {
            UpdateDebug("BLE Inicializado", scan_devices_screen_debug_text);
            // StartScan is called before the state changes, so the scan is already under way when
            // ScanDevices takes effect.
            StartScan();
            _programState = ProgramStates.ScanDevices;
        }, (error) =>
        {
            UpdateDebug("Error al inicializar BLE: " + error, scan_devices_screen_debug_text);
        });

        // menuCanvases is rebuilt on each Start from the 26 references in the array below, in that
        // order. Null entries, such as canvases not assigned in the scene, are skipped, so the
        // list can end up shorter than the array. The same object listed twice would be added
        // twice.
        menuCanvases = new List<GameObject>();
        foreach (var go in new[] {
            CommandsMenu_canvas,
            ConfigAGNSSMenu_canvas,
            ConfigFotaGsmMenu_canvas,
            ConfigFotaWifiMenu_canvas,
            ConfigOutputsMenu_canvas,
            IDRMainMenu_canvas,
            IDRImeiConfig_canvas,
            IDRTimesConfig_canvas,
            IDRWifiConfig_canvas,
            ConfigWhitelistMenu_canvas,
            ConfigBluetoothMenu_canvas,
            ConfigOneWireMenu_canvas,
            ConfigWifiMenu_canvas,
            ConfigFmsMenu_canvas,
            ConfigAccMenu_canvas,
            ConfigDeviceMenu_canvas,
            ConfigServiceMenu_canvas,
            ConfigServerMenu_canvas,
            ConfigMenu_canvas,
            ScanDevices_canvas,
            MainMenu_canvas,
            PassworChangeMenu_canvas,
            ShowDataBasMenu_canvas,
            ShowDataFmsMenu_canvas,
            ShowDataTmpMenu_canvas,
            ShowDataMenu_canvas
        })
        {
            if (go != null) menuCanvases.Add(go);
        }

        // Navigation listeners like this one only assign _programState and touch no canvas
        // themselves. The show-data screens form two levels: the three data screens return to
        // ShowDataMenu, and ShowDataMenu returns to MainMenu.
        showDataButton.onClick.AddListener(() =>
        {
            _programState = ProgramStates.ShowDataMenu;
        });

        // The full read runs as a coroutine so it can span several frames while the UI keeps
        // updating. Each click starts a new coroutine, and this listener does not stop one that is
        // still running.
        readFromDeviceConfigButton.onClick.AddListener(() =>
        {
            StartCoroutine(StartGettingAllData());
        });

        // This button and the others wrapped in a null check are optional: when one is unassigned,
        // no listener is added and Start carries on. Buttons used without a check must be
        // assigned. A null there throws a NullReferenceException, which ends Start and leaves
        // every later listener unregistered.
        if (sendToDeviceConfigButton != null)
        {
            sendToDeviceConfigButton.onClick.AddListener(() =>
            {
                StartCoroutine(StartSendingAllData());
            });
        }

        passwordChangeButton.onClick.AddListener(() =>
        {
            _programState = ProgramStates.PasswordChangeMenu;
        });

        changeConfigButton.onClick.AddListener(() =>
        {
            _programState = ProgramStates.ConfigurationMenu;
        });

        realTimeOpButton.onClick.AddListener(() =>
        {
            _programState = ProgramStates.CommandMenu;
        });

        disconnectButton.onClick.AddListener(() =>
        {
            // This listener does not change _programState itself; it only calls DisconnectBLE.
            DisconnectBLE();
        });

        if (exportConfigButton != null)
        {
            exportConfigButton.onClick.AddListener(() =>
            {
                // Export and import are called directly inside the click, not started as
                // coroutines like the full read and send above.
                ExportConfigToFile();
            });
        }

        if (importConfigButton != null)
        {
            importConfigButton.onClick.AddListener(() =>
            {
                ImportConfigFromFile();
            });
        }

        if (otaUpdateButton != null)
        {
            // The OTA updater is looked up once, on this same GameObject. If the component is
            // absent, the button gets no listener and clicking it does nothing. The instance found
            // here is captured by the lambda, so a component added later is not picked up.
            var otaUpdater = GetComponent<OTAUpdater>();
            if (otaUpdater != null)
            {
                otaUpdateButton.onClick.AddListener(() =>
                {
                    otaUpdater.StartOTAUpdate();
                });
            }
        }

        // The three data buttons each open their own screen. Their back buttons below all return
        // to ShowDataMenu.
        showBasDataButton.onClick.AddListener(() =>
        {
            _programState = ProgramStates.ShowBasDataMenu;
        });

        showFmsDataButton.onClick.AddListener(() =>
        {
            _programState = ProgramStates.ShowFmsDataMenu;
        });

        showTmpDataButton.onClick.AddListener(() =>
        {
            _programState = ProgramStates.ShowTmpDataMenu;
        });

        // ShowDataMenu's back button returns to MainMenu, one level above the three data screens.
        showDataMenuBackButton.onClick.AddListener(() =>
        {
            _programState = ProgramStates.MainMenu;
        });

        showDataBasMenuBackButton.onClick.AddListener(() =>
        {
            _programState = ProgramStates.ShowDataMenu;
        });

        showDataFmsMenuBackButton.onClick.AddListener(() =>
        {
            _programState = ProgramStates.ShowDataMenu;
        });

        showDataTmpMenuBackButton.onClick.AddListener(() =>
        {
            _programState = ProgramStates.ShowDataMenu;
        });


        // Each config button opens its sub-screen. Every sub-screen back button returns to
        // ConfigurationMenu, and ConfigurationMenu's own back button returns to MainMenu.
        configServerButton.onClick.AddListener(() =>
        {
            _programState = ProgramStates.ServerConfig;
        });

        configServiceButton.onClick.AddListener(() =>
       {
           _programState = ProgramStates.ServiceConfig;
       });

        configDeviceButton.onClick.AddListener(() =>
        {
            _programState = ProgramStates.DeviceConfig;
        });

        configCanBusButton.onClick.AddListener(() =>
        {
            _programState = ProgramStates.CanBusConfig;
        });

        configWiFiButton.onClick.AddListener(() =>
        {
            _programState = ProgramStates.WiFiConfig;
        });

        configAccButton.onClick.AddListener(() =>
        {
            _programState = ProgramStates.AccConfig;
        });

        configOneWireButton.onClick.AddListener(() =>
        {
            _programState = ProgramStates.OneWireConfig;
        });

        configWhiteListButton.onClick.AddListener(() =>
        {
            _programState = ProgramStates.WhiteListConfig;
        });

        configBluetoothButton.onClick.AddListener(() =>
        {
            _programState = ProgramStates.BluetoothConfig;
        });

        configMenuBackButton.onClick.AddListener(() =>
        {
            _programState = ProgramStates.MainMenu;
        });

        configServerBackButton.onClick.AddListener(() =>
        {
            _programState = ProgramStates.ConfigurationMenu;
        });

        // Read commands share one shape: the command name, ';pass=' with the device password, ';',
        // a newline and the $$ENDBLE$$ marker. With a password of 1234 this becomes
        // '+SERVER_GET;pass=1234;\n$$ENDBLE$$'. messageToApply repeats the command name, and
        // ApplyCommand is given timeOut 8 and tries 2.
        configServerReadFromDevice_button.onClick.AddListener(() =>
        {
            ApplyCommand(
                commandString: "+SERVER_GET;pass=" + devicePasswordText.text + ";\n$$ENDBLE$$",
                firstMessage: "Enviando comando, si no recibe confirmación vuelva a intentarlo.",
                messageToApply: "+SERVER_GET",
                onMsgApplied: "Información obtenida con éxito.\n",
                onMsgFailed: "Error al obtener información comando.\n",
                timeOut: 8,
                tries: 2);
        });

        configServerSendToDevice_button.onClick.AddListener(() =>
        {
            // Checks are registered first and IsValid decides the outcome. On failure the handler
            // returns before last_server_cfg is touched or anything is sent. The port range 1 to
            // 65535 covers every TCP/UDP port number except 0.
            var v = new FieldValidator(messageCanvasGo);
            v.NotEmpty(configServerName_input, "Servidor");
            v.IntRange(configServerPort_input, "Puerto", 1, 65535);
            if (!v.IsValid(this)) return;

            // last_server_cfg is overwritten before the command is sent, so it holds what was sent
            // even if no confirmation arrives. int.Parse runs only after IsValid has passed, so it
            // relies on IntRange having accepted the port text as an integer.
            last_server_cfg.Srv = configServerName_input.text;
            last_server_cfg.Port = int.Parse(configServerPort_input.text);
            last_server_cfg.P = configServerProtocol_dropdown.GetComponent<DropdownConValor>().GetValorSeleccionado();

            // SET commands put ':' after the name, then key=value pairs each closed by ';', then a
            // fixed cn=22, a newline and $$ENDBLE$$. For srv abc, port 5000 and p 1 the string is
            // '+SERVER_SET:srv=abc;port=5000;p=1;cn=22;\n$$ENDBLE$$'. Text values are inserted
            // exactly as typed.
            ApplyCommand(
                commandString: "+SERVER_SET:srv=" + last_server_cfg.Srv + ";port=" + last_server_cfg.Port.ToString() + ";p=" + last_server_cfg.P.ToString() + ";cn=22;\n$$ENDBLE$$",
                firstMessage: "Enviando comando, si no recibe confirmación vuelva a intentarlo.",
                messageToApply: "+SERVER_SET",
                onMsgApplied: "Configuración aplicada con éxito.\n",
                onMsgFailed: "Error al obtener información comando.\n",
                timeOut: 8,
                tries: 2);
        });

        // The service, device, ACC, FMS, WiFi, one-wire and Bluetooth back buttons all lead to the
        // same place, ConfigurationMenu.
        configServiceBackButton.onClick.AddListener(() =>
        {
            _programState = ProgramStates.ConfigurationMenu;
        });

        configServiceReadFromDevice_button.onClick.AddListener(() =>
        {
            ApplyCommand(
                commandString: "+SERVICE_GET;pass=" + devicePasswordText.text + ";\n$$ENDBLE$$",
                firstMessage: "Enviando comando, si no recibe confirmación vuelva a intentarlo.",
                messageToApply: "+SERVICE_GET",
                onMsgApplied: "Información obtenida con éxito.\n",
                onMsgFailed: "Error al obtener información comando.\n",
                timeOut: 8,
                tries: 2);
        });

        configServiceSendToDevice_button.onClick.AddListener(() =>
        {
            // Only the APN must be non-empty. User and password may be blank and are then sent as
            // 'usr=;pass=;'.
            var v = new FieldValidator(messageCanvasGo);
            v.NotEmpty(configServiceApn_input, "APN");
            if (!v.IsValid(this)) return;

            last_service_cfg.Apn = configServiceApn_input.text;
            last_service_cfg.Usr = configServiceUsr_input.text;
            last_service_cfg.Pass = configServicePass_input.text;
            last_service_cfg.Mode = configServiceMode_dropdown.GetComponent<DropdownConValor>().GetValorSeleccionado();

            // This SET passes tries 5, while the other config sends pass 2. The key order on the
            // wire is apn, usr, pass, mode.
            ApplyCommand(
                commandString: "+SERVICE_SET:apn=" + last_service_cfg.Apn + ";usr=" + last_service_cfg.Usr + ";pass=" + last_service_cfg.Pass + ";mode=" + last_service_cfg.Mode.ToString() + ";cn=22;\n$$ENDBLE$$",
                firstMessage: "Enviando comando, si no recibe confirmación vuelva a intentarlo.",
                messageToApply: "+SERVICE_SET",
                onMsgApplied: "Configuración aplicada con éxito.\n",
                onMsgFailed: "Error al obtener información comando.\n",
                timeOut: 8,
                tries: 5);
        });

        configDeviceBackButton.onClick.AddListener(() =>
        {
            _programState = ProgramStates.ConfigurationMenu;
        });

        configDeviceReadFromDevice_button.onClick.AddListener(() =>
        {
            ApplyCommand(
                commandString: "+DEVICE_GET;pass=" + devicePasswordText.text + ";\n$$ENDBLE$$",
                firstMessage: "Enviando comando, si no recibe confirmación vuelva a intentarlo.",
                messageToApply: "+DEVICE_GET",
                onMsgApplied: "Información obtenida con éxito.\n",
                onMsgFailed: "Error al obtener información comando.\n",
                timeOut: 8,
                tries: 2);
        });

        configDeviceSendToDevice_button.onClick.AddListener(() =>
        {
            // Both ignition times must lie in 1 to 86400. The angle must lie in 0 to 360 and the
            // three speed fields in 0 to 300. All six checks must pass before any field is parsed.
            var v = new FieldValidator(messageCanvasGo);
            v.IntRange(configDeviceIgnOnTime_input, "Tiempo IGN ON", 1, 86400);
            v.IntRange(configDeviceIgnOffTime_input, "Tiempo IGN OFF", 1, 86400);
            v.IntRange(configDeviceCornerAngle_input, "Angulo de giro", 0, 360);
            v.IntRange(configDeviceMaxSpeed_input, "Velocidad máxima", 0, 300);
            v.IntRange(configDeviceSpeeding_input, "Exceso de velocidad", 0, 300);
            v.IntRange(configDeviceSpeedingTr_input, "Trigger de velocidad", 0, 300);
            if (!v.IsValid(this)) return;

            // Fields are parsed in a different order from the one they take on the wire. The
            // command string below fixes that order: ignOnTime, ignOffTime, cornerAngle, maxSpeed,
            // speeding, speedingTr, wifi, bt.
            last_device_cfg.ignOffTime = int.Parse(configDeviceIgnOffTime_input.text);
            last_device_cfg.ignOnTime = int.Parse(configDeviceIgnOnTime_input.text);
            last_device_cfg.cornerAngle = int.Parse(configDeviceCornerAngle_input.text);
            last_device_cfg.maxSpeed = int.Parse(configDeviceMaxSpeed_input.text);
            last_device_cfg.speeding = int.Parse(configDeviceSpeeding_input.text);
            last_device_cfg.speedingTr = int.Parse(configDeviceSpeedingTr_input.text);
            // wifi and bt take whatever GetValorSeleccionado returns from each dropdown's
            // DropdownConValor component. If that component is missing, GetComponent returns null
            // and the call throws.
            last_device_cfg.wifi = configDeviceWifiMode_dropdown.GetComponent<DropdownConValor>().GetValorSeleccionado();
            last_device_cfg.bt = configDeviceBluetoothMode_dropdown.GetComponent<DropdownConValor>().GetValorSeleccionado();

            ApplyCommand(
                commandString: "+DEVICE_SET:ignOnTime=" + last_device_cfg.ignOnTime.ToString() + ";ignOffTime=" + last_device_cfg.ignOffTime.ToString() + ";cornerAngle=" + last_device_cfg.cornerAngle.ToString() + ";maxSpeed=" + last_device_cfg.maxSpeed.ToString() + ";speeding=" + last_device_cfg.speeding.ToString() + ";speedingTr=" + last_device_cfg.speedingTr.ToString() + ";wifi=" + last_device_cfg.wifi.ToString() + ";bt=" + last_device_cfg.bt.ToString() + ";cn=22;\n$$ENDBLE$$",
                firstMessage: "Enviando comando, si no recibe confirmación vuelva a intentarlo.",
                messageToApply: "+DEVICE_SET",
                onMsgApplied: "Configuración aplicada con éxito.\n",
                onMsgFailed: "Error al obtener información comando.\n",
                timeOut: 8,
                tries: 2);
        });

        configAccBackButton.onClick.AddListener(() =>
        {
            _programState = ProgramStates.ConfigurationMenu;
        });

        configAccReadFromDevice_button.onClick.AddListener(() =>
        {
            ApplyCommand(
                commandString: "+ACC_GET;pass=" + devicePasswordText.text + ";\n$$ENDBLE$$",
                firstMessage: "Enviando comando, si no recibe confirmación vuelva a intentarlo.",
                messageToApply: "+ACC_GET",
                onMsgApplied: "Información obtenida con éxito.\n",
                onMsgFailed: "Error al obtener información comando.\n",
                timeOut: 8,
                tries: 2);
        });

        configAccSendToDevice_button.onClick.AddListener(() =>
        {
            var v = new FieldValidator(messageCanvasGo);
            // Sampling and rest times are both limited to 1 to 60000. The two slider values below
            // need no check because they come from sliders, not text.
            v.IntRange(configAccSamplingTime_input, "Tiempo de muestreo", 1, 60000);
            v.IntRange(configAccRestTime_input, "Tiempo de reposo", 1, 60000);
            if (!v.IsValid(this)) return;

            // The two slider values are floats and are written with CultureInfo.InvariantCulture.
            // So 0.5 becomes 'a=0.5' even on a phone whose locale uses a decimal comma, where
            // plain ToString would give '0,5'. The integer fields t, t2 and on use plain ToString.
            last_acc_cfg.a = configAccTriggerValue_slider.value;
            last_acc_cfg.d = configAccSensibilitiValue_slider.value;
            last_acc_cfg.t = int.Parse(configAccSamplingTime_input.text);
            last_acc_cfg.t2 = int.Parse(configAccRestTime_input.text);
            last_acc_cfg.on = configAccMode_dropdown.GetComponent<DropdownConValor>().GetValorSeleccionado();

            ApplyCommand(
                commandString: "+ACC_SET:a=" + last_acc_cfg.a.ToString(CultureInfo.InvariantCulture) + ";d=" + last_acc_cfg.d.ToString(CultureInfo.InvariantCulture) + ";t=" + last_acc_cfg.t.ToString() + ";t2=" + last_acc_cfg.t2.ToString() + ";on=" + last_acc_cfg.on.ToString() + ";cn=22;\n$$ENDBLE$$",
                firstMessage: "Enviando comando, si no recibe confirmación vuelva a intentarlo.",
                messageToApply: "+ACC_SET",
                onMsgApplied: "Configuración aplicada con éxito.\n",
                onMsgFailed: "Error al obtener información comando.\n",
                timeOut: 8,
                tries: 2);
        });

        configFmsBackButton.onClick.AddListener(() =>
        {
            _programState = ProgramStates.ConfigurationMenu;
        });

        configFmsReadFromDevice_button.onClick.AddListener(() =>
        {
            ApplyCommand(
                commandString: "+FMS_GET;pass=" + devicePasswordText.text + ";\n$$ENDBLE$$",
                firstMessage: "Enviando comando, si no recibe confirmación vuelva a intentarlo.",
                messageToApply: "+FMS_GET",
                onMsgApplied: "Información obtenida con éxito.\n",
                onMsgFailed: "Error al obtener información comando.\n",
                timeOut: 8,
                tries: 2);
        });

        configFmsSendToDevice_button.onClick.AddListener(() =>
        {
            var v = new FieldValidator(messageCanvasGo);
            v.IntRange(configFmsRpm_input, "RPM", 0, 10000);
            // Temperature accepts -50 to 200, so a negative value such as -10 goes out as
            // 'tmp=-10'. RPM accepts 0 to 10000.
            v.IntRange(configFmsTemp_input, "Temperatura", -50, 200);
            if (!v.IsValid(this)) return;

            // The two toggles become 0 or 1 flags: ign is 1 when configFmsIgn_toggle is on, fcm is
            // 1 when configFmsCalculateFuel_toggle is on, and each is 0 otherwise.
            int ign = 0;
            int fcm = 0;
            if (configFmsIgn_toggle.isOn)
            {
                ign = 1;
            }
            if (configFmsCalculateFuel_toggle.isOn)
            {
                fcm = 1;
            }
            last_fms_cfg.ign = ign;
            last_fms_cfg.p = configFmsMode_dropdown.GetComponent<DropdownConValor>().GetValorSeleccionado();
            last_fms_cfg.fcm = fcm;
            last_fms_cfg.rpm = int.Parse(configFmsRpm_input.text);
            last_fms_cfg.tmp = int.Parse(configFmsTemp_input.text);

            // Keys go out in the order p, fcm, rpm, tmp, ign, then a literal mcp=0 that no field
            // controls, then the usual cn=22 tail. With p 1, both toggles on, rpm 3000 and tmp 90
            // the string is '+FMS_SET:p=1;fcm=1;rpm=3000;tmp=90;ign=1;mcp=0;cn=22;\n$$ENDBLE$$'.
            ApplyCommand(
                commandString: "+FMS_SET:p=" + last_fms_cfg.p.ToString() + ";fcm=" + last_fms_cfg.fcm.ToString() + ";rpm=" + last_fms_cfg.rpm.ToString() + ";tmp=" + last_fms_cfg.tmp.ToString() + ";ign=" + last_fms_cfg.ign.ToString() + ";mcp=0;" + "cn=22;\n$$ENDBLE$$",
                firstMessage: "Enviando comando, si no recibe confirmación vuelva a intentarlo.",
                messageToApply: "+FMS_SET",
                onMsgApplied: "Configuración aplicada con éxito.\n",
                onMsgFailed: "Error al obtener información comando.\n",
                timeOut: 8,
                tries: 2);
        });

        configWifiBackButton.onClick.AddListener(() =>
        {
            _programState = ProgramStates.ConfigurationMenu;
        });

        configWifiChoose_dropdown.onValueChanged.AddListener((int i) =>
        {
            // The listener ignores its argument i and reads configWifiChoose_dropdown.value, which
            // holds the same index. That index is passed on to SelectSsidCanvas.
            SelectSsidCanvas(configWifiChoose_dropdown.value);
        });

        configWifiReadFromDevice_button.onClick.AddListener(() =>
        {
            // The read is sent for the slot picked in the dropdown. A message canvas then opens
            // with the prefab's own text and timeout. No reply marker or retry count is passed
            // here, because this path does not go through ApplyCommand.
            getWifiConfigMessage(configWifiChoose_dropdown.value);

            Instantiate(messageCanvasGo, new Vector2(0, 0), Quaternion.identity);
        });

        configWifiSendToDevice_button.onClick.AddListener(() =>
        {
            // ValidateWifiFields is given the slot index. When it fails, nothing is sent and no
            // canvas opens.
            if (!ValidateWifiFields(configWifiChoose_dropdown.value)) return;

            // Indexes 0 to 5 map to station slots WIFI_1_SET to WIFI_6_SET, each reading its own
            // inputs and its own DHCP toggle. Index 6 is WIFI_AP_SET. Any other index matches no
            // case, so nothing is sent, but the canvas after the switch still opens.
            switch (configWifiChoose_dropdown.value)
            {
                case 0:
                    // dhcp starts at 1 and drops to 0 when this slot's DHCP toggle is off. The IP
                    // and the gateway each go out as four separate fields, ips1 to ips4 and ipg1
                    // to ipg4, taken as typed. For an address a.b.c.d the four inputs hold a, b, c
                    // and d.
                    int dhcp1 = 1;

                    if (!configWifiDhcp_toggle.isOn)
                    {
                        dhcp1 = 0;
                    }

                    SendMessageToDevice("+WIFI_1_SET:ssid=" + configWifiStaSsid_input.text + ";ps=" + configWifiStaPassword_input.text +
                    ";ips1=" + configWifiStaIp1_input.text + ";ips2=" + configWifiStaIp2_input.text + ";ips3=" + configWifiStaIp3_input.text + ";ips4=" + configWifiStaIp4_input.text +
                    ";ipg1=" + configWifiStaGw1_input.text + ";ipg2=" + configWifiStaGw2_input.text + ";ipg3=" + configWifiStaGw3_input.text + ";ipg4=" + configWifiStaGw4_input.text +
                    ";dhcp=" + dhcp1.ToString() + ";cn=22;\n$$ENDBLE$$");
                    break;

                // Slot 2 mirrors slot 1 using the Sta2 inputs and configWifiDhcp2_toggle. Slots 3
                // to 6 below repeat the same pattern with their own numbered fields and toggles.
                case 1:
                    int dhcp2 = 1;

                    if (!configWifiDhcp2_toggle.isOn)
                    {
                        dhcp2 = 0;
                    }

                    SendMessageToDevice("+WIFI_2_SET:ssid=" + configWifiSta2Ssid_input.text + ";ps=" + configWifiSta2Password_input.text +
                    ";ips1=" + configWifiSta2Ip1_input.text + ";ips2=" + configWifiSta2Ip2_input.text + ";ips3=" + configWifiSta2Ip3_input.text + ";ips4=" + configWifiSta2Ip4_input.text +
                    ";ipg1=" + configWifiSta2Gw1_input.text + ";ipg2=" + configWifiSta2Gw2_input.text + ";ipg3=" + configWifiSta2Gw3_input.text + ";ipg4=" + configWifiSta2Gw4_input.text +
                    ";dhcp=" + dhcp2.ToString() + ";cn=22;\n$$ENDBLE$$");
                    break;
                case 2:
                    int dhcp3 = 1;

                    if (!configWifiDhcp3_toggle.isOn)
                    {
                        dhcp3 = 0;
                    }
                    SendMessageToDevice("+WIFI_3_SET:ssid=" + configWifiSta3Ssid_input.text + ";ps=" + configWifiSta3Password_input.text +
                    ";ips1=" + configWifiSta3Ip1_input.text + ";ips2=" + configWifiSta3Ip2_input.text + ";ips3=" + configWifiSta3Ip3_input.text + ";ips4=" + configWifiSta3Ip4_input.text +
                    ";ipg1=" + configWifiSta3Gw1_input.text + ";ipg2=" + configWifiSta3Gw2_input.text + ";ipg3=" + configWifiSta3Gw3_input.text + ";ipg4=" + configWifiSta3Gw4_input.text +
                    ";dhcp=" + dhcp3.ToString() + ";cn=22;\n$$ENDBLE$$");
                    break;
                case 3:
                    int dhcp4 = 1;

                    if (!configWifiDhcp4_toggle.isOn)
                    {
                        dhcp4 = 0;
                    }
                    SendMessageToDevice("+WIFI_4_SET:ssid=" + configWifiSta4Ssid_input.text + ";ps=" + configWifiSta4Password_input.text +
                    ";ips1=" + configWifiSta4Ip1_input.text + ";ips2=" + configWifiSta4Ip2_input.text + ";ips3=" + configWifiSta4Ip3_input.text + ";ips4=" + configWifiSta4Ip4_input.text +
                    ";ipg1=" + configWifiSta4Gw1_input.text + ";ipg2=" + configWifiSta4Gw2_input.text + ";ipg3=" + configWifiSta4Gw3_input.text + ";ipg4=" + configWifiSta4Gw4_input.text +
                    ";dhcp=" + dhcp4.ToString() + ";cn=22;\n$$ENDBLE$$");
                    break;
                case 4:
                    int dhcp5 = 1;

                    if (!configWifiDhcp5_toggle.isOn)
                    {
                        dhcp5 = 0;
                    }
                    SendMessageToDevice("+WIFI_5_SET:ssid=" + configWifiSta5Ssid_input.text + ";ps=" + configWifiSta5Password_input.text +
                    ";ips1=" + configWifiSta5Ip1_input.text + ";ips2=" + configWifiSta5Ip2_input.text + ";ips3=" + configWifiSta5Ip3_input.text + ";ips4=" + configWifiSta5Ip4_input.text +
                    ";ipg1=" + configWifiSta5Gw1_input.text + ";ipg2=" + configWifiSta5Gw2_input.text + ";ipg3=" + configWifiSta5Gw3_input.text + ";ipg4=" + configWifiSta5Gw4_input.text +
                    ";dhcp=" + dhcp5.ToString() + ";cn=22;\n$$ENDBLE$$");
                    break;
                case 5:
                    int dhcp6 = 1;

                    if (!configWifiDhcp6_toggle.isOn)
                    {
                        dhcp6 = 0;
                    }
                    SendMessageToDevice("+WIFI_6_SET:ssid=" + configWifiSta6Ssid_input.text + ";ps=" + configWifiSta6Password_input.text +
                    ";ips1=" + configWifiSta6Ip1_input.text + ";ips2=" + configWifiSta6Ip2_input.text + ";ips3=" + configWifiSta6Ip3_input.text + ";ips4=" + configWifiSta6Ip4_input.text +
                    ";ipg1=" + configWifiSta6Gw1_input.text + ";ipg2=" + configWifiSta6Gw2_input.text + ";ipg3=" + configWifiSta6Gw3_input.text + ";ipg4=" + configWifiSta6Gw4_input.text +
                    ";dhcp=" + dhcp6.ToString() + ";cn=22;\n$$ENDBLE$$");
                    break;
                case 6:
                    // The access point command carries SSID, password and the four IP parts, but
                    // no gateway fields and no dhcp key.
                    SendMessageToDevice("+WIFI_AP_SET:ssid=" + configWifiApSsid_input.text + ";ps=" + configWifiApPassword_input.text +
                    ";ips1=" + configWifiApIp1_input.text + ";ips2=" + configWifiApIp2_input.text + ";ips3=" + configWifiApIp3_input.text + ";ips4=" + configWifiApIp4_input.text +
                    ";cn=22;\n$$ENDBLE$$");
                    break;
            }

            // This canvas opens after the switch with the prefab's defaults, whether or not a case
            // matched. Sending went through SendMessageToDevice directly, so no reply is awaited
            // here.
            Instantiate(messageCanvasGo, new Vector2(0, 0), Quaternion.identity);
        });

        configOneWireBackButton.onClick.AddListener(() =>
        {
            _programState = ProgramStates.ConfigurationMenu;
        });

        configOneWireReadFromDevice_button.onClick.AddListener(() =>
        {
            ApplyCommand(
                commandString: "+ONEWIRE_GET;pass=" + devicePasswordText.text + ";\n$$ENDBLE$$",
                firstMessage: "Enviando comando, si no recibe confirmación vuelva a intentarlo.",
                messageToApply: "+ONEWIRE_GET",
                onMsgApplied: "Información obtenida con éxito.\n",
                onMsgFailed: "Error al obtener información comando.\n",
                timeOut: 8,
                tries: 2);
        });

        configOneWireSendToDevice_button.onClick.AddListener(() =>
        {
            var v = new FieldValidator(messageCanvasGo);
            // Report time must lie in 1 to 86400 and the offset in -50 to 50.
            v.IntRange(configOneWireReportTime_input, "Tiempo de reporte", 1, 86400);
            v.IntRange(configOneWireTempOffset_input, "Offset de temperatura", -50, 50);
            if (!v.IsValid(this)) return;

            // Both values were checked as integers but are inserted from the raw input text, not
            // reparsed. The on value comes from the mode dropdown's selected value.
            ApplyCommand(
                commandString: "+ONEWIRE_SET:rTime=" + configOneWireReportTime_input.text + ";on=" + configOneWireMode_dropdown.GetComponent<DropdownConValor>().GetValorSeleccionado().ToString() + ";offset=" + configOneWireTempOffset_input.text + ";cn=22;\n$$ENDBLE$$",
                firstMessage: "Enviando comando, si no recibe confirmación vuelva a intentarlo.",
                messageToApply: "+ONEWIRE_SET",
                onMsgApplied: "Configuración aplicada con éxito.\n",
                onMsgFailed: "Error al obtener información comando.\n",
                timeOut: 8,
                tries: 2);
        });

        configBluetoothBackButton.onClick.AddListener(() =>
        {
            _programState = ProgramStates.ConfigurationMenu;
        });

        configBluetoothReadFromDevice_button.onClick.AddListener(() =>
        {
            ApplyCommand(
                commandString: "+BT_GET;pass=" + devicePasswordText.text + ";\n$$ENDBLE$$",
                firstMessage: "Enviando comando, si no recibe confirmación vuelva a intentarlo.",
                messageToApply: "+BT_GET",
                onMsgApplied: "Información obtenida con éxito.\n",
                onMsgFailed: "Error al obtener información comando.\n",
                timeOut: 8,
                tries: 2);
        });

        configBluetoothSendToDevice_button.onClick.AddListener(() =>
        {
            var v = new FieldValidator(messageCanvasGo);
            v.IntRange(configBluetoothReportTime_input, "Tiempo de reporte", 1, 86400);
            if (!v.IsValid(this)) return;

            // Only the report time is sent, under the lowercase key rtime, whereas the one-wire
            // command uses rTime.
            ApplyCommand(
                commandString: "+BT_SET:rtime=" + configBluetoothReportTime_input.text + ";cn=22;\n$$ENDBLE$$",
                firstMessage: "Enviando comando, si no recibe confirmación vuelva a intentarlo.",
                messageToApply: "+BT_SET",
                onMsgApplied: "Configuración aplicada con éxito.\n",
                onMsgFailed: "Error al obtener información comando.\n",
                timeOut: 8,
                tries: 2);
        });

        // The whitelist screen gets only back and read listeners. Its read calls
        // getWhitelistMessage directly instead of going through ApplyCommand.
        if (configWhitelistBackButton != null)
        {
            configWhitelistBackButton.onClick.AddListener(() =>
            {
                _programState = ProgramStates.ConfigurationMenu;
            });
        }

        if (configWhitelistReadFromDevice_button != null)
        {
            configWhitelistReadFromDevice_button.onClick.AddListener(() =>
            {
                getWhitelistMessage();
            });
        }

        // From here on, each AGNSS, FOTA and outputs button is optional and skipped when
        // unassigned.
        if (configAGNSSButton != null)
        {
            configAGNSSButton.onClick.AddListener(() =>
            {
                _programState = ProgramStates.AGNSSConfig;
            });
        }

        if (configAGNSSBackButton != null)
        {
            configAGNSSBackButton.onClick.AddListener(() =>
            {
                _programState = ProgramStates.ConfigurationMenu;
            });
        }

        if (configAGNSSReadFromDevice_button != null)
        {
            configAGNSSReadFromDevice_button.onClick.AddListener(() =>
            {
                ApplyCommand(
                    commandString: "+AGNSS_GET;pass=" + devicePasswordText.text + ";\n$$ENDBLE$$",
                    firstMessage: "Enviando comando, si no recibe confirmación vuelva a intentarlo.",
                    messageToApply: "+AGNSS_GET",
                    onMsgApplied: "Información obtenida con éxito.\n",
                    onMsgFailed: "Error al obtener información comando.\n",
                    timeOut: 8,
                    tries: 2);
            });
        }

        if (configAGNSSSendToDevice_button != null)
        {
            configAGNSSSendToDevice_button.onClick.AddListener(() =>
            {
                var v = new FieldValidator(messageCanvasGo);
                v.NotEmpty(configAGNSSServer_input, "Servidor AGNSS");
                v.IntRange(configAGNSSPort_input, "Puerto AGNSS", 1, 65535);
                if (!v.IsValid(this)) return;

                // modeA is always 2 in this command. lat and lon are appended only when their
                // inputs hold something other than whitespace, so each can be left out on its own.
                // With server abc, port 7000 and only lat 12.5 the string is
                // '+AGNSS_SET:srvA=abc;portA=7000;modeA=2;lat=12.5;cn=22;\n$$ENDBLE$$'.
                string cmd = "+AGNSS_SET:srvA=" + configAGNSSServer_input.text +
                    ";portA=" + configAGNSSPort_input.text +
                    ";modeA=2";

                if (!string.IsNullOrWhiteSpace(configAGNSSLat_input.text))
                    cmd += ";lat=" + configAGNSSLat_input.text;

                if (!string.IsNullOrWhiteSpace(configAGNSSLon_input.text))
                    cmd += ";lon=" + configAGNSSLon_input.text;

                cmd += ";cn=22;\n$$ENDBLE$$";

                ApplyCommand(
                    commandString: cmd,
                    firstMessage: "Enviando comando, si no recibe confirmación vuelva a intentarlo.",
                    messageToApply: "+AGNSS_SET",
                    onMsgApplied: "Configuración aplicada con éxito.\n",
                    onMsgFailed: "Error al obtener información comando.\n",
                    timeOut: 8,
                    tries: 2
                );
            });
        }

        if (configAGNSSGpsButton != null)
        {
            configAGNSSGpsButton.onClick.AddListener(() =>
            {
                // phoneLocationReady decides the branch. When it is false, the lat and lon inputs
                // keep their current text and a warning canvas shows for 3.
                if (phoneLocationReady)
                {
                    // The format F6 with InvariantCulture gives six decimals and a '.' separator
                    // on any locale, so 12.3456789 becomes '12.345679'. These texts are what the
                    // AGNSS send appends as lat and lon.
                    configAGNSSLat_input.text = phoneLatitude.ToString("F6", System.Globalization.CultureInfo.InvariantCulture);
                    configAGNSSLon_input.text = phoneLongitude.ToString("F6", System.Globalization.CultureInfo.InvariantCulture);

                    // On success a success-coloured canvas confirms the copy and closes after 2.
                    var go = Instantiate(messageCanvasGo, Vector2.zero, Quaternion.identity);
                    var canvas = go.GetComponent<MessageCanvas>();
                    canvas.BackgroundImage.color = UITheme.Success;
                    canvas.MessageText.text = "Ubicación GPS aplicada.";
                    canvas.TimeOut = 2.0f;
                }
                else
                {
                    var go = Instantiate(messageCanvasGo, Vector2.zero, Quaternion.identity);
                    var canvas = go.GetComponent<MessageCanvas>();
                    canvas.BackgroundImage.color = UITheme.Warning;
                    canvas.MessageText.text = "GPS no disponible.\nVerificá que la ubicación esté activada.";
                    canvas.TimeOut = 3.0f;
                }
            });
        }

        if (configFotaGsmButton != null)
        {
            configFotaGsmButton.onClick.AddListener(() =>
            {
                _programState = ProgramStates.FotaGsmConfig;
            });
        }

        if (configFotaGsmBackButton != null)
        {
            configFotaGsmBackButton.onClick.AddListener(() =>
            {
                _programState = ProgramStates.ConfigurationMenu;
            });
        }

        if (configFotaGsmReadFromDevice_button != null)
        {
            configFotaGsmReadFromDevice_button.onClick.AddListener(() =>
            {
                // The FOTA screens show shorter user messages but build the same GET and SET
                // shapes as the config screens.
                ApplyCommand(
                    commandString: "+FOTA_GSM_GET;pass=" + devicePasswordText.text + ";\n$$ENDBLE$$",
                    firstMessage: "Enviando comando...",
                    messageToApply: "+FOTA_GSM_GET",
                    onMsgApplied: "Información obtenida.\n",
                    onMsgFailed: "Error al obtener información.\n",
                    timeOut: 8,
                    tries: 2);
            });
        }

        if (configFotaGsmSendToDevice_button != null)
        {
            configFotaGsmSendToDevice_button.onClick.AddListener(() =>
            {
                var v = new FieldValidator(messageCanvasGo);
                // Firmware version, server and port are required; the port must lie in 1 to 65535.
                v.NotEmpty(configFotaGsmVersion_input, "Versión firmware");
                v.NotEmpty(configFotaGsmServer_input, "Servidor");
                v.IntRange(configFotaGsmPort_input, "Puerto", 1, 65535);
                if (!v.IsValid(this)) return;

                // fv, srv and port go out as typed. au comes from the dropdown's selected value.
                ApplyCommand(
                    commandString: "+FOTA_GSM_SET:fv=" + configFotaGsmVersion_input.text +
                        ";srv=" + configFotaGsmServer_input.text +
                        ";port=" + configFotaGsmPort_input.text +
                        ";au=" + configFotaGsmAu_dropdown.GetComponent<DropdownConValor>().GetValorSeleccionado().ToString() +
                        ";cn=22;\n$$ENDBLE$$",
                    firstMessage: "Enviando comando...",
                    messageToApply: "+FOTA_GSM_SET",
                    onMsgApplied: "Configuración aplicada.\n",
                    onMsgFailed: "Error al aplicar configuración.\n",
                    timeOut: 8,
                    tries: 2);
            });
        }

        if (configFotaWifiButton != null)
        {
            configFotaWifiButton.onClick.AddListener(() =>
            {
                _programState = ProgramStates.FotaWifiConfig;
            });
        }

        if (configFotaWifiBackButton != null)
        {
            configFotaWifiBackButton.onClick.AddListener(() =>
            {
                _programState = ProgramStates.ConfigurationMenu;
            });
        }

        if (configFotaWifiReadFromDevice_button != null)
        {
            configFotaWifiReadFromDevice_button.onClick.AddListener(() =>
            {
                ApplyCommand(
                    commandString: "+FOTA_WIFI_GET;pass=" + devicePasswordText.text + ";\n$$ENDBLE$$",
                    firstMessage: "Enviando comando...",
                    messageToApply: "+FOTA_WIFI_GET",
                    onMsgApplied: "Información obtenida.\n",
                    onMsgFailed: "Error al obtener información.\n",
                    timeOut: 8,
                    tries: 2);
            });
        }

        if (configFotaWifiSendToDevice_button != null)
        {
            configFotaWifiSendToDevice_button.onClick.AddListener(() =>
            {
                var v = new FieldValidator(messageCanvasGo);
                v.NotEmpty(configFotaWifiServer_input, "Servidor");
                // The firmware path must be non-empty, together with the server and a port in 1 to
                // 65535. All three go out as typed, in the order srv, path, port.
                v.NotEmpty(configFotaWifiPath_input, "Ruta del firmware");
                v.IntRange(configFotaWifiPort_input, "Puerto", 1, 65535);
                if (!v.IsValid(this)) return;

                ApplyCommand(
                    commandString: "+FOTA_WIFI_SET:srv=" + configFotaWifiServer_input.text +
                        ";path=" + configFotaWifiPath_input.text +
                        ";port=" + configFotaWifiPort_input.text +
                        ";cn=22;\n$$ENDBLE$$",
                    firstMessage: "Enviando comando...",
                    messageToApply: "+FOTA_WIFI_SET",
                    onMsgApplied: "Configuración aplicada.\n",
                    onMsgFailed: "Error al aplicar configuración.\n",
                    timeOut: 8,
                    tries: 2);
            });
        }

        if (configOutputsButton != null)
        {
            configOutputsButton.onClick.AddListener(() =>
            {
                _programState = ProgramStates.OutputsConfig;
            });
        }

        if (configOutputsBackButton != null)
        {
            configOutputsBackButton.onClick.AddListener(() =>
            {
                _programState = ProgramStates.ConfigurationMenu;
            });
        }

        if (configOutputsReadFromDevice_button != null)
        {
            configOutputsReadFromDevice_button.onClick.AddListener(() =>
            {
                // Outputs are read and sent by coroutines rather than by a single ApplyCommand.
                StartCoroutine(ReadAllOutputs());
            });
        }

        if (configOutputsSendToDevice_button != null)
        {
            configOutputsSendToDevice_button.onClick.AddListener(() =>
            {
                // OutputsFieldsValid runs before the coroutine starts. If any of its twelve fields
                // fails, no coroutine is started.
                if (!OutputsFieldsValid()) return;

                StartCoroutine(SendAllOutputs());
            });
        }

        // The IDR main menu buttons lead to the IMEI, times and WiFi screens. The IDR disconnect
        // button calls the same DisconnectBLE as the main menu.
        if (idrConfigImeiButton != null)
        {
            idrConfigImeiButton.onClick.AddListener(() =>
            {
                _programState = ProgramStates.IDRImeiConfig;
            });
        }

        if (idrConfigTimesButton != null)
        {
            idrConfigTimesButton.onClick.AddListener(() =>
            {
                _programState = ProgramStates.IDRTimesConfig;
            });
        }

        if (idrConfigWifiButton != null)
        {
            idrConfigWifiButton.onClick.AddListener(() =>
            {
                _programState = ProgramStates.IDRWifiConfig;
            });
        }

        if (idrDisconnectButton != null)
        {
            idrDisconnectButton.onClick.AddListener(() =>
            {
                DisconnectBLE();
            });
        }

        /* IDR - IMEI screen listeners */
        idrImeiBackButton.onClick.AddListener(() =>
        {
            // StopScan runs before leaving the IMEI screen, ending a scan that the scan button may
            // have started through StartIDRImeiScan.
            BluetoothLEHardwareInterface.StopScan();
            _programState = ProgramStates.IDRMainMenu;
        });

        idrImeiRead_button.onClick.AddListener(() =>
        {
            // IDR commands use a plain text form: a bare keyword ended by a newline, with no pass
            // field and no $$ENDBLE$$ marker. The reply marker for this read is 'IMEI:'.
            ApplyCommand(
                commandString: "GET_IMEI\n",
                firstMessage: "Enviando comando, si no recibe confirmación vuelva a intentarlo.",
                messageToApply: "IMEI:",
                onMsgApplied: "Información obtenida con éxito.\n",
                onMsgFailed: "Error al obtener información comando.\n",
                timeOut: 8,
                tries: 2);
        });

        idrImeiSend_button.onClick.AddListener(() =>
        {
            var v = new FieldValidator(messageCanvasGo);
            // The IMEI must pass NumericLength with a length of 15 before 'SET_IMEI:', the text
            // and a newline are sent.
            v.NumericLength(idrImei_input, "IMEI", 15);
            if (!v.IsValid(this)) return;

            SendMessageToDevice("SET_IMEI:" + idrImei_input.text + "\n");

            // This path does not use ApplyCommand. It shows its own waiting canvas with TimeOut 8
            // and then listens for replies itself.
            GameObject msgGo = Instantiate(messageCanvasGo, Vector2.zero, Quaternion.identity);
            MessageCanvas msg = msgGo.GetComponent<MessageCanvas>();
            msg.MessageText.text = "Enviando comando, si no recibe confirmación vuelva a intentarlo.";
            msg.TimeOut = 8;

            // Each reply is searched for IMEI_OK or REBOOT_REQUIRED anywhere in its text. A match
            // sets the waiting canvas's TimeOut to 0 and opens a success canvas that shows the raw
            // reply for 3. Other replies are ignored by this callback, and each click registers
            // one more callback.
            SubscribeToMessages((dato) =>
            {
                if (dato.Contains("IMEI_OK") || dato.Contains("REBOOT_REQUIRED"))
                {
                    msg.TimeOut = 0;
                    GameObject okGo = Instantiate(messageCanvasGo, Vector2.zero, Quaternion.identity);
                    MessageCanvas okMsg = okGo.GetComponent<MessageCanvas>();
                    okMsg.BackgroundImage.color = UITheme.Success;
                    okMsg.MessageText.text = "IMEI configurado con éxito.\n" + dato;
                    okMsg.TimeOut = 3;
                }
            });
        });

        if (idrImeiScanButton != null)
        {
            idrImeiScanButton.onClick.AddListener(() =>
            {
                StartIDRImeiScan();
            });
        }

        if (idrImeiScrollGO != null)
        {
            // A content object is built at startup under the scroll view. Its anchors sit on the
            // top edge and stretch across the width, and its pivot is top-centre, so when its
            // height grows it extends downward from the top.
            GameObject scanContentGo = new GameObject("IDRImeiScanContent", typeof(RectTransform));
            scanContentGo.transform.SetParent(idrImeiScrollGO.transform, false);
            idrImeiScrollContent = scanContentGo.GetComponent<RectTransform>();
            idrImeiScrollContent.anchorMin = new Vector2(0, 1);
            idrImeiScrollContent.anchorMax = new Vector2(1, 1);
            idrImeiScrollContent.pivot = new Vector2(0.5f, 1);

            // If the scroll object has a ScrollRect, the new object becomes its content and
            // vertical scrolling is turned on. Without one, idrImeiScrollContent is still set, but
            // nothing scrolls it.
            ScrollRect sr = idrImeiScrollGO.GetComponent<ScrollRect>();
            if (sr != null)
            {
                sr.content = idrImeiScrollContent;
                sr.vertical = true;
            }
        }

        /* IDR - Times screen listeners */
        idrTimesBackButton.onClick.AddListener(() =>
        {
            _programState = ProgramStates.IDRMainMenu;
        });

        idrTimesRead_button.onClick.AddListener(() =>
        {
            // Times are read and sent as coroutine sequences rather than as single commands.
            StartCoroutine(IDRReadTimesSequence());
        });

        idrTimesSend_button.onClick.AddListener(() =>
        {
            var v = new FieldValidator(messageCanvasGo);
            // Resend time must lie in 10 to 86400 and grace time in 5 to 86400. Both must pass
            // before the send sequence starts.
            v.IntRange(idrResendTime_input, "Tiempo de reenvío", 10, 86400);
            v.IntRange(idrGraceTime_input, "Tiempo de gracia", 5, 86400);
            if (!v.IsValid(this)) return;

            StartCoroutine(IDRSendTimesSequence());
        });

        /* IDR - WiFi screen listeners */
        idrWifiBackButton.onClick.AddListener(() =>
        {
            _programState = ProgramStates.IDRMainMenu;
        });

        idrWifiSend_button.onClick.AddListener(() =>
        {
            var v = new FieldValidator(messageCanvasGo);
            v.NotEmpty(idrWifiSsid_input, "SSID WiFi");
            if (!v.IsValid(this)) return;

            // SSID and password are joined by a comma into one line, 'SET_WIFI:' then ssid, comma,
            // password and a newline. Only the SSID is required, so an empty password gives
            // 'SET_WIFI:ssid,'. Success is matched on WIFI_OK.
            ApplyCommand(
                commandString: "SET_WIFI:" + idrWifiSsid_input.text + "," + idrWifiPassword_input.text + "\n",
                firstMessage: "Enviando configuración WiFi...",
                messageToApply: "WIFI_OK",
                onMsgApplied: "WiFi configurado con éxito.\n",
                onMsgFailed: "Error al configurar WiFi.\n",
                timeOut: 8,
                tries: 2);
        });

        idrWifiOn_button.onClick.AddListener(() =>
        {
            // Turning WiFi on waits for WIFI_IP, not an echo of the command. It also gets the
            // longest window of the IDR commands: timeOut 15 with 3 tries.
            ApplyCommand(
                commandString: "WIFI_ON\n",
                firstMessage: "Activando WiFi...",
                messageToApply: "WIFI_IP",
                onMsgApplied: "WiFi activado.\n",
                onMsgFailed: "Error al activar WiFi.\n",
                timeOut: 15,
                tries: 3);
        });

        idrWifiOff_button.onClick.AddListener(() =>
        {
            ApplyCommand(
                commandString: "WIFI_OFF\n",
                firstMessage: "Desactivando WiFi...",
                messageToApply: "WIFI_OFF",
                onMsgApplied: "WiFi desactivado.\n",
                onMsgFailed: "Error al desactivar WiFi.\n",
                timeOut: 8,
                tries: 2);
        });

        commandBackButton.onClick.AddListener(() =>
        {
            _programState = ProgramStates.MainMenu;
        });

        commandResetMcuButton.onClick.AddListener(() =>
        {
            // The command buttons send no pass field. This MCU reset passes rebootApp true,
            // matching its success text that the app will restart; the factory reset below is the
            // only other command that does so.
            ApplyCommand(commandString: "+RESET_ESP;\n$$ENDBLE$$",
            firstMessage: "Enviando comando, si no recibe confirmación vuelva a intentarlo.",
            messageToApply: "+RESET_ESP_OK;",
            onMsgApplied: "Reinicio aplicado con éxito.\n La app se reiniciará.\n",
            onMsgFailed: "Error al aplicar el comando.\n",
            timeOut: 8,
            tries: 2,
            rebootApp: true);
        });

        commandResetGsmButton.onClick.AddListener(() =>
        {
            // The GSM reset waits for '+RESET_GSM_OK;' and, unlike the MCU reset, leaves rebootApp
            // unset.
            ApplyCommand(commandString: "+RESET_GSM;\n$$ENDBLE$$",
            firstMessage: "Enviando comando, si no recibe confirmación vuelva a intentarlo.",
            messageToApply: "+RESET_GSM_OK;",
            onMsgApplied: "Reinicio GSM aplicado con éxito.\n",
            onMsgFailed: "Error al aplicar el comando.\n",
            timeOut: 8,
            tries: 2);
        });

        commandClearBufferButton.onClick.AddListener(() =>
        {
            // Clearing the buffer and the factory reset get timeOut 20 instead of 8. Their first
            // message warns that the command can take several seconds.
            ApplyCommand(commandString: "+MEM_CLR;\n$$ENDBLE$$",
            firstMessage: "Enviando comando, si no recibe confirmación vuelva a intentarlo.\nEste comando puede demorar varios segundos...",
            messageToApply: "+MEM_CLR_OK;",
            onMsgApplied: "Buffer vaciado con éxito.\n",
            onMsgFailed: "Error al aplicar el comando.\n",
            timeOut: 20,
            tries: 2);
        });

        commandFactoryResetButton.onClick.AddListener(() =>
        {
            // The factory reset's reply marker, '+FACTORY_SET_OK;', is not built from its command
            // name, unlike most markers here.
            ApplyCommand(commandString: "+FACTORY_RESET;cn=22;\n$$ENDBLE$$",
            firstMessage: "Enviando comando, si no recibe confirmación vuelva a intentarlo.\nEste comando puede demorar varios segundos...",
            messageToApply: "+FACTORY_SET_OK;",
            onMsgApplied: "Equipo restablecido de fabrica.\n La app se reiniciará.",
            onMsgFailed: "Error al aplicar el comando.\n",
            timeOut: 20,
            tries: 2,
            rebootApp: true);
        });

        commandActivateOut1Button.onClick.AddListener(() =>
        {
            // The six output buttons send the same +OUTPUT command and differ only in o_p, which
            // runs 1 to 3, and o_s, which is 1 for the activate buttons and 0 for the deactivate
            // ones. They use cn=ff instead of cn=22 and all wait for '+OUTPUT_SET_OK;'.
            ApplyCommand(commandString: "+OUTPUT:o_p=1;o_s=1;cn=ff;\n$$ENDBLE$$",
            firstMessage: "Enviando comando, si no recibe confirmación vuelva a intentarlo.",
            messageToApply: "+OUTPUT_SET_OK;",
            onMsgApplied: "Cambio de estado de salida con éxito.\n",
            onMsgFailed: "Error al aplicar el comando.\n",
            timeOut: 8,
            tries: 2);
        });

        commandActivateOut2Button.onClick.AddListener(() =>
        {
            ApplyCommand(commandString: "+OUTPUT:o_p=2;o_s=1;cn=ff;\n$$ENDBLE$$",
            firstMessage: "Enviando comando, si no recibe confirmación vuelva a intentarlo.",
            messageToApply: "+OUTPUT_SET_OK;",
            onMsgApplied: "Cambio de estado de salida con éxito.\n",
            onMsgFailed: "Error al aplicar el comando.\n",
            timeOut: 8,
            tries: 2);
        });

        commandActivateOut3Button.onClick.AddListener(() =>
        {
            ApplyCommand(commandString: "+OUTPUT:o_p=3;o_s=1;cn=ff;\n$$ENDBLE$$",
            firstMessage: "Enviando comando, si no recibe confirmación vuelva a intentarlo.",
            messageToApply: "+OUTPUT_SET_OK;",
            onMsgApplied: "Cambio de estado de salida con éxito.\n",
            onMsgFailed: "Error al aplicar el comando.\n",
            timeOut: 8,
            tries: 2);
        });

        commandDesactivateOut1Button.onClick.AddListener(() =>
        {
            ApplyCommand(commandString: "+OUTPUT:o_p=1;o_s=0;cn=ff;\n$$ENDBLE$$",
            firstMessage: "Enviando comando, si no recibe confirmación vuelva a intentarlo.",
            messageToApply: "+OUTPUT_SET_OK;",
            onMsgApplied: "Cambio de estado de salida con éxito.\n",
            onMsgFailed: "Error al aplicar el comando.\n",
            timeOut: 8,
            tries: 2);
        });

        commandDesactivateOut2Button.onClick.AddListener(() =>
        {
            ApplyCommand(commandString: "+OUTPUT:o_p=2;o_s=0;cn=ff;\n$$ENDBLE$$",
            firstMessage: "Enviando comando, si no recibe confirmación vuelva a intentarlo.",
            messageToApply: "+OUTPUT_SET_OK;",
            onMsgApplied: "Cambio de estado de salida con éxito.\n",
            onMsgFailed: "Error al aplicar el comando.\n",
            timeOut: 8,
            tries: 2);
        });

        commandDesactivateOut3Button.onClick.AddListener(() =>
        {
            ApplyCommand(commandString: "+OUTPUT:o_p=3;o_s=0;cn=ff;\n$$ENDBLE$$",
            firstMessage: "Enviando comando, si no recibe confirmación vuelva a intentarlo.",
            messageToApply: "+OUTPUT_SET_OK;",
            onMsgApplied: "Cambio de estado de salida con éxito.\n",
            onMsgFailed: "Error al aplicar el comando.\n",
            timeOut: 8,
            tries: 2);
        });

        commandSendCommandButton.onClick.AddListener(() =>
        {
            // The waiting canvas is created before sendCustomMessage runs. The callback below
            // accepts any reply without filtering its text. It closes the waiting canvas by
            // setting TimeOut to 0 and shows the reply for 5. Each GetComponent call looks
            // MessageCanvas up again on the same object.
            GameObject go = Instantiate(messageCanvasGo, new Vector2(0, 0), Quaternion.identity);
            sendCustomMessage();


            go.GetComponent<MessageCanvas>().MessageText.text = "Enviando comando...\n Si no recibe confirmación vuelva a enviar el comando";
            go.GetComponent<MessageCanvas>().TimeOut = 15;
            SubscribeToMessages((dato) =>
            {
                go.GetComponent<MessageCanvas>().TimeOut = 0;
                GameObject go_new = Instantiate(messageCanvasGo, new Vector2(0, 0), Quaternion.identity);
                go_new.GetComponent<MessageCanvas>().BackgroundImage.color = UITheme.Success;
                go_new.GetComponent<MessageCanvas>().TimeOut = 5;
                go_new.GetComponent<MessageCanvas>().MessageText.text = "Respuesta:\n\n" + dato;
            });
        });

        passwordChangeAcept_button.onClick.AddListener(() =>
        {
            // New, repeated and old passwords are all sent as typed, with no FieldValidator pass,
            // under the keys npass, rpass and pass, with cn=ff. The old password comes from its
            // own input, not from devicePasswordText. Success is matched on '+PASS_SET_OK;'.
            ApplyCommand(commandString: "+PASSWORD_SET:npass=" + newPassword_input.text + ";rpass=" + repeatPassword_input.text + ";pass=" + oldPassword_input.text + ";cn=ff;\n$$ENDBLE$$",
            firstMessage: "Enviando comando, si no recibe confirmación vuelva a intentarlo.",
            messageToApply: "+PASS_SET_OK;",
            onMsgApplied: "Cambio de contraseña con éxito.\n",
            onMsgFailed: "Error al cambiar contraseña.\n",
            timeOut: 8,
            tries: 2);
        });

        passwordChangeBackButton.onClick.AddListener(() =>
        {
            // Both the command screen and the password screen return straight to MainMenu.
            _programState = ProgramStates.MainMenu;
        });




    }

    // Controles del botón de envío de la pantalla de salidas, también para el envío de toda la configuración
    private bool OutputsFieldsValid()
    {
        // All twelve IntRange checks are registered before the single IsValid call decides the
        // result. The trigger limit of 65535 is the largest unsigned 16-bit value and the Seg
        // limit of 255 the largest unsigned 8-bit value; every lower bound is 0.
        var v = new FieldValidator(messageCanvasGo);
        v.IntRange(configOutput1TrOn_input, "Salida 1 Trigger ON", 0, 65535);
        v.IntRange(configOutput1TrOff_input, "Salida 1 Trigger OFF", 0, 65535);
        v.IntRange(configOutput1SecOn_input, "Salida 1 Seg ON", 0, 255);
        v.IntRange(configOutput1SecOff_input, "Salida 1 Seg OFF", 0, 255);
        v.IntRange(configOutput2TrOn_input, "Salida 2 Trigger ON", 0, 65535);
        v.IntRange(configOutput2TrOff_input, "Salida 2 Trigger OFF", 0, 65535);
        v.IntRange(configOutput2SecOn_input, "Salida 2 Seg ON", 0, 255);
        v.IntRange(configOutput2SecOff_input, "Salida 2 Seg OFF", 0, 255);
        v.IntRange(configOutput3TrOn_input, "Salida 3 Trigger ON", 0, 65535);
        v.IntRange(configOutput3TrOff_input, "Salida 3 Trigger OFF", 0, 65535);
        v.IntRange(configOutput3SecOn_input, "Salida 3 Seg ON", 0, 255);
        v.IntRange(configOutput3SecOff_input, "Salida 3 Seg OFF", 0, 255);
        // Returns the validator's verdict. The outputs send button returns without starting
        // SendAllOutputs when this is false.
        return v.IsValid(this);
    }
}
