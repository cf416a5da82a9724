/*
 * Setters take a theme operator ID and a global-parameters flag.
 */
using Braveren.AppFramework;

namespace Braveren.TaltaNia.Commands.Smart
{
  public interface ISmartSelectThemeCommand: ISmartEditCommand, ICommand
  {
    OperatorId Theme { set; } 
    bool ApplyGlobalParameters { set; }
  }
}
