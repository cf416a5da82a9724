/*
 * A Smart collection edit with a single ResetSettings flag setter.
 */
using Braveren.AppFramework;

namespace Braveren.TaltaNia.Commands.Smart
{
  public interface ISmartClearContentCommand: ISmartEditCommand, ICommand
  {
    bool ResetSettings { set; }
  }
}
