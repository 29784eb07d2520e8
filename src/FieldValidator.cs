/*
 * Gathers failures from chained checks on InputFields and reports them all at once in IsValid,
 * with one MessageCanvas listing every message and, when a MonoBehaviour is passed, a timed tint
 * on each failed field's Image. Each check appends to errors and failedFields and returns this, so
 * calls chain like NotEmpty(...).IntRange(...).IsValid(this). IsValid clears both lists, so an
 * instance can be reused for another round. The highlight bookkeeping is static and shared by all
 * instances, so overlapping highlights on one field restore its colour only when the last one
 * ends.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;

public class FieldValidator
{
    private static readonly Color errorFieldColor = new Color(0.4f, 0.05f, 0.05f, 0.9f);
    private static readonly float errorHighlightDuration = 3f;
    // Color original de cada campo resaltado y cuántos resaltados tiene en curso
    private static readonly Dictionary<Image, Color> originalColors = new Dictionary<Image, Color>();
    private static readonly Dictionary<Image, int> activeHighlights = new Dictionary<Image, int>();

    private GameObject messageCanvasPrefab;
    private List<string> errors = new List<string>();
    private List<InputField> failedFields = new List<InputField>();

    public FieldValidator(GameObject messagePrefab)
    {
        messageCanvasPrefab = messagePrefab;
    }

    public FieldValidator NotEmpty(InputField field, string fieldName)
    {
        // A null field records no error, so it passes silently.
        if (field == null) return this;
        if (string.IsNullOrWhiteSpace(field.text))
        {
            errors.Add($"{fieldName} no puede estar vacío.");
            // A field that fails several checks is added once per failure, and each entry starts
            // its own highlight.
            failedFields.Add(field);
        }
        return this;
    }

    public FieldValidator IsInt(InputField field, string fieldName)
    {
        if (field == null) return this;
        if (string.IsNullOrWhiteSpace(field.text))
        {
            errors.Add($"{fieldName} no puede estar vacío.");
            failedFields.Add(field);
        }
        else if (!int.TryParse(field.text.Trim(), out _))
        {
            errors.Add($"{fieldName} debe ser un número entero.");
            failedFields.Add(field);
        }
        return this;
    }

    public FieldValidator IntRange(InputField field, string fieldName, int min, int max)
    {
        if (field == null) return this;
        if (string.IsNullOrWhiteSpace(field.text))
        {
            errors.Add($"{fieldName} no puede estar vacío.");
            failedFields.Add(field);
        }
        else if (!int.TryParse(field.text.Trim(), out int val))
        {
            errors.Add($"{fieldName} debe ser un número entero.");
            failedFields.Add(field);
        }
        else if (val < min || val > max)
        {
            errors.Add($"{fieldName} debe estar entre {min} y {max}.");
            failedFields.Add(field);
        }
        return this;
    }

    public FieldValidator IsFloat(InputField field, string fieldName)
    {
        if (field == null) return this;
        if (string.IsNullOrWhiteSpace(field.text))
        {
            errors.Add($"{fieldName} no puede estar vacío.");
            failedFields.Add(field);
        }
        else if (!float.TryParse(field.text.Trim().Replace(",", "."),
                                  NumberStyles.Float,
                                  CultureInfo.InvariantCulture, out _))
        {
            // Commas become dots before the invariant-culture parse, so "3,5" and "3.5" both read
            // as 3.5, but "1,000.5" becomes "1.000.5" and fails.
            errors.Add($"{fieldName} debe ser un número válido.");
            failedFields.Add(field);
        }
        return this;
    }

    public FieldValidator FloatRange(InputField field, string fieldName, float min, float max)
    {
        if (field == null) return this;
        if (string.IsNullOrWhiteSpace(field.text))
        {
            errors.Add($"{fieldName} no puede estar vacío.");
            failedFields.Add(field);
        }
        else if (!float.TryParse(field.text.Trim().Replace(",", "."),
                                  NumberStyles.Float,
                                  CultureInfo.InvariantCulture, out float val))
        {
            errors.Add($"{fieldName} debe ser un número válido.");
            failedFields.Add(field);
        }
        else if (val < min || val > max)
        {
            // Both bounds are inclusive: with min 0 and max 1, the values 0 and 1 pass.
            errors.Add($"{fieldName} debe estar entre {min} y {max}.");
            failedFields.Add(field);
        }
        return this;
    }

    public FieldValidator NumericLength(InputField field, string fieldName, int length)
    {
        if (field == null) return this;
        // Length is counted after trimming, so " 1234 " passes a length of 4.
        string txt = field.text.Trim();
        if (string.IsNullOrWhiteSpace(txt))
        {
            errors.Add($"{fieldName} no puede estar vacío.");
            failedFields.Add(field);
        }
        else if (txt.Length != length)
        {
            errors.Add($"{fieldName} debe tener {length} caracteres.");
            failedFields.Add(field);
        }
        else
        {
            foreach (char c in txt)
            {
                // char.IsDigit also accepts Unicode decimal digits outside 0-9.
                if (!char.IsDigit(c))
                {
                    errors.Add($"{fieldName} debe contener solo números.");
                    failedFields.Add(field);
                    // Breaking after the first non-digit keeps this to one message per field.
                    break;
                }
            }
        }
        return this;
    }

    public FieldValidator IpOctet(InputField field, string fieldName)
    {
        // The range is inclusive, so 0 and 255 pass and 256 fails.
        return IntRange(field, fieldName, 0, 255);
    }

    public bool IsValid(MonoBehaviour caller = null)
    {
        if (errors.Count == 0) return true;

        if (messageCanvasPrefab != null)
        {
            // The canvas is created at the origin with no parent and destroys itself after its
            // TimeOut.
            var obj = Object.Instantiate(messageCanvasPrefab, Vector2.zero, Quaternion.identity);
            var msg = obj.GetComponent<MessageCanvas>();
            if (msg != null)
            {
                msg.BackgroundImage.color = UITheme.Error;
                msg.MessageText.text = string.Join("\n", errors.ToArray());
                // The value is set before MessageCanvas.Start runs on a later frame, so the slider
                // maximum picks up 4 instead of the prefab's value.
                msg.TimeOut = 4f;
            }
        }

        // Coroutines need a MonoBehaviour host, so without a caller no fields are highlighted.
        if (caller != null)
        {
            foreach (var f in failedFields)
            {
                if (f != null)
                    caller.StartCoroutine(HighlightField(f));
            }
        }

        errors.Clear();
        failedFields.Clear();
        return false;
    }

    private IEnumerator HighlightField(InputField field)
    {
        var bg = field.GetComponent<Image>();
        if (bg == null) yield break;
        // The original colour is stored only for the first active highlight; a later one would
        // otherwise save the error colour as original.
        if (!originalColors.ContainsKey(bg))
            originalColors[bg] = bg.color;
        // A first highlight sets the count to 1, and a second one on the same Image before the
        // first ends makes it 2.
        activeHighlights[bg] = activeHighlights.TryGetValue(bg, out int count) ? count + 1 : 1;
        bg.color = errorFieldColor;
        yield return new WaitForSeconds(errorHighlightDuration);
        // With two overlapping highlights, the first to finish lowers the count to 1 and leaves
        // the field tinted, and the second lowers it to 0 and restores the colour.
        if (--activeHighlights[bg] > 0)
            yield break;
        bg.color = originalColors[bg];
        originalColors.Remove(bg);
        activeHighlights.Remove(bg);
    }
}
