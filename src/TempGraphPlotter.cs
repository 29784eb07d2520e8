using System.Collections.Generic;
using System.Linq;
using UnityEngine;

// Dibuja la serie de temperaturas dentro de su RectTransform con un LineRenderer:
// un punto por lectura, escalado entre el mínimo y el máximo de la serie.
public class TempGraphPlotter : MonoBehaviour
{
    public LineRenderer lineRenderer;
    public float lineWidth = 2f;

    public void PlotData(List<float> values)
    {
        if (lineRenderer == null)
        {
            lineRenderer = GetComponent<LineRenderer>();
            if (lineRenderer == null)
                lineRenderer = gameObject.AddComponent<LineRenderer>();
            lineRenderer.useWorldSpace = false;
            lineRenderer.startWidth = lineWidth;
            lineRenderer.endWidth = lineWidth;
        }

        lineRenderer.positionCount = values.Count;
        if (values.Count == 0)
            return;

        Rect area = GetComponent<RectTransform>().rect;
        float min = values.Min();
        float max = values.Max();
        for (int i = 0; i < values.Count; i++)
        {
            float x = values.Count > 1 ? area.xMin + area.width * i / (values.Count - 1) : area.xMin + area.width / 2f;
            float y = max > min ? area.yMin + area.height * (values[i] - min) / (max - min) : area.yMin + area.height / 2f;
            lineRenderer.SetPosition(i, new Vector3(x, y, 0));
        }
    }
}
