/*
 * Describes a browser item tool: a creation delegate, a view-option label, and enabled and
 * optional flags, with a copy constructor that duplicates all four fields.
 */
using System;
using AA = Braveren.AppFramework;
using AF = Braveren.AppFramework;
using AM = Braveren.TaltaNia;

namespace Braveren.NGStudio.Api
{
    [Serializable()]
    public class BrowserItemToolDescription
    {
        /// <summary>
        /// Excluded from serialization, so a deserialized description has a null delegate.
        /// </summary>
        [NonSerialized()]
        public CreateBrowserItemToolDelegate CreateDelegate;
        public string ViewOptionLabel;
        public bool IsEnabled;
        public bool IsOptional;

        public BrowserItemToolDescription()
        {
        }

        public BrowserItemToolDescription(BrowserItemToolDescription td)
        {
            CreateDelegate = td.CreateDelegate;
            ViewOptionLabel = td.ViewOptionLabel;
            IsEnabled = td.IsEnabled;
            IsOptional = td.IsOptional;
        }
    }    
}
