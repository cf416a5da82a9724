/*
 * Turns requests about a clip's effects into engine commands and reads positions out of the effect
 * lists. Each changing method follows one path: find the list, or the track and clip indexes, ask
 * the registry from PublicInterface for a command, fill in its fields, then Run it on the given
 * command sequence. Source lists are named to a command by the source's ObjectId and the usage.
 * Track lists are named by the sequence's ObjectId plus track and clip indexes, and the track
 * index is found by matching the track's ObjectId within the sequence. Positions are list indexes,
 * as FindOperatorPos and GetEffectIndexes return them.
 */
using System;
using Braveren.AppFramework;
using Braveren.TaltaNia;

namespace Braveren.NGStudio.EditorComponents.ClipEditorComponents
{
    /// <summary>
    /// Reads and changes the effect lists of a clip: the corrections, property overrides and
    /// source effects of its source, and the effects of the clip on its track. Every change is an
    /// engine command run by the given command sequence; a method that changes something returns
    /// false when the list, the position or the command is not there.
    /// </summary>
    public static partial class EffectCollectionHandler
    {
        /// <summary>
        /// Corrections and property overrides both come from the source's ICorrections view, so a
        /// source without that view has neither list. A null source or any usage outside the three
        /// cases gives null.
        /// </summary>
        public static IEffectCollection GetCollection(ISource source, EffectUsage usage)
        {
            if (source == null)
                return null;
            switch (usage)
            {
                case EffectUsage.Correction:
                case EffectUsage.PropertyOverride:
                    ICorrections corrections = source.As<ICorrections>();
                    if (corrections == null)
                        return null;
                    // The same view serves both usages: Correction gives the Corrections list and
                    // PropertyOverride gives the PropertyOverrides list.
                    return usage == EffectUsage.Correction ? corrections.Corrections : corrections.PropertyOverrides;
                case EffectUsage.SourceEffect:
                    return source.SourceEffects;
                default:
                    return null;
            }
        }

        /// <summary>
        /// The clip's effect list is looked up by the index the track reports for the clip's
        /// ObjectId.
        /// </summary>
        public static IEffectCollection GetCollection(ITrack track, IBaseClip clip)
        {
            if (track == null || clip == null)
                return null;
            return track.GetClipEffects(track.GetClipIndex(clip.ObjectId));
        }

        /// <summary>
        /// Whether the effect has a property in the category and it is of the operator.
        /// </summary>
        private static bool IsOperator(IEffect effect, OperatorId id, SourceCategories category)
        {
            // An effect with no property in the category never matches, whatever the id.
            IOperatorProperty property = effect.GetProperty(category);
            return property != null && property.ID == id;
        }

        /// <summary>
        /// The list position of the occurrence-th (from 0) effect of the operator in the
        /// category, -1 when there is none.
        /// </summary>
        public static int FindOperatorPos(IEffectCollection collection, OperatorId id, int occurrence, SourceCategories category)
        {
            if (collection == null)
                return -1;
            for (int i = 0; i < collection.Count; i++)
            {
                // The countdown only happens for matching effects, because && short-circuits.
                // Example: matches at 1, 4 and 6 with occurrence 1: at i = 1 the count 1 is not 0
                // and drops to 0, and at i = 4 it is 0, so 4 is returned. A negative occurrence
                // never reaches 0 and gives -1.
                if (IsOperator(collection[i], id, category) && occurrence-- == 0)
                    return i;
            }
            return -1;
        }

        /// <summary>
        /// A missing list (null source, source without corrections, unknown usage) gives -1 through
        /// the collection overload.
        /// </summary>
        public static int FindOperatorPos(ISource source, OperatorId id, int occurrence, EffectUsage usage, SourceCategories category)
        {
            return FindOperatorPos(GetCollection(source, usage), id, occurrence, category);
        }

        public static int FindOperatorPos(ITrack track, IBaseClip clip, OperatorId id, int occurrence, SourceCategories category)
        {
            return FindOperatorPos(GetCollection(track, clip), id, occurrence, category);
        }

        /// <summary>
        /// The first effect of the operator in the corrections list.
        /// </summary>
        public static int FindCorrectionPos(ISource source, OperatorId id, SourceCategories category)
        {
            return FindOperatorPos(source, id, 0, EffectUsage.Correction, category);
        }

        public static int FindPropertyOverridesPos(ISource source, OperatorId id, SourceCategories category)
        {
            return FindOperatorPos(source, id, 0, EffectUsage.PropertyOverride, category);
        }

