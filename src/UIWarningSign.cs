/*
 * Shows a warning sign on the canvas when the train crossing closes and hides it when it opens,
 * keeping it level with the train on screen. ShowSign scales the sign in over half a second along
 * OnOffCurve, then may start blink coroutines that repeat while active stays true. HideSign scales
 * the sign down over one second. Update places the sign each frame at the train's screen height,
 * near the left or right edge or at the center.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIWarningSign : MonoBehaviour
{
    private Vector3 trainCanvasPos;

    [Header("Train"), SerializeField]
    private Transform train;
    [SerializeField]
    private TrainCrossing trainCrossing;

    [Header("Left or Right side?"), SerializeField]
    private bool leftSide = true, rightSide;

    [Header("Animation Curve"), SerializeField]
    private AnimationCurve OnOffCurve;

    [SerializeField]
    private bool blinkAlpha;
    [SerializeField]
    private AnimationCurve alphaBlinkCurve;

    [SerializeField]
    private bool blinkScale;
    [SerializeField]
    private AnimationCurve scaleBlinkCurve;

    private CanvasGroup canvasGroup;

    private bool active;

    private Vector3 originScale;

    private Camera mainCamera;

    private void Start()
    {
        mainCamera = Camera.main;

        canvasGroup = GetComponent<CanvasGroup>();
        // The sign stays invisible until Activation sets alpha to 1; Deactivation only scales it
        // down and leaves alpha unchanged.
        canvasGroup.alpha = 0;
        // The show and blink scales are all multiples of this starting scale.
        originScale = transform.localScale;
    }

    // OnClose shows the sign and OnOpen hides it. OnDisable undoes both, so a disabled sign
    // gets no further calls until it is enabled again.
    private void OnEnable()
    {
        trainCrossing.OnOpen += HideSign;
        trainCrossing.OnClose += ShowSign;
    }

    private void OnDisable()
    {
        trainCrossing.OnOpen -= HideSign;
        trainCrossing.OnClose -= ShowSign;
    }

    public void ShowSign()
    {
        active = true;

        StartCoroutine(Activation());
    }

    public void HideSign()
    {
        active = false;

        StartCoroutine(Deactivation());
    }

    private System.Collections.IEnumerator Activation() //SCALING UP (ACTIVATION)
    {
        float timer = 0;
        transform.localScale = originScale * OnOffCurve.Evaluate(0);
        canvasGroup.alpha = 1;
        // The loop ends once half a second has passed; a timer of 0.25 samples the curve at 0.5.
        while (timer < 0.5f)
        {
            transform.localScale = originScale * OnOffCurve.Evaluate(timer / 0.5f);
            timer += Time.deltaTime;
            yield return null;
        }

        // The blinks start only after the scale-in has finished.
        if (blinkAlpha)
        {
            StartCoroutine(BlinkAlpha());
        }

        if (blinkScale)
        {
            StartCoroutine(BlinkScale());
        }
    }

    private System.Collections.IEnumerator Deactivation() //SCALING DOWN (DE-ACTIVATION)
    {
        float timer = 0;
        // Deactivation shrinks from the current size, so hiding during a scale blink starts from
        // the blink's size.
        Vector3 currentScale = transform.localScale;
        while (timer < 1)
        {
            // At timer 0 the curve is sampled at 1, the full-size end, and the sample moves toward
            // 0.
            transform.localScale = currentScale * OnOffCurve.Evaluate(1 - (timer / 1));
            timer += Time.deltaTime;
            yield return null;
        }
    }

    private System.Collections.IEnumerator BlinkAlpha()
    {
        float timer = 0;
        while (timer < 3)
        {
            canvasGroup.alpha = alphaBlinkCurve.Evaluate(timer / 3);
            timer += Time.deltaTime;
            yield return null;
        }

        // Restarts itself while active is set; after HideSign it finishes its current three-second
        // cycle and stops.
        if (active)
        {
            StartCoroutine(BlinkAlpha());
        }
    }

    private System.Collections.IEnumerator BlinkScale()
    {
        float timer = 0;
        while (timer < 1)
        {
            transform.localScale = originScale * scaleBlinkCurve.Evaluate(timer / 1);
            timer += Time.deltaTime;
            yield return null;
        }

        if (active)
        {
            StartCoroutine(BlinkScale());
        }
    }

    void Update()
    {
        Vector3 worldTrainPos = train.position;
        // WorldToScreenPoint returns pixel coordinates; only the y value is used below.
        trainCanvasPos = RectTransformUtility.WorldToScreenPoint(mainCamera, worldTrainPos);

        RectTransform rect = GetComponent<RectTransform>();

        Vector3 pos;
        float wallSpace = 5f; //How close to the wall it will be (in %)

        // leftSide wins if both flags are set. On a screen 1920 pixels wide, the left position is
        // 96 pixels and the right is 1824.
        if (leftSide)
        {
            pos = new Vector3(Screen.width * wallSpace / 100, trainCanvasPos.y, 0);
        }
        else if (rightSide)
        {
            pos = new Vector3(Screen.width - (Screen.width * wallSpace / 100), trainCanvasPos.y, 0);
        }
        else
        {
            pos = new Vector3(Screen.width / 2, trainCanvasPos.y, 0);
        }

        rect.position = pos;
    }
}
