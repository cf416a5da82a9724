using System;
using System.Collections.Generic;
using Braveren.TaltaNia.AssetDb;

namespace Braveren.NGStudio.EditorComponents.MediaBrowser
{
    /// <summary>
    /// A tag editor control that can start the entry of a new tag.
    /// </summary>
    public interface IAddNewTag
    {
        void AddNewTag();
    }

    /// <summary>
    /// A control that asks its host to close it.
    /// </summary>
    public interface ICloseUserControlView
    {
        event Action CloseUserControlView;
    }

    /// <summary>
    /// Asks the user where the given missing media went, and relinks it; returns each relinked
    /// record with its new path.
    /// </summary>
    interface IMissingMediaProcessor
    {
        IDictionary<DbRecord, string> Execute(IEnumerable<IDbObject> objects);
    }

    /// <summary>
    /// The model of one group header of the library list, as the headers panel uses it.
    /// </summary>
    interface IGroupHeaderModel
    {
        bool IsCollapsed { get; }
        double GetVerticalOffset();
        double GetHeaderSpacing();
        object Clone();
        void CopyFrom(IGroupHeaderModel otherModel);
        bool Shutdown();
    }
}
