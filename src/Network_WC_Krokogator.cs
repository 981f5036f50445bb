using Bolt;

using UnityEngine;

// UTILITY SCRIPT
public class Network_WC_Krokogator : MonoBehaviour {

}
