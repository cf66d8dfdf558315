/*
 * Contract for consumable state, where callers can only read the roll status.
 */
namespace BrareRel.Interfaces
{
    public interface IConsumableInfo550Printer
    {
        string Name { get; set; }

        int LabelsRemaining { get; set; }

        string RollStatus { get; }
    }
}
