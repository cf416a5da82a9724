/*
 * Turns editor actions on a smart model into framework commands. Each public method creates a
 * command through the model's command registry, points it at the video, audio or whole smart
 * collection by object id, fills in its payload and hands it to ExecuteCommand. ExecuteCommand
 * checks CanDo, then locks the command sequence context and executes the command, logging an error
 * when either step fails and returning whether the command ran. The insert methods share
 * CreateSmartInsertCommand, and the Add variants append by passing the current collection count as
 * the insert index. Several methods run no command when their input list is empty.
 */
using System;
using System.Collections.Generic;
using Braveren.AppFramework;
using Braveren.LocalizationTools;
using Braveren.TaltaNia;
using Braveren.TaltaNia.AssetDb;
using Braveren.TaltaNia.Commands.Sequence;
using Braveren.TaltaNia.Commands.Smart;

namespace Braveren.NGStudio.EditorComponents.Smart
{
    internal class CommandHelper
    {
        /// <summary>
        /// The model supplies everything used here: the command registry, the command sequence, the
        /// collections used as targets and the transformer service queried for effect durations.
        /// </summary>
        internal CommandHelper(SmartModel smartModel)
        {
            _model = smartModel;
        }

        /// <summary>
        /// Appends at the end of the video collection: with 4 clips present the insert index is 4.
        /// Returns false when nothing admissible was found or the command could not run.
        /// </summary>
        internal bool AddDbVideo(IList<IDbObject> dbObjects)
        {
            Dbg.Write(DbgLevel.General, "CommandHelper.AddDbVideo", "dbObjects: " + dbObjects.Count);

            // Append video if any is available
            return InsertDbVideo(dbObjects, (int) _model.VideoCollection.Count);
        }

        /// <summary>
        /// Filters the objects through InsertDbAudio and appends after the last audio clip; nothing
        /// reports back whether a command ran.
        /// </summary>
        internal void AddDbAudio(IList<IDbObject> dbObjects)
        {
            Dbg.Write(DbgLevel.General, "CommandHelper.AddDbAudio", "dbObjects: " + dbObjects.Count);

            InsertDbAudio(dbObjects, (int) _model.AudioCollection.Count);
        }

        /// <summary>
        /// Takes already prepared id insert infos, so no admissibility filtering happens here. The
        /// command is created even for an empty list but is only executed when there is at least
        /// one entry.
        /// </summary>
        internal void AddDbAudio(List<IDInsertInfo> dbObjects)
        {
            Dbg.Write(DbgLevel.General, "CommandHelper.AddDbAudio", "dbObjects: " + dbObjects.Count);

            var command = CreateSmartInsertCommand(_model.AudioCollection, _model.AudioCollection.Count);

            if (dbObjects.Count > 0)
            {
                command.IDInsertInfos = dbObjects.ToArray();

                Dbg.Write(DbgLevel.General, "CommandHelper.AddDbAudio", "Inserted: " + dbObjects.Count);
                ExecuteCommand(command, "CommandHelper.AddDbAudio", "ISmartInsertCommand error: ");
            }
        }

        /// <summary>
        /// Works like the overload above but fills InsertInfos with record insert infos instead of
        /// id insert infos.
        /// </summary>
        internal void AddDbAudio(List<RecordInsertInfo> dbObjects)
        {
            Dbg.Write(DbgLevel.General, "CommandHelper.AddDbAudio", "dbObjects: " + dbObjects.Count);

            var command = CreateSmartInsertCommand(_model.AudioCollection, _model.AudioCollection.Count);

            if (dbObjects.Count > 0)
            {
                command.InsertInfos = dbObjects.ToArray();

                Dbg.Write(DbgLevel.General, "CommandHelper.AddDbAudio", "Inserted: " + dbObjects.Count);
                ExecuteCommand(command, "CommandHelper.AddDbAudio", "ISmartInsertCommand error: ");
            }
        }

