/*
 * Builds the runtime settings panel, loads its values from the IRuntime service, and writes the
 * user's choices back when the panel closes with apply set. The constructor creates the property
 * bag and the full-screen preview target list, using the screen count and the stored setting.
 * OnActivate then runs Activate once. Activate calls every section's CreateItems method before any
 * Select method, because each Select finds its properties by id. OnClose maps each list index back
 * to a runtime value and saves the preview target in settings. GetVideoPreviewMode and
 * IsFullScreenMode serve IPreviewSettings callers.
 */
using System;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;

using Braveren.NGStudio.Api;
using Braveren.AppFramework;
using Braveren.AppFramework.WPF;
using Braveren.NGStudio.EditorComponents.ControlPanelComponents;
using Braveren.NGStudio.EditorComponents;
using Braveren.NGStudio.ElromexTools;
using Braveren.TaltaNia;
using Desktop;

namespace DesktopNS
{
    /// <summary>
    /// Settings panel model that also implements IPreviewSettings, so other code can ask it for the
    /// chosen full-screen preview target.
    /// </summary>
    public class RuntimeInspectorControlPanelModel : InspectorControlPanelModel, IPreviewSettings
    {

        #region Constants

        /// <summary>
        /// Scale between the runtime's RenderYellow value and the slider: one slider step equals
        /// RENDER_YELLOW_MAX / RENDER_YELLOW_UIRANGE = 1000 runtime units.
        /// </summary>
        private const int RENDER_YELLOW_MAX = 100000;
        private const int RENDER_YELLOW_UIRANGE = 100;
        
        /// <summary>
        /// Property ids are the keys into the property bag. Each Select method and OnClose finds
        /// its properties through these, so an id must match the one used when the property was
        /// created.
        /// </summary>
        private static string _showVideoPreviewId = "ShowVideoPreview";

        private static string _isEnabledHardwareAccelerationId = "IsEnabledHardwareAcceleration";

        static String ValuePropertyHeaderId = "ValuePropertyHeader";
        static String ValuePropertyTextId = "ValuePropertyText";
        static String StereoHeaderId = "StereoHeader";
        static String OptimizationHeaderId = "OptimizationHeader";
        static String DeveloperHeaderId = "DeveloperHeader";
        static String HWAccHeaderId = "HardwareAccelerationHeader";
        static String YellowRenderId = "RenderYellow";
        static String QualityId = "Quality";
        static String DefaultViewingModeId = "DefaultViewingMode";
        static String DefaultViewingStereoHardwareAlwaysOnID = "DefaultViewingStereoHardwareAlways";
        static String OutputsId = "Outputs";
        static String OutputStandardId = "OutputStandard";
        static String BGRenderId = "BackgroundRendering";
        static String StillFieldId = "StillFields";
        static String RenderFilesId = "RenderFiles";
        static String RenderWhilePlayId = "RenderWhilePlay";
        static String HardwareAccelerationId = "HardwareAcceleration";

        /// <summary>
        /// Localized captions are fetched once per instance at construction, so these labels do not
        /// pick up a later language change.
        /// </summary>
        private string c_Quality = StringTranslator.GetString("Desktop.RuntimeSettings.Quality");
        private string c_DefaultViewingMode = StringTranslator.GetString("Desktop.RuntimeSettings.DefaultViewingMode");
        private string c_DefaultViewingStereoHardwareAlwaysOn = StringTranslator.GetString("Desktop.RuntimeSettings.DefaultViewingStereoHardwareAlwaysOn");
        private string c_BGRender = StringTranslator.GetString("Desktop.RuntimeSettings.BackgroundRendering");
        private string c_StillField = StringTranslator.GetString("Desktop.RuntimeSettings.StillFields");
        private string c_RenderWhilePlay = StringTranslator.GetString("Desktop.RuntimeSettings.RenderWhilePlay");	
        private string c_HardwareAcceleration = StringTranslator.GetString("Desktop.RuntimeSettings.HardwareAcceleration");
        private string c_HardwareAccelerationToolTip = StringTranslator.GetString("Desktop.RuntimeSettings.HardwareAcceleration.ToolTip");	


        #endregion

        #region Fields
        /// <summary>
        /// Full-screen preview target list. The constructor builds it, and
        /// PreviewSectionCreateItems adds it to the bag later. GetVideoPreviewMode reads it
        /// directly, so it is usable before activation.
        /// </summary>
        ValuePropertyItemList PreviewModeList;
        /// <summary>
        /// Backing value for IsFullScreenMode; while it is true, changing the preview target shows
        /// a warning.
        /// </summary>
        private bool _fullScreenMode;
        /// <summary>
        /// Set after the first Activate, so OnActivate builds the sections only once per instance.
        /// </summary>
        private bool _isActivated;
        /// <summary>
        /// Marker removed from driver and output names before they are passed to the string
        /// translator.
        /// </summary>
        private string _translateTag = "##translate##";
        #endregion

