// Enums used by the app's views and controls.
namespace DorriFen.Driver
{
    public enum AnimationStatus { Stopped, Paused }

    public enum InteractionDirection { GoingUp, GoingDown }

    public enum MessageAction { Okay, Cancel, OkaySuccess, OkayError }

    public enum AutoCapitalizationType { None, All, Sentence, Words }

    public enum GradientDirection
    {
        TopBottom, BottomTop, LeftRight, RightLeft,
        TopLeftBottomRight, TopRightBottomLeft, BottomLeftTopRight, BottomRightTopLeft
    }

    public enum GradientShapeType { Linear, Circle }

    /// <summary>
    /// States the renderer reports through VideoPlayer.Status. NotReady is the default; OnPlay runs
    /// on entering Playing, and OnPause runs only on Playing to Paused.
    /// </summary>
    public enum VideoStatus { NotReady, Ready, Playing, Paused }
}
