/*
 * Provides the fixed element names, attribute names and semicolon-separated value lists of an
 * operator XML format through get-only static properties, grouped into root, operator-extension
 * and UI-description regions. Each getter returns a string literal, so every read yields the same
 * text and no state is kept or changed. XML names match exactly and case-sensitively, so these
 * strings must equal what stored documents contain; changing one means existing files spelled the
 * old way no longer match. Many properties return the same text, such as name, id or conditions,
 * so the property chosen tells the context while the resulting string is identical.
 */
using System;

namespace Braveren.TaltaNia
{
    /// <summary>
    /// The class is static and cannot be instantiated; its members are read as
    /// OperatorXMLTags.Root_NodeName and so on, and none of them can be assigned.
    /// </summary>
    public static class OperatorXMLTags
    {
        #region --- Root Node ---
        /// <summary>
        /// Root_NodeName and Root_NodeNameEx return different text, so with exact matching an
        /// element named Operator matches only the first and OperatorExtension only the second.
        /// </summary>
        public static string Root_NodeName
        {
            get { return "Operator"; }
        }
        /// <summary>
        /// Returns exactly the same text as OperatorExtension_NodeName in the next region, so
        /// either property finds the same element.
        /// </summary>
        public static string Root_NodeNameEx
        {
            get { return "OperatorExtension"; }
        }
        /// <summary>
        /// The text name is also returned by UIDesc_Name, UIDesc_Theme_Name, UIDesc_Library_Name,
        /// UIDesc_Preset_Name, UIDesc_Editor_Name, UIDesc_Editor_Group_Name,
        /// UIDesc_Editor_Control_Name and UIDesc_Help_Name; the string alone does not tell which
        /// element it belongs to, only the node it is read on does.
        /// </summary>
        public static string Root_Name
        {
            get { return "name"; }
        }
        /// <summary>
        /// GUID is in upper case here and in effectGUID below; because XML names are
        /// case-sensitive, a lookup for engineGuid would not match this value.
        /// </summary>
        public static string Root_EngineGuid
        {
            get { return "engineGUID"; }
        }
        public static string Root_EffectGuid
        {
            get { return "effectGUID"; }
        }

        /// <summary>
        /// Gets the "Property" node name.
        /// </summary>
        /// <value>"Property"</value>
        /// <remarks>
        /// Use this node name to access or create a property node.
        /// If the xml does not have this node then this effect will be a default
        /// effect.
        /// </remarks>
        public static string Property_NodeName 
        { 
          get { return "Property";}
        }

        public static string InitializationData_NodeName
        {
            get { return "InitializationData"; }
        }

        public static string TranslateStrings_NodeName
        {
            get { return "TranslateStrings"; }
        }

        /// <summary>
        /// Unlike the other _NodeName values in this region, imgDocument begins with a lower-case
        /// letter, so ImgDocument would not match it.
        /// </summary>
        public static string ImgDocument_NodeName
        {
            get { return "imgDocument"; }
        }

        /// <summary>
        /// Inputs_NodeName returns the plural Inputs and Inputs_InputName the singular Input; the
        /// two differ by one letter and are distinct names.
        /// </summary>
        public static string Inputs_NodeName
        {
            get { return "Inputs"; }
        }

        public static string Inputs_Sections
        {
            get { return "Sections"; }
        }
        public static string Inputs_RandomAccess
        {
            get { return "RandomAccess"; }
        }

        public static string Inputs_InputName
        {
            get { return "Input"; }
        }

        public static string Inputs_RandomAccess_Type
        {
            get { return "type"; }
        }

        /// <summary>
        /// Splitting this string on ';' gives two entries, Dynamic at index 0 and Neighbor at index
        /// 1.
        /// </summary>
        public static string Inputs_RandomAccess_TypeEnum
        {
            get { return "Dynamic;Neighbor"; }
        }
        #endregion 

        #region --- Operator Extension ---
        public static string OperatorExtension_NodeName
        {
            get { return "OperatorExtension"; }
        }
        #endregion 