        /// <summary>
        /// Builds the Runtime bag with a header label and the video preview description, and
        /// assigns it as the panel's bag. It then builds the preview target list from the stored
        /// choice and the screen count, and subscribes to FlushCache. The settings sections are
        /// added later in Activate.
        /// </summary>
        public RuntimeInspectorControlPanelModel()
        {
            // Need to create a bag inside the proper bag.
            ValuePropertyBag _vpb = new ValuePropertyBag("Runtime");
            ValuePropertyNonSerializableLabel ValuePropertyHeader = new ValuePropertyNonSerializableLabel(ValuePropertyHeaderId, "", "",
                                                                            "", true, true, true, typeof(InspectorItemLabel).AssemblyQualifiedName);
            _vpb.Add(ValuePropertyHeader);

                ValuePropertyNonSerializableString VideoPreviewText = new ValuePropertyNonSerializableString(ValuePropertyTextId,
                                                                        "", "" ,
                                                                        StringTranslator.GetString("Desktop.VideoPreview.Description"),
                                                                        true, true, true, false,
                                                                        typeof(InspectorItemTextBlock).AssemblyQualifiedName
                                                                        );
                _vpb.Add(VideoPreviewText);
                               
            // The bag must be assigned here because every section method reads base.PropertyBag to
            // add and find items.
            base.PropertyBag = _vpb;


            ISettings iSettings = PublicInterface.Get<ISettings>();
            // OnClose stores this value as an int under Runtime/FullScreenMonitor; 0 is returned
            // when nothing is stored yet.
            var FullScreenState = (FullScreenStorageIDs)iSettings.ReadSettingInt("Runtime", "FullScreenMonitor", 0);            

            // The screen count decides the entries. One screen gives only the main monitor. Two
            // give same-as-app, other-than-app, main and second. Three give same-as-app, main,
            // second and third. Four or more add fourth.
            int nMonitors = System.Windows.Forms.Screen.AllScreens.Length;
            
            string name;
            // OnShowFullScreenPreviewOn is given to the list as its callback; the entries are
            // added below.
            PreviewModeList = new ValuePropertyItemList(_showVideoPreviewId,
                                                name = StringTranslator.GetString("Desktop.VideoPreview.ShowFullScreenPreviewOn"),
                                                "",
                                                true, true, false, null,
                                                OnShowFullScreenPreviewOn
                                                );

            // indexCount is the position the next entry will take, so indexSelect records where
            // the stored choice lands. If the stored value matches no added entry, index 0 stays
            // selected. Example: two screens and a stored SecondMonitor give SameAsApp,
            // OtherThanApp, MainMonitor, SecondMonitor, and index 3 is selected.
            int indexSelect = 0;             
            int indexCount = 0;
            if (nMonitors > 1)
			{
                name = StringTranslator.GetString("Desktop.VideoPreview.SameAsApp");
				PreviewModeList.AddItem(name);								
                if (FullScreenState == FullScreenStorageIDs.SameAsApp)
					indexSelect = indexCount;
                ++indexCount;
            }

			// Only exactly two screens offer the other-than-app entry.
			if (nMonitors == 2)
			{
                name = StringTranslator.GetString("Desktop.VideoPreview.OtherThanApp");
				PreviewModeList.AddItem(name);				
				if (FullScreenState == FullScreenStorageIDs.OtherThanApp)
					indexSelect = indexCount;
                ++indexCount;
            }
			
            // The main monitor entry is added for every screen count, so the list is never empty
            // and index 0 is always valid.
            name = StringTranslator.GetString("Desktop.VideoPreview.MainMonitor");
			PreviewModeList.AddItem(name);				
			if (FullScreenState == FullScreenStorageIDs.MainMonitor)
				indexSelect = indexCount;
            ++indexCount;
			
			if (nMonitors > 1)
			{
                name = StringTranslator.GetString("Desktop.VideoPreview.SecondMonitor");
				PreviewModeList.AddItem(name);				
				if (FullScreenState == FullScreenStorageIDs.SecondMonitor)
					indexSelect = indexCount;
                ++indexCount;					
            }
            
			if (nMonitors > 2)
			{
                name = StringTranslator.GetString("Desktop.VideoPreview.ThirdMonitor");
				PreviewModeList.AddItem(name);				
				
				if (FullScreenState == FullScreenStorageIDs.ThirdMonitor)
					indexSelect = indexCount;
                ++indexCount;
            }
			
			if (nMonitors > 3)
			{
                name = StringTranslator.GetString("Desktop.VideoPreview.FourthMonitor");
				PreviewModeList.AddItem(name);				
				
				if (FullScreenState == FullScreenStorageIDs.FourthMonitor)
					indexSelect = indexCount;
                ++indexCount;
            }
            
            // Applies the index found above; GetVideoPreviewMode relies on this selection being a
            // valid index.
            PreviewModeList.SelectedItem = indexSelect;


            // Subscribes to FlushCache so the runtime is flushed whenever that event is raised.
            PublicEvent.Attach<FlushCache>(new FlushCache(OnFlushCache));

        }

        /// <summary>
        /// Calls Flush on the runtime service when one is registered, and does nothing otherwise.
        /// </summary>
        private void OnFlushCache(Object Hint)
        {
            IRuntime iRuntime = PublicInterface.Get(typeof(IRuntime)) as IRuntime;
            if (iRuntime != null)
            {
                iRuntime.Flush();
            }
        }

        /// <summary>
        /// Builds and selects the items on first activation. Later activations leave the existing
        /// items and their selections as they are.
        /// </summary>
        public override void OnActivate()
        {
            if (!_isActivated)
            {
                Activate(); 
                _isActivated = true;
            }
        }


