/*
 * Decides which features and codecs the current edition may use, and starts CPixie's registration,
 * purchase and key dialogs for the UI. Init opens a CPixie session, maps its product ID to an
 * edition code through SKUMap, lets a command-line flag lower that code, and reports the results
 * to the model. IsFeatureEnabled and the other queries then read that edition code and the static
 * FeatureMatrix table, so Init has to run first. Each dialog runs on a background thread with its
 * own session and hands the result back to the UI thread through a captured dispatcher, which
 * raises PixieDialogClosed. Unlock calls flush CPixie's cache and then ask the asset watcher to
 * refresh database record status.
 */
using System;
using System.Collections.Generic;
using Braveren.Pixie;
using Braveren.TaltaNia.AssetDb;
using Braveren.TaltaNia.AssetWatcherService;
using System.Threading;
using Braveren.TaltaNia;
using System.Windows.Interop;
using Braveren.NGStudio.Api;
using Braveren.AppFramework;

namespace Braveren.NGStudio.ElromexTools
{
    /// <summary>
    /// Common API for UI
    /// </summary>
    public sealed class PixieHandler : IPixieHandler, IPublicInterface
    {
        #region Constants
        // PIDs for diferent versions of Studio 
        public const string PID_STUDIO17_ULTIMATE = "31110";
        /// <summary>
        /// Each product ID string here is a key in SKUMap, and also the value CheckCommandLineArgs
        /// passes to CPixie.OverridePID when it lowers the edition.
        /// </summary>
        public const string PID_STUDIO17_PLUS = "31109";
        public const string PID_STUDIO17 = "31108";
        public const string PID_STUDIO17_TRIAL = "31111";
        public const string PID_STUDIO17_OEM = "31112";
        // Stream Combine GUIDS
        private const string StreamCombine_FX = "D7E6F7A5-FC26-4B67-93D0-275BE54B9874";
        /// <summary>
        /// Passed with StreamCombine_FX to CPixie.RegisterFeatureMatrixCreativeElement at the end
        /// of Init, together with the matrix result for combining two video streams.
        /// </summary>
        private const string StreamCombine_UI = "D7E6F7A5-FC26-4B67-93D0-275BE54B9874";
        // EyeSelector GUIDS
        private const string EyeSelector_FX = "9DFB93C1-8EE7-4BD7-904E-DC0A7592DCD7";
        private const string EyeSelector_UI_1 = "9DFB93C1-8EE7-4BD7-904E-DC0A7592DCD7";
        private const string EyeSelector_UI_2 = "A40C7125-3B8A-417B-AFF3-864D28514ECD";
        #endregion
        /// <summary>
        /// Static field initializers run in textual order, so this instance is created before the
        /// static tables declared further down; the private constructor must not read those tables.
        /// </summary>
        private static readonly PixieHandler _instance = new PixieHandler();

        #region Private fields & members
        /// <summary>
        /// Session opened by Init and kept for codec queries and unlock calls. Init frees any
        /// earlier session before replacing it, and Shutdown frees it. The dialog worker thread
        /// opens its own session and does not touch this one.
        /// </summary>
        private CPixie _pixie;
        /// <summary>
        /// Collects one "Failed on" line for each matrix row whose OEM column is true while its HD
        /// column is false. The _FeatureMatrix constructor appends to it while FeatureMatrix is
        /// built, which works because this initializer comes first in textual order.
        /// </summary>
        private static string featuresOEMLessThanHD = "Checking: all features that disabled in HD SKU are disabled in OEM SKU: \n"; // This will be report about difference
		
        /// <summary>
        /// One row of the edition table: a feature ID and whether it is on for each of the four
        /// named editions. The rows are structs stored in an array, so IsFeatureEnabled can change
        /// a column in place through the array element.
        /// </summary>
        private struct _FeatureMatrix
        {
            public PixieFeatureenum Feature;
            public bool HD;
            /// <summary>
            /// Plus also serves as the Trial column on the feature path of IsFeatureEnabled.
            /// </summary>
            public bool Plus;
            public bool Ultimate;
            public bool OEM; 

            /// <summary>
            /// The parameter order is OEM, HD, Plus, Ultimate, which differs from the field order,
            /// and every table row passes its booleans in this order. For example, the
            /// CaptureImport_Import_Video_3GP row (true, false, true, true) sets OEM, Plus and
            /// Ultimate to true and HD to false.
            /// </summary>
            public _FeatureMatrix(PixieFeatureenum feature, bool oem, bool hd, bool plus, bool ultimate)
            {
                Feature = feature;
                HD = hd;
                Plus = plus;
                Ultimate = ultimate;
                OEM = oem;

                // The 3GP row above meets this condition, so "Failed on" followed by its enum name
                // is appended to featuresOEMLessThanHD while the static table is built.
                if (OEM && !HD)
                {
                    featuresOEMLessThanHD += "Failed on " + feature.ToString() + "\n"; ;
                }

            }
        };

