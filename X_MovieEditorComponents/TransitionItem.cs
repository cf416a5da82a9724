/*
 * One transition entry in a menu. It holds a record id and a name, and it has a command that looks
 * up the matching database object and passes it to a core replace command supplied by the caller.
 */
using Braveren.AppFramework;
using Braveren.AppFramework.WPF;
using Braveren.NGStudio.Api;
using System.Windows.Input;
using Braveren.NGStudio.EditorComponents.Util;
using ICommand = System.Windows.Input.ICommand;

namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
    public class TransitionItem
    {
        private ICommand ReplaceTransitionCoreCommand;
        private ModelCommand _replaceTransitionHandleCommand;

        public TransitionItem(uint recordId, string transitionName, ICommand replaceTransitionCoreCommand)
        {
            RecordId = recordId;
            TransitionName = transitionName;
            ReplaceTransitionCoreCommand = replaceTransitionCoreCommand;
            _replaceTransitionHandleCommand = new ModelCommand(ExecuteReplaceTransition, null);
        }
        public string TransitionName { get; private set; }
        public uint RecordId { get; private set; }

        public Braveren.TaltaNia.AssetDb.IDbObject DbObj
        {
            get
            {
                // The lookup runs on each read, so a missing interface or library model gives null
                // instead of throwing.
                IRichLibraryModel mediaManagerModelInternal = PublicInterface.Get<IRichLibraryModel>();
                if (mediaManagerModelInternal != null && mediaManagerModelInternal.LibraryModel != null)
                    return mediaManagerModelInternal.LibraryModel.GetDbObject(RecordId);
                return null;
            }
        }

        //
        //----------------------------------
        // COMMANDS

        public ICommand ReplaceTransitionHandleCommand
        {
            get { return _replaceTransitionHandleCommand; }
        }

        private void ExecuteReplaceTransition(object parameter)
        {
            // With no core command this does nothing. Otherwise the core command gets the database
            // object, which is null when the library lookup fails.
            if (ReplaceTransitionCoreCommand != null)
                ReplaceTransitionCoreCommand.Execute(DbObj);
        }
    }
}