        // Create all the items for the preview section.
        private void PreviewSectionCreateItems()
        {
            // Adds the quality list and the preview target list. The output and output standard
            // lists are added only if the runtime reports hardware outputs. The IRuntime service
            // must be registered here.
            ValuePropertyItemList ItemListProp = null;
            string Header;
            ValuePropertyBag _vpb = base.PropertyBag;
            IRuntime iruntime = PublicInterface.Get(typeof(IRuntime)) as IRuntime;

            // Quality
            ItemListProp = new ValuePropertyItemList(QualityId,
                                                    Header = c_Quality,
                                                     String.Format(StringTranslator.GetString("Desktop.RuntimeSettings.Quality.ToolTip"), "\n"),
                                                     true, true, false, null
                                                     );
            // Entry order is fixed: 0 best quality, 1 balanced, 2 fastest playback.
            // PreviewSectionSelect and OnClose use these indexes.
            ItemListProp.AddItem(StringTranslator.GetString("Desktop.RuntimeSettings.BestQuality"));
            ItemListProp.AddItem(StringTranslator.GetString("Desktop.RuntimeSettings.Balanced"));
            ItemListProp.AddItem(StringTranslator.GetString("Desktop.RuntimeSettings.FastestPlayback"));
            _vpb.Add(ItemListProp);

            // VideoPreview
            _vpb.Add(PreviewModeList);

            // Outputs
            RTHWOutputInfo[] outputs = iruntime.GetHWOutputs();
            // With no outputs, neither the Outputs nor the OutputStandard list is created. OnClose
            // checks for the Outputs list before touching either one.
            if (outputs.Count() > 0)
            {
                ItemListProp = new ValuePropertyItemList(OutputsId,
                                                         Header = StringTranslator.GetString("Desktop.RuntimeSettings.Outputs")
                                                         );

                // Each entry's index equals the output's index in the array. This lets
                // PreviewSectionSelect and OnClose map the selection back through GetHWOutputs.
                for (int i = 0; i < outputs.Count(); i++)
                {
                    string driver;
                    string output;
                    // A driver named None shows the localized None text for both halves of the
                    // entry.
                    if (outputs[i].DriverName.Equals("None"))
                    {
                        driver = StringTranslator.GetString("Desktop.RuntimeSettings.None");
                        output = StringTranslator.GetString("Desktop.RuntimeSettings.None");
                    }
                    else
                    {
                        IStringTranslator sTranslate = PublicInterface.Get<IStringTranslator>();
                        // The marker is stripped and the remaining names are translated with the
                        // __AUTO__ argument. For example, a driver X and output Y appear as "X -->
                        // Y" after translation.
                        driver = outputs[i].DriverName.Replace(_translateTag, String.Empty);
                        output = outputs[i].OutputName.Replace(_translateTag, String.Empty);
                        driver = sTranslate.Translate(driver, "__AUTO__");
                        output = sTranslate.Translate(output, "__AUTO__");
                    }
                    string item = driver + " --> " + output;

                    ItemListProp.AddItem(item);
                }
                _vpb.Add(ItemListProp);

                ItemListProp = new ValuePropertyItemList(OutputStandardId,
                                                         Header = StringTranslator.GetString("Desktop.RuntimeSettings.OutputStandard")
                                                         );
                // Index 0 is PAL and index 1 is NTSC, matching PreviewSectionSelect and OnClose.
                ItemListProp.AddItem(StringTranslator.GetString("Desktop.RuntimeSettings.PAL"));
                ItemListProp.AddItem(StringTranslator.GetString("Desktop.RuntimeSettings.NTSC"));
                _vpb.Add(ItemListProp);
            }
        }//end: PreviewSectionCreateItems

        // Select the proper items in the preview section.
        private void PreviewSectionSelect()
        {
            // Copies the runtime's current quality, output and output standard into the lists made
            // by PreviewSectionCreateItems, so it must run after that method.
            ValuePropertyItemList ItemListProp = null;
            ValuePropertyBag _vpb = base.PropertyBag;
            IRuntime iruntime = PublicInterface.Get(typeof(IRuntime)) as IRuntime;

            ItemListProp = _vpb.GetProperty(QualityId) as ValuePropertyItemList;
            // PQ_High selects 0, PQ_Mid selects 1, and any other quality selects 2.
            ItemListProp.SelectedItem = 
                ((int)iruntime.ProcessingQuality == (int)RTProcessingQuality.PQ_High) ? 0 :
                ((int)iruntime.ProcessingQuality == (int)RTProcessingQuality.PQ_Mid) ? 1 : 2;


            // Outputs
            ItemListProp = _vpb.GetProperty(OutputsId) as ValuePropertyItemList;
            RTHWOutputInfo[] outputs = iruntime.GetHWOutputs();
            // Selects the entry whose output ID equals the runtime's current HWOutput. If none
            // matches, the list keeps its previous selection.
            for (int i = 0; i < outputs.Count(); i++)
            {
                if (outputs[i].ID == iruntime.HWOutput)
                {
                    ItemListProp.SelectedItem = i;
                    break;
                }
            }

            ItemListProp = _vpb.GetProperty(OutputStandardId) as ValuePropertyItemList;
            // PAL selects 0; any other standard selects 1.
            ItemListProp.SelectedItem = ((int)iruntime.HWOutStandard == (int)RTHWOutStandard.PAL)? 0 : 1;
        }

