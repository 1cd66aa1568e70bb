/*
 * Enums for delivery progress and print kind, each member with an explicit integer value.
 */
namespace LormeDor.Front.Plugins.FoodServiceConnector.DTOs
{
    public enum EDeliveryStatus
    {
        Await = 0,

        StartCooking = 1,

        Ready = 2,

        Sent = 3,

        Delivered = 4,
    }

    public enum EPrintType
    {
        Items = 0,

        Bill = 1,
    }
}
