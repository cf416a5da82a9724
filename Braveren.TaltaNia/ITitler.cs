using System;
using System.Collections.Generic;

namespace Braveren.TaltaNia
{
    /// <summary>
    /// Interface to access the IMG Titler functionality.
    /// </summary>
    public interface ITitler : IRTInterface
    {
        // Processes the last requested seek.  This must be called at least once when opening a Titler instance.
        void RequestSeek();

        // Get notified about changes of the underlying title.
        event EventHandler<TitleChangedEventArgs> Changed;



        /// <summary>
        /// Get the ID of the object in the scene that has been 'selected' by the titler for querying purposes.
        /// The selection in the titler does NOT have to be the same as the selection that the user has made in
        /// this view.
        /// </summary>
        uint SelectedObject { get; }

        /// <summary>
        /// Get the ID of the Titler instance. Note that all layers of a title have the same ID!
        /// </summary>
        int GetTitlerID();

        /// <summary>
        /// Gets the number of parameters of a specific object.
        /// Constants have 1 parameter.
        /// Timelines have 1 parameter.
        /// Geometry has 1 + 4 parameters.
        /// Look has 1 + 3 parameters.
        /// Style has 1 + 5 parameters.
        /// </summary>
        /// <param name="objectId">the ID of the object</param>
        /// <returns>the number of parameters on the object</returns>
        uint GetParametersCount(int objectId);

        /// <summary>
        /// Gets the parameter at a given index for an object.
        /// The parameter with index zero will be the 'primary' parameter for an object.
        /// For example, a text constant or timeline.
        /// </summary>
        TitlerParameter GetParameter(int objectId, uint index);

        /// <summary>
        /// Gets the parameter at a given index for an object as a string.
        /// </summary>
        string GetParameterStringValue(int objectId, uint index);

        /// <summary>
        /// Gets a parameter descriptor for a specified parameter on a specified object.
        /// Valid parameter names look similar to "Geometry.PositionX" or "Style.LineWidth" or "Constant.Text"
        /// </summary>
        TitlerParameter GetParameter(int objectId, string parameterName);

        /// <summary>
        /// Gets a specified parameter on a specified object as a string.
        /// </summary>
        string GetParameterStringValue(int objectId, string parameterName);
        
        /// <summary>
        /// For ObjectType.Image, get the rotation setting in the range [0..3] corresponding to [0..360] degrees in steps of 90.
        /// </summary>
        int GetObjectRotationQuadrant(int objectId);

        /// <summary>
        /// Gets the id of title's scene object.
        /// </summary>
        int GetScene();

        /// <summary>
        /// Gets width of scene in pixels.
        /// </summary>
        uint GetSceneWidth();

        /// <summary>
        /// Gets height of scene in pixels.
        /// </summary>
        uint GetSceneHeight();

        /// <summary>
        /// Gets duration of the scene in seconds (i.e. 5.0).
        /// </summary>
        double GetSceneDuration();

        /// <summary>
        /// Returns true if the background of the title has stereo content (left and right eye images).
        /// </summary>
        bool GetSceneStereoscopic();

        /// <summary>
        /// Gets the unrotated (only XYZ move) depth of text layers defined in the title scene as a multiple of their own width.
        /// Text would be equal size on two paths if the depth where [original path-distance]/[original size] = [new path-distance]/[new size].
        /// </summary>
        double GetTextLayerDepth();

        /// <summary>
        /// Gets the number of child objects for a given object.
        /// </summary>
        /// <param name="objectId">the objectId of the object to look for</param>
        /// <returns>the number of children the given object has</returns>
        uint GetChildCount(int objectId);

        /// <summary>
        /// Gets the child object at a given index for an object.
        /// </summary>
        /// <param name="objectId">the ID of the object for which to get the child</param>
        /// <param name="index">the index of the child that is desired</param>
        /// <returns>the ID of the object at the given index, or zero if there is no object at the ID</returns>
        int GetChild(int objectId, uint index);

