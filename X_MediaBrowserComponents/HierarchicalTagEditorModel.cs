using System;
using System.Collections.Generic;

using Braveren.NGStudio.EditorComponents.Util;
using Braveren.TaltaNia.AssetDb;

namespace Braveren.NGStudio.EditorComponents.MediaBrowser
{
	public class HierarchicalTagEditorModel : TagEditorModel
	{
		private struct StringPair
		{
			public string Source;
			public string Dest;
		}

		private TreeBuilder<Tag> _treeBuilder = null;

		public Tag TagTree
		{
			get { return _treeBuilder.RootNode; }
		}

		public HierarchicalTagEditorModel(string sysTagClassId)
			: base(sysTagClassId)
		{
		}

		public HierarchicalTagEditorModel()
		{

		}

		/// <summary>
		/// Checks every destination path first, then runs the per-tag checks. Any clash or failed
		/// check rejects the whole batch, so nothing is renamed. A null list returns false.
		/// </summary>
		public bool QueryMoveTags(IList<Tag> sourceTags, Tag targetParentTag)
		{
			if (null == sourceTags) { return false; }
			// We need to first check if the moves are safe before trying to move a list of tags
			// because each tag may create moves children of the one before it, and the query move operation
			// destinations will be valid for the second one but not the first.
			// so we check for destinations getting stepped on, and if only if there aren't, do the query for each tag.
			var dests = new HashSet<string>();
			foreach (var tag in sourceTags)
			{
				var pathList = GetMoveTagTreeNames(tag, targetParentTag);
				foreach (StringPair p in pathList)
				{
					// Two moved subtrees that would land on the same path would overwrite each
					// other, for example two tags both named "x" moved under one parent.
					if (dests.Contains(p.Dest)) { return false; }
					dests.Add(p.Dest);
				}
			}
			foreach (var tag in sourceTags)
			{
				if (!(QueryMoveTag(tag, targetParentTag))) { return false; }
			}
			return true;
		}

		/// <summary>
		/// Ask if we can MOVE THESE TAGS to another target parent tag
		/// </summary>
		/// <param name="targetParentTag">The new parent of the tag being moved
		/// or null if the intent is to move it to the root.</param>
		/// <returns>True if we can.</returns>
		public bool QueryMoveSelectedTagsTo(Tag targetParentTag)
		{
			var sourceTags = new List<Tag>(FilterSelectionModel.SelectedItems);
			return QueryMoveTags(sourceTags, targetParentTag);
		}

		/// <summary>
		/// A null target means the root. A tag whose Path is empty is already at the root and
		/// cannot move there.
		/// </summary>
		public bool QueryMoveTag(Tag sourceTag, Tag targetTag)
		{
			if (null == targetTag)
			{
				// it means move things are root. Root is a valid location if this one isn't
				// already root.  (you can't move a root to root because that's a no-op anyway.)
				if (string.IsNullOrEmpty(sourceTag.Path)) { return false; }
			}
			else
			{
				// make a sub-tree list of nodes under tag...
				var subTree = TreeBuilder<Tag>.EnumSubTree(sourceTag);

				// ...and if the target is one of those, we shouldn't be
				// trying to move it there because that would create a circular tree
				if (subTree.Contains(targetTag)) { return false; }

				// moving to the same location is a no-op and not allowed.
				if (targetTag.Children.Contains(sourceTag)) { return false; }
			}
			return true;
		}

		/// <summary>
		/// Renames happen only after the whole batch has passed QueryMoveTags.
		/// </summary>
		public bool MoveTags(IList<Tag> sourceTags, Tag targetParentTag)
		{
			if (!QueryMoveTags(sourceTags, targetParentTag)) { return false; }
			foreach (var tag in sourceTags)
			{
				MoveTagTree(tag, targetParentTag);
			}
			return true;
		}

		/// <summary>
		/// Move a tag to a Parent
		/// </summary>
		/// <param name="sourceTag">The tag being moved.</param>
		/// <param name="targetParentTag">the target parent tag - null means move to root</param>
		/// <returns>True if the move was made.</returns>
		public bool MoveTag(Tag sourceTag, Tag targetParentTag)
		{
			if (!QueryMoveTag(sourceTag, targetParentTag)) { return false; }

			MoveTagTree(sourceTag, targetParentTag);
			return true;
		}

		public bool MoveSelectedTagsTo(Tag targetParentTag)
		{
			var sourceTags = new List<Tag>(FilterSelectionModel.SelectedItems);
			return MoveTags(sourceTags, targetParentTag);
		}

		/// <summary>
		/// move tag and all child tags to newPath.
		/// </summary>
		/// <param name="tagTree">The tag tree.  THis doesn't need to be a root tag.</param>
		/// <param name="newParent">The new parent tag. If null, the tag will be moved to root.</param>
		private void MoveTagTree(Tag tagTree, Tag newParent)
		{
			// get all the path name pair we need to move for this tree of tags.
			var namelist = GetMoveTagTreeNames(tagTree, newParent);

			// Rename the tags
			foreach (StringPair sp in namelist)
			{
				// Renames go in EnumSubTree order, and each Source path is taken before any
				// rename.
				RenameTag(sp.Source, sp.Dest);
			}
		}

