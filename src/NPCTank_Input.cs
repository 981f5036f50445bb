/*
 * Drives an AI tank from its own behaviours instead of network commands, so ExecuteCommand and
 * FixedUpdateStrategy do nothing. Initialize builds a target collection and the shooting and
 * movement behaviours, and gives this tank a frame offset. Each simulate tick updates movement and
 * shooting, and rescans targets once every 120 rendered frames at that offset. The tank's own
 * behaviour update is skipped while InputBlock is set.
 */
using Bolt;
using Pathfinding;
using System.Collections.Generic;
using UnityEngine;

public class NPCTank_Input : InputStrategy
{
    private TankInput tankInput;
    private Transform tankTransform;
    private NPCTank_TargetCollection targetCollection;
    private NPCTank_Movement movementBehaviour;
    private NPCTank_Shooting shootingBehaviour;

    private int updateFreqOffset;
    private const int updateFreq = 120;
    /// <summary>
    /// Offsets taken by all live AI tanks. Terminate releases this tank's entry.
    /// </summary>
    private static List<int> updateFreqOffsets = new List<int>();
    
    public override void ExecuteCommand(TankInput tankInput, Bolt.Command command, bool resetState)
    {

    }

    public override void FixedUpdateStrategy(TankInput tankInput)
    {
    }

    public override void Initialize(TankInput tankInput)
    {
        this.tankInput = tankInput;
        tankTransform = tankInput.transform;
        targetCollection = new NPCTank_TargetCollection(tankInput);

        shootingBehaviour = new NPCTank_Shooting(tankInput);
        movementBehaviour = new NPCTank_Movement(tankInput, shootingBehaviour, targetCollection);
        SetUpdateFreqOffset();
    }

    /// <summary>
    /// Retries random offsets in 0–119 until one is unused by other AI tanks. Once all 120 are
    /// taken, duplicates are accepted.
    /// </summary>
    private void SetUpdateFreqOffset()
    {
        SetRandomUpdateFreq();
        while (updateFreqOffsets.Contains(updateFreqOffset) && updateFreqOffsets.Count < updateFreq)
        {         
            SetRandomUpdateFreq();
        }
        updateFreqOffsets.Add(updateFreqOffset);
    }

    private void SetRandomUpdateFreq()
    {
        updateFreqOffset = UnityEngine.Random.Range(0, updateFreq);
    }

    public override void Terminate()
    {
        movementBehaviour.Terminate();
        shootingBehaviour.Terminate();
        updateFreqOffsets.Remove(updateFreqOffset);
    }

    public override void UpdateStrategy(TankInput tankInput)
    {
        tankInput.TankBehaviour.UpdateTimers();
    }

    public override void SimulateController(TankInput tankInput)
    {
        // With offset 30, rescans happen when frameCount + 30 is a multiple of 120, for example at
        // frames 90 and 210, which spreads tanks across different frames.
        if ((Time.renderedFrameCount + updateFreqOffset) % updateFreq == 0)
        {
            targetCollection.UpdateBehaviour();
        }
        movementBehaviour.UpdateBehaviour(targetCollection);
        shootingBehaviour.UpdateBehaviour(targetCollection);
        if (!InputBlock)
        {
            tankInput.TankBehaviour.UpdateTankBehaviour();
        }
    }
}