        /// <summary>
        /// Gets the parent object for a given object.
        /// </summary>
        /// <param name="objectId">the ID of the object for which to get the parent</param>
        /// <returns>the objectId of the parent of this object</returns>
        int GetParent(int objectId);

        /// <summary>
        /// Gets whether the specified object is visibile in the composited title or not.
        /// ObjectType.Null objects are never visible themselves but have children.
        /// </summary>
        bool IsObjectVisible(int objectId);

        /// <summary>
        /// Gets whether the specified object's type can cause text to be rendered in the composited title or not.
        /// Effectively, those objects are constants.
        /// </summary>
        bool IsObjectLayerType(int Id);

        /// <summary>
        /// Gets the name of the object.
        /// </summary>
        /// <param name="objectId">the objectId of the object</param>
        /// <returns>the name for the specified object</returns>
        string GetObjectName(int ObjectId);




        /// <summary>
        /// Gets the number of layers that belong to the current selection.
        /// </summary>
        uint GetSelectedObjectCount();

        /// <summary>
        /// Gets the ObjectId of the specified index into the current selection.
        /// </summary>
        /// <param name="index">an index into the list of layers belonging to the root set of the selection</param>
        /// <returns>the ObjectId of the selected object, or 0 if index is out of range</returns>
        int GetSelectedObject(uint index);

        /// <summary>
        /// Returns true if the selection contains an object that has an object type
        /// of Quad, Ellipse, Fill or Draw. Returns false otherwise.
        /// </summary>
        bool DoesSelectionIncludeNonTextLayerObject();

        /// <summary>
        /// Gets the list of layers that belong to the root set of this title.
        /// </summary>
        IList<int> GetTopLevelLayers();

        /// <summary>
        /// Gets the number of top level layers.
        /// </summary>
        int GetLayerCount();




        /// <summary>
        /// Gets the number of child layers that belong to the specified group.
        /// </summary>
        /// <param name="groupObjectId">the ObjectId of the group object to get the count for</param>
        /// <returns>the number of layers belonging to the group</returns>
        uint GetGroupCount(int groupObjectId);

        /// <summary>
        /// Gets the ObjectId of the specified index into the group.
        /// </summary>
        /// <param name="groupObjectId">the ObjectId of the group object</param>
        /// <param name="index">an index into the list of layers belonging to the group</param>
        /// <returns>the ObjectId of the child layer at the index, or 0 if index is out of range</returns>
        int GetGroupObject(int groupObjectId, uint index);

        /// <summary>
        /// Gets a value indicating whether the current selection can be grouped.
        /// </summary>
        /// <returns>true if selection was made within the same group; false otherwise</returns>
        bool CanRegroup();

        /// <summary>
        /// Gets the value of an object given a composited position.
        /// </summary>
        /// <param name="positionX">The X position within the scene to look for an object.</param>
        /// <param name="positionY">The Y position within the scene to look for an object. The content standard coordinate system
        /// is used, independent of whether the position specifies a particular standard or whether the clip is a legacy
        /// clip without standard metadata. Position (0, 0) is defined to be in the center of the scene with positive
        /// X direction to the right edge and positive Y direction to the bottom edge.</param>
        /// <returns>The ObjectId of found object, or 0 if none was found.</returns>
        int GetObject(double positionX, double positionY);

        /// <summary>
        /// Gets whether the specified object is part of the current selection or not.
        /// If no selection is active, this method will return false.
        /// </summary>
        bool IsObjectSelected(int objectId);

        /// <summary>
        /// Gets the type of the specified object.
        /// </summary>
        TitlerObjectTypes GetObjectType(int objectId);

        /// <summary>
        /// Returns the type of selection handle the user is over.
        /// Applications should set the appearance of the cursor to match the type.
        /// </summary>
        MouseFeedbackTypes GetMouseFeedbackType(double positionX, double positionY, double width, double height);

