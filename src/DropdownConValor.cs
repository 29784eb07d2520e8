/*
 * Fills the Dropdown on the same GameObject with the OpcionDropdown entries from the Inspector,
 * maps each option index to its internal integer, and turns selections back into those integers
 * for callers and listeners. Setup runs lazily and at most once, from Start or from the first
 * getter or setter, so SetValor works even before Start. After setup, user changes go through
 * OnDropdownChanged, which raises onValorCambiado with the mapped value instead of the index.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class DropdownConValor : MonoBehaviour
{
    [Tooltip("El componente Dropdown de Unity que queremos controlar")]
    private Dropdown dropdown;

    // Opciones personalizadas con texto visible y valor interno
    [Tooltip("Opciones personalizadas con texto visible y valor interno")]
    public List<OpcionDropdown> opciones = new List<OpcionDropdown>();

    /// <summary>
    /// Keys are option indices and values are valorInterno, so options with values 10 and 20 give
    /// {0:10, 1:20}.
    /// </summary>
    private Dictionary<int, int> valoresPorIndice = new Dictionary<int, int>();

    // Evento que se dispara cuando cambia la selección
    public ValorCambiadoEvent onValorCambiado;

    [System.Serializable]
    public class ValorCambiadoEvent : UnityEngine.Events.UnityEvent<int> { }

    private bool initialized;

    void Start()
    {
        EnsureInitialized();
    }

    private void EnsureInitialized()
    {
        if (initialized)
            return;

        // The flag is set before the Dropdown lookup, so when no Dropdown is found nothing
        // retries, and every public method returns its default.
        initialized = true;

        dropdown = GetComponent<Dropdown>();
        if (dropdown == null)
            return;

        // Limpiamos opciones previas
        dropdown.options.Clear();
        // Clearing both together keeps the map aligned with the options that follow.
        valoresPorIndice.Clear();

        // Cargamos opciones personalizadas
        for (int i = 0; i < opciones.Count; i++)
        {
            dropdown.options.Add(new Dropdown.OptionData(opciones[i].textoVisible));
            valoresPorIndice[i] = opciones[i].valorInterno;
        }

        // Suscribimos al evento
        dropdown.onValueChanged.AddListener(OnDropdownChanged);

        // Actualizamos visualmente
        dropdown.RefreshShownValue();
    }

    private void OnDropdownChanged(int index)
    {
        // An index with no mapping raises no event.
        if (valoresPorIndice.TryGetValue(index, out int valor))
        {
            Debug.Log($"Seleccionaste: {dropdown.options[index].text}, valor: {valor}");
            onValorCambiado?.Invoke(valor);
        }
    }

    public int GetValorSeleccionado()
    {
        EnsureInitialized();

        // -1 is returned when there is no Dropdown or the current index has no mapping.
        if (dropdown == null)
            return -1;

        if (!valoresPorIndice.ContainsKey(dropdown.value))
            return -1;

        return valoresPorIndice[dropdown.value];
    }

    public string GetTextoSeleccionado()
    {
        EnsureInitialized();

        if (dropdown == null || dropdown.value >= dropdown.options.Count)
            return "";

        return dropdown.options[dropdown.value].text;
    }

    public void SetValor(int valor)
    {
        EnsureInitialized();

        if (dropdown == null)
            return;

        // If several options share a valorInterno, the first matching entry the enumeration meets
        // is selected.
        foreach (var kvp in valoresPorIndice)
        {
            if (kvp.Value == valor)
            {
                // Setting Dropdown.value raises onValueChanged when the index changes, so this
                // also reaches OnDropdownChanged and onValorCambiado.
                dropdown.value = kvp.Key;
                dropdown.RefreshShownValue();
                return;
            }
        }
        Debug.LogWarning("Valor no encontrado en el dropdown: " + valor);
    }
}
