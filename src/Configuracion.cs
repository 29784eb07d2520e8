// Configuración completa del equipo tal como se guarda en un slot o se exporta a un archivo.
[System.Serializable]
public class Configuracion
{
    public string nombre;
    public server_cfg_t server;
    public service_cfg_t service;
    public device_cfg_t device;
    public acc_cfg_t acc;
    public fms_cfg_t fms_cfg;
    public wifi_cfg_sta_t[] wifi_sta;
    public wifi_cfg_ap_t wifi_ap;
    public one_wire_cfg_t one_wire;
    public bluetooth_cfg_t bluetooth;
    // Solo los guarda el archivo exportado; SlotSystem no los copia
    public agnss_cfg_t agnss;
    public fota_gsm_cfg_t fota_gsm;
    public fota_wifi_cfg_t fota_wifi;
    public output_cfg_t[] outputs;
}