        /// <summary>
        /// Gets input port number of first input port.
        /// Media Player has input port number 1, so Title input would begin at 2.
        /// </summary>
        int GetInputStart();

        /// <summary>
        /// Gets number of Title inputs.
        /// </summary>
        int GetInputCount();

        /// <summary>
        /// Gets selected input port number.
        /// </summary>
        int GetSelectedInputId();

        /// <summary>
        /// Creates a selection rectangle that is synchronized between the title and any
        /// interested in the selected object(s). A memento is also placed on the stack
        /// so that subsequent changes can be undone.
        /// </summary>
        void CreateSelectionRectangle(double startx, double starty, double endx, double endy);

        /// <summary>
        /// Continues a selection rectangle that is already in-progress.
        /// </summary>
        void AdjustSelectionRectangle(double startx, double starty, double endx, double endy);

        /// <summary>
        /// Destroys a selection rectangle if one is in-progress.
        /// Does NOT undo any changes that the user has made to the title values.
        /// </summary>
        void DestroySelectionRectangle();




        /// <summary>
        /// Saves the current state of the scene to a file.
        /// </summary>
        /// <param name="filePath">The absolute path to save the state to.</param>
        /// <returns>true if saving succeeded, false otherwise</returns>
        bool SaveSceneToFile(string filePath);




        /// <summary>
        /// Gets the entire XML definition of the title.
        /// This is intended to be used after cuts, copies or saves where you need the exact state
        /// of the title and not the filename that was loaded.
        /// </summary>
        string GetTitleData();




        /// <summary>
        /// Start text editing within the titler.  The selection within this view is overridden by
        /// the selection within the titler.  The first parameter (Point3Parameter) of the text
        /// object is returned to the caller as a string.
        /// </summary>
        void TextLayer_EnterTextEditMode(int ObjectId);

        /// <summary>
        /// End text editing within the titler.  The Reveal parameters are confirmed to the titler.
        /// </summary>
        void TextLayer_ExitTextEditMode();

        /// <summary>
        /// Set the text edit cursor position to the selectStart, with count letters selected.  A count of
        /// zero leaves the cursor at selectStart.
        /// </summary>
        void TextLayer_SetSelect(int selectStart, int selectCount);

        /// <summary>
        /// Select a word in the edit cursor buffer, based on the edit cursor position and the characters
        /// surrounding that position.
        /// </summary>
        void TextLayer_SelectWord();

        /// <summary>
        /// Select a line in the edit cursor buffer, based on the edit cursor position.
        /// </summary>
        void TextLayer_SelectLine();

        /// <summary>
        /// Set the Font properties of all future text characters - until the next cursor operation.
        /// </summary>
        void TextLayer_SetCurrentFont(string FontFamily,
            int FontSize,
            bool IsItalic,
            bool IsBold,
            bool IsUnderline,
            bool IsStrikeout);

        /// <summary>
        /// Inserts text at the cursor using the given font, look and kerning. The flags decide
        /// whether existing or selected text is removed first.
        /// </summary>
        void TextLayer_InsertText(string Text,
            int FontId,
            int LookId,
            int Kerning,
            bool DeleteExisting,
            bool DeleteSelected);

        /// <summary>
        /// Deletes text according to the requested delete type.
        /// </summary>
        void TextLayer_DeleteText(TextDeleteTypes DeleteType);

        /// <summary>
        /// Cursor and selection positions are letter indexes into the text of the layer being
        /// edited.
        /// </summary>
        int TextLayer_GetCurrentCursor();
        int TextLayer_GetSelectStart();
        int TextLayer_GetSelectCount();
        int TextLayer_GetLetterCount();
        /// <summary>
        /// Returns the character code at a letter index. The index must be below
        /// TextLayer_GetLetterCount().
        /// </summary>
        int TextLayer_GetLetterCode(int letterIndex);

