/*
 * Event argument carriers: one wraps a transformation result, and the other pairs a clip with the
 * out action to apply to it. Both expose public fields that their constructors fill.
 */
using System;
using Braveren.AppFramework;
using Braveren.AppFramework.WPF;
using Braveren.TaltaNia;

namespace Braveren.NGStudio.EditorComponents.Smart
{
  public class TransformationResultEventArgs : EventArgs
  {
    public TransformationResult Result;

    public TransformationResultEventArgs( TransformationResult result )
    {
      Result = result;
    }
  }

  public class BarToolActionEventArgs : EventArgs
  {
    public OutAction OutAction;
    public IBaseClip CurrentItem;
    public BarToolActionEventArgs( IBaseClip currentItem, OutAction outAction )
    {
      CurrentItem = currentItem;
      OutAction = outAction;
    }
  }

}
