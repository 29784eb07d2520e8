// Datos y configuraciones del equipo WM2, con las claves de sus comandos +X_GET / +X_SET.

[System.Serializable]
public struct bas_data_t
{
    /// <summary>
    /// The parsed fields default to an empty string, 0 or 0f when their key is absent from the
    /// reply.
    /// </summary>
    public string imei;
    public string firm;
    public long timestamp;
    public int gpsS, gpsV, gsmS;
    public float lat, lon, alt, spd, heading;
    public float accX, accY, accZ, pitch, roll;
    /// <summary>
    /// When the key is missing this becomes seven '0' characters, and io_out becomes three.
    /// </summary>
    public string io_in;
    public string io_out;
}

[System.Serializable]
public struct fms_data_t
{
    public float el, et, op, map, rpm, sp, ert, acc, fl, tfc, odo, lh, kml, lr;
}

[System.Serializable]
public struct tmp_data_t
{
    /// <summary>
    /// Set to NaN when the reply lacks temp1, so a missing reading is not confused with 0.
    /// </summary>
    public float temp1;
}

[System.Serializable]
public struct server_cfg_t
{
    public string Srv;
    public int Port;
    public int P;
}

[System.Serializable]
public struct service_cfg_t
{
    public string Apn;
    public string Usr;
    public string Pass;
    public int Mode;
}

[System.Serializable]
public struct device_cfg_t
{
    public int ignOnTime, ignOffTime, cornerAngle, maxSpeed, speeding, speedingTr, wifi, bt;
}

[System.Serializable]
public struct acc_cfg_t
{
    public float a, d;
    public int t, t2, on;
}

[System.Serializable]
public struct fms_cfg_t
{
    public int p, fcm, rpm, tmp, ign;
}

[System.Serializable]
public struct wifi_cfg_sta_t
{
    public string ssid;
    public string ps;
    public int ips1, ips2, ips3, ips4;
    public int ipg1, ipg2, ipg3, ipg4;
    public int dhcp;
}

[System.Serializable]
public struct wifi_cfg_ap_t
{
    /// <summary>
    /// Both come from the reply's ssid and ps keys, and ip1–ip4 come from ips1–ips4.
    /// </summary>
    public string ap;
    public string pa;
    public int ip1, ip2, ip3, ip4;
}

[System.Serializable]
public struct one_wire_cfg_t
{
    public int on, rTime, offset;
}

[System.Serializable]
public struct bluetooth_cfg_t
{
    /// <summary>
    /// Read from the lowercase key rtime.
    /// </summary>
    public int rTime;
}

/// <summary>
/// These settings are a class, unlike the structs above, so a Configuracion may hold null here.
/// ApplyLoadedConfig applies this, fota_gsm_cfg_t and fota_wifi_cfg_t only when they are not null.
/// </summary>
[System.Serializable]
public class agnss_cfg_t
{
    public string srvA;
    public int portA;
    public double lat, lon;
}

[System.Serializable]
public class fota_gsm_cfg_t
{
    public string fv;
    public string srv;
    public int port, au;
}

[System.Serializable]
public class fota_wifi_cfg_t
{
    public string srv;
    public string path;
    public int port;
}

[System.Serializable]
public struct output_cfg_t
{
    public int tr_on, tr_off, secOn, secOff, mode;
}
