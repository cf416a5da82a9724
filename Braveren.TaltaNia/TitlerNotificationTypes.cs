/*
 * Names the kinds of titler notification as an enum whose values count up from zero in declaration
 * order.
 */
namespace Braveren.TaltaNia
{
    /// <summary>
    /// Kinds of titler notification; Unknown is the last value.
    /// </summary>
    public enum TitlerNotificationTypes
    {
        /// <summary>
        /// SceneChange takes the implicit value 0 and each later entry adds one, so Unknown is 31;
        /// inserting an entry anywhere shifts every value after it.
        /// </summary>
        SceneChange,
        ObjectAdded,
        ObjectDeleted,
        ConnectionAdded,
        ConnectionRemoved,
        ConnectionMoved,
        ConnectionChanged,
        SelectSet,
        SelectClear,
        ParameterChange,
        LookCurrent,
        FontCurrent,
        CurvePointAdded,
        CurvePointRemoved,
        CurvePointCurrent,
        AddMotion,
        DeleteMotion,
        ChangeMotionDuration,
        ObjectTime,
        BackgroundChange,
        NaturalPosition,
        ObjectsLockedChange,
        ObjectsVisibleChange,
        TextChange,
        ShowSafeAreas,
        BackgroundAudioChanged,
        ObjectsCreated,
        DetailAdded,
        DetailOrderChanged,
        DVDButtonChanged,
        TextDepthChanged,
        Unknown,
    }
}
