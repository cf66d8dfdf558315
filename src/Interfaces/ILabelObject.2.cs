using BrareRel.Entities;
using System;

namespace BrareRel.Interfaces
{
    /// <summary>
    /// A named object inside a label; Name is the key passed to GetLabelObject and the image
    /// setters.
    /// </summary>
    public interface ILabelObject
    {
        TypeObject Type { get; set; }
        String Name { get; set; }
    }
    /// <summary>
    /// None is the last value, after every real object kind.
    /// </summary>
    public enum TypeObject
    {
        TextObject,
        AddressObject,
        CounterObject,
        BarcodeObject,
        QRCodeObject,
        ImageObject,
        ShapeObject,
        None
    };
}