        string TextLayer_GetText();
        /// <summary>
        /// Reads the use-name flag of the text layer identified by objectID.
        /// </summary>
        bool TextLayer_GetUseName(int objectID);
        /// <summary>
        /// Returns the font id used at a letter index.
        /// </summary>
        int TextLayer_GetFont(int LetterIndex);
        /// <summary>
        /// Selects count letters, starting at start.
        /// </summary>
        void TextLayer_SelectTextLayerText(int start, int count);

        /// <summary>
        /// Creates a text font of a given size.
        /// </summary>
        int CreateTextFont(string FontFamily,
            int FontSize,
            bool IsItalic,
            bool IsBold,
            bool IsUnderline,
            bool IsStrikeout);

        /// <summary>
        /// Calculates the font of the current selection, if that font is unique.
        /// </summary>
        IFontDetails CalculateCurrentFont();

        /// <summary>
        /// Gets the Font of the current selection, if that font is unique.
        /// Returns 0 if the current selection is not unique, or no text is selected.
        /// </summary>
        int GetCurrentFont();

        /// <summary>
        /// Gets the next larger font size available.
        /// </summary>
        int GetFontGrowSize(int CurrentSize);

        /// <summary>
        /// Gets the next smaller font size available.
        /// </summary>
        int GetFontShrinkSize(int CurrentSize);

        /// <summary>
        /// Gets the smallest possible font size for a IMG layer.
        /// </summary>
        int GetFontMinSize();

        /// <summary>
        /// Gets the largest possible font size for a IMG layer.
        /// </summary>
        int GetFontMaxSize();

        /// <summary>
        /// Determines whether the current selection includes other font families or not.
        /// Never returns true if no text is selected.
        /// </summary>
        bool DoesSelectionIncludeOtherFontFamilies();

        /// <summary>
        /// Determines whether the current selection includes other font sizes or not.
        /// Never returns true if no text is selected.
        /// </summary>
        bool DoesSelectionIncludeOtherFontSizes();

        /// <summary>
        /// Gets the text alignment of a given object.
        /// </summary>
        TextAlignTypes GetObjectTextAlignType(int ObjectId);

        /// <summary>
        /// Gets the unique text alignment of all currently selected objects.
        /// Selections including the main objects will always be calculated as leading alignment.
        /// </summary>
        TextAlignTypes CalculateTextAlignType();

        /// <summary>
        /// Gets the text flow of a given object.
        /// </summary>
        TextFlowTypes GetObjectTextFlowType(int ObjectId);

        /// <summary>
        /// Gets the unique text flow of all currently selected objects.
        /// Selections including the main objects will always be calculated as left to right text flow.
        /// </summary>
        TextFlowTypes CalculateTextFlowType();

        /// <summary>
        /// Gets the starting time of an object relative to its parent, in seconds.
        /// If the object is a Timeline object, this value will always be 0.  Otherwise, this value 
        /// should be applied to the parent (which should always be a Timeline object) to find out
        /// the time relative to the title time.
        /// </summary>
        double GetObjectTimeStart(int objectId);

        /// <summary>
        /// Gets the ending time of an object relative to its parent, in seconds.
        /// If the object is a Timeline object, this value will be the same as the 
        /// title duration and should not be modified. Otherwise, this value 
        /// should be applied to the parent (which should always be a Timeline object) to find out
        /// the time relative to the title time.
        /// </summary>
        double GetObjectTimeEnd(int objectId);

        /// <summary>
        /// Returns whether a given object has an enter motion defined for it.
        /// </summary>
        bool HasEnterMotion(int objectId);

        /// <summary>
        /// Returns whether a given object has an emphasis motion defined for it.
        /// </summary>
        bool HasEmphasisMotion(int objectId);

        /// <summary>
        /// Returns whether a given object has an exit motion defined for it.
        /// </summary>
        bool HasExitMotion(int objectId);

        /// <summary>
        /// Gets the duration of the enter motion (in seconds) defined for a given object.
        /// </summary>
        double GetEnterMotionDuration(int objectId);

        /// <summary>
        /// Gets the duration of the exit motion (in seconds) defined for a given object.
        /// </summary>
        double GetExitMotionDuration(int objectId);

