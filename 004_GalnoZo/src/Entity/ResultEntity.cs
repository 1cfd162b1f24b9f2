namespace GalnoZo.Entity
{
    /// <summary>
    /// The answer of every operation: code 1 is success and 2 failure, message the text, data a
    /// string (often JSON).
    /// </summary>
    public class ResultEntity
    {
        public int code { get; set; }

        public string message { get; set; }

        public string data { get; set; }
    }
}