        #region --- UI Description Format ---
        /// <summary>
        /// UIDescription and the UIDescriptionExtension returned at the end of this region are
        /// distinct names; an exact comparison for one never matches the other.
        /// </summary>
        public static string UIDesc_NodeName
        {
            get { return "UIDescription"; }
        }
        public static string UIDesc_Name
        {
            get { return "name"; }
        }
        public static string UIDesc_FilePath
        {
            get { return "path"; }
        }
        public static string UIDesc_UIGuid
        {
            get { return "uiGUID"; }
        }

        public static string UIDesc_Theme_NodeName
        {
            get { return "Theme"; }
        }

        public static string UIDesc_Theme_Name
        {
            get { return "name"; }
        }

        public static string UIDesc_Theme_DemoMoviePath
        {
            get { return "demoMovie"; }
        }

        public static string UIDesc_Library_NodeName
        {
            get { return "Library"; }
        }

        public static string UIDesc_Library_Name
        {
            get { return "name"; }
        }

        public static string UIDesc_Library_ModulePath
        {
            get { return "ModulePath"; }
        }

        /// <summary>
        /// This property sits among the library entries but returns id, the same text as
        /// UIDesc_Preset_ID, UIDesc_Preset_Parameter_ID, UIDesc_Editor_Control_IDs and
        /// UIDesc_Editor_Condition_ID.
        /// </summary>
        public static string UIDesc_Editor_ID
        {
            get { return "id"; }
        }

        /// <summary>
        /// The text description is also returned by UIDesc_Preset_Description,
        /// UIDesc_Editor_Group_Description and UIDesc_Editor_Control_Description.
        /// </summary>
        public static string UIDesc_Library_Description
        {
            get { return "description"; }
        }

        public static string UIDesc_Library_CreationTime
        {
            get { return "creationTime"; }
        }

        public static string UIDesc_Library_Behavior
        {
            get { return "behavior"; }
        }

        /// <summary>
        /// Splitting on ';' gives seven entries, from Source at index 0 to Formatter at index 6;
        /// inserting a name in the middle shifts the index of every name after it.
        /// </summary>
        public static string UIDesc_Library_BehaviorEnum
        {
            get { return "Source;Filter;Transition;Preset;Transformer;Exporter;Formatter"; }
        }

        public static string UIDesc_Library_Category
        {
            get { return "category"; }
        }

        public static string UIDesc_Library_CategoryEnum
        {
            // Splitting on ';' gives eighteen entries, Filter at index 0 through SoundstageExtUi
            // at index 17; Filter and Transition also occur in UIDesc_Library_BehaviorEnum, so the
            // same words appear in both lists.
            get { return "Filter;Transition;Title;DVDMenu;Montage;TitleMotion;TitleLook;File;SmartMovie;SmartSlide;SmartDVD;SmartWebpage;Disc;Web;Device;Soundstage;MenuButton;SoundstageExtUi"; }
        }
        /// <summary>
        /// The lower-case group returned here and by UIDesc_Preset_Group differs from Group
        /// returned by UIDesc_Editor_GroupName, since XML names are case-sensitive.
        /// </summary>
        public static string UIDesc_Library_Group
        {
            get { return "group"; }
        }

        public static string UIDesc_Library_Order
        {
            get { return "order"; }
        }

        public static string UIDesc_Library_IconName
        {
            get { return "icon"; }
        }

        public static string UIDesc_Library_IconIndex
        {
            get { return "iconIndex"; }
        }

        public static string UIDesc_Library_IconWidth
        {
            get { return "iconWidth"; }
        }

        public static string UIDesc_Library_Start
        {
            get { return "start"; }
        }
        public static string UIDesc_Library_End
        {
            get { return "end"; }
        }
        public static string UIDesc_Library_LibraryIconTime
        {
            get { return "libraryIconTime"; }
        }
        public static string UIDesc_Library_InIconTime
        {
            get { return "inIconTime"; }
        }
        public static string UIDesc_Library_OutIconTime
        {
            get { return "outIconTime"; }
        }

