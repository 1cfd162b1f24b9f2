namespace GalnoZo.Entity
{
    /// <summary>
    /// The result of a fitting calculation.
    /// </summary>
    public class FittingCalculationListEntity
    {
    }
}
