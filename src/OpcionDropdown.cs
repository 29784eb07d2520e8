// Opción de DropdownConValor: el texto que se ve y el valor que se envía al equipo.
[System.Serializable]
public class OpcionDropdown
{
    public string textoVisible;
    public int valorInterno;
}
