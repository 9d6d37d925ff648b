using System;

namespace DorriFen.Driver
{
    /// <summary>What the platform renderer reports back to a VideoPlayer.</summary>
    public interface IVideoPlayerController
    {
        VideoStatus Status { get; set; }

        TimeSpan Duration { get; set; }
    }
}
