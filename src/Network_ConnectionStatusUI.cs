/*
 * Shows two on-screen warnings, one when the connection to the server host is lost and one when
 * internet availability changes, driven by static events on Network_ConnectionStatus. The
 * server-loss warning hides itself when its timer fires, and that timer is advanced from Update.
 * The internet warning follows the availability flag. Both warnings are hidden and both timers
 * cancelled when Bolt begins shutting down.
 */
using UnityEngine;
using Bolt;

public class Network_ConnectionStatusUI : Bolt.GlobalEventListener
{
	[SerializeField] private CanvasGroupAlphaAnimator lostServerConnectionIndicator;
	[SerializeField] private CanvasGroupAlphaAnimator lostInternetIndicator;

	/// <summary>
	/// Fires HideDisconnectIndicator when it elapses; UpdateTimers advances only this timer.
	/// </summary>
	private Utils.Timer disconnectFromServerTimer = new Utils.Timer(1f);
	private Utils.Timer lostInternetTimer = new Utils.Timer(2f);

	/// <summary>
	/// Returning true keeps this Bolt listener registered across shutdown and restart, so
	/// BoltShutdownBegin and later sessions still reach it.
	/// </summary>
	public override bool PersistBetweenStartupAndShutdown()
	{
		return true;
	}

	void Start()
	{
		lostServerConnectionIndicator.Force(false);
		lostInternetIndicator.Force(false);

		Network_ConnectionStatus.OnConnectionToServerHostLost += OnConnectionToServerHostChanged;
		Network_ConnectionStatus.OnInternetAvailableChanged += OnInternetAvailableChanged;

		disconnectFromServerTimer.OnTimerReached += HideDisconnectIndicator;
		lostInternetTimer.OnTimerReached += HideLostInternetIndicator;
	}

	void OnDestroy()
	{
		Network_ConnectionStatus.OnConnectionToServerHostLost -= OnConnectionToServerHostChanged;
		Network_ConnectionStatus.OnInternetAvailableChanged -= OnInternetAvailableChanged;

		disconnectFromServerTimer.OnTimerReached -= HideDisconnectIndicator;
		lostInternetTimer.OnTimerReached -= HideLostInternetIndicator;
	}

	void OnInternetAvailableChanged(bool internetAvailable)
	{
		// Once Bolt is running, the second clause reduces to BoltNetwork.IsSinglePlayer, so
		// offline play and single player never show the warning.
		if (!InitBolt.Running || (InitBolt.Running && BoltNetwork.IsSinglePlayer))
		{
			return;
		}

		// Shown while internet is unavailable and hidden as soon as it is reported back.
		lostInternetIndicator.Toggle(!internetAvailable, false);
		if (!internetAvailable)
		{
			lostInternetTimer.ResetTimer();
		}
	}

	void OnConnectionToServerHostChanged()
	{
		// Each loss event shows the warning again and restarts the timer, so repeated losses keep
		// it visible.
		lostServerConnectionIndicator.Toggle(true, false);
		disconnectFromServerTimer.ResetTimer();
	}

	void HideLostInternetIndicator()
	{
		lostInternetIndicator.Toggle(false, false);
	}

	void HideDisconnectIndicator()
	{
		lostServerConnectionIndicator.Toggle(false, false);
	}

	void Update()
	{
		UpdateTimers();
	}

	void UpdateTimers()
	{
		disconnectFromServerTimer.Update();
		/* No autohide for lost internet indicator
		 * hidden when internet is back, or when a disconnect occur => don't want disconnect to stomp on the lost internet
		 */
	}

	/// <summary>
	/// Cancels the timers before hiding, so a pending timer cannot hide a warning again after Bolt
	/// restarts.
	/// </summary>
	public override void BoltShutdownBegin(AddCallback registerDoneCallback)
	{
		lostInternetTimer.Cancel();
		disconnectFromServerTimer.Cancel();
		lostInternetIndicator.Toggle(false, false);
		lostServerConnectionIndicator.Toggle(false, false);
	}
}
