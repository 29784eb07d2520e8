/*
 * Turns device replies into the data and configuration structs. Each Parse method gets a key/value
 * dictionary from ParseKeyValueData, passing the reply and its header. It then reads each field
 * through the Kv helpers, which fall back to a default when a key is missing or does not parse.
 * Numbers are parsed with the invariant culture, so the device's dot-decimal values read the same
 * regardless of the phone's locale. A malformed or partial reply therefore never throws here; it
 * yields zeros, empty strings or the stated defaults.
 */
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

// Lectura de las respuestas del equipo (+X_GET:<cabecera>;clave=valor;...) con las claves de +X_SET
public partial class stateMachine : MonoBehaviour
{
    /// <summary>
    /// A missing key returns defaultValue, which is an empty string unless the caller passes
    /// something else, such as null for srvA.
    /// </summary>
    private static string KvString(Dictionary<string, string> kv, string key, string defaultValue = "")
    {
        return kv.TryGetValue(key, out string value) ? value : defaultValue;
    }

    private static int KvInt(Dictionary<string, string> kv, string key, int defaultValue = 0)
    {
        // A value that fails to parse is treated like a missing key. For example, "12a" gives
        // defaultValue, and so does "3.5" because NumberStyles.Integer rejects the decimal point.
        return kv.TryGetValue(key, out string value) && int.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out int result) ? result : defaultValue;
    }

    private static float KvFloat(Dictionary<string, string> kv, string key, float defaultValue = 0f)
    {
        // With the invariant culture, "-34.61" parses as -34.61 even on a phone whose locale uses
        // a decimal comma.
        return kv.TryGetValue(key, out string value) && float.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out float result) ? result : defaultValue;
    }

    /// <summary>
    /// Unlike the other helpers, this one has no default parameter and always falls back to 0.
    /// </summary>
    private static double KvDouble(Dictionary<string, string> kv, string key)
    {
        return kv.TryGetValue(key, out string value) && double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out double result) ? result : 0;
    }

    private bas_data_t ParseBasData(string dato)
    {
        var kv = ParseKeyValueData(dato, "+BAS_DATA");
        return new bas_data_t
        {
            imei = KvString(kv, "imei"),
            firm = KvString(kv, "firm"),
            timestamp = kv.TryGetValue("timestamp", out string ts) && long.TryParse(ts, out long t) ? t : 0,
            gpsS = KvInt(kv, "gpsS"),
            gpsV = KvInt(kv, "gpsV"),
            gsmS = KvInt(kv, "gsmS"),
            lat = KvFloat(kv, "lat"),
            lon = KvFloat(kv, "lon"),
            alt = KvFloat(kv, "alt"),
            spd = KvFloat(kv, "spd"),
            heading = KvFloat(kv, "heading"),
            accX = KvFloat(kv, "accX"),
            accY = KvFloat(kv, "accY"),
            accZ = KvFloat(kv, "accZ"),
            pitch = KvFloat(kv, "pitch"),
            roll = KvFloat(kv, "roll"),
            io_in = KvString(kv, "io_in", "0000000"),
            io_out = KvString(kv, "io_out", "000"),
        };
    }

    private fms_data_t ParseFmsData(string dato)
    {
        var kv = ParseKeyValueData(dato, "+FMS_DATA");
        return new fms_data_t
        {
            el = KvFloat(kv, "el"), et = KvFloat(kv, "et"), op = KvFloat(kv, "op"), map = KvFloat(kv, "map"),
            rpm = KvFloat(kv, "rpm"), sp = KvFloat(kv, "sp"), acc = KvFloat(kv, "acc"), fl = KvFloat(kv, "fl"),
            tfc = KvFloat(kv, "tfc"), odo = KvFloat(kv, "odo"), lh = KvFloat(kv, "lh"), kml = KvFloat(kv, "kml"),
            lr = KvFloat(kv, "lr"), ert = KvFloat(kv, "ert"),
        };
    }

    private tmp_data_t ParseTmpData(string dato)
    {
        var kv = ParseKeyValueData(dato, "+TMP_DATA");
        // NaN as the default lets a missing temp1 be told apart from a real reading of 0.
        return new tmp_data_t { temp1 = KvFloat(kv, "temp1", float.NaN) };
    }

    private server_cfg_t ParseServerCfg(string dato)
    {
        var kv = ParseKeyValueData(dato, "+SERVER_GET");
        return new server_cfg_t { Srv = KvString(kv, "srv"), Port = KvInt(kv, "port"), P = KvInt(kv, "p") };
    }

    private service_cfg_t ParseServiceCfg(string dato)
    {
        var kv = ParseKeyValueData(dato, "+SERVICE_GET");
        return new service_cfg_t { Apn = KvString(kv, "apn"), Usr = KvString(kv, "usr"), Pass = KvString(kv, "pass"), Mode = KvInt(kv, "mode") };
    }

    private device_cfg_t ParseDeviceCfg(string dato)
    {
        var kv = ParseKeyValueData(dato, "+DEVICE_GET");
        return new device_cfg_t
        {
            ignOnTime = KvInt(kv, "ignOnTime"), ignOffTime = KvInt(kv, "ignOffTime"), cornerAngle = KvInt(kv, "cornerAngle"),
            maxSpeed = KvInt(kv, "maxSpeed"), speeding = KvInt(kv, "speeding"), speedingTr = KvInt(kv, "speedingTr"),
            wifi = KvInt(kv, "wifi"), bt = KvInt(kv, "bt"),
        };
    }

    private acc_cfg_t ParseAccCfg(string dato)
    {
        var kv = ParseKeyValueData(dato, "+ACC_GET");
        return new acc_cfg_t { a = KvFloat(kv, "a"), d = KvFloat(kv, "d"), t = KvInt(kv, "t"), t2 = KvInt(kv, "t2"), on = KvInt(kv, "on") };
    }

    private fms_cfg_t ParseFmsCfg(string dato)
    {
        var kv = ParseKeyValueData(dato, "+FMS_GET");
        return new fms_cfg_t { p = KvInt(kv, "p"), fcm = KvInt(kv, "fcm"), rpm = KvInt(kv, "rpm"), tmp = KvInt(kv, "tmp"), ign = KvInt(kv, "ign") };
    }

    private one_wire_cfg_t ParseOneWireCfg(string dato)
    {
        var kv = ParseKeyValueData(dato, "+ONEWIRE_GET");
        return new one_wire_cfg_t { on = KvInt(kv, "on"), rTime = KvInt(kv, "rTime"), offset = KvInt(kv, "offset") };
    }

    private bluetooth_cfg_t ParseBluetoothCfg(string dato)
    {
        var kv = ParseKeyValueData(dato, "+BT_GET");
        // The key is lowercase rtime, while the struct field is rTime.
        return new bluetooth_cfg_t { rTime = KvInt(kv, "rtime") };
    }

    private wifi_cfg_sta_t ParseWifiStaCfg(string dato)
    {
        // Only "_GET" is passed as the header, and ParseOutputCfg does the same, so no station
        // number is involved here.
        var kv = ParseKeyValueData(dato, "_GET");
        return new wifi_cfg_sta_t
        {
            ssid = KvString(kv, "ssid"), ps = KvString(kv, "ps"),
            ips1 = KvInt(kv, "ips1"), ips2 = KvInt(kv, "ips2"), ips3 = KvInt(kv, "ips3"), ips4 = KvInt(kv, "ips4"),
            ipg1 = KvInt(kv, "ipg1"), ipg2 = KvInt(kv, "ipg2"), ipg3 = KvInt(kv, "ipg3"), ipg4 = KvInt(kv, "ipg4"),
            dhcp = KvInt(kv, "dhcp"),
        };
    }

    private wifi_cfg_ap_t ParseWifiApCfg(string dato)
    {
        var kv = ParseKeyValueData(dato, "+WIFI_AP_GET");
        return new wifi_cfg_ap_t
        {
            ap = KvString(kv, "ssid"), pa = KvString(kv, "ps"),
            ip1 = KvInt(kv, "ips1"), ip2 = KvInt(kv, "ips2"), ip3 = KvInt(kv, "ips3"), ip4 = KvInt(kv, "ips4"),
        };
    }

    private agnss_cfg_t ParseAGNSSCfg(string dato)
    {
        var kv = ParseKeyValueData(dato, "+AGNSS_GET");
        // srvA stays null, not empty, when the reply omits it.
        return new agnss_cfg_t { srvA = KvString(kv, "srvA", null), portA = KvInt(kv, "portA"), lat = KvDouble(kv, "lat"), lon = KvDouble(kv, "lon") };
    }

    private fota_gsm_cfg_t ParseFotaGsmCfg(string dato)
    {
        var kv = ParseKeyValueData(dato, "+FOTA_GSM_GET");
        return new fota_gsm_cfg_t { fv = KvString(kv, "fv"), srv = KvString(kv, "srv"), port = KvInt(kv, "port"), au = KvInt(kv, "au") };
    }

    private fota_wifi_cfg_t ParseFotaWifiCfg(string dato)
    {
        var kv = ParseKeyValueData(dato, "+FOTA_WIFI_GET");
        return new fota_wifi_cfg_t { srv = KvString(kv, "srv"), path = KvString(kv, "path"), port = KvInt(kv, "port") };
    }

    private output_cfg_t ParseOutputCfg(string dato)
    {
        var kv = ParseKeyValueData(dato, "_GET");
        return new output_cfg_t { tr_on = KvInt(kv, "tr_on"), tr_off = KvInt(kv, "tr_off"), secOn = KvInt(kv, "secOn"), secOff = KvInt(kv, "secOff"), mode = KvInt(kv, "mode") };
    }
}
