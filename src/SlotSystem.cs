/*
 * Builds an on-screen panel of numbered configuration slots at startup, each slot backed by a JSON
 * file in a Configs folder under the app's persistent data path. Start sets the folder paths and
 * slot file names, then calls CrearUI, which reads any existing file to label its slot and gives
 * each slot four buttons. The buttons save the current configuration under the typed name, load a
 * slot into the stateMachine on this GameObject, copy it to a Download folder, or delete it. Each
 * button's closure captures its own slot's path, index and label, so it acts only on that slot.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using System.Collections.Generic;
using System.IO;

public class SlotSystem : MonoBehaviour
{
    /// <summary>
    /// Every field of a saved configuration except the name is copied from here, so this must be
    /// assigned before Guardar is clicked.
    /// </summary>
    public Configuracion cfgActual;
    /// <summary>
    /// This is read only in Start. With the default of 10, slot centres run from y=420 down to
    /// y=-930.
    /// </summary>
    public int numeroDeSlots = 10;
    /// <summary>
    /// These hold file names slot0.cfg, slot1.cfg and so on, so a list index equals the slot
    /// number.
    /// </summary>
    private List<string> slotNames = new List<string>();
    /// <summary>
    /// Labels are added in slot order as CrearUI builds them.
    /// </summary>
    private List<Text> slotLabels = new List<Text>();
    private string configFolder;
    private string downloadFolder;
    private InputField inputField;
    private GameObject panelGO;
    private stateMachine sm;

    void Start()
    {
        sm = GetComponent<stateMachine>();
        configFolder = Path.Combine(Application.persistentDataPath, "Configs");
        // This does nothing if the folder already exists, and it makes sure later slot writes have
        // a target folder.
        Directory.CreateDirectory(configFolder);
        // The Download folder is a sibling of the persistent data folder, not a child of it. It is
        // created only when something is exported.
        downloadFolder = Path.Combine(Path.GetDirectoryName(Application.persistentDataPath), "Download");

        for (int i = 0; i < numeroDeSlots; i++)
            slotNames.Add(string.Format("slot{0}.cfg", i));

        // This must run after the names are filled, because CrearUI loops over slotNames.
        CrearUI();
    }

    public void CrearUI()
    {
        GameObject canvasGO = new GameObject("Canvas");
        Canvas canvas = canvasGO.AddComponent<Canvas>();
        canvas.renderMode = RenderMode.ScreenSpaceOverlay;
        CanvasScaler scaler = canvasGO.AddComponent<CanvasScaler>();
        scaler.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
        canvasGO.AddComponent<GraphicRaycaster>();

        panelGO = new GameObject("SlotPanel", typeof(Image));
        panelGO.transform.SetParent(canvasGO.transform);
        panelGO.GetComponent<Image>().color = UITheme.BGPanel;
        RectTransform panelRect = panelGO.GetComponent<RectTransform>();
        panelRect.sizeDelta = new Vector2(700, 1400);
        panelRect.anchoredPosition = Vector2.zero;

        GameObject inputGO = new GameObject("InputField", typeof(InputField), typeof(Image));
        inputGO.transform.SetParent(panelGO.transform);
        inputField = inputGO.GetComponent<InputField>();
        RectTransform inputRect = inputGO.GetComponent<RectTransform>();
        inputRect.sizeDelta = new Vector2(500, 80);
        inputRect.anchoredPosition = new Vector2(0, 550);
        inputGO.GetComponent<Image>().color = Color.white;

        // The gray placeholder shows while the input is empty. An empty or whitespace input at
        // save time names the configuration "Config N" instead.
        Text placeholder = CrearTexto("default configuration", inputGO.transform, Vector2.zero, 500);
        placeholder.color = Color.gray;
        inputField.placeholder = placeholder;

        Text inputText = CrearTexto("", inputGO.transform, Vector2.zero, 500);
        inputText.color = Color.black;
        inputField.textComponent = inputText;

        for (int i = 0; i < slotNames.Count; i++)
        {
            // Slots step down 150 units from y=420: slot 0 sits at 420 and slot 3 at -30.
            float yPos = 420 - (i * 150);
            string slotName = slotNames[i];
            string path = Path.Combine(configFolder, slotName);
            // The loop variable is copied per iteration, because C# for-loop closures would
            // otherwise all see its final value.
            int indice = i;

            // Leer contenido para mostrar nombre del config
            string contenido = File.Exists(path) ? JsonUtility.FromJson<Configuracion>(File.ReadAllText(path)).nombre : "Vacío";

            // Contenedor para etiqueta + botones
            GameObject slotContainer = new GameObject("SlotContainer_" + i, typeof(Image));
            slotContainer.transform.SetParent(panelGO.transform);
            slotContainer.GetComponent<Image>().color = UITheme.BGInput;
            RectTransform containerRect = slotContainer.GetComponent<RectTransform>();
            containerRect.sizeDelta = new Vector2(640, 130);
            containerRect.anchoredPosition = new Vector2(0, yPos);

            // Etiqueta arriba
            Text label = CrearTexto("SLOT " + i + ": " + contenido, slotContainer.transform, new Vector2(0, 40), 600);
            label.alignment = TextAnchor.MiddleCenter;
            label.fontSize = 20;
            slotLabels.Add(label);

            // Botones debajo
            CrearBoton("Guardar", slotContainer.transform, new Vector2(-210, -30), delegate {
                // A fresh object is built field by field from cfgActual, and only the name comes
                // from the input. For example, slot 2 saved with a blank input is named "Config
                // 2".
                Configuracion cfgGuardado = new Configuracion
                {
                    nombre = string.IsNullOrWhiteSpace(inputField.text) ? "Config " + indice : inputField.text,
                    server = cfgActual.server,
                    service = cfgActual.service,
                    device = cfgActual.device,
                    acc = cfgActual.acc,
                    fms_cfg = cfgActual.fms_cfg,
                    wifi_sta = cfgActual.wifi_sta,
                    wifi_ap = cfgActual.wifi_ap,
                    one_wire = cfgActual.one_wire,
                    bluetooth = cfgActual.bluetooth
                };
                // Any existing file for this slot is overwritten with indented JSON.
                File.WriteAllText(path, JsonUtility.ToJson(cfgGuardado, true));
                // After a save, the label also shows the server's Srv value, while the startup
                // label shows only the name.
                label.text = "SLOT " + indice + ": " + cfgGuardado.nombre + " - " + cfgGuardado.server.Srv;
            });

            CrearBoton("Cargar", slotContainer.transform, new Vector2(-70, -30), delegate {
                // Clicking an empty slot does nothing.
                if (File.Exists(path))
                {
                    Configuracion cfgCargado = JsonUtility.FromJson<Configuracion>(File.ReadAllText(path));
                    inputField.text = cfgCargado.nombre;
                    // The loaded name goes back into the input, so a later save keeps it. The nine
                    // stored sections are passed on and the four trailing arguments are null.
                    sm.ApplyLoadedConfig(cfgCargado.server, cfgCargado.service, cfgCargado.device, cfgCargado.acc, cfgCargado.fms_cfg, cfgCargado.wifi_sta, cfgCargado.wifi_ap, cfgCargado.one_wire, cfgCargado.bluetooth, null, null, null, null);
                }
            });

            CrearBoton("Exportar", slotContainer.transform, new Vector2(70, -30), delegate {
                if (File.Exists(path))
                {
                    string exportPath = Path.Combine(downloadFolder, slotName);
                    Directory.CreateDirectory(downloadFolder);
                    // The slot's file name is kept, and an earlier export of the same slot is
                    // overwritten.
                    File.Copy(path, exportPath, true);
                }
            });

            CrearBoton("Borrar", slotContainer.transform, new Vector2(210, -30), delegate {
                if (File.Exists(path))
                {
                    File.Delete(path);
                    // The label is reset only when a file was actually deleted.
                    label.text = "SLOT " + indice + ": Vacío";
                }
            });
        }

        // This hides only the panel; the canvas object stays in the scene.
        CrearBoton("Cerrar", panelGO.transform, new Vector2(0, -600), delegate { panelGO.SetActive(false); });
    }

    GameObject CrearBoton(string texto, Transform padre, Vector2 posicion, UnityAction accion)
    {
        // The button GameObject is named after its caption and has a fixed 120 by 50 size. The
        // given action is its only click listener.
        GameObject boton = new GameObject(texto, typeof(Button), typeof(Image));
        boton.transform.SetParent(padre);
        RectTransform rect = boton.GetComponent<RectTransform>();
        rect.sizeDelta = new Vector2(120, 50);
        rect.anchoredPosition = posicion;
        boton.GetComponent<Button>().onClick.AddListener(accion);
        boton.GetComponent<Image>().color = UITheme.BGButton;

        // Full anchors with zero offsets stretch the caption over the whole button.
        GameObject textGO = new GameObject("Text", typeof(Text));
        textGO.transform.SetParent(boton.transform);
        Text t = textGO.GetComponent<Text>();
        t.text = texto;
        t.font = Resources.GetBuiltinResource<Font>("Arial.ttf");
        t.fontSize = 18;
        t.color = Color.white;
        t.alignment = TextAnchor.MiddleCenter;
        t.rectTransform.anchorMin = Vector2.zero;
        t.rectTransform.anchorMax = Vector2.one;
        t.rectTransform.offsetMin = Vector2.zero;
        t.rectTransform.offsetMax = Vector2.zero;
        return boton;
    }

    Text CrearTexto(string contenido, Transform padre, Vector2 posicion, float ancho)
    {
        // Labels are left-aligned and 40 units high, with the width taken from ancho. Callers
        // change alignment, colour or size afterwards as needed.
        GameObject textGO = new GameObject("Label", typeof(Text));
        textGO.transform.SetParent(padre);
        Text t = textGO.GetComponent<Text>();
        t.text = contenido;
        t.font = Resources.GetBuiltinResource<Font>("Arial.ttf");
        t.fontSize = 18;
        t.color = Color.white;
        t.alignment = TextAnchor.MiddleLeft;
        RectTransform rect = t.GetComponent<RectTransform>();
        rect.sizeDelta = new Vector2(ancho, 40);
        rect.anchoredPosition = posicion;
        return t;
    }
}
