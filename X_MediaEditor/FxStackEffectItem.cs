/*
 * View-model items for one entry in an effect stack list, exposed to bindings through
 * INotifyPropertyChanged. Each item holds the context of its effect: the source, sequence, track,
 * clip, object ID and command sequence. Activating or deleting an effect first asks the parent
 * collection for the item's position. It then tries the source's operator list and falls back to
 * the track/clip operator list. The help, unlock, delete, save-preset and expand-all commands are
 * built once in the constructor. The attached editor model's property bag drives the expand state,
 * and the image subclass reads activation from, and builds its bag out of, an array of image
 * operators.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows.Input;
using System.Xml;
using System.Windows.Forms ;

using Braveren.AppFramework;
using Braveren.AppFramework.WPF;

using Braveren.NGStudio.Api;
using Braveren.NGStudio.EditorComponents.ClipEditorComponents;
using Braveren.NGStudio.EditorComponents.Util;
using Braveren.NGStudio.ElromexTools;

using Braveren.TaltaNia;
using ICommand = System.Windows.Input.ICommand;

namespace MediaEditor
{
    /// <summary>
    /// Holds no operator state of its own beyond _bActive; activation, deletion and lock state go
    /// through EffectCollectionHandler, the parent collection or services looked up on
    /// PublicInterface.
    /// </summary>
    public class FxStackEffectItem : INotifyPropertyChanged
	{
		private FxStackEffectsCollection	_parent;
		private Braveren.TaltaNia.ISource		_src;
		private Braveren.TaltaNia.IBaseClip		_clip;
		private Braveren.TaltaNia.ITrack		_track;
		private Braveren.TaltaNia.ISequence		_sequence;
		private Braveren.AppFramework.ICommandSequence	_seq;
		private Braveren.TaltaNia.ID			_objectID;
		private Braveren.NGStudio.Api.IEffectModel		_effectEditor;

		private string			_HelpCommandParameter = null;
		private ICommand		_HelpCommand;
		private bool			_canExpand;
		private bool			_canDelete;
		private bool			_canReorder;
		protected	bool			_bActive;

		/// <summary>
		/// Stores the context and builds the commands. The help target comes from the effect
		/// manager's operator description for this id, and saving presets is allowed only when
		/// developer tools exist and are in developer mode.
		/// </summary>
		public FxStackEffectItem(FxStackEffectsCollection parent, ISource src, Braveren.TaltaNia.ISequence sequence, Braveren.TaltaNia.ITrack track,IBaseClip clip, ID objectID, Braveren.AppFramework.ICommandSequence seq, Braveren.TaltaNia.OperatorId id, Braveren.TaltaNia.EffectUsage use, SourceCategories cat, string name, bool bactive, 
			bool bCanExpand,
			bool bCanDelete,
			bool bCanReorder,
			Braveren.NGStudio.Api.IEffectModel editor)
		{
			this.EffectId = id;
			this.EffectName = name;
			this.Usage = use;
			_bActive = bactive;
			_src = src;
			_sequence = sequence;
			_track = track;
			_clip = clip;
			_seq = seq;
			_parent = parent;
			_objectID = objectID;
			Category = cat;
			_effectEditor = editor;
			_canExpand    = bCanExpand;
			_canDelete    = bCanDelete;
			_canReorder   = bCanReorder;

			// Setup the command object
			_HelpCommand = new Braveren.AppFramework.WPF.ModelCommand(this.HelpCommandExecute, null);

			// Determine if the Right-Click menu will have Help support or not
			Braveren.TaltaNia.IEffectManager effectManager = Braveren.AppFramework.PublicInterface.Get<Braveren.TaltaNia.IEffectManager>();
			// Stays null when there is no effect manager or no description, which makes HasHelp
			// false.
			_HelpCommandParameter = null;
			if (effectManager != null)
			{
				Braveren.TaltaNia.IOperatorTypeDescription description = effectManager.GetOperatorTypeDescription(id);
				if (description != null)
				{
					_HelpCommandParameter = description.ExternalHelp;
				}
			}

			this._DeleteEffectItemCommand =
				new ModelCommand(this.DeleteEffectItemCommandExec, null);

			_unlockEffectItemCommand = new ModelCommand(this.UnlockEffectItemCommandExec, null);

			Braveren.NGStudio.Api.IDeveloperTools tools = Braveren.AppFramework.PublicInterface.Get<Braveren.NGStudio.Api.IDeveloperTools>();
			// _canSave is readonly, so it is fixed for the item's lifetime; Update does not
			// recompute it or the help parameter.
			_canSave = (tools != null) && tools.Developermode;
			this._SaveEffectItemCommand = new ModelCommand(this.SaveEffectItemCommandExec, null);
			this._ExpandAllCommand = new ModelCommand(this.ExpandAllCommandExec, null);

		}

		/// <summary>
		/// Reassigns the same fields as the constructor but keeps the existing commands and help
		/// target. It raises no PropertyChanged, and it writes _effectEditor directly, so the bag's
		/// change subscription set up by the EffectEditor setter is not moved to the new editor.
		/// </summary>
		public void Update(FxStackEffectsCollection parent, ISource src, Braveren.TaltaNia.ISequence sequence, Braveren.TaltaNia.ITrack track, IBaseClip clip, ID objectID, Braveren.AppFramework.ICommandSequence seq, Braveren.TaltaNia.OperatorId id, Braveren.TaltaNia.EffectUsage use, SourceCategories cat, string name, bool bactive, 
			bool bCanExpand,
			bool bCanDelete,
			bool bCanReorder,
			Braveren.NGStudio.Api.IEffectModel editor)
		{
			this.EffectId = id;
			this.EffectName = name;
			this.Usage = use;
			_bActive = bactive;
			_src = src;
			_sequence = sequence;
			_track = track;
			_clip = clip;
			_seq = seq;
			_parent = parent;
			_objectID = objectID;
			Category = cat;
			_effectEditor = editor;
			_canExpand    = bCanExpand;
			_canDelete    = bCanDelete;
			_canReorder   = bCanReorder;
		}

		public bool HasHelp
		{
			get {return !string.IsNullOrEmpty(_HelpCommandParameter);}
		}

		public string HelpCommandParameter
		{
			get {return _HelpCommandParameter;}
		}

		public ICommand HelpCommand
		{
			get {return _HelpCommand;}
		}

		private void HelpCommandExecute(object parameter)
		{
			// Expect a string in the parameter

			string commandLine = parameter as string;
			// The parameter is read as "path;option". For "help.chm;42" with an existing help.chm,
			// the call becomes hh.exe with arguments "-mapid 42 help.chm". If the first part is
			// empty or the file does not exist, nothing starts.
			string[] commandItems = commandLine.Split(';');
			if (commandItems.Length>0 && !string.IsNullOrEmpty(commandItems[0]) && System.IO.File.Exists(commandItems[0]))
			{
				int commandOption;
				// The map-id form is used only for .chm files (compared case-insensitively) whose
				// second part parses as an int; any other second part is passed through unchanged
				// as arguments.
				if (commandItems.Length>1 && System.IO.Path.GetExtension(commandItems[0]).ToLowerInvariant() == ".chm" && int.TryParse(commandItems[1], out commandOption))
				{
					// A specific map identifier was requested
					commandItems[1] = string.Format("-mapid {0} {1}", commandOption, commandItems[0]);
					commandItems[0] = "hh.exe";
				}
				// With no second part the process gets null arguments, so the file is opened on
				// its own.
				ProcessStartInfo info = new ProcessStartInfo(commandItems[0], commandItems.Length>1 ? commandItems[1] : null);

				Process.Start(info);
			}
		}

		public bool CanExpand
		{
			get {return _canExpand;}
		}

		public bool CanDelete
		{
			get {return _canDelete;}
		}

		public bool IsLocked
		{
			get {
				// Queried fresh on every read rather than cached, which is why the unlock command
				// only needs to raise a change for IsLocked; it reads false when no effect manager
				// is registered.
				Braveren.TaltaNia.IEffectManager effectManager = Braveren.AppFramework.PublicInterface.Get<Braveren.TaltaNia.IEffectManager>();
				bool bReturn = false;
				if (effectManager != null)
				{
					bReturn = effectManager.IsLocked(EffectId);
				}
				return bReturn;
			}
		}

		public bool CanReorder
		{
			get {return _canReorder;}
		}

		public bool IsEditingEffect
		{
			get	{return (_effectEditor != null);}
			set	{
				// The setter only asks the parent to edit this item's index, or -1 to stop; the
				// getter depends solely on whether _effectEditor is set, not on the value written
				// here.
				_parent.OnEditEffect(value ? _parent.IndexOf(this) : -1);
			}
		}

		public IEffectModel EffectEditor {
			get { return _effectEditor; }
			set
			{
				if(_effectEditor != value)
				{
					// The handler is removed from the old bag before the editor is replaced, so a
					// discarded bag no longer updates this item's IsExpanded.
					if((_effectEditor != null) && (_effectEditor.TheBag != null))
					{
						_effectEditor.TheBag.ChangeEvent -= OnValuePropertyBagChanged;
					}
					_effectEditor = value;
					if ((_effectEditor != null) && (_effectEditor.TheBag != null))
					{
						_effectEditor.TheBag.ChangeEvent += OnValuePropertyBagChanged;
					}
					// These properties are all derived from _effectEditor, so each is raised for
					// bindings to requery.
					OnPropertyChanged("TheBag");
                    OnPropertyChanged("EffectEditor");
					OnPropertyChanged("IsEditingEffect");
                    OnPropertyChanged("CanExpandAll");
                    if(EffectEditor != null)
                    {
                        // The root argument true means only nested bags decide the state; see
                        // GetExpandedState.
                        this.IsExpanded = GetExpandedState(EffectEditor.TheBag, true);
                    }
				}
			}
		}

        private void OnValuePropertyBagChanged(ValuePropertyBase sender, string propertyName)
        {
            // Only changes named IsExpanded matter; other bag property changes are ignored.
            if ((propertyName == "IsExpanded") && (EffectEditor != null))
            {
                this.IsExpanded = GetExpandedState(EffectEditor.TheBag, true);
            }
		}


		public virtual ValuePropertyBag TheBag
		{
			get {
				if(_effectEditor == null)
				{
					return null;
				}
				return _effectEditor.TheBag;
			}
		}

        public SourceCategories			Category { get; protected set; }

		public ID ObjectID 
		{
			get {return _objectID;}
		}

		public virtual bool				IsActive
		{
			get {return _bActive;}
			set {
				// When the value is unchanged or there is no command sequence, nothing is applied.
				// PropertyChanged is still raised on every set, so a bound toggle snaps back to
				// the real state when the change fails.
				if(value != _bActive && _seq != null)
				{
					OperatorId id;
					int pos;
					EffectUsage Use;
					SourceCategories Cat;
					if(_parent.GetEffectIDIdx(this, out id, out pos, out Use, out Cat))
					{
						// The source's operator list is searched first, using usage and category;
						// the track/clip list is tried only when that search returns a negative
						// position.
						int nPos = EffectCollectionHandler.FindOperatorPos(_src, EffectId, pos, Use, Cat);
						if(nPos >= 0)
						{
							// _bActive changes only when the handler reports success.
							if( EffectCollectionHandler.SetEffectActive(_src, nPos, value, Use, _seq) )
								_bActive = value;
						}
						else
						{
							nPos = EffectCollectionHandler.FindOperatorPos(_track, _clip, EffectId, pos, Cat);
							if(nPos >= 0)
							{
							if( EffectCollectionHandler.SetEffectActive(_sequence, _track, _clip, nPos, value, _seq) ) 
								_bActive = value;
							}
						}
					}
				}
				OnPropertyChanged("IsActive");
			}
		}
		public void DeleteEffect()
		{
			OperatorId id;
			int pos;
			EffectUsage Use;
			SourceCategories Cat;
			// Uses the same two-step lookup as IsActive: the source list first, then the
			// track/clip list. If the parent cannot locate the item, nothing is removed.
			if(_parent.GetEffectIDIdx(this, out id, out pos, out Use, out Cat))
			{
				int nPos = EffectCollectionHandler.FindOperatorPos(_src, EffectId, pos, Use, Cat);
				if(nPos >= 0)
				{
					EffectCollectionHandler.RemoveEffect(_src, nPos, Use, _seq);
				}
				else
				{
					nPos = EffectCollectionHandler.FindOperatorPos(_track, _clip, EffectId, pos, Cat);
					if(nPos >= 0)
					{
						EffectCollectionHandler.RemoveEffect(_sequence, _track, _clip, nPos, _seq);
					}
				}
			}
		}

		public string EffectName {get; set;}
		public OperatorId EffectId {get; set;}
		public EffectUsage Usage {get; set;}

		#region INotifyPropertyChanged Members

		public event PropertyChangedEventHandler PropertyChanged;
		protected virtual void OnPropertyChanged(string propertyName)
		{
			if(PropertyChanged != null)
			{
				PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
			}
		}

		#endregion

		#region UnLockEffectItemCommand

		// .....................................................................
		private ModelCommand _unlockEffectItemCommand;
		public ICommand UnlockEffectItemCommand
		{
			get { return _unlockEffectItemCommand; }
		}

		private void UnlockEffectItemCommandExec( object Parameter )
		{
			Braveren.NGStudio.ElromexTools.IPixieHandler pixieHandler = Braveren.AppFramework.PublicInterface.Get<Braveren.NGStudio.ElromexTools.IPixieHandler>();
			if(pixieHandler != null)
			{
				// The lock is identified by the engine, operator and UI parts of the effect id;
				// IsLocked is re-announced only when the unlock succeeds.
				if (pixieHandler.UnlockCreativeElement(EffectId.Engine, EffectId.Operator, EffectId.UI))
				{
					OnPropertyChanged("IsLocked");
				}
			}
		}

		#endregion

		#region DeleteEffectItemCommand

		// .....................................................................
		private ModelCommand _DeleteEffectItemCommand;
		public ICommand DeleteEffectItemCommand
		{
			get { return _DeleteEffectItemCommand;}
		}

		private void DeleteEffectItemCommandExec( object Parameter )
		{
			DeleteEffect();
		}

		#endregion

		#region EffectItemSavePreset

		private readonly bool _canSave;
		public bool CanSave
		{
			get {return _canSave;}
		}

		// .....................................................................
		private ICommand _SaveEffectItemCommand;
		public ICommand SaveEffectItemCommand
		{
			get {return _SaveEffectItemCommand;}
		}

		private void SaveEffectItemCommandExec(object Parameter)
		{
			// Uses a Windows Forms dialog; the preset is written only if the user confirms with
			// OK.
			SaveFileDialog _fileDlg = new SaveFileDialog();
			_fileDlg.Title = "Save preset";
			_fileDlg.Filter = "Preset files (*.preset)|*.preset";

			if(_fileDlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
			{
				SavePreset(_fileDlg.FileName);
			}
		}

		private void SavePreset(string fileName)
		{
			// Presets can be saved only when the editor is the concrete EffectModel; any other
			// editor type, or a null document, writes nothing.
			EffectModel pEffect = EffectEditor as EffectModel;
			if(pEffect != null)
			{
				XmlDocument doc = pEffect.GetCurrentPropAsPreset();
				if(doc != null)
				{
					doc.Save(fileName);
				}
			}
		}

		#endregion

		#region ExpandAll/exapandcollapse command

		private bool _isExpanded;
		public bool IsExpanded
		{
			get {return _isExpanded;}
			set {if(_isExpanded != value)
				{
					_isExpanded = value;
					OnPropertyChanged("IsExpanded");
				}
			}
		}
		public bool CanExpandAll
		{
			get {return (_effectEditor != null);}
		}

		private ICommand _ExpandAllCommand;
		public ICommand ExpandAllCommand
		{
			get {return _ExpandAllCommand;}
		}

		private void ExpandAllCommandExec(object Parameter)
		{
			// Editing is requested from the parent first, then the expand state of the current
			// editor's bags is flipped relative to IsExpanded.
			IsEditingEffect = true ;
			if(EffectEditor != null)
			{
				SetExpandedState(EffectEditor.TheBag, !IsExpanded);
			}
		}

		// Note lite version of bag state save and restore as we only ever need to
		// expand and collapse the IsExpanded state of the bag
		private bool GetExpandedState(ValuePropertyBag bag, bool onlyChildren)
		{
			if(bag == null)
			{
				return false ;
			}
			// With onlyChildren true (the root call), the root bag's own flag is ignored. The
			// result is true only if every nested bag is expanded, with
			// ExtendedParameterValuePropertyBase bags skipped. For example, a root with two child
			// bags, one of them collapsed, yields false. A root with no child bags yields true,
			// and a null bag yields false.
			bool result = onlyChildren || bag.IsExpanded;

			foreach(ValuePropertyBase prop in bag.ValuePropertyList)
			{
				if((prop as ValuePropertyBag != null) && (!(prop is ExtendedParameterValuePropertyBase)))
				{
					// always recurse all child bags
					result &= GetExpandedState(prop as ValuePropertyBag, false);
				}
			}
			return result;
		}
		/// <summary>
		/// Writes the state to the root and to every nested bag, skipping
		/// ExtendedParameterValuePropertyBase bags, which mirrors the set that GetExpandedState
		/// reads.
		/// </summary>
		private void SetExpandedState(ValuePropertyBag bag, bool state)
		{
			if(bag == null)
			{
				return;
			}
			// always apply the state to the bag
			bag.IsExpanded = state;

			foreach(ValuePropertyBase prop in bag.ValuePropertyList)
			{
				if((prop as ValuePropertyBag != null) && (!(prop is ExtendedParameterValuePropertyBase)))
				{
					// always recurse all child bags
					SetExpandedState(prop as ValuePropertyBag, state);
				}
			}
		}
		#endregion

        public virtual bool FeatureMatrixEffectActivate
        {
            get
            {
                IPixieHandler pixie = Braveren.AppFramework.PublicInterface.Get<IPixieHandler>();
                // Treated as enabled when no pixie handler is registered.
                return ((pixie == null) || (pixie.IsFeatureEnabled(PixieFeatureenum.PIXIE_FEATURE_ENABLE_EFFECT_MATRIX)));
            }
        }
     }

	/// <summary>
	/// Image-operator variant: it passes null sequence, track and clip to the base class, uses
	/// Effect usage and Video category, and starts active, expandable, not deletable and not
	/// reorderable.
	/// </summary>
	public class FxStackEffectImgItem : FxStackEffectItem
	{
		private Braveren.NGStudio.EditorComponents.ClipEditorComponents.IImageOperator[] _iOPs;
		private Braveren.AppFramework.ValuePropertyBag _TheBag;

		public FxStackEffectImgItem(FxStackEffectsCollection FxCorrections, ISource Source, Braveren.TaltaNia.ID ObjectId, Braveren.AppFramework.ICommandSequence CommandSequence, OperatorId OperatorID, 
			Braveren.NGStudio.EditorComponents.ClipEditorComponents.IImageOperator[] iOPs, Braveren.NGStudio.Api.IEffectModel editor, string name)
			:base(FxCorrections, Source, null, null, null, ObjectId, CommandSequence, OperatorID, EffectUsage.Effect, SourceCategories.Video, name, true,
				true,
				false,
				false,
				editor)
		{
			_iOPs = iOPs;
			_TheBag = null;
			if(_iOPs != null)
			{
				// Counts the operators that expose parameters. With exactly one, its own bag is
				// reused. With more than one, a new bag holds each exposed bag; for example, three
				// operators of which two expose parameters give a new bag with two children. With
				// none, _TheBag stays null and TheBag falls back to the editor's bag.
				int nCount = 0;
				foreach(Braveren.NGStudio.EditorComponents.ClipEditorComponents.IImageOperator iOP in _iOPs)
				{
					if(iOP is Braveren.NGStudio.EditorComponents.ClipEditorComponents.IImageOperatorParameters)
					{
						nCount++;
					}
				}
				if(nCount == 1)
				{
					// if the composite is a single operator and the effect API exposes parameters then use 
					// the same bag
					foreach(Braveren.NGStudio.EditorComponents.ClipEditorComponents.IImageOperator iOP in _iOPs)
					{
						if(iOP is Braveren.NGStudio.EditorComponents.ClipEditorComponents.IImageOperatorParameters)
						{
							_TheBag = (iOP as Braveren.NGStudio.EditorComponents.ClipEditorComponents.IImageOperatorParameters).Parameters;
						}
					}
				}
				else if(nCount > 1)
				{
					// if the composite is made of more than 1 operator and any of them exposes parameters then
					// create a new bag and add the effect the effect api exposed parameters of the operator
					// into it.
					_TheBag = new ValuePropertyBag();
					foreach(Braveren.NGStudio.EditorComponents.ClipEditorComponents.IImageOperator iOP in _iOPs)
					{
						if(iOP is Braveren.NGStudio.EditorComponents.ClipEditorComponents.IImageOperatorParameters)
						{
							_TheBag.Add((iOP as Braveren.NGStudio.EditorComponents.ClipEditorComponents.IImageOperatorParameters).Parameters);
						}
					}
				}
			}
		}

		public override bool IsActive {
			get {
				// Reads activation only from the first operator's IsUserDisabled flag; a null
				// array reads as inactive.
				if(_iOPs == null)
				{
					return false;
				}
				return !_iOPs[0].IsUserDisabled;
			}
			set {
				// The setter compares against _bActive rather than the getter's value, and only
				// the first operator is enabled or disabled.
				if(value != _bActive)
				{
					_bActive = value;
					if(_iOPs != null)
					{
						_iOPs[0].IsUserDisabled = !_bActive;
					}
					OnPropertyChanged("IsActive");
				}
			}
		}

		/// <summary>
		/// Prefers the bag built from the operators and falls back to the editor model's bag.
		/// </summary>
		public override ValuePropertyBag TheBag {
			get {
				if(_TheBag != null)
				{
					return _TheBag;
				}
				return base.TheBag;
			}
		}
	}
}
