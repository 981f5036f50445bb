/*
 * Scales a UI element in and out along an AnimationCurve. Toggle sets whether the timer runs
 * forward or back, and Update moves the timer by frame time in that direction, kept between 0 and
 * duration. ScaleText multiplies the starting scale by the curve value at timer / duration.
 */
using UnityEngine;
using UnityEngine.UI;


public class PopUpText : MonoBehaviour {


    [SerializeField] private AnimationCurve popUpSize;
    [SerializeField] private float duration = 1f;
    [SerializeField] private float timer;
    private Vector3 defaultScale;
    private RectTransform rect;
    private Text text;
    [SerializeField] private bool onOff;
    /// <summary>
    /// 1 moves toward the end of the curve and -1 moves back toward its start.
    /// </summary>
    private int direction = -1;

    /********* Unity standard methods *********/
    void Start ()
    {
        rect = GetComponent<RectTransform>();
        defaultScale = rect.localScale;
        // Applies the inspector's onOff and sets the scale at once, before the first Update.
        Toggle(onOff);
        ScaleText();
    }
	

	void Update () {
        UpdateTimer();
        ScaleText();

    }


    /********* Pubbbbblic methods *********/
    public void Toggle(bool value)
    {
        if(value)
            direction = 1;
        else if (!value)
            direction = -1;

        onOff = value;
    }


    /********* Private methods *********/
    private void UpdateTimer()
    {
        timer += (Time.deltaTime * direction);
        timer = Mathf.Clamp(timer, 0, duration);
    }
    private void ScaleText()
    {
        // With duration 1 and timer 0.25 the curve is sampled at 0.25; a timer of 0 or of duration
        // samples its two ends.
        float rationOfDuration = timer / duration;
        float size = popUpSize.Evaluate(rationOfDuration);
        rect.localScale = defaultScale * size;
    }


    public void SetColor(Color color)
    {
        // Looked up on first use, so the color can be set or read before Start runs.
        if (text == null)
            text = GetComponent<Text>();

        text.color = color;
    }
    public Color GetColor()
    {
        if (text == null)
            text = GetComponent<Text>();

        return text.color;
    }
}
