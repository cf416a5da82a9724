using System;
using System.Xml.Serialization;

namespace Braveren.AppFramework.WPF.Controls.FloatingWindow
{
    /// <summary>
    /// Defines the collection type used by the FloatingWindowRegistry type.
    /// </summary>
    [Serializable]
	public class FloatingWindowItemCollection : SerializableObservableCollection<FloatingWindowItem>
	{
        /// <summary>
        /// Initializes a new instance of the FloatingWindowItemCollection type.
        /// </summary>
		public FloatingWindowItemCollection()
		{
		}
		

    }
}