        /// <summary>
        /// Lets the model split the objects into record and scene insert infos; if the model
        /// rejects them, false is returned before any command is created. The index is cast to
        /// uint, so it has to be non-negative.
        /// </summary>
        internal bool InsertDbVideo(IList<IDbObject> dbObjects, int index)
        {
            Dbg.Write(DbgLevel.General, "CommandHelper.InsertDbVideo", "dbObjects: " + dbObjects.Count);

            List<RecordInsertInfo> recordInsertInfos;
            List<SceneInsertInfo> sceneInsertInfos;

            if (!_model.GetAdmissibleMedia(dbObjects, out recordInsertInfos, out sceneInsertInfos))
                return false;

            //Create the command
            var command = CreateSmartInsertCommand(_model.VideoCollection, (uint) index);

            // Either list may come back null or empty, and only the non-empty ones are copied onto
            // the command, so one call can insert records and scenes together.
            if (recordInsertInfos != null && recordInsertInfos.Count > 0)
            {
                command.InsertInfos = recordInsertInfos.ToArray();
            }

            if (sceneInsertInfos != null && sceneInsertInfos.Count > 0)
            {
                command.SceneInsertInfos = sceneInsertInfos.ToArray();
            }

            Dbg.Write(DbgLevel.General, "CommandHelper.InsertDbVideo");

            return ExecuteCommand(command, "CommandHelper.AddDbVideo", "ISmartInsertCommand error: ");
        }

        internal void InsertDbAudio(IList<IDbObject> dbObjects, int index)
        {
            Dbg.Write(DbgLevel.General, "CommandHelper.InsertDbAudio", "dbObjects: " + dbObjects.Count);

            // Append audio if any is available
            var items = _model.GetAdmissibleAudios(dbObjects);
            // An empty result means no admissible audio, in which case no command is created.
            if (items.Length > 0)
            {
                var command = CreateSmartInsertCommand(_model.AudioCollection, (uint) index);

                command.InsertInfos = items;

                Dbg.Write(DbgLevel.General, "CommandHelper.InsertDbAudio", "Inserted: " + items.Length);
                ExecuteCommand(command, "CommandHelper.InsertDbAudio", "ISmartInsertCommand error: ");
            }
        }

        /// <summary>
        /// The indices are passed to the delete command as given; an empty list creates no command.
        /// </summary>
        internal void DeleteVideoClips(List<uint> clipIndices)
        {
            if (clipIndices.Count > 0)
            {
                Dbg.Write(DbgLevel.General, "CommandHelper.DeleteVideoClips: ", clipIndices.Count.ToString());

                var command = _model.ComRegistry.CreateCommand<ISmartDeleteCommand>();
                command.SetSmartCollection(_model.VideoCollection.ObjectId);
                command.ObjectIndices = clipIndices.ToArray();

                ExecuteCommand(command, "CommandHelper.DeleteVideoClips", "ISmartDeleteCommand error: ");
            }
        }

        internal void DeleteAudioClips(List<uint> clipIndices)
        {
            if (clipIndices.Count > 0)
            {
                Dbg.Write(DbgLevel.General, "CommandHelper.DeleteAudioClips: ", clipIndices.Count.ToString());

                var command = _model.ComRegistry.CreateCommand<ISmartDeleteCommand>();
                command.SetSmartCollection(_model.AudioCollection.ObjectId);
                command.ObjectIndices = clipIndices.ToArray();

                ExecuteCommand(command, "CommandHelper.DeleteAudioClips", "ISmartDeleteCommand error: ");
            }
        }

        internal void MoveVideoClips(List<uint> clipIndices, uint index)
        {
            if (clipIndices.Count > 0)
            {
                var command = _model.ComRegistry.CreateCommand<ISmartMoveCommand>();
                command.SetSmartCollection(_model.VideoCollection.ObjectId);
                command.ObjectIndices = clipIndices.ToArray();
                //PositionShift > 0 means "go right", PositionShift < 0 means "go left"
                command.PositionShift = (int)(index - clipIndices[0]);

                ExecuteCommand(command, "CommandHelper.MoveVideoClips", "ISmartMoveCommand error: ");
            }
        }

        /// <summary>
        /// Mirrors MoveVideoClips, but on the audio collection.
        /// </summary>
        internal void MoveAudioClips(List<uint> clipIndices, uint index)
        {
            if (clipIndices.Count > 0)
            {
                var command = _model.ComRegistry.CreateCommand<ISmartMoveCommand>();
                command.SetSmartCollection(_model.AudioCollection.ObjectId);
                command.ObjectIndices = clipIndices.ToArray();
                //PositionShift > 0 means "go right", PositionShift < 0 means "go left"
                command.PositionShift = (int)(index - clipIndices[0]);

                ExecuteCommand(command, "CommandHelper.MoveAudioClips", "ISmartMoveCommand error: ");
            }
        }

        internal void SelectTheme(OperatorId theme)
        {
            var command = _model.ComRegistry.CreateCommand<ISmartSelectThemeCommand>();
            command.SetSmartCollection(_model.SmartCollection.ObjectId);
            command.ApplyGlobalParameters = true;
            command.Theme = theme;

            ExecuteCommand(command, "CommandHelper.SelectTheme", "ISmartSelectThemeCommand error: ");
        }

