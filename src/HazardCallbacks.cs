/*
 * Declares a Bolt global event listener that handles no events itself.
 */
using Bolt;
using UnityEngine;

public class HazardCallbacks : GlobalEventListener
{
}