        // Create all the items for the stereoscopic section.
        private void StereoscopicSectionCreateItems()
        {
            // Adds the stereo header and the default viewing mode list, plus an always-on list
            // when stereo hardware is available.
            ValuePropertyItemList ItemListProp = null;
            ValuePropertyBag _vpb = base.PropertyBag;
            IRuntime iruntime = PublicInterface.Get(typeof(IRuntime)) as IRuntime;


            ValuePropertyNonSerializableLabel StereoHeader = new ValuePropertyNonSerializableLabel(StereoHeaderId,
                                                           StringTranslator.GetString("Desktop.RuntimeSettings.StereoHeader"),
                                                           "",
                                                           "",
                                                           true, true, true,
                                                           typeof(InspectorItemLabel).AssemblyQualifiedName)
            {
                IsHeaderSection = true
            };
            _vpb.Add(StereoHeader);


            // DefaultViewingMode
            ItemListProp = new ValuePropertyItemList(DefaultViewingModeId,
                                                     c_DefaultViewingMode,
                                                     String.Format(StringTranslator.GetString("Desktop.RuntimeSettings.DefaultViewingMode.ToolTip"), "\n"),
                                                     true, true, false, null
                                                     );
            // The seven fixed entries take indexes 0 to 6 in this order; StereoscopicSectionSelect
            // and OnClose rely on it.
            ItemListProp.AddItem(StringTranslator.GetString("Desktop.RuntimeSettings.LeftEye"));
            ItemListProp.AddItem(StringTranslator.GetString("Desktop.RuntimeSettings.RightEye"));
            ItemListProp.AddItem(StringTranslator.GetString("Desktop.RuntimeSettings.SideBySide"));
            ItemListProp.AddItem(StringTranslator.GetString("Desktop.RuntimeSettings.Difference"));
            ItemListProp.AddItem(StringTranslator.GetString("Desktop.RuntimeSettings.Checkerboard"));
            ItemListProp.AddItem(StringTranslator.GetString("Desktop.RuntimeSettings.SideBySide50"));
            ItemListProp.AddItem(StringTranslator.GetString("Desktop.RuntimeSettings.Anaglyph"));

            // The 3DVision entry, at index 7, exists only when stereo hardware is available, so
            // the list has seven or eight entries.
            if (iruntime.StereoHardware == RTStereoHardware.StereoAvailable)
            {
                ItemListProp.AddItem(StringTranslator.GetString("Desktop.RuntimeSettings.3DVision"));
            }
            _vpb.Add(ItemListProp);

            // The always-on list is created under the same condition, so StereoscopicSectionSelect
            // and OnClose check it for null.
            if (iruntime.StereoHardware == RTStereoHardware.StereoAvailable)
            {
                ItemListProp = new ValuePropertyItemList(DefaultViewingStereoHardwareAlwaysOnID,
                                                         c_DefaultViewingStereoHardwareAlwaysOn,
                                                         String.Format(StringTranslator.GetString("Desktop.RuntimeSettings.DefaultViewingStereoHardwareAlwaysOn.ToolTip"), "\n"),
                                                         true, true, false, null
                                                         );
                ItemListProp.AddItem(StringTranslator.GetString("Desktop.RuntimeSettings.on"));
                ItemListProp.AddItem(StringTranslator.GetString("Desktop.RuntimeSettings.off"));
                _vpb.Add(ItemListProp);
            }

        }//end: StereoscopicSectionCreateItems

        /// <summary>
        /// Sets the stereo lists from the runtime. Activate calls it only when the stereo section
        /// was built.
        /// </summary>
        private void StereoscopicSectionSelect()
        {
            ValuePropertyItemList ItemListProp = null;
            ValuePropertyBag _vpb = base.PropertyBag;
            IRuntime iruntime = PublicInterface.Get(typeof(IRuntime)) as IRuntime;

            ItemListProp = _vpb.GetProperty(DefaultViewingModeId) as ValuePropertyItemList;
            // Maps the runtime's mode to an entry index; PS_Default and any unlisted mode select
            // index 6.
            switch (iruntime.DefaultViewingMode)
            {
                case PlaybackDisplayMode.PS_Stereo_LeftEye:
                    ItemListProp.SelectedItem = 0;
                    break;
                case PlaybackDisplayMode.PS_Stereo_RightEye:
                    ItemListProp.SelectedItem = 1;
                    break;
                case PlaybackDisplayMode.PS_Stereo_SBS100:
                    ItemListProp.SelectedItem = 2;
                    break;
                case PlaybackDisplayMode.PS_Stereo_Difference:
                    ItemListProp.SelectedItem = 3;
                    break;
                case PlaybackDisplayMode.PS_Stereo_Checkerboard:
                    ItemListProp.SelectedItem = 4;
                    break;
                case PlaybackDisplayMode.PS_Stereo_SBS50:
                    ItemListProp.SelectedItem = 5;
                    break;
                case PlaybackDisplayMode.PS_Default:
                default:
                    ItemListProp.SelectedItem = 6;
                    break;
                // Hardware mode selects the 3DVision entry only when that entry was added.
                // Otherwise index 6 keeps the selection within the seven fixed entries.
                case PlaybackDisplayMode.PS_Stereo_Hardware:
                    if (iruntime.StereoHardware == RTStereoHardware.StereoAvailable)
                    {
                        ItemListProp.SelectedItem = 7; // 3DVision
                    }
                    else
                    {
                        ItemListProp.SelectedItem = 6;
                    }
                    break;
            }
            // On selects 0, off selects 1; this is skipped when the list does not exist.
            ItemListProp = _vpb.GetProperty(DefaultViewingStereoHardwareAlwaysOnID) as ValuePropertyItemList;
            if (ItemListProp != null)
            {
                ItemListProp.SelectedItem = iruntime.StereoHardwareAlwaysOn ? 0 : 1;
            }
        }//end: StereoscopicSectionSelect

