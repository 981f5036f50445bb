// Stand-in for UnityEngine Rendering.PostProcessing: profiles keep their effect settings and parameter values, volumes their profile, the layer its antialiasing mode; nothing is drawn.
using System.Collections.Generic;

namespace UnityEngine.Rendering.PostProcessing
{
    public class ParameterOverride<T>
    {
        public T value;

        public static implicit operator T(ParameterOverride<T> prop)
        {
            return prop.value;
        }
    }

    public class BoolParameter : ParameterOverride<bool>
    {
    }

    public class FloatParameter : ParameterOverride<float>
    {
    }

    public class PostProcessEffectSettings : ScriptableObject
    {
        public BoolParameter enabled = new BoolParameter();
    }

    public class AmbientOcclusion : PostProcessEffectSettings
    {
    }

    public class Bloom : PostProcessEffectSettings
    {
    }

    public class ChromaticAberration : PostProcessEffectSettings
    {
        public FloatParameter intensity = new FloatParameter();
    }

    public class Vignette : PostProcessEffectSettings
    {
        public FloatParameter intensity = new FloatParameter();
        public FloatParameter smoothness = new FloatParameter { value = 0.2f };
    }

    public class PostProcessProfile : ScriptableObject
    {
        private readonly List<PostProcessEffectSettings> settings = new List<PostProcessEffectSettings>();

        public T AddSettings<T>() where T : PostProcessEffectSettings
        {
            T setting = CreateInstance<T>();
            setting.enabled.value = true;
            settings.Add(setting);
            return setting;
        }

        public T GetSetting<T>() where T : PostProcessEffectSettings
        {
            foreach (PostProcessEffectSettings setting in settings)
            {
                if (setting is T typed)
                {
                    return typed;
                }
            }
            return null;
        }
    }

    public class PostProcessVolume : MonoBehaviour
    {
        /// <summary>
        /// Unset, this reads null, unlike the package, whose getter builds a profile on first read.
        /// </summary>
        [field: SerializeField]
        public PostProcessProfile profile { get; set; }
    }

    public class PostProcessLayer : MonoBehaviour
    {
        /// <summary>
        /// Only None and FXAA here, unlike the package, which also offers SMAA and TAA.
        /// </summary>
        public enum Antialiasing
        {
            None,
            FastApproximateAntialiasing
        }

        public Antialiasing antialiasingMode = Antialiasing.None;
    }
}
