/*
 * Creates playees from a file name, a GUID, an ID, or EWP and clip IDs, and checks by ID whether
 * one can be created.
 */
using System;
using Braveren.AppFramework;

namespace Braveren.TaltaNia
{
    public interface IPlayeeController : IPublicInterface
    {
        IPlayee CreatePlayee(string fileName);
        IPlayee CreatePlayee(Guid guidDB);
        IPlayee CreatePlayee(ID id);
        IPlayee CreateEWPInputPlayee(ID ewpID, ID clipID);
        bool CanCreatePlayee(ID id);
    }
}