        /// <summary>
        /// Adds the optimization header, the render-yellow slider and the render-while-play list.
        /// </summary>
        private void OptimizationSectionCreateItems()
        {
            ValuePropertyItemList ItemListProp = null;
            ValuePropertyBag _vpb = base.PropertyBag;
            IRuntime iruntime = PublicInterface.Get(typeof(IRuntime)) as IRuntime;


            ValuePropertyNonSerializableLabel OptimizationHeader = new ValuePropertyNonSerializableLabel(OptimizationHeaderId,
                                                           StringTranslator.GetString("Desktop.RuntimeSettings.OptimizationHeader"),
                                                           "",
                                                           "",
                                                           true, true, true,
                                                           typeof(InspectorItemLabel).AssemblyQualifiedName)
            {
                IsHeaderSection = true
            };
            _vpb.Add(OptimizationHeader);

            string YellowLabel = StringTranslator.GetString("Desktop.RuntimeSettings.RenderYellow");
            string YellowToolTip = StringTranslator.GetString("Desktop.RuntimeSettings.RenderYellow.ToolTip");

            string YellowOff = StringTranslator.GetString("Desktop.RuntimeSettings.RenderYellow.Off");
            string YellowAggressive = StringTranslator.GetString("Desktop.RuntimeSettings.RenderYellow.Aggressive");

            // The slider is built with 0 and RENDER_YELLOW_UIRANGE as its range values and the Off
            // and Aggressive captions. OptimizationSectionSelect then sets its value from the
            // runtime.
            ValuePropertyIntCaptionedRange YellowRenderProp = new ValuePropertyIntCaptionedRange(YellowRenderId, YellowLabel, YellowToolTip,
                                                                                                 YellowOff, YellowAggressive,
                                                                                                 0, RENDER_YELLOW_UIRANGE, RENDER_YELLOW_UIRANGE,
                                                                                                 true, true);
            _vpb.Add(YellowRenderProp);


            // RenderWhilePlay
            ItemListProp = new ValuePropertyItemList(RenderWhilePlayId,
                                                     c_RenderWhilePlay,
                                                     String.Format(StringTranslator.GetString("Desktop.RuntimeSettings.RenderWhilePlay.ToolTip"), "\n"),
                                                     true, true, false, null
                                                     );
            {
                // Entry order is 0 on, 1 off, 2 auto; OptimizationSectionSelect and OnClose use
                // these indexes.
                ItemListProp.AddItem(StringTranslator.GetString("Desktop.RuntimeSettings.on"));
                ItemListProp.AddItem(StringTranslator.GetString("Desktop.RuntimeSettings.off"));
                ItemListProp.AddItem(StringTranslator.GetString("Desktop.RuntimeSettings.auto"));
                _vpb.Add(ItemListProp);
            }

        }//end: OptimizationSectionCreateItems

        private void OptimizationSectionSelect()
        {
            ValuePropertyItemList ItemListProp = null;
            ValuePropertyBag _vpb = base.PropertyBag;
            IRuntime iruntime = PublicInterface.Get(typeof(IRuntime)) as IRuntime;

            ValuePropertyInt valueProp = _vpb.GetProperty(YellowRenderId) as ValuePropertyInt;
            // Integer division scales the runtime value down by 1000 and drops the remainder. For
            // example, 45678 becomes 45, which OnClose writes back as 45000.
            valueProp.Value = iruntime.RenderYellow / (RENDER_YELLOW_MAX / RENDER_YELLOW_UIRANGE);

            ItemListProp = _vpb.GetProperty(RenderWhilePlayId) as ValuePropertyItemList;
            // BGR_Play_On selects 0, BGR_Play_Off selects 1, and anything else selects 2.
            ItemListProp.SelectedItem = ((int)iruntime.BGRenderWhilePlay == (int)RTBGRenderWhilePlay.BGR_Play_On) ? 0: 
                                        ((int)iruntime.BGRenderWhilePlay == (int)RTBGRenderWhilePlay.BGR_Play_Off) ? 1 : 2;                  
            
        }//end: OptimizationSectionSelect 

        /// <summary>
        /// Adds the hardware acceleration header and a boolean property that starts false until
        /// HWAccSectionSelect sets it.
        /// </summary>
        private void HWAccSectionCreateItems()
        {
            ValuePropertyBag _vpb = base.PropertyBag;
            IRuntime iruntime = PublicInterface.Get(typeof(IRuntime)) as IRuntime;


            ValuePropertyNonSerializableLabel HWAccHeader = new ValuePropertyNonSerializableLabel(HWAccHeaderId,
                                                           StringTranslator.GetString("Desktop.RuntimeSettings.HardwareAccelerationHeader"),
                                                           "",
                                                           "",
                                                           true, true, true,
                                                           typeof(InspectorItemLabel).AssemblyQualifiedName)
            {
                IsHeaderSection = true
            };
            _vpb.Add(HWAccHeader);


            var bHWAcc = new ValuePropertyBool(HardwareAccelerationId,
                                                c_HardwareAcceleration, c_HardwareAccelerationToolTip,
                                                false,
                                                true, true);
            _vpb.Add(bHWAcc);


        }

        private void HWAccSectionSelect()
        {
            ValuePropertyBag _vpb = base.PropertyBag;
            IRuntime iruntime = PublicInterface.Get(typeof(IRuntime)) as IRuntime;

            ValuePropertyBool HWAccProp = _vpb.GetProperty(HardwareAccelerationId) as ValuePropertyBool;
            if (HWAccProp != null)
            {
                // True only when the runtime value, read as an int, equals 0x0FFFFFFF; any other
                // value leaves it false. OnClose writes All for true and None for false.
                HWAccProp.Value = (int)iruntime.HardwareAcceleration == 0x0FFFFFFF;
            }
        }//end: HWAccSectionSelect 

