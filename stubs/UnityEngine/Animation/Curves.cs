// Stand-in for UnityEngine AnimationCurve and Gradient: Evaluate interpolates over the keys (Hermite between curve keys, linear between gradient keys), clamped at the ends.
namespace UnityEngine
{
    public struct Keyframe
    {
        public Keyframe(float time, float value) : this(time, value, 0f, 0f)
        {
        }

        public Keyframe(float time, float value, float inTangent, float outTangent)
        {
            this.time = time;
            this.value = value;
            this.inTangent = inTangent;
            this.outTangent = outTangent;
        }

        public float time { get; set; }

        public float value { get; set; }

        public float inTangent { get; set; }

        public float outTangent { get; set; }
    }

    public class AnimationCurve
    {
        private readonly Keyframe[] keys;

        public AnimationCurve(params Keyframe[] keys)
        {
            // Keeps the caller's array, so later writes to it change the curve, and Evaluate needs
            // the keys in ascending time; Unity copies the keys.
            this.keys = keys;
        }

        public float Evaluate(float time)
        {
            if (keys.Length == 0)
            {
                return 0f;
            }
            if (time <= keys[0].time)
            {
                return keys[0].value;
            }
            for (int i = 1; i < keys.Length; i++)
            {
                Keyframe a = keys[i - 1];
                Keyframe b = keys[i];
                if (time <= b.time)
                {
                    float span = b.time - a.time;
                    float t = (time - a.time) / span;
                    float t2 = t * t;
                    float t3 = t2 * t;
                    return (2f * t3 - 3f * t2 + 1f) * a.value
                        + (t3 - 2f * t2 + t) * span * a.outTangent
                        + (-2f * t3 + 3f * t2) * b.value
                        + (t3 - t2) * span * b.inTangent;
                }
            }
            return keys[keys.Length - 1].value;
        }
    }

    public struct GradientColorKey
    {
        public GradientColorKey(Color col, float time)
        {
            color = col;
            this.time = time;
        }

        public Color color;
        public float time;
    }

    public struct GradientAlphaKey
    {
        public GradientAlphaKey(float alpha, float time)
        {
            this.alpha = alpha;
            this.time = time;
        }

        public float alpha;
        public float time;
    }

    public class Gradient
    {
        /// <summary>
        /// The getter hands out the stored array, so changing its elements changes the gradient;
        /// Unity's getter returns a copy.
        /// </summary>
        public GradientColorKey[] colorKeys { get; set; } = { new GradientColorKey(Color.white, 0f), new GradientColorKey(Color.white, 1f) };

        public GradientAlphaKey[] alphaKeys { get; set; } = { new GradientAlphaKey(1f, 0f), new GradientAlphaKey(1f, 1f) };

        public Color Evaluate(float time)
        {
            Color color = colorKeys[colorKeys.Length - 1].color;
            for (int i = 0; i < colorKeys.Length; i++)
            {
                if (time <= colorKeys[i].time)
                {
                    color = i == 0 ? colorKeys[0].color : Color.Lerp(colorKeys[i - 1].color, colorKeys[i].color, (time - colorKeys[i - 1].time) / (colorKeys[i].time - colorKeys[i - 1].time));
                    break;
                }
            }
            float alpha = alphaKeys[alphaKeys.Length - 1].alpha;
            for (int i = 0; i < alphaKeys.Length; i++)
            {
                if (time <= alphaKeys[i].time)
                {
                    alpha = i == 0 ? alphaKeys[0].alpha : Mathf.Lerp(alphaKeys[i - 1].alpha, alphaKeys[i].alpha, (time - alphaKeys[i - 1].time) / (alphaKeys[i].time - alphaKeys[i - 1].time));
                    break;
                }
            }
            color.a = alpha;
            return color;
        }
    }
}
