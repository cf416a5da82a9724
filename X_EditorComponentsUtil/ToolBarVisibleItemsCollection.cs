/*
 * Keeps a per-key visibility flag for toolbar items, backed by an in-memory dictionary and by the
 * settings section named by settingsTag. The indexer is the main entry point: reads go through
 * GetIsVisibleItem and writes go through SetIsVisibleItem, followed by a PropertyChanged
 * notification so that bindings on the indexer refresh. A key that has never been seen counts as
 * visible, and settings override the cached value whenever a settings service is available.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;

using Braveren.AppFramework;

namespace Braveren.NGStudio.EditorComponents.Util
{
    public class ToolBarVisibleItemsCollection : INotifyPropertyChanged, INotifyCollectionChanged
    {
        private string _settingsTag;

        #region IList members

        /// <summary>
        /// Exposes the cache directly; assigning a dictionary replaces the defaults that reads fall
        /// back to.
        /// </summary>
        public Dictionary<string, bool> Items
        {
            get { return _items; }
            set { _items = value; }
        }

        #endregion // IList members

        #region Event raisers

        /// <summary>
        /// Raise an event stating this collection has changed.
        /// </summary>
        protected void RaiseListChanged()
        {
            if (this.CollectionChanged != null)
            {
                // Reset tells listeners to re-read the whole collection instead of single items.
                this.CollectionChanged(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
            }
        }

        /// <summary>
        /// Raise an event stating the specified propertyName has changed.
        /// </summary>
        /// <param name="propertyName"></param>
        protected void RaisePropertyChanged(string propertyName)
        {
            try
            {
                if (PropertyChanged != null)
                {
                    // The event carries an empty property name, which WPF treats as a change to
                    // every property, including indexer bindings.
                    PropertyChanged(this, new PropertyChangedEventArgs(String.Empty));
                }
            }
            catch (NotSupportedException)
            {
                // some controls don't support property changed events
            }
        }

        #endregion // Event raisers

        #region Interface members

        public event PropertyChangedEventHandler PropertyChanged;

        public event NotifyCollectionChangedEventHandler CollectionChanged;

        #endregion // Interface members

        #region Public Interface

        public ToolBarVisibleItemsCollection(string settingsTag)
        {
            this._settingsTag = settingsTag;
        }

        public bool this[string propertyName]
        {
            get { return GetIsVisibleItem(propertyName); }
            set
            {
                SetIsVisibleItem(propertyName, value);
                this.RaisePropertyChanged(propertyName);
            }
        }

        #endregion // Public Interface

        #region Data

        private Dictionary<string, bool> _items = new Dictionary<string, bool>();
        /// <summary>
        /// Resolved once when the object is created; if no settings service exists, visibility
        /// lives only in memory for this instance.
        /// </summary>
        private ISettings settings = AppFramework.PublicInterface.Get<ISettings>();

        #endregion // Data

        private bool GetIsVisibleItem(string key)
        {
            bool result;

            if (!_items.TryGetValue(key, out result))
            {
                // An unknown key defaults to visible and is cached, so later reads use that cached
                // default.
                result = true;

                _items.Add(key, result);
            }

            if (settings != null)
            {
                // The stored setting wins over the cached value; the value read from settings is
                // returned but not written into _items.
                result = settings.ReadSettingBool(_settingsTag, key, result);
            }

            return result;
        }

        private void SetIsVisibleItem(string key, bool isVisible)
        {
            if (_items.ContainsKey(key))
            {
                _items[key] = isVisible;
            }
            else
            {
                _items.Add(key, isVisible);
            }

            if (settings != null)
            {
                // Every write is persisted immediately under the tag and key, so the choice
                // survives restarts.
                settings.WriteSettingBool(_settingsTag, key, isVisible);
            }
        }
    }
}
