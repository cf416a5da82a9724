/*
 * Extends the double value property with a detail ID and an expanded or collapsed state. The state
 * starts expanded and can always be set back to expanded, but collapsing is accepted only while
 * CanCollapse is true. An unchanged or rejected value is ignored silently. An accepted change
 * raises both the property-changed notification and the base change event.
 */
using Braveren.AppFramework;

namespace Braveren.NGStudio.EditorComponents.TitleEditorComponents
{
    public class ValuePropertyDetailDouble : ValuePropertyDouble
    {
        private bool _canCollapse = false;
        private string _detailID = string.Empty;
        private bool _isExpanded = true;

        public ValuePropertyDetailDouble(string id, string name, string hint, double min, double max, double defaultValue, double granularity, bool visible, bool enabled, bool selected, string customizedControlType, ValuePropertyBase.ChangeEventHandler change)
            : base(id, name, hint, min, max, defaultValue, granularity, visible, enabled, selected, customizedControlType, change)
        {
        }

        public string DetailID 
        {
            get { return _detailID; }
            set { _detailID = value; }
        }

        public bool IsExpanded
        {
            get { return _isExpanded; }
            set
            {
                if (_isExpanded != value)
                {
                    // With CanCollapse false, setting false leaves IsExpanded true and raises
                    // nothing. After CanCollapse becomes true, the same call collapses it.
                    if (value == true || _canCollapse == true)
                    {
                        _isExpanded = value;
                        OnPropertyChanged("IsExpanded");
                        OnChange("IsExpanded");
                    }
                }
            }
        }

        public bool CanCollapse
        {
            get { return _canCollapse; }
            // This raises only the property-changed notification, and setting it back to false
            // does not re-expand an entry that is already collapsed.
            set { if (_canCollapse != value) { _canCollapse = value; OnPropertyChanged("CanCollapse"); } }
        }
    }
}
