using System.Collections.Generic;

namespace BrareRel.Interfaces
{
    /// <summary>
    /// An abstract definition for labels
    /// </summary>
    public interface IDymoLabel
    {
        /// <summary>
        /// The content of label in XML format
        /// </summary>
        string XMLContent { get; set; }

        /// <summary>
        /// A byte[] that represents the Preview label
        /// </summary>
        byte[] Preview { get; set; }

        /// <summary>
        /// Get the preview of the label as a PNG image
        /// </summary>
        byte[] GetPreviewLabel();

        /// <summary>
        /// Method to load a label from label file path
        /// </summary>
        void LoadLabelFromFilePath(string filePath);

        /// <summary>
        /// Method to load a label from label xml
        /// </summary>
        void LoadLabelFromXML(string xmlContent);

        /// <summary>
        /// ILabelObject here is the wrapper's own interface from BrareRel.Interfaces, not the
        /// DYMO.LabelAPI one aliased in DymoPrinter.
        /// </summary>
        /// <param name="labelObject">Label object to update</param>
        /// <param name="objectValue"> New Value</param>
        bool UpdateLabelObject(ILabelObject labelObject, string objectValue);

        /// <summary>
        /// objectName identifies the target object by its Name, as GetLabelObject does with
        /// objName.
        /// </summary>
        /// <param name="objectName">Name of the image object to update</param>
        /// <param name="imageFile">Image Filename to upload</param>
        bool SetImageFromFilePath(string objectName, string imageFile);

        /// <summary>
        /// Same as SetImageFromFilePath, but the image data comes as a base64 string instead of a
        /// file.
        /// </summary>
        bool SetImageFromBase64(string objectName, string base64String);

        /// <summary>
        /// Save the current state of the label to a file
        /// </summary>
        /// <param name="fileName">Filename to save the label</param>
        bool Save(string fileName);

        /// <summary>
        /// Returns a list of objects found in the label
        /// </summary>
        IEnumerable<ILabelObject> GetLabelObjects();

        /// <summary>
        /// Get LabelObject based on Label Object name. If does not exists label object return 'null'
        /// </summary>
        ILabelObject GetLabelObject(string objName);
    }
}
