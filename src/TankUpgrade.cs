using UnityEngine;

// UTILITY SCRIPT
[CreateAssetMenu(fileName = "Tank Upgrade", menuName = "Weapons/Tank Upgrade", order = 1)]
public class TankUpgrade : ScriptableObject {

}
