/*
 * Lists the sensitivity and saturation model kinds, with zero as unknown, used with transducer
 * model data.
 */
namespace SDLib
{
    public enum TransducerModelType
    {
        kUnknownModelType = 0,
        kMicrophoneSensitivityModel,
        kTelecoilSensitivityModel,
        kDAISensitivityModel,
        kReceiverSensitivityModel,
        kReceiverSaturationModel
    };
}
