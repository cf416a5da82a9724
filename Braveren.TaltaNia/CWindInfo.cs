/*
 * Mutable IWindInfo holding a name, description and version, each with a public setter.
 */
using System;
using Braveren.AppFramework ;

namespace Braveren.TaltaNia
{
    internal class CWindInfo :  IWindInfo
    {
        private string _name = "";
        private string _description = "";

        /// <summary>
        /// The constructor does not set this, so Version is 0 until assigned.
        /// </summary>
        private uint _version;

        public CWindInfo(string name, string description)
        {
            // A null argument replaces the empty-string initializer, so Name or Description can be
            // null.
            _name = name;
            _description = description;
        }

        #region IWindInfo Members

        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }

        public string Description
        {
            get { return _description; }
            set { _description = value; }
        }

        public uint Version
        {
            get { return _version; }
            set { _version = value; }
        }

        #endregion
    }
}
