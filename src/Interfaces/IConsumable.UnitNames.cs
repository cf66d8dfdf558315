/*
 * Adds two string unit-name properties to the partial IConsumable interface.
 */
namespace BrareRel.Interfaces
{
    public partial interface IConsumable
    {
        string MetricName { get; set; }
        string InchName { get; set; }
    }
}