        /// <summary>
        /// Gets the name of the the enter motion defined for a given object.
        /// </summary>
        string GetEnterMotionName(int objectId);

        /// <summary>
        /// Gets the name of the the emphasis motion defined for a given object.
        /// </summary>
        string GetEmphasisMotionName(int objectId);

        /// <summary>
        /// Gets the name of the the exit motion defined for a given object.
        /// </summary>
        string GetExitMotionName(int objectId);

        /// <summary>
        /// Returns a collection containing in order, all of the look details defined
        /// for a the given look.
        /// </summary>
        IList<ILookDetail> GetLookDetails(int LookId);

        /// <summary>
        /// Gets the look detail of a given detail ID.
        /// </summary>
        ILookDetail GetLookDetail(int DetailId);

        /// <summary>
        /// Gets the unique values of properties for the current selection, if those values
        /// are unique.
        /// </summary>
        int CalculateCurrentLook();

        /// <summary>
        /// Gets the look of the current selection, if that look is unqiue.
        /// Returns 0 if the current selection is not unique, no looks are applicable, or no text is selected.
        /// </summary>
        int GetCurrentLook();

        /// <summary>
        /// Determines whether the current selection accepts looks or not.
        /// Never returns true if no text is selected.
        /// </summary>
        bool DoesSelectionAcceptLooks();

        /// <summary>
        /// Determines whether a given object accepts looks or not.
        /// </summary>
        bool DoesObjectAcceptLooks(int objectId);

        /// <summary>
        /// Returns the number of details in a given look.
        /// </summary>
        int GetLookDetailCount(int LookId);

        /// <summary>
        /// Gets the detail ID at a given index.
        /// </summary>
        int GetLookDetail(int LookId, int DetailIndex);

        /// <summary>
        /// Returns whether a given look is used by an object that is not currently selected.
        /// </summary>
        bool IsLookUsedByNonSelectedObjects();

        /// <summary>
        /// Duplicates a look to a new look, with the same details.
        /// </summary>
        int DuplicateLook(int LookId);

        /// <summary>
        /// Creates a look with one detail containing the default parameters.
        /// </summary>
        int CreateDefaultLook();

        /// <summary>
        /// Applies a given look to the current selection.
        /// </summary>
        /// <param name="LookId">LookId is the look to be applied.</param>
        /// <param name="resetLookUsedByUnselected">
        /// If resetLookUsedByUnselected is false and the look was also used by unselected objects, 
        /// those objects will still use the original look. Otherwise, when resetLookUsedByUnselected 
        /// is true, unselected objects are orphaned - they will be set to use the look that was applied
        /// to the current selection.
        /// </param>
        void ApplyLookToSelected(int LookId, bool resetLookUsedByUnselected);

        /// <summary>
        /// Determines whether the current selection includes other looks or not.
        /// Never returns true if no text is selected.
        /// </summary>
        bool DoesSelectionIncludeOtherLooks();

        /// <summary>
        /// Toggles the expanded/contracted state of the UI display for a given look detail.
        /// </summary>
        void ExpandDetail(int DetailId, bool IsExpanded);




        /// <summary>
        /// Gets the type of background defined for the title.
        /// </summary>
        BackgroundType GetBackgroundType();

        /// <summary>
        /// Gets the background parameters, if the title specifies a constant color background,
        /// by accessing one of the ISolidColorBrushParameterValue or IBrushParameterValue interfaces.
        /// Returns NULL if there is no constant color background.
        /// </summary>
        ISolidColorBrushParameterValue GetBackgroundColor();

        /// <summary>
        /// Gets the background parameters, if the title specifies a gradient color background,
        /// by accessing one of the ILinearGradientBrushParameterValue or IBrushParameterValue interfaces.
        /// Returns NULL if there is no gradient color background.
        /// </summary>
        ILinearGradientBrushParameterValue GetBackgroundGradient();

