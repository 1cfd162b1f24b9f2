using System.Runtime.InteropServices;

namespace GalnoZo.Com
{
    /// <summary>
    /// What voxctrl_call answers.
    /// </summary>
    public enum V_CALL_RET_T
    {
        V_CALL_RET_SUCCEED = 0,
        V_CALL_RET_FAILED = 1,
        V_CALL_RET_PARAM_ERROR = 2
    }

    /// <summary>
    /// What voxctrl_rsp answers.
    /// </summary>
    public enum V_RSP_RET_T
    {
        V_RSP_RET_SUCCEED = 0,
        V_RSP_RET_FAILED = 1,
        V_RSP_RET_PARAM_ERROR = 2
    }

    /// <summary>
    /// The functions of the fitting library (func_type of voxctrl_call and voxctrl_rsp); the
    /// first two are calculated by the library, the others are commands to the earbuds.
    /// </summary>
    public enum V_FUNC_TYPE_T
    {
        V_FUNC_PLUGIN_PRODUCT = 1,
        V_FUNC_FITTING_CALCULATION = 2,
        V_FUNC_WRITE_PARAM = 3,
        V_FUNC_READ_PARAM = 4,
        V_FUNC_FAST_DOWNLOAD = 5,
        V_FUNC_TONE_START = 6,
        V_FUNC_TONE_PLAY = 7,
        V_FUNC_TONE_STOP = 8,
        V_FUNC_FEEDBACK_INIT = 9,
        V_FUNC_FEEDBACK_START = 10,
        V_FUNC_FEEDBACK_END = 11,
        V_FUNC_STATISTICS = 12,
        V_FUNC_TRIAL_PERIOD = 13,
        V_FUNC_VOLUME_CONTROL = 14,
        V_FUNC_MUTE = 15
    }

    public enum V_StatisticsBoard_OPTION_T
    {
        V_StatisticsBoard_OPTION_START = 0,
        V_StatisticsBoard_OPTION_STOP = 1,
        V_StatisticsBoard_OPTION_READ = 2,
        V_StatisticsBoard_OPTION_CLEAR = 3
    }

    public enum V_TrialPeriod_OPTION_T
    {
        V_TrialPeriod_OPTION_APPLY = 0,
        V_TrialPeriod_OPTION_READ = 1,
        V_TrialPeriod_OPTION_CLEAR = 2
    }

    public enum V_DeviceMute_OPTION_T
    {
        V_DeviceMute_OPTION_MUTE_ALL = 0,
        V_DeviceMute_OPTION_MUTE_L = 1,
        V_DeviceMute_OPTION_MUTE_R = 2,
        V_DeviceMute_OPTION_UNMUTE_ALL = 3
    }

    /// <summary>
    /// The 8-byte header that leads every big-data frame (tags 0x01/0x2E and 0x01/0x802E).
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct fit_para_header_t
    {
        public ushort magic_data;
        public byte data_type;
        public byte sum_pack;
        public byte index_pack;
        public byte reserved;
        public short len;
    }
}
