using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Xml;
using System.Windows;
using Braveren.AppFramework;
using Braveren.AppFramework.WPF;
using Braveren.NGStudio.Api;
using Braveren.NGStudio.ElromexTools;
using Braveren.TaltaNia;
using Braveren.TaltaNia.AssetDb;

namespace Braveren.NGStudio.EditorComponents.MediaBrowser
{
    public class AssetInspectorModel : CommandEnabledModel, IAssetInspectorModel, IFeatureService
    {
        #region IModel Members

        // it can be viewed as a component's name (depending on how the container uses it).
        //
        public string Description
        {
            get { return "AssetInspectorModel"; }
        }

        // returns the bag with properties that'll be used by the the container
        // to populate the controls that present this data to the user.
        //
        public ValuePropertyBag PropertyBag
        {
            get { return _bag; }
        }

        /// <summary>
        /// Selected assets list.
        /// </summary>
        public IList<object> Assets
        {
            // Note: this property is set externally, and it triggers the updates in turn
            //
            set
            {
                // Commit any uncommitted pending entries first
                CommitPendingBagEntries();

                // Subscribers re-read FirstAsset as soon as the selection changes, even when the
                // bag rebuild below is deferred.
                _assets = value;
                OnPropertyChanged("FirstAsset");

                // Skipped entirely when the level of detail is Hidden, so the bag can still
                // reflect an earlier selection until Detail changes.
                CreatePropertyBag();

                // Edit availability depends on FirstAsset, so the command must re-query CanExecute
                // after every selection change.
                _EditItemCommand.OnCanExecuteChanged();
            }
        }

        /// <summary>
        /// First asset in the list of selected assets
        /// </summary>
        public object FirstAsset
        {
            get
            {
                if (_assets != null && _assets.Count > 0)
                {
                    return _assets[0];
                }
                return null;
            }
        }

        private Dictionary<string, bool> ExpandedState = new Dictionary<string, bool>();

        /// <summary>
        /// Level of details for model to use.
        /// </summary>
        public AssetInspectorLevelOfDetail Detail
        {
            get { return _lod; }
            set 
            { 
                if (_lod != value)
                {
                    _lod = value;
                    // The listener follows the level of detail: a Hidden inspector stops receiving
                    // database events while tracking stays on.
                    UpdateDbListener();
                    CreatePropertyBag();
                }
            }
        }

        /// <summary>
        /// DelayedInvoke's helper -has to be set by view.
        /// </summary>
        public DelayedInvoke DelayedInvoke
        {
            set 
            {
                _delayedInvoke = value;
            }
        }

        //<summary>
        // Setting this property to true makes InspectorModel listen for any changes
        // The changes may happen as a result of modifications to the database, clip files
        // or external subclip/subix files.
        // It makes sense to listen to such event only when certain extended metadata is displayed.
        // For most fields the data is static and doesn't need refreshing
        // </summary>
        public bool IsTrackingDbChanges
        {
            set
            {
                if (_isTrackingDbChanges != value)
                {                
                    _isTrackingDbChanges = value;
                    if (_isTrackingDbChanges)
                    {
                        // Unlike UpdateDbListener, this subscribes regardless of the level of
                        // detail, so a Hidden inspector still listens until Detail is set again.
                        _assetDbQuery.AssetDbChanged += OnAssetDbChanged;                    
                    }
                    else
                    {
                        _assetDbQuery.AssetDbChanged -= OnAssetDbChanged;
                    }
                }
            }
        }

        /// <summary>
        /// Function is to over write the Base Shutdown, only added the Action unregister
        /// </summary>
        /// <returns></returns>
        public override bool Shutdown()
        {
            base.Shutdown();
            // Dropping the AssetDbChanged handler keeps the query service from holding this model
            // alive and calling into it after shutdown.
            this.IsTrackingDbChanges = false;
            return true;
        }
        #endregion

        #region Non-public members

        private ValuePropertyBag _bag = new ValuePropertyBag(); // properties to be consumed by GUI

