using System;

using Braveren.AppFramework;

using Braveren.TaltaNia;
using Braveren.TaltaNia.Commands;

namespace Braveren.TaltaNia.Commands
{
    /// <summary>
    /// Command to add a marker to an object from the object model.
    /// </summary>
    public interface IObjectAddMarkerCommand : ICommand
    {
        /// <summary>
        /// Set the object on which to add the marker.
        /// </summary>
        /// <returns> true on success, false on failure </returns>
        bool SetObject(ID id);

        /// <summary>
        /// The position of the new marker.
        /// </summary>
        MTime Position { set; }
        /// <summary>
        /// The duration of the new marker in seconds.
        /// </summary>
        MTime Duration { set; }
        /// <summary>
        /// The string to set to the property of the new marker.
        /// </summary>
        string Property { set; }
    }

    /// <summary>
    /// Command to modify a marker on an object from the object model.
    /// </summary>
    public interface IObjectModifyMarkerCommand : ICommand
    {
        /// <summary>
        /// Set the object to whose marker will be modified.
        /// </summary>
        /// <remarks>
        /// This value must be set before the Command is executed.
        /// </remarks>
        bool SetObject(ID id);

        /// <summary>
        /// The index of the marker to be modified.
        /// </summary>
        UInt32 Index { set; }
        /// <summary>
        /// The new position of the marker.
        /// </summary>
        MTime NewPosition { set; }
        /// <summary>
        /// The new duration of the marker.
        /// </summary>
        MTime NewDuration { set; }
        /// <summary>
        /// The new string to set to the property of the marker.
        /// </summary>
        string NewProperty { set; }
    }

    /// <summary>
    /// Command to remove a marker from an object in the object model.
    /// </summary>
    public interface IObjectRemoveMarkerCommand : ICommand
    {
        /// <summary>
        /// Set the object to whose marker will be removed.
        /// </summary>
        /// <remarks>
        /// This value must be set before the Command is executed.
        /// </remarks>
        bool SetObject(ID id);

        /// <summary>
        /// The index of the marker to be removed from the object.
        /// </summary>
        UInt32 Index { set; }
    }


    /// <summary>
    /// The command to set metadata on any object, typically a project ( couldn't see how to combine them rule CLS 3008 )
    /// </summary>
    public interface IObjectSetMetadataCommand : ICommand
    {
        /// <summary>
        /// Set the object for which this command will set metadata.
        /// </summary>
        /// <remarks>
        /// This value must be set before the Command is executed.
        /// </remarks>
        bool SetObject(ID clipId);

        /// <summary>
        /// Sets the metadata for the given object
        /// </summary>
        string Metadata { set; }
    } // interface IObjectSetMetadataCommand


    /// <summary>
    /// The command to set name on any object, typically a rename command.
    /// </summary>
    public interface IObjectSetNameCommand : ICommand
    {
        /// <summary>
        /// Set the object for which this command will set Name.
        /// </summary>
        /// <remarks>
        /// This value must be set before the Command is executed.
        /// </remarks>
        bool SetObject(ID clipId);

        /// <summary>
        /// Sets the name for the given object
        /// </summary>
        string ObjectName { set; }
    } // interface IObjectSetNameCommand

    /// <summary>
    /// The command to set the AudioFormat command via the command line. 
    /// </summary>
    public interface ISetAudioFormatCommand : ICommand
    {
        /// <summary>
        /// Set the object for which this command will set the audio format.
        /// </summary>
        /// <remarks>
        /// This value must be set before the Command is executed.
        /// </remarks>
        bool SetObject(ID id);

        /// <summary>
        /// Sets the audio format
        /// </summary>
        AudioFormat AudioFormat { set; }
    } // interface ISetAudioFormatCommand

    /// <summary>
    /// The command to set the video format command via the command line. 
    /// </summary>
    public interface ISetVideoFormatCommand : ICommand
    {
        /// <summary>
        /// Set the object for which this command will set the video formart.
        /// </summary>
        /// <remarks>
        /// This value must be set before the Command is executed.
        /// </remarks>
        bool SetObject(ID id);

        /// <summary>
        /// Sets the video format
        /// </summary>
        VideoFormat VideoFormat { set; }
    } // interface ISetVideoFormatCommand
}//namespace Braveren.TaltaNia.Commands
