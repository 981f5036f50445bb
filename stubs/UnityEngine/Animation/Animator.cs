// Stand-in for UnityEngine Animator: it keeps its controller and the parameters and triggers set on it; no state machine runs.
using System.Collections.Generic;

namespace UnityEngine
{
    public class RuntimeAnimatorController : Object
    {
    }

    public class AnimationClip : Object
    {
    }

    public class AnimatorOverrideController : RuntimeAnimatorController
    {
        private readonly Dictionary<string, AnimationClip> overrides = new Dictionary<string, AnimationClip>();

        /// <summary>
        /// The controller argument is ignored; in Unity it becomes the override's
        /// runtimeAnimatorController.
        /// </summary>
        public AnimatorOverrideController(RuntimeAnimatorController controller)
        {
        }

        public AnimationClip this[string name]
        {
            get { return overrides.TryGetValue(name, out AnimationClip clip) ? clip : null; }
            set { overrides[name] = value; }
        }
    }

    public class Animator : Behaviour
    {
        private readonly Dictionary<string, object> parameters = new Dictionary<string, object>();

        [field: SerializeField]
        public RuntimeAnimatorController runtimeAnimatorController { get; set; }

        public void SetBool(string name, bool value)
        {
            parameters[name] = value;
        }

        public void SetInteger(string name, int value)
        {
            parameters[name] = value;
        }

        public void SetTrigger(string name)
        {
            parameters[name] = true;
        }
    }
}