        /// <summary>
        /// The effect's position in the list, its position among the effects of the same operator
        /// and the number of those; -1, -1 and 0 when the effect is not in the list.
        /// </summary>
        public static void GetEffectIndexes(IEffectCollection collection, IEffect effect, SourceCategories category,
            out int index, out int typeIndex, out int typeTotalCount)
        {
            index = -1;
            typeIndex = -1;
            typeTotalCount = 0;
            if (collection == null || effect == null)
                return;
            // With no property in the category, sameOperator stays false for every entry, so index
            // is still found but typeIndex stays -1 and typeTotalCount 0.
            IOperatorProperty property = effect.GetProperty(category);
            for (int i = 0; i < collection.Count; i++)
            {
                bool sameOperator = property != null && IsOperator(collection[i], property.ID, category);
                if (collection[i].ObjectId == effect.ObjectId)
                {
                    index = i;
                    // typeTotalCount has counted only the matches before i, so it is the effect's
                    // zero-based rank. The loop runs on to finish the count. Example:
                    // same-operator effects at 0, 2 and 5, effect at 2: index 2, typeIndex 1,
                    // typeTotalCount 3.
                    typeIndex = sameOperator ? typeTotalCount : -1;
                }
                if (sameOperator)
                    typeTotalCount++;
            }
        }

        private static T Create<T>() where T : class, ICommand
        {
            // Without a registry, no command is made and every changing method returns false.
            ICommandRegistry registry = PublicInterface.Get<ICommandRegistry>();
            return registry == null ? null : registry.CreateCommand<T>();
        }

        /// <summary>
        /// A simulated command shows the change without committing it.
        /// </summary>
        private static bool Run(ICommandSequence sequence, ICommand command, bool simulate)
        {
            if (sequence == null || command == null)
                return false;
            // Simulate is set before CanDo, so the check sees the mode the command will run in.
            command.Simulate = simulate;
            // Execute is reached only when CanDo holds, and a false from either one becomes the
            // method's result.
            return command.CanDo() && sequence.Execute(command);
        }

        private static bool GetTrackAndClipIndex(ISequence sequence, ITrack track, IBaseClip clip, out uint trackIndex, out uint clipIndex)
        {
            trackIndex = 0;
            clipIndex = 0;
            if (sequence == null || track == null || clip == null)
                return false;
            // A track that is not in the sequence leaves both indexes 0 and returns false. The
            // clip index comes from the track as it reports it.
            for (uint i = 0; i < sequence.GetTrackCount(); i++)
            {
                if (sequence.GetTrackId(i) == track.ObjectId)
                {
                    trackIndex = i;
                    clipIndex = track.GetClipIndex(clip.ObjectId);
                    return true;
                }
            }
            return false;
        }

        private static bool SetEffectActive(IEffectCollection collection, int index, bool active, ICommandSequence sequence)
        {
            // The position is checked against the current list before a command is made, so an
            // index out of range gives false without reaching the engine.
            if (collection == null || index < 0 || index >= collection.Count)
                return false;
            IModifyEffectCommand command = Create<IModifyEffectCommand>();
            if (command == null)
                return false;
            // The command finds the list by its ObjectId and the effect by its position in that
            // list.
            command.EffectListId = collection.ObjectId;
            command.Active = active;
            command.Position = index;
            // Switching an effect on or off never runs as a simulation.
            return Run(sequence, command, false);
        }

        public static bool SetEffectActive(ISource source, int index, bool active, EffectUsage usage, ICommandSequence sequence)
        {
            return SetEffectActive(GetCollection(source, usage), index, active, sequence);
        }

        public static bool SetEffectActive(ISource source, int index, bool active, EffectUsage usage, ICommandSequence sequence, bool subCommand)
        {
            return SetEffectActive(GetCollection(source, usage), index, active, sequence);
        }

        public static bool SetEffectActive(ISequence parent, ITrack track, IBaseClip clip, int index, bool active, ICommandSequence sequence)
        {
            return SetEffectActive(GetCollection(track, clip), index, active, sequence);
        }

        public static bool SetEffectActive(ISequence parent, ITrack track, IBaseClip clip, int index, bool active, ICommandSequence sequence, bool subCommand)
        {
            return SetEffectActive(GetCollection(track, clip), index, active, sequence);
        }

        private static void ActivateAllEffects(IEffectCollection collection, bool active, ICommandSequence sequence)
        {
            if (collection == null)
                return;
            for (int i = 0; i < collection.Count; i++)
            {
                // Only effects whose state differs get a command, so a list already in the wanted
                // state sends nothing. Each change is its own command, and the method reports none
                // of their results.
                if (collection.IsActive(i) != active)
                    SetEffectActive(collection, i, active, sequence);
            }
        }

        public static void ActivateAllEffects(ISource source, bool active, EffectUsage usage, ICommandSequence sequence)
        {
            ActivateAllEffects(GetCollection(source, usage), active, sequence);
        }

        public static void ActivateAllEffects(ISequence parent, ITrack track, IBaseClip clip, bool active, ICommandSequence sequence)
        {
            ActivateAllEffects(GetCollection(track, clip), active, sequence);
        }

        public static bool AddEffect(ISource source, OperatorId effectId, int presetId, int position, EffectUsage usage, ICommandSequence sequence, bool simulate)
        {
            // A null source gives false before the registry is asked.
            IAddClipEffectCommand command = source == null ? null : Create<IAddClipEffectCommand>();
            if (command == null)
                return false;
            command.SourceId = source.ObjectId;
            command.ListType = usage;
            command.EffectId = effectId;
            command.PresetId = presetId;
            // The position is passed as given. Apart from the command's own CanDo, nothing here
            // checks it against the list.
            command.Position = position;
            return Run(sequence, command, simulate);
        }