        /// <summary>
        /// Gets the background parameters, if the title specifies an image background,
        /// by accessing one of the IImageParameterValue, IProfileParameterValue, or IFillParameterValue interfaces.
        /// Returns NULL if there is no image background.
        /// </summary>
        IImageParameterValue GetBackgroundImage();

        /// <summary>
        /// Gets the object ID of the background.
        /// </summary>
        int GetBackgroundID();

        /// <summary>
        /// Gets the OpacityParameter value of the background at the title's current seek position.
        /// </summary>
        double GetBackgroundOpacityValue();

        /// <summary>
        /// Gets the background's FitMode parameter, if the background is of image type.
        /// </summary>
        BackgroundFitModeTypes GetBackgroundFitModeType();

        /// <summary>
        /// Determines whether the title has a luma key applied or not.
        /// </summary>
        bool HasBackgroundLumaKeyer();

        /// <summary>
        /// Gets the background's MarkIn parameter, if the background is a video.
        /// </summary>
        double GetBackgroundVideoMarkIn();

        /// <summary>
        /// Gets a background fill video's markIn value, if that parameter exists.
        /// </summary>
        double GetFillVideoMarkIn(int DetailId);

  
        /// <summary>
        /// Gets the title background's AudioRefID parameter, if there is an audio input.
        /// If no audio input is currently defined for the title, an AudioRefID of 0 is
        /// returned as the AudioRefID.
        /// </summary>
        int GetBackgroundAudioID();

        /// <summary>
        /// Gets the audio ID of the reference that defines the background clip's audio.
        /// </summary>
        int GetBackgroundAudioSourceRefID();

        /// <summary>
        /// Gets the duration of the background clip's audio fade.
        /// </summary>
        double GetBackgroundAudioFadeDuration();

        /// <summary>
        /// Sets whether to display the scene (not background) in its Natural position or in the position
        /// set up by the user (NaturalPosition = false).
        /// NOTE: This call will not affect DFS output, which is always the pixel size of the clip in DFS mode.
        /// </summary>
        void SetRenderNaturalPosition(bool RenderNaturalPosition, bool refresh);

        /// <summary>
        /// Determines whether to is currently displaying the scene in its natural position, or in the position
        /// set up by the user (NaturalPosition = false).
        /// NOTE: This call will not affect DFS output, which is always the pixel size of the clip in DFS mode.
        /// </summary>
        bool GetRenderNaturalPosition();




        /// <summary>
        /// Enables showing safe areas to be shown as displayed to the user at the correct DFS.
        /// To determine safe area as currently displayed to the user at the specified DFS, check the
        /// 'IsSafeAreaComputedFromClip' method after setting this flag.
        /// Returns true if successful, false otherwise.
        /// </summary>
        void ShowSafeAreas(bool showSafeAreas);

        /// <summary>
        /// Queries whether safe areas are currently shown to the user.
        /// This property will be shown as false if safe areas are computed from the clip, if the user
        /// has not enabled showing them in the title.
        /// </summary>
        bool AreSafeAreasShown();




        /// <summary>
        /// ReplaceStringInTitle replaces string 'original' with string 'replacement' in all titleables of the scene.
        /// </summary>
        void ReplaceStringInTitle(string original, string replacement);




        /// <summary>
        /// Gets the title's current operating mode, IMG_IDLE if not in IMG view,
        /// IMG_SELECT or IMG_EDIT or IMG_DVD if engaged in one of the modes. 
        /// </summary>
        IMGMode GetIMGMode();

        /// <summary>
        /// Changes the state of the title's operating mode.
        /// </summary>
        void SetIMGMode(IMGMode NewMode);




        /// <summary>
        /// Determines whether the specified Layer is a DVD button or not.
        /// </summary>
        bool IsDVDButton(int objectId);

        /// <summary>
        /// Determines whether the specified Layer is a DVD object of any kind or not.
        /// </summary>
        bool IsDVDButtonMember(int objectId);

