using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Linq;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Threading;
using Braveren.AppFramework;
using Braveren.AppFramework.WPF;
using Braveren.TaltaNia.AssetDb;

namespace Braveren.NGStudio.EditorComponents.MediaBrowser
{
    public partial class TagAutoCompleteEditBox : UserControl
    {
        public event RoutedEventHandler TextAccepted
        {
            add { AddHandler(TextAcceptedEvent, value); }
            remove { RemoveHandler(TextAcceptedEvent, value); }
        }
        public static readonly RoutedEvent TextAcceptedEvent =
            EventManager.RegisterRoutedEvent("TextAccepted", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(TagAutoCompleteEditBox));

        public event RoutedEventHandler TextRejected
        {
            add { AddHandler(TextRejectedEvent, value); }
            remove { RemoveHandler(TextRejectedEvent, value); }
        }
        public static readonly RoutedEvent TextRejectedEvent =
            EventManager.RegisterRoutedEvent("TextRejected", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(TagAutoCompleteEditBox));

        public double MaxDropDownHeight
        {
            get { return this.editBox.MaxDropDownHeight; }
            set { this.editBox.MaxDropDownHeight = value; }
        }

        public bool IsDropDownOpen { get { return this.editBox.IsDropDownOpen; } }

        public string Text
        {
            get { return this.editBox.Text; }
            set { this.editBox.Text = value; }
        }

        /// <summary>
        /// When set, it is put in front of Text to build TagPath; for example, prefix "Test/" and
        /// text "Foo" give "Test/Foo".
        /// </summary>
        public string TagPrefix { get; set; }

        public string TagPath
        {
            get
            {
                if (!string.IsNullOrEmpty(this.TagPrefix))
                    return this.TagPrefix + this.Text;
                return this.Text;
                
            }

        }
        #region private members

        IAssetDbQuery _assetDbQuery;
        
        #endregion private members

        public TagAutoCompleteEditBox()
        {
            InitializeComponent();

            // Obtain the old school interface so that we can query for tags
            _assetDbQuery = PublicInterface.Get<IAssetDbQuery>();
        }

        /// <summary>
        /// The focus call is delayed by 100 ms on a worker thread and then run back on the UI
        /// thread, so the visual tree has time to be built first. Clearing happens at once on the
        /// calling thread.
        /// </summary>
        public void FocusInEditor(bool isClearAndBlink)
        {
            if (isClearAndBlink)
                this.editBox.Clear();
            
            ThreadPool.QueueUserWorkItem(delegate(object ignored)
            {
                // wait for the ui tree visual creation is done
                Thread.Sleep(100);

                editBox.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(delegate()
                {
                    this.editBox.Focus();
                    if (isClearAndBlink)
                        this.editBox.RaiseStartBlinking();
                }));
                    
            });
        }
        #region event handlers