        // The Matrix [RED - plugin is disabled for feature]
        private static readonly _FeatureMatrix[] FeatureMatrix = new _FeatureMatrix[]
        {
            #region codecs
	        new _FeatureMatrix(PixieFeatureenum.Pixie_Mpeg2Activated, false, false, false, false),
            new _FeatureMatrix(PixieFeatureenum.Pixie_Mpeg4Activated, false, false, false, false),
            new _FeatureMatrix(PixieFeatureenum.Pixie_H264Activated, false, false, false, false),

            new _FeatureMatrix(PixieFeatureenum.Pixie_IsMP3Activated, false, false, false, false),
            new _FeatureMatrix(PixieFeatureenum.Pixie_IsAACActivated, false, false, false, false),
            new _FeatureMatrix(PixieFeatureenum.Pixie_IsDolby2Activated, false, false, false, false),
            new _FeatureMatrix(PixieFeatureenum.Pixie_IsDolby5Activated, false, false, false, false),
            new _FeatureMatrix(PixieFeatureenum.Pixie_IsAMRActivated, false, false, false, false),
            new _FeatureMatrix(PixieFeatureenum.Pixie_IsMVCActivated, false, false, false, false),

            new _FeatureMatrix(PixieFeatureenum.Pixie_Is4KActivated, false, false, false, true),
            new _FeatureMatrix(PixieFeatureenum.Nicholson_LastCodec, false, false, false, true),
            #endregion

            #region features
            new _FeatureMatrix(PixieFeatureenum.CaptureImport_AddChange_Meta_data_create_collection, false, false, true, true), //Library_Collections
            new _FeatureMatrix(PixieFeatureenum.CaptureImport_AddChange_Meta_data_create_new_tag, false, false, true, true),
            new _FeatureMatrix(PixieFeatureenum.CaptureImport_Import_Video_3GP, true, false, true, true),
            new _FeatureMatrix(PixieFeatureenum.CaptureImport_Mark_InMark_Out_on_source, false, false, true, true), // same as Timeline_Source_Preview_MarkInMarkOut_handling
            new _FeatureMatrix(PixieFeatureenum.ControlPanel_Keyboard_Settings, false, false, true, true),
            new _FeatureMatrix(PixieFeatureenum.ControlPanel_Watchfolders_as_is, false, true, true, true),
            new _FeatureMatrix(PixieFeatureenum.DVD_Editor, false, true, true, true),
            new _FeatureMatrix(PixieFeatureenum.DVD_Multiple_DVD_menus, false, false, true, true),
            new _FeatureMatrix(PixieFeatureenum.DVD_EntryLevelUser_Tracks_Set, false, false, false, false),
            new _FeatureMatrix(PixieFeatureenum.DVD_Trim_button_thumbnail, false, false, true, true),
            new _FeatureMatrix(PixieFeatureenum.Export_Codec_Support, false, true, true, true), // same as Export_Export_to_Disk
            new _FeatureMatrix(PixieFeatureenum.Export_Export_to_Disk, false, true, true, true),
            new _FeatureMatrix(PixieFeatureenum.Export_Export_to_Disk_Blu_ray_Disc, false, false, false, true),
            new _FeatureMatrix(PixieFeatureenum.Export_Export_to_File_3GPP_DecodeEncode, true, false, true, true),
            new _FeatureMatrix(PixieFeatureenum.Export_Export_to_File_Audio_MP3_Encode, true, false, true, true),
            new _FeatureMatrix(PixieFeatureenum.Export_Export_to_Image_Sequence_, false, false, true, true), 
            new _FeatureMatrix(PixieFeatureenum.General_Green_sheet, false, false, false, true),
            new _FeatureMatrix(PixieFeatureenum.General_Project_imports_in_PS, false, true, true, true),
            new _FeatureMatrix(PixieFeatureenum.General_ScoreFitter_in_PS, false, true, true, true),
            new _FeatureMatrix(PixieFeatureenum.General_3D_Support, true, false, true, true),
            new _FeatureMatrix(PixieFeatureenum.General_Advanced_stereoscopic_3D_workflow_MVC_prosumer, true, false, true, true),
            new _FeatureMatrix(PixieFeatureenum.General_Combining_video_two_streams_to_one_S3D_stream, false, false, true, true),
            new _FeatureMatrix(PixieFeatureenum.Import_Cloud, false, true, true, true),
            new _FeatureMatrix(PixieFeatureenum.Import_Scan_for_assets, false, true, true, true),
            new _FeatureMatrix(PixieFeatureenum.Import_Stop_motion, false, true, true, true),
            new _FeatureMatrix(PixieFeatureenum.Import_Modes, false, true, true, true),
            new _FeatureMatrix(PixieFeatureenum.Import_Metadata, false, true, true, true),
            new _FeatureMatrix(PixieFeatureenum.ControlPannel_StorageLocation_DiscProjects, false, true, true, true),
            new _FeatureMatrix(PixieFeatureenum.ControlPannel_StorageLocation_DiscMenus, false, true, true, true),
            new _FeatureMatrix(PixieFeatureenum.ControlPanel_ProjectSettings_Trim_Mode, false, false, true, true),
            new _FeatureMatrix(PixieFeatureenum.Library_Full_Size_Library, false, true, true, true),
            new _FeatureMatrix(PixieFeatureenum.Library_AddingManaging_Tags, false, false, true, true),
            new _FeatureMatrix(PixieFeatureenum.Library_Smart_ArchiveRestore_of_Project_and_Used_Media, false, false, true, true),
            new _FeatureMatrix(PixieFeatureenum.Library_Collections, false, false, true, true),
            new _FeatureMatrix(PixieFeatureenum.Library_Filtering_by_Date, false, false, true, true),
            new _FeatureMatrix(PixieFeatureenum.Library_Filtering_by_Tags, false, false, true, true),
            new _FeatureMatrix(PixieFeatureenum.Library_List_view, false, false, true, true),
            new _FeatureMatrix(PixieFeatureenum.Library_Make_New_Shortcut_to_Media, false, false, true, true), // same as Library_Collections
            new _FeatureMatrix(PixieFeatureenum.Library_Create_Media_Subclip, false, false, true, true),
            new _FeatureMatrix(PixieFeatureenum.Library_Property_View, false, false, true, true),
            new _FeatureMatrix(PixieFeatureenum.Library_Show_thumbnail_indicators, false, false, true, true),
            new _FeatureMatrix(PixieFeatureenum.Library_Sub_Collections, false, false, true, true), // same as Library_Collections
            new _FeatureMatrix(PixieFeatureenum.Library_Upload_to_Cloud, false, true, true, true),
            new _FeatureMatrix(PixieFeatureenum.Media_Editor_Compress_Adjust_Settings, false, false, true, true),
            new _FeatureMatrix(PixieFeatureenum.Media_Editor_Disabling_Effects, false, false, true, true),
            new _FeatureMatrix(PixieFeatureenum.Media_Editor_De_Esser_Presets, false, false, true, true),
            new _FeatureMatrix(PixieFeatureenum.Media_Editor_De_Esser_Adjust_Settings, false, false, true, true),
            new _FeatureMatrix(PixieFeatureenum.Media_Editor_Expand_Presets, false, false, true, true),
            new _FeatureMatrix(PixieFeatureenum.Media_Editor_Expand_Adjust_Settings, false, false, true, true),
            new _FeatureMatrix(PixieFeatureenum.Media_Editor_FX_CopyPaste, false, false, true, true), //Timeline_FX_Filter_Operations__CopyPaste_to_another_clip_on_timeline
            new _FeatureMatrix(PixieFeatureenum.Media_Editor_Selective_Brightness_Saturation, false, false, true, true),
            new _FeatureMatrix(PixieFeatureenum.Media_Editor_Image_Zoom, false, false, true, true), //same as Titler_Add_motion_from_Upper_Library_
            new _FeatureMatrix(PixieFeatureenum.Media_Editor_Markers, false, false, true, true),
            new _FeatureMatrix(PixieFeatureenum.Media_Editor_Navigator, false, true, true, true),
            new _FeatureMatrix(PixieFeatureenum.Media_Editor_Audio_normalize, false, false, true, true),
            new _FeatureMatrix(PixieFeatureenum.Media_Editor_WaveformFrequency_Toggle, false, false, true, true),
            new _FeatureMatrix(PixieFeatureenum.Media_Editor_Zoom_Slider, false, false, true, true),
            new _FeatureMatrix(PixieFeatureenum.Media_Editor_Audio_Audio_noise_removal, false, false, true, true),
            new _FeatureMatrix(PixieFeatureenum.Media_Editor_FX_SoloComposite, false, false, true, true), //same as Media_Editor_FX_CopyPaste
            new _FeatureMatrix(PixieFeatureenum.Media_Editor_FX_Save_as_Effect_Composition, false, false, true, true), //same as Media_Editor_FX_CopyPaste
            new _FeatureMatrix(PixieFeatureenum.Media_Editor_TransitionsInOut, false, true, true, true),///Transition In Out Studio HD
            new _FeatureMatrix(PixieFeatureenum.MenuItem_New_Disc, false, true, true, true), //Library_Manage_Projects
            new _FeatureMatrix(PixieFeatureenum.MenuItem_Disc_From_Movie, false, true, true, true), //Library_Manage_Projects
            new _FeatureMatrix(PixieFeatureenum.OpenProjectDialog_MovieProjects, false, true, true, true), // Library_Manage_Projects
            new _FeatureMatrix(PixieFeatureenum.OpenProjectDialog_DvdProjects, false, true, true, true), // Library_Manage_Projects
            new _FeatureMatrix(PixieFeatureenum.Plug_ins_3rd_Party_high_value_plug_ins_Red_Giant, false, false, false, true), // same as Plugs_In... wall of shadow
            new _FeatureMatrix(PixieFeatureenum.Plug_ins_Allow_additional_plug_ins, false, false, true, true), // same as Plugs_In... wall of shadow
            new _FeatureMatrix(PixieFeatureenum.Plug_ins_Braveren_Pinnacle_Plug_ins_all, false, false, true, true), // same as Plugs_In... wall of shadow
            new _FeatureMatrix(PixieFeatureenum.Plug_ins_100_x_3rd_party_transitions_ProDad, false, false, true, true), //experimental feature
            new _FeatureMatrix(PixieFeatureenum.Plug_ins_Scorefitter_Vol__1, false, false, false, true), // same as Plugs_In... wall of shadow
            new _FeatureMatrix(PixieFeatureenum.Plug_ins_Scorefitter_Vol__2, false, false, false, true), // same as Plugs_In... wall of shadow
            new _FeatureMatrix(PixieFeatureenum.Plug_ins_Creative_Pack_Vol__1, false, false, false, true), // same as Plugs_In... wall of shadow
            new _FeatureMatrix(PixieFeatureenum.Timeline_6_Tracks, false, true, true, true), // same as Timeline_Tool_buttons_Film_Strip
            new _FeatureMatrix(PixieFeatureenum.Timeline_24_12V12A_Tracks, false, false, true, true), //Timeline_Tool_buttons_Film_Strip
            new _FeatureMatrix(PixieFeatureenum.Timeline_EntryLevelUser_Tracks_Set, false, false, false, false), // Timeline_Tool_buttons_Film_Strip
            new _FeatureMatrix(PixieFeatureenum.Timeline_Unlimited_VideoAudio_Tracks, false, false, false, true),
            new _FeatureMatrix(PixieFeatureenum.Timeline_Alternate_editing_modes_accesed_via_ALT_key, false, false, true, true),//Timeline_Edit_modes
            new _FeatureMatrix(PixieFeatureenum.Timeline_FX_Filter_Operations__CopyPaste_to_another_clip_on_timeline, false, false, true, true), //Media_Editor_FX_CopyPaste
            new _FeatureMatrix(PixieFeatureenum.Timeline_Correction_Operations_CopyPaste_to_another_clip_on_timeline, false, false, true, true), //Media_Editor_FX_CopyPaste
            new _FeatureMatrix(PixieFeatureenum.Timeline_Save_as_Correction_Composition, false, false, true, true), //Media_Editor_FX_CopyPaste
            new _FeatureMatrix(PixieFeatureenum.Effects_Keyframes, true, false, true, true), //Timeline_Video_keyframing_in_clip
            new _FeatureMatrix(PixieFeatureenum.Timeline_Audio_keyframing_in_track, false, false, true, true),
            new _FeatureMatrix(PixieFeatureenum.Timeline_Markers, false, false, true, true), //Media_Editor_Markers
            new _FeatureMatrix(PixieFeatureenum.Timeline_Preview_window_Jog_wheel, false, false, true, true),
            new _FeatureMatrix(PixieFeatureenum.Timeline_Timeline_in_Timeline, false, false, true, true), // Timeline_Project_inside_Timeline
            new _FeatureMatrix(PixieFeatureenum.Timeline_Project_inside_Timeline, false, false, true, true), // same as Timeline_Timeline_in_Timeline
            new _FeatureMatrix(PixieFeatureenum.Timeline_Edit_modes, false, false, true, true), // same as Timeline_Alternate_editing_modes_accesed_via_ALT_key
            new _FeatureMatrix(PixieFeatureenum.Timeline_Selection_Operations_Select_after_Playline, false, false, true, true), // Timeline_Edit_modes
            new _FeatureMatrix(PixieFeatureenum.Timeline_Allow_second_trim_point_on_a_track, false, false, true, true), // same as Timeline_Selection_Operations_Select_after_Playline
            new _FeatureMatrix(PixieFeatureenum.Timeline_Source_Preview_InsertToTimelineSendToTimeline, true, true, true, true),
            new _FeatureMatrix(PixieFeatureenum.Timeline_Source_Preview_MarkInMarkOut_handling, false, false, true, true), // same as CaptureImport_Mark_InMark_Out_on_source
            new _FeatureMatrix(PixieFeatureenum.Timeline_Source_Preview_SaveRestore_last_MIMO_settings, false, false, true, true), // //same as Timeline_Source_Preview_MarkInMarkOut_handling
            new _FeatureMatrix(PixieFeatureenum.Timeline_Source_Preview_VA_toggle_button, false, false, true, true), //same as Timeline_Source_Preview_MarkInMarkOut_handling
            new _FeatureMatrix(PixieFeatureenum.Timeline_Preview_Marker_display, false, false, true, true),  // same as Timeline_Preview_Scrubber_time_code_detials
            new _FeatureMatrix(PixieFeatureenum.Timeline_Preview_Scrubber_time_code_detials, false, false, true, true),
            new _FeatureMatrix(PixieFeatureenum.Timeline_Preview_Time_code_duration_display, false, false, true, true), //Timeline_Preview_Scrubber_time_code_detials
            new _FeatureMatrix(PixieFeatureenum.Timeline_Preview_Time_code_position_display, true, true, true, true), //Timeline_Preview_Scrubber_time_code_detials
            new _FeatureMatrix(PixieFeatureenum.Timeline_Preview_Dual_view_in_editing, false, false, true, true),
            new _FeatureMatrix(PixieFeatureenum.Timeline_Preview_Trim_view_Single_display, false, false, true, true),
            new _FeatureMatrix(PixieFeatureenum.Timeline_Navigator_view_in_timeline, false, false, true, true), //Media_Editor_Navigator
            new _FeatureMatrix(PixieFeatureenum.Timeline_NavigatorMode_State_in_movie, false, false, true, true),  //Timeline_Navigator_view_in_timeline
            new _FeatureMatrix(PixieFeatureenum.Timeline_NavigatorMode_State_in_dvd, false, false, true, true),  //Timeline_Navigator_view_in_timeline
            new _FeatureMatrix(PixieFeatureenum.Timeline_Classic_clip_insert_simulation, false, false, true, true),  //Timeline_Edit_modes
            new _FeatureMatrix(PixieFeatureenum.Timeline_Tool_buttons_Trim, false, false, true, true),
            new _FeatureMatrix(PixieFeatureenum.Timeline_Tool_buttons__Customize_tool_bar, false, false, true, true),  //Timeline_Tool_buttons_Film_Strip
            new _FeatureMatrix(PixieFeatureenum.Timeline_Tool_buttons__Dynamic_transition, false, false, true, true),  //Timeline_Tool_buttons_Film_Strip
            new _FeatureMatrix(PixieFeatureenum.Timeline_Tool_buttons_Create_Range, false, false, false, true),
            new _FeatureMatrix(PixieFeatureenum.Timeline_Range_Operations, false, false, false, true),
            new _FeatureMatrix(PixieFeatureenum.Timeline_Track_Copy, false, false, true, true),
            new _FeatureMatrix(PixieFeatureenum.Timeline_Track_Move, false, false, true, true),
            new _FeatureMatrix(PixieFeatureenum.Timeline_Track_Primary_track_selector, false, false, true, true),
            new _FeatureMatrix(PixieFeatureenum.Timeline_Track__Protection, false, false, true, true),
            new _FeatureMatrix(PixieFeatureenum.Timeline_Track_Track_FX, false, false, true, true), //Media_Editor_FX_CopyPaste
            new _FeatureMatrix(PixieFeatureenum.Timeline_Save_as_Effect_Composition, false, false, true, true),//Media_Editor_FX_CopyPaste
            new _FeatureMatrix(PixieFeatureenum.Timeline_Transition_Operations__CopyPaste_to_another_position, false, false, true, true),//Media_Editor_FX_CopyPaste
            new _FeatureMatrix(PixieFeatureenum.Timeline_Audio_Audio_mixer_Keyframe_Levels, false, false, true, true), //Timeline_Audio_keyframing_in_track
            new _FeatureMatrix(PixieFeatureenum.Timeline_Audio_Audio_mixer__Pan, false, false, true, true), //Timeline_Audio_keyframing_in_track
            new _FeatureMatrix(PixieFeatureenum.Timeline_Audio_Selection_Disband_Audio_Tracks, false, false, true, true),
            new _FeatureMatrix(PixieFeatureenum.Timeline_Audio_Surround_mixing_Dolby_5_1, false, false, true, true),
            new _FeatureMatrix(PixieFeatureenum.Titler_Add_motion_from_Upper_Library_, false, false, true, true),
            new _FeatureMatrix(PixieFeatureenum.Titler_Animate_motions_picons_for_preview, false, false, true, true), //Content defined with effects set 10
            new _FeatureMatrix(PixieFeatureenum.Titler_Compact_Library, false, true, true, true), //Titler_Library_All_Text_paints_Titler_Elements_Backgrounds_Press_N
            new _FeatureMatrix(PixieFeatureenum.Titler_Group_Align, false, true, true, true),
            new _FeatureMatrix(PixieFeatureenum.Titler_Group_layers, false, false, true, true),
            new _FeatureMatrix(PixieFeatureenum.Titler_More_than_8_layers_allowed, false, false, true, true),
            new _FeatureMatrix(PixieFeatureenum.Titler_My_Looks, false, true, true, true),
            new _FeatureMatrix(PixieFeatureenum.Titler_Motion_Titles, true, true, true, true), //Timeline_Preview_Time_code_position_display
            new _FeatureMatrix(PixieFeatureenum.Titler_Settings, false, true, true, true),
            new _FeatureMatrix(PixieFeatureenum.Titler_Vector_shapes_w_editable_nodes, false, false, true, true),
            new _FeatureMatrix(PixieFeatureenum.Titler_VideoPhoto_as_texture_in_text, false, false, true, true),
            new _FeatureMatrix(PixieFeatureenum.Titler_Pan_scene_freely, false, false, true, true),
            new _FeatureMatrix(PixieFeatureenum.Nicholson_LastFeature, false, false, false, true),

            
            #endregion
        };

