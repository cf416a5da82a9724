/*
 * Lists the kinds of player, with None as zero.
 */
namespace Braveren.TaltaNia
{
    /// <summary>
    /// The values are explicit from 0 to 5, so stored numbers stay fixed.
    /// </summary>
    [CSharpGenerator.ExportedInterface("FE08C7B8-F35B-7000-F1DE-27F3E0822905")]
    public enum PlayerType
    {
        None        = 0,
        Clip        = 1,
        Timeline    = 2,
        DVD         = 3,
        Title       = 4,
        SourceViewer = 5
    }
}
