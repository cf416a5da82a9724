using System;

namespace Braveren.TaltaNia
{
    /// <summary>
    /// Describes an asset record to insert by its guid, with an optional mark in and duration
    /// (MTime.Unassigned for the whole record).
    /// </summary>
    [Serializable]
    public partial class RecordInsertInfo
    {
        public RecordInsertInfo(Guid recordGuid) : this(recordGuid, MTime.Unassigned, MTime.Unassigned) { }

        public RecordInsertInfo(Guid recordGuid, MTime markIn, MTime duration)
        {
            RecordGuid = recordGuid;
            MarkIn = markIn;
            Duration = duration;
        }

        public Guid RecordGuid { get; private set; }
        public MTime MarkIn { get; private set; }
        public MTime Duration { get; private set; }
    }

    /// <summary>
    /// Describes a scene (sub record) to insert by its super record and sub id path, with an
    /// optional mark in and duration (MTime.Unassigned for the whole scene).
    /// </summary>
    [Serializable]
    public partial class SceneInsertInfo
    {
        public SceneInsertInfo(Guid superRecordId, uint[] subIdPath) : this(superRecordId, subIdPath, MTime.Unassigned, MTime.Unassigned) { }

        public SceneInsertInfo(Guid superRecordId, uint[] subIdPath, MTime markIn, MTime duration)
        {
            SuperRecordId = superRecordId;
            SubIdPath = subIdPath;
            MarkIn = markIn;
            Duration = duration;
        }

        public Guid SuperRecordId { get; private set; }
        public uint[] SubIdPath { get; private set; }
        public MTime MarkIn { get; private set; }
        public MTime Duration { get; private set; }
    }

    /// <summary>
    /// Describes an object of the object model to insert by its ID, with an optional mark in and
    /// duration (MTime.Unassigned for the whole object).
    /// </summary>
    [Serializable]
    public partial class IDInsertInfo
    {
        public IDInsertInfo(ID objectId, MTime markIn, MTime duration)
        {
            ObjectId = objectId;
            MarkIn = markIn;
            Duration = duration;
        }

        public ID ObjectId { get; private set; }
        public MTime MarkIn { get; private set; }
        public MTime Duration { get; private set; }
    }
}
