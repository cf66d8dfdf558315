namespace BrareRel.Interfaces
{
    /// <summary>
    /// The "Type" of labelObject that supported in BRAREREL 1.4.0
    /// </summary>
    public enum TypeObject
    {
        /// <summary>
        /// Explicit values fix each kind's number, so reordering the members keeps their values.
        /// </summary>
        TextObject = 0,
        AddressObject = 1,
        CounterObject = 2,
        BarcodeObject = 3,
        QRCodeObject = 4,
        ImageObject = 5,
        ShapeObject = 6,
        None = 7
    }
}