        /// <summary>
        /// Adds the developer header, the still field list with its selection, the background
        /// rendering flag and the delete-render-files trigger. Activate calls it only in developer
        /// mode.
        /// </summary>
        private void DeveloperSectionCreateItems()
        {
            ValuePropertyItemList ItemListProp = null;
            ValuePropertyBag _vpb = base.PropertyBag;
            IRuntime iruntime = PublicInterface.Get(typeof(IRuntime)) as IRuntime;


            // This header text is not passed through the string translator.
            ValuePropertyNonSerializableLabel DeveloperHeader = new ValuePropertyNonSerializableLabel(DeveloperHeaderId,
                                                           "Developer:",
                                                           "",
                                                           "",
                                                           true, true, true,
                                                           typeof(InspectorItemLabel).AssemblyQualifiedName)
            {
                IsHeaderSection = true
            };
            _vpb.Add(DeveloperHeader);


            // The still field list is created only if the bag does not already hold one. Its
            // selection is set here rather than in DeveloperSectionSelect.
            ItemListProp = _vpb.GetProperty(StillFieldId) as ValuePropertyItemList;
            {
                if (ItemListProp == null)
                {
                    ItemListProp = new ValuePropertyItemList(StillFieldId,
                                                               c_StillField,
                                                               c_StillField,
                                                               true, true, false, null
                                                               );
                    {
                        ItemListProp.AddItem(StringTranslator.GetString("Desktop.RuntimeSettings.default"));
                        ItemListProp.AddItem(StringTranslator.GetString("Desktop.RuntimeSettings.upper"));
                        ItemListProp.AddItem(StringTranslator.GetString("Desktop.RuntimeSettings.lower"));
                        ItemListProp.AddItem(StringTranslator.GetString("Desktop.RuntimeSettings.both"));
                        _vpb.Add(ItemListProp);                        
                    }
                }
                // SFD_Upper selects 0, SFD_Lower selects 1, SFD_Both selects 2, and any other
                // value selects 3.
                ItemListProp.SelectedItem = ((int)iruntime.StillFieldDisplay == (int)RTStillFieldDisplay.SFD_Upper) ? 0 :
                                            ((int)iruntime.StillFieldDisplay == (int)RTStillFieldDisplay.SFD_Lower) ? 1 :
                                            ((int)iruntime.StillFieldDisplay == (int)RTStillFieldDisplay.SFD_Both) ? 2 : 3;                  

            }


            // Starts false; DeveloperSectionSelect copies the runtime's BGRender into it.
            var bRender = new ValuePropertyBool(BGRenderId,
                                                c_BGRender, "",
                                                false,
                                                true, true);
            _vpb.Add(bRender);

            // A trigger labelled with the delete text, with OnDeleteRenderfiles passed as its
            // callback.
            var rfiles = new ValuePropertyTrigger(RenderFilesId, 
                                                  StringTranslator.GetString("Desktop.RuntimeSettings.RenderFiles"),
                                                  "",
                                                  StringTranslator.GetString("Desktop.RuntimeSettings.Delete"),
                                                  true, true, false, null, OnDeleteRenderfiles); 
            _vpb.Add(rfiles);
        }

        private void DeveloperSectionSelect()
        {
            ValuePropertyBag _vpb = base.PropertyBag;
            IRuntime iruntime = PublicInterface.Get(typeof(IRuntime)) as IRuntime;


            // Only the background rendering flag is set here; the lookup is null-checked.
            ValuePropertyBool BGProp = _vpb.GetProperty(BGRenderId) as ValuePropertyBool;
            if (BGProp != null)
            {
                BGProp.Value = iruntime.BGRender;
            }           
        }

        /// <summary>
        /// Every CreateItems call comes before any Select call. Several Select methods read
        /// properties by id without a null check, so their section's items must already exist.
        /// </summary>
        private void Activate()
        {            
            // IPixieHandler must be registered, because its stereo feature check decides whether
            // the stereo section is built.
            IPixieHandler iPixieHandler = PublicInterface.Get<IPixieHandler>();
            bool isDeveloperMode = false;
            IDeveloperTools devTools = PublicInterface.Get<IDeveloperTools>();
            // Without an IDeveloperTools service, developer mode stays false and the developer
            // section is left out.
            if (devTools != null)
            {
                isDeveloperMode = devTools.Developermode;
            }


            // This order decides where items land in the bag, after the constructor's header and
            // description.
            PreviewSectionCreateItems();
            OptimizationSectionCreateItems();
            HWAccSectionCreateItems();
            if (iPixieHandler.IsFeatureEnabled(PixieFeatureenum.kEnableStereo3D))
                StereoscopicSectionCreateItems();
            if (isDeveloperMode)
                DeveloperSectionCreateItems();
            // The stereo and developer Select calls use the same conditions as their create calls,
            // so they run only when their items exist.
            PreviewSectionSelect();
            OptimizationSectionSelect();
            HWAccSectionSelect();
            if (iPixieHandler.IsFeatureEnabled(PixieFeatureenum.kEnableStereo3D))
                StereoscopicSectionSelect();
            if (isDeveloperMode)
                DeveloperSectionSelect();




            // Enables the full-screen warning in OnShowFullScreenPreviewOn; the field already
            // starts true.
            _applyChanges = true;
        }

        private bool _applyChanges = true;

        /// <summary>
        /// Shows a warning when the preview target changes while full-screen mode is on. The new
        /// choice is not reverted, and OnClose saves it.
        /// </summary>
        private void OnShowFullScreenPreviewOn(ValuePropertyBase sender, string propertyname)
        {
            if (IsFullScreenMode && _applyChanges)
            {
                string messageString = StringTranslator.GetString("Desktop.RuntimeSettings.Message");
                string header = StringTranslator.GetString("Desktop.RuntimeSettings.Header");

                IErrorHandler error = PublicInterface.Get<IErrorHandler>();
                // Falls back to a plain message box when no IErrorHandler is registered; either
                // dialog is owned by the application's main window.
                if (error == null)
                {
                    BraverenMessageBox.Show(System.Windows.Application.Current.MainWindow, messageString, header, MessageBoxButton.OK, MessageBoxImage.Warning);
                }
                else
                {
                    error.ReportModalError(System.Windows.Application.Current.MainWindow, "RuntimeSettings", messageString, header);
                }
            }
        }

