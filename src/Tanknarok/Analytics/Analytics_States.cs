/*
 * Enums for analytics results; QuickJoinState names how a quick-join attempt ended.
 */
using UnityEngine;

namespace Tanknarok.Analytics
{
	public class Analytics_States
	{
		public enum IngameMenuSelection
		{
			host_server, quick_join, id_join
		}
		
		public enum QuickJoinState
		{
			connected,
			quit,
			started_server
		}
	}
}