		/// <summary>
		/// determines the complete list of old and new tag path names when
		/// moving a tag and all of it's children to a new place in the tree.
		/// </summary>
		/// <param name="tagTree">The root tag gettign moved</param>
		/// <param name="newParent">the new parent tag of the one we are moving</param>
		/// <returns>a list of string pairs of (source, destination).
		/// source is a path to a child of the tag being renamed, and
		/// destination is where that tag should be renamed to after the move.</returns>
		private List<StringPair> GetMoveTagTreeNames(Tag tagTree, Tag newParent)
		{
			var list = new List<StringPair>();

			var subTree = TreeBuilder<Tag>.EnumSubTree(tagTree);
			foreach (Tag t in subTree)
			{
				string newPath;

				// An empty Path means tagTree is a root tag, so the whole FullPath is kept and
				// prefixed with the new parent's path.
				if (string.IsNullOrEmpty(tagTree.Path))
				{
					// if the tree has no parents, just attach it as is
					// to the new parent. (note this can be null, which
					// means we are moving a root tag to the root tags,
					// which is a no-op.
					if (null != newParent)
					{
						newPath = newParent.FullPath + TreeNode.PathSeparator + t.FullPath;
					}
					else
					{
						newPath = t.FullPath;
					}
				}
				else if (null != newParent)
				{
					// if the tag being moved has a parent, then
					// replace the part of the path to the tag the agent is walking through
					// with part of the new parent's path before
					// setting in the part of the path afterwards.

					// e.g. tag being moved: abc/def/ghi/jkl
					// this tag: abc/def/ghi/jklmn/opq/rst
					// new parent tag: uvw
					// resulting tag: uvw/jklmn/opq/rst
					int idx = t.FullPath.IndexOf(tagTree.Path);
					// Uses the first occurrence of tagTree.Path inside FullPath. With tree "abc"
					// and t "abc/x", moving to "u" gives "u/x".
					newPath = t.FullPath.Substring(0, idx) + newParent.FullPath + t.FullPath.Substring(idx + tagTree.Path.Length);
				}
				else
				{
					// we are making the thing being moved a root tag path.
					// e.g.
					// tag being moved: abc/def/ghi/jkl/mn
					// thist tag: abc/def/ghi/jkl/mn/opq/rst
					// new path: opq/rst
					newPath = t.FullPath.Remove(0, tagTree.Path.Length + 1);
				}
				StringPair sp;
				sp.Source = t.FullPath;
				sp.Dest = newPath;
				list.Add(sp);
			}
			return list;
		}

		protected override Tag CreateTag()
		{
			return new Tag(this, true);
		}

		protected override void AddTagExec(object tagObj)
		{
			string tag = tagObj as string;

			IAssetDbAddTagPathCmd cmd = CreateCommand<IAssetDbAddTagPathCmd>();
			cmd.Tag = tag;
			cmd.SysTagClassId = SystemTagClassId;
			cmd.PathSeparator = TreeNode.PathSeparator;
			CommandSequence.Execute(cmd);
			SendAddTagExecuted(tag);
		}

		/// <summary>
		/// The tree builder is created lazily on the first update and keeps children sorted.
		/// </summary>
		protected override void UpdateTagsOverride(List<Tag> addedTags, List<Tag> removedTags)
		{
			if (null == _treeBuilder)
			{
				_treeBuilder = new TreeBuilder<Tag>();
				_treeBuilder.IsSorted = true;
			}

			base.UpdateTagsOverride(addedTags, removedTags);

			var sortedAddedTags = new List<Tag>(addedTags);
			// Added tags are sorted by label, ignoring case, before they go into the tree.
			sortedAddedTags.Sort(delegate(Tag a, Tag b) { return String.Compare(a.Label, b.Label, true); });

			foreach (Tag t in removedTags)
			{
				// FindNode returns the chain from the root to the node. The last node is detached
				// from the one before it. Tags with a chain of one or fewer entries are not
				// detached here.
				var nodes = _treeBuilder.FindNode(t.Label);
				if (null != nodes && nodes.Count > 1)
				{
					int lastIdx = nodes.Count - 1;
					nodes[lastIdx - 1].Children.Remove(nodes[lastIdx]);
				}
			}

			foreach (Tag t in sortedAddedTags)
			{
				// Labels already in the tree are skipped, so duplicate adds do nothing.
				if (null == _treeBuilder.FindNode(t.Label))
				{
					_treeBuilder.AddNodeInstance(t.Label, t);
				}
			}
		}

		protected override void DeleteTagExec(object tagObj)
		{
			var tag = tagObj as Tag;
			if (null == tag) { return; }

			var subTree = TreeBuilder<Tag>.EnumSubTree(tag);

			// IAssetDbDeleteTagsCmd take a list of path strings instead of Tag objects.
			var pathList = new List<string>(subTree.Count);
			foreach (var t in subTree) { pathList.Add(t.Label); }
			DeleteTags(pathList);
		}
		protected override void DeleteSelectedTagsExec(object param)
		{
			// A HashSet lets overlapping selections, such as a parent and its child, send each
			// path only once.
			var tagList = new HashSet<string>();
			foreach (Tag tag in FilterSelectionModel.SelectedItems)
			{
				var subTree = TreeBuilder<Tag>.EnumSubTree(tag);
				foreach (var t in subTree)
				{
					tagList.Add(t.Label);
				}
			}

			IAssetDbDeleteTagsCmd cmd = CreateCommand<IAssetDbDeleteTagsCmd>();
			cmd.Tags = new List<string>(tagList);
			cmd.SysTagClassId = SystemTagClassId;
			CommandSequence.Execute(cmd);
		}

		protected override void LoadSettings()
		{
			// tag settings persistence isn't done in braveren media manager
			// (settings here refers specifically to tag search filtering).
		}

		protected override void SaveSettings()
		{
			// no-op - see the comment in LoadSettings.
		}

		public override bool IsLibraryFilteringByTagsEnabled()
		{
			return true;
		}
	}
}