        /// <summary>
        /// The AssetDbChanged subscription is tied to Loaded and Unloaded, so an unloaded control
        /// stops receiving database events.
        /// </summary>
        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            if (_assetDbQuery != null)
            {
                _assetDbQuery.AssetDbChanged += OnAssetDbChanged;
            }
        }

        private void OnUnloaded(object sender, RoutedEventArgs e)
        {
            if (_assetDbQuery != null)
            {
                _assetDbQuery.AssetDbChanged -= OnAssetDbChanged;
            }
        }

        /// <summary>
        /// Only tag additions, removals and renames reload the suggestions. The reload is
        /// marshalled through the dispatcher, so the handler may be called off the UI thread.
        /// </summary>
        private void OnAssetDbChanged(object sender, AssetDbChangedEventArgs e)
        {
            if ((e.Action == AssetDbChangedAction.TagAdded) ||
                (e.Action == AssetDbChangedAction.TagDeleted) ||
                (e.Action == AssetDbChangedAction.TagRenamed)
                )
            {
                // refresh tag lib... load new stuff
                this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(ReadTagList));
            }
        }

        private void OnGotFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            ReadTagList();
        }

        /// <summary>
        /// Does nothing unless DataContext is a TagEditorModel and _assetDbQuery is non-null. Nested tags
        /// are split into their parts for suggestions, so "Test/Foo" gives "Test" and "Foo".
        /// Duplicates are kept, and the list is sorted.
        /// </summary>
        private void ReadTagList()
        {
            var editorModel = this.DataContext as TagEditorModel; 
            if (editorModel == null || _assetDbQuery == null)
                return;
            List<string> tags;
            if (string.IsNullOrEmpty(editorModel.SystemTagClassId))
            {
                tags = new List<string>(_assetDbQuery.Tags);
            }
            else
            {
                // for system tags, search only in the current subclass
                tags = new List<string>(_assetDbQuery.GetSystemTags(editorModel.SystemTagClassId));
            }

            var availableTags = new List<string>();
            foreach (var tag in tags)
            {
                // only select subelements for suggestion, eg. 'Test/Foo' -> 'Foo'
                if (tag.Contains('/'))
                {
                    var subs = tag.Split('/');
                    availableTags.AddRange(subs);
                }
                else
                {
                    availableTags.Add(tag);
                }
            }

            availableTags.Sort();
            this.editBox.AvailableItems = availableTags;
        }

        private void OnTextAccepted(object sender, RoutedEventArgs e)
        {
            AcceptEnteredText();
            e.Handled = true;
        }

        /// <summary>
        /// Validates the full TagPath. On failure it shows the reason in the popup and raises
        /// nothing. On success it raises TextAccepted and then clears the box. Handlers read Text
        /// while the event is raised, so the clear must come after it.
        /// </summary>
        public void AcceptEnteredText()
        {
            var editorModel = this.DataContext as TagEditorModel;
            if (editorModel == null)
                return; // nothing to do.

            var text = TagPath;

            // validate
            var result = Validate(ref text);
            if (result != TagValidationResult.Ok)
            {
                if (result == TagValidationResult.NameAlreadyExists)
                    this.msg.Text = StringTranslator.GetString("TagNameWindow.nameAlreadyExistsString");
                else if (result == TagValidationResult.EmptyName)
                    this.msg.Text = StringTranslator.GetString("TagNameWindow.emptyNameString");
                else if (result == TagValidationResult.TooLongName)
                    this.msg.Text = StringTranslator.GetString("TagNameWindow.tooLongNameString");
                else // default
                    this.msg.Text = StringTranslator.GetString("TagNameWindow.invalidNameString");

                this.msgPopup.IsOpen = true;
                return;
            }

            // Notify the control is not empty. Now the OK button can be pressed.
            var eventArgs = new RoutedEventArgs(TextAcceptedEvent);
            this.RaiseEvent(eventArgs);
            this.editBox.Clear();
        }

        /// <summary>
        /// Clears the text first, then bubbles TextRejected so parents stop adding tags.
        /// </summary>
        private void OnTextRejected(object sender, RoutedEventArgs e)
        {
            this.editBox.Clear();

            // send delete event, to stop adding tags
            var eventArgs = new RoutedEventArgs(TextRejectedEvent);
            this.RaiseEvent(eventArgs);

            e.Handled = true;
        }

        /// <summary>
        /// Checks the name's format, then looks for an existing tag in the same scope with a
        /// case-insensitive match. For example, "foo" matches an existing "Foo". If no query
        /// interface can be obtained, the name is accepted without the duplicate check.
        /// </summary>
        private TagValidationResult Validate(ref string text)
        {
            // Do quick assessment of Tag text
            // Additional work will be applied by Tag set.
            var result = Braveren.NGStudio.EditorComponents.MediaBrowser.Tag.ValidateTagName(ref text);
            if (result != TagValidationResult.Ok)
                return result;

            var editorModel = this.DataContext as TagEditorModel;
            var activeFilterModel = editorModel.FilterSelectionModel;
            var newTag = text;
            if ( _assetDbQuery == null)
            {
                _assetDbQuery = PublicInterface.Get<IAssetDbQuery>();
                if (_assetDbQuery == null)
                    return TagValidationResult.Ok; // we might not have Pics db for being able to lookup tags
            }

            List<string> tags;
            if (string.IsNullOrEmpty(editorModel.SystemTagClassId))
            {
                tags = new List<string>(_assetDbQuery.Tags);
            }
            else
            {
                // for system tags, search only in the current subclass
                tags = new List<string>(_assetDbQuery.GetSystemTags(editorModel.SystemTagClassId));
            }

            var nameAlreadyExists = tags.Exists(item => string.Compare(item, newTag, true) == 0);
            
            if ( nameAlreadyExists )
                return TagValidationResult.NameAlreadyExists;
            
            return TagValidationResult.Ok;
        }
        #endregion event handlers

        /// <summary>
        /// The message popup is closed on any key press and on loss of focus, so a stale error
        /// never stays open over the editor.
        /// </summary>
        private void OnLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // When a popup is opened, the form will lost focus as well.
            // Just close the popup box to make sure the form has focus.
            ClosePopup();
        }

        private void OnKeyDown(object sender, KeyEventArgs e)
        {
            // When a popup is opened, the form will lost focus as well.
            // Just close the popup box to make sure the form has focus.
            ClosePopup();
        }

        private void ClosePopup()
        {
            this.msgPopup.IsOpen = false;
        }
    }
}