        /// <summary>
        /// Determines whether the specified Layer is an automatic (stamp) DVD object or not.
        /// </summary>
        bool IsDVDButtonAutoType(int objectId);

        /// <summary>
        /// Gets the GeometryParameter.ID parameter of the specified Layer
        /// </summary>
        int GetDVDButtonID(int objectId);

        /// <summary>
        /// Gets the GeometryParameter.RefID parameter of the specified Layer
        /// </summary>
        int GetDVDButtonRefID(int objectId);

        /// <summary>
        /// Determines whether the current selection includes an object that operates as a DVD media layer
        /// or not.  DVD media layers are those layers which specify media content for a button.
        /// </summary>
        /// <returns>whether or not a DVD media layer is selected</returns>
        bool DoesSelectionIncludeDVDMediaLayer();

        /// <summary>
        /// Determines whether a given object id is a DVD media layer or not.
        /// </summary>
        /// <param name="objectId">object ID of the object to remove from the DVD Constant - Media list</param>
        bool IsDVDButtonMedia(int objectId);

        /// <summary>
        /// Gets the number of buttons in the title.
        /// </summary>
        int GetDVDButtonCount();

        /// <summary>
        /// Gets the objectId for the button at the given index.
        /// </summary>
        /// <param name="buttonIndex">index of the button</param>
        int GetDVDButton(int buttonIndex);

        /// <summary>
        /// Gets the type of a given button.
        /// </summary>
        DVDButtonType GetDVDButtonType(int objectId);

        /// <summary>
        /// Gets the type of a given button's highlight states.
        /// </summary>
        DVDButtonHighlightType GetDVDButtonHighlightType(int objectId);

        /// <summary>
        /// Gets if the button is a 'Default' button for the entire DVD, preceded by the <Default>
        /// ID for the specified button. </Default>
        /// </summary>
        bool IsDVDButtonDefault(int objectId);

        /// <summary>
        /// Gets if the button has 'AutoPlay' specified for the end link on its backing clip,
        /// preceded by the <AutoPlay> ID for the specified button. </AutoPlay>
        /// </summary>
        bool IsDVDButtonAutoPlay(int objectId);

        /// <summary>
        /// Gets if the button has a specified THUMBNAIL status.
        /// Ifthis parameter is TRUE, the XML declaration of the title and the XML declaration 
        /// of the first/default menu element are scanned for MainStillma gebuffer use, and cached 
        /// if need be.
        /// </summary>
        bool IsDVDButtonStillThumbnail(int objectId);

        /// <summary>
        /// Gets the parameters of the specified DVD Button's normal color.
        /// </summary>
        ISolidColorBrushParameterValue GetDVDButtonNormalColor();

        /// <summary>
        /// Gets the parameters of the specified DVD Button's active color.
        /// </summary>
        ISolidColorBrushParameterValue GetDVDButtonActiveColor();

        /// <summary>
        /// Gets the parameters of the specified DVD Button's active color.
        /// </summary>
        ISolidColorBrushParameterValue GetDVDButtonSelectedColor();

        /// <summary>
        /// Service to set a DVD Button Label from a query. The Application scope sets the specified
        /// layer's label to the specified new value, preceded by the <GetButtonLabel> ID to 
        /// specify the layer this Label request answers for. Authoring modules will use the 
        /// <ButtonLabel> this one returns to them to display the Label name.
        /// </summary>
        void SetButtonLabel(int objectRefId, string newLabel);





        /// <summary>
        /// Called by the client when Titler is being destroyed to release any per-instance resources.
        /// </summary>
        void ReleaseIMGInstance();

        /// <summary>
        /// Copy the selected layers and put them in the system clipboard.
        /// </summary>
        /// <returns>Returns true if operation completed successfully.</returns>
        string CopySelectedObjects();



        /// <summary>
        /// Get the geometry parameters for an object, returned as readonly.
        /// </summary>
        IObjectGeometry GetObjectGeometry(int objectId);
    }
}
