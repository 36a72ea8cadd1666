namespace PelvaLix
{
    /// <summary>
    /// Indices of the simulator's integer parameters; Version is read-only.
    /// </summary>
    public enum ParamInt
    {
        Version,
        Drift4WDMode
    }

    public enum ParamFloat
    {
    }
}
