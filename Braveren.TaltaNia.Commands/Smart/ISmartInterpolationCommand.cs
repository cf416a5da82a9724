/*
 * SetActions takes an array of interpolation actions and returns bool; EffectDuration sets an
 * MTime.
 */
using Braveren.AppFramework;

namespace Braveren.TaltaNia.Commands.Smart
{
  public interface ISmartInterpolationCommand: ISmartEditCommand, ICommand
  {
    bool SetActions(OperatorInterpolationAction[] actions);
    MTime EffectDuration { set; }
  }
}
