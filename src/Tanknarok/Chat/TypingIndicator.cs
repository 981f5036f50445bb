/*
 * Drives a typing indicator that can follow a world object: Initialize caches the Animator,
 * RectTransform and main camera and has to run before Toggle or Move. Toggle sets the Animator
 * bool named Active, Move places the element at the followed object's screen point, and Clean
 * detaches it and hides it.
 */
using UnityEngine;

namespace Tanknarok.Chat
{ 
    public class TypingIndicator : MonoBehaviour
    {
        private string animActiveHash = "Active";
        private Animator animator;
        private RectTransform rectTrans;
        private Transform followTransform;
        private Camera mainCamera;

        public void Initialize()
        {
            animator = GetComponent<Animator>();
            rectTrans = GetComponent<RectTransform>();
            mainCamera = Camera.main;
        }

        public void SetFollowTransform(Transform followTransform)
        {
            this.followTransform = followTransform;
        }

        public void Clean()
        {
            followTransform = null;
            Toggle(false);
        }

        //-----------------------------------------------------------------------------------------
        public void Toggle(bool value)
        {
            animator.SetBool(animActiveHash, value);
        }

        //-----------------------------------------------------------------------------------------
        public void  Move()
        {
            // Without a follow target the element keeps its last position.
            if (followTransform != null)
                rectTrans.position = mainCamera.WorldToScreenPoint(followTransform.position);
        }
    }
}