        // Cached property bags.
        private Dictionary<object, ValuePropertyBag> _objectPropBags = new Dictionary<object, ValuePropertyBag>();
        private string _stereoscopic;

        public AssetInspectorModel()
        {
            _assetDbQuery = PublicInterface.Get<IAssetDbQuery>();
            _infoProvider = PublicInterface.Get<IObjectToDisplayInfo>();
            _EditItemCommand = new ModelCommand(EditItemCommandExecute, EditItemCommandCanExecute);
            _stereoscopic = StringTranslator.GetString("__AUTO__Stereoscopic");
        }

        private void UpdateDbListener()
        {
            if (_isTrackingDbChanges == false)
            {
                return;
            }

            // Always unregister just in case
            _assetDbQuery.AssetDbChanged -= OnAssetDbChanged;

            if (_lod != AssetInspectorLevelOfDetail.Hidden)
            {
                _assetDbQuery.AssetDbChanged += OnAssetDbChanged;
            }
        }

        // Construct property bag based on selected asset(s).
        private void CreatePropertyBag()
        {
            if (_lod == AssetInspectorLevelOfDetail.Hidden)
            {
                // Ignore any changes
                return;
            }

            // NOTE: Clearing the selection and re-selecting the same object causes PropretyBag to be created while it is already there.
            // The PropertyBag was used to be cleared to work around duplicate fields appearance.
            // Since this, the duplicate fields still appear from time to time.
            // Can't find the cause, the is a workaround: always create the new one.

            DelayedInvoke dinvoke = _delayedInvoke;
            if (dinvoke != null)
            {
                // Rapid selection or detail changes within 500 ms collapse into one rebuild, and
                // only the last request runs.
                dinvoke.Trigger(TimeSpan.FromMilliseconds(500), DoCreatePropertyBag);
            }
            else
            {
                // Without a DelayedInvoke from the view, the rebuild runs immediately on the
                // calling thread.
                DoCreatePropertyBag();
            }
        }

        // Fill bag with basic metadata
        private void DoCreatePropertyBag()
        {
            ValuePropertyBag basicBag = new ValuePropertyBag();
            basicBag.CanCollapse = false;
            basicBag.IsExpanded = true;
            // Passed by ref because intersecting with further assets can replace the bag instance,
            // and _bag must receive the final one.
            FillBasicBag(ref basicBag);

            // Replacing the bag instead of clearing it avoids duplicate fields, and the
            // PropertyChanged below makes the view rebind to the new instance.
            _bag = basicBag;    // for now there is no multyassets support

            OnPropertyChanged("PropertyBag");
        }

        private void UpdatePropertyBag()
        {
            if (_lod == AssetInspectorLevelOfDetail.Hidden)
            {
                // Ignore any changes
                return;
            }

            DelayedInvoke dinvoke = _delayedInvoke;
            if (dinvoke != null)
            {
                dinvoke.Trigger(TimeSpan.FromMilliseconds(500), DoUpdatePropertyBag);
            }
            else
            {
                DoUpdatePropertyBag();
            }
        }

        private void DoUpdatePropertyBag()
        {
            if (_assets == null || _assets.Count == 0)
            {
                return;
            }

            if (_bag == null) 
            {
                // DoCreatePropertyBag assigns _bag, so the update below always has a target.
                DoCreatePropertyBag();
            }

            // Evicting the cache entry forces GetObjectInfoBag to re-read the first asset's
            // metadata instead of returning the stale bag.
            _objectPropBags.Remove(_assets[0]);
            ValuePropertyBag newbag = GetObjectInfoBag(_assets[0]);

            // Only the first asset is re-read, so with several assets selected the shown values
            // come from that asset alone.
            DoUpdatePropertyBag(newbag);
        }

