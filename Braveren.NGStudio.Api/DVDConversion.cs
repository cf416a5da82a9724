/*
 * Two contracts for moving between DVD and sequence projects: one saves a DVD project path as a
 * sequence project and returns a string, the other holds a sequence and a menu object.
 */
using Braveren.AppFramework;
using Braveren.TaltaNia;
using Braveren.TaltaNia.AssetDb;

namespace Braveren.NGStudio.Api
{
    public interface IConvertDVDToSequence : IPublicInterface
    {
        string SaveAsSequenceProject(string dvdProjectPath);
    }

    public interface ICreateDVDFromSequence
    {
        ISequence Sequence { get; set; }
        IDbObject InsertMenu { get; set; }
    }
}
