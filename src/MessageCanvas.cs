/*
 * Shows a timed message by advancing Elapsed each frame on TimeSlider from zero toward TimeOut,
 * then destroys its own GameObject once Elapsed exceeds TimeOut.
 */
using UnityEngine;
using UnityEngine.UI;

public class MessageCanvas : MonoBehaviour
{
    public float TimeOut = 3f;
    public Text MessageText;
    public Slider TimeSlider;
    public Image BackgroundImage;
    
    private float Elapsed;

    void Start()
    {
        TimeSlider.maxValue = TimeOut;
        TimeSlider.minValue = 0.0f;
    }

    void Update()
    {
        Elapsed += Time.deltaTime;
        TimeSlider.value = Elapsed;
        if (Elapsed > TimeOut)
        {
            Destroy(gameObject);
        }
    }
}
