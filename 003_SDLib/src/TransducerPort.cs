/*
 * Lists the device ports a transducer model is set for, with zero as unknown.
 */
namespace SDLib
{
    public enum TransducerPort
    {
        kUnknownTransducer = 0,
        kMicrophone1,
        kMicrophone2,
        kTelecoil,
        kDAI,
        kReceiver1
    };
}
