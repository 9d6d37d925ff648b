namespace DorriFen.Driver.Helpers
{
    /// <summary>
    /// Timing shared by page transitions.
    /// </summary>
    public static class Constants
    {
        public const uint FADE_DURATION = 250;
    }
}
