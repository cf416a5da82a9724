/*
 * Keeps the importer's capture and import settings, such as audio level, file naming, capture
 * mode, scene detection, duplicate handling, remembered devices and the import window's last
 * position, as typed properties over one value property bag. The constructor builds the bag with
 * every setting and its start value, assigns it to the inherited PropertyBag, and only then
 * publishes the model through IImporterInvisibleControlPanelModel, so anyone reaching it that way
 * sees a complete bag. Each property looks up its entry by a string id, casts it to the expected
 * value kind, and raises a change event when it writes. Enum-backed lists store positions that are
 * cast straight to and from enum values. The remembered device ids are string lists indexed by
 * enum value, rebuilt when their length no longer matches the enum. SaveChanges, also called from
 * Shutdown, clears the first-run flag and then applies the bag's changes.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using Braveren.AppFramework;
using Braveren.AppFramework.WPF;
using Braveren.NGStudio.Api;
using Braveren.NGStudio.Api.Import;
using Braveren.NGStudio.Api.CyriRel;
using Braveren.NGStudio.EditorComponents.ControlPanelComponents;
using Braveren.NGStudio.Api.Import.DeviceManagement;
using Braveren.NGStudio.Api.Import.ImportManagement;

namespace DesktopNS
{
    /// <summary>
    /// Holds the import and capture settings in one property bag, built in the constructor and
    /// saved at shutdown. Each property is looked up by its string id. Most getters fall back to a
    /// fixed value when the id is not in the bag.
    /// </summary>
    internal class ImporterInvisibleControlPanelModel : InspectorControlPanelModel, IImporterInvisibleControlPanelModel
    {
        /// Fields
        private static readonly string _filenameTypeId = "filename_type";
        /// <summary>
        /// The constructor adds each setting under one of these ids, and the properties,
        /// ResetSetting and the device methods look it up by the same string. Most setters also
        /// raise their change event under the id rather than under the property name. An id and all
        /// of its lookups must therefore change together.
        /// </summary>
        private static readonly string _filePrefixTypeId = "file_prefix_type";
        private static readonly string _targetItemActionId = "target_item_action";
        private static readonly string _targetItemDeleteOriginalId = "target_delete_original";
        private static readonly string _targetItemDeleteOriginalShowNextTimeId = "target_delete_original_show_next_time";
        private static readonly string _captureFileNameId = "capture_filename";
        private static readonly string _importFileNameId = "import_filename";
        private static readonly string _currentTagId = "current_tag";
        private static readonly string _currentCollectionId = "current_collection";
        private static readonly string _importAsAnimationId = "import_as_animation";
        private static readonly string _animationFrameRateId = "animation_framerate_id";
        private static readonly string _ignoreDuplicationId = "ignore_duplication";
        private static readonly string _lastDeviceTypeId = "last_device_type";
        /// <summary>
        /// Holds one remembered device id per DeviceType. The DeviceType overloads of
        /// GetLastDeviceID and SetLastDeviceID read and write it, using the enum value as the
        /// index.
        /// </summary>
        private static readonly string _lastDevicesId = "last_Devices";
        /// <summary>
        /// Same layout as the list above, but with one slot per ImportMode, used by the ImportMode
        /// overloads.
        /// </summary>
        private static readonly string _lastImportModeDevicesId = "last_ImportMode_Devices";
        private static readonly string _selectedMediaTypesId = "selected_MediaTypes";
        /// <summary>
        /// Key of the four-number list behind ImportWindowLastRect.
        /// </summary>
        private static readonly string _importWindowLastRect = "importWindow_LastRect";
        private static readonly string _firstTimeRunningId = "first_time_running";
        private static readonly string _audioVolumeId = "audio_volume";
        private static readonly string _audioMuteId = "audio_mute";
        private static readonly string _audioVolumeSpecifiedId = "audio_volume_specified";
        private static readonly string _audioMuteSpecifiedId = "audio_mute_specified";
        private static readonly string _sceneDetectionInterval = "capture_scenedetect_interval";
        private static readonly string _stopCapturingOnSiganlEnds = "stop_on_signal_ends";
        private static readonly string _captureMode = "capture_mode";
        /// <summary>
        /// Both dictionary ids hold plain string lists that the Serialize and Deserialize methods
        /// hand over whole. This class never reads their contents.
        /// </summary>
        private static readonly string _videoSettingsDictionary = "video_settings_dictionary";
        private static readonly string _audioSettingsDictionary = "audio_settings_dictionary";
        private static readonly string _captureFormat = "capture_format";

        /// <summary>
        /// These three names live only in private fields of this instance and not in the property
        /// bag, so the reset methods never touch them. Their change events carry the property name.
        /// </summary>
        private string _dvdbdFileName;
        private string _stopMotionFileName;
        private string _snapshotFileName;

        /// <summary>
        /// Id returns this same constant Guid for every instance, so the value does not change from
        /// one run to the next.
        /// </summary>
        private static readonly System.Guid _guid = new System.Guid("8D64EEE2-CD16-11DE-866F-B84D56D89593");
        public override System.Guid Id
        {
            get { return _guid; }
        }

        /// <summary>
        /// Backed by the double entry that the constructor creates with the arguments 0, 1 and a
        /// start value of 1. The setter passes the value through without clamping it here. When the
        /// entry is missing, the setter does nothing at all: no write, no specified flag and no
        /// event.
        /// </summary>
        public double AudioVolume
        {
            get
            {
                var volumeProperty = PropertyBag.GetProperty(_audioVolumeId) as ValuePropertyDouble;
                if (volumeProperty != null)
                {
                    return volumeProperty.Value;
                }

                // Full volume is assumed when the bag has no volume entry. Stored values lie
                // between 0 and 1.
                return 1.0f;
            }
            set
            {
                var volumeProperty = PropertyBag.GetProperty(_audioVolumeId) as ValuePropertyDouble;
                if (volumeProperty != null)
                {
                    volumeProperty.Value = value;
                    // Any write, even of the same value, marks the volume as explicitly chosen and
                    // raises a change event.
                    IsAudioVolumeSpecified = true;
                    OnPropertyChanged(_audioVolumeId);
                }
            }
        }

        /// <summary>
        /// A missing entry reads as not muted. As with AudioVolume, the setter does nothing when
        /// the entry is missing.
        /// </summary>
        public bool IsAudioMute
        {
            get
            {
                var muteProperty = PropertyBag.GetProperty(_audioMuteId) as ValuePropertyBool;
                return muteProperty != null && muteProperty.Value;
            }
            set
            {
                var muteProperty = PropertyBag.GetProperty(_audioMuteId) as ValuePropertyBool;
                if (muteProperty != null)
                {
                    muteProperty.Value = value;
                    // Any write marks mute as explicitly chosen, even if the value did not change.
                    IsAudioMuteSpecified = true;
                    OnPropertyChanged(_audioMuteId);
                }
            }
        }

        /// <summary>
        /// The AudioVolume setter sets this to true. In the shown code only this setter can put it
        /// back to false. The bag starts it at false, and reads return false when the entry is
        /// missing.
        /// </summary>
        public bool IsAudioVolumeSpecified
        {
            get
            {
                var volumeSpecifiedProperty = PropertyBag.GetProperty(_audioVolumeSpecifiedId) as ValuePropertyBool;
                return volumeSpecifiedProperty != null && volumeSpecifiedProperty.Value;
            }
            set
            {
                var volumeSpecifiedProperty = PropertyBag.GetProperty(_audioVolumeSpecifiedId) as ValuePropertyBool;
                if (volumeSpecifiedProperty != null)
                {
                    volumeSpecifiedProperty.Value = value;
                    OnPropertyChanged(_audioVolumeSpecifiedId);
                }
            }
        }

        /// <summary>
        /// Counterpart of IsAudioVolumeSpecified for mute. Every IsAudioMute write sets it to true,
        /// and the bag starts it at false.
        /// </summary>
        public bool IsAudioMuteSpecified
        {
            get
            {
                var muteSpecifiedProperty = PropertyBag.GetProperty(_audioMuteSpecifiedId) as ValuePropertyBool;
                return muteSpecifiedProperty != null && muteSpecifiedProperty.Value;
            }
            set
            {
                var muteSpecifiedProperty = PropertyBag.GetProperty(_audioMuteSpecifiedId) as ValuePropertyBool;
                if (muteSpecifiedProperty != null)
                {
                    muteSpecifiedProperty.Value = value;
                    OnPropertyChanged(_audioMuteSpecifiedId);
                }
            }
        }

        /// <summary>
        /// The getter casts the list's selected position to FilenameType. Unlike the audio setters,
        /// the setter compares first and raises its event under the bag id only when the position
        /// actually changes, so writing the current value raises nothing.
        /// </summary>
        public FilenameType FilenameType
        {
            get
            {
                var valuePropertyItemList = base.PropertyBag.GetProperty(_filenameTypeId) as ValuePropertyItemList;
                if (valuePropertyItemList != null)
                {
                    return (FilenameType)valuePropertyItemList.SelectedItem;
                }
                
                // DateTime is the fallback only when the id is missing. A fresh bag starts at
                // position 0 of the enum list.
                return FilenameType.DateTime;
            }
            set
            {
                var valuePropertyItemList = base.PropertyBag.GetProperty(_filenameTypeId) as ValuePropertyItemList;
                if (valuePropertyItemList.SelectedItem != (int)value)
                {
                    valuePropertyItemList.SelectedItem = (int)value;
                    OnPropertyChanged(_filenameTypeId);
                }
            }
        }
        
        /// <summary>
        /// Same position-to-enum mapping as FilenameType. ResetFilenameSettings puts this list back
        /// to position 0, which the getter reads as the value 0 cast to FilePrefixType.
        /// </summary>
        public FilePrefixType FilePrefixType
        {
            get
            {
                var valuePropertyItemList = base.PropertyBag.GetProperty(_filePrefixTypeId) as ValuePropertyItemList;
                if (valuePropertyItemList != null)
                {
                    return (FilePrefixType)valuePropertyItemList.SelectedItem;
                }

                return FilePrefixType.DefaultNames;
            }
            set
            {
                var valuePropertyItemList = base.PropertyBag.GetProperty(_filePrefixTypeId) as ValuePropertyItemList;
                if (valuePropertyItemList.SelectedItem != (int)value)
                {
                    valuePropertyItemList.SelectedItem = (int)value;
                    OnPropertyChanged(_filePrefixTypeId);
                }
            }
        }

        /// <summary>
        /// A plain field with no start value, so it reads null until set. Every write raises an
        /// event, even when the value is unchanged.
        /// </summary>
        public string DvdBdFileName
        {
            get { return _dvdbdFileName; }
            set 
            {
                _dvdbdFileName = value;
                OnPropertyChanged("DvdBdFileName");
            }
        }

        public string StopMotionFileName
        {
            get { return _stopMotionFileName; }
            set
            {
                _stopMotionFileName = value;
                OnPropertyChanged("StopMotionFileName");
            }
        }

        public string SnapshotFileName
        {
            get { return _snapshotFileName; }
            set
            {
                _snapshotFileName = value;
                OnPropertyChanged("SnapshotFileName");
            }
        }

        /// <summary>
        /// The bag's start value is a translated string looked up when the model is constructed. A
        /// missing entry reads as an empty string. The setter raises its event only when the text
        /// changes, using ordinary case-sensitive string comparison, so "a" and "A" count as
        /// different.
        /// </summary>
        public string CaptureFileName
        {
            get
            {
                var filenameProperty = PropertyBag.GetProperty(_captureFileNameId) as ValuePropertyString;
                if (filenameProperty != null)
                {
                    return filenameProperty.Value;
                }

                return string.Empty;
            }
            set
            {
                var filenameProperty = PropertyBag.GetProperty(_captureFileNameId) as ValuePropertyString;
                if (filenameProperty.Value != value)
                {
                    filenameProperty.Value = value;
                    OnPropertyChanged(_captureFileNameId);
                }
            }
        }

        /// <summary>
        /// Same pattern as CaptureFileName, with its own translated start value.
        /// </summary>
        public string ImportFileName
        {
            get
            {
                var filenameProperty = PropertyBag.GetProperty(_importFileNameId) as ValuePropertyString;
                if (filenameProperty != null)
                {
                    return filenameProperty.Value;
                }

                return string.Empty;
            }
            set
            {
                var filenameProperty = PropertyBag.GetProperty(_importFileNameId) as ValuePropertyString;
                if (filenameProperty.Value != value)
                {
                    filenameProperty.Value = value;
                    OnPropertyChanged(_importFileNameId);
                }
            }
        }
        
        /// <summary>
        /// Starts as an empty string in the bag, so an empty string is returned both before any
        /// write and when the entry is missing.
        /// </summary>
        public string CurrentTag
        {
            get
            {
                var tagProperty = PropertyBag.GetProperty(_currentTagId) as ValuePropertyString;
                if (tagProperty != null)
                {
                    return tagProperty.Value;
                }

                return string.Empty;
            }
            set
            {
                var tagProperty = PropertyBag.GetProperty(_currentTagId) as ValuePropertyString;
                if (tagProperty.Value != value)
                {
                    tagProperty.Value = value;
                    OnPropertyChanged(_currentTagId);
                }
            }
        }

        /// <summary>
        /// Same as CurrentTag, for the current collection name.
        /// </summary>
        public string CurrentCollection
        {
            get
            {
                var collectionProperty = PropertyBag.GetProperty(_currentCollectionId) as ValuePropertyString;
                if (collectionProperty != null)
                {
                    return collectionProperty.Value;
                }

                return string.Empty;
            }
            set
            {
                var collectionProperty = PropertyBag.GetProperty(_currentCollectionId) as ValuePropertyString;
                if (collectionProperty.Value != value)
                {
                    collectionProperty.Value = value;
                    OnPropertyChanged(_currentCollectionId);
                }
            }
        }

        /// <summary>
        /// Stored as an int under the capture format id. A missing entry reads as 0, which is also
        /// the start value the constructor gives it.
        /// </summary>
        public int CaptureFormatIndex
        {
            get
            {
                var tabIndexProperty = PropertyBag.GetProperty(_captureFormat) as ValuePropertyInt;
                if (tabIndexProperty != null)
                {
                    return tabIndexProperty.Value;
                }

                return 0;
            }
            set
            {
                var tabIndexProperty = PropertyBag.GetProperty(_captureFormat) as ValuePropertyInt;
                if (tabIndexProperty.Value != value)
                {
                    tabIndexProperty.Value = value;
                    OnPropertyChanged(_captureFormat);
                }
            }
        }

        /// <summary>
        /// Starts true in the bag, so a fresh bag reads true until SaveChanges writes false. A
        /// missing entry reads false.
        /// </summary>
        public bool FirstTimeRunning
        {
            get
            {
                var firstTimeProperty = PropertyBag.GetProperty(_firstTimeRunningId) as ValuePropertyBool;
                return firstTimeProperty != null && firstTimeProperty.Value;
            }
            set
            {
                var firstTimeProperty = PropertyBag.GetProperty(_firstTimeRunningId) as ValuePropertyBool;
                if (firstTimeProperty.Value != value)
                {
                    firstTimeProperty.Value = value;
                    OnPropertyChanged(_firstTimeRunningId);
                }
            }
        }

        /// <summary>
        /// Starts true in the bag, while a missing entry reads false.
        /// </summary>
        public bool DeleteOriginalItemShowNextTimeFlag
        {
            get
            {
                var showNextTimeProperty = PropertyBag.GetProperty(_targetItemDeleteOriginalShowNextTimeId) as ValuePropertyBool;
                return showNextTimeProperty != null && showNextTimeProperty.Value;
            }
            set
            {
                var showNextTimeProperty = PropertyBag.GetProperty(_targetItemDeleteOriginalShowNextTimeId) as ValuePropertyBool;
                if (showNextTimeProperty.Value != value)
                {
                    showNextTimeProperty.Value = value;
                    OnPropertyChanged(_targetItemDeleteOriginalShowNextTimeId);
                }
            }
        }

        /// <summary>
        /// A missing entry reads 0, which lies below the lower bound of 5 passed to the
        /// constructor. The setter raises its event under the bag id only when the value differs.
        /// </summary>
        public int SceneDetectionInterval
        {
            get
            {
                var sceneDetectionIntervalProperty = PropertyBag.GetProperty(_sceneDetectionInterval) as ValuePropertyInt;
                if (sceneDetectionIntervalProperty != null)
                {
                    return sceneDetectionIntervalProperty.Value;
                }

                return 0;
            }
            set
            {
                var sceneDetectionIntervalProperty = PropertyBag.GetProperty(_sceneDetectionInterval) as ValuePropertyInt;
                if (sceneDetectionIntervalProperty.Value != value)
                {
                    sceneDetectionIntervalProperty.Value = value;
                    OnPropertyChanged(_sceneDetectionInterval);
                }
            }
        }

        /// <summary>
        /// Reads DefaultValue instead of Value from the same entry, so it stays at the
        /// constructor's 20 whatever the user sets. It returns 0 when the entry is missing.
        /// </summary>
        public int DefaultSceneDetectionInterval
        {
            get
            {
                var sceneDetectionIntervalProperty = PropertyBag.GetProperty(_sceneDetectionInterval) as ValuePropertyInt;
                if (sceneDetectionIntervalProperty != null)
                {
                    return sceneDetectionIntervalProperty.DefaultValue;
                }

                return 0;
            }
        }

        public ImportAsAnimationMode ImportAsAnimation
        {
            get
            {
                base.PropertyBag.GetProperty(_importAsAnimationId);
                return ImportAsAnimationMode.NO;
            }
            set
            {
                // Writes the enum value as the list position. The value is compared first, so an
                // unchanged value raises no event.
                var valuePropertyItemList = base.PropertyBag.GetProperty(_importAsAnimationId) as ValuePropertyItemList;
                if (valuePropertyItemList.SelectedItem != (int)value)
                {
                    valuePropertyItemList.SelectedItem = (int)value;
                    OnPropertyChanged(_importAsAnimationId);
                }
            }
        }

        /// <summary>
        /// The list items are the FrameRateString of each preset, in the order
        /// GetFrameRatePresetList returns them, so a position only has meaning together with that
        /// order.
        /// </summary>
        public FrameRatePreset AnimationFrameRate
        {
            get
            {
                var valuePropertyItemList = base.PropertyBag.GetProperty(_animationFrameRateId) as ValuePropertyItemList;
                if (valuePropertyItemList != null)
                {
                    // The list stores the frame rate strings, so the selected string is mapped
                    // back to a preset. Null is returned when the id is missing.
                    string frameRateString = valuePropertyItemList.Items[valuePropertyItemList.SelectedItem];
                    return FrameRatePreset.FindPreset(frameRateString);
                }
                
                return null;
            }
            // Example: the list holds "A" and "B" with position 0 selected, and the value's string
            // is "B". The loop finds "B" at position 1, selects it and raises the event. If the
            // value's string is already the selected one, nothing happens.
            set
            {
                var valuePropertyItemList = base.PropertyBag.GetProperty(_animationFrameRateId) as ValuePropertyItemList;
                // Compared by the frame rate string, not by the preset object.
                if (valuePropertyItemList.Items[valuePropertyItemList.SelectedItem] != value.FrameRateString)
                {
                    // If no entry matches the string, the selection is left as it was, but the
                    // change event below is still raised.
                    for (int i = 0; i < valuePropertyItemList.Items.Count; ++i)
                    {
                        // Ordinary string equality, so only an exact, case-sensitive match selects
                        // a position.
                        if (valuePropertyItemList.Items[i] == value.FrameRateString)
                        {
                            valuePropertyItemList.SelectedItem = i;
                            break;
                        }
                    }
                    OnPropertyChanged(_animationFrameRateId);
                }
            }
        }

        /// <summary>
        /// Starts true in the bag, and a missing entry also reads true, so both starting cases
        /// agree.
        /// </summary>
        public bool StopCapturingOnSiganlEnds
        {
            get
            {
                var valueProperty = PropertyBag.GetProperty(_stopCapturingOnSiganlEnds) as ValuePropertyBool;
                if (valueProperty != null)
                {
                    return valueProperty.Value;
                }
                else
                {
                    // Stopping when the signal ends is the fallback when the setting is missing.
                    return true;
                }
            }
            set
            {
                var valueProperty = PropertyBag.GetProperty(_stopCapturingOnSiganlEnds) as ValuePropertyBool;
                if (valueProperty.Value != value)
                {
                    valueProperty.Value = value;
                    OnPropertyChanged(_stopCapturingOnSiganlEnds);
                }
            }
        }

        public CaptureMode CaptureMode
        {
            get
            {
                // Stored as a bool meaning "record audio": true maps to VideoAndAudio and false to
                // VideoOnly. A missing entry counts as true.
                bool audioCaptureMode = true;
                var valueProperty = PropertyBag.GetProperty(_captureMode) as ValuePropertyBool;
                if (valueProperty != null)
                {
                    audioCaptureMode = valueProperty.Value;
                }
                if (!audioCaptureMode)
                {
                    return CaptureMode.VideoOnly;
                }
                return CaptureMode.VideoAudio;
            }
            set
            {
                var valueProperty = PropertyBag.GetProperty(_captureMode) as ValuePropertyBool;
                // Any mode other than VideoAndAudio is stored as false, which reads back as
                // VideoOnly.
                bool audioCaptureMode = value == CaptureMode.VideoAudio;
                if (valueProperty.Value != audioCaptureMode)
                {
                    valueProperty.Value = audioCaptureMode;
                    OnPropertyChanged(_captureMode);
                }
            }
        }

        /// <summary>
        /// Reads the bag's default rather than the current value, with the same bool mapping as
        /// CaptureMode.
        /// </summary>
        public CaptureMode DefaultCaptureMode
        {
            get
            {
                var valueProperty = PropertyBag.GetProperty(_captureMode) as ValuePropertyBool;
                if (valueProperty != null)
                {
                    bool audioCaptureMode = valueProperty.DefaultValue;
                    if (!audioCaptureMode)
                    {
                        return CaptureMode.VideoOnly;
                    }
                    return CaptureMode.VideoAudio;
                }
                else
                {
                    // With no entry, VideoAudio is returned, the same fallback as CaptureMode.
                    return CaptureMode.VideoAudio;
                }
            }
        }

        /// <summary>
        /// The position is cast as with FilenameType. The constructor starts the list at position
        /// 1, so a fresh bag reads the enum value 1, while a missing entry reads None.
        /// </summary>
        public IgnoreDuplicationMode IgnoreDuplication
        {
            get
            {
                var valuePropertyItemList = base.PropertyBag.GetProperty(_ignoreDuplicationId) as ValuePropertyItemList;
                if (valuePropertyItemList != null)
                {
                    return (IgnoreDuplicationMode)valuePropertyItemList.SelectedItem;
                }

                return IgnoreDuplicationMode.None;
            }
            set
            {
                var valuePropertyItemList = base.PropertyBag.GetProperty(_ignoreDuplicationId) as ValuePropertyItemList;
                if (valuePropertyItemList.SelectedItem != (int)value)
                {
                    valuePropertyItemList.SelectedItem = (int)value;
                    OnPropertyChanged(_ignoreDuplicationId);
                }
            }
        }

        public ItemActions ItemAction
        {
            get
            {
                var valuePropertyItemList = base.PropertyBag.GetProperty(_targetItemActionId) as ValuePropertyItemList;
                if (valuePropertyItemList != null)
                {
                    // The stored index is one below the enum value: list position 0 maps to enum
                    // value 1, so the first item of ItemActions gets no position of its own. The
                    // setter subtracts the same 1, and both sides must change together.
                    return (ItemActions)valuePropertyItemList.SelectedItem + 1;
                }
                return ItemActions.None;
            }
            set
            {
                var valuePropertyItemList = base.PropertyBag.GetProperty(_targetItemActionId) as ValuePropertyItemList;
                // Mirrors the getter's offset: enum value 2 is stored as position 1.
                if (valuePropertyItemList.SelectedItem != (int)value - 1)
                {
                    valuePropertyItemList.SelectedItem = (int)value - 1;
                    // Raised with the property name rather than the bag id, unlike the other
                    // list-backed setters.
                    OnPropertyChanged("ItemAction");
                }
            }
        }

        /// <summary>
        /// A plain position cast, without ItemAction's offset. The constructor starts it at
        /// position 1, and a missing entry reads None.
        /// </summary>
        public DeleteOriginalType DeleteOriginal
        {
            get
            {
                var valuePropertyItemList = base.PropertyBag.GetProperty(_targetItemDeleteOriginalId) as ValuePropertyItemList;
                if (valuePropertyItemList != null)
                {
                    return (DeleteOriginalType)valuePropertyItemList.SelectedItem;
                }

                return DeleteOriginalType.None;
            }
            set
            {
                var valuePropertyItemList = base.PropertyBag.GetProperty(_targetItemDeleteOriginalId) as ValuePropertyItemList;
                if (valuePropertyItemList.SelectedItem != (int)value)
                {
                    valuePropertyItemList.SelectedItem = (int)value;
                    OnPropertyChanged(_targetItemDeleteOriginalId);
                }
            }
        }

        /// <summary>
        /// Stored as an int whose constructor range runs from 0 to one less than the number of
        /// DeviceType values. The getter casts it back without checking that the number names a
        /// declared value.
        /// </summary>
        public DeviceType LastDeviceType
        {
            get
            {
                var valueProperty = PropertyBag.GetProperty(_lastDeviceTypeId) as ValuePropertyInt;
                if (valueProperty != null)
                {
                    return (DeviceType)valueProperty.Value;
                }
                // Enum value 0 is the fallback when the id is missing.
                return (DeviceType)0;
            }
            set
            {
                var valueProperty = PropertyBag.GetProperty(_lastDeviceTypeId) as ValuePropertyInt;
                if (valueProperty.Value != (int)value)
                {
                    valueProperty.Value = (int)value;
                    OnPropertyChanged(_lastDeviceTypeId);
                }
            }
        }

        /// <summary>
        /// Backed by a string list that starts empty. The getter returns the entry's Value as the
        /// bag holds it. The setter replaces that Value and raises its event under the bag id, and
        /// does nothing when the entry is missing.
        /// </summary>
        public List<string> SelectedMediaTypesList
        {
            get
            {
                var valueProperty = PropertyBag.GetProperty(_selectedMediaTypesId) as ValuePropertyList<string>;
                if (valueProperty == null)
                {
                    // Returns null, not an empty list, when the id is missing.
                    return null;
                }
                return valueProperty.Value;
            }
            set
            {
                var valueProperty = PropertyBag.GetProperty(_selectedMediaTypesId) as ValuePropertyList<string>;
                if (valueProperty != null)
                {
                    valueProperty.Value = value;
                    OnPropertyChanged(_selectedMediaTypesId);
                }
            }
        }

        /// <summary>
        /// The start id of every DeviceType slot. GetLastDeviceID also returns it right after it
        /// rebuilds the list.
        /// </summary>
        private string _defaultDeviceID = "0";

        /// <summary>
        /// Each setting is created with its id, a display name, a hint text and a start value,
        /// followed by flags passed to the property constructors as they stand. The properties
        /// above rely on each id being added here with the matching value kind, because a different
        /// kind would make their casts yield null.
        /// </summary>
        public ImporterInvisibleControlPanelModel()
        {
            // The local bag shadows the base PropertyBag until the final assignment. The getters
            // therefore only see the bag once every property has been added.
            ValuePropertyBag PropertyBag = new ValuePropertyBag();
            // The bag's name is set before any property is added.
            PropertyBag.Name = "ImportSettingsEx";
            PropertyBag.AddProperty(new ValuePropertyDouble(_audioVolumeId, "Audio volume", "", 0.0f, 1f, 1f, true, true, false));
            PropertyBag.AddProperty(new ValuePropertyBool(_audioMuteId, "Audio mute", "", false, true, true, false));
            PropertyBag.AddProperty(new ValuePropertyBool(_audioVolumeSpecifiedId, "Audio Volume is Specified", "", false, false, true, false));
            PropertyBag.AddProperty(new ValuePropertyBool(_audioMuteSpecifiedId, "Audio Mute is Specified", "", false, false, true, false));

            // Items are added in the order Enum.GetValues returns them, so position n holds the
            // name of the n-th returned value.
            ValuePropertyItemList filenameTypeList = new ValuePropertyItemList(_filenameTypeId, "File Name Type", "", true, true, false);
            // Items are added in enum declaration order, and the getters cast the selected
            // position straight back to the enum. This only holds while the enum values equal
            // their positions 0, 1, 2 and so on.
            foreach (FilenameType filenameType in Enum.GetValues(typeof(FilenameType)))
            {
                filenameTypeList.AddItem(filenameType.ToString());
            }
            // Starts on the first value Enum.GetValues returned.
            filenameTypeList.SelectedItem = 0;
            PropertyBag.AddProperty(filenameTypeList);

            ValuePropertyItemList filePrefixTypeList = new ValuePropertyItemList(_filePrefixTypeId, "File Name Prefix Type", "", true, true, false);
            foreach (FilePrefixType filenameType in Enum.GetValues(typeof(FilePrefixType)))
            {
                filePrefixTypeList.AddItem(filenameType.ToString());
            }
            // Likewise, the prefix list starts on its first item.
            filePrefixTypeList.SelectedItem = 0;
            PropertyBag.AddProperty(filePrefixTypeList);

            // The start text comes from StringTranslator at construction time, so it is in
            // whatever language is active then. ResetSetting restores this same text as the
            // DefaultValue.
            PropertyBag.AddProperty(new ValuePropertyString(
                _captureFileNameId,
                "Capture File Name",
                "",
                StringTranslator.GetString ("Braveren.NGStudio.EditorComponents.Import.GlobalSettings.NameSettings.Desktop.CaptureDefault"),
                true, true, false, false));

            PropertyBag.AddProperty(new ValuePropertyString(
                _importFileNameId,
                "Import File Name",
                "",
                StringTranslator.GetString("Braveren.NGStudio.EditorComponents.Import.GlobalSettings.NameSettings.Desktop.ImportFileNameDefault"),
                true, true, false, false));
            // Collection and tag both start as empty strings.
            PropertyBag.AddProperty(new ValuePropertyString(_currentCollectionId, "Current Collection", "", string.Empty, true, true, false, false));
            PropertyBag.AddProperty(new ValuePropertyString(_currentTagId, "Current Tag", "", string.Empty, true, true, false, false));
            // The first-run flag starts true, and SaveChanges is what turns it off.
            PropertyBag.AddProperty(new ValuePropertyBool(_firstTimeRunningId, "First time running", "", true, false, true, false));
            PropertyBag.AddProperty(new ValuePropertyBool(_targetItemDeleteOriginalShowNextTimeId, "Show delete original window next time", "", true, true, true, false));
            PropertyBag.AddProperty(new ValuePropertyBool(_stopCapturingOnSiganlEnds, "Stop capturing when DV tape ends or video signal ends", "", true, true, true, false));
            // This bool backs CaptureMode, where true here reads as VideoAudio.
            PropertyBag.AddProperty(new ValuePropertyBool(_captureMode, "Record audio signal", "", true, true, true, false));
            // The last device type is kept within 0 to count-1. With four DeviceType values the
            // range is 0 to 3.
            int deviceTypeCount = Enum.GetValues(typeof(DeviceType)).Length;
            PropertyBag.AddProperty(new ValuePropertyInt(_lastDeviceTypeId, "Last Device Type", "", 0, deviceTypeCount - 1, 0, false, true, false));
            // The devices list starts empty and then gets one "0" per DeviceType. Its length then
            // equals the enum's count, which is what GetLastDeviceID and SetLastDeviceID check
            // before indexing.
            ValuePropertyList<string> devicesList = new ValuePropertyList<string>(_lastDevicesId, "Last Devices Id List", "", new List<string>(), true, true, false);
            // One slot per DeviceType, each starting at the default id.
            foreach (DeviceType deviceType in Enum.GetValues(typeof(DeviceType)))
            {
                // The loop variable itself is not used; only the number of DeviceType values
                // matters here.
                devicesList.Value.Add(_defaultDeviceID);
            }
            PropertyBag.AddProperty(devicesList);
            // The ImportMode list gets each mode's numeric value as a string rather than the
            // default device id. For example, modes with values 0, 1 and 2 give "0", "1" and "2".
            ValuePropertyList<string> importModeDevicesList = new ValuePropertyList<string>(_lastImportModeDevicesId, "Last ImportMode Devices Id List", "", new List<string>(), false, true, false);
            foreach (ImportMode sourceType in Enum.GetValues(typeof(ImportMode)))
            {
                int index = (int)sourceType;
                importModeDevicesList.Value.Add(index.ToString());
            }
            PropertyBag.AddProperty(importModeDevicesList);

            // Always four doubles, in the order X, Y, Width and Height. They start at zero, which
            // reads back as an empty Rect at the origin.
            ValuePropertyList<double> importWindowRect = new ValuePropertyList<double>(_importWindowLastRect, "Last ImportWindow position and size", "Hint", new List<double>(), false, true, false);
            for (int i = 0; i < 4; i++)
            {
                importWindowRect.Value.Add(0.0);
            }
            PropertyBag.AddProperty(importWindowRect);
            // Capture format index, limited to 0 to 2 with 0 as the start value.
            PropertyBag.AddProperty(new ValuePropertyInt(_captureFormat, "Profile class index", "", 0, 2, 0, false, true, false));

            // Selected media types, video settings and audio settings all start as empty lists.
            ValuePropertyList<string> selectedTypesList = new ValuePropertyList<string>(_selectedMediaTypesId, "Selected Media Types List", "",
                new List<string>(), true, true, false);
            PropertyBag.AddProperty(selectedTypesList);
            ValuePropertyList<string> videoSettingsList = new ValuePropertyList<string>(_videoSettingsDictionary, "Video Settings Dictionary", "",
                                                     new List<string>(), true, true, false);
            PropertyBag.AddProperty(videoSettingsList);
            ValuePropertyList<string> audioSettingsList = new ValuePropertyList<string>(_audioSettingsDictionary, "Video Settings Dictionary", "", 
                new List<string>(), true, true, false);
            PropertyBag.AddProperty(audioSettingsList);

            // Scene detection interval, range 5 to 600 with 20 as the default reported by
            // DefaultSceneDetectionInterval.
            PropertyBag.AddProperty(new ValuePropertyInt(_sceneDetectionInterval, "Scene detection interval", "",
                                                                         5, 600, 20, true, true, false));

            // Filled from Enum.GetValues in the same way as the other enum lists.
            var valueImportAsAnimationMode = new ValuePropertyItemList(_importAsAnimationId, "Import As Animation", "Hint", true, true, false);
            foreach (ImportAsAnimationMode mode in Enum.GetValues(typeof(ImportAsAnimationMode)))
            {
                valueImportAsAnimationMode.AddItem(mode.ToString());
            }
            // Starts on the second item of ImportAsAnimationMode.
            valueImportAsAnimationMode.SelectedItem = 1;
            PropertyBag.AddProperty(valueImportAsAnimationMode);
            
            // The item strings come from the presets and not from an enum, which is why
            // AnimationFrameRate maps by string instead of by casting the position.
            var valueAnimationFrameRate = new ValuePropertyItemList(_animationFrameRateId, "Animation FrameRate", "Hint", true, true, false);
            foreach (FrameRatePreset frameRate in FrameRatePreset.GetFrameRatePresetList())
            {
                valueAnimationFrameRate.AddItem(frameRate.FrameRateString);
            }
            // Position 0 is the first preset in the preset list's order.
            valueAnimationFrameRate.SelectedItem = 0;
            PropertyBag.AddProperty(valueAnimationFrameRate);

            var valueIgnoreDuplication = new ValuePropertyItemList(_ignoreDuplicationId, "Ignore Duplication", "Hint", true, true, false);
            foreach (IgnoreDuplicationMode mode in Enum.GetValues(typeof(IgnoreDuplicationMode)))
            {
                valueIgnoreDuplication.AddItem(mode.ToString());
            }
            // Starts on the second item of IgnoreDuplicationMode.
            valueIgnoreDuplication.SelectedItem = 1;
            PropertyBag.AddProperty(valueIgnoreDuplication);

            var valueItemAction = new ValuePropertyItemList(_targetItemActionId, "Item Action Mode", "Hint", true, true, false);
            foreach (ItemActions action in Enum.GetValues(typeof(ItemActions)))
            {
                valueItemAction.AddItem(action.ToString());
            }
            // Position 1, which the ItemAction getter reads as enum value 2.
            valueItemAction.SelectedItem = 1;
            PropertyBag.AddProperty(valueItemAction);

            var valueDeleteOriginal = new ValuePropertyItemList(_targetItemDeleteOriginalId, "Delete Original Mode", "Hint", true, true, false);
            foreach (DeleteOriginalType mode in Enum.GetValues(typeof(DeleteOriginalType)))
            {
                valueDeleteOriginal.AddItem(mode.ToString());
            }
            // Starts on the second item of DeleteOriginalType.
            valueDeleteOriginal.SelectedItem = 1;
            PropertyBag.AddProperty(valueDeleteOriginal);

            // Assigned only after all properties exist, so publishing below exposes a complete
            // bag.
            this.PropertyBag = PropertyBag;

            // Published last, so other components can reach the model through its interface only
            // after it is fully set up.
            PublicInterface.Publish<IImporterInvisibleControlPanelModel>(this);
        }

        /// <summary>
        /// A fixed text, the same for every instance.
        /// </summary>
        public string Description
        {
            get { return "Import Control Panel Model"; }
        }

        /// <summary>
        /// String settings go back to their default. Item lists go to position 0, even where the
        /// constructor picked a different start position. Other value kinds use their own reset.
        /// Unknown ids are ignored.
        /// </summary>
        private void ResetSetting(string nameSetting)
        {
            // The single lookup is tested against each kind in turn: string first, item list
            // second, any other kind last. A null lookup falls through all three branches and
            // raises no event.
            var valuePropertyBase = base.PropertyBag.GetProperty(nameSetting);
            var valuePropertyString = valuePropertyBase as ValuePropertyString;
            if (valuePropertyString != null)
            {
                valuePropertyString.Value = valuePropertyString.DefaultValue;
                OnPropertyChanged(nameSetting);
            }
            else
            {
                var valuePropertyItemList = valuePropertyBase as ValuePropertyItemList;
                if (valuePropertyItemList != null)
                {
                    valuePropertyItemList.SelectedItem = 0;
                    OnPropertyChanged(nameSetting);
                }
                else
                {
                    if (valuePropertyBase != null)
                    {
                        valuePropertyBase.ResetValueToDefault();
                        OnPropertyChanged(nameSetting);
                    }
                }
            }
        }
    
        /// <summary>
        /// Each reset raises the event under the bag id, then again under the property name, so
        /// bindings to either see the change.
        /// </summary>
        public void ResetFilenameSettings()
        {
            // Four events are raised in all, in this order: the prefix id, "FilePrefixType", the
            // filename type id, then "FilenameType".
            ResetSetting(_filePrefixTypeId);
            OnPropertyChanged("FilePrefixType");
            ResetSetting(_filenameTypeId);
            OnPropertyChanged("FilenameType");
        }

        /// <summary>
        /// The given list becomes the stored value, and no change event is raised. When the entry
        /// is missing, the call does nothing and the caller's list is left as it was.
        /// </summary>
        public void SerializeVideoSettings(List<string> serializeVideoSettings)
        {
            ValuePropertyList<string> videoSettingsList = PropertyBag.GetProperty(_videoSettingsDictionary) as ValuePropertyList<string>;
            if (videoSettingsList != null)
            {
                // The current list is emptied before being replaced, unless it is the caller's own
                // list, so any other holder of the old list sees it emptied.
                if (!ReferenceEquals(videoSettingsList.Value, serializeVideoSettings))
                    videoSettingsList.Value.Clear();
                videoSettingsList.Value = serializeVideoSettings;
            }
            return;
        }

        /// <summary>
        /// Example: after SerializeVideoSettings(list), this returns the entry's Value, which is
        /// what that call stored.
        /// </summary>
        public List<string> DeserializeVideoSettings()
        {
            ValuePropertyList<string> videoSettingsList = PropertyBag.GetProperty(_videoSettingsDictionary) as ValuePropertyList<string>;
            List<string> allVideoSettings = new List<string>();
            if (videoSettingsList != null)
            {
                // Returns the stored list itself when present. Otherwise it returns a new empty
                // list, never null.
                allVideoSettings = videoSettingsList.Value;
            }
            return allVideoSettings;
        }

        public void SerializeAudioSettings(List<string> serializeAudioSettings)
        {
            ValuePropertyList<string> audioSettingsList = PropertyBag.GetProperty(_audioSettingsDictionary) as ValuePropertyList<string>;
            if (audioSettingsList != null)
            {
                // Same order as for video: clear the old list, then store the caller's list.
                if (!ReferenceEquals(audioSettingsList.Value, serializeAudioSettings))
                    audioSettingsList.Value.Clear();
                audioSettingsList.Value = serializeAudioSettings;
            }
            return;
        }
        /// <summary>
        /// Same as DeserializeVideoSettings: it returns the stored value, or a new empty list when
        /// the entry is missing.
        /// </summary>
        public List<string> DeserializeAudioSettings()
        {
            ValuePropertyList<string> audioSettingsList = PropertyBag.GetProperty(_audioSettingsDictionary) as ValuePropertyList<string>;
            List<string> allAudioSettings = new List<string>();
            if (audioSettingsList != null)
            {
                allAudioSettings = audioSettingsList.Value;
            }
            return allAudioSettings;
        }

        /// <summary>
        /// Returns an empty string when the entry is missing. Example: if the stored list has one
        /// entry fewer than DeviceType has values, the list is rebuilt with one index string per
        /// value and "0" is returned.
        /// </summary>
        public string GetLastDeviceID(DeviceType deviceType)
        {
            string lastDeviceId = string.Empty;
            ValuePropertyList<string> lastDevicesId = PropertyBag.GetProperty(_lastDevicesId) as ValuePropertyList<string>;
            if (lastDevicesId != null)
            {
                //if the list has been changed, recreate these settings
                if (lastDevicesId.Value.Count != Enum.GetValues(typeof(DeviceType)).Length)
                {
                    // After the rebuild the default id is returned, not the rebuilt entry for this
                    // type.
                    SetDefaultDevicesID();
                    lastDeviceId = _defaultDeviceID;
                }
                else
                {
                    // Assumes DeviceType values run from 0 without gaps. For example, three values
                    // 0, 1 and 2 give a three-entry list.
                    lastDeviceId = lastDevicesId.Value[(int)deviceType];
                }
            }
            
            return lastDeviceId;
        }

        /// <summary>
        /// No change event is raised for this write, and a missing entry makes the call do nothing.
        /// </summary>
        public void SetLastDeviceID(DeviceType deviceType, string deviceID)
        {
            var lastDevicesId = PropertyBag.GetProperty(_lastDevicesId) as ValuePropertyList<string>;
            if (lastDevicesId != null)
            {
                //if the list has been changed, recreate these settings
                if (lastDevicesId.Value.Count != Enum.GetValues(typeof(DeviceType)).Length)
                {
                    // Rebuild first so the recursive call finds a list of the right length and
                    // writes the id by index. It recurses at most once, because the rebuild makes
                    // the lengths match.
                    SetDefaultDevicesID();
                    SetLastDeviceID(deviceType, deviceID);
                    return;
                }
                lastDevicesId.Value[(int)deviceType] = deviceID;
            }
        }

        //ImportMode Overloading
        public string GetLastDeviceID(ImportMode importMode)
        {
            // Same as the DeviceType overload, but over the ImportMode list. It returns an empty
            // string when the entry is missing, "0" right after a rebuild, and otherwise the slot
            // at the mode's numeric value.
            string lastDeviceId = string.Empty;
            var lastDevicesId = PropertyBag.GetProperty(_lastImportModeDevicesId) as ValuePropertyList<string>;
            if (lastDevicesId != null)
            {
                //if the list has been changed, recreate these settings
                if (lastDevicesId.Value.Count != Enum.GetValues(typeof(ImportMode)).Length)
                {
                    SetDefaultImportModeDevicesId();
                    lastDeviceId = _defaultDeviceID;
                }
                else
                {
                    // Indexes by the mode's numeric value, which matches its slot only while
                    // ImportMode values run from 0 without gaps.
                    lastDeviceId = lastDevicesId.Value[(int)importMode];
                }
            }

            return lastDeviceId;
        }

        /// <summary>
        /// Mirrors the DeviceType setter, with the same single retry after a rebuild and no change
        /// event.
        /// </summary>
        public void SetLastDeviceID(ImportMode importMode, string deviceID)
        {
            var lastDevicesId = PropertyBag.GetProperty(_lastImportModeDevicesId) as ValuePropertyList<string>;
            if (lastDevicesId != null)
            {
                //if the list has been changed, recreate these settings
                if (lastDevicesId.Value.Count != Enum.GetValues(typeof(ImportMode)).Length)
                {
                    // Rebuilds, then retries once with the now matching length.
                    SetDefaultImportModeDevicesId();
                    SetLastDeviceID(importMode, deviceID);
                    return;
                }
                lastDevicesId.Value[(int)importMode] = deviceID;
            }
        }

        /// <summary>
        /// Example: a stored list of 10, 20, 800 and 600 gives X 10, Y 20, Width 800 and Height
        /// 600. A missing entry also gives the all-zero Rect.
        /// </summary>
        public Rect ImportWindowLastRect
        {
            get
            {
                Rect rect = new Rect();
                var valueProperty = PropertyBag.GetProperty(_importWindowLastRect) as ValuePropertyList<double>;
                if (valueProperty != null)
                {
                    // Fewer than four stored numbers give an empty Rect rather than an exception.
                    if (valueProperty.Value.Count >= 4)
                    {
                        rect.X = valueProperty.Value[0];
                        rect.Y = valueProperty.Value[1];
                        rect.Width = valueProperty.Value[2];
                        rect.Height = valueProperty.Value[3];
                    }
                }
                return rect;
            }
            // The event is raised on every write, even with the same rectangle. A missing entry
            // makes the setter do nothing.
            set
            {
                var valueProperty = PropertyBag.GetProperty(_importWindowLastRect) as ValuePropertyList<double>;
                if (valueProperty != null)
                {
                    // Rewrites all four values in X, Y, Width, Height order, the same order the
                    // getter reads them.
                    valueProperty.Value.Clear();
                    valueProperty.Value.Add(value.X);
                    valueProperty.Value.Add(value.Y);
                    valueProperty.Value.Add(value.Width);
                    valueProperty.Value.Add(value.Height);
                    OnPropertyChanged(_importWindowLastRect);
                }
            }
        }

        /// <summary>
        /// Clears the first-run flag before applying, so the cleared flag is saved with the other
        /// changes.
        /// </summary>
        public void SaveChanges()
        {
            // Checked first, so the write happens only while the flag is still true.
            if (FirstTimeRunning)
            {
                FirstTimeRunning = false;
            }
            // ApplyChanges comes from the base model, and it runs whether or not the flag was
            // changed.
            ApplyChanges();
        }

        /// <summary>
        /// Called only from the DeviceType overloads when the list length does not match the enum
        /// count. It leaves a missing entry alone.
        /// </summary>
        private void SetDefaultDevicesID()
        {
            var lastDevicesId = PropertyBag.GetProperty(_lastDevicesId) as ValuePropertyList<string>;
            if (lastDevicesId == null)
            {
                return;
            }

            // Each slot is filled with its own index as a string, for example "0", "1", "2". The
            // constructor fills every slot with the default id "0" instead.
            lastDevicesId.Value.Clear();
            foreach (DeviceType deviceType in Enum.GetValues(typeof(DeviceType)))
            {
                int typeIndex = (int)deviceType;
                lastDevicesId.Value.Add(typeIndex.ToString());
            }
        }

        /// <summary>
        /// Called only from the ImportMode overloads on a length mismatch. It leaves a missing
        /// entry alone.
        /// </summary>
        private void SetDefaultImportModeDevicesId()
        {
            var lastDevicesId = PropertyBag.GetProperty(_lastImportModeDevicesId) as ValuePropertyList<string>;
            if (lastDevicesId == null)
            {
                return;
            }

            // Each slot holds its own index as a string, the same as the constructor's initial
            // fill for this list.
            lastDevicesId.Value.Clear();
            foreach (ImportMode importMode in Enum.GetValues(typeof(ImportMode)))
            {
                int modeIndex = (int)importMode;
                lastDevicesId.Value.Add(modeIndex.ToString());
            }
        }

        /// <summary>
        /// Returns whatever the base Shutdown returns. The save runs first, regardless of that
        /// result.
        /// </summary>
        public override bool Shutdown()
        {
            // Settings are applied before the base shutdown runs.
            SaveChanges();
            return base.Shutdown();
        }
    }
}