        /// <summary>
        /// Asks the runtime to delete its render files, and does nothing if no runtime is
        /// registered.
        /// </summary>
        public void OnDeleteRenderfiles(ValuePropertyBase sender, string propertyName)
        {
            IRuntime iruntime = PublicInterface.Get(typeof(IRuntime)) as IRuntime;
            if (iruntime != null)
            {
                iruntime.DeleteRenderFiles();
            }
        }   

        #region IPreviewSettings Members
        /// <summary>
        /// Fixed text returned to IPreviewSettings callers.
        /// </summary>
        public String Description
        {
        	get { return "IPreviewSettings"; }
        }


        /// <summary>
        /// Compares the selected entry's text with the same localized strings used to build the
        /// list. This stays in step only while the translator returns the same text for a key. The
        /// main monitor entry, and any text that matches none of the others, gives MainMonitor.
        /// </summary>
        public ShowVideoPreviewMode GetVideoPreviewMode()
        {
            // SelectedItem indexes Items directly, so it must be a valid index; the constructor
            // always sets one.
            string item = PreviewModeList.Items[PreviewModeList.SelectedItem];
			if (item == StringTranslator.GetString("Desktop.VideoPreview.SameAsApp"))
				return ShowVideoPreviewMode.SameAsApp;
			if (item == StringTranslator.GetString("Desktop.VideoPreview.OtherThanApp"))
				return ShowVideoPreviewMode.OtherThanApp;
			if (item == StringTranslator.GetString("Desktop.VideoPreview.SecondMonitor"))
				return ShowVideoPreviewMode.SecondMonitor;
			if (item == StringTranslator.GetString("Desktop.VideoPreview.ThirdMonitor"))
				return ShowVideoPreviewMode.ThirdMonitor;
			if (item == StringTranslator.GetString("Desktop.VideoPreview.FourthMonitor"))
				return ShowVideoPreviewMode.FourthMonitor;
			
			return ShowVideoPreviewMode.MainMonitor;
        }
        

        /// <summary>
        /// Set by IPreviewSettings callers; this class reads it only in OnShowFullScreenPreviewOn.
        /// </summary>
        public bool IsFullScreenMode
        {
            get
            {
                return _fullScreenMode;
            }
            set
            {
                if (_fullScreenMode != value)
                {
                    _fullScreenMode = value;
                }
            }
        }
        #endregion // IPreviewSettings Members

        // IPublicInterface Members
        public override Guid Id
        {
            // A new Guid is built from the same literal on each get, so every call returns an
            // equal value.
            get { return new Guid("7E33E639-661A-4445-9E6C-1280583326E0"); }
        }


