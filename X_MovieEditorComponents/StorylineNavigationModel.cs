/*
 * A storyline model limited to navigation: the only edit it permits is an exclusive selection of
 * one storyline item, and every other action returns ErrorResult. Once that selection succeeds, it
 * rebuilds ObjectsToEdit from the selected clip, the sequence and the track, and raises
 * EditingObjectChanged. Nested editors never open, and the context menu is always disabled.
 */
using Braveren.NGStudio.Api;
using Braveren.NGStudio.EditorComponents.ClipEditorComponents;
using Braveren.NGStudio.EditorComponents.Util;
using Braveren.NGStudio.EditorComponents.Util.AggregatorEvents;
using Braveren.TaltaNia;
using System;

namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
    internal class StorylineNavigationModel : StorylineModel, IStorylineNavigationModel
    {
        public StorylineNavigationModel()
            : base()
        {
            this.SmartEditingMode = SmartButtonModes.SmartEditing; //smart mode per default in this timeline
            this.IsListenToSimulation = false;  // simulation not allowed here
            this.IsDragDropAllowed = false;
            // The model is marked active as soon as it is constructed.
            this.IsActive = true;
        }

        /// <summary>
        /// Reflects whatever ObjectsToEdit holds last, set either by SetActiveObject or by a
        /// successful selection.
        /// </summary>
        public object CurrentActiveObject { get { return ObjectsToEdit; } }
        public override bool IsContextMenuDisabled { get { return true; } }

        protected override bool OnCanOpenNestedEditor(uint trackIndex, uint clipIndex, Braveren.TaltaNia.ID effectID, string hint)
        {
            return false;
        }

        /// <summary>
        /// Replaces ObjectsToEdit without raising EditingObjectChanged.
        /// </summary>
        public void SetActiveObject(IObjectsInDocument editedObjects)
        {
            ObjectsToEdit = editedObjects;
        }

        public event Action<IContextNavigationModel, object, string> EditingObjectChanged;

        protected override IEditActionResult OnCanEditAction(EditActions action, EditActionType actionType, EditActionParameterBase parameter)
        {
            // Only StorylineSelectionSet continues to the base checks; every other action is
            // refused outright.
            switch ((int)action)
            {
                case (int)EditActions.StorylineSelectionSet:
                {
                    var selectionParam = parameter as EditActionStorylineSelectionSetParameter;
                    // A selection that passes the local checks still has to pass the base class's
                    // own checks.
                    return (CheckSelectionValid(selectionParam) == true) ? base.OnCanEditAction(action, actionType, parameter) : EditActionResultBase.ErrorResult;
                }
                default:
                    return EditActionResultBase.ErrorResult;
            }
        }

        protected override IEditActionResult OnEditAction(EditActions action, EditActionType actionType, EditActionParameterBase parameter)
        {
            // Repeating the check here means actions refused by OnCanEditAction never reach the
            // base edit.
            if (OnCanEditAction(action, actionType, parameter).CanDo)
            {
                var result = base.OnEditAction(action, actionType, parameter);

                // now set ObjectsToEdit
                var storylineIndex = (parameter as EditActionStorylineSelectionSetParameter).StorylineStartIndex;
                OnEditingObjectChanged(storylineIndex);
                return result;
            }
            return EditActionResultBase.ErrorResult;
        }

        /// <summary>
        /// Accepts only an exclusive selection whose start is set and equals its end. For example,
        /// start 3 and end 3 pass the first test, while start 3 and end 5 fail it.
        /// </summary>
        private bool CheckSelectionValid(EditActionStorylineSelectionSetParameter selectionParam)
        {
            // check start and end of selection is set
            if (selectionParam.SelectionType != SelectionType.Exclusive ||
                selectionParam.StorylineStartIndex == uint.MaxValue ||
                selectionParam.StorylineStartIndex != selectionParam.StorylineEndIndex)
            {
                return false;
            }

            // check left and right boundaries are not selected
            if (selectionParam.StorylineStartIndex == ClipIndexToStorylineIndex(GetFirstSelectedClipIndex(TrackIndex)) &&
                selectionParam.StorylineStartIndex == ClipIndexToStorylineIndex(GetLastSelectedClipIndex(TrackIndex)))
            {
                return false;
            }

            return true;
        }

        private void OnEditingObjectChanged(uint storylineIndex)
        {
            // MaxValue carries no index, so ObjectsToEdit and subscribers are left unchanged.
            if (storylineIndex == uint.MaxValue) // unselect all?
            {
                return;
            }

            var clip = Track.GetClip(StorylineIndexToClipIndex(storylineIndex));
            // The objects are ordered clip, sequence, track.
            ObjectsToEdit = new ObjectsInDocument(this.Document, new[] { clip.ObjectId, Sequence.ObjectId, Track.ObjectId });
            if (EditingObjectChanged != null)
                EditingObjectChanged(this, ObjectsToEdit, "");
        }
    }
}