        /// <summary>
        /// Turns the product ID returned by CPixie.GetProductID into an edition code. Init uses
        /// TryGetValue, so an ID missing from this map gives PixieSKUCode.None rather than an
        /// exception.
        /// </summary>
        private static Dictionary<string, PixieSKUCode> SKUMap = new Dictionary<string, PixieSKUCode>
        {
            { PID_STUDIO17, PixieSKUCode.HD },
            { PID_STUDIO17_PLUS, PixieSKUCode.Plus },
            { PID_STUDIO17_ULTIMATE, PixieSKUCode.Ultimate },
            { PID_STUDIO17_TRIAL, PixieSKUCode.Trial },
            { PID_STUDIO17_OEM, PixieSKUCode.OEM }
        };

        /// <summary>
        /// Holds an entry for every code other than None that Init or CheckCommandLineArgs can
        /// assign, so the SKUName indexer finds each of them.
        /// </summary>
        private static Dictionary<PixieSKUCode, string> SKUNameMap = new Dictionary<PixieSKUCode, string>
        {
            { PixieSKUCode.HD, "Pinnacle Studio HD" },
            { PixieSKUCode.Plus, "Pinnacle Studio Plus" },
            { PixieSKUCode.Ultimate, "Pinnacle Studio Ultimate" },
            { PixieSKUCode.Trial, "Pinnacle Studio Trial" },
            { PixieSKUCode.OEM, "Pinnacle Studio OEM" }
        };

