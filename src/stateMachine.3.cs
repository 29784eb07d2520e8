using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using System.Globalization;
using ESaveFunctions;
using System;
using ConfigWm2;
using MelvalioConfig;
using static DataWm2;

public partial class stateMachine : MonoBehaviour
{
    private void ApplyCommand(string command, string initMsg, string dataResponseOK, string responseMsg, string errorMsg, int timeout, int timeoutResponse, bool restartApp)
    {
        GameObject mensaje = Instantiate(messageCanvasGo, new Vector2(0, 0), Quaternion.identity) as GameObject;

        SendMessageToDevice(command);
        MessageCanvas messageCanvas = mensaje.GetComponent<MessageCanvas>();
        messageCanvas.MessageText.text = initMsg;
        messageCanvas.TimeOut = timeout;
        SubscribeToMessages((dato) => {
            messageCanvas.TimeOut = 0;
            GameObject mensajee = Instantiate(messageCanvasGo, new Vector2(0, 0), Quaternion.identity) as GameObject;
            MessageCanvas messageCanvasData = mensajee.GetComponent<MessageCanvas>();
            messageCanvasData.TimeOut = timeoutResponse;
            if (dato.Contains(dataResponseOK))
            {
                messageCanvasData.BackgroundImage.color = UITheme.Success;
                messageCanvasData.MessageText.text = responseMsg + dato;
                ProcesarDato(dato);
            }
            else
            {
                messageCanvasData.BackgroundImage.color = UITheme.Error;
                messageCanvasData.MessageText.text = errorMsg + dato;
            }
            if (restartApp)
            {
                mensajee.AddComponent<OnDestroyCallback>().OnDestroyed = () =>
                {
                    DisconnectBLE();
                };
            }
        });
    }

