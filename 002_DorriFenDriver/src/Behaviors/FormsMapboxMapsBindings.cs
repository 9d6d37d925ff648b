namespace DorriFen.Driver.Behaviors
{
    /// <summary>
    /// Start-up hook for the map binding behaviours, called by the platform head after the Mapbox
    /// renderer. The behaviours live in this assembly and need no set-up, so it only records that
    /// the head has called it.
    /// </summary>
    public static class FormsMapboxMapsBindings
    {
        public static bool IsInitialized { get; private set; }

        public static void Init()
        {
            IsInitialized = true;
        }
    }
}
