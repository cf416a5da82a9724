/*
 * Player and menu operations of the DVD editor model: open a player with a document, project and
 * selected menu, move its position, check whether it is open, close it, and update menu info.
 */
using Braveren.TaltaNia;
using Braveren.AppFramework.WPF;
using Braveren.AppFramework;

namespace Braveren.NGStudio.Api
{
    public partial interface IDVDEditorModel : IMovieEditorModel
    {
        void UpdatePlayerPosition(MTime newPosition);
        bool IsPlayerOpen();
        void ClosePlayer();
        void OpenPlayer(IDocument document, IDVDProject project, IDVDMenu selectedMenu);
        void UpdateMenuInfo(IDVDProject project, IDVDMenu selectedMenu);
    }
}
