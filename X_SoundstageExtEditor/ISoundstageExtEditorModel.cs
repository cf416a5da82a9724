/*
 * Declares the model contract for the external Soundstage editor: variation selection, document
 * access and external-UI activation on top of the framework's editor, command and
 * change-notification interfaces.
 */
using System.ComponentModel;
using System.Windows;
using Braveren.AppFramework;

using Braveren.NGStudio.Api;
using Braveren.NGStudio.ElromexTools;
using Braveren.TaltaNia;
using Braveren.TaltaNia.AssetDb;
using Braveren.AppFramework.WPF;

namespace Braveren.NGStudio.Editors.SoundstageExtEditor
{
    interface ISoundstageExtEditorModel : IEditorModel, IModel, INotifyPropertyChanged, ICommandSequenceHolder
    {
        bool SetVariation(string name);
        bool SetSequenceVariation(string name);

        object objData
        {
            get;
            set;
        }

        IDocument Document { get; }

        IDocumentManager DocumentManager { get; }

        string ProviderName { get;}

        bool Shutdown();
        /// <summary>
        /// The view calls this after its base initialization, and calls ExtUiDeactivate before its
        /// base shutdown.
        /// </summary>
        bool ExtUiActivate();
        bool ExtUiDeactivate();
    }
}
