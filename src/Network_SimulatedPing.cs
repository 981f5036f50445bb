/*
 * Keeps a slider, a text field and an IntVariable in step for a simulated ping setting. Each
 * control's SetValue handler clamps the entered value to 0..range and mirrors it into the other
 * control. The stored value is a whole number, not scaled.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class Network_SimulatedPing : MonoBehaviour
{
    [SerializeField] IntVariable value;
    [SerializeField] TMP_InputField inputField;
    [SerializeField] Slider slider;
    [SerializeField] private int range = 100;

    private void Start()
    {
        inputField.text = 0.ToString();
        slider.minValue = 0;
        slider.maxValue = range;
        slider.value = 0;
    }

    public void SetValue(Slider x)
    {
        if (x.value > range)
        {
            inputField.text = range.ToString();
            slider.value = range;
            value.Variable = range;
        }
        else if (x.value < 0)
        {
            inputField.text = 0.ToString();
            slider.value = 0;
            value.Variable = 0;
        }
        else
        {
            // Ping is stored as the slider's number itself, not divided by 100 like the
            // packet-loss setting.
            value.Variable = (int) x.value;
            // SetTextWithoutNotify writes the field without raising its value-changed event, so
            // the field's own handler is not triggered by this update.
            inputField.SetTextWithoutNotify(x.value.ToString());
        }
    }

    public void SetValue(TMP_InputField x)
    {
        if (int.Parse(x.text) > range)
        {
            inputField.text = range.ToString();
            slider.value = range;
            value.Variable = range;
        }
        else if (int.Parse(x.text) < 0)
        {
            inputField.text = 0.ToString();
            slider.value = 0;
            value.Variable = 0;
        }
        else
        {
            value.Variable = int.Parse(x.text);
            slider.value = (int.Parse(x.text));
        }
    }
}
