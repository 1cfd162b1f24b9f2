/*
 * Declares remote control of a wireless device through an adaptor. It covers volume, the current
 * memory and attenuation settings, battery and ear readouts, and stepping volume or memory.
 */
namespace SDLib
{
    public interface IWirelessControl : ISDObject
    {
        int Volume { get; set; }
        ParameterSpace CurrentMemory { get; set; }
        int NumberOfMemories { get; }
        int BatteryLevel { get; }
        int Ear { get; }
        int AuxAttenuation { get; set; }
        int MicAttenuation { get; set; }

        void SetCommunicationAdaptor(ICommunicationAdaptor adaptor);
        /// <summary>
        /// The bool argument picks the step direction for volume, and for memory whether to move to
        /// the next one.
        /// </summary>
        void ChangeVolume(bool direction);
        void ChangeMemory(bool next);
        bool MemoryEnabled(ParameterSpace memory);
    }
}
