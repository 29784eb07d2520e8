/*
 * Updates the device firmware over BLE. StartOTAUpdate lists the .bin files in a Download folder
 * and shows them in a modal. Tapping one closes the modal and starts SendFirmware. SendFirmware
 * reads the whole image and sends it in fixed-size chunks through stateMachine.SendAndWait,
 * checking each reply for its expected acknowledgement. While it runs it holds
 * stateMachine.SendingData true, and it reports success or failure with stateMachine.ShowMessage.
 */
using System;
using System.Collections;
using System.IO;
using UnityEngine;
using UnityEngine.UI;

// Actualización de firmware del equipo por BLE: elige un .bin de la carpeta Download y lo envía
// por partes (+OTA_START con el tamaño, +OTA_DATA en base64, +OTA_END), esperando cada respuesta.
public class OTAUpdater : MonoBehaviour
{
    /// <summary>
    /// These are raw bytes per chunk before base64 encoding. A full chunk of 128 bytes becomes 172
    /// base64 characters, from 43 groups of 4.
    /// </summary>
    private const int chunkSize = 128;
    private stateMachine sm;
    private ModalBuilder modal;

    public void StartOTAUpdate()
    {
        sm = GetComponent<stateMachine>();
        // The folder is a sibling of persistentDataPath, named Download inside its parent
        // directory.
        string downloadFolder = Path.Combine(Path.GetDirectoryName(Application.persistentDataPath), "Download");
        // A missing folder gives an empty list, so the modal shows the "not found" text instead of
        // throwing.
        string[] files = Directory.Exists(downloadFolder) ? Directory.GetFiles(downloadFolder, "*.bin") : new string[0];

        modal = ModalBuilder.Create("OTAModal", 680, 700);
        modal.Title("Actualización de firmware");
        modal.Separator(0.86f);
        if (files.Length == 0)
        {
            modal.Body("No se encontraron archivos de firmware (.bin) en la carpeta Download.", new Vector2(0, 0.2f), new Vector2(1, 0.85f));
        }
        else
        {
            modal.Body("Seleccioná el archivo de firmware:", new Vector2(0, 0.76f), new Vector2(1, 0.85f));
            var list = modal.ScrollView(new Vector2(0.05f, 0.2f), new Vector2(0.95f, 0.75f));
            foreach (string file in files)
            {
                GameObject item = ModalBuilder.ListItem(list.content, 580, 80);
                ModalBuilder.ListItemText(item, Path.GetFileName(file), 22, Color.white);
                ModalBuilder.ListItemText(item, new FileInfo(file).Length + " bytes", 16, Color.gray);
                // Each listener captures its own file. The foreach variable is fresh per
                // iteration, so every row sends the file it shows.
                item.GetComponent<Button>().onClick.AddListener(() =>
                {
                    modal.Destroy();
                    StartCoroutine(SendFirmware(file));
                });
            }
        }
        modal.ButtonSecondary("Cancelar", new Vector2(0.3f, 0.04f), new Vector2(0.7f, 0.14f), () => modal.Destroy());
    }

    private IEnumerator SendFirmware(string path)
    {
        byte[] image = File.ReadAllBytes(path);
        ModalBuilder progress = ModalBuilder.Create("OTAProgress", 600, 260, 90);
        progress.Title("Actualizando firmware");
        var bar = progress.ProgressBar(new Vector2(0.08f, 0.42f), new Vector2(0.92f, 0.58f), new Vector2(0, 0.12f), new Vector2(1, 0.38f));
        // This stops the main menu's +BAS_DATA polling, so those messages do not compete with the
        // OTA replies.
        sm.SendingData = true;

        bool ok = true;
        yield return sm.SendAndWait("+OTA_START:size=" + image.Length + ";\n$$ENDBLE$$");
        ok = sm.LastReplyContains("+OTA_START_OK");
        // The loop stops at the first chunk whose reply lacks +OTA_DATA_OK, and then +OTA_END is
        // skipped.
        for (int sent = 0; ok && sent < image.Length; sent += chunkSize)
        {
            // The last chunk is shorter. For example, a 300-byte image is sent as 128, 128 and 44
            // bytes.
            int length = Math.Min(chunkSize, image.Length - sent);
            yield return sm.SendAndWait("+OTA_DATA:" + Convert.ToBase64String(image, sent, length) + ";\n$$ENDBLE$$");
            ok = sm.LastReplyContains("+OTA_DATA_OK");
            // The fill width is the fraction already sent. After the second of those chunks it is
            // 256/300 ≈ 0.85.
            bar.fill.rectTransform.anchorMax = new Vector2((float)(sent + length) / image.Length, 1);
            bar.text.text = "Enviando " + (sent + length) + " de " + image.Length + " bytes";
        }
        if (ok)
        {
            // The end step gets a 20-second timeout instead of the default 8.
            yield return sm.SendAndWait("+OTA_END;\n$$ENDBLE$$", 20f);
            ok = sm.LastReplyContains("+OTA_END_OK");
        }

        progress.Destroy();
        // SendingData is reset on both outcomes so that main menu polling resumes.
        sm.SendingData = false;
        if (ok)
            sm.ShowMessage("Firmware actualizado con éxito.", UITheme.Success, 4f);
        else
            sm.ShowMessage("Error en la actualización de firmware.", UITheme.Error, 4f);
    }
}
