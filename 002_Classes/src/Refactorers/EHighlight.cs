namespace CoBrAs.Refactorers
{
    /// <summary>
    /// How a span is highlighted. The paired highlights mark the same thing in the old and the new code;
    /// pairedA to pairedH are consecutive and pairedRest follows them.
    /// </summary>
    public enum EHighlight
    {
        lightBackground,
        added,
        deleted,
        /// <summary>
        /// Keep pairedA to pairedH consecutive; paired highlights are stepped from one to the next.
        /// </summary>
        pairedA,
        pairedB,
        pairedC,
        pairedD,
        pairedE,
        pairedF,
        pairedG,
        pairedH,
        pairedRest,
    }
}