        /// <summary>
        /// The text media is also returned by UIDesc_Editor_Media and
        /// UIDesc_Editor_InputControl_Media.
        /// </summary>
        public static string UIDesc_Library_Media
        {
            get { return "media"; }
        }
        public static string UIDesc_Library_MediaEnum
        {
            // Holds the same three entries as UIDesc_Editor_MediaEnum, Photo at index 0, Video at
            // 1 and Audio at 2; the two are separate literals, so editing one leaves the other
            // unchanged.
            get { return "Photo;Video;Audio"; }
        }
        public static string UIDesc_Library_Host
        {
            get { return "host"; }
        }
        public static string UIDesc_Library_Stereoscopic
        {
            get { return "stereoscopic"; }
        }

        /// <summary>
        /// Preset as an element name differs from presets returned by UIDesc_Editor_Presets in both
        /// case and number, so neither matches the other.
        /// </summary>
        public static string UIDesc_Preset_NodeName
        {
            get { return "Preset"; }
        }

        public static string UIDesc_Preset_Value_NodeName
        {
            get { return "Value"; }
        }

        public static string UIDesc_Preset_Name
        {
            get { return "name"; }
        }

        public static string UIDesc_Preset_ID
        {
            get { return "id"; }
        }

        public static string UIDesc_Preset_System
        {
            get { return "system"; }
        }

        public static string UIDesc_Preset_AspectMask
        {
            get { return "aspectMask"; }
        }

        public static string UIDesc_Preset_HostMask
        {
            get { return "hostMask"; }
        }

        public static string UIDesc_Preset_TimecodeMask
        {
            get { return "timecodeMask"; }
        }

        public static string UIDesc_Preset_Editable
        {
            get { return "editable"; }
        }

        public static string UIDesc_Preset_Description
        {
            get { return "description"; }
        }

        public static string UIDesc_Preset_Parameter_NodeName
        {
            get { return "Parameter"; }
        }

        /// <summary>
        /// The text value is also returned by UIDesc_Preset_Keyframe_Value, and type is also
        /// returned by UIDesc_Inputs_RandomAccess_Type, UIDesc_Editor_Tool_Type and
        /// UIDesc_Editor_Control_Type.
        /// </summary>
        public static string UIDesc_Preset_Parameter_Value
        {
            get { return "value"; }
        }

        public static string UIDesc_Preset_Parameter_ID
        {
            get { return "id"; }
        }

        public static string UIDesc_Preset_Parameter_Type
        {
            get { return "type"; }
        }

        public static string UIDesc_Preset_IconName
        {
            get { return "icon"; }
        }

        public static string UIDesc_Preset_Representer
        {
            get { return "exclusivePresenter"; }
        }

        public static string UIDesc_Preset_Group
        {
            get { return "group"; }
        }

        public static string UIDesc_Preset_ResetToDefault
        {
            get { return "resetToDefault"; }
        }

        public static string UIDesc_Preset_Keyframe_NodeName
        {
            get { return "Keyframe"; }
        }
        public static string UIDesc_Preset_Keyframe_Value
        {
            get { return "value"; }
        }
        public static string UIDesc_Preset_Keyframe_Interpolation
        {
            get { return "interpolation"; }
        }
        public static string UIDesc_Preset_Keyframe_Position
        {
            get { return "position"; }
        }
        /// <summary>
        /// The text conditions is returned by this property, UIDesc_Editor_Group_ConditionIDs,
        /// UIDesc_Editor_Control_ConditionIDs and UIDesc_Editor_Condition_SubConditions.
        /// </summary>
        public static string UIDesc_Preset_Group_ConditionIDs
        {
            get { return "conditions"; }
        }
        public static string UIDesc_Editor_NodeName
        {
            get { return "Editor"; }
        }
        
        /// <summary>
        /// Returns the same text, Condition, as UIDesc_Editor_Condition_NodeName further down.
        /// </summary>
        public static string UIDesc_Condition_NodeName
        {
            get { return "Condition"; }
        }

