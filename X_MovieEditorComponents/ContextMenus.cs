/*
 * Builds the two shared context menus for clip transitions and keyframe strips, and the command
 * model behind the keyframe menu. Each menu is created once by its Instance getter and reused.
 * Every item gets a translated header and binds its Command to a path under "Model", so the
 * commands come from the DataContext the menu has when it opens. KeyframeContextMenuModel wraps
 * each keyframe operation in a ModelCommand built from two delegates that call the implementation
 * with false and with true.
 */
using System.Windows.Controls;
using System.Windows.Data;
using Braveren.AppFramework.WPF;

namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
    /// <summary>
    /// The context menu of a clip's transition (one shared instance): its items run the
    /// transition commands of the menu view's model.
    /// </summary>
    public class ClipTransitionContextMenu : ContextMenu
    {
        /// <summary>
        /// Stays null until Instance is first read; after that every caller gets the same menu.
        /// </summary>
        private static ClipTransitionContextMenu _instance;

        /// <summary>
        /// Items appear in the order added: the five command items, then Replace, whose children
        /// come from the transition list.
        /// </summary>
        public ClipTransitionContextMenu()
        {
            AddItem(this, "MECNS.ClipTransitionMenu.Edit", "Model.EditTransitionCommand");
            AddItem(this, "MECNS.ClipTransitionMenu.Copy", "Model.CopyTransitionCommand");
            AddItem(this, "MECNS.ClipTransitionMenu.Remove", "Model.RemoveTransitionCommand");
            AddItem(this, "MECNS.ClipTransitionMenu.Ripple", "Model.RippleTransitionCommand");
            AddItem(this, "MECNS.ClipTransitionMenu.FindSource", "Model.FindSourceTransitionCommand");
            // Replace opens the transitions to choose from; the chosen one replaces the clip's.
            MenuItem replace = AddItem(this, "MECNS.ClipTransitionMenu.Replace", null);
            // Binding the list's DataContext to "Model" gives the submenu the same model whose
            // commands the other items bind to.
            var list = new TransitionMenuList();
            list.SetBinding(DataContextProperty, new Binding("Model"));
            replace.Items.Add(list);
        }

        public static ClipTransitionContextMenu Instance
        {
            get
            {
                if (_instance == null)
                    _instance = new ClipTransitionContextMenu();
                return _instance;
            }
        }

        /// <summary>
        /// A null commandPath leaves the item with no Command binding, as Replace needs, because
        /// its only job is to hold a submenu. Internal so that KeyframeContextMenu can build its
        /// items the same way.
        /// </summary>
        internal static MenuItem AddItem(ContextMenu menu, string headerKey, string commandPath)
        {
            // The header text is looked up once, when the item is built; the shared instance keeps
            // it.
            var item = new MenuItem { Header = StringTranslator.GetString(headerKey) };
            if (commandPath != null)
                item.SetBinding(MenuItem.CommandProperty, new Binding(commandPath));
            menu.Items.Add(item);
            return item;
        }
    }

    /// <summary>
    /// The context menu of a keyframe strip (one shared instance).
    /// </summary>
    public class KeyframeContextMenu : ContextMenu
    {
        /// <summary>
        /// Created on the first read of Instance and shared after that.
        /// </summary>
        private static KeyframeContextMenu _instance;

        public KeyframeContextMenu()
        {
            // Each path is resolved against the menu's DataContext, which must expose a Model
            // holding these three commands.
            ClipTransitionContextMenu.AddItem(this, "MECNS.KeyframeContextMenu.Add", "Model.AddKeyframeCommand");
            ClipTransitionContextMenu.AddItem(this, "MECNS.KeyframeContextMenu.Delete", "Model.DeleteKeyframeCommand");
            ClipTransitionContextMenu.AddItem(this, "MECNS.KeyframeContextMenu.DeleteAll", "Model.DeleteAllKeyframesCommand");
        }

        public static KeyframeContextMenu Instance
        {
            get
            {
                if (_instance == null)
                    _instance = new KeyframeContextMenu();
                return _instance;
            }
        }
    }

    /// <summary>
    /// The commands of the keyframe context menu, run on the keyframe strip that opened it.
    /// </summary>
    public class KeyframeContextMenuModel : Model, IKeyframeContextMenuModel
    {
        private readonly ModelCommand _addKeyframeCommand;
        private readonly ModelCommand _deleteKeyframeCommand;
        private readonly ModelCommand _deleteAllKeyframesCommand;

        /// <summary>
        /// Every command keeps the implementation in its delegates, so the model works on the strip
        /// that supplied the implementation.
        /// </summary>
        public KeyframeContextMenuModel(IKeyframeContextMenuImplementation implementation)
        {
            // Each delegate ignores the command parameter; the two differ only in passing false or
            // true to the same implementation method.
            _addKeyframeCommand = new ModelCommand(p => implementation.AddKeyframe(false), p => implementation.AddKeyframe(true));
            _deleteKeyframeCommand = new ModelCommand(p => implementation.DeleteKeyframe(false), p => implementation.DeleteKeyframe(true));
            _deleteAllKeyframesCommand = new ModelCommand(p => implementation.DeleteAllKeyframes(false), p => implementation.DeleteAllKeyframes(true));
        }

        public System.Windows.Input.ICommand AddKeyframeCommand { get { return _addKeyframeCommand; } }
        public System.Windows.Input.ICommand DeleteKeyframeCommand { get { return _deleteKeyframeCommand; } }
        public System.Windows.Input.ICommand DeleteAllKeyframesCommand { get { return _deleteAllKeyframesCommand; } }
    }
}
