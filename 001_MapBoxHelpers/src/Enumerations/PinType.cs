/*
 * Kinds of map pin, stored in Pin.PinType.
 */
namespace MapBox.Enumerations
{
    public enum PinType
    {
        PEOPLE,
        DRIVER
    }
}
