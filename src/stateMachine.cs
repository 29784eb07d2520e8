/*
 * Declares the Inspector-wired UI references and the private runtime state of the stateMachine
 * MonoBehaviour; the declaration holds only fields and two enums, with no methods. Public fields
 * are grouped by screen: a shared message area, device scan, main menu, data views, configuration
 * screens, commands, and the IDR screens. Private fields hold values Unity does not serialize,
 * such as the last_* records, phone coordinates, the Bluetooth LE UART UUIDs and the progress-bar
 * parts, and they start at their type defaults until code sets them. The two enums list the screen
 * states, and _programState and _mainMenuState both start at MainMenu.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public partial class stateMachine : MonoBehaviour
{
    /// <summary>
    /// Private and not marked SerializeField, so Unity never fills it from the scene; it is null
    /// until code assigns it, and any read before then gets null.
    /// </summary>
    private GameObject lastCanvas;
    /// <summary>
    /// These five public fields come before the first Header, so the Inspector shows them ungrouped
    /// above the screen sections; an unassigned public reference stays null at runtime.
    /// </summary>
    public GameObject messageCanvasGo;
    public GameObject messagePasswordErrorCanvasGo;
    public InputField devicePasswordText;
    public Material backgroundMaterial;

    /// <summary>
    /// A Header decorates only the one field below it, but the Inspector draws the fields that
    /// follow under it until the next Header, so reordering declarations moves fields between the
    /// visual groups.
    /// </summary>
    [Header("_____________________________")]
    [Header("Scan devices Screen:")]
    public GameObject ScanDevices_canvas;
    public GameObject scrollGO;
    public Button scanButton;
    public Button disconnectButton;
    public Toggle onlyEVVAZODevices;
    public Text scan_devices_screen_debug_text;
    /// <summary>
    /// Unlike the public scrollGO above it, this RectTransform is private and unserialized, so it
    /// is null until code assigns it at runtime.
    /// </summary>
    private RectTransform scrollContent;
    /// <summary>
    /// Starts null rather than empty, so null and "" are two distinct states for any check on it.
    /// </summary>
    private string connectedAddress;

    [Header("_____________________________")]
    [Header("Main Menu Screen:")]
    public GameObject MainMenu_canvas;
    public Text device_imei;
    public Text device_firmware;
    public Button showDataButton;
    public Button changeConfigButton;
    public Button readFromDeviceConfigButton;
    public Button sendToDeviceConfigButton;
    public Button realTimeOpButton;
    public Button gnssConfigButton;
    public Button passwordChangeButton;
    public Button exportConfigButton;
    public Button importConfigButton;
    public Button otaUpdateButton;
    public Text main_menu_screen_debug_text;

    [Header("_____________________________")]
    [Header("Show Data Menu Screen:")]
    public GameObject ShowDataMenu_canvas;
    public Button showBasDataButton;
    public Button showFmsDataButton;
    public Button showTmpDataButton;
    public Button showDataMenuBackButton;

    [Header("_____________________________")]
    [Header("Password Change Menu Screen:")]
    public GameObject PassworChangeMenu_canvas;
    public Button passwordChangeBackButton;
    public InputField oldPassword_input;
    public InputField newPassword_input;
    public InputField repeatPassword_input;
    public Button passwordChangeAcept_button;

    [Header("_____________________________")]
    [Header("Show Data BAS Menu Screen:")]
    public GameObject ShowDataBasMenu_canvas;
    /// <summary>
    /// The BAS screen mixes three control kinds: Text for plain readings, Slider for the two signal
    /// levels and Toggle for the input and output states.
    /// </summary>
    public Text Bas_imei_text;
    public Text Bas_firmware_text;
    public Text Bas_dt_text;
    public Text Bas_gnss_signal_text;
    public Text Bas_gnss_view_text;
    /// <summary>
    /// A Slider clamps any value it is given to its minValue..maxValue range, so with a range of
    /// 0..100 a reading of 130 is displayed as 100 and its Text companion is the only place the raw
    /// figure can show.
    /// </summary>
    public Slider Bas_gnss_signal_slider;
    public Text Bas_gsm_signal_text;
    public Slider Bas_gsm_signal_slider;
    public Text Bas_pos_1_text;
    public Text Bas_pos_2_text;
    public Text Bas_acc_1_text;
    public Text Bas_acc_2_text;
    /// <summary>
    /// These are Toggle components, so each holds an on/off isOn state rather than text; seven
    /// cover inputs (ign and 1 to 6) and three cover outputs (1 to 3).
    /// </summary>
    public Toggle Bas_in_ign_text;
    public Toggle Bas_in_1_text;
    public Toggle Bas_in_2_text;
    public Toggle Bas_in_3_text;
    public Toggle Bas_in_4_text;
    public Toggle Bas_in_5_text;
    public Toggle Bas_in_6_text;
    public Toggle Bas_out_1_text;
    public Toggle Bas_out_2_text;
    public Toggle Bas_out_3_text;
    public Button showDataBasMenuBackButton;

    [Header("_____________________________")]
    [Header("Show Data FMS Menu Screen:")]
    public GameObject ShowDataFmsMenu_canvas;
    public Text Fms_engine_load_text;
    public Text Fms_engine_temperature_text;
    public Text Fms_oil_presure_text;
    public Text Fms_map_text;
    public Text Fms_rpm_text;
    public Text Fms_speed_text;
    public Text Fms_engine_time_text;
    public Text Fms_acc_level_text;
    public Text Fms_fuel_level_text;
    public Text Fms_fuel_consumption_text;
    public Text Fms_odometer_text;
    public Text Fms_fuel_rate_text;
    public Text Fms_fuel_rate_2_text;
    public Text Fms_fuel_report_text;
    public Button showDataFmsMenuBackButton;

    [Header("_____________________________")]
    [Header("Show Data TMP Menu Screen:")]
    public GameObject ShowDataTmpMenu_canvas;
    public Text Tmp_temperature_text;
    public Text Tmp_temperature_max_text;
    public Text Tmp_temperature_min_text;
    public TempGraphPlotter graphPlotter;
    public Button showDataTmpMenuBackButton;

    [Header("_____________________________")]
    [Header("Config Menu Screen:")]
    public GameObject ConfigMenu_canvas;
    public Button configServerButton;
    public Button configServiceButton;
    public Button configDeviceButton;
    public Button configCanBusButton;
    public Button configWiFiButton;
    public Button configAccButton;
    public Button configOneWireButton;
    public Button configWhiteListButton;
    public Button configBluetoothButton;
    public Button configMenuBackButton;

    [Header("_____________________________")]
    [Header("Config Server Menu Screen:")]
    public GameObject ConfigServerMenu_canvas;
    public Button configServerBackButton;
    public InputField configServerName_input;
    /// <summary>
    /// An InputField always holds a string, so the port has to be parsed; a port number fits
    /// 0..65535, so "8080" becomes 8080 while "70000" falls outside that range.
    /// </summary>
    public InputField configServerPort_input;
    /// <summary>
    /// A Dropdown's value is the zero-based index of the selected option, so reordering its options
    /// in the scene changes the number each choice yields.
    /// </summary>
    public Dropdown configServerProtocol_dropdown;
    public Button configServerReadFromDevice_button;
    public Button configServerSendToDevice_button;

    [Header("_____________________________")]
    [Header("Config Service Menu Screen:")]
    public GameObject ConfigServiceMenu_canvas;
    public Button configServiceBackButton;
    public InputField configServiceApn_input;
    public InputField configServiceUsr_input;
    public InputField configServicePass_input;
    public Dropdown configServiceMode_dropdown;
    public Button configServiceReadFromDevice_button;
    public Button configServiceSendToDevice_button;

    [Header("_____________________________")]
    [Header("Config Device Menu Screen:")]
    public GameObject ConfigDeviceMenu_canvas;
    public Button configDeviceBackButton;
    public InputField configDeviceIgnOnTime_input;
    public InputField configDeviceIgnOffTime_input;
    public InputField configDeviceCornerAngle_input;
    public InputField configDeviceMaxSpeed_input;
    public InputField configDeviceSpeeding_input;
    public InputField configDeviceSpeedingTr_input;
    public Dropdown configDeviceWifiMode_dropdown;
    public Dropdown configDeviceBluetoothMode_dropdown;
    public Button configDeviceReadFromDevice_button;
    public Button configDeviceSendToDevice_button;

    [Header("_____________________________")]
    [Header("Config Acc Menu Screen:")]
    public GameObject ConfigAccMenu_canvas;
    public Button configAccBackButton;
    /// <summary>
    /// Both accelerometer settings are Sliders, so they give float values clamped to each slider's
    /// range, unlike the neighbouring InputFields, which give strings.
    /// </summary>
    public Slider configAccTriggerValue_slider;
    public Slider configAccSensibilitiValue_slider;
    public InputField configAccSamplingTime_input;
    public InputField configAccRestTime_input;
    public Dropdown configAccMode_dropdown;
    public Button configAccReadFromDevice_button;
    public Button configAccSendToDevice_button;

    [Header("_____________________________")]
    [Header("Config Fms Menu Screen:")]
    public GameObject ConfigFmsMenu_canvas;
    public Button configFmsBackButton;
    public Dropdown configFmsMode_dropdown;
    public InputField configFmsRpm_input;
    public InputField configFmsTemp_input;
    public Toggle configFmsCalculateFuel_toggle;
    public Toggle configFmsIgn_toggle;
    public Button configFmsReadFromDevice_button;
    public Button configFmsSendToDevice_button;

    [Header("_____________________________")]
    [Header("Config WiFi Menu Screen:")]
    public GameObject ConfigWifiMenu_canvas;
    public Dropdown configWifiChoose_dropdown;
    public Button configWifiBackButton;
    public GameObject ConfigWifiSta1Menu_canvas;
    public GameObject ConfigWifiSta2Menu_canvas;
    public GameObject ConfigWifiSta3Menu_canvas;
    public GameObject ConfigWifiSta4Menu_canvas;
    public GameObject ConfigWifiSta5Menu_canvas;
    public GameObject ConfigWifiSta6Menu_canvas;
    /// <summary>
    /// The access-point block has SSID, password and four IP octet fields, but no gateway fields
    /// and no DHCP toggle, unlike every station block.
    /// </summary>
    public GameObject ConfigWifiApMenu_canvas;
    public InputField configWifiApSsid_input;
    public InputField configWifiApPassword_input;
    public InputField configWifiApIp1_input;
    public InputField configWifiApIp2_input;
    public InputField configWifiApIp3_input;
    public InputField configWifiApIp4_input;
    /// <summary>
    /// The first station's fields carry no number in their names (configWifiStaSsid_input,
    /// configWifiDhcp_toggle), while stations two to six use 2 to 6.
    /// </summary>
    public InputField configWifiStaSsid_input;
    public InputField configWifiStaPassword_input;
    public InputField configWifiStaIp1_input;
    public InputField configWifiStaIp2_input;
    public InputField configWifiStaIp3_input;
    public InputField configWifiStaIp4_input;
    public InputField configWifiStaGw1_input;
    public InputField configWifiStaGw2_input;
    public InputField configWifiStaGw3_input;
    public InputField configWifiStaGw4_input;
    /// <summary>
    /// The DHCP toggle sits beside the static IP and gateway octet fields of the same station, so
    /// that block holds both kinds of setting at once.
    /// </summary>
    public Toggle configWifiDhcp_toggle;
    public InputField configWifiSta2Ssid_input;
    public InputField configWifiSta2Password_input;
    public InputField configWifiSta2Ip1_input;
    public InputField configWifiSta2Ip2_input;
    public InputField configWifiSta2Ip3_input;
    public InputField configWifiSta2Ip4_input;
    public InputField configWifiSta2Gw1_input;
    public InputField configWifiSta2Gw2_input;
    public InputField configWifiSta2Gw3_input;
    public InputField configWifiSta2Gw4_input;
    public Toggle configWifiDhcp2_toggle;
    public InputField configWifiSta3Ssid_input;
    public InputField configWifiSta3Password_input;
    public InputField configWifiSta3Ip1_input;
    public InputField configWifiSta3Ip2_input;
    public InputField configWifiSta3Ip3_input;
    public InputField configWifiSta3Ip4_input;
    public InputField configWifiSta3Gw1_input;
    public InputField configWifiSta3Gw2_input;
    public InputField configWifiSta3Gw3_input;
    public InputField configWifiSta3Gw4_input;
    public Toggle configWifiDhcp3_toggle;
    public InputField configWifiSta4Ssid_input;
    public InputField configWifiSta4Password_input;
    public InputField configWifiSta4Ip1_input;
    public InputField configWifiSta4Ip2_input;
    public InputField configWifiSta4Ip3_input;
    public InputField configWifiSta4Ip4_input;
    public InputField configWifiSta4Gw1_input;
    public InputField configWifiSta4Gw2_input;
    public InputField configWifiSta4Gw3_input;
    public InputField configWifiSta4Gw4_input;
    public Toggle configWifiDhcp4_toggle;
    public InputField configWifiSta5Ssid_input;
    public InputField configWifiSta5Password_input;
    public InputField configWifiSta5Ip1_input;
    public InputField configWifiSta5Ip2_input;
    public InputField configWifiSta5Ip3_input;
    public InputField configWifiSta5Ip4_input;
    public InputField configWifiSta5Gw1_input;
    public InputField configWifiSta5Gw2_input;
    public InputField configWifiSta5Gw3_input;
    public InputField configWifiSta5Gw4_input;
    public Toggle configWifiDhcp5_toggle;
    public InputField configWifiSta6Ssid_input;
    public InputField configWifiSta6Password_input;
    public InputField configWifiSta6Ip1_input;
    public InputField configWifiSta6Ip2_input;
    public InputField configWifiSta6Ip3_input;
    public InputField configWifiSta6Ip4_input;
    public InputField configWifiSta6Gw1_input;
    public InputField configWifiSta6Gw2_input;
    public InputField configWifiSta6Gw3_input;
    public InputField configWifiSta6Gw4_input;
    public Toggle configWifiDhcp6_toggle;
    /// <summary>
    /// A single Read and Send pair serves the whole WiFi screen, covering all six stations and the
    /// access point.
    /// </summary>
    public Button configWifiReadFromDevice_button;
    public Button configWifiSendToDevice_button;



    [Header("_____________________________")]
    [Header("Config OneWire Menu Screen:")]
    public GameObject ConfigOneWireMenu_canvas;
    public Button configOneWireBackButton;
    public Dropdown configOneWireMode_dropdown;
    /// <summary>
    /// Read through an InputField, so the report time reaches code as text and must be parsed to a
    /// number.
    /// </summary>
    public InputField configOneWireReportTime_input;
    public InputField configOneWireTempOffset_input;
    public Button configOneWireReadFromDevice_button;
    public Button configOneWireSendToDevice_button;

    [Header("_____________________________")]
    [Header("Config Bluetooth Menu Screen:")]
    public GameObject ConfigBluetoothMenu_canvas;
    public Button configBluetoothBackButton;
    public InputField configBluetoothReportTime_input;
    public Button configBluetoothReadFromDevice_button;
    public Button configBluetoothSendToDevice_button;

    [Header("_____________________________")]
    [Header("Config Whitelist Menu Screen:")]
    public GameObject ConfigWhitelistMenu_canvas;
    public Button configWhitelistBackButton;
    public Button configWhitelistAddButton;
    public Button configWhitelistRemoveButton;
    public Button configWhitelistReadFromDevice_button;
    public Transform detectedListContent;
    public Transform whitelistContent;
    public InputField configWhitelistMac_input;
    public Button configWhitelistSendToDevice_button;

    [Header("_____________________________")]
    [Header("Commands Menu Screen:")]
    public GameObject CommandsMenu_canvas;
    public Button commandBackButton;
    /// <summary>
    /// The command screen has fixed buttons for resets, buffer clearing and factory reset, plus
    /// activate and desactivate buttons for three outputs, the same count as the BAS output
    /// toggles.
    /// </summary>
    public Button commandResetMcuButton;
    public Button commandResetGsmButton;
    public Button commandClearBufferButton;
    public Button commandFactoryResetButton;
    public Button commandActivateOut1Button;
    public Button commandActivateOut2Button;
    public Button commandActivateOut3Button;
    public Button commandDesactivateOut1Button;
    public Button commandDesactivateOut2Button;
    public Button commandDesactivateOut3Button;
    public Button commandSendCommandButton;
    /// <summary>
    /// Free-text command entry used alongside commandSendCommandButton; its text can be empty.
    /// </summary>
    public InputField commandCommand_input;


    [Header("_____________________________")]
    [Header("Config AGNSS Menu Screen:")]
    public GameObject ConfigAGNSSMenu_canvas;
    public Button configAGNSSButton;
    public Button configAGNSSBackButton;
    public InputField configAGNSSServer_input;
    public InputField configAGNSSPort_input;
    /// <summary>
    /// Latitude and longitude arrive as strings here, while the phone position below is kept as
    /// float values.
    /// </summary>
    public InputField configAGNSSLat_input;
    public InputField configAGNSSLon_input;
    public Button configAGNSSReadFromDevice_button;
    public Button configAGNSSSendToDevice_button;
    public Button configAGNSSGpsButton;

    [Header("_____________________________")]
    [Header("Config FOTA GSM Menu Screen:")]
    public GameObject ConfigFotaGsmMenu_canvas;
    public Button configFotaGsmButton;
    public Button configFotaGsmBackButton;
    public InputField configFotaGsmVersion_input;
    public InputField configFotaGsmServer_input;
    public InputField configFotaGsmPort_input;
    public Dropdown configFotaGsmAu_dropdown;
    public Button configFotaGsmReadFromDevice_button;
    public Button configFotaGsmSendToDevice_button;

    [Header("_____________________________")]
    [Header("Config FOTA WiFi Menu Screen:")]
    public GameObject ConfigFotaWifiMenu_canvas;
    public Button configFotaWifiButton;
    public Button configFotaWifiBackButton;
    public InputField configFotaWifiServer_input;
    public InputField configFotaWifiPath_input;
    public InputField configFotaWifiPort_input;
    public Button configFotaWifiReadFromDevice_button;
    public Button configFotaWifiSendToDevice_button;



    [Header("_____________________________")]
    [Header("Config Outputs Menu Screen:")]
    public GameObject ConfigOutputsMenu_canvas;
    public Button configOutputsButton;
    public Button configOutputsBackButton;
    /// <summary>
    /// Three outputs, each with four InputFields (TrOn, TrOff, SecOn, SecOff) and a mode Dropdown,
    /// fifteen controls in all, served by one Read and Send pair.
    /// </summary>
    public InputField configOutput1TrOn_input;
    public InputField configOutput1TrOff_input;
    public InputField configOutput1SecOn_input;
    public InputField configOutput1SecOff_input;
    public Dropdown configOutput1Mode_dropdown;
    public InputField configOutput2TrOn_input;
    public InputField configOutput2TrOff_input;
    public InputField configOutput2SecOn_input;
    public InputField configOutput2SecOff_input;
    public Dropdown configOutput2Mode_dropdown;
    public InputField configOutput3TrOn_input;
    public InputField configOutput3TrOff_input;
    public InputField configOutput3SecOn_input;
    public InputField configOutput3SecOff_input;
    public Dropdown configOutput3Mode_dropdown;
    public Button configOutputsReadFromDevice_button;
    public Button configOutputsSendToDevice_button;


    [Header("_____________________________")]
    [Header("IDR Main Menu Screen:")]
    public GameObject IDRMainMenu_canvas;
    public Button idrConfigImeiButton;
    public Button idrConfigTimesButton;
    public Button idrConfigWifiButton;
    public Button idrDisconnectButton;

    [Header("_____________________________")]
    [Header("IDR IMEI Config Screen:")]
    public GameObject IDRImeiConfig_canvas;
    public Button idrImeiBackButton;
    /// <summary>
    /// An IMEI is 15 decimal digits, more than an int can hold (2,147,483,647 has 10 digits), so a
    /// numeric form needs long; the text itself stays a string.
    /// </summary>
    public InputField idrImei_input;
    public Button idrImeiRead_button;
    public Button idrImeiSend_button;
    public Button idrImeiScanButton;
    public GameObject idrImeiScrollGO;
    /// <summary>
    /// Private counterpart of idrImeiScrollGO, unserialized and null until code assigns it.
    /// </summary>
    private RectTransform idrImeiScrollContent;

    [Header("_____________________________")]
    [Header("IDR Times Config Screen:")]
    public GameObject IDRTimesConfig_canvas;
    public Button idrTimesBackButton;
    public InputField idrResendTime_input;
    public InputField idrGraceTime_input;
    public Button idrTimesRead_button;
    public Button idrTimesSend_button;

    [Header("_____________________________")]
    [Header("IDR WiFi Config Screen:")]
    public GameObject IDRWifiConfig_canvas;
    public Button idrWifiBackButton;
    public InputField idrWifiSsid_input;
    public InputField idrWifiPassword_input;
    public Button idrWifiSend_button;
    public Button idrWifiOn_button;
    public Button idrWifiOff_button;
    public Text idrWifiStatus_text;
    /// <summary>
    /// The fields from here down are private, so none of them appear in the Inspector, even though
    /// they follow the IDR WiFi header.
    /// </summary>
    private Canvas canvas;
    /// <summary>
    /// Each last_* field starts at its type's default value until code assigns it.
    /// </summary>
    private bas_data_t last_bas_data;
    private fms_data_t last_fms_data;
    private tmp_data_t last_tmp_data;
    private server_cfg_t last_server_cfg;
    private service_cfg_t last_service_cfg;
    private device_cfg_t last_device_cfg;
    private acc_cfg_t last_acc_cfg;
    private fms_cfg_t last_fms_cfg;
    /// <summary>
    /// Six separate station records plus one access-point record, matching the six station canvases
    /// and the AP canvas, and three separate output records matching the three output blocks.
    /// </summary>
    private wifi_cfg_sta_t last_wifi_sta1_cfg;
    private wifi_cfg_sta_t last_wifi_sta2_cfg;
    private wifi_cfg_sta_t last_wifi_sta3_cfg;
    private wifi_cfg_sta_t last_wifi_sta4_cfg;
    private wifi_cfg_sta_t last_wifi_sta5_cfg;
    private wifi_cfg_sta_t last_wifi_sta6_cfg;
    private wifi_cfg_ap_t last_wifi_ap_cfg;
    private one_wire_cfg_t last_one_wire_cfg;
    private bluetooth_cfg_t last_bluetooth_cfg;
    private agnss_cfg_t last_agnss_cfg;
    private fota_gsm_cfg_t last_fota_gsm_cfg;
    private fota_wifi_cfg_t last_fota_wifi_cfg;
    private output_cfg_t last_output1_cfg;
    private output_cfg_t last_output2_cfg;
    private output_cfg_t last_output3_cfg;
    /// <summary>
    /// A float keeps about seven significant digits; at a longitude magnitude between 128 and 256
    /// its step is 2^-16, about 0.0000153 degrees, roughly 1.7 m at the equator.
    /// </summary>
    private float phoneLatitude = 0f;
    private float phoneLongitude = 0f;
    /// <summary>
    /// Because 0,0 is itself a valid coordinate, the zero defaults alone can't tell an unset
    /// position from a real one; this flag is the separate marker for that.
    /// </summary>
    private bool phoneLocationReady = false;
    /// <summary>
    /// Three 128-bit Bluetooth LE UUIDs: one service and two characteristics, which share every
    /// digit except the eighth (1 for the service, 3 for TX, 2 for RX).
    /// </summary>
    private const string UART_SERVICE_UUID = "6e400001-b5a3-f393-e0a9-e50e24dcca9e";
    private const string UART_TX_UUID = "6e400003-b5a3-f393-e0a9-e50e24dcca9e";
    private const string UART_RX_UUID = "6e400002-b5a3-f393-e0a9-e50e24dcca9e";

    /// <summary>
    /// Starts at 0, so the first value read from it before any change is 0.
    /// </summary>
    private int commandIndex = 0;
    /// <summary>
    /// Starts false; it is a single flag, so it tracks at most one outstanding wait at a time.
    /// </summary>
    private bool _gettingDataWaitingResponse = false;
    /// <summary>
    /// The three progress-bar parts are private and null until code creates or finds them, so each
    /// must be set before it is used.
    /// </summary>
    private GameObject _progressBarGO;
    private UnityEngine.UI.Image _progressBarFill;
    private UnityEngine.UI.Text _progressBarText;





    /// <summary>
    /// Members take implicit values 0 to 25 in declaration order, so inserting one shifts every
    /// later member; for example, adding a member after IDRWifiConfig moves CommandMenu from 6 to
    /// 7.
    /// </summary>
    public enum ProgramStates
    {
        MainMenu,
        ScanDevices,
        IDRMainMenu,
        IDRImeiConfig,
        IDRTimesConfig,
        IDRWifiConfig,
        CommandMenu,
        PasswordChangeMenu,
        ShowDataMenu,
        ShowBasDataMenu,
        ShowFmsDataMenu,
        ShowTmpDataMenu,
        ConfigurationMenu,
        ServerConfig,
        ServiceConfig,
        DeviceConfig,
        AccConfig,
        CanBusConfig,
        WiFiConfig,
        OneWireConfig,
        BluetoothConfig,
        WhiteListConfig,
        AGNSSConfig,
        FotaGsmConfig,
        FotaWifiConfig,
        OutputsConfig,
    }

    /// <summary>
    /// MainMenu is member 0, so this initializer matches default(ProgramStates).
    /// </summary>
    private ProgramStates _programState = ProgramStates.MainMenu;

    /// <summary>
    /// Thirty members numbered 0 to 29, including GettingData and SendingData and the WiFi station
    /// and AP sub-screens, which ProgramStates does not have. ProgramStates in turn has ScanDevices
    /// and the IDR states, which this enum lacks. Like-named screens don't share numbers:
    /// ProgramStates.ShowDataMenu is 8, while SHOW_DATA_MENU here is 3.
    /// </summary>
    public enum MainMenuStates
    {
        MainMenu,
        GettingData,
        SendingData,
        SHOW_DATA_MENU,
        PASSWORD_CHANGE_MENU,
        SHOW_DATA_BAS_MENU,
        SHOW_DATA_FMS_MENU,
        SHOW_DATA_TMP_MENU,
        CONFIG_MENU,
        CONFIG_SERVER_MENU,
        CONFIG_SERVICE_MENU,
        CONFIG_DEVICE_MENU,
        CONFIG_ACC_MENU,
        CONFIG_FMS_MENU,
        CONFIG_WIFI_MENU,
        CONFIG_WIFI_STA1_MENU,
        CONFIG_WIFI_STA2_MENU,
        CONFIG_WIFI_STA3_MENU,
        CONFIG_WIFI_STA4_MENU,
        CONFIG_WIFI_STA5_MENU,
        CONFIG_WIFI_STA6_MENU,
        CONFIG_WIFI_AP_MENU,
        CONFIG_ONE_WIRE_MENU,
        CONFIG_BLUETOOTH_MENU,
        CONFIG_WHITELIST_MENU,
        COMMANDS_MENU,
        CONFIG_AGNSS_MENU,
        CONFIG_FOTA_GSM_MENU,
        CONFIG_FOTA_WIFI_MENU,
        CONFIG_OUTPUTS_MENU,
    }

    /// <summary>
    /// Starts at MainMenu, value 0, the same starting point as _programState.
    /// </summary>
    private MainMenuStates _mainMenuState = MainMenuStates.MainMenu;

    // Lista de todos los canvas
    private List<GameObject> menuCanvases;
}