        #endregion

        #region Fields & Properties
        /// <summary>
        /// Receives the SKU, registration, serial, upgrade, beta, trial and codec reports that Init
        /// pushes, and is exposed through Model.
        /// </summary>
        PixieHandlerMainModel _model = new PixieHandlerMainModel();

        // Properties
        public PixieHandlerMainModel Model { get { return _model; } }
        /// <summary>
        /// Stays None until Init maps a known product ID. While it is None, IsFeatureEnabled
        /// returns false for every feature and CheckCommandLineArgs does nothing.
        /// </summary>
        public PixieSKUCode SKU { get; private set; }
        public string SKUName
        {
            get
            {
                // None has no entry in SKUNameMap, so it is handled here and gives an empty string
                // instead of reaching the indexer.
                if (SKU != PixieSKUCode.None)
                {
                    return SKUNameMap[SKU];
                }
                return string.Empty;
            }
        }

        /// <summary>
        /// Read from the Init session. Together with the edition code, it decides whether Init
        /// unlocks the free-with-registration content.
        /// </summary>
        public bool IsRegistered { get; private set; }

        /// <summary>
        /// IsBetaExpired is set only for the expired beta state, and BetaPeriod only for the
        /// will-expire and no-date states; any other state leaves both as they were.
        /// </summary>
        public bool IsBetaExpired { get; private set; }
        public string BetaPeriod { get; private set; }
        /// <summary>
        /// Holds the number parsed from CPixie.GetTrialPeriod, and keeps its previous value when
        /// the returned text is not an integer.
        /// </summary>
        public int TrialDays { get; private set; }
        #endregion

        #region Internal field & members
        /// <summary>
        /// Handle of the application's main window. ShowPixieDialog captures it on the UI thread,
        /// and it is passed as a string to the key dialogs that the worker thread opens.
        /// </summary>
        private IntPtr _MainWindowHandle = IntPtr.Zero;

        /// <summary>
        /// Private, so Instance is the only way to reach the handler. It only resets state; no
        /// CPixie session exists until Init runs.
        /// </summary>
        private PixieHandler()
        {
            SKU = PixieSKUCode.None;
            IsRegistered = false;
            IsBetaExpired = false;
            BetaPeriod = string.Empty;
            TrialDays = 0;
        }
        #endregion

        #region Common Methods
        /// <summary>
        /// Returns the one instance built by the static initializer. It is never null, and all
        /// callers share its SKU, session and event subscribers.
        /// </summary>
        public static PixieHandler Instance
        {
            get
            {
                return _instance;
            }
        }

