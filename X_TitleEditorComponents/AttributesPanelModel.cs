/*
 * Provides a font-list entry that shows a font family's name in its own face, and an attributes
 * panel model that owns the font, look, background, stereoscopic and menu button sub-models. The
 * list entry records which bold/normal weights and italic/normal styles the family's typefaces
 * offer, and sorts case-insensitively by display name. The panel creates and removes sub-models as
 * expanders toggle and as menu mode switches on or off. It passes its Document and Adapter down to
 * whichever sub-models exist. Menu mode is cached so that a look model created later starts in the
 * current mode.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;

using Braveren.AppFramework;
using Braveren.AppFramework.WPF;
using Braveren.NGStudio.Api;
using Braveren.NGStudio.ElromexTools;
using Braveren.TaltaNia;
using Braveren.TaltaNia.Commands;

namespace Braveren.NGStudio.EditorComponents.TitleEditorComponents
{
	/// <summary>
	/// Sorts by display name, so a list of these items orders alphabetically regardless of case.
	/// </summary>
	class FontFamilyListItem : TextBlock, IComparable
	{
		String _displayName;
		bool _hasBold;
		bool _hasNormalFontWeight;
		bool _hasItalic;
		bool _hasNormalFontStyle;

		/// <summary>
		/// Throws NotSupportedException for families whose Source contains "ExtraGlyphlets", so
		/// callers building the list must catch it and skip that family. A non-empty win32FontName
		/// wins over the WPF localized family name.
		/// </summary>
		public FontFamilyListItem(FontFamily fontFamily, String win32FontName, double FontDisplaySize)
		{
			if (fontFamily.Source.ToString().Contains("ExtraGlyphlets"))
				throw new NotSupportedException("Font Family not Supported: " + fontFamily.ToString());

			if (win32FontName != null && win32FontName.Length > 0)
			{ 
				_displayName = win32FontName;
			}
			else
			{				
				_displayName = GetDisplayName(fontFamily);
				Braveren.AppFramework.ResDebug.wPrintf(RD.User, RD.Info, "TitleEditorComponents:FontFamilyListItem(): *** Default to WPF Font Name: " + _displayName + "\n");
			}

			FontFamily = fontFamily;
			FontSize = FontDisplaySize;
			Text = _displayName;

			// extract attributes from TypeFace collection
			ICollection<Typeface> typeFaces = fontFamily.GetTypefaces();

			// Symbol fonts are not displayed properly in the font list. We force the display using the SystemFont FontFamily.
			if (IsSymbolFont(typeFaces))
			{
				// The range spans the display name assigned above.
				TextRange range = new TextRange(ContentStart, ContentEnd);
				// Replacing the face across the whole text keeps the name readable, while
				// FontFamily itself stays the symbol family the item represents.
				range.ApplyPropertyValue(TextBlock.FontFamilyProperty, SystemFonts.MessageFontFamily);
			}

			// Only Bold and Normal weights and Italic and Normal styles set flags, so a family
			// with only SemiBold faces reports none of them. Example: Regular, Bold, Italic faces
			// set normal weight and style, then bold, then italic, and the loop breaks after the
			// third.
			foreach (Typeface typeFace in typeFaces)
			{
				if (typeFace.Weight == FontWeights.Bold)
					_hasBold = true;
				else if (typeFace.Weight == FontWeights.Normal)
					_hasNormalFontWeight = true;

				if (typeFace.Style == FontStyles.Italic)
					_hasItalic = true;
				else if (typeFace.Style == FontStyles.Normal)
					_hasNormalFontStyle = true;

				if (_hasBold && _hasItalic && _hasNormalFontWeight && _hasNormalFontStyle) break;
			}
		}

		public override string ToString()
		{
			return _displayName;
		}

		public bool HasBoldFontWeight
		{
			get { return _hasBold; }
		}

		public bool HasNormalFontWeight
		{
			get { return _hasNormalFontWeight; }
		}

		public bool HasItalicFontStyle
		{
			get { return _hasItalic; }
		}

		public bool HasNormalFontStyle
		{
			get { return _hasNormalFontStyle; }
		}

		/// <summary>
		/// The argument's ToString is compared, so for another item this compares the two display
		/// names under the current culture.
		/// </summary>
		int IComparable.CompareTo(object obj)
		{
			return String.Compare(_displayName, obj.ToString(), true, System.Globalization.CultureInfo.CurrentCulture);
		}


		/// <summary>
		/// Decides from the first typeface that yields a GlyphTypeface and returns its Symbol flag.
		/// An exception from any typeface reached gives false at once without trying the rest. An
		/// empty collection, or one where none resolves, also gives false.
		/// </summary>
		internal static bool IsSymbolFont(ICollection<Typeface> typeFaces)
		{
			foreach (Typeface tf in typeFaces)
			{
				GlyphTypeface gtf;

				try
				{
					if (tf.TryGetGlyphTypeface(out gtf))
						return gtf.Symbol;
				}
				catch
				{
					return false;
				}
			}

			return false;
		}

		internal static string GetDisplayName(FontFamily family)
		{
			return NameDictionaryHelper.GetDisplayName(family.FamilyNames);
		}

		internal static string GetDisplayName(IDictionary<System.Globalization.CultureInfo, string> nameDictionary)
		{
			return NameDictionaryHelper.GetDisplayName(nameDictionary);
		}
	}

	/// <summary>
	/// Every sub-model added here is registered with AddNestedModel, so nested-model handling such
	/// as UpdateModeOnNestedModels reaches it, and each removal pairs with RemoveNestedModel.
	/// </summary>
	public class AttributesPanelModel : BaseTitleEditorModel, IAttributesPanelModel
	{
		bool _isFontExpanded;
		bool _isMenuButtonExpanded;
		bool _isLookExpanded;
		bool _isBackgroundExpanded;
		bool _isStereoscopicExpanded;
		Visibility _stereoscopicExpanderVisibility;
		IStereoscopicAttributesModel _stereoscopicModel;

		public bool IsFontExpanded
		{
			get { return _isFontExpanded; }
			set
			{
				_isFontExpanded = value;
				OnPropertyChanged("IsFontExpanded");
			}
		}

		public bool IsMenuButtonExpanded
		{
			get { return _isMenuButtonExpanded; }
			set
			{
				_isMenuButtonExpanded = value;
				OnPropertyChanged("IsMenuButtonExpanded");
				OnPropertyChanged("MenuButtonVisibility");
			}
		}

		/// <summary>
		/// Turning Look on creates the look model only if absent, seeding it with the cached menu
		/// mode, Document and Adapter. Turning it off clears the model's Adapter before removing it
		/// and dropping the reference.
		/// </summary>
		public bool IsLookExpanded
		{
			get { return _isLookExpanded; }
			set
			{
				_isLookExpanded = value;
				OnPropertyChanged("IsLookExpanded");

				if (value)
				{
					if (LookAttributesModel == null)
					{
						LookAttributesModel = new LookAttributesModel();
						AddNestedModel(LookAttributesModel);
						LookAttributesModel.IsMenuMode = _isMenuMode;
						LookAttributesModel.Document = Document;
						LookAttributesModel.Adapter = Adapter;
					}
				}
				else if (LookAttributesModel != null)
				{
					LookAttributesModel.Adapter = null;
					RemoveNestedModel(LookAttributesModel);
					LookAttributesModel = null;
				}
			}
		}

		public bool IsBackgroundExpanded
		{
			get { return _isBackgroundExpanded; }
			set
			{
				_isBackgroundExpanded = value;
				OnPropertyChanged("IsBackgroundExpanded");
			}
		}

		public bool IsStereoscopicExpanded
		{
			get { return _isStereoscopicExpanded; }
			set
			{
				_isStereoscopicExpanded = value;
				OnPropertyChanged("IsStereoscopicExpanded");
			}
		}

		public Visibility StereoscopicExpanderVisibility
		{
			get { return _stereoscopicExpanderVisibility; }
		}

		public IStereoscopicAttributesModel StereoscopicAttributesModel
		{
			get { return _stereoscopicModel; }
			set
			{
				_stereoscopicModel = value;
				OnPropertyChanged("StereoscopicAttributesModel");
			}
		}

		/// <summary>
		/// Tracks whether MenuButtonModel exists, not IsMenuButtonExpanded; the
		/// IsMenuButtonExpanded setter raises this notification so bindings re-read it.
		/// </summary>
		public Visibility MenuButtonVisibility
		{
			get
			{
				if (MenuButtonModel == null)
					return Visibility.Collapsed;
				else
					return Visibility.Visible;
			}
		}

		IMenuButtonAttributesModel _menuButtonModel;
		public IMenuButtonAttributesModel MenuButtonModel
		{
			get { return _menuButtonModel; }
			private set
			{
				_menuButtonModel = value;
				OnPropertyChanged("MenuButtonModel");
			}
		}

		IFontAttributesModel _fontModel;
		public IFontAttributesModel FontModel
		{
			get
			{
				return _fontModel;
			}
			private set
			{
				_fontModel = value;
				OnPropertyChanged("FontModel");
			}
		}

		ILookAttributesModel _lookModel;
		public ILookAttributesModel LookAttributesModel
		{
			get
			{
				return _lookModel;
			}
			private set
			{
				_lookModel = value;
				OnPropertyChanged("LookAttributesModel");
			}
		}

		IBackgroundAttributesModel _backgroundModel;
		public IBackgroundAttributesModel BackgroundAttributesModel
		{
			get
			{
				return _backgroundModel;
			}
			set
			{
				_backgroundModel = value;
				OnPropertyChanged("BackgroundAttributesModel");
			}
		}

		/// <summary>
		/// Kept because the look model may be created after the mode changed, and must start with
		/// the current value.
		/// </summary>
		bool _isMenuMode;
		protected override void OnMenuModeChanged(bool isMenuMode)
		{
			base.OnMenuModeChanged(isMenuMode);
			_isMenuMode = isMenuMode;
			// Entering menu mode collapses Font and Look, which also discards the look model, and
			// expands Background. The menu button model is assigned before IsMenuButtonExpanded,
			// so that the visibility notification reads Visible.
			if (isMenuMode)
			{
				IsFontExpanded = false;
				IsLookExpanded = false;
				IsBackgroundExpanded = true;
				if (MenuButtonModel == null)
				{
					MenuButtonModel = new MenuButtonAttributesModel();
					AddNestedModel(MenuButtonModel);
					MenuButtonModel.Adapter = Adapter;
					MenuButtonModel.Document = Document;
					IsMenuButtonExpanded = true;
				}
				}
			else
			{
				// On leaving menu mode the model is nulled before IsMenuButtonExpanded is set
				// false, so MenuButtonVisibility reports Collapsed. Look is not re-expanded here.
				if (MenuButtonModel != null)
				{
					RemoveNestedModel(MenuButtonModel);
					MenuButtonModel = null;

					IsMenuButtonExpanded = false;
				}
			}

			// Runs after the menu button model is added, so the new sub-model also receives the
			// mode.
			UpdateModeOnNestedModels(isMenuMode);
		}
		private void UpdateModeOnNestedModels(bool isMenuMode)
		{
			if (HasNestedModels)
			{ 
				IBaseTitleEditorModel titleModel;
				// Only nested models implementing IBaseTitleEditorModel receive the mode; others
				// are skipped.
				foreach(IModel nestedModel in NestedModels)
				{
					if(nestedModel is IBaseTitleEditorModel)
					{ 
						titleModel = nestedModel as IBaseTitleEditorModel;
						titleModel.IsMenuMode = isMenuMode;
					}
				}
			}
		}

		public AttributesPanelModel()
		{
			IsFontExpanded = true;
			FontModel = new FontAttributesModel();
			AddNestedModel(FontModel);

			// Setting this true runs the Look setter, so the look model exists from construction,
			// with menu mode still false.
			IsLookExpanded = true;
			IsBackgroundExpanded = false;
			// The background model exists only when this feature flag is on, which is why every
			// later use checks it for null.
			if (IsFeatureEnabled[PixieFeatureenum.titlersectionboxx.ToString()])
			{
				this.BackgroundAttributesModel = new BackgroundAttributesModel();
				AddNestedModel(this.BackgroundAttributesModel);
			}

			IsStereoscopicExpanded = false;

			StereoscopicAttributesModel = new StereoscopicAttributesModel();
			AddNestedModel(StereoscopicAttributesModel);

			// Computed once here, so a feature flag change after construction does not alter the
			// stereoscopic expander.
			_stereoscopicExpanderVisibility =
				(!IsFeatureEnabled[PixieFeatureenum.idve_ui_gettingbetterstereoemulation.ToString()]) ?
				Visibility.Collapsed : Visibility.Visible;

			OnPropertyChanged("StereoscopicExpanderVisibility");
		}

		public override string Description
		{
			get { return "Attributes Panel Model"; }
		}

		public override bool Shutdown()
		{
			base.Shutdown();
			MemDebug.ShouldCollect(this, "TitleEditorModel", typeof(AttributesPanelModel).Name + " Model");
			return true;
		}
		/// <summary>
		/// Resets whichever sub-models currently exist; the panel's own expander flags are left as
		/// they are.
		/// </summary>
		public override void ResetModel()
		{
			if (FontModel != null)
				FontModel.ResetModel();
			
			if (LookAttributesModel != null)
				LookAttributesModel.ResetModel();

			if (MenuButtonModel != null)
				MenuButtonModel.ResetModel();

			if (BackgroundAttributesModel != null)
				BackgroundAttributesModel.ResetModel();

			if (StereoscopicAttributesModel != null)
				StereoscopicAttributesModel.ResetModel();
		}

		public override void InitializeModel()
		{
		}

		public override void OnDocumentSet()
		{
			IDocumentManager docMgr = PublicInterface.Get<IDocumentManager>();

			// With no Document, sub-models keep whatever document they already had.
			if (Document == null)
				return;
			// Each sub-model gets the document fetched from the document manager by this
			// Document's id, not the Document reference itself.
			if (LookAttributesModel != null)
				LookAttributesModel.Document = docMgr.GetDocument(Document.DocumentId);


			if (FontModel != null)
				FontModel.Document = docMgr.GetDocument(Document.DocumentId);

			if (BackgroundAttributesModel != null)
				BackgroundAttributesModel.Document = docMgr.GetDocument(Document.DocumentId);

			if (StereoscopicAttributesModel != null)
				StereoscopicAttributesModel.Document = docMgr.GetDocument(Document.DocumentId);

			if (MenuButtonModel != null)
				MenuButtonModel.Document = docMgr.GetDocument(Document.DocumentId);
		}

		protected override void ForceDocumentUpdate()
		{

		}

		public override void OnAdapterSet()
		{
			base.OnAdapterSet();
			if (FontModel != null)
				FontModel.Adapter = Adapter;

			if (LookAttributesModel != null)
				LookAttributesModel.Adapter = Adapter;

			if (BackgroundAttributesModel != null)
				BackgroundAttributesModel.Adapter = Adapter;

			if (MenuButtonModel != null)
				MenuButtonModel.Adapter = Adapter;

			if (StereoscopicAttributesModel != null)
				StereoscopicAttributesModel.Adapter = Adapter;
		}
	}
}