        public static string UIDesc_Editor_Name
        {
            get { return "name"; }
        }
        public static string UIDesc_Editor_Media
        {
            get { return "media"; }
        }
        public static string UIDesc_Editor_Automatic
        {
            get { return "automatic"; }
        }
        public static string UIDesc_Editor_Stabilize
        {
            get { return "render"; }
        }
        public static string UIDesc_Editor_Custom
        {
            get { return "custom"; }
        }
        public static string UIDesc_Editor_CustomModal
        {
            get { return "customModal"; }
        }
        public static string UIDesc_Editor_CustomModule
        {
            get { return "customModule"; }
        }
        public static string UIDesc_Editor_MediaEnum
        {
            get { return "Photo;Video;Audio"; }
        }
        public static string UIDesc_Editor_Host
        {
            get { return "host"; }
        }
        public static string UIDesc_Editor_Presets
        {
            get { return "presets"; }
        }
        public static string UIDesc_Editor_GroupName
        {
            get { return "Group"; }
        }
        public static string UIDesc_Editor_Group_Name
        {
            get { return "name"; }
        }
        public static string UIDesc_Editor_Group_Description
        {
            get { return "description"; }
        }
        public static string UIDesc_Editor_Group_Usage
        {
            get { return "usage"; }
        }
        public static string UIDesc_Editor_Group_InitState
        {
            get { return "initialState"; }
        }
        /// <summary>
        /// Splitting on ';' gives two entries, Expanded at index 0 and Collapsed at index 1.
        /// </summary>
        public static string UIDesc_Editor_Group_InitStateEnum
        {
            get { return "Expanded;Collapsed"; }
        }
        public static string UIDesc_Editor_Group_ConditionIDs
        {
            get { return "conditions"; }
        }
        public static string UIDesc_Editor_ControlName
        {
            get { return "Control"; }
        }
        public static string UIDesc_Editor_ToolsName
        {
            get { return "Tools"; }
        }
        public static string UIDesc_Editor_ToolName
        {
            get { return "Tool"; }
        }
        public static string UIDesc_Editor_Tool_Type
        {
            get { return "type"; }
        }
        public static string UIDesc_Editor_Tool_TypeEnum
        {
            // Splitting on ';' gives nine entries, Position at index 0 through Contrast at index
            // 8.
            get { return "Position;Size;Rotate;Border;Crop;Shadow;Transparency;Brightness;Contrast"; }
        }
        public static string UIDesc_Editor_Control_Name
        {
            get { return "name"; }
        }
        public static string UIDesc_Editor_Control_Type
        {
            get { return "type"; }
        }
        public static string UIDesc_Editor_Control_Description
        {
            get { return "description"; }
        }
        public static string UIDesc_Editor_Control_TypeEnum
        {
            // Splitting on ';' gives eight entries, Numeric at index 0 through Input at index 7;
            // EnumList and EnumDropDown are separate entries, not one name with a suffix.
            get { return "Numeric;Boolean;EnumList;EnumDropDown;Color;String;Font;Input"; }
        }
        public static string UIDesc_Editor_Control_IDs
        {
            get { return "id"; }
        }
        public static string UIDesc_Editor_Control_ConditionIDs
        {
            get { return "conditions"; }
        }
        public static string UIDesc_Editor_Control_Lock
        {
            get { return "lock"; }
        }
        public static string UIDesc_Editor_DoubleControl_SoftMin
        {
            get { return "softMin"; }
        }
        public static string UIDesc_Editor_DoubleControl_SoftMax
        {
            get { return "softMax"; }
        }
        public static string UIDesc_Editor_DoubleControl_Unit
        {
            get { return "unit"; }
        }
        public static string UIDesc_Editor_DoubleControl_Mapping
        {
            get { return "mapping"; }
        }
        public static string UIDesc_Editor_DoubleControl_MapParam
        {
            get { return "mappingParameter"; }
        }
        public static string UIDesc_Editor_DoubleControl_Granularity
        {
            get { return "granularity"; }
        }
        public static string UIDesc_Editor_EnumControl_EnumString
        {
            get { return "enumStrings"; }
        }
        public static string UIDesc_Editor_EnumControl_EnumValues
        {
            get { return "enumValues"; }
        }
        public static string UIDesc_Editor_StringControl_Lines
        {
            get { return "lines"; }
        }
        public static string UIDesc_Editor_StringControl_MaxChars
        {
            get { return "maxChars"; }
        }
        public static string UIDesc_Editor_StringControl_FontIDs
        {
            get { return "fontId"; }
        }
        public static string UIDesc_Editor_StringControl_ColorIDs
        {
            get { return "colorId"; }
        }
        public static string UIDesc_Editor_ColorControl_AlphaID
        {
            get { return "alphaId"; }
        }
        public static string UIDesc_Editor_ColorControl_ColorSpace
        {
            get { return "colorSpace"; }
        }
        public static string UIDesc_Editor_InputControl_Media
        {
            get { return "media"; }
        }
        public static string UIDesc_Editor_Condition_NodeName
        {
            get { return "Condition"; }
        }
        public static string UIDesc_Editor_Condition_ID
        {
            get { return "id"; }
        }
        public static string UIDesc_Editor_Condition_ParamID
        {
            get { return "parameterId"; }
        }
        public static string UIDesc_Editor_Condition_Environment
        {
            get { return "environment"; }
        }
        public static string UIDesc_Editor_Condition_EnvTypeEnum
        {
            // Splitting on ';' gives four entries, Stereoscopic at index 0, Feature at 1, Product
            // at 2 and System at 3.
            get { return "Stereoscopic;Feature;Product;System"; }
        }
        public static string UIDesc_Editor_Condition_EnvValue
        {
            get { return "environmentValue"; }
        }
        public static string UIDesc_Editor_Condition_Value
        {
            get { return "parameterValue"; }
        }
        public static string UIDesc_Editor_Condition_Inactive
        {
            get { return "inactiveValue"; }
        }
        public static string UIDesc_Editor_Condition_Relation
        {
            get { return "relation"; }
        }
        /// <summary>
        /// Splitting on ';' gives six entries, Equal at index 0 through GreaterEqual at index 5;
        /// Smaller and SmallerEqual are distinct entries, and a prefix match on Smaller would hit
        /// both.
        /// </summary>
        public static string UIDesc_Editor_Condition_RelationEnum
        {
            get { return "Equal;NotEqual;Smaller;SmallerEqual;Greater;GreaterEqual"; }
        }
        public static string UIDesc_Editor_Condition_Action
        {
            get { return "action"; }
        }
        public static string UIDesc_Editor_Condition_ActionEnum
        {
            // Splitting on ';' gives two entries, Disable at index 0 and Hide at index 1.
            get { return "Disable;Hide"; }
        }
        public static string UIDesc_Editor_Condition_SubConditions
        {
            get { return "conditions"; }
        }
        
