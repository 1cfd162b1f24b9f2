namespace GalnoZo.Entity
{
    /// <summary>
    /// Trial period settings. Onoff uses 1 for on and 0 for off, and both times count seconds.
    /// </summary>
    public class TrialPeriodEntity
    {
        /// <summary>
        /// 開啟 : (1) 關閉 : (0)
        /// </summary>
        public int onoff { get; set; }
        /// <summary>
        /// 設定試用期時間(sec)
        /// </summary>
        public int time_limit_sec { get; set; }
        /// <summary>
        /// 已試用時間(sec)
        /// </summary>
        public int time_elapsed_sec { get; set; }
    }
}
