using UnityEngine;

// Colores comunes de la interfaz (mensajes y paneles), en la paleta de ModalBuilder.
public static class UITheme
{
    public static readonly Color Error = new Color(0.55f, 0.12f, 0.12f, 0.95f);
    public static readonly Color Success = new Color(0.08f, 0.45f, 0.25f, 0.95f);
    public static readonly Color Warning = new Color(0.7f, 0.45f, 0.05f, 0.95f);
    public static readonly Color BGPanel = new Color(0.055f, 0.12f, 0.22f, 0.98f);
    public static readonly Color BGInput = new Color(0.04f, 0.08f, 0.14f, 0.95f);
    public static readonly Color BGButton = new Color(0f, 0.5f, 0.65f, 0.9f);
}
