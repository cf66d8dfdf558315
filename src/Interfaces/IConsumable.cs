namespace BrareRel.Interfaces
{
    /// <summary>
    /// Supported type of Labels to print
    /// </summary>
    public partial interface IConsumable
    {
        /// <summary>
        /// Name of label
        /// </summary>
        string Name { get; set; }
        /// <summary>
        /// SKU of label
        /// </summary>
        string Sku { get; set; }
        /// <summary>
        /// Both are settable with no constraint here, and nothing in this interface ties
        /// DisplayName or LongName to Name or Sku.
        /// </summary>
        string DisplayName { get; set; }
        string LongName { get; set; }
        /// <summary>
        /// The print paper name
        /// </summary>
        string PaperName { get; set; }
        /// <summary>
        /// A byte[] that represents the Preview label
        /// </summary>
        byte[] Preview { get; set; }
        /// <summary>
        /// The XML label format
        /// </summary>
        string XML { get; set; }
    }
}