         /// <summary>
         /// Opens a fresh CPixie session, fills SKU, IsRegistered, TrialDays and the beta fields
         /// from it, and reports them to the model. Returns false only when the session fails to
         /// start or gives no product ID. In that case SKU keeps its earlier value, which is None
         /// on a first call, so feature queries then return false.
         /// </summary>
         public bool Init()
        {
            string Productid = string.Empty;
            int cnt_days = 0;
            string days = "0";
            string serial = string.Empty;
            string upgradedID = string.Empty;

            // Calling Init again frees the previous session first, so _pixie never holds more than
            // one session.
            if (_pixie != null)
            {
                _pixie.PixieFree();
            }

            // The new session is stored even if the initialisation below fails, so Shutdown can
            // still free it. GetProductID runs only after PixieInit succeeds, because of
            // short-circuit evaluation.
            _pixie = new CPixie();

            if (!_pixie.PixieInit() ||
                !_pixie.GetProductID(ref Productid))
            {
                return false;
            }

            PixieSKUCode skuValue;
            
            // map the product ID to the SKU
            if (!SKUMap.TryGetValue(Productid, out skuValue))
            {
                // An unrecognised product ID leaves the edition at None. IsFeatureEnabled then
                // returns false for everything, and the Trial report below is true.
                skuValue = PixieSKUCode.None ;
            }
            SKU = skuValue;

            IsRegistered = _pixie.IsRegistered();
            
            // The serial number and upgrade ID are read only for the model reports below; they are
            // not stored in fields.
            _pixie.GetSerialNumber(ref serial);
            _pixie.GetUpgradedID(ref upgradedID);

            // The trial period comes back as text. days starts at "0", so a call that leaves it
            // unchanged parses to zero.
            _pixie.GetTrialPeriod(ref days);
            if (Int32.TryParse(days,out cnt_days))
            {
                TrialDays = cnt_days;
            }

            string sBetaDate = string.Empty;
            // Only three beta states change anything; any other state leaves IsBetaExpired false
            // and BetaPeriod as it was.
            BetaState eBetaState = _pixie.GetBetaPeriod(ref sBetaDate);
            switch (eBetaState)
            {
                case BetaState.eBetaExpired:
                    IsBetaExpired = true;
                    break;
                case BetaState.eBetaWillExpired:
                    BetaPeriod = "Beta will expire: " + sBetaDate;
                    break;
                case BetaState.eBetaNoneDate:
                    BetaPeriod = "Release";
                    break;
            }
            
           // Runs after SKU is mapped and before the reports. Any edition forced on the command
           // line is therefore the one reported, and the one the matrix check for stream combining
           // uses below.
           CheckCommandLineArgs();
		   
            _model.Report(PixieReportType.SKU, SKU);
            _model.Report(PixieReportType.Registered, IsRegistered);
            _model.Report(PixieReportType.SerialNumber, serial);
            _model.Report(PixieReportType.UpgradeID, upgradedID);
            _model.Report(PixieReportType.BetaPeriod, BetaPeriod);
            // The Trial report is true when the product ID matched no known edition, not when SKU
            // is PixieSKUCode.Trial.
            _model.Report(PixieReportType.Trial, SKU == PixieSKUCode.None);
            _model.Report(PixieReportType.TrialPeriod, TrialDays);


            // Each codec query here passes false, the same argument IsCodecEnabled sends when
            // silent is true. Every codec the session reports as active adds one Feature report
            // with a short label.
            if (_pixie.IsFeatureMPEG2(false))
            {
                _model.Report(PixieReportType.Feature, "MPEG2");
            }
            if (_pixie.IsFeatureMPEG4(false))
            {
                _model.Report(PixieReportType.Feature, "MPEG4");
            }
            if (_pixie.IsFeatureH264(false))
            {
                _model.Report(PixieReportType.Feature, "H264");
            }
            if (_pixie.IsFeatureH264MVC(false))
            {
                _model.Report(PixieReportType.Feature, "MVC");
            }
            if (_pixie.IsFeatureDolby51(false))
            {
                _model.Report(PixieReportType.Feature, "Dolby5.1");
            }
            if (_pixie.IsFeatureDolby2(false))
            {
                _model.Report(PixieReportType.Feature, "Dolby2");
            }
            //not presented in simplified GUI matrix
            if (_pixie.IsFeatureMP3(false))
            {
                _model.Report(PixieReportType.Feature, "MP3");
            }
            if (_pixie.IsFeatureAMR(false))
            {
                _model.Report(PixieReportType.Feature, "AMR");
            }
            if (_pixie.IsFeatureAAC(false))
            {
                _model.Report(PixieReportType.Feature, "AAC");
            }

            // Scene Library - unlock creative elements
            if (IsRegistered && SKU != PixieSKUCode.Trial)
            {
                // Reached only for a registered session whose edition is not Trial. The dialog
                // worker applies the same rule after a registration dialog, but uses its own
                // session's trial check instead of SKU.
                _pixie.UnlockFreeWithRegFeature();
            }

            // UnlockCreativeElement
            bool matrixRes = IsFeatureEnabled(PixieFeatureenum.General_Combining_video_two_streams_to_one_S3D_stream);
            // Registers the stream-combine effect pair with CPixie, along with whether the matrix
            // enables combining two video streams for the current edition. The result therefore
            // depends on the SKU set above, including any command-line override.
            CPixie.RegisterFeatureMatrixCreativeElement(StreamCombine_FX, StreamCombine_UI, matrixRes);
            
            return true;
        }
        
        /// <summary>
        /// Frees the Init session and detaches every PixieDialogClosed subscriber. Precondition:
        /// Init has been called, so _pixie is set.
        /// </summary>
        public void Shutdown()
        {
            // clean up Pixie internals
            _pixie.PixieFree();

            // clean up our handle reference if needed
            if (PixieDialogClosed != null)
            {
                // The invocation list is copied into an array first, so removing handlers inside
                // the loop does not change what is being iterated. After the loop the event field
                // is null.
                Delegate[] delegateList = PixieDialogClosed.GetInvocationList();
                foreach (Delegate d in delegateList)
                    PixieDialogClosed -= d as Action<bool>;
            }
        }

        public string Description
        {
            get
            {
                return "Pixie Handler";
            }
        }

        /// <summary>
        /// Tries to unlock one effect given by its engine, effect and UI GUIDs. Returns false when
        /// no IEffectManager is available or the effect is not locked. Otherwise it returns the
        /// result of the CPixie unlock dialog, refreshes record status and asks the runtime to
        /// recompile.
        /// </summary>
        public bool UnlockCreativeElement(Guid engGUID, Guid fxGUID, Guid uiGUID)
        {
            IEffectManager EffectManager = PublicInterface.Get<IEffectManager>();                                              
            if (EffectManager == null)
            {
                return false;
            }

            // Clear cache
            ClearCache();

            // The lock check uses all three GUIDs, while the CPixie unlock call below takes only
            // the effect and UI GUIDs, as strings.
            OperatorId id = new OperatorId(engGUID, fxGUID, uiGUID);
            if (!EffectManager.IsLocked(id))
            {                
                // An effect that is already unlocked still gets a record status refresh, but the
                // method reports false because nothing was unlocked.
                UpdateDbRecordStatus();
                return false;
            }
           
            bool retVal = _pixie.UnlockCreativeElementWithUI(fxGUID.ToString(), uiGUID.ToString());
           
            // Record status is refreshed whatever the unlock returned, and before the recompile
            // request.
            UpdateDbRecordStatus();

            IRuntime app = PublicInterface.Get<IRuntime>();            
            if (app != null)
            {
                // Recompile is requested even when the unlock call returned false, as long as an
                // IRuntime is registered.
                app.Recompile();
            }

            return retVal;
        }

