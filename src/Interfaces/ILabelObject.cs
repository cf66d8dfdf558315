/*
 * Names a label object and tags its kind with TypeObject.
 */
namespace BrareRel.Interfaces
{
    public interface ILabelObject
    {
        TypeObject Type { get; set; }

        string Name { get; set; }
    }
}
