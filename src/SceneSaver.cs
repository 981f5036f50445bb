/*
 * Holds a serialized array of asset references set in the inspector.
 */
using UnityEngine;


public class SceneSaver : MonoBehaviour 
{
	public Object[] mySceneAssets;
}