        /// <summary>
        /// Unlocks the library item guid, or for an effect-type item the whole selection, and
        /// returns whether the CPixie unlock reported success. Media files go through the asset
        /// import's lock check and its UI call. Effect and sub-effect records are gathered into
        /// distinct effect/UI GUID pairs and unlocked in one CPixie call. Returns false without a
        /// refresh when a service or the item's record is missing.
        /// </summary>
        public bool UnlockLibraryElement(Guid guid, List<Guid> selection)
        {
            // Both services are needed: db for every record lookup, and effectManager for the lock
            // checks on effect records.
            IAssetDbQuery db = PublicInterface.Get<IAssetDbQuery>();
            IEffectManager effectManager = PublicInterface.Get<IEffectManager>();
            if (db == null || effectManager == null)
            {
                return false;
            }
            
            bool res = false;
            ClearCache();
            IDbObject dbObject = db.GetDbObject(guid);
            if (dbObject == null || dbObject.Record == null)
            {
                return false;
            }
            
            // File
            if (dbObject.Record is DbFileRecord)
            {
                // File records are handled on their own: selection is ignored on this path, and
                // only the item's full path is checked and unlocked.
                DbFileRecord dbFile = dbObject.Record as DbFileRecord;
                IAssetDbImport assetImport = PublicInterface.Get<IAssetDbImport>();
                // A media file whose feature is not locked needs no unlock, so status is still
                // refreshed and false is returned.
                if (!assetImport.IsMediaFileFeatureLocked(dbFile.FullPath))
                {
                    UpdateDbRecordStatus();
                    return false;
                }
                IMediaManager mediaManager = PublicInterface.Get<IMediaManager>();
                if (mediaManager != null)
                {
                    // Resets the media manager's next-display request before the lock dialog is
                    // shown; this step is skipped when no media manager is registered.
                    mediaManager.ResetNextDisplayUIRequest();
                }
                res = assetImport.IsMediaFileFeatureLockedWithUI(dbFile.FullPath);
            }
            else
            {
                // Without a selection, the item guid is treated as a one-element selection. When a
                // selection is given, guid is used only for the type check above and is unlocked
                // only if it is in the list.
                if (selection == null)
                {
                    selection = new List<Guid>();
                    selection.Add(guid);
                }
                // engList and uiList are parallel: index i of each forms one pair, which is how
                // UnlockCreativeElementListWithUI receives them. engList holds effect GUID
                // strings, not engine GUIDs.
                List<string> engList = new List<string>();
                List<string> uiList = new List<string>();
                foreach (Guid id in selection)
                {
                    IDbObject dbObj = db.GetDbObject(id);
                    if (dbObj == null || dbObj.Record == null)
                    {
                        // Selection entries with no object or record are skipped rather than
                        // failing the whole unlock.
                        continue;
                    }

                    DbFxRecord fxRecord = null;
                    
                    // FX
                    if (dbObj.Record is DbFxRecord)
                    {
                        fxRecord = dbObj.Record as DbFxRecord;
                    }
                    // Sub
                    else if (dbObj.Record is DbSubRecord)
                    {
                        DbSubRecord dbSub = dbObj.Record as DbSubRecord;
                        // A sub record is unlocked through its parent. If SuperRecord is not a
                        // DbFxRecord, fxRecord stays null and the entry is skipped below.
                        fxRecord = dbSub.SuperRecord as DbFxRecord;
                    }
                    
                    // Check feature
                    if( fxRecord == null || !effectManager.IsLocked(new OperatorId(fxRecord.EngineGuid, fxRecord.EffectGuid, fxRecord.UIGuid)))
                    {
                        // Records that are not effects, or whose operator is not locked, add
                        // nothing to the lists.
                        continue;
                    }

                    // Check for dubble GUID in the list
                    bool add = true;
                    // Duplicates are found by comparing the effect and UI GUID strings as a pair.
                    // For example, a selection of three subs, two of them under the same effect,
                    // gives lists of two entries, with the shared effect listed once.
                    string effectGuid = fxRecord.EffectGuid.ToString();
                    string uiGuid = fxRecord.UIGuid.ToString();
                    for (int i = 0; i < engList.Count; i++)
                    {
                        if ((engList[i] == effectGuid) && (uiList[i] == uiGuid))
                        {
                            add = false;
                            break;
                        }
                    }
                    if (add)
                    {
                        engList.Add(effectGuid);
                        uiList.Add(uiGuid);
                    }
                }

                // Unlock
                if (engList.Count > 0)
                {
                    // If no locked effect was found, no CPixie call is made and res stays false.
                    res = _pixie.UnlockCreativeElementListWithUI(engList, uiList);
                }
            }
            // Both the file branch and the effect branch reach this refresh before returning.
            UpdateDbRecordStatus();
            return res;
        }

        /// <summary>
        /// Flushes CPixie's static cache. UnlockCreativeElement, UnlockLibraryElement and
        /// UpdateDbRecordStatus call it before lock state is read again.
        /// </summary>
        public void ClearCache()
        {
            CPixie.FlushCache();
        }

        /// <summary>
        /// Flushes the cache, then asks the watcher registered as "DbEntryWatcher" to re-evaluate
        /// record status. If the watcher service or that watcher is missing, or the watcher is not
        /// an IDbEntryWatcher, only the flush happens. The dialog worker also calls this from its
        /// background thread.
        /// </summary>
        public void UpdateDbRecordStatus()
        {
            ClearCache();
            IAssetWatcherService aws = PublicInterface.Get<IAssetWatcherService>();
            if (aws != null)
            {
                IDbEntryWatcher dbWatcher = aws.GetWatcherByName("DbEntryWatcher") as IDbEntryWatcher;
                if (dbWatcher != null)
                {
                    dbWatcher.UpdateDbRecordStatus();
                }
            }
        }
        #endregion

        #region Feature control methods

        /// <summary>
        /// Asks the Init session directly about one codec, bypassing FeatureMatrix and the edition
        /// code. CPixie receives the inverse of silent, so silent true passes false. Any ID other
        /// than the nine codec IDs below returns false, including Pixie_Is4KActivated, which has a
        /// matrix row.
        /// </summary>
        public bool IsCodecEnabled(PixieFeatureenum codec, bool silent)
        {
            switch (codec)
            {
                case PixieFeatureenum.Pixie_IsMP3Activated:
                    return _pixie.IsFeatureMP3(!silent);
                case PixieFeatureenum.Pixie_Mpeg2Activated:
                    return _pixie.IsFeatureMPEG2(!silent);
                case PixieFeatureenum.Pixie_Mpeg4Activated:
                    return _pixie.IsFeatureMPEG4(!silent);
                case PixieFeatureenum.Pixie_H264Activated:
                    return _pixie.IsFeatureH264(!silent);
                case PixieFeatureenum.Pixie_IsMVCActivated:
                    return _pixie.IsFeatureH264MVC(!silent);
                case PixieFeatureenum.Pixie_IsAACActivated:
                    return _pixie.IsFeatureAAC(!silent);
                case PixieFeatureenum.Pixie_IsDolby2Activated:
                    return _pixie.IsFeatureDolby2(!silent);
                case PixieFeatureenum.Pixie_IsDolby5Activated:
                    return _pixie.IsFeatureDolby51(!silent);
                case PixieFeatureenum.Pixie_IsAMRActivated:
                    return _pixie.IsFeatureAMR(!silent);
                default:
                    return false;
            }
        }

