/*
 * Setters choose a grid insert index and a ripple flag, and AddInsertInfo overloads supply the
 * effects.
 */
using System;
using Braveren.AppFramework;

namespace Braveren.TaltaNia.Commands.Sequence
{
    public interface IStorylineAddFilterCommand : ISequenceEditCommand, ICommand
  {
		uint InsertGridIndex { set; }
		bool bRippleSelection { set; }
		void AddInsertInfo(OperatorId operatorId, int presetId);
		void AddInsertInfo(Guid dbEffectCompositionGuid);
  }

}
