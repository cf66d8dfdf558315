namespace BrareRel.Interfaces
{
    /// <summary>
    /// Describes one label consumable by its names, SKU, preview bytes and XML.
    /// </summary>
    public interface IConsumable
    {
        string Name { get; set; }
        string Sku { get; set; }
        string MetricName { get; set; }
        string InchName { get; set; }
        string LongName { get; set; }
        string PaperName { get; set; }
        byte[] Preview { get; set; }
        string XML { get; set; }
    }
}