        // IControlPanelModel Members
        public override void OnClose(bool apply)
        {
            // With apply false, nothing is written and the panel's edits are discarded.
            if (!apply)
            {
                return;
            }

            // Without a runtime service, neither the runtime values nor the full-screen setting
            // are saved.
            IRuntime iruntime = PublicInterface.Get(typeof(IRuntime)) as IRuntime;
            if (iruntime == null)
            {
                return;
            }

            // Each property is looked up and null-checked, because its section may not exist: the
            // stereo feature may be off, developer mode may be off, or there may be no hardware
            // outputs.
            ValuePropertyItemList listProp = (ValuePropertyItemList)this.PropertyBag.GetProperty(QualityId);
            if (listProp != null)
            {
                // One entry sets two runtime values: 0 gives PQ_High and DQ_Full, 1 gives PQ_Mid
                // and DQ_Auto, 2 gives PQ_Low and DQ_Quarter. Any other index changes nothing.
                switch (listProp.SelectedItem)
                {
                    case 0:
                        iruntime.ProcessingQuality = RTProcessingQuality.PQ_High;
                        iruntime.DisplayQuality = RTDisplayQuality.DQ_Full;
                        break;
                    case 1:
                        iruntime.ProcessingQuality = RTProcessingQuality.PQ_Mid;
                        iruntime.DisplayQuality = RTDisplayQuality.DQ_Auto;
                        break;
                    case 2:
                        iruntime.ProcessingQuality = RTProcessingQuality.PQ_Low;
                        iruntime.DisplayQuality = RTDisplayQuality.DQ_Quarter;
                        break;
                    default:
                        break;
                }
            }

            // Index-to-mode mapping follows the entry order from StereoscopicSectionCreateItems;
            // index 7 exists only with stereo hardware.
            listProp = (ValuePropertyItemList)this.PropertyBag.GetProperty(DefaultViewingModeId);
            if (listProp != null)
            {
                switch (listProp.SelectedItem)
                {
                    case 0:
                        iruntime.DefaultViewingMode = PlaybackDisplayMode.PS_Stereo_LeftEye;
                        break;
                    case 1:
                        iruntime.DefaultViewingMode = PlaybackDisplayMode.PS_Stereo_RightEye;
                        break;
                    case 2:
                        iruntime.DefaultViewingMode = PlaybackDisplayMode.PS_Stereo_SBS100;
                        break;
                    case 3:
                        iruntime.DefaultViewingMode = PlaybackDisplayMode.PS_Stereo_Difference;
                        break;
                    case 4:
                        iruntime.DefaultViewingMode = PlaybackDisplayMode.PS_Stereo_Checkerboard;
                        break;
                    case 5:
                        iruntime.DefaultViewingMode = PlaybackDisplayMode.PS_Stereo_SBS50;
                        break;
                    case 6:
                        iruntime.DefaultViewingMode = PlaybackDisplayMode.PS_Stereo_Anaglyph;
                        break;
                    case 7:
                        iruntime.DefaultViewingMode = PlaybackDisplayMode.PS_Stereo_Hardware;
                        break;
                    default:
                        break;

                }
            }
            listProp = (ValuePropertyItemList)this.PropertyBag.GetProperty(DefaultViewingStereoHardwareAlwaysOnID);
            if (listProp != null)
            {
                // Entry 0 (on) turns it on; any other entry turns it off.
                iruntime.StereoHardwareAlwaysOn = (listProp.SelectedItem == 0);
            }

            ValuePropertyInt intProp = this.PropertyBag.GetProperty(YellowRenderId) as ValuePropertyInt;
            if (intProp != null)
            {
                // Scales the slider value up by 1000; for example, 45 becomes 45000.
                iruntime.RenderYellow = intProp.Value * (RENDER_YELLOW_MAX / RENDER_YELLOW_UIRANGE);
            }

            listProp = (ValuePropertyItemList)this.PropertyBag.GetProperty(RenderWhilePlayId);
            if (listProp != null)
            {
                // 0 gives On, 1 gives Off, and any other index gives Auto.
                iruntime.BGRenderWhilePlay = (listProp.SelectedItem == 0) ? RTBGRenderWhilePlay.BGR_Play_On :
                                                        (listProp.SelectedItem == 1) ? RTBGRenderWhilePlay.BGR_Play_Off : RTBGRenderWhilePlay.BGR_Play_Auto;                    
            }

            // Outputs
            listProp = (ValuePropertyItemList)this.PropertyBag.GetProperty(OutputsId);
            if (listProp != null)
            {
                RTHWOutputInfo[] outputs = iruntime.GetHWOutputs();
                // The output array is fetched again, and the selection is used only when it is a
                // valid index into it; otherwise HWOutput is left unchanged.
                if (listProp.Items.Count > 0 && outputs.Length > listProp.SelectedItem && listProp.SelectedItem >= 0)
                {
                    iruntime.HWOutput = outputs[listProp.SelectedItem].ID;
                }

                // The standard list is read only inside the outputs check, because both lists are
                // created together. 0 gives PAL, anything else NTSC.
                listProp = (ValuePropertyItemList)this.PropertyBag.GetProperty(OutputStandardId);
                if (listProp != null)
                {
                    iruntime.HWOutStandard = (listProp.SelectedItem == 0) ? RTHWOutStandard.PAL : RTHWOutStandard.NTSC;
                }
            }

            // Checked is written as RTHardwareAcceleration.All and unchecked as None.
            if (this.PropertyBag.GetProperty(HardwareAccelerationId) != null)
            {
                iruntime.HardwareAcceleration = ((ValuePropertyBool)this.PropertyBag.GetProperty(HardwareAccelerationId)).Value ?
                                                                    RTHardwareAcceleration.All : RTHardwareAcceleration.None;
            }

            // 0 gives SFD_Upper, 1 SFD_Lower, 2 SFD_Both, and any other index SFD_Default.
            listProp = (ValuePropertyItemList)this.PropertyBag.GetProperty(StillFieldId);
            if (listProp != null)
            {
                iruntime.StillFieldDisplay = (listProp.SelectedItem == 0) ? RTStillFieldDisplay.SFD_Upper :
                                             (listProp.SelectedItem == 1) ? RTStillFieldDisplay.SFD_Lower :
                                             (listProp.SelectedItem == 2) ? RTStillFieldDisplay.SFD_Both : RTStillFieldDisplay.SFD_Default;
            }

            // Copies the background rendering flag back to the runtime when the developer section
            // exists.
            if (this.PropertyBag.GetProperty(BGRenderId) != null)
            {
                iruntime.BGRender = ((ValuePropertyBool)this.PropertyBag.GetProperty(BGRenderId)).Value;
            }

            // Unknown is only the starting value; every result GetVideoPreviewMode can return maps
            // to a stored id below.
            FullScreenStorageIDs FullScreenID = FullScreenStorageIDs.Unknown;

            var previewingMode = GetVideoPreviewMode();
            switch (previewingMode)
            {
                case ShowVideoPreviewMode.SameAsApp:
                    FullScreenID = FullScreenStorageIDs.SameAsApp;
                    break;
                case ShowVideoPreviewMode.OtherThanApp:
                    FullScreenID = FullScreenStorageIDs.OtherThanApp;
                    break;
                case ShowVideoPreviewMode.MainMonitor:
                    FullScreenID = FullScreenStorageIDs.MainMonitor;
                    break;
                case ShowVideoPreviewMode.SecondMonitor:
                    FullScreenID = FullScreenStorageIDs.SecondMonitor;
                    break;
                case ShowVideoPreviewMode.ThirdMonitor:
                    FullScreenID = FullScreenStorageIDs.ThirdMonitor;
                    break;
                case ShowVideoPreviewMode.FourthMonitor:
                    FullScreenID = FullScreenStorageIDs.FourthMonitor;
                    break;
            }

            // Saved under the same section and key the constructor reads, so the next panel
            // preselects this target. ISettings must be registered here.
            ISettings iSettings = PublicInterface.Get<ISettings>();
            iSettings.WriteSettingInt("Runtime", "FullScreenMonitor", (int)FullScreenID);              
            
        }//end: OnClose
    }//end: class RuntimeInspectorControlPanelModel
}//end: namespace DesktopNS
