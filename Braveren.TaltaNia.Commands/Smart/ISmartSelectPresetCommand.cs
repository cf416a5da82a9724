/*
 * A Smart edit whose one method sets a preset by name and returns bool.
 */
using Braveren.AppFramework;

namespace Braveren.TaltaNia.Commands.Smart
{
  public interface ISmartSelectPresetCommand: ISmartEditCommand, ICommand
  {
    bool SetPresetName(string PresetName);
  }
}
