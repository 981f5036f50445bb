/*
 * Keeps a slider, a text field and a FloatVariable in step for a simulated packet-loss setting.
 * Each control's SetValue handler clamps the entered value to 0..range and mirrors it into the
 * other control. In range, it stores the value divided by 100, so the default range of 100 maps
 * percentages to fractions from 0 to 1.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class Network_SimulatedPacketLoss : MonoBehaviour
{
    [SerializeField] FloatVariable value;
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
            value.Variable = range / 100;
        }
        else if (x.value < 0)
        {
            inputField.text = 0.ToString();
            slider.value = 0;
            value.Variable = 0;
        }
        else
        {
            // Example: a slider value of 25 stores 0.25 and writes "25" into the text field.
            value.Variable = x.value / 100f;
            inputField.text = x.value.ToString();
        }
    }

    public void SetValue(TMP_InputField x)
    {
        if (int.Parse(x.text) > range)
        {
            inputField.text = range.ToString();
            slider.value = range;
            value.Variable = range / 100;
        }
        else if (int.Parse(x.text) < 0)
        {
            inputField.text = 0.ToString();
            slider.value = 0;
            value.Variable = 0;
        }
        else
        {
            // Example: the text "40" stores 0.4 and moves the slider to 40.
            value.Variable = float.Parse(x.text) / 100f;
            slider.value = (int.Parse(x.text));
        }
    }
}
