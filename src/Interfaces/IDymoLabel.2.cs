using BrareRel.Entities;
using System;
using System.Collections.Generic;

namespace BrareRel.Interfaces
{
    /// <summary>
    /// A loaded label design that can be edited, previewed, saved and printed.
    /// </summary>
    public interface IDymoLabel
    {
        /// <summary>
        /// XML Definition of the label
        /// </summary>
        String XMLContent { get; set; }     // Editable

        /// <summary>
        /// JPG preview of the label
        /// </summary>
        byte[] Preview { get; set; }

        /// <summary>
        /// Returns the bytearray representing the Jpg Preview image
        /// </summary>
        Byte[] GetPreviewLabel();

        /// <summary>
        /// Load XML content from a .label file containing the label
        /// </summary>
        void LoadLabelFromFilePath(String filePath);

        /// <summary>
        /// Load the label from XML Content
        /// </summary>
        void LoadLabelFromXML(String xmlContent);  

        /// <summary>
        /// Update the value of the object with a new one
        /// </summary>
        /// <param name="labelObject">Label object to update</param>
        /// <param name="objectValue"> New Value</param>
        bool UpdateLabelObject(ILabelObject labelObject, String objectValue);  

        /// <summary>
        /// Set a new image on the imageobject
        /// </summary>
        /// <param name="objectName">Name of the image object to update</param>
        /// <param name="imageFile">Image Filename to upload</param>
        bool SetImageFromFilePath(String objectName, String imageFile);
        /// <summary>
        /// Same as SetImageFromFilePath, but the image data comes as a base64 string instead of a
        /// file.
        /// </summary>
        bool SetImageFromBase64(String objectName, String base64String);
        /// <summary>
        /// Save the current state of the label to a file
        /// </summary>
        /// <param name="fileName">Filename to save the label</param>
        bool Save(String fileName);
        /// <summary>
        /// Returns a list of objects found in the label
        /// </summary>
        IEnumerable<ILabelObject> GetLabelObjects();
        /// <summary>
        /// Returns the Label Object for the name passed
        /// </summary>
        ILabelObject GetLabelObject(String objName);
    }
}