        /// <summary>
        /// The returned node name is TranslationTable, which does not contain the word used in the
        /// property name, so a search based on the property name would not find the element.
        /// </summary>
        public static string UIDesc_Localization_NodeName
        {
            get { return "TranslationTable"; }
        }
        public static string UIDesc_Localization_CultureName
        {
            get { return "culture"; }
        }
        /// <summary>
        /// String here is an element name; the same word also appears as an entry in
        /// UIDesc_Editor_Control_TypeEnum, where it is a list value rather than a node.
        /// </summary>
        public static string UIDesc_Localization_String_NodeName
        {
            get { return "String"; }
        }
        public static string UIDesc_Localization_String_Original
        {
            get { return "original"; }
        }
        public static string UIDesc_Localization_String_Translation
        {
            get { return "translation"; }
        }

        public static string UIDesc_Help_NodeName
        {
            get { return "Help"; }
        }
        public static string UIDesc_Help_Name
        {
            get { return "name"; }
        }

        /// <summary>
        /// This is the only UIDescriptionExtension name in the class; it is distinct from
        /// UIDesc_NodeName, as OperatorExtension is from Operator in the root region.
        /// </summary>
        public static string UIDescExtension_NodeName
        {
            get { return "UIDescriptionExtension"; }
        }
        #endregion
    }
}
