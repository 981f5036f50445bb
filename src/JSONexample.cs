/*
 * A MonoBehaviour with an empty Start; it does nothing at runtime.
 */
using Newtonsoft.Json;
using UnityEngine;

public class JSONexample : MonoBehaviour
{
    void Start()
    {
    }
}
