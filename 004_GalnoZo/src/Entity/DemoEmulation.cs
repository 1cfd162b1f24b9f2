namespace GalnoZo.Entity
{
    /// <summary>
    /// A product a demo product can stand for.
    /// </summary>
    public class DemoEmulation
    {
        public int ID { get; set; }

        public string Name { get; set; }
    }
}
