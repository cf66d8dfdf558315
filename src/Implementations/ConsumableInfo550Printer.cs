/*
 * Plain mutable holder for a printer consumable's reported state.
 */
using BrareRel.Interfaces;

namespace BrareRel.Implementations
{
    internal class ConsumableInfo550Printer : IConsumableInfo550Printer
    {
        public string Name { get; set; }

        public int LabelsRemaining { get; set; }

        /// <summary>
        /// Only code inside this assembly can assign the roll status.
        /// </summary>
        public string RollStatus { get; internal set; }
    }
}
