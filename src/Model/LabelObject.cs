/*
 * Name and type of one label object as DymoLabel reports it. Defaults are an empty name and None.
 */
using BrareRel.Interfaces;

namespace BrareRel.Model
{
    internal class LabelObject : ILabelObject
    {
        public TypeObject Type
        {
            get;
            set;
        }

        public string Name
        {
            get;
            set;
        }

        public LabelObject()
        {
            Type = TypeObject.None;
            Name = "";
        }
    }
}
