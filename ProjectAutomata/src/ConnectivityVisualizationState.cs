/*
 * Immutable key for a visualization state that compares by its three fields and returns a hash
 * computed once in the constructor.
 */
using System;

namespace ProjectAutomata
{

[Serializable]
public struct ConnectivityVisualizationState : IEquatable<ConnectivityVisualizationState>
{
    public readonly ulong mainState;
    public readonly ulong additionalState;
    public readonly bool drawMain;
    
    private int _hashCode;

    public ConnectivityVisualizationState(ulong main, ulong additional,bool drawMain)
    {
        mainState = main;
        additionalState = additional;
        this.drawMain = drawMain;

        // The hash combines the three fields with multiplier 327; a default-constructed value
        // keeps a hash of 0.
        _hashCode = mainState.GetHashCode();
        _hashCode = _hashCode * 327 + additionalState.GetHashCode();
        _hashCode = _hashCode * 327 + this.drawMain.GetHashCode();
    }

    public bool Equals(ConnectivityVisualizationState other)
    {
        return mainState == other.mainState && additionalState == other.additionalState && drawMain == other.drawMain;
    }

    public override string ToString()
    {
        return $"main: {mainState}, additional:{additionalState}, drawMain: {drawMain}";
    }

    /// <summary>
    /// Casting a ulong puts it in mainState with no additional state; drawMain is true only for
    /// non-zero values, so (ulong)0 yields drawMain false.
    /// </summary>
    public static explicit operator ConnectivityVisualizationState(ulong state)
    {
        return new ConnectivityVisualizationState(state,0,state!=0);
    }

    public override int GetHashCode()
    {
        return _hashCode;
    }
}
}