        // Repursively Updates Bag values in order to see new value changes
        //
        private void DoUpdatePropertyBag(ValuePropertyBag newbag)
        {
            // For now it's single asset update - no support for multiple property bags.
            foreach (ValuePropertyBase updatedProp in newbag.ValuePropertyList)
            {
                if (updatedProp is ValuePropertyBag)
                {
                    DoUpdatePropertyBag(updatedProp as ValuePropertyBag);
                }
                else
                {
                    ValuePropertyBase prop = _bag.GetProperty<ValuePropertyBase>(updatedProp.ID);
                    // Values are copied only onto an existing property of the same type, so
                    // properties new to the fresh data are not added and the bag's layout stays
                    // fixed.
                    if (prop != null && prop.GetType() == updatedProp.GetType())
                    {
                        // See if current value should be updated
                        if (prop.ValueToText() != updatedProp.ValueToText())
                        {                            
                            // Assign runs only when the text differs, which avoids change
                            // notifications and keeps an unchanged field from being reset.
                            prop.Assign(updatedProp);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Fills given basic bag with merged clip prop bag, or keep it basic if 
        /// complex metadata is disabled (for instance).
        /// </summary>
        /// <param name="basicBag"></param>
        private void FillBasicBag(ref ValuePropertyBag basicBag)
        {
            if (_assets == null || _assets.Count == 0)
            {
                return;
            }

            // The first asset goes directly into basicBag, so with a single asset nothing is
            // intersected or cached.
            AddObjectInfoToBag(basicBag, _assets[0]);
            for (int i = 1; i < _assets.Count; i++)
            {
                ValuePropertyBag infoBag = GetObjectInfoBag(_assets[i]);
                // Each further asset can only remove properties. For example, three clips rated 3,
                // 3 and 4 lose the Rating field after the third.
                basicBag = IntersectBags(basicBag, infoBag);
            }
            // The per-asset cache lasts only for one merge, so the next rebuild reads fresh
            // metadata.
            _objectPropBags.Clear();
        }

        /// <summary>
        /// Intersects bags, returns  intersection or empty bag.
        /// </summary>
        /// <param name="bag1"></param>
        /// <param name="bag2"></param>
        /// <returns></returns>
        private ValuePropertyBag IntersectBags(ValuePropertyBag bag1, ValuePropertyBag bag2)
        {
            if (bag2 == null && bag1 == null)
            {
                return new ValuePropertyBag();
            }

            if (bag1 == null)
            {
                return (bag2);
            }

            if (bag2 == null)
            {
                return (bag1);
            }

            // Iterating backwards lets properties be removed by index without skipping the next
            // one.
            for (int i = bag1.ValuePropertyList.Count - 1; i >= 0; i--)
            {
                ValuePropertyBase p1 = bag1.ValuePropertyList[i];
                // Properties are matched by ID, which is the editor hint for editable fields or
                // header plus name for the rest.
                ValuePropertyBase p2 = bag2.GetProperty(p1.ID);

                if (p2 == null)
                {
                    bag1.RemoveProperty(p1);
                    continue;
                }

                if (p1.GetType() != p2.GetType())
                {
                    bag1.RemoveProperty(p1);
                    continue;
                }


                if (p1 is ValuePropertyBag) // couple of derived types are here...
                {
                    ValuePropertyBag resultBag = IntersectBags(p1 as ValuePropertyBag, p2 as ValuePropertyBag);
                    if (resultBag.ValuePropertyList.Count > 0)
                    {
                        // Nested bags keep their slot only if some child survives, and an emptied
                        // sub-section is dropped as a whole.
                        bag1.ValuePropertyList[i] = resultBag; 
                    }
                    else
                    {
                        bag1.RemoveAtProperty(i);
                    }
                    continue;
                }

                // Leaf properties are compared by their text form, so differing values across the
                // selection drop the field instead of showing one of them.
                if (p1.ValueToText() != p2.ValueToText()) // other types use this members...
                {
                    bag1.RemoveProperty(p1);
                    continue;
                }
            }

            return bag1;
        }

        private ValuePropertyBag GetObjectInfoBag(object asset)
        {
            ValuePropertyBag bag = null;
            // The cache key is the asset object itself, so two different objects for the same
            // record are looked up separately.
            if (!_objectPropBags.TryGetValue(asset, out bag))
            {
                bag = new ValuePropertyBag();
                AddObjectInfoToBag(bag, asset);
                _objectPropBags.Add(asset, bag);
            }
            return bag;
        }

        // Adds asset info to bag
        // this information is for one asset only, having nil info doesn't equal to error.
        //
        private void AddObjectInfoToBag(ValuePropertyBag bag, object asset)
        {
            // Only the BasicMeta level requests basic info, and every other level, including
            // AutoMeta, requests advanced info.
            string info = _infoProvider.GetDisplayInfoXml(asset,
                            (_lod == AssetInspectorLevelOfDetail.BasicMeta
                            ? DisplayInfoDetailLevel.Basic : DisplayInfoDetailLevel.Advanced));

            // HACK: use try just in case
            if (!string.IsNullOrEmpty(info))
            {
                // XML that fails to parse, or that breaks the property construction below, leaves
                // the bag with whatever was added before the failure, and the error is ignored.
                try
                {
                    XmlDocument xml = new XmlDocument();
                    xml.LoadXml(info);

                    // Properties are read from the children of the document's first node only.
                    XmlNode baseRoot = xml.FirstChild;
                    AddInfoXmlProperties(baseRoot, bag);
                }
                catch (Exception)
                {
                    // ignored.
                }
            }
        }

        // Adds all properties from type info XML
        private void AddInfoXmlProperties(XmlNode node, ValuePropertyBag bag)
        {
            string headerName = ""; // for full naming
            string TitleStr = StringTranslator.GetString("Info_Title");
            ValuePropertyBag subtypeBag = null;
            foreach (XmlNode info in node.ChildNodes)
            {
                ValuePropertyBase vp = null;
                if (info.Name == "Prop")
                {
                    string value = info.InnerText;
                    XmlAttribute unitAtrib = info.Attributes["Unit"];

                    XmlAttribute typeAtrib = info.Attributes["TypeHint"];
                    XmlAttribute editorAtrib = info.Attributes["EditHint"];
                    // A field is editable only if the XML has an EditHint and a command sequence
                    // exists to run the undoable edit.
                    bool editable = editorAtrib != null && this.CommandSequence != null;
                                                    
                    // A Prop with no Name attribute throws here, which ends parsing for this asset
                    // in the caller's catch.
                    string name = info.Attributes["Name"].InnerXml;
                                                    // Some names are shared between merged properties and they cause problems internally
                    string fullName = editable ? editorAtrib.InnerXml : headerName + name;

                    if (typeAtrib != null && typeAtrib.InnerXml == "rating")
                    {
                        // Rating is limited to 0..5, and a value that is not an integer throws
                        // here.
                        vp = new ValuePropertyInt(fullName, name, (int)0.0, (int)5.0, Int32.Parse(value));
                        vp.CustomizedControlType = "rating";
                        vp.Enabled = editable;
                    }
                    else if (typeAtrib != null && typeAtrib.InnerXml == "Tags")
                    {
                        if( !(bool)this.IsFeatureEnabled[PixieFeatureenum.DataViewClipTags.ToString()] ) {
                            continue;
                        }
                        // Empty entries from separators such as "a;;b;" are dropped before
                        // trimming, so an entry of only spaces remains as an empty tag.
                        string[] fullTagsList = value.Split(';');
                        List<string> tags = new List<string>(fullTagsList.Where((tag) => tag != ""));
                        for (int tagIndex = 0; tagIndex < tags.Count; tagIndex++)
                        {
                            tags[tagIndex] = tags[tagIndex].Trim();
                        }
                                                        
                        if (Detail == AssetInspectorLevelOfDetail.AdvancedMeta)
                        {
                            vp = new ValuePropertyMultiEntryString(fullName, name, null, tags, true, true, false, null, 0, null);
                        }
                        else    // AutoMeta
                        {
                                                            // use pop-up tag editor with right control resource.
                            vp = new ValuePropertyMultiEntryString(fullName, name, null, tags, true, true, false, "multientrystringInPopup", 3, null);
                        }

                        string newEntryText = StringTranslator.GetString("AssetInfoPanel.EnterNewTagString");
                        (vp as ValuePropertyMultiEntryString).NewEntryText = newEntryText;
                        (vp as ValuePropertyMultiEntryString).PredefinedEntries = new List<string>(_assetDbQuery.Tags);
                        vp.Enabled = editable;
                    }
                    else if (typeAtrib != null && typeAtrib.InnerXml == "EditBox")
                    {
                        // Only the title field is capped at the file name length, and 0 leaves
                        // other edit boxes without a cap.
                        int maxLength = (name == TitleStr) ? FileUtil.MaxFileNameLength : 0;
                        vp = new ValuePropertyString(fullName, name, null, value, true, editable, false, false, null, 1, 0, maxLength, null);
                    }
                    else if (typeAtrib != null && typeAtrib.InnerXml == "MultiLineEditBox")
                    {
                        if (Detail == AssetInspectorLevelOfDetail.AdvancedMeta)
                        {
                            vp = new ValuePropertyString(fullName, name, null, value, true, true, false, false, null, 3, 0, 0, null);
                        }
                        else // AutoMeta
                        {
                            // create with embedded multi line presenter
                            vp = new ValuePropertyString(fullName, name, null, value, true, true, false, false, "textInPopup", 3, 0, 0, null);
                        }
                        vp.Enabled = editable;
                    }
                    else
                    {
                        if (unitAtrib != null)
                        {
                            // Units are appended only to read-only labels, so editable values stay
                            // free of unit text.
                            value = value + " " + unitAtrib.InnerXml;
                        }
                        if( name == _stereoscopic && !(bool)this.IsFeatureEnabled[PixieFeatureenum.StereoMetadata.ToString()]) {
                            continue;
                        }
                        vp = new ValuePropertyLabel(fullName, name, "", value, true, true, false, null);
                    }

                    // With every keystroke pushed to the property and the change handler attached,
                    // an edit is written before a refresh can overwrite it.
                    if (editable) // keep user's changes from being rolled back
                    {
                        if (vp is ValuePropertyString) ((ValuePropertyString)vp).UpDateOnEveryKey = true;
                        vp.ChangeEvent += OnBagPropertyChanged;
                    }
                    // After the first Header in AdvancedMeta, all following properties go into
                    // that header's section.
                    if (subtypeBag != null)
                    {
                        subtypeBag.AddProperty(vp);
                    }
                    else
                    {
                        bag.AddProperty(vp);
                    }
                }
                else if (info.Name == "Header")
                {
                    string val = info.InnerText;
                    string expKey = "Type" + val;

                    if (Detail == AssetInspectorLevelOfDetail.AdvancedMeta)
                    {
                        subtypeBag = new ValuePropertyBag(val);
                        subtypeBag.IsExpanded = true;

                        // The expanded state is remembered per header text, so a section keeps its
                        // collapsed state across selections and rebuilds.
                        if (ExpandedState.ContainsKey(expKey))
                        {
                            subtypeBag.IsExpanded = ExpandedState[expKey];
                        }
                        else
                        {
                            subtypeBag.IsExpanded = true;
                            ExpandedState[expKey] = true;
                        }

                        subtypeBag.Enabled = true;
                        subtypeBag.CanCollapse = true;
                        subtypeBag.ChangeEvent += OnBagPropertyChanged;
                        bag.AddProperty(subtypeBag);
                    }
                    // Outside AdvancedMeta no section is created, but the header still prefixes
                    // later read-only IDs to keep names from different sections apart.
                    headerName = val;
                }
            }
        }

        private void OnBagPropertyChanged(ValuePropertyBase sender, string propertyName)
        {
            if (sender is ValuePropertyBag && propertyName == "IsExpanded")
            {
                // Collapsing or expanding a section only records the state and never starts a
                // database command.
                ExpandedState[("Type" + (sender as ValuePropertyBag).Name)] = (sender as ValuePropertyBag).IsExpanded;
                return;
            }

            
            List<DbRecord> records = new List<DbRecord>();
            // Iterating over a copy keeps the loop intact if the selection is replaced while
            // commands run.
            IEnumerable<object> innerAssets = new List<object>(_assets);            
            
            foreach(object obj in innerAssets)
            {
                IDbObject asset = obj as IDbObject;
                if (asset != null)
                {
                    records.Add(asset.Record);
                }
            }            
            
            if (records == null || records.Count == 0)
            {
                return; // nothing to change
            }
            
            // Intermediate changes during typing are skipped, and only the committed value is
            // written.
            if (sender.Changing)
            {
                return;
            }

            if (sender.ID == "Tags")
            {
                IDbObject firstasset = FirstAsset as IDbObject;

                //need to remove first
                if (firstasset == null)
                {
                    return;
                }

                // The old tags come from the first asset only, so tags that exist only on other
                // selected assets are not removed.
                List<String> oldtags = new List<string>(firstasset.Record.Tags);

                if (oldtags.Count > 0)
                {
                    IAssetDbRecordRemoveTagsCmd cmdRemove = CreateCommand<IAssetDbRecordRemoveTagsCmd>();
                    foreach (DbRecord r in records)
                    {
                        cmdRemove.Records.Add(r);
                    }
                    cmdRemove.Tags = oldtags;
                    // Tags are replaced by removing the old set and adding the new one, and each
                    // step is its own undoable command.
                    CommandSequence.Execute(cmdRemove);
                }

                IList<string> tags = (sender as ValuePropertyMultiEntryString).Value;
                if (tags.Count > 0)
                {
                    IAssetDbRecordAddTagsCmd cmd = CreateCommand<IAssetDbRecordAddTagsCmd>();
                    foreach (DbRecord r in records)
                    {
                        cmd.Records.Add(r);
                    }
                    cmd.Tags = tags;
                    CommandSequence.Execute(cmd);
                }
            }
            else if (sender.ID == "Rating")
            {
                int newRating = (sender as ValuePropertyInt).Value;                
                IAssetDbRecordSetRatingCmd cmd = CreateCommand<IAssetDbRecordSetRatingCmd>();
                cmd.Rating = newRating;

                cmd.Records.Clear();
                foreach (DbRecord r in records)
                {
                    cmd.Records.Add(r);
                }
                CommandSequence.Execute(cmd);
            }
            else if (sender.ID == "Title")
            {
                string newTitle = (sender as ValuePropertyString).Value;                
                // An empty title is not written, and the field goes back to the first record's
                // display name.
                if (String.IsNullOrEmpty(newTitle) && records[0] != null)
                {                    
                    (sender as ValuePropertyString).Value = records[0].DisplayName;
                    return;
                }

                IAssetDbRecordSetTitleCmd cmd = CreateCommand<IAssetDbRecordSetTitleCmd>();
                cmd.Title = newTitle;

                cmd.Records.Clear();
                foreach (DbRecord r in records)
                {
                    cmd.Records.Add(r);
                }
                CommandSequence.Execute(cmd);
            }
            else if (sender.ID == "Comment")
            {
                string newComment = (sender as ValuePropertyString).Value;                
                IAssetDbRecordSetCommentCmd cmd = CreateCommand<IAssetDbRecordSetCommentCmd>();
                cmd.Comment = newComment;

                cmd.Records.Clear();
                foreach (DbRecord r in records)
                {
                    cmd.Records.Add(r);
                }
                CommandSequence.Execute(cmd);
            }
        }
        
        // Commit any uncommitted entries
        //
        private void CommitPendingBagEntries(ValuePropertyBag bag)
        {
            // Keeps a pending section state change from re-entering this handler during the
            // commit.
            bag.ChangeEvent -= OnBagPropertyChanged;

            foreach (ValuePropertyBase p in bag.ValuePropertyList)
            {
                if (p is ValuePropertyBag)
                {
                    CommitPendingBagEntries(p as ValuePropertyBag);
                }
                else if (p.Changing)
                {
                    // Unregister, clear flag, and re-register
                    p.ChangeEvent -= OnBagPropertyChanged;
                    // Changing is cleared before the handler is called, which would otherwise skip
                    // the property as still being edited.
                    p.Changing = false;
                    OnBagPropertyChanged(p, "Value");
                }
            }                                 
        }
        private void CommitPendingBagEntries()
        {
            if( _assets == null ||
                _bag == null )
            {
                return;
            }

            // Pending edits apply to the selection they were made for, so this must run before
            // _assets is replaced.
            CommitPendingBagEntries(_bag);
        }
        
        // If action relates to a record being viewed in the right panel,
        // refresh the asset and update prop bag.
        // It's purpose is  to mirror the data from thumbnails in the browser inspector panel
        // When extended clip meta info is displayed   
        public void OnAssetDbChanged(object sender, AssetDbChangedEventArgs e)
        {
            if (_assets == null ||
                _assets.Count == 0)
            {
                return;
            }
            
            if (e.Action == AssetDbChangedAction.RecordChanged ||				
                e.Action == AssetDbChangedAction.RecordChanged ||
                e.Action == AssetDbChangedAction.RecordChanged ||
                e.Action == AssetDbChangedAction.RecordChanged)
			{
                IDbObject firstObj = _assets[0] as IDbObject;
                if (e.RecordIds == null || firstObj == null ||
                    e.RecordIds.Contains(firstObj.Record.Id) == false)
                {
                    return;
                }

                // Re-fetch objects from DB
                if (_assets != null && _delayedInvoke != null)
                {
                    foreach (object item in _assets)
                    {
                        IDbObject obj = item as IDbObject;
                        if (obj != null)
                        {
                            _assetDbQuery.RefreshDbObject(obj, e);
                        }
                    }
                    UpdatePropertyBag();
                }
			}
        }
        #endregion

        private IList<object> _assets; 
        private IAssetDbQuery _assetDbQuery;
        private AssetInspectorLevelOfDetail _lod;
        private IObjectToDisplayInfo _infoProvider;
        private DelayedInvoke _delayedInvoke;
        private bool _isTrackingDbChanges = false;

        #region Edit command
        /// <summary>
        /// Model command that gets triggered by WPF View
        /// </summary>
        public ModelCommand EditItemCommand
        {
            get { return _EditItemCommand; }
        }
        private ModelCommand _EditItemCommand;

        /// <summary>
        /// Command method to open the asset for edit from inspector
        /// </summary>
        /// <param name="Parameter"></param>
        private void EditItemCommandExecute(object Parameter)
        {
            if (!EditItemCommandCanExecute(Parameter)) return;

            IMediaLibraryModel mediaLibraryModelModel = this.ParentModel as IMediaLibraryModel;

            IDbObject mediaObject = (FirstAsset as IDbObject);

            mediaLibraryModelModel.TriggerBrowserItemExecute(mediaObject.Record.Id);
        }

        /// <summary>
        /// CanExecute command method just to check if the model is assigned
        /// </summary>
        /// <param name="Parameter"></param>
        /// <returns></returns>
        private bool EditItemCommandCanExecute(object Parameter)
        {
            var medialibrary = this.ParentModel as IMediaLibraryModel;
            if (medialibrary == null)
                return false;


            var obj = (FirstAsset as IDbObject);
            if (obj == null)
                return false;

            return medialibrary.IsItemEditable(obj);
        }

        #endregion

        #region IFeatureService Members
        private IPixieHelper _isFetureEnabled;
        public IPixieHelper IsFeatureEnabled
        {
            get
            {
                if(_isFetureEnabled == null) {
                    _isFetureEnabled = PublicInterface.Get<IPixieHelper>();
                }
                return _isFetureEnabled;
            }
        }
        #endregion

        private delegate ValuePropertyBase GetPropertyDelegate(object asset,
                                                                       ValuePropertyBase mergedProp,
                                                                       object param);
    }
}
