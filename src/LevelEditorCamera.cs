/*
 * Moves the editor camera each frame from keyboard and scroll-wheel input, only while
 * LevelEditorUI.moveCamera is set; scrolling also needs LevelEditorUI.cameraScroll.
 */
using UnityEngine;

public class LevelEditorCamera : MonoBehaviour
{
    public float speed;
    public float scrollSpeed;

    float activeSpeed;

    private void Update()
    {
        if (LevelEditorUI.moveCamera)
        {
            // Holding any input accelerates movement by 0.01 per frame, so with speed 0.1 ten held
            // frames give 0.2; releasing everything resets it to speed.
            if (Input.anyKey) { activeSpeed += 0.01f; }
            else { activeSpeed = speed; }

            if (Input.GetKey(KeyCode.W)) { transform.position += Vector3.forward * activeSpeed; }
            else if (Input.GetKey(KeyCode.S)) { transform.position += Vector3.forward * - activeSpeed; }

            if (Input.GetKey(KeyCode.D)) { transform.position += Vector3.right * activeSpeed; }
            else if (Input.GetKey(KeyCode.A)) { transform.position += Vector3.right * - activeSpeed; }

            // E/Q move along the camera's own facing, while W/S and D/A use fixed world axes.
            if (Input.GetKey(KeyCode.E)) { transform.position += transform.forward * activeSpeed; }
            else if (Input.GetKey(KeyCode.Q)) { transform.position += transform.forward * - activeSpeed; }

            if (LevelEditorUI.cameraScroll)
            {
                if (Input.GetAxis("Mouse ScrollWheel") > 0) { transform.position += transform.forward * scrollSpeed; }
                else if (Input.GetAxis("Mouse ScrollWheel") < 0) { transform.position += transform.forward * -scrollSpeed; }
            }
        }
    }
}