    private void ProcesarDato(string dato)
    {
        if (dato.Contains("+SERVER_GET:"))
        {
            ShowOnlyCanvas(ConfigServerMenu_canvas);
            last_server_cfg = ParseServerCfg(dato);
            configServerName_input.text = last_server_cfg.Srv;
            configServerPort_input.text = last_server_cfg.Port.ToString();
            configServerProtocol_dropdown.GetComponent<DropdownConValor>().SetValor(last_server_cfg.P);
            ShowOnlyCanvas(lastCanvas);
        }
        else if (dato.Contains("+SERVICE_GET:"))
        {
            ShowOnlyCanvas(ConfigServiceMenu_canvas);
            last_service_cfg = ParseServiceCfg(dato);
            configServiceApn_input.text = last_service_cfg.Apn;
            configServiceUsr_input.text = last_service_cfg.Usr;
            configServicePass_input.text = last_service_cfg.Pass;
            configServiceMode_dropdown.GetComponent<DropdownConValor>().SetValor(last_service_cfg.Mode);
            ShowOnlyCanvas(lastCanvas);
        }
        else if (dato.Contains("+DEVICE_GET:"))
        {
            ShowOnlyCanvas(ConfigDeviceMenu_canvas);
            last_device_cfg = ParseDeviceCfg(dato);
            configDeviceIgnOnTime_input.text = last_device_cfg.ignOnTime.ToString();
            configDeviceIgnOffTime_input.text = last_device_cfg.ignOffTime.ToString();
            configDeviceCornerAngle_input.text = last_device_cfg.cornerAngle.ToString();
            configDeviceMaxSpeed_input.text = last_device_cfg.maxSpeed.ToString();
            configDeviceSpeeding_input.text = last_device_cfg.speeding.ToString();
            configDeviceSpeedingTr_input.text = last_device_cfg.speedingTr.ToString();
            configDeviceWifiMode_dropdown.GetComponent<DropdownConValor>().SetValor(last_device_cfg.wifi);
            configDeviceBluetoothMode_dropdown.GetComponent<DropdownConValor>().SetValor(last_device_cfg.bt);
            ShowOnlyCanvas(lastCanvas);
        }
        else if (dato.Contains("+ACC_GET:"))
        {
            ShowOnlyCanvas(ConfigAccMenu_canvas);
            last_acc_cfg = ParseAccCfg(dato);
            configAccTriggerValue_slider.value = last_acc_cfg.a;
            configAccSensibilitiValue_slider.value = last_acc_cfg.d;
            configAccSamplingTime_input.text = last_acc_cfg.t.ToString();
            configAccRestTime_input.text = last_acc_cfg.t2.ToString();
            configAccMode_dropdown.GetComponent<DropdownConValor>().SetValor(last_acc_cfg.on);
            ShowOnlyCanvas(lastCanvas);
        }
        else if (dato.Contains("+FMS_GET:"))
        {
            ShowOnlyCanvas(ConfigFmsMenu_canvas);
            last_fms_cfg = ParseFmsCfg(dato);
            configFmsMode_dropdown.GetComponent<DropdownConValor>().SetValor(last_fms_cfg.p);
            configFmsRpm_input.text = last_fms_cfg.rpm.ToString();
            configFmsTemp_input.text = last_fms_cfg.tmp.ToString();
            if (last_fms_cfg.fcm == 1)
                configFmsCalculateFuel_toggle.isOn = true;
            else
                configFmsCalculateFuel_toggle.isOn = false;
            if (last_fms_cfg.ign == 1)
                configFmsIgn_toggle.isOn = true;
            else
                configFmsIgn_toggle.isOn = false;
            ShowOnlyCanvas(lastCanvas);
        }
        else if (dato.Contains("+ONEWIRE_GET:"))
        {
            ShowOnlyCanvas(ConfigOneWireMenu_canvas);
            last_one_wire_cfg = ParseOneWireCfg(dato);
            configOneWireMode_dropdown.GetComponent<DropdownConValor>().SetValor(last_one_wire_cfg.on);
            configOneWireReportTime_input.text = last_one_wire_cfg.rTime.ToString();
            configOneWireTempOffset_input.text = last_one_wire_cfg.offset.ToString();
            ShowOnlyCanvas(lastCanvas);
        }
        else if (dato.Contains("+BT_GET:"))
        {
            ShowOnlyCanvas(ConfigBluetoothMenu_canvas);
            last_bluetooth_cfg = ParseBluetoothCfg(dato);
            configBluetoothReportTime_input.text = last_bluetooth_cfg.rTime.ToString();
            ShowOnlyCanvas(lastCanvas);
        }
        else if (dato.StartsWith("+WHITELIST_GET:"))
        {
            ShowOnlyCanvas(ConfigWhitelistMenu_canvas);
            string[] lines = dato.Replace("+WHITELIST_GET:", "addr=").Replace(",", "\naddr=").Replace(";", "")
                                      .Split(new[] { '\n', '\r' }, StringSplitOptions.RemoveEmptyEntries);

            List<string> macs = new List<string>();
            foreach (string line in lines)
            {
                int index = line.IndexOf("addr=");
                if (index != -1)
                {
                    int start = index + 5;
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

            PopulateList(detectedListContent, macs.ToArray());
            ShowOnlyCanvas(lastCanvas);
        }
        else if (dato.Contains("+WIFI_1_GET:"))
        {
            ShowOnlyCanvas(ConfigWifiMenu_canvas);
            lastCanvasIndex = configWifiChoose_dropdown.value;
            SelectSsidCanvas(0);
            last_wifi_sta1_cfg = ParseWifiStaCfg(dato);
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
            if (last_wifi_sta1_cfg.dhcp == 1)
                configWifiDhcp_toggle.isOn = true;
            else
                configWifiDhcp_toggle.isOn = false;
            SelectSsidCanvas(lastCanvasIndex);
            ShowOnlyCanvas(lastCanvas);
        }
        else if (dato.Contains("+WIFI_2_GET:"))
        {
            ShowOnlyCanvas(ConfigWifiMenu_canvas);
            lastCanvasIndex = configWifiChoose_dropdown.value;
            SelectSsidCanvas(1);
            last_wifi_sta2_cfg = ParseWifiStaCfg(dato);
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
            SelectSsidCanvas(lastCanvasIndex);
            ShowOnlyCanvas(lastCanvas);
        }
        else if (dato.Contains("+WIFI_3_GET:"))
        {
            ShowOnlyCanvas(ConfigWifiMenu_canvas);
            lastCanvasIndex = configWifiChoose_dropdown.value;
            SelectSsidCanvas(2);
            last_wifi_sta3_cfg = ParseWifiStaCfg(dato);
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
            SelectSsidCanvas(lastCanvasIndex);
            ShowOnlyCanvas(lastCanvas);
        }
        else if (dato.Contains("+WIFI_4_GET:"))
        {
            ShowOnlyCanvas(ConfigWifiMenu_canvas);
            lastCanvasIndex = configWifiChoose_dropdown.value;
            SelectSsidCanvas(3);
            last_wifi_sta4_cfg = ParseWifiStaCfg(dato);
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
            SelectSsidCanvas(lastCanvasIndex);
            ShowOnlyCanvas(lastCanvas);
        }
        else if (dato.Contains("+WIFI_5_GET:"))
        {
            ShowOnlyCanvas(ConfigWifiMenu_canvas);
            lastCanvasIndex = configWifiChoose_dropdown.value;
            SelectSsidCanvas(4);
            last_wifi_sta5_cfg = ParseWifiStaCfg(dato);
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
            SelectSsidCanvas(lastCanvasIndex);
            ShowOnlyCanvas(lastCanvas);
        }
        else if (dato.Contains("+WIFI_6_GET:"))
        {
            ShowOnlyCanvas(ConfigWifiMenu_canvas);
            lastCanvasIndex = configWifiChoose_dropdown.value;
            SelectSsidCanvas(5);
            last_wifi_sta6_cfg = ParseWifiStaCfg(dato);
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
            SelectSsidCanvas(lastCanvasIndex);
            ShowOnlyCanvas(lastCanvas);
        }
        else if (dato.Contains("+WIFI_AP_GET:"))
        {
            ShowOnlyCanvas(ConfigWifiMenu_canvas);
            lastCanvasIndex = configWifiChoose_dropdown.value;
            SelectSsidCanvas(6);
            last_wifi_ap_cfg = ParseWifiApCfg(dato);
            configWifiApSsid_input.text = last_wifi_ap_cfg.ap;
            configWifiApPassword_input.text = last_wifi_ap_cfg.pa;
            configWifiApIp1_input.text = last_wifi_ap_cfg.ip1.ToString();
            configWifiApIp2_input.text = last_wifi_ap_cfg.ip2.ToString();
            configWifiApIp3_input.text = last_wifi_ap_cfg.ip3.ToString();
            configWifiApIp4_input.text = last_wifi_ap_cfg.ip4.ToString();
            lastCanvasIndex = configWifiChoose_dropdown.value;
            ShowOnlyCanvas(lastCanvas);
        }
        else if (dato.Contains("+AGNSS_GET:"))
        {
            ShowOnlyCanvas(ConfigAGNSSMenu_canvas);
            last_agnss_cfg = ParseAGNSSCfg(dato);
            configAGNSSServer_input.text = last_agnss_cfg.srvA ?? "PARSE_FAILED";
            configAGNSSPort_input.text = last_agnss_cfg.portA > 0 ? last_agnss_cfg.portA.ToString() : "0";
            configAGNSSLat_input.text = last_agnss_cfg.lat != 0 ? last_agnss_cfg.lat.ToString("F6", CultureInfo.InvariantCulture) : "NO_LAT";
            configAGNSSLon_input.text = last_agnss_cfg.lon != 0 ? last_agnss_cfg.lon.ToString("F6", CultureInfo.InvariantCulture) : "NO_LON";
            ShowOnlyCanvas(lastCanvas);
        }
        else if (dato.Contains("+FOTA_GSM_GET:"))
        {
            ShowOnlyCanvas(ConfigFotaGsmMenu_canvas);
            last_fota_gsm_cfg = ParseFotaGsmCfg(dato);
            configFotaGsmVersion_input.text = last_fota_gsm_cfg.fv ?? "";
            configFotaGsmServer_input.text = last_fota_gsm_cfg.srv ?? "";
            configFotaGsmPort_input.text = last_fota_gsm_cfg.port.ToString();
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
            string data = dato.Replace("IMEI:", "").Trim();
            idrImei_input.text = data;
        }
        else if (dato.Contains("RESEND:") && !dato.Contains("RESEND_OK"))
        {
            string data = dato.Replace("RESEND:", "").Trim();
            idrResendTime_input.text = data;
        }
        else if (dato.Contains("GRACE:") && !dato.Contains("GRACE_OK"))
        {
            string data = dato.Replace("GRACE:", "").Trim();
            idrGraceTime_input.text = data;
        }
        else if(dato.Contains("+PASSWORD_ERROR;")){
            GameObject mensaje = Instantiate(messagePasswordErrorCanvasGo, new Vector2(0, 0), Quaternion.identity) as GameObject;
        }
    }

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
                data = data.Substring(semiColonIndex + 1); // Trim off the response prefix part
            }
        }
        var pairs = data.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
        foreach (var pair in pairs)
        {
            int eqIndex = pair.IndexOf('=');
            if (eqIndex <= 0) continue; // skip if no key
            var key = pair.Substring(0, eqIndex).Trim();
            var valueStr = pair.Substring(eqIndex + 1).Trim();
            result[key] = valueStr;
        }

        return result;
    }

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

    private void sendCustomMessage()
    {
        SendMessageToDevice(commandCommand_input.text + "\n$$ENDBLE$$");
    }

    private void getServerConfigMessage()
    {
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
        RequestWhitelist();
    }

    public void DisconnectBLE()
    {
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
            launchIntent.Call<AndroidJavaObject>("setFlags", 0x10000000 | 0x00008000);
            activity.Call("startActivity", launchIntent);
            activity.Call("finish");
            var process = new AndroidJavaClass("android.os.Process");
            int pid = process.CallStatic<int>("myPid");
            process.CallStatic("killProcess", pid);
        }
    }
}
