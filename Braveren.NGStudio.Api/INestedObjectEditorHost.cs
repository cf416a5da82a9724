using Braveren.TaltaNia;

namespace Braveren.NGStudio.Api
{
    /// <summary>
    /// An editor that hosts nested object editors: it opens the editor of an object it holds and
    /// inserts the objects that a nested editor creates.
    /// </summary>
    public interface INestedObjectEditorHost
    {
        string HostName { get; }
        bool OpenObjectEditor(object objData, string hint);
        MTime GetSuggestedDuration();
        bool InsertNewObject(object objData);
    }
}
