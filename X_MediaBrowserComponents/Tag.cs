using System;
using System.Collections.Generic;
using System.Linq;
using Braveren.NGStudio.EditorComponents.Util;

namespace Braveren.NGStudio.EditorComponents.MediaBrowser
{
    /// <summary>
    /// State flags of a tag in the tag editor.
    /// </summary>
    [Flags]
    public enum TagState
    {
        None = 0,
        Highlighted = 0x1
    }

    /// <summary>
    /// How many of a set of assets carry a tag: all, some or none of them.
    /// </summary>
    public enum TagMatchClass
    {
        None,
        Some,
        All
    }

    public enum TagValidationResult
    {
        Ok,
        EmptyName,
        TooLongName,
        NameAlreadyExists
    }

    public enum TagRenameOptions
    {
        /// <summary>Renames even onto an existing tag, which merges the two.</summary>
        None,
        /// <summary>Refuses the rename when another tag already has the new name.</summary>
        CheckExisting
    }

    /// <summary>
    /// One tag of a TagEditorModel. Label is the tag as the asset DB stores it; in a hierarchical
    /// editor it is also the node's path ("a/b"), so Name is its last segment and Path the path of
    /// its parent ("a", empty for a root tag). Count is the number of assets carrying the tag.
    /// </summary>
    public class Tag : TreeNode
    {
        /// <summary>
        /// The longest tag name that ValidateTagName accepts.
        /// </summary>
        public const int MaxLength = 255;

        private readonly TagEditorModel _model;
        private readonly bool _isHierarchical;
        private string _label;
        private TagState _state;
        private TagMatchClass _matchClass;
        private TagMatchClass _realMatchClass;
        private int _matchingCount;
        private int _customSortPosition;
        private bool _isEditing;
        private bool _isHoverItem;
        private bool _isDropHighlighted;
        private bool _isManagerSelected;

        /// <summary>
        /// The tree nodes TreeBuilder creates for missing parents belong to no model.
        /// </summary>
        public Tag()
        {
        }

        public Tag(TagEditorModel model, bool isHierarchical)
        {
            _model = model;
            _isHierarchical = isHierarchical;
        }

        public string Label
        {
            get { return _label; }
            set
            {
                _label = value;
                FullPath = value;
                RaisePropertyChanged("Label");
                RaisePropertyChanged("Path");
            }
        }

        /// <summary>
        /// The path of the parent tag; empty for a root tag.
        /// </summary>
        public string Path
        {
            get
            {
                string fullPath = FullPath ?? string.Empty;
                int index = fullPath.LastIndexOf(PathSeparator);
                return index < 0 ? string.Empty : fullPath.Substring(0, index);
            }
        }

        public int TaggedItemsCount
        {
            get { return Count; }
        }

        public int MatchingCount
        {
            get { return _matchingCount; }
            set { _matchingCount = value; RaisePropertyChanged("MatchingCount"); }
        }

        public TagState State
        {
            get { return _state; }
            set { _state = value; RaisePropertyChanged("State"); }
        }

        public TagMatchClass MatchClass
        {
            get { return _matchClass; }
            set { _matchClass = value; RaisePropertyChanged("MatchClass"); }
        }

        /// <summary>
        /// The match class against the assets themselves, kept while MatchClass follows a preview.
        /// </summary>
        public TagMatchClass RealMatchClass
        {
            get { return _realMatchClass; }
            set { _realMatchClass = value; RaisePropertyChanged("RealMatchClass"); }
        }

        public int CustomSortPosition
        {
            get { return _customSortPosition; }
            set { _customSortPosition = value; RaisePropertyChanged("CustomSortPosition"); }
        }

        public bool IsEditing
        {
            get { return _isEditing; }
            set { _isEditing = value; RaisePropertyChanged("IsEditing"); }
        }

        public bool IsHoverItem
        {
            get { return _isHoverItem; }
            set { _isHoverItem = value; RaisePropertyChanged("IsHoverItem"); }
        }

        public bool IsDropHighlighted
        {
            get { return _isDropHighlighted; }
            set { _isDropHighlighted = value; RaisePropertyChanged("IsDropHighlighted"); }
        }

        public bool IsManagerSelected
        {
            get { return _isManagerSelected; }
            set { _isManagerSelected = value; RaisePropertyChanged("IsManagerSelected"); }
        }

        /// <summary>
        /// Trims the name; an empty name or one longer than MaxLength is refused.
        /// </summary>
        public static TagValidationResult ValidateTagName(ref string name)
        {
            name = (name ?? string.Empty).Trim();
            if (name.Length == 0)
                return TagValidationResult.EmptyName;
            if (name.Length > MaxLength)
                return TagValidationResult.TooLongName;
            return TagValidationResult.Ok;
        }

        /// <summary>
        /// Deletes the tag (in a hierarchical editor with the tags below it) through the model's
        /// DeleteTag command.
        /// </summary>
        public void Delete()
        {
            if (_model != null && _model.DeleteTag.CanExecute(this))
                _model.DeleteTag.Execute(this);
        }

        /// <summary>
        /// Renames the tag; in a hierarchical editor the tags below it move along. With
        /// CheckExisting nothing is renamed and false returned when another tag already has the
        /// new name (ignoring case); otherwise the two tags merge.
        /// </summary>
        public bool Rename(string newName, TagRenameOptions options)
        {
            if (_model == null || string.IsNullOrEmpty(newName) || newName == Label)
                return false;

            if (options == TagRenameOptions.CheckExisting &&
                _model.Tags.Any(t => t != this && string.Compare(t.Label, newName, true) == 0))
                return false;

            if (_isHierarchical)
            {
                // The sub-tree is taken before any rename, so every old label is still known.
                foreach (string oldLabel in EnumLabels(this).ToList())
                    _model.RenameTag(oldLabel, newName + oldLabel.Substring(Label.Length));
            }
            else
            {
                _model.RenameTag(Label, newName);
            }
            return true;
        }

        private static IEnumerable<string> EnumLabels(Tag tag)
        {
            if (tag.Label != null)
                yield return tag.Label;
            foreach (Tag child in tag.Children.OfType<Tag>())
                foreach (string label in EnumLabels(child))
                    yield return label;
        }
    }
}
