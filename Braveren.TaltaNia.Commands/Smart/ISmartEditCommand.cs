using Braveren.AppFramework;

namespace Braveren.TaltaNia.Commands.Smart
{
  // This interface defines the base commands to manipulate Smart Collection
  // as a whole entity rather than the individual media nodes

    public interface ISmartEditCommand : ICommand
  {
    // Set Smart Collection, this command must be issued for following edits
    bool SetSmartCollection(ID id);
  }

}
