using System.Collections.Generic;
using UnityEngine;
using Xunit;

public class VariableTests : EngineTest
{
    [Fact]
    public void SharedVariablesNotifyOnEverySet()
    {
        var score = ScriptableObject.CreateInstance<IntVariable>();
        var ready = ScriptableObject.CreateInstance<BoolVariable>();
        var seen = new List<object>();
        score.OnVariableUpdated += v => seen.Add(v);
        ready.OnValueChanged += v => seen.Add(v);

        score.Variable = 3;
        score.Variable = 3;
        ready.Variable = true;

        Assert.Equal(new object[] { 3, 3, true }, seen);
        Assert.Equal(3, score.Variable);
    }
}
