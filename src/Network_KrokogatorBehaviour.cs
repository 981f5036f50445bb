/*
 * Mirrors a krokogator entity over Bolt: the server drives the full behaviour and clients drive a
 * display-only dummy. On attach, the server subscribes to the level-finished event so the entity
 * is destroyed once the next level has loaded. The owning player is read from the attach token.
 * Each FixedUpdate and SimulateController call runs UpdateStates. The controller or owner copies
 * target, state, jaw angle, direction and bite offset into the Bolt state. Every other peer copies
 * those values back onto the dummy.
 */
using Bolt;
using UnityEngine;

public class Network_KrokogatorBehaviour : EntityBehaviour<IKrokogator> {

    private KrokogatorBehaviour krokogatorFull;
    private KrokogatorDummyBehaviour krokogatorDummy;

    [SerializeField]
    private Transform krokogatorVisualMain;

    /// <summary>
    /// Cached so that Detached can remove the same delegate instance it added; the lambda only
    /// adapts LevelLoaded to the event's (Theme, string) signature.
    /// </summary>
    private System.Action<Theme, string> OnLevelFinishedLoading;

    // Destroy krokogator when level is finished loading
    private void LevelLoaded() {
        BoltNetwork.Destroy(gameObject);
    }

    public override void Attached() {
        if (BoltNetwork.IsServer) {
            // Building the delegate only once means a later attach still subscribes, and
            // unsubscribes, the identical instance.
            if (OnLevelFinishedLoading == null) {
                OnLevelFinishedLoading = delegate (Theme theme, string level) {
                    LevelLoaded();
                };
            }

            LevelManager.OnLevelFinishLoading += OnLevelFinishedLoading;
        }

        if (TanknarokDebug.IsLogLevelActive(TanknarokDebug.LogCategory.SHOT)) {
            Debug.Log("Attach Krokogator");
        }

        // Both components must be fetched before UpdateStates below, which dereferences one of
        // them depending on authority.
        krokogatorFull = GetComponent<KrokogatorBehaviour>();
        krokogatorDummy = GetComponent<KrokogatorDummyBehaviour>();

        // State init
        ProtocolTokens.GeneralEntity token = ((ProtocolTokens.GeneralEntity)entity.AttachToken);
        // Binds the networked transform property to this object for simulation, with
        // krokogatorVisualMain as the rendered transform.
        state.SetTransforms(state.KrokogatorTransform, transform, krokogatorVisualMain);

        UpdateStates();

        if (BoltNetwork.IsClient) {
            krokogatorFull.enabled = false;
            krokogatorDummy.enabled = true;
            krokogatorDummy.owner = (Players)token.playerID;

        } else if (BoltNetwork.IsServer) {
            krokogatorDummy.enabled = false;
            krokogatorFull.owner = (Players)token.playerID;
        }
    }

    public override void Detached() {
        // Runs on clients too, which never subscribed; removing a delegate that is not in the
        // invocation list leaves the event unchanged.
        LevelManager.OnLevelFinishLoading -= OnLevelFinishedLoading;

        // Prevent KrokoGator being destroyed as an error
        // after level transition by only destroying it if local player disconnects before level transition
        if (BoltNetwork.IsRunning && BoltNetwork.IsClient && GameManager.gameLoopState != GameLoopState.LOADING_NEXT) {
            krokogatorDummy.DestroyKrokogator();
        }
        base.Detached();
    }

    private void UpdateStates() {
        // Server side
        if (this.entity.IsControllerOrOwner) {
            state.TargetPlayer = (int)krokogatorFull.GetTargetPlayerID();
            state.State = (int)krokogatorFull.GetKrokogatorState();
            state.JawAngle = krokogatorFull.GetHead().GetJawAngle();
            state.TargetDirection = krokogatorFull.GetTargetDirection();
            state.BitePositionOffset = krokogatorFull.GetBitePositionOffset();

        // Client side
        } else {
            krokogatorDummy.SetKrokogatorState(state.State);
            krokogatorDummy.Head.SetJawAngle(state.JawAngle);
            krokogatorDummy.TargetDirection = state.TargetDirection;

            // The bite target is applied only while in BITING_TARGET, so the offset is ignored in every
            // other state.
            if (state.State == (int)KrokogatorBehaviour.KrokogatorState.BITING_TARGET) {
                krokogatorDummy.SetBiteTarget(state.TargetPlayer, state.BitePositionOffset);
            }
        }
    }

    public void FixedUpdate() {
        UpdateStates();
    }

    public override void SimulateController() {
        UpdateStates();
    }
}