        internal void SetVideoSettings(VideoFormat settings)
        {
            var command = _model.ComRegistry.CreateCommand<ISmartSetVideoSettingsCommand>();
            command.SetSmartCollection(_model.SmartCollection.ObjectId);
            command.Settings = settings;

            ExecuteCommand(command, "CommandHelper.SetVideoSettings", "ISmartSetVideoSettingsCommand error: ");
        }

        /// <summary>
        /// Calls with commit false are ignored entirely, so only committed calls create a command.
        /// The effect duration is read from the transformer service's current parameter set at the
        /// time of the call.
        /// </summary>
        internal void Interpolation(OperatorInterpolationAction[] actions, bool commit)
        {
            if (!commit)
                return; // No dangling commands when not commit

            var command = _model.ComRegistry.CreateCommand<ISmartInterpolationCommand>();
            command.SetSmartCollection(_model.SmartCollection.ObjectId);
            command.SetActions(actions);
            command.EffectDuration = _model.TransformerService.CurrentTransformerParameterSet.Duration;

            ExecuteCommand(command, "CommandHelper.Interpolation", "ISmartInterpolationCommand error: ");
        }

        /// <summary>
        /// Unlike the other builders, this one checks for a null command from the registry and then
        /// does nothing at all.
        /// </summary>
        internal void ParametersChanged(OperatorParameterAction action, int[] parameter_ids)
        {
            var command = _model.ComRegistry.CreateCommand<ISmartParameterCommand>();
            if (command != null)
            {
                command.SetSmartCollection(_model.SmartCollection.ObjectId);
                command.SetAction(action);
                command.SetParameterIDs(parameter_ids);
                command.EffectDuration = _model.TransformerService.CurrentTransformerParameterSet.Duration;

                ExecuteCommand(command, "CommandHelper.ParametersChanged", "ISmartParameterCommand error: ");
            }
        }

        /// <summary>
        /// Tags every given record with the localized latest-smart-collection string under the
        /// collection system tag class. The command is executed even when the list is empty, and
        /// its result is dropped.
        /// </summary>
        internal void AddLastUsedSmartCollectionTags(IList<uint> recordIDs)
        {
            var command = _model.ComRegistry.CreateCommand<IAssetDbRecordAddTagsCmd>();

            command.Tags = new List<string> { LocalizationHelper.GetString("Braveren.NGStudio.EditorComponents.Smart.LatestSmartCollection") };
            command.SysTagClassId = SystemTagsClass.Collection;
            foreach (var recordID in recordIDs)
            {
                command.RecordIds.Add(recordID);
            }

            ExecuteCommand(command, "CommandHelper.UpdateLastUsedSmartCollection",
                           "IAssetDbRecordAddTagsCmd error: ");

        }

        /// <summary>
        /// Clears the whole smart collection with ResetSettings on and reports whether the command
        /// ran.
        /// </summary>
        internal bool ClearContentCommand()
        {
            var command = _model.ComRegistry.CreateCommand<ISmartClearContentCommand>();
            command.SetSmartCollection(_model.SmartCollection.ObjectId);
            command.ResetSettings = true;

            return ExecuteCommand(command, "CommandHelper.ClearContentCommand", "ISmartClearContentCommand error: ");
        }

        /// <summary>
        /// Failure messages are built by appending a fixed suffix to the caller's prefix, so the
        /// log shows which command failed and at which stage.
        /// </summary>
        private bool ExecuteCommand(ICommand cmd, string source, string message)
        {
            bool result = cmd.CanDo();
            if (!result)
            {
                message += "CanDo failed!!!";
                Dbg.Write(DbgLevel.Error, source, message);
                return result;
            }

            result = false;
            // If the context cannot be locked, the command is never executed and the call counts
            // as a failure, logged the same way as a failed Execute.
            if (_model.ComSequence.TryLockContext(cmd, 0))
            {
                result = _model.ComSequence.Execute(cmd);
            }

            if (!result)
            {
                message += "Execute failed!!!";
                Dbg.Write(DbgLevel.Error, source, message);
            }

            return result;
        }

        /// <summary>
        /// Only the target collection and the insert index are set here; callers attach the insert
        /// infos before execution.
        /// </summary>
        private ISmartInsertCommand CreateSmartInsertCommand(ISmartCollection smartCollection, uint insertIndex)
        {
            var command = _model.ComRegistry.CreateCommand<ISmartInsertCommand>();
            command.SetSmartCollection(smartCollection.ObjectId);
            command.InsertIndex = insertIndex;
            return command;
        }

        private readonly SmartModel _model;
    }
}
