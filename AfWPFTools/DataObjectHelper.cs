/*
 * Stores and reads IDataObject entries, optionally keeping the real object out of the data object
 * itself. SetDataNonSerialized puts in a SerializableRef that holds only the format string, while
 * the payload sits in a static dictionary keyed by that format. GetData unwraps such a reference
 * back to the payload and returns any other value unchanged.
 */
using System;
using System.Collections.Generic;
using System.Windows;

namespace Braveren.AppFramework.WPF
{
    public class DataObjectHelper
    {
        [Serializable]
        private class SerializableRef
        {
            [NonSerialized]
            private static Dictionary<string, object> _internalData;

            private string _dataFormat;

            public object Data
            {
                // The dictionary is static and keyed only by format, so all references share it:
                // storing a second object under the same format replaces the first for every
                // earlier reference too.
                get { return _internalData[_dataFormat]; }
            }

            public SerializableRef(object dataObject, string dataFormat)
            {
                StoreDataObject(dataObject, dataFormat);
            }

            private void StoreDataObject(object dataObject, string dataFormat)
            {
                if (_internalData == null)
                {
                    _internalData = new Dictionary<string, object>();
                }
                _internalData[dataFormat] = dataObject;
                _dataFormat = dataFormat;
            }
        }

        public static void SetDataNonSerialized(IDataObject dataObject, string format, object data)
        {
            dataObject.SetData(format, new SerializableRef(data, format));
        }

        public static void SetData(IDataObject dataObject, string format, object data)
        {
            dataObject.SetData(format, data);
        }

        public static object GetData(IDataObject dataObject, string format)
        {
            try
            {
                // A null data object gives null, and so does any exception, including a missing
                // dictionary entry when Data is read.
                if (dataObject == null) { return null; }
                object oGetData = dataObject.GetData(format);
                SerializableRef refData = oGetData as SerializableRef;
                if(refData!=null){
                    return refData.Data;
                }
                return oGetData;
            }
            catch (Exception)
            {

            }
            return null;
        }
    }
}
