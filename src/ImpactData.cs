/*
 * Collects per-victim hit results. Each SingleData records the attacker, the victim, whether the
 * hit was deadly and a hit-point value, and ImpactData gathers them in a public list.
 */
using System.Collections.Generic;

public class ImpactData
{
    public struct SingleData
    {
        public Players attacker;
        public Players victim;
        public bool deadlyImpact;
        public int hitPoints;

        public SingleData(Players attacker, string tag, bool deadlyImpact, int hitPoints)
        {
            this.attacker = attacker;
            // The victim is derived from the collider's tag.
            this.victim = TagsAndLayersUtil.PlayerTagToEnum(tag);
            this.deadlyImpact = deadlyImpact;
            this.hitPoints = hitPoints;
        }
    }

    public List<SingleData> data = new List<SingleData>();

    public void Clear()
    {
        data.Clear();
    }

    public void Add(SingleData data)
    {
        this.data.Add(data);
    }

    public void AddRange(List<SingleData> data)
    {
        if (data.Count > 0)
            this.data.AddRange(data);
    }
}