        public static bool AddEffect(ISequence parent, ITrack track, IBaseClip clip, OperatorId effectId, int presetId, int position, ICommandSequence sequence, bool simulate)
        {
            uint trackIndex, clipIndex;
            // The registry is asked only once the track is found in the sequence. Otherwise the
            // method returns false.
            IAddTrackEffectCommand command = GetTrackAndClipIndex(parent, track, clip, out trackIndex, out clipIndex) ? Create<IAddTrackEffectCommand>() : null;
            if (command == null)
                return false;
            // The sequence is named by ObjectId, and the track and clip by the indexes found
            // above.
            command.SetSequence(parent.ObjectId);
            command.TrackIndex = trackIndex;
            command.ClipIndex = clipIndex;
            command.EffectId = effectId;
            command.PresetId = presetId;
            command.Position = position;
            return Run(sequence, command, simulate);
        }

        public static bool AddEffectList(ISequence parent, ITrack track, IBaseClip clip, Guid effectListGuid, int position, ICommandSequence sequence, bool simulate)
        {
            uint trackIndex, clipIndex;
            IAddTrackEffectListCommand command = GetTrackAndClipIndex(parent, track, clip, out trackIndex, out clipIndex) ? Create<IAddTrackEffectListCommand>() : null;
            if (command == null)
                return false;
            command.SetSequence(parent.ObjectId);
            command.TrackIndex = trackIndex;
            command.ClipIndex = clipIndex;
            // The whole effect list named by the Guid goes in at the position, in one command.
            command.EffectListGuid = effectListGuid;
            command.Position = position;
            return Run(sequence, command, simulate);
        }

        public static bool RemoveEffect(ISource source, int position, EffectUsage usage, ICommandSequence sequence)
        {
            IEffectCollection collection = GetCollection(source, usage);
            // The collection is non-null only for a non-null source, so source.ObjectId below is
            // reached only with a source.
            IRemoveClipEffectCommand command = collection != null && position >= 0 && position < collection.Count ? Create<IRemoveClipEffectCommand>() : null;
            if (command == null)
                return false;
            command.SourceId = source.ObjectId;
            command.ListType = usage;
            command.Position = position;
            // Removal never runs as a simulation.
            return Run(sequence, command, false);
        }

        public static bool RemoveEffect(ISequence parent, ITrack track, IBaseClip clip, int position, ICommandSequence sequence)
        {
            uint trackIndex, clipIndex;
            IEffectCollection collection = GetCollection(track, clip);
            bool found = GetTrackAndClipIndex(parent, track, clip, out trackIndex, out clipIndex);
            // The command needs the indexes and a range-checked position, so both lookups must
            // succeed.
            IRemoveTrackEffectCommand command = found && collection != null && position >= 0 && position < collection.Count ? Create<IRemoveTrackEffectCommand>() : null;
            if (command == null)
                return false;
            command.SetSequence(parent.ObjectId);
            command.TrackIndex = trackIndex;
            command.ClipIndex = clipIndex;
            command.Position = position;
            return Run(sequence, command, false);
        }

        public static bool MoveEffect(ISource source, int position, int targetPosition, EffectUsage usage, ICommandSequence sequence, bool subCommand)
        {
            IMoveClipEffectCommand command = source == null ? null : Create<IMoveClipEffectCommand>();
            if (command == null)
                return false;
            command.SourceId = source.ObjectId;
            command.ListType = usage;
            // Only the source overload passes subCommand on to the engine command.
            command.SubCommand = subCommand;
            command.Position = position;
            // Neither position is checked here, and the command's CanDo decides whether the move
            // runs.
            command.TargetPosition = targetPosition;
            return Run(sequence, command, false);
        }

        public static bool MoveEffect(ISequence parent, ITrack track, IBaseClip clip, int position, int targetPosition, ICommandSequence sequence)
        {
            uint trackIndex, clipIndex;
            IMoveTrackEffectCommand command = GetTrackAndClipIndex(parent, track, clip, out trackIndex, out clipIndex) ? Create<IMoveTrackEffectCommand>() : null;
            if (command == null)
                return false;
            command.SetSequence(parent.ObjectId);
            command.TrackIndex = trackIndex;
            command.ClipIndex = clipIndex;
            command.Position = position;
            command.TargetPosition = targetPosition;
            return Run(sequence, command, false);
        }

        /// <summary>
        /// One command resets the whole list of the usage, not each effect.
        /// </summary>
        public static bool ResetAllEffects(ISource source, EffectUsage usage, ICommandSequence sequence)
        {
            IResetAllClipEffectCommand command = source == null ? null : Create<IResetAllClipEffectCommand>();
            if (command == null)
                return false;
            command.SourceId = source.ObjectId;
            command.ListType = usage;
            return Run(sequence, command, false);
        }
    }
}
