namespace GalnoZo.Entity
{
    /// <summary>
    /// The feedback path measured per ear at eight points.
    /// </summary>
    public class FeedBack
    {
        public double[] FeedBack_L { get; set; }

        public double[] FeedBack_R { get; set; }
    }
}
