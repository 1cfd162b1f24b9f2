/*
 * Declares a measurement box with a settings list. It can be opened, measure pure tones or complex
 * signals, generate those signals at an input level, switch magnetic field mode, stop and close.
 */
namespace SDLib
{
    public interface ITestBox : ISDObject
    {
        string Name { get; }
        IParameterList Settings { get; }

        void Open();
        void CloseDevice();

        IFreqPoint MeasurePureTone(double freq);
        IFreqPointList MeasureComplexSignal(int length, double[] freqs);
        void GeneratePureTone(double inputlevel, double freq);
        void GenerateComplexSignal(double inputlevel);
        void Stop();

        void SetMagneticFieldMode(bool generate);

        bool IsOpen();
    }
}