        /// <summary>
        /// Decides whether a feature is on from the edition code and FeatureMatrix. IDs ordered
        /// before Nicholson_LastCodec take the codec path: it answers true for Trial, searches only
        /// the rows before that marker, and falls back to a direct CPixie query when the matrix
        /// says no. All other IDs take the feature path, which reads only the matrix and uses the
        /// Plus column for Trial.
        /// </summary>
        public bool IsFeatureEnabled(PixieFeatureenum feature)
        {
            // None is also the result of an unrecognised product ID, so an unknown edition gets no
            // features at all.
            if (SKU == PixieSKUCode.None)
            {
                return false; // IMPORTANT: this API must not called without init first
            }
            bool retValue = false;

            // These IDs are aliases with no matrix row of their own. They are redirected to the
            // feature row that shares their values before the range check, so they are then
            // handled as features.
            switch (feature)
            {
                // Example: Pixie_IsBluRayDiscActivated becomes Export_Export_to_Disk_Blu_ray_Disc,
                // whose row is true only in the Ultimate column, so only Ultimate gets it.
                case PixieFeatureenum.Pixie_IsBluRayDiscActivated:
                    feature = PixieFeatureenum.Export_Export_to_Disk_Blu_ray_Disc; 
                    // simply because the same matrix
                    break;
                // for 13.2 disable cheks for image sequence because we agreed in only UI disabling.
                case PixieFeatureenum.Pixie_IsImageSeqActivated:
                    feature = PixieFeatureenum.Export_Export_to_Image_Sequence_; 
                    // simply because the same matrix
                    break;
                // The names the editors ask by: the disc editor, disc projects, the compact
                // library, the navigator and the titler's background section.
                case PixieFeatureenum.ME_DVD:
                    // MenuItem_New_Disc is on for HD, Plus and Ultimate and off for OEM, so ME_DVD
                    // follows that pattern.
                    feature = PixieFeatureenum.MenuItem_New_Disc;
                    break;
                case PixieFeatureenum.DvdSupport:
                    feature = PixieFeatureenum.OpenProjectDialog_DvdProjects;
                    break;
                case PixieFeatureenum.DiRichLibrary:
                    feature = PixieFeatureenum.Titler_Compact_Library;
                    break;
                case PixieFeatureenum.Navigator:
                    feature = PixieFeatureenum.Timeline_Navigator_view_in_timeline;
                    break;
                case PixieFeatureenum.titlersectionboxx:
                    feature = PixieFeatureenum.Titler_Settings;
                    break;
            }

            // Relies on the enum order: the codec IDs are declared before Nicholson_LastCodec.
            // Aliases have already been replaced at this point, so an alias never reaches this
            // comparison.
            if (feature < PixieFeatureenum.Nicholson_LastCodec)
            {
                // Trial answers true for every ID on this path, even one with no matrix row,
                // before the table is searched.
                if (SKU == PixieSKUCode.Trial)
                {
                    return true;
                }

                // Linear search from row 0. It stops with false when the next row is the codec end
                // marker, so the marker row itself never matches and a codec ID with no row
                // returns false. Example: Pixie_H264Activated is the third row, so it is found at
                // i = 2.
                int i = 0;
                while (feature != FeatureMatrix[i].Feature)
                {
                    i++;
                    if (FeatureMatrix[i].Feature == PixieFeatureenum.Nicholson_LastCodec)
                    {
                        return false;
                    }
                    // codec not found 
                }

                // by Pixie, check the SKU & Feature
                switch (SKU)
                {
                    // Every codec row is false in the HD, Plus and OEM columns, so for those
                    // editions this step gives false unless an earlier call wrote true into the
                    // row.
                    case PixieSKUCode.HD:
                        retValue = FeatureMatrix[i].HD;
                        break;
                    case PixieSKUCode.Plus:
                    case PixieSKUCode.Trial:
                        retValue = FeatureMatrix[i].Plus;
                        break;
                    case PixieSKUCode.Ultimate:
                        retValue = FeatureMatrix[i].Ultimate;
                        break;
                    case PixieSKUCode.OEM:
                        retValue = FeatureMatrix[i].OEM;
                        break;
                }
                // Check pixie
                if (retValue)
                {
                    // A true matrix column answers at once, without querying CPixie.
                    return true;
                }
                // not found via pixie, check directly
                switch (feature)
                {
                    // The direct query passes true, the argument IsCodecEnabled sends when silent
                    // is false. IDs with no case here, such as Pixie_Is4KActivated, keep retValue
                    // false.
                    case PixieFeatureenum.Pixie_IsMP3Activated:
                        retValue = _pixie.IsFeatureMP3(true);
                        break;
                    case PixieFeatureenum.Pixie_Mpeg2Activated:
                        retValue = _pixie.IsFeatureMPEG2(true);
                        break;
                    case PixieFeatureenum.Pixie_Mpeg4Activated:
                        retValue = _pixie.IsFeatureMPEG4(true);
                        break;
                    case PixieFeatureenum.Pixie_H264Activated:
                        retValue = _pixie.IsFeatureH264(true);
                        break;
                    case PixieFeatureenum.Pixie_IsMVCActivated:
                        retValue = _pixie.IsFeatureH264MVC(true);
                        break;
                    case PixieFeatureenum.Pixie_IsAACActivated:
                        retValue = _pixie.IsFeatureAAC(true);
                        break;
                    case PixieFeatureenum.Pixie_IsDolby2Activated:
                        retValue = _pixie.IsFeatureDolby2(true);
                        break;
                    case PixieFeatureenum.Pixie_IsDolby5Activated:
                        retValue = _pixie.IsFeatureDolby51(true);
                        break;
                    case PixieFeatureenum.Pixie_IsAMRActivated:
                        retValue = _pixie.IsFeatureAMR(true);
                        break;
                }
                // Check work around since memory function in Simplified GUI is not working
                if (retValue)
                {
                    // Writes true into the current edition's column of this row. FeatureMatrix is
                    // an array of structs, so the element is changed in place, and later calls
                    // answer true from the table without asking CPixie. Nothing in the class ever
                    // writes false back.
                    switch (SKU)
                    {
                        case PixieSKUCode.HD:
                            FeatureMatrix[i].HD = true;
                            break;
                        case PixieSKUCode.Plus:
                        case PixieSKUCode.Trial:
                            FeatureMatrix[i].Plus = true;
                            break;
                        case PixieSKUCode.Ultimate:
                            FeatureMatrix[i].Ultimate = true;
                            break;
                        case PixieSKUCode.OEM:
                            FeatureMatrix[i].OEM = true;
                            break;
                    }
                }
            }
            else
            {
                // Feature path: the search also starts at row 0 and passes over the codec rows. It
                // stops with false when the next row is Nicholson_LastFeature, so that end marker
                // can't match and an ID with no row returns false.
                int i = 0;
                while (feature != FeatureMatrix[i].Feature)
                {
                    i++;
                    if (FeatureMatrix[i].Feature == PixieFeatureenum.Nicholson_LastFeature)
                    {
                        return false;
                    }
                }

                // by Pixie, check the SKU & Feature
                switch (SKU)
                {
                    // Example: Library_Collections is built as (false, false, true, true), so HD
                    // and OEM get false, while Plus, Trial and Ultimate get true. This path has no
                    // CPixie fallback.
                    case PixieSKUCode.HD:
                        retValue = FeatureMatrix[i].HD;
                        break;
                    case PixieSKUCode.Plus:
                    case PixieSKUCode.Trial:
                        retValue = FeatureMatrix[i].Plus;
                        break;
                    case PixieSKUCode.Ultimate:
                        retValue = FeatureMatrix[i].Ultimate;
                        break;
                    case PixieSKUCode.OEM:
                        retValue = FeatureMatrix[i].OEM;
                        break;
                }
            }

            // An edition code not listed in the switches leaves retValue false.
            return retValue;
        }

        /// <summary>
        /// Reads the build number through a static CPixie call and does not use the Init session.
        /// Returns null when CPixie reports failure; Version's constructor throws if the text is
        /// not a valid version string.
        /// </summary>
        public Version GetBuildNumber()
        {
            string version = string.Empty;
            if (!CPixie.GetBuildNumber(ref version))
            {
                return null;
            }
            return new Version(version);
        }
        #endregion

