/*
 * Drives one player's color-selection marker: a short player ID, a material name and a screen
 * position set by callers. Initialize caches the RectTransform that SetPosition needs, hides the
 * marker and disables the name text.
 */
using UnityEngine;
using UnityEngine.UI;

public class ColorMenuSelecter : MonoBehaviour {
    private RectTransform rect;

    [SerializeField]
    private Text idText;

    [SerializeField]
    private Text materialName;

    [SerializeField]
    private Text helperNameText;

    private bool active = false;

    public void Initialize() {
        rect = GetComponent<RectTransform>();
        gameObject.SetActive(false);

        materialName.enabled = false;
    }

    #region Setters and Getters

    public bool Active {
        get { return active; }
        set { active = value; }
    }

    public void SetID(Players player) {
        string s = player.ToString();
        // Takes the first and last characters of the enum name, so PLAYER1 shows as P1.
        string playerIDString = s[0].ToString() + s[s.Length - 1].ToString();
        idText.text = playerIDString;
    }

    public void SetParent(Transform parent) {
        transform.SetParent(parent);
    }

    public void SetPosition(Vector3 pos) {
        rect.position = pos;
    }

    public void SetMaterialName(string name) {
        materialName.text = name;
    }

    #endregion

    public void SetPositionAndName(Vector3 pos, string name) {
        SetPosition(pos);
        SetMaterialName(name);
    }
}
