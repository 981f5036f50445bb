/*
 * Floats a text upward when enabled, fading a CanvasGroup if one is present and scaling by a curve
 * over duration steps, then destroys its GameObject. Setters let a spawner set the text, screen
 * position and color.
 */
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.UI;

public class FloatingText : MonoBehaviour
{
    [Header("Duration")]
    [SerializeField]
    private float duration = 1;
    [Header("Speed")]
    [SerializeField]
    private float speed = 1;
    [Header("Animation Curve")]
    [SerializeField]
    private AnimationCurve animCurve;

    private Vector3 originScale;

    [Header("Text")]
    [SerializeField] private TextMeshProUGUI text;
    [SerializeField] private RectTransform rect;

    private void OnEnable()
    {
        // The scale captured on enable is the base that the curve multiplies.
        originScale = transform.localScale;
        StartCoroutine(StartFloating());
    }

    public void SetText (string text) {
        this.text.text = text;
    }

    public void SetPosition (Vector3 position) {
        rect.position = position;
    }

    public void SetColor (Color color) {
        this.text.color = color;
    }

    IEnumerator StartFloating()
    {
        float timer = 0;
        while (timer < duration)
        {
            // Steps by fixedDeltaTime per frame rather than by real frame time. At a 0.02 step and
            // 60 fps, a duration of 1 takes 50 frames, about 0.83 s.
            transform.position += new Vector3(0, Time.fixedDeltaTime * speed, 0);
            if (GetComponent<CanvasGroup>() != null)
                GetComponent<CanvasGroup>().alpha = 1-(timer / duration);
            transform.localScale = originScale * animCurve.Evaluate(timer / duration);
            timer += Time.fixedDeltaTime;
            yield return null;
        }
        Destroy(gameObject);
    }

}
