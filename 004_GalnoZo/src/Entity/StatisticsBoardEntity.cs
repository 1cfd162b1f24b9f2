using System.Collections.Generic;
namespace GalnoZo.Entity
{
    /// <summary>
    /// Usage statistics read from the device. Counts and defaults are plain ints, while every time
    /// value is held as a string, so callers must parse them before doing arithmetic.
    /// </summary>
    public class StatisticsBoardEntity
    {
        /// <summary>
        /// 模式個數
        /// </summary>
        public int memmode_num { get; set; }
        /// <summary>
        /// 音量個數
        /// </summary>
        public int vol_num { get; set; }
        /// <summary>
        /// 預設模式
        /// </summary>
        public int memmode_default { get; set; }
        /// <summary>
        /// 預設音量
        /// </summary>
        public int vol_default { get; set; }
        /// <summary>
        /// 訓練紀錄 : (1)開啟 (0)關閉
        /// </summary>
        public int userstat_onoff { get; set; }
        /// <summary>
        /// 總聽戴秒數 
        /// </summary>
        public string userstat_total_sec { get; set; }
        /// <summary>
        /// 音聽時間
        /// </summary>
        public string userstat_btmusic_sec { get; set; }
        /// <summary>
        /// 通話時間
        /// </summary>
        public string userstat_btcall_sec { get; set; }
        /// <summary>
        /// 提示時間
        /// </summary>
        public string userstat_prompt_sec { get; set; }
        /// <summary>
        /// Hearing time, kept apart from the music, call and prompt times, has no summary of its
        /// own. Like its neighbours it is a string.
        /// </summary>
        public string userstat_hearing_sec { get; set; }
        /// <summary>
        /// 對應模式是[]percentage使用時間
        /// </summary>
        public List<userstat_hearingtype_sec> userstat_hearingtype_sec { get; set; }
    }

    /// <summary>
    /// One entry per mode. Proportion is an int share, expected 0 to 100, though nothing here
    /// enforces that range or a total.
    /// </summary>
    public class userstat_hearingtype_sec
    {
        /// <summary>
        /// 模式類型
        /// </summary>
        public string model { get; set; }
        /// <summary>
        /// 比例：暫定 0~100
        /// </summary>
        public int proportion { get; set; }
    }
}
