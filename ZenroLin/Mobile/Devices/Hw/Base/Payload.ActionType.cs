/*
 * Kinds of device action and their states. HwClient dispatches a result only when its status is
 * Completed and it is not an ack.
 */
namespace ZenroLin.Mobile.Devices.Hw.Base
{
    public enum ActionType : int
    {
        Unknown = 1,

        Barcode = 2,

        BarcodeImager = 3,

        Imager = 4,
    }

    public enum ActionStatus : int
    {
        Unknown = 1,

        Start = 2,

        Stop = 3,

        Timeout = 4,

        Completed = 5,

        Cancelled = 6,
    }
}
