namespace MapBox.Abstractions
{
    /// <summary>
    /// Screen metrics supplied by each platform through DependencyService.
    /// </summary>
    public interface IDisplayMetrics
    {
        double GetNativeScale();
        double GetWidth();
        double GetHeight();
    }
}
