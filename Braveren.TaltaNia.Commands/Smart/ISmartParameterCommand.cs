/*
 * A Smart edit configured by bool-returning setters for the action, parameter IDs and position,
 * plus an effect duration property.
 */
using Braveren.AppFramework;

namespace Braveren.TaltaNia.Commands.Smart
{
  public interface ISmartParameterCommand: ISmartEditCommand, ICommand
  {
    bool SetAction(OperatorParameterAction action);

    bool SetParameterIDs(int[] IDs);
    bool SetPosition(MTime pos);

    MTime EffectDuration { set; }
  }

}
