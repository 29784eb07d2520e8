/*
 * Runs the app's per-frame state machine over _programState and, inside the main menu,
 * _mainMenuState. Each frame it shows the canvas for the current state, polls the device over
 * Bluetooth LE on fixed intervals, and registers handlers that parse replies into the last_*
 * records and write them into labels, sliders and toggles. One shared Elapsed timer paces the
 * polling of whichever state is active. In the GettingData sub-state that same timer also paces a
 * sequential read of 21 configuration sections, each with an 8-second timeout. The Apply*ToUI
 * methods copy the stored last_*_cfg records into the configuration forms, ValidateWifiFields
 * checks one Wi-Fi form, and CreateBackgroundCanvas builds a full-screen backdrop behind the other
 * canvases.
 */
using System;
using System.Globalization;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public partial class stateMachine : MonoBehaviour
{
    // Se ejecuta todos los frames
    void Update()
    {
        // CommandTimeout only grows here, and only outside device scanning; once it passes 180
        // seconds DisconnectBLE runs. This method never resets the counter, so the call repeats on
        // every frame that the counter stays above 180 outside scanning.
        if (_programState != ProgramStates.ScanDevices)
        {
            CommandTimeout += Time.deltaTime;
            if (CommandTimeout > 180f)
            {
                DisconnectBLE();
            }
        }

        // Unity reports the Android back button as KeyCode.Escape, so this covers both the
        // hardware back key and the desktop Escape key.
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            HandleBackButton();
        }

        #region Máquina de estados
        // Every branch runs again on every frame, so ShowOnlyCanvas and SubscribeToMessages are
        // called repeatedly while a state is active, not once on entry. Elapsed is one timer
        // shared by all polling states, so a value left over from one state carries into the next
        // and can shorten that state's first interval.
        switch (_programState)
        {
            // Seleccion de comandos
            case ProgramStates.CommandMenu:
                ShowOnlyCanvas(CommandsMenu_canvas);
                break;
            case ProgramStates.ScanDevices:
                ShowOnlyCanvas(ScanDevices_canvas);
                break;
            case ProgramStates.MainMenu:
                // StopScan sits above the inner switch, so it runs on every frame of all three
                // main-menu sub-states, including GettingData and SendingData.
                BluetoothLEHardwareInterface.StopScan();

                switch (_mainMenuState)
                {
                    case MainMenuStates.MainMenu:
                        ShowOnlyCanvas(MainMenu_canvas);
                        // Basic data is requested every 5 seconds, roughly once per 300 frames at
                        // 60 fps. Elapsed is reset to 0 rather than reduced by 5, so any overshoot
                        // past the interval is dropped.
                        Elapsed += Time.deltaTime;
                        if (Elapsed >= 5.0f) 
                        {
                            // Each command is text: a leading '+', the command name and ';', then
                            // a newline and the "$$ENDBLE$$" marker that closes every literal
                            // command in this file.
                            SendMessageToDevice("+BAS_DATA;\n$$ENDBLE$$");
                            Elapsed = 0.0f;
                        }
                        // The handler parses the reply as basic data and shows the IMEI and
                        // firmware version. It is registered again on each frame while this
                        // sub-state is active.
                        SubscribeToMessages(dato =>
                        {
                            last_bas_data = ParseBasData(dato);
                            device_imei.text = "IMEI del dispositivo: " + last_bas_data.imei;
                            device_firmware.text = "Versión de firmware:" + last_bas_data.firm;
                        });
                        break;
                    case MainMenuStates.GettingData:
                        {
                            // configSteps gives each read step the label used on the progress bar
                            // and in the failure list. Its order must match the case numbers of
                            // the switch below, because commandIndex selects both the label and
                            // the request.
                            string[] configSteps = new string[] {
                                "SERVER", "SERVICE", "DEVICE", "ACC", "CAN",
                                "1W", "BT", "WL",
                                "WIFI 1", "WIFI 2", "WIFI 3", "WIFI 4", "WIFI 5", "WIFI 6", "WIFI AP",
                                "AGNSS", "FOTA GSM", "FOTA WIFI",
                                "OUTPUT 1", "OUTPUT 2", "OUTPUT 3"
                            };

                            // The read is finished once commandIndex passes the last of the 21
                            // steps. Because this check comes first, the frame that completes the
                            // read never indexes configSteps out of range.
                            if (commandIndex >= configSteps.Length)
                            {
                                DestroyProgressBar();

                                var feedbackGo = Instantiate(messageCanvasGo, Vector2.zero, Quaternion.identity);
                                MessageCanvas feedback = feedbackGo.GetComponent<MessageCanvas>();

                                // In this method a step is added to the list only when its wait
                                // runs out. With no failures a success banner shows for 3 seconds;
                                // otherwise a warning naming the failed steps stays for 6.
                                if (_gettingDataFailedSteps.Count == 0)
                                {
                                    device_imei.text = "Configuración leída con éxito.";
                                    feedback.BackgroundImage.color = UITheme.Success;
                                    feedback.MessageText.text = "Configuración leída con éxito.";
                                    feedback.TimeOut = 3f;
                                }
                                else
                                {
                                    // For example, if SERVER and WIFI 3 timed out, the message
                                    // ends "No se pudo obtener: SERVER, WIFI 3", listed in the
                                    // order the steps ran.
                                    string failed = string.Join(", ", _gettingDataFailedSteps.ToArray());
                                    device_imei.text = "Lectura con errores.";
                                    feedback.BackgroundImage.color = UITheme.Warning;
                                    feedback.MessageText.text = "Lectura completada con errores.\n" +
                                                                "No se pudo obtener: " + failed;
                                    feedback.TimeOut = 6f;
                                }

                                // Returning to MainMenu and zeroing commandIndex together make the
                                // next entry into GettingData start again from the SERVER step.
                                _mainMenuState = MainMenuStates.MainMenu;
                                commandIndex = 0;
                            }
                            else
                            {
                                // The bar is redrawn every frame with the current step, for
                                // example index 8 of 21, labelled "WIFI 1".
                                UpdateProgressBar(commandIndex, configSteps.Length, configSteps[commandIndex], "Leyendo");

                                // _gettingDataWaitingResponse keeps one request outstanding at a
                                // time. A step's request is sent only on the first frame that step
                                // is current; later frames just count toward its timeout.
                                if (!_gettingDataWaitingResponse)
                                {
                                    _gettingDataWaitingResponse = true;
                                    // Zeroing Elapsed at send time makes the 8-second wait below
                                    // measure from this request, not from whatever the shared
                                    // timer held before.
                                    Elapsed = 0.0f;
                                    // Indices 8 to 14 pass commandIndex minus 8 to
                                    // getWifiConfigMessage. So index 8 ("WIFI 1") asks for station
                                    // 0, and index 14 ("WIFI AP") asks for 6, the same index
                                    // ValidateWifiFields treats as the access point.
                                    switch (commandIndex)
                                    {
                                        case 0: getServerConfigMessage(); break;
                                        case 1: getServiceConfigMessage(); break;
                                        case 2: getDeviceConfigMessage(); break;
                                        case 3: getAccConfigMessage(); break;
                                        case 4: getFmsConfigMessage(); break;
                                        case 5: getOneWireConfigMessage(); break;
                                        case 6: getBluetoothMessage(); break;
                                        case 7: getWhitelistMessage(); break;
                                        case 8: getWifiConfigMessage(0); break;
                                        case 9: getWifiConfigMessage(1); break;
                                        case 10: getWifiConfigMessage(2); break;
                                        case 11: getWifiConfigMessage(3); break;
                                        case 12: getWifiConfigMessage(4); break;
                                        case 13: getWifiConfigMessage(5); break;
                                        case 14: getWifiConfigMessage(6); break;
                                        // Steps 15 to 20 build their GET command inline and add
                                        // the password currently typed in devicePasswordText as
                                        // the pass field.
                                        case 15: SendMessageToDevice("+AGNSS_GET;pass=" + devicePasswordText.text + ";\n$$ENDBLE$$"); break;
                                        case 16: SendMessageToDevice("+FOTA_GSM_GET;pass=" + devicePasswordText.text + ";\n$$ENDBLE$$"); break;
                                        case 17: SendMessageToDevice("+FOTA_WIFI_GET;pass=" + devicePasswordText.text + ";\n$$ENDBLE$$"); break;
                                        case 18: SendMessageToDevice("+OUTPUT_1_GET;pass=" + devicePasswordText.text + ";\n$$ENDBLE$$"); break;
                                        case 19: SendMessageToDevice("+OUTPUT_2_GET;pass=" + devicePasswordText.text + ";\n$$ENDBLE$$"); break;
                                        case 20: SendMessageToDevice("+OUTPUT_3_GET;pass=" + devicePasswordText.text + ";\n$$ENDBLE$$"); break;
                                        default: break;
                                    }
                                }
                                else
                                {
                                    // Update itself advances commandIndex only through this
                                    // timeout, apart from the reset when the read finishes.
                                    Elapsed += Time.deltaTime;
                                    // Each step can wait just over 8 seconds, so a read in which
                                    // every step times out takes about 21 × 8 = 168 seconds.
                                    if (Elapsed > 8.0f)
                                    {
                                        // The failed label is recorded before the index moves, so
                                        // it names the step that timed out. Clearing the flag lets
                                        // the next frame send the following request.
                                        _gettingDataFailedSteps.Add(configSteps[commandIndex]);
                                        _gettingDataWaitingResponse = false;
                                        commandIndex += 1;
                                    }
                                }
                            }
                            break;
                        }
                    // SendingData only keeps the main menu canvas up; the StopScan call above
                    // still runs in this sub-state.
                    case MainMenuStates.SendingData:
                        ShowOnlyCanvas(MainMenu_canvas);
                        break;
                }
                break;
            // Cambio de clave
            case ProgramStates.PasswordChangeMenu:
                ShowOnlyCanvas(PassworChangeMenu_canvas);
                break;
            // Comando de datos
            case ProgramStates.ShowDataMenu:
                ShowOnlyCanvas(ShowDataMenu_canvas);
                // The general data menu polls basic data once per second, but this branch
                // registers no handler, so it does not parse the replies.
                Elapsed += Time.deltaTime;
                if (Elapsed >= 1.0f)
                {
                    SendMessageToDevice("+BAS_DATA;\n$$ENDBLE$$");
                    Elapsed = 0.0f;
                }
                break;
            // Submenús del comando de datos
            case ProgramStates.ShowBasDataMenu:
                ShowOnlyCanvas(ShowDataBasMenu_canvas);
                Elapsed += Time.deltaTime;
                if (Elapsed >= 1.0f)
                {
                    SendMessageToDevice("+BAS_DATA;\n$$ENDBLE$$");
                    Elapsed = 0.0f;
                }
                // Each reply refreshes every basic-data widget. The GNSS and GSM sliders take the
                // same satellite count and signal value that their text labels show.
                SubscribeToMessages(dato =>
                {
                    last_bas_data = ParseBasData(dato);
                    Bas_imei_text.text = "IMEI: " + last_bas_data.imei;
                    Bas_firmware_text.text = "Firmware: " + last_bas_data.firm;
                    Bas_dt_text.text = "Fecha y hora: " + last_bas_data.timestamp.ToString();
                    Bas_gnss_signal_text.text = "Satelites adquiridos: " + last_bas_data.gpsS.ToString();
                    Bas_gnss_view_text.text = "Satelites en vista: " + last_bas_data.gpsV.ToString();
                    Bas_gnss_signal_slider.value = last_bas_data.gpsS;
                    Bas_gsm_signal_text.text = "Señal GSM/LTE: " + last_bas_data.gsmS.ToString();
                    Bas_gsm_signal_slider.value = last_bas_data.gsmS;
                    Bas_pos_1_text.text = "Lat. [°]: " + last_bas_data.lat.ToString() +
                                          " | Long. [°]: " + last_bas_data.lon.ToString() +
                                          " | Alt. [m]:" + last_bas_data.alt.ToString();
                    Bas_pos_2_text.text = "      Velocidad [Km/h]:  " + last_bas_data.spd.ToString() +
                                          "       |      Dirección [°]: " + last_bas_data.heading.ToString() + "      ";
                    Bas_acc_1_text.text = "      Acc X[G] :  " + last_bas_data.accX.ToString() +
                                          "       | Acc Y[G]: " + last_bas_data.accY.ToString() +
                                          "      | Acc Z[G]: " + last_bas_data.accZ.ToString() + "      ";
                    Bas_acc_2_text.text = "      Pitch [°] :  " + last_bas_data.pitch.ToString() +
                                          "       |      Roll [°]: " + last_bas_data.roll.ToString() + "      ";
                    // io_in and io_out are read by character position: ignition is index 0 and
                    // inputs 1 to 6 are indices 1 to 6. So io_in needs at least 7 characters and
                    // io_out at least 3.
                    Bas_in_ign_text.isOn = last_bas_data.io_in[0] == '1';
                    // Inputs 1 to 5 and the three outputs are on for any character other than '1',
                    // while ignition and input 6 are on only for '1'. For example, io_in "1000001"
                    // turns all seven input toggles on.
                    Bas_in_1_text.isOn = last_bas_data.io_in[1] != '1';
                    Bas_in_2_text.isOn = last_bas_data.io_in[2] != '1';
                    Bas_in_3_text.isOn = last_bas_data.io_in[3] != '1';
                    Bas_in_4_text.isOn = last_bas_data.io_in[4] != '1';
                    Bas_in_5_text.isOn = last_bas_data.io_in[5] != '1';
                    Bas_in_6_text.isOn = last_bas_data.io_in[6] == '1';
                    Bas_out_1_text.isOn = last_bas_data.io_out[0] != '1';
                    Bas_out_2_text.isOn = last_bas_data.io_out[1] != '1';
                    Bas_out_3_text.isOn = last_bas_data.io_out[2] != '1';
                });
                break;
            // FMS data is polled every second, and each reply refreshes the fourteen engine and
            // fuel labels.
            case ProgramStates.ShowFmsDataMenu:
                ShowOnlyCanvas(ShowDataFmsMenu_canvas);
                Elapsed += Time.deltaTime;
                if (Elapsed >= 1.0f)
                {
                    SendMessageToDevice("+FMS_DATA;\n$$ENDBLE$$");
                    Elapsed = 0.0f;
                }
                SubscribeToMessages(dato =>
                {
                    // The parsed record is stored in last_fms_data as well as being displayed.
                    last_fms_data = ParseFmsData(dato);
                    Fms_engine_load_text.text = "	Carga en motor [%]: " + last_fms_data.el.ToString();
                    Fms_engine_temperature_text.text = "	Temperatura de refrigerante del motor [°C]: " + last_fms_data.et.ToString();
                    Fms_oil_presure_text.text = "	Presión de aceite [KPa]: " + last_fms_data.op.ToString();
                    Fms_map_text.text = "	Presión de múltiple de admisión [KPa]: " + last_fms_data.map.ToString();
                    Fms_rpm_text.text = "	RPM del motor [rev. por minuto]: " + last_fms_data.rpm.ToString();
                    Fms_speed_text.text = "	Velocidad del vehículo [Km/h]: " + last_fms_data.sp.ToString();
                    Fms_engine_time_text.text = "	Tiempo de motor en marcha [m][s]: " + last_fms_data.ert.ToString();
                    Fms_acc_level_text.text = "	Posición del acelerador [%]: " + last_fms_data.acc.ToString();
                    Fms_fuel_level_text.text = "	Nivel de tanque de combustible [%]: " + last_fms_data.fl.ToString();
                    Fms_fuel_consumption_text.text = "	Combustible consumido [litros]: " + last_fms_data.tfc.ToString();
                    Fms_odometer_text.text = "	Odómetro [Km]: " + last_fms_data.odo.ToString();
                    Fms_fuel_rate_text.text = "	Litros por hora [litros/h]: " + last_fms_data.lh.ToString();
                    Fms_fuel_rate_2_text.text = "	Km por litro [Km/litros]: " + last_fms_data.kml.ToString();
                    Fms_fuel_report_text.text = "	Consumo entre reportes [litros]: " + last_fms_data.lr.ToString();
                });
                break;
            case ProgramStates.ShowTmpDataMenu:
                ShowOnlyCanvas(ShowDataTmpMenu_canvas);
                Elapsed += Time.deltaTime;
                // Temperature is polled every 3 seconds.
                if (Elapsed >= 3.0f)
                {
                    SendMessageToDevice("+TMP_DATA;\n$$ENDBLE$$");
                    Elapsed = 0.0f;
                }
                SubscribeToMessages(dato =>
                {
                    last_tmp_data = ParseTmpData(dato);
                    float temp = last_tmp_data.temp1;
                    // A NaN temperature is not added to the history and leaves the three labels
                    // unchanged. For example, readings 20.5, NaN and 22.0 give a maximum of 22.00
                    // and a minimum of 20.50.
                    if (!float.IsNaN(temp))
                    {
                        // Tmp_temp_values keeps every valid reading, so maximum and minimum cover
                        // the whole history, not a recent window. Max and Min run only after an
                        // Add, so the list is never empty when they are called.
                        Tmp_temp_values.Add(temp);
                        // "F2" rounds to two decimals in the current culture, so 21.456 shows as
                        // 21.46, or 21,46 on a comma locale.
                        Tmp_temperature_text.text = "	Temperatura actual [°C]: " + temp.ToString("F2");
                        Tmp_temperature_max_text.text = "	Temperatura máxima [°C]: " + Tmp_temp_values.Max().ToString("F2");
                        Tmp_temperature_min_text.text = "	Temperatura mínima [°C]: " + Tmp_temp_values.Min().ToString("F2");
                    }
                    // The graph is redrawn on every reply, including a NaN one. The call is
                    // skipped if no plotter is assigned.
                    if (graphPlotter != null)
                        graphPlotter.PlotData(Tmp_temp_values);
                });
                break;
            // Comando de configuracion
            case ProgramStates.ConfigurationMenu:
                ShowOnlyCanvas(ConfigMenu_canvas);
                break;
            // Submenus
            case ProgramStates.ServerConfig:
                ShowOnlyCanvas(ConfigServerMenu_canvas);
                break;
            case ProgramStates.ServiceConfig:
                ShowOnlyCanvas(ConfigServiceMenu_canvas);
                break;
            case ProgramStates.DeviceConfig:
                ShowOnlyCanvas(ConfigDeviceMenu_canvas);
                break;
            case ProgramStates.AccConfig:
                ShowOnlyCanvas(ConfigAccMenu_canvas);
                break;
            case ProgramStates.CanBusConfig:
                ShowOnlyCanvas(ConfigFmsMenu_canvas);
                break;
            case ProgramStates.WiFiConfig:
                ShowOnlyCanvas(ConfigWifiMenu_canvas);
                // The Wi-Fi and IDR main menus pass each reply to ProcesarDato instead of parsing
                // it in this method.
                SubscribeToMessages(dato => { ProcesarDato(dato); });
                break;
            case ProgramStates.OneWireConfig:
                ShowOnlyCanvas(ConfigOneWireMenu_canvas);
                break;
            case ProgramStates.BluetoothConfig:
                ShowOnlyCanvas(ConfigBluetoothMenu_canvas);
                break;
            case ProgramStates.WhiteListConfig:
                ShowOnlyCanvas(ConfigWhitelistMenu_canvas);
                Elapsed += Time.deltaTime;
                // The whitelist menu keeps two timers. Elapsed requests detected devices every 10
                // seconds and WhitelistElapsed requests the stored whitelist every 5 seconds, so
                // the two requests run independently.
                WhitelistElapsed += Time.deltaTime;
                if (Elapsed >= 10f)
                {
                    RequestDetectedDevices();
                    Elapsed = 0f;
                }
                if (WhitelistElapsed >= 5f)
                {
                    RequestWhitelist();
                    WhitelistElapsed = 0f;
                }
                SubscribeToMessages(dato =>
                {
                    ProcesarDato(dato);
                });
                // Removing the script-added listeners before adding them again stops the handlers
                // from piling up, even though this branch runs every frame.
                configWhitelistAddButton.onClick.RemoveAllListeners();
                // The lambda reads configWhitelistMac_input.text at click time, so the MAC sent is
                // whatever is typed at that moment.
                configWhitelistAddButton.onClick.AddListener(() => SendAddWhitelist(configWhitelistMac_input.text));
                configWhitelistRemoveButton.onClick.RemoveAllListeners();
                configWhitelistRemoveButton.onClick.AddListener(() => SendRemoveWhitelist(configWhitelistMac_input.text));
                break;
            case ProgramStates.AGNSSConfig:
                ShowOnlyCanvas(ConfigAGNSSMenu_canvas);
                break;
            case ProgramStates.FotaGsmConfig:
                ShowOnlyCanvas(ConfigFotaGsmMenu_canvas);
                break;
            case ProgramStates.FotaWifiConfig:
                ShowOnlyCanvas(ConfigFotaWifiMenu_canvas);
                break;
            case ProgramStates.OutputsConfig:
                ShowOnlyCanvas(ConfigOutputsMenu_canvas);
                break;
            case ProgramStates.IDRMainMenu:
                ShowOnlyCanvas(IDRMainMenu_canvas);
                SubscribeToMessages(dato => { ProcesarDato(dato); });
                break;
            case ProgramStates.IDRImeiConfig:
                ShowOnlyCanvas(IDRImeiConfig_canvas);
                break;
            case ProgramStates.IDRTimesConfig:
                ShowOnlyCanvas(IDRTimesConfig_canvas);
                break;
            case ProgramStates.IDRWifiConfig:
                ShowOnlyCanvas(IDRWifiConfig_canvas);
                break;
        }
        #endregion
    }

    /// <summary>
    /// Copies the stored AGNSS record into its four inputs, skipping any input that is not
    /// assigned. An exception stops the remaining assignments but is caught and logged as a warning
    /// rather than escaping.
    /// </summary>
    void ApplyAGNSSToUI()
    {
        try
        {
            // A null server string is shown as empty text.
            if (configAGNSSServer_input != null)
                configAGNSSServer_input.text = last_agnss_cfg.srvA ?? "";
            if (configAGNSSPort_input != null)
                configAGNSSPort_input.text = last_agnss_cfg.portA.ToString();
            // Latitude and longitude use six decimals and the invariant culture, so -34.6 becomes
            // "-34.600000" with a dot even on a device whose locale uses a comma.
            if (configAGNSSLat_input != null)
                configAGNSSLat_input.text = last_agnss_cfg.lat.ToString("F6", System.Globalization.CultureInfo.InvariantCulture);
            if (configAGNSSLon_input != null)
                configAGNSSLon_input.text = last_agnss_cfg.lon.ToString("F6", System.Globalization.CultureInfo.InvariantCulture);
        }
        catch (System.Exception e)
        {
            Debug.LogWarning("[ApplyUI] AGNSS: " + e.Message);
        }
    }

    /// <summary>
    /// Uses the same guarded pattern for FOTA over GSM: null strings show as empty, and the au
    /// value goes to the dropdown through its DropdownConValor component.
    /// </summary>
    void ApplyFotaGsmToUI()
    {
        try
        {
            if (configFotaGsmVersion_input != null)
                configFotaGsmVersion_input.text = last_fota_gsm_cfg.fv ?? "";
            if (configFotaGsmServer_input != null)
                configFotaGsmServer_input.text = last_fota_gsm_cfg.srv ?? "";
            if (configFotaGsmPort_input != null)
                configFotaGsmPort_input.text = last_fota_gsm_cfg.port.ToString();
            // If the dropdown has no DropdownConValor component, GetComponent yields null and the
            // call throws; the catch below logs it.
            if (configFotaGsmAu_dropdown != null)
                configFotaGsmAu_dropdown.GetComponent<DropdownConValor>().SetValor(last_fota_gsm_cfg.au);
        }
        catch (System.Exception e)
        {
            Debug.LogWarning("[ApplyUI] FOTA_GSM: " + e.Message);
        }
    }

    /// <summary>
    /// Uses the same guarded pattern for Wi-Fi FOTA, covering server, path and port.
    /// </summary>
    void ApplyFotaWifiToUI()
    {
        try
        {
            if (configFotaWifiServer_input != null)
                configFotaWifiServer_input.text = last_fota_wifi_cfg.srv ?? "";
            if (configFotaWifiPath_input != null)
                configFotaWifiPath_input.text = last_fota_wifi_cfg.path ?? "";
            if (configFotaWifiPort_input != null)
                configFotaWifiPort_input.text = last_fota_wifi_cfg.port.ToString();
        }
        catch (System.Exception e)
        {
            Debug.LogWarning("[ApplyUI] FOTA_WIFI: " + e.Message);
        }
    }

    /// <summary>
    /// Fills the same five controls for each of the three outputs. All three share one try block,
    /// so a failure in output 1 also skips outputs 2 and 3.
    /// </summary>
    void ApplyOutputsToUI()
    {
        try
        {
            if (configOutput1TrOn_input != null)
                configOutput1TrOn_input.text = last_output1_cfg.tr_on.ToString();
            if (configOutput1TrOff_input != null)
                configOutput1TrOff_input.text = last_output1_cfg.tr_off.ToString();
            if (configOutput1SecOn_input != null)
                configOutput1SecOn_input.text = last_output1_cfg.secOn.ToString();
            if (configOutput1SecOff_input != null)
                configOutput1SecOff_input.text = last_output1_cfg.secOff.ToString();
            if (configOutput1Mode_dropdown != null)
                configOutput1Mode_dropdown.GetComponent<DropdownConValor>().SetValor(last_output1_cfg.mode);

            if (configOutput2TrOn_input != null)
                configOutput2TrOn_input.text = last_output2_cfg.tr_on.ToString();
            if (configOutput2TrOff_input != null)
                configOutput2TrOff_input.text = last_output2_cfg.tr_off.ToString();
            if (configOutput2SecOn_input != null)
                configOutput2SecOn_input.text = last_output2_cfg.secOn.ToString();
            if (configOutput2SecOff_input != null)
                configOutput2SecOff_input.text = last_output2_cfg.secOff.ToString();
            if (configOutput2Mode_dropdown != null)
                configOutput2Mode_dropdown.GetComponent<DropdownConValor>().SetValor(last_output2_cfg.mode);

            if (configOutput3TrOn_input != null)
                configOutput3TrOn_input.text = last_output3_cfg.tr_on.ToString();
            if (configOutput3TrOff_input != null)
                configOutput3TrOff_input.text = last_output3_cfg.tr_off.ToString();
            if (configOutput3SecOn_input != null)
                configOutput3SecOn_input.text = last_output3_cfg.secOn.ToString();
            if (configOutput3SecOff_input != null)
                configOutput3SecOff_input.text = last_output3_cfg.secOff.ToString();
            if (configOutput3Mode_dropdown != null)
                configOutput3Mode_dropdown.GetComponent<DropdownConValor>().SetValor(last_output3_cfg.mode);
        }
        catch (System.Exception e)
        {
            Debug.LogWarning("[ApplyUI] Outputs: " + e.Message);
        }
    }

    /// <summary>
    /// Unlike the AGNSS, FOTA and output methods, this and the Apply methods after it have no null
    /// checks or try block. An unassigned control throws to the caller and leaves the rest of the
    /// form unfilled.
    /// </summary>
    void ApplyServerToUI()
    {
        configServerName_input.text = last_server_cfg.Srv;
        configServerPort_input.text = last_server_cfg.Port.ToString();
        // The protocol value goes through the dropdown's DropdownConValor component rather than
        // straight to the dropdown index.
        configServerProtocol_dropdown.GetComponent<DropdownConValor>().SetValor(last_server_cfg.P);
    }

    void ApplyServiceToUI()
    {
        configServiceApn_input.text = last_service_cfg.Apn;
        configServiceUsr_input.text = last_service_cfg.Usr;
        configServicePass_input.text = last_service_cfg.Pass;
        configServiceMode_dropdown.GetComponent<DropdownConValor>().SetValor(last_service_cfg.Mode);
    }

    /// <summary>
    /// Numbers are written with ToString() in the current culture. The Wi-Fi and Bluetooth modes
    /// reach their dropdowns the same way as the server protocol.
    /// </summary>
    void ApplyDeviceToUI()
    {
        configDeviceIgnOnTime_input.text = last_device_cfg.ignOnTime.ToString();
        configDeviceIgnOffTime_input.text = last_device_cfg.ignOffTime.ToString();
        configDeviceCornerAngle_input.text = last_device_cfg.cornerAngle.ToString();
        configDeviceMaxSpeed_input.text = last_device_cfg.maxSpeed.ToString();
        configDeviceSpeeding_input.text = last_device_cfg.speeding.ToString();
        configDeviceSpeedingTr_input.text = last_device_cfg.speedingTr.ToString();
        configDeviceWifiMode_dropdown.GetComponent<DropdownConValor>().SetValor(last_device_cfg.wifi);
        configDeviceBluetoothMode_dropdown.GetComponent<DropdownConValor>().SetValor(last_device_cfg.bt);
    }

    void ApplyAccToUI()
    {
        // The trigger and sensitivity values set the slider positions directly, so a Unity slider
        // clamps any stored value outside its configured range.
        configAccTriggerValue_slider.value = last_acc_cfg.a;
        configAccSensibilitiValue_slider.value = last_acc_cfg.d;
        configAccSamplingTime_input.text = last_acc_cfg.t.ToString();
        configAccRestTime_input.text = last_acc_cfg.t2.ToString();
        configAccMode_dropdown.GetComponent<DropdownConValor>().SetValor(last_acc_cfg.on);
    }

    void ApplyFmsToUI()
    {
        configFmsMode_dropdown.GetComponent<DropdownConValor>().SetValor(last_fms_cfg.p);
        configFmsRpm_input.text = last_fms_cfg.rpm.ToString();
        configFmsTemp_input.text = last_fms_cfg.tmp.ToString();
        // Each toggle is on only when its stored flag is exactly 1; 0 or any other value, such as
        // 2, turns it off.
        if (last_fms_cfg.fcm == 1)
            configFmsCalculateFuel_toggle.isOn = true;
        else
            configFmsCalculateFuel_toggle.isOn = false;
        if (last_fms_cfg.ign == 1)
            configFmsIgn_toggle.isOn = true;
        else
            configFmsIgn_toggle.isOn = false;
    }

    /// <summary>
    /// The one-wire mode goes to its dropdown; the report time and temperature offset are shown as
    /// plain numbers.
    /// </summary>
    void ApplyOneWireToUI()
    {
        configOneWireMode_dropdown.GetComponent<DropdownConValor>().SetValor(last_one_wire_cfg.on);
        configOneWireReportTime_input.text = last_one_wire_cfg.rTime.ToString();
        configOneWireTempOffset_input.text = last_one_wire_cfg.offset.ToString();
    }

    /// <summary>
    /// Bluetooth has a single field to fill, the report time.
    /// </summary>
    void ApplyBluetoothToUI()
    {
        configBluetoothReportTime_input.text = last_bluetooth_cfg.rTime.ToString();
    }

    /// <summary>
    /// The access point address is stored as four separate octets, one input each; for example,
    /// 192, 168, 4, 1 fill the four boxes from left to right.
    /// </summary>
    void ApplyWifiApToUI()
    {
        configWifiApSsid_input.text = last_wifi_ap_cfg.ap;
        configWifiApPassword_input.text = last_wifi_ap_cfg.pa;
        configWifiApIp1_input.text = last_wifi_ap_cfg.ip1.ToString();
        configWifiApIp2_input.text = last_wifi_ap_cfg.ip2.ToString();
        configWifiApIp3_input.text = last_wifi_ap_cfg.ip3.ToString();
        configWifiApIp4_input.text = last_wifi_ap_cfg.ip4.ToString();
    }

    /// <summary>
    /// Station 0 to 5 selects record sta1 to sta6 and that station's controls. Any other value,
    /// including 6 for the access point, changes nothing, since the access point uses
    /// ApplyWifiApToUI.
    /// </summary>
    void ApplyWifiStaToUI(int station)
    {
        switch (station)
        {
            case 0:
                configWifiStaSsid_input.text = last_wifi_sta1_cfg.ssid;
                configWifiStaPassword_input.text = last_wifi_sta1_cfg.ps;
                configWifiStaIp1_input.text = last_wifi_sta1_cfg.ips1.ToString();
                configWifiStaIp2_input.text = last_wifi_sta1_cfg.ips2.ToString();
                configWifiStaIp3_input.text = last_wifi_sta1_cfg.ips3.ToString();
                configWifiStaIp4_input.text = last_wifi_sta1_cfg.ips4.ToString();
                configWifiStaGw1_input.text = last_wifi_sta1_cfg.ipg1.ToString();
                configWifiStaGw2_input.text = last_wifi_sta1_cfg.ipg2.ToString();
                configWifiStaGw3_input.text = last_wifi_sta1_cfg.ipg3.ToString();
                configWifiStaGw4_input.text = last_wifi_sta1_cfg.ipg4.ToString();
                // The DHCP toggle is on only when dhcp is exactly 1.
                if (last_wifi_sta1_cfg.dhcp == 1)
                    configWifiDhcp_toggle.isOn = true;
                else
                    configWifiDhcp_toggle.isOn = false;
                break;
            case 1:
                configWifiSta2Ssid_input.text = last_wifi_sta2_cfg.ssid;
                configWifiSta2Password_input.text = last_wifi_sta2_cfg.ps;
                configWifiSta2Ip1_input.text = last_wifi_sta2_cfg.ips1.ToString();
                configWifiSta2Ip2_input.text = last_wifi_sta2_cfg.ips2.ToString();
                configWifiSta2Ip3_input.text = last_wifi_sta2_cfg.ips3.ToString();
                configWifiSta2Ip4_input.text = last_wifi_sta2_cfg.ips4.ToString();
                configWifiSta2Gw1_input.text = last_wifi_sta2_cfg.ipg1.ToString();
                configWifiSta2Gw2_input.text = last_wifi_sta2_cfg.ipg2.ToString();
                configWifiSta2Gw3_input.text = last_wifi_sta2_cfg.ipg3.ToString();
                configWifiSta2Gw4_input.text = last_wifi_sta2_cfg.ipg4.ToString();
                if (last_wifi_sta2_cfg.dhcp == 1)
                    configWifiDhcp2_toggle.isOn = true;
                else
                    configWifiDhcp2_toggle.isOn = false;
                break;
            case 2:
                configWifiSta3Ssid_input.text = last_wifi_sta3_cfg.ssid;
                configWifiSta3Password_input.text = last_wifi_sta3_cfg.ps;
                configWifiSta3Ip1_input.text = last_wifi_sta3_cfg.ips1.ToString();
                configWifiSta3Ip2_input.text = last_wifi_sta3_cfg.ips2.ToString();
                configWifiSta3Ip3_input.text = last_wifi_sta3_cfg.ips3.ToString();
                configWifiSta3Ip4_input.text = last_wifi_sta3_cfg.ips4.ToString();
                configWifiSta3Gw1_input.text = last_wifi_sta3_cfg.ipg1.ToString();
                configWifiSta3Gw2_input.text = last_wifi_sta3_cfg.ipg2.ToString();
                configWifiSta3Gw3_input.text = last_wifi_sta3_cfg.ipg3.ToString();
                configWifiSta3Gw4_input.text = last_wifi_sta3_cfg.ipg4.ToString();
                if (last_wifi_sta3_cfg.dhcp == 1)
                    configWifiDhcp3_toggle.isOn = true;
                else
                    configWifiDhcp3_toggle.isOn = false;
                break;
            case 3:
                configWifiSta4Ssid_input.text = last_wifi_sta4_cfg.ssid;
                configWifiSta4Password_input.text = last_wifi_sta4_cfg.ps;
                configWifiSta4Ip1_input.text = last_wifi_sta4_cfg.ips1.ToString();
                configWifiSta4Ip2_input.text = last_wifi_sta4_cfg.ips2.ToString();
                configWifiSta4Ip3_input.text = last_wifi_sta4_cfg.ips3.ToString();
                configWifiSta4Ip4_input.text = last_wifi_sta4_cfg.ips4.ToString();
                configWifiSta4Gw1_input.text = last_wifi_sta4_cfg.ipg1.ToString();
                configWifiSta4Gw2_input.text = last_wifi_sta4_cfg.ipg2.ToString();
                configWifiSta4Gw3_input.text = last_wifi_sta4_cfg.ipg3.ToString();
                configWifiSta4Gw4_input.text = last_wifi_sta4_cfg.ipg4.ToString();
                if (last_wifi_sta4_cfg.dhcp == 1)
                    configWifiDhcp4_toggle.isOn = true;
                else
                    configWifiDhcp4_toggle.isOn = false;
                break;
            case 4:
                configWifiSta5Ssid_input.text = last_wifi_sta5_cfg.ssid;
                configWifiSta5Password_input.text = last_wifi_sta5_cfg.ps;
                configWifiSta5Ip1_input.text = last_wifi_sta5_cfg.ips1.ToString();
                configWifiSta5Ip2_input.text = last_wifi_sta5_cfg.ips2.ToString();
                configWifiSta5Ip3_input.text = last_wifi_sta5_cfg.ips3.ToString();
                configWifiSta5Ip4_input.text = last_wifi_sta5_cfg.ips4.ToString();
                configWifiSta5Gw1_input.text = last_wifi_sta5_cfg.ipg1.ToString();
                configWifiSta5Gw2_input.text = last_wifi_sta5_cfg.ipg2.ToString();
                configWifiSta5Gw3_input.text = last_wifi_sta5_cfg.ipg3.ToString();
                configWifiSta5Gw4_input.text = last_wifi_sta5_cfg.ipg4.ToString();
                if (last_wifi_sta5_cfg.dhcp == 1)
                    configWifiDhcp5_toggle.isOn = true;
                else
                    configWifiDhcp5_toggle.isOn = false;
                break;
            case 5:
                configWifiSta6Ssid_input.text = last_wifi_sta6_cfg.ssid;
                configWifiSta6Password_input.text = last_wifi_sta6_cfg.ps;
                configWifiSta6Ip1_input.text = last_wifi_sta6_cfg.ips1.ToString();
                configWifiSta6Ip2_input.text = last_wifi_sta6_cfg.ips2.ToString();
                configWifiSta6Ip3_input.text = last_wifi_sta6_cfg.ips3.ToString();
                configWifiSta6Ip4_input.text = last_wifi_sta6_cfg.ips4.ToString();
                configWifiSta6Gw1_input.text = last_wifi_sta6_cfg.ipg1.ToString();
                configWifiSta6Gw2_input.text = last_wifi_sta6_cfg.ipg2.ToString();
                configWifiSta6Gw3_input.text = last_wifi_sta6_cfg.ipg3.ToString();
                configWifiSta6Gw4_input.text = last_wifi_sta6_cfg.ipg4.ToString();
                if (last_wifi_sta6_cfg.dhcp == 1)
                    configWifiDhcp6_toggle.isOn = true;
                else
                    configWifiDhcp6_toggle.isOn = false;
                break;
        }
    }

    /// <summary>
    /// Builds a FieldValidator, registers checks on the inputs of one Wi-Fi form and returns what
    /// IsValid reports. Index 6 selects the access point form and 0 to 5 the six station forms,
    /// matching the indices GettingData passes to getWifiConfigMessage.
    /// </summary>
    bool ValidateWifiFields(int stationIndex)
    {
        var val = new FieldValidator(messageCanvasGo);

        // The access point check covers its SSID and four address octets; it has no gateway fields
        // to check.
        if (stationIndex == 6)
        {
            // WiFi AP
            val.NotEmpty(configWifiApSsid_input, "SSID AP");
            val.IpOctet(configWifiApIp1_input, "IP AP octeto 1");
            val.IpOctet(configWifiApIp2_input, "IP AP octeto 2");
            val.IpOctet(configWifiApIp3_input, "IP AP octeto 3");
            val.IpOctet(configWifiApIp4_input, "IP AP octeto 4");
        }
        else
        {
            // WiFi 1-6
            InputField staSsid = null, staIp1 = null, staIp2 = null, staIp3 = null, staIp4 = null;
            InputField gw1 = null, gw2 = null, gw3 = null, gw4 = null;

            // Picks this station's SSID, IP and gateway inputs. The six stations differ only in
            // which fields are used, so they all share the checks below.
            switch (stationIndex)
            {
                case 0:
                    staSsid = configWifiStaSsid_input;
                    staIp1 = configWifiStaIp1_input; staIp2 = configWifiStaIp2_input;
                    staIp3 = configWifiStaIp3_input; staIp4 = configWifiStaIp4_input;
                    gw1 = configWifiStaGw1_input; gw2 = configWifiStaGw2_input;
                    gw3 = configWifiStaGw3_input; gw4 = configWifiStaGw4_input;
                    break;
                case 1:
                    staSsid = configWifiSta2Ssid_input;
                    staIp1 = configWifiSta2Ip1_input; staIp2 = configWifiSta2Ip2_input;
                    staIp3 = configWifiSta2Ip3_input; staIp4 = configWifiSta2Ip4_input;
                    gw1 = configWifiSta2Gw1_input; gw2 = configWifiSta2Gw2_input;
                    gw3 = configWifiSta2Gw3_input; gw4 = configWifiSta2Gw4_input;
                    break;
                case 2:
                    staSsid = configWifiSta3Ssid_input;
                    staIp1 = configWifiSta3Ip1_input; staIp2 = configWifiSta3Ip2_input;
                    staIp3 = configWifiSta3Ip3_input; staIp4 = configWifiSta3Ip4_input;
                    gw1 = configWifiSta3Gw1_input; gw2 = configWifiSta3Gw2_input;
                    gw3 = configWifiSta3Gw3_input; gw4 = configWifiSta3Gw4_input;
                    break;
                case 3:
                    staSsid = configWifiSta4Ssid_input;
                    staIp1 = configWifiSta4Ip1_input; staIp2 = configWifiSta4Ip2_input;
                    staIp3 = configWifiSta4Ip3_input; staIp4 = configWifiSta4Ip4_input;
                    gw1 = configWifiSta4Gw1_input; gw2 = configWifiSta4Gw2_input;
                    gw3 = configWifiSta4Gw3_input; gw4 = configWifiSta4Gw4_input;
                    break;
                case 4:
                    staSsid = configWifiSta5Ssid_input;
                    staIp1 = configWifiSta5Ip1_input; staIp2 = configWifiSta5Ip2_input;
                    staIp3 = configWifiSta5Ip3_input; staIp4 = configWifiSta5Ip4_input;
                    gw1 = configWifiSta5Gw1_input; gw2 = configWifiSta5Gw2_input;
                    gw3 = configWifiSta5Gw3_input; gw4 = configWifiSta5Gw4_input;
                    break;
                case 5:
                    staSsid = configWifiSta6Ssid_input;
                    staIp1 = configWifiSta6Ip1_input; staIp2 = configWifiSta6Ip2_input;
                    staIp3 = configWifiSta6Ip3_input; staIp4 = configWifiSta6Ip4_input;
                    gw1 = configWifiSta6Gw1_input; gw2 = configWifiSta6Gw2_input;
                    gw3 = configWifiSta6Gw3_input; gw4 = configWifiSta6Gw4_input;
                    break;
            }

            // The label is one-based for display: stationIndex 2 gives "WiFi 3", so messages read
            // "SSID WiFi 3" or "WiFi 3 Gateway octeto 4".
            string prefix = "WiFi " + (stationIndex + 1).ToString();
            val.NotEmpty(staSsid, "SSID " + prefix);
            val.IpOctet(staIp1, prefix + " IP octeto 1");
            val.IpOctet(staIp2, prefix + " IP octeto 2");
            val.IpOctet(staIp3, prefix + " IP octeto 3");
            val.IpOctet(staIp4, prefix + " IP octeto 4");
            val.IpOctet(gw1, prefix + " Gateway octeto 1");
            val.IpOctet(gw2, prefix + " Gateway octeto 2");
            val.IpOctet(gw3, prefix + " Gateway octeto 3");
            val.IpOctet(gw4, prefix + " Gateway octeto 4");
        }

        // No check above returns early, so every field of the form is passed to the validator
        // before IsValid decides.
        return val.IsValid(this);
    }

    /// <summary>
    /// Creates a screen-space overlay canvas holding one full-screen image, used as the backdrop
    /// for the other canvases.
    /// </summary>
    void CreateBackgroundCanvas()
    {
        var bgGo = new GameObject("BackgroundCanvas");
        var bgCanvas = bgGo.AddComponent<Canvas>();
        bgCanvas.renderMode = RenderMode.ScreenSpaceOverlay;
        // Overlay canvases draw in sortingOrder order, so -100 places this one below any overlay
        // canvas left at the default of 0.
        bgCanvas.sortingOrder = -100;
        bgGo.AddComponent<CanvasScaler>();

        // Creating the object with RectTransform, CanvasRenderer and Image in one call gives it a
        // RectTransform from the start. SetParent with worldPositionStays false then keeps its
        // values local to the canvas.
        var bgImageGo = new GameObject("BGImage", typeof(RectTransform), typeof(CanvasRenderer), typeof(Image));
        bgImageGo.transform.SetParent(bgGo.transform, false);
        var rt = bgImageGo.GetComponent<RectTransform>();
        // Anchors of 0 and 1 with zero offsets stretch the image over the whole canvas at any
        // screen size.
        rt.anchorMin = Vector2.zero;
        rt.anchorMax = Vector2.one;
        rt.offsetMin = Vector2.zero;
        rt.offsetMax = Vector2.zero;
        var img = bgImageGo.GetComponent<Image>();
        // With raycastTarget off, the backdrop never intercepts taps meant for the UI drawn above
        // it.
        img.raycastTarget = false;

        // An Image's color multiplies its material's output, so white leaves the material's look
        // unchanged.
        if (backgroundMaterial != null)
        {
            img.material = backgroundMaterial;
            img.color = Color.white;
        }
        else
        {
            // Without a material, the backdrop is a single fixed, fully opaque color.
            img.color = new Color(0.039f, 0.086f, 0.157f, 1f);
        }
    }
}
