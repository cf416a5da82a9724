/*
 * Records a preset ID, a transformer name and a disc name. Only the disc name can be changed after
 * construction, and the constructor rejects null names.
 */
using System;

namespace Braveren.NGStudio.EditorComponents.Export.ExportDVD
{
    public class SavedDiscName
    {
        public int PresetID
        {
            get { return _presetID; }          
        }

        public string TransformerName
        {
            get { return _transformerName; }
        }

        public string DiscName
        {
            get { return _discName; }
            // Unlike the constructor, this setter accepts null.
            set { _discName = value; }
        }

        public SavedDiscName(int presetID, string transformerName, string discName)
        {
            // Throws InvalidOperationException when either string is null; empty strings are
            // accepted.
            if (null != transformerName && null != discName)
            {
                _presetID = presetID;
                _transformerName = transformerName;
                _discName = discName;
            }
            else
            {
                throw new InvalidOperationException("Parameter cannot be null");
            }
        }

        private int _presetID;
        private string _transformerName;
        private string _discName;
    }
}