        #region Pixie Dialog
        /// <summary>
        /// Starts a CPixie dialog of the given type on a background thread and returns at once, so
        /// true only means the thread was started. It must be called on the UI thread, because the
        /// dispatcher and main window handle are taken from the current thread and application. The
        /// application stays disabled until OnPixieDialogClosed re-enables it and raises
        /// PixieDialogClosed.
        /// </summary>
        public bool ShowPixieDialog(PixieDialogType dialog)
        {
            if (dialog == PixieDialogType.None)
            {
                return false;
            }
            // The worker posts its completion back through this dispatcher, so the dispatcher has
            // to belong to the thread that owns the UI.
            _UIDispatcher = System.Windows.Threading.Dispatcher.CurrentDispatcher;
            _MainWindowHandle = new WindowInteropHelper(System.Windows.Application.Current.MainWindow).Handle;

            IDesktop desktop = PublicInterface.Get<IDesktop>();
            if (desktop != null)
            {
                desktop.DisableStudio();
            }

            // Stored in a field rather than passed to the thread, so the worker reads whatever
            // value the field holds when it reaches its switch.
            _PixieDialogType = dialog;

            Thread t = new Thread(PixieWorkThread);
            // A background thread does not keep the process alive, so an open dialog thread ends
            // when the application exits.
            t.IsBackground = true;
            t.Start();
            return true;
        }

        /// <summary>
        /// Raised on the UI dispatcher with the dialog's success flag, after the application has
        /// been re-enabled. Shutdown removes every subscriber.
        /// </summary>
        public event Action<bool> PixieDialogClosed;

        private PixieDialogType _PixieDialogType = PixieDialogType.None;
        private System.Windows.Threading.Dispatcher _UIDispatcher;
        /// <summary>
        /// The worker calls this on each of its exit paths, early failures included, so the
        /// application is re-enabled after every dialog attempt. BeginInvoke queues the work and
        /// returns without waiting.
        /// </summary>
        private void OnPixieDialogClosed (bool Success)
        {
            _UIDispatcher.BeginInvoke((Action)delegate()
            {
                IDesktop desktop = PublicInterface.Get<IDesktop>();
                if (desktop != null)
                {
                    desktop.EnableStudio();
                }

                // The null check runs on the UI thread when the queued delegate executes, so
                // subscribers removed before then are not called.
                if (PixieDialogClosed != null)
                {
                    PixieDialogClosed(Success);
                }
            });
        }
        /// <summary>
        /// Runs on the thread started by ShowPixieDialog, with its own CPixie session separate from
        /// _pixie, and frees that session on each path. It opens the dialog chosen by
        /// _PixieDialogType, refreshes record status only on success, and then reports the result.
        /// </summary>
        private void PixieWorkThread()
        {
            string pid = "";
            bool success = false;

            CPixie pixie = new CPixie();

            // An initialisation failure frees the half-opened session and closes with false,
            // without opening any dialog.
            if (!pixie.PixieInit())
            {
                pixie.PixieFree();
                OnPixieDialogClosed(false);
                return;
            }

            // A product ID is required before any dialog opens; failure here closes with false,
            // just as an init failure does.
            if (!pixie.GetProductID(ref pid))
            {
                pixie.PixieFree();
                OnPixieDialogClosed(false);
                return;
            }

            switch (_PixieDialogType)
            {
                case PixieDialogType.Registration:
                    {
                        success = pixie.Register();
                        // After a registration dialog, free-with-registration content is unlocked
                        // when the session is now registered and not a trial, whether or not
                        // Register itself reported success.
                        if (pixie.IsRegistered() && !pixie.IsStudioTrial())
                        {
                            pixie.UnlockFreeWithRegFeature();
                        }
                    }
                    break;
                case PixieDialogType.UnlockStore:
                    {
                        // The store and purchase dialogs differ only in the category string passed
                        // to PurchaseCategory.
                        success = pixie.PurchaseCategory("0");
                    }
                    break;
                case PixieDialogType.Purchase:
                    {
                        success = pixie.PurchaseCategory("9");
                    }
                    break;
                case PixieDialogType.PurchaseActivationKeys:
                    {
                        // The four key dialogs receive the main window handle captured in
                        // ShowPixieDialog, formatted as a decimal string by IntPtr.ToString.
                        success = pixie.PurchaseKeys(_MainWindowHandle.ToString());
                    }
                    break;
                case PixieDialogType.EnterActivationKeys:
                    {
                        success = pixie.EnterKeys(_MainWindowHandle.ToString());
                    }
                    break;
                case PixieDialogType.ViewActivationKeys:
                    {
                        success = pixie.ViewKeys(_MainWindowHandle.ToString());
                    }
                    break;
                case PixieDialogType.RegenerateActivationKeys:
                    {
                        success = pixie.RegenerateKeys(_MainWindowHandle.ToString());
                    }
                    break;
                case PixieDialogType.Upgrade:
                    {
                        success = pixie.Upgrade();
                    }
                    break;
                // Any other dialog type opens nothing and reports false.
                default:
                    break;
            }
            // The session is freed before the status refresh and the callback.
            pixie.PixieFree();

            if (success)
            {
                // Runs on this background thread, not on the UI thread.
                UpdateDbRecordStatus();
            }

            OnPixieDialogClosed(success);
        }

        #endregion

        #region Trial
        /// <summary>
        /// Lets a "-SKU" command-line flag replace the edition with HD, Plus, Ultimate or OEM, and
        /// tells CPixie the matching product ID. It does nothing when no edition is known. A flag
        /// with an unknown value, or a flag given as the last argument, is ignored. Several flags
        /// are applied in order, each compared with the edition left by the one before.
        /// </summary>
        internal void CheckCommandLineArgs()
        {
            if (SKU == PixieSKUCode.None)
            {
                return;
            }

            string[] arguments = Environment.GetCommandLineArgs();
            for (int i = 0; i < arguments.Length; ++i)
            {
                // ToUpper makes both the flag and its value case-insensitive, so "-sku plus"
                // matches.
                string arg = arguments[i].ToUpper();
                if (arg == "-SKU" && i < arguments.Length - 1)
                {
                    // The value is consumed here, so the loop does not treat it as another flag.
                    i++;
                    arg = arguments[i].ToUpper();

                    // An unrecognised value, such as TRIAL, leaves None, which the check below
                    // rejects.
                    PixieSKUCode forcedSKU = PixieSKUCode.None;
                    switch (arg)
                    {
                        case "HD":
                            forcedSKU = PixieSKUCode.HD;
                            break;
                        case "PLUS":
                            forcedSKU = PixieSKUCode.Plus;
                            break;
                        case "ULTIMATE":
                            forcedSKU = PixieSKUCode.Ultimate;
                            break;
                        case "OEM":
                            forcedSKU = PixieSKUCode.OEM;
                            break;
                    }
                    // only downgrade allowed
                    if (SKU > forcedSKU && forcedSKU != PixieSKUCode.None)
                    {
                        // Example: "-sku oem" gives OEM. It replaces SKU only if the current code
                        // compares greater than OEM in the enum's order, and then the OEM product
                        // ID constant is passed to OverridePID, the reverse of the SKUMap lookup
                        // in Init.
                        SKU = forcedSKU;
                        switch (SKU)
                        {
                            case PixieSKUCode.Ultimate:
                                CPixie.OverridePID(PID_STUDIO17_ULTIMATE);
                                break;
                            case PixieSKUCode.Plus:
                                CPixie.OverridePID(PID_STUDIO17_PLUS);
                                break;
                            case PixieSKUCode.HD:
                                CPixie.OverridePID(PID_STUDIO17);
                                break;
                            case PixieSKUCode.OEM:
                                CPixie.OverridePID(PID_STUDIO17_OEM);
                                break;
                        }
                    }
                }
            }
        }
        #endregion

    }
}
