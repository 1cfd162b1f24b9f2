namespace GalnoZo.Entity
{
    /// <summary>
    /// A prescription formula a product offers.
    /// </summary>
    public class Formula
    {
        public int ID { get; set; }

        public string Name { get; set; }
    }
}
