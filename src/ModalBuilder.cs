/*
 * Builds a modal dialog entirely from code as a screen-space overlay canvas. Create makes the root
 * canvas, a full-screen dimming overlay, a centred panel and a thin accent strip along the panel's
 * top. Each instance method then adds one element to that panel, placed by normalized anchors
 * inside it. Title and Separator return the builder for chaining, while the other element methods
 * return the created component so callers can later update text, progress or clicks. ListItem and
 * ListItemText are static and build rows under any parent, typically the content returned by
 * ScrollView, and Destroy removes the whole hierarchy at once.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

public class ModalBuilder
{
    /// <summary>
    /// Black at 75% alpha, so the scene stays faintly visible behind the overlay.
    /// </summary>
    static readonly Color OverlayColor = new Color(0, 0, 0, 0.75f);
    static readonly Color PanelTop = new Color(0.055f, 0.12f, 0.22f, 0.98f);
    static readonly Color PanelBottom = new Color(0.035f, 0.07f, 0.14f, 0.98f);
    static readonly Color AccentCyan = new Color(0f, 0.831f, 1f, 1f);
    static readonly Color AccentCyanDim = new Color(0f, 0.831f, 1f, 0.3f);
    static readonly Color TextWhite = Color.white;
    static readonly Color TextGray = new Color(0.65f, 0.68f, 0.75f, 1f);
    static readonly Color BtnPrimary = new Color(0f, 0.5f, 0.65f, 0.9f);
    static readonly Color BtnSecondary = new Color(0.2f, 0.22f, 0.28f, 0.9f);
    static readonly Color BtnDanger = new Color(0.55f, 0.12f, 0.12f, 0.9f);
    static readonly Color BtnSuccess = new Color(0.08f, 0.45f, 0.25f, 0.9f);
    static readonly Color InputBG = new Color(0.04f, 0.08f, 0.14f, 0.95f);
    static readonly Color SeparatorColor = new Color(0f, 0.831f, 1f, 0.15f);
    static readonly Color BarBG = new Color(0.06f, 0.06f, 0.1f, 1f);
    static readonly Color BarFill = AccentCyan;

    /// <summary>
    /// Set only by Create. Every instance method parents to panel, so a builder obtained any other
    /// way has a null panel and fails on its first element.
    /// </summary>
    GameObject modalGO;
    GameObject panel;
    RectTransform panelRT;
    int sortingOrder;

    public GameObject Root => modalGO;
    public GameObject Panel => panel;

    /// <summary>
    /// Width and height are in reference-resolution units, not pixels, because the scaler below
    /// rescales the canvas. sortOrder decides which overlay canvas draws on top and is raycast
    /// first, so a higher value puts this modal above other UI.
    /// </summary>
    public static ModalBuilder Create(string name, int width = 680, int height = 500, int sortOrder = 80)
    {
        var b = new ModalBuilder();
        b.sortingOrder = sortOrder;

        b.modalGO = new GameObject(name);
        var canvas = b.modalGO.AddComponent<Canvas>();
        canvas.renderMode = RenderMode.ScreenSpaceOverlay;
        canvas.sortingOrder = sortOrder;
        // Rescales the whole modal with the screen relative to an 800 x 1280 portrait reference,
        // so the sizes passed to Create scale with it.
        var scaler = b.modalGO.AddComponent<CanvasScaler>();
        scaler.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
        scaler.referenceResolution = new Vector2(800, 1280);
        // Without a GraphicRaycaster this canvas would receive no pointer events, and its buttons
        // and input fields could not be clicked.
        b.modalGO.AddComponent<GraphicRaycaster>();

        // Created before the panel so it is drawn beneath it. Because it is stretched over the
        // whole canvas, its Image also takes raycasts that would otherwise reach UI on
        // lower-sorted canvases.
        var overlay = CreateChild(b.modalGO.transform, "Overlay", typeof(Image));
        SetFullStretch(overlay);
        overlay.GetComponent<Image>().color = OverlayColor;

        // CreateChild leaves the RectTransform at its default centre anchors and pivot, so
        // sizeDelta is the panel's full size and a zero anchoredPosition centres it on screen.
        b.panel = CreateChild(b.modalGO.transform, "Panel", typeof(Image));
        b.panelRT = b.panel.GetComponent<RectTransform>();
        b.panelRT.sizeDelta = new Vector2(width, height);
        b.panelRT.anchoredPosition = Vector2.zero;
        b.panel.GetComponent<Image>().color = PanelTop;

        // Anchored to the panel's top edge across its full width with a top pivot. A zero
        // sizeDelta.x therefore matches the panel width, and the 3-unit height hangs down inside
        // the panel.
        var accentLine = CreateChild(b.panel.transform, "AccentLine", typeof(Image));
        var accentRT = accentLine.GetComponent<RectTransform>();
        accentRT.anchorMin = new Vector2(0, 1);
        accentRT.anchorMax = Vector2.one;
        accentRT.pivot = new Vector2(0.5f, 1);
        accentRT.sizeDelta = new Vector2(0, 3);
        accentRT.anchoredPosition = Vector2.zero;
        accentLine.GetComponent<Image>().color = AccentCyan;

        return b;
    }

    // Title: top 13% of panel by default
    public ModalBuilder Title(string text, Vector2? anchorMin = null, Vector2? anchorMax = null)
    {
        var titleGO = CreateChild(panel.transform, "Title", typeof(Text));
        var rt = titleGO.GetComponent<RectTransform>();
        rt.anchorMin = anchorMin ?? new Vector2(0, 0.87f);
        rt.anchorMax = anchorMax ?? Vector2.one;
        // The 25-unit side insets and 8-unit top inset apply whatever anchors are chosen. With the
        // defaults on a 500-high panel the title box is 0.13 x 500 = 65 units tall, minus 8, so
        // 57.
        rt.offsetMin = new Vector2(25, 0);
        rt.offsetMax = new Vector2(-25, -8);

        var t = titleGO.GetComponent<Text>();
        t.text = text;
        t.font = Resources.GetBuiltinResource<Font>("Arial.ttf");
        t.fontSize = 26; t.color = AccentCyan; t.alignment = TextAnchor.MiddleCenter; t.fontStyle = FontStyle.Bold;
        return this;
    }

    /// <summary>
    /// Both anchors share yAnchor, so the rect gets zero height from the anchors and sizeDelta.y
    /// makes it exactly 1 unit tall, centred on that fraction of the panel height. Horizontally it
    /// spans 5% to 95% of the panel, e.g. 612 of 680 units.
    /// </summary>
    public ModalBuilder Separator(float yAnchor)
    {
        var sep = CreateChild(panel.transform, "Separator", typeof(Image));
        var rt = sep.GetComponent<RectTransform>();
        rt.anchorMin = new Vector2(0.05f, yAnchor);
        rt.anchorMax = new Vector2(0.95f, yAnchor);
        rt.sizeDelta = new Vector2(0, 1);
        sep.GetComponent<Image>().color = SeparatorColor;
        return this;
    }

    // Body text: area between separator (top) and buttons (bottom)
    public Text Body(string text, Vector2 anchorMin, Vector2 anchorMax, int fontSize = 20, TextAnchor align = TextAnchor.UpperLeft)
    {
        // Callers pass the panel fraction to fill. The text is inset 25 units at each side and 5
        // at top and bottom, and the returned Text can be rewritten later.
        var go = CreateChild(panel.transform, "Body", typeof(Text));
        var rt = go.GetComponent<RectTransform>();
        rt.anchorMin = anchorMin; rt.anchorMax = anchorMax;
        rt.offsetMin = new Vector2(25, 5); rt.offsetMax = new Vector2(-25, -5);
        var t = go.GetComponent<Text>();
        t.text = text;
        t.font = Resources.GetBuiltinResource<Font>("Arial.ttf");
        t.fontSize = fontSize;
        t.color = TextGray;
        t.alignment = align;
        return t;
    }

    public Text Label(string text, Vector2 anchorMin, Vector2 anchorMax)
    {
        // Same placement scheme as Body, but with no vertical inset and a fixed 18-point,
        // middle-left style.
        var go = CreateChild(panel.transform, "Label", typeof(Text));
        var rt = go.GetComponent<RectTransform>();
        rt.anchorMin = anchorMin; rt.anchorMax = anchorMax;
        rt.offsetMin = new Vector2(25, 0); rt.offsetMax = new Vector2(-25, 0);
        var t = go.GetComponent<Text>();
        t.text = text;
        t.font = Resources.GetBuiltinResource<Font>("Arial.ttf");
        t.fontSize = 18; t.color = TextGray; t.alignment = TextAnchor.MiddleLeft;
        return t;
    }

    public InputField Input(string value, string placeholder, Vector2 anchorMin, Vector2 anchorMax)
    {
        // The InputField sits on an Image that is its visible background and click target. Its own
        // text and placeholder are two child Text objects, each stretched over the field with a
        // 12-unit inset.
        var inputGO = CreateChild(panel.transform, "Input", typeof(Image), typeof(InputField));
        var rt = inputGO.GetComponent<RectTransform>();
        rt.anchorMin = anchorMin; rt.anchorMax = anchorMax;
        rt.offsetMin = new Vector2(20, 0); rt.offsetMax = new Vector2(-20, 0);
        inputGO.GetComponent<Image>().color = InputBG;

        var textGO = CreateChild(inputGO.transform, "Text", typeof(Text));
        SetFullStretch(textGO, 12, 12);
        var text = textGO.GetComponent<Text>();
        text.font = Resources.GetBuiltinResource<Font>("Arial.ttf");
        text.fontSize = 22; text.color = TextWhite; text.alignment = TextAnchor.MiddleLeft;

        var phGO = CreateChild(inputGO.transform, "Placeholder", typeof(Text));
        SetFullStretch(phGO, 12, 12);
        var ph = phGO.GetComponent<Text>();
        ph.text = placeholder;
        ph.font = Resources.GetBuiltinResource<Font>("Arial.ttf");
        ph.fontSize = 22; ph.color = new Color(0.4f, 0.42f, 0.5f);
        ph.fontStyle = FontStyle.Italic; ph.alignment = TextAnchor.MiddleLeft;

        var input = inputGO.GetComponent<InputField>();
        // Both references are wired before text is assigned, so the initial value is drawn by the
        // text component. The placeholder shows only while the field is empty.
        input.textComponent = text;
        input.placeholder = ph;
        input.text = value;
        return input;
    }

    /// <summary>
    /// All four share AddButton and differ only in background colour.
    /// </summary>
    public Button ButtonPrimary(string label, Vector2 anchorMin, Vector2 anchorMax, UnityAction action)
        => AddButton(label, BtnPrimary, anchorMin, anchorMax, action);
    public Button ButtonSecondary(string label, Vector2 anchorMin, Vector2 anchorMax, UnityAction action)
        => AddButton(label, BtnSecondary, anchorMin, anchorMax, action);
    public Button ButtonDanger(string label, Vector2 anchorMin, Vector2 anchorMax, UnityAction action)
        => AddButton(label, BtnDanger, anchorMin, anchorMax, action);
    public Button ButtonSuccess(string label, Vector2 anchorMin, Vector2 anchorMax, UnityAction action)
        => AddButton(label, BtnSuccess, anchorMin, anchorMax, action);

    // Progress bar: separate bar GO and text GO so both fit inside panel
    public (Image fill, Text text) ProgressBar(Vector2 barAnchorMin, Vector2 barAnchorMax, Vector2 textAnchorMin, Vector2 textAnchorMax)
    {
        var barBG = CreateChild(panel.transform, "BarBG", typeof(Image));
        var barBGRT = barBG.GetComponent<RectTransform>();
        barBGRT.anchorMin = barAnchorMin; barBGRT.anchorMax = barAnchorMax;
        barBGRT.offsetMin = Vector2.zero; barBGRT.offsetMax = Vector2.zero;
        barBG.GetComponent<Image>().color = BarBG;

        var fillGO = CreateChild(barBG.transform, "BarFill", typeof(Image));
        var fillRT = fillGO.GetComponent<RectTransform>();
        // The fill is pinned to the bar's left edge with anchorMax.x at 0, so its width follows
        // anchorMax.x. On a 600-unit bar, anchorMax.x 0.5 places the fill from 2 to 298 units, and
        // the 2-unit offsets keep it inset from the background edges.
        fillRT.anchorMin = Vector2.zero; fillRT.anchorMax = new Vector2(0, 1);
        fillRT.offsetMin = new Vector2(2, 2); fillRT.offsetMax = new Vector2(-2, -2);
        var fill = fillGO.GetComponent<Image>();
        fill.color = BarFill;

        var txtGO = CreateChild(panel.transform, "ProgressText", typeof(Text));
        var txtRT = txtGO.GetComponent<RectTransform>();
        txtRT.anchorMin = textAnchorMin; txtRT.anchorMax = textAnchorMax;
        txtRT.offsetMin = new Vector2(20, 0); txtRT.offsetMax = new Vector2(-20, 0);
        var txt = txtGO.GetComponent<Text>();
        // Starts empty, so nothing shows until the caller writes progress text.
        txt.text = "";
        txt.font = Resources.GetBuiltinResource<Font>("Arial.ttf");
        txt.fontSize = 20; txt.color = TextWhite; txt.alignment = TextAnchor.MiddleCenter;

        return (fill, txt);
    }

    // Scroll view: scrollable list. Returns (contentRT, scrollRect).
    public (RectTransform content, ScrollRect scrollRect) ScrollView(Vector2 anchorMin, Vector2 anchorMax)
    {
        // RectMask2D clips rows scrolled outside the view. The translucent Image gives the
        // ScrollRect a surface that takes drag and wheel events, even in the gaps between rows.
        var svGO = CreateChild(panel.transform, "ScrollView",
            typeof(ScrollRect), typeof(RectMask2D), typeof(Image));
        var svRT = svGO.GetComponent<RectTransform>();
        svRT.anchorMin = anchorMin; svRT.anchorMax = anchorMax;
        svRT.offsetMin = Vector2.zero; svRT.offsetMax = Vector2.zero;
        svGO.GetComponent<Image>().color = new Color(0.025f, 0.05f, 0.1f, 0.5f);

        var contentGO = CreateChild(svGO.transform, "Content",
            typeof(VerticalLayoutGroup), typeof(ContentSizeFitter));
        var contentRT = contentGO.GetComponent<RectTransform>();
        // Content hangs from the view's top edge and spans its width. With the pivot at the top,
        // height added by the size fitter grows downward, and a zero sizeDelta makes its width
        // equal the view's width.
        contentRT.anchorMin = new Vector2(0, 1);
        contentRT.anchorMax = new Vector2(1, 1);
        contentRT.pivot = new Vector2(0.5f, 1);
        contentRT.sizeDelta = Vector2.zero;

        var vlg = contentGO.GetComponent<VerticalLayoutGroup>();
        vlg.childAlignment = TextAnchor.UpperCenter;
        vlg.spacing = 8;
        vlg.padding = new RectOffset(8, 8, 8, 8);
        // With child control off, the group only positions rows and reads each row's own size, so
        // ListItem's sizeDelta decides the row height. For example, three 100-unit rows give 8 +
        // 100 + 8 + 100 + 8 + 100 + 8 = 332 units of content.
        vlg.childForceExpandWidth = false;
        vlg.childForceExpandHeight = false;
        vlg.childControlWidth = false;
        vlg.childControlHeight = false;

        var csf = contentGO.GetComponent<ContentSizeFitter>();
        // PreferredSize makes the content exactly as tall as the layout group's total, which tells
        // the ScrollRect how far it can scroll.
        csf.verticalFit = ContentSizeFitter.FitMode.PreferredSize;

        var scrollRect = svGO.GetComponent<ScrollRect>();
        scrollRect.content = contentRT;
        scrollRect.vertical = true;
        scrollRect.horizontal = false;
        // Clamped stops the content at its ends with no elastic overscroll. No viewport is
        // assigned, so the ScrollRect uses its own rect as the visible area.
        scrollRect.movementType = ScrollRect.MovementType.Clamped;

        return (contentRT, scrollRect);
    }

    // Create a list item: background + inner vertical layout for text lines.
    // Returns the root GO for you to add texts/button to.
    public static GameObject ListItem(Transform parent, int width = 640, int height = 100, Color? bgColor = null)
    {
        // Image needs a RectTransform, so one is added with it. The Button has no listener here
        // and is left for the caller to wire through GetComponent.
        var go = new GameObject("ListItem",
            typeof(Image), typeof(Button), typeof(LayoutElement));
        // worldPositionStays false keeps the local layout values instead of converting them for
        // the parent's transform.
        go.transform.SetParent(parent, false);
        var rt = go.GetComponent<RectTransform>();
        rt.sizeDelta = new Vector2(width, height);

        var layout = go.GetComponent<LayoutElement>();
        // These preferred and min sizes repeat the rect size for any layout that controls child
        // size; the ScrollView layout reads sizeDelta instead.
        layout.preferredWidth = width;
        layout.preferredHeight = height;
        layout.minHeight = height;

        var img = go.GetComponent<Image>();
        img.color = bgColor ?? new Color(0.04f, 0.09f, 0.18f, 0.9f);

        // Inner layout for text
        var innerGO = CreateChild(go.transform, "Content", typeof(VerticalLayoutGroup));
        // Stretched over the row with 18-unit side and 6-unit vertical insets. ListItemText finds
        // it by its name, Content.
        var innerRT = innerGO.GetComponent<RectTransform>();
        innerRT.anchorMin = Vector2.zero;
        innerRT.anchorMax = Vector2.one;
        innerRT.offsetMin = new Vector2(18, 6);
        innerRT.offsetMax = new Vector2(-18, -6);
        var ivlg = innerGO.GetComponent<VerticalLayoutGroup>();
        ivlg.childAlignment = TextAnchor.MiddleLeft;
        ivlg.spacing = 2;

        return go;
    }

    // Add a text line to a list item
    public static Text ListItemText(GameObject listItem, string text, int fontSize, Color color, TextAnchor align = TextAnchor.MiddleLeft)
    {
        // Only a direct child named Content is found. If it is absent, e.g. on an object not built
        // by ListItem, the text goes straight under the item.
        var parent = listItem.transform.Find("Content");
        if (parent == null) parent = listItem.transform;
        var go = CreateChild(parent, "Text", typeof(Text));
        var t = go.GetComponent<Text>();
        t.text = text;
        t.font = Resources.GetBuiltinResource<Font>("Arial.ttf");
        t.fontSize = fontSize;
        t.color = color;
        t.alignment = align;
        return t;
    }

    public void Destroy()
    {
        // Object.Destroy takes effect at the end of the frame and removes every child along with
        // the root. The null check, which in Unity also covers an already destroyed object, makes
        // repeat calls do nothing.
        if (modalGO != null) Object.Destroy(modalGO);
    }

    // --- internal helpers ---

    Button AddButton(string label, Color bgColor, Vector2 anchorMin, Vector2 anchorMax, UnityAction action)
    {
        // The label only goes into the object name. Zero offsets make the button fill its anchor
        // rect exactly.
        var btnGO = CreateChild(panel.transform, "Btn_" + label, typeof(Image), typeof(Button));
        var btnRT = btnGO.GetComponent<RectTransform>();
        btnRT.anchorMin = anchorMin; btnRT.anchorMax = anchorMax;
        btnRT.offsetMin = Vector2.zero; btnRT.offsetMax = Vector2.zero;
        btnGO.GetComponent<Image>().color = bgColor;

        var textGO = CreateChild(btnGO.transform, "Text", typeof(Text));
        SetFullStretch(textGO);
        var text = textGO.GetComponent<Text>();
        text.text = label;
        text.font = Resources.GetBuiltinResource<Font>("Arial.ttf");
        text.fontSize = 22; text.color = TextWhite; text.alignment = TextAnchor.MiddleCenter;

        var btn = btnGO.GetComponent<Button>();
        // The action is the only listener added here; the returned Button lets callers add more.
        btn.onClick.AddListener(action);
        return btn;
    }

    /// <summary>
    /// Adds the RectTransform before the requested components so UI components attach to a rect
    /// transform. RectTransform is skipped in the list so a second one is never added.
    /// </summary>
    static GameObject CreateChild(Transform parent, string name, params System.Type[] components)
    {
        var go = new GameObject(name);
        go.AddComponent<RectTransform>();
        foreach (var t in components)
            if (t != typeof(RectTransform)) go.AddComponent(t);
        // Parented only after the components are added, with worldPositionStays false so the child
        // starts at its default local placement inside the parent.
        go.transform.SetParent(parent, false);
        return go;
    }

    /// <summary>
    /// Anchors span the parent fully, and padH and padV are inset on both sides of each axis. For
    /// example, SetFullStretch(go, 12, 12) leaves 12 units free at every edge.
    /// </summary>
    static void SetFullStretch(GameObject go, float padH = 0, float padV = 0)
    {
        var rt = go.GetComponent<RectTransform>();
        rt.anchorMin = Vector2.zero; rt.anchorMax = Vector2.one;
        rt.offsetMin = new Vector2(padH, padV);
        rt.offsetMax = new Vector2(-padH, -padV);
    }
}
