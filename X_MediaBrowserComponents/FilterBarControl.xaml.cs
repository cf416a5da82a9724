/*
 * Shows a collapsible bar that sums up the library's current view filter, and opens or closes it
 * as filters become active or are cleared. On load it runs one update and subscribes to the
 * filter's PropertyChanged. Later filter events are merged through _filterChangePending into a
 * single UpdateFromFilterState queued on the dispatcher. That method reads HasActiveFilters from
 * the RichLibraryModel in DataContext, builds the summary through SetFilterText, and opens or
 * closes the bar, snapping instead of animating while the model is initializing. A separate
 * converter formats tag paths for display.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Media.Animation;
using Braveren.AppFramework.WPF;
using Braveren.NGStudio.Api;
using Braveren.TaltaNia.AssetDb;
using System;
using System.Collections.Generic;
using System.Windows.Data;
using System.Windows.Controls;
using Environment = System.Environment;
using System.Linq;

namespace Braveren.NGStudio.EditorComponents.MediaBrowser
{
	/// <summary>
	/// Interaction logic for FilterBarControl.xaml
	/// </summary>
    public partial class FilterBarControl : UserControl, INotifyPropertyChanged
	{
        #region Properties...

        private string _filterText;
        public string FilterText
        {
            get { return _filterText; }
            set
            {
                if (_filterText != value)
                {
                    _filterText = value;
                    // Raised only on a real change, so reassigning the same text in SetFilterText
                    // does not refresh bindings.
                    NotifyPropertyChanged("FilterText");
                }
            }
        }

        private int _ratingValue;
        public int RatingValue
        {
            get { return _ratingValue; }
            set
            {
                if (_ratingValue != value)
                {
                    _ratingValue = value;
                    NotifyPropertyChanged("RatingValue");
                    // StringRatingValue is computed from _ratingValue, so bindings to it must be
                    // told to refresh whenever the rating changes.
                    NotifyPropertyChanged("StringRatingValue");
                }
            }
        }

        private bool _userRatingActive = false;
        public bool UserRatingActive
        {
            get { return _userRatingActive; }
            set
            {
                if (_userRatingActive != value)
                {
                    _userRatingActive = value;
                    NotifyPropertyChanged("UserRatingActive");
                }
            }
        }

        public string StringRatingValue
        {
            get
            {
                // Only ratings 1 through 4 produce text: 3 gives "(3 " plus the translated suffix
                // plus ")". A rating of 0, 5 or anything outside that range gives an empty string.
                if ((_ratingValue > 0 ) && (_ratingValue < 5))
                {
                    return String.Format("({0} {1})", _ratingValue.ToString(), StringTranslator.GetString("suffixRating"));
                }
                else
                {
                    return "";
                }
            }
        }

        #endregion
        #region INotifyPropertyChanged implementation

        public event PropertyChangedEventHandler PropertyChanged;

        private void NotifyPropertyChanged(String propName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propName));
            }
        }

        #endregion
		
		#region Ctor

		public FilterBarControl()
		{
			InitializeComponent();

            Loaded +=OnLoaded;
            Unloaded += OnUnloaded;
		}

	    #endregion

        #region Event handlers

	    private void OnLoaded(object sender, RoutedEventArgs e)
	    {
            // UpdateFromFilterState clears this flag at its start, so the control leaves OnLoaded
            // ready to merge the next filter event.
            _filterChangePending = true;
            UpdateFromFilterState();

            var model = this.DataContext as RichLibraryModel;
            // Subscribed after the first update; OnUnloaded removes the same handler from the same
            // filter object.
            model.LibraryModel.CurrentViewFilter.PropertyChanged += OnFilterChanged;
	    }

	    private void OnUnloaded(object sender, RoutedEventArgs e)
	    {
            var model = this.DataContext as RichLibraryModel;
            // Reads DataContext again, so it detaches from whichever model is current at unload
            // time.
            model.LibraryModel.CurrentViewFilter.PropertyChanged -= OnFilterChanged;
	    }

        /// <summary>
        /// Process changes to the library model's filter status, coalescing multiple events into one.
        /// </summary>
	    private void OnFilterChanged(object sender, PropertyChangedEventArgs e)
        {
            // The first event queues one update at Normal priority; events arriving before it runs
            // find the flag set and are dropped. The queued update reads the filter afresh, so
            // that one pass reflects all of them.
            if (!_filterChangePending)
            {
                _filterChangePending = true;
                Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal,
                        new Action(UpdateFromFilterState));
            }
        }

	    #endregion
	    #region Animation

        /// <summary>
        /// Instead of animating, this immediately sets the expansion state (for initialization purposes).
        /// </summary>
        private void SetOpen()
	    {
	        // A DoubleAnimation with zero duration jumps straight to the target height and holds
	        // it. It replaces any running Height animation, including a storyboard started by
	        // AnimateOpen or AnimateClose.
	        double openHeight = (double) FindResource("Skin02_Browser_FilterBarHeight");
	        BeginAnimation(FilterBarControl.HeightProperty,
	                       new DoubleAnimation(openHeight, _zeroDuration));
	        _isOpen = true;
	    }

        /// <summary>
        /// Instead of animating, this immediately sets the expansion state (for initialization purposes).
        /// </summary>
        private void SetClosed()
	    {
	        BeginAnimation(FilterBarControl.HeightProperty,
	                       new DoubleAnimation(0.0, _zeroDuration));
	        _isOpen = false;
	    }

        private void AnimateOpen()
		{
            var sb = FindResource("Skin02_Browser_FilterBarOpenStoryboard") as Storyboard;
			sb.Begin(this);
		    // _isOpen changes as soon as the storyboard starts, not when it finishes, so a quick
		    // second update already sees the new state.
		    _isOpen = true;
		}

        private void AnimateClose()
		{
            var sb = FindResource("Skin02_Browser_FilterBarCloseStoryboard") as Storyboard;
			sb.Begin(this);
		    _isOpen = false;
		}

        /// <summary>
        /// Read current filter settings and update the animation state and appearance of the filter bar.
        /// </summary>
        private void UpdateFromFilterState()
        {
            // Cleared first, so a filter change raised during this pass queues another update
            // instead of being lost.
            _filterChangePending = false;
            var model = this.DataContext as RichLibraryModel;
            bool animate = !model.IsInitializing;

            // While filters are active the text is rebuilt on every pass, even if the bar is
            // already open. When they are inactive, the old text is left in place while the bar
            // closes.
            if (model.HasActiveFilters)
            {
                SetFilterText(model.LibraryModel.CurrentViewFilter);
                if (!_isOpen)
                {
                    // open the bar as needed
                    if (animate)
                    {
                        AnimateOpen();
                    }
                    else
                    {
                        SetOpen();
                    }
                }
            }
            else if (_isOpen)
            {
                // close the bar as needed
                if (animate)
                {
                    AnimateClose();
                }
                else
                {
                    SetClosed();
                }
            }
        }

        /// <summary>
        /// Set the text of the filter bar based on current filter settings.
        /// </summary>
        /// <param name="filter">The current filter state (SearchString, Rating, Tags)</param>
        private void SetFilterText(IAssetFilter filter)
        {
            // Scenes view takes precedence over content filters. The bar shows only the master
            // asset's name and hides the rating and 3D parts. If the master is not found,
            // FilterText keeps its previous value.
            if (filter.ScenesViewMasterRecordId != DbRecord.InvalidId)
            {
                // Scenes view: just set the filter text from the master asset's display name
                var model = this.DataContext as RichLibraryModel;
                var master = model.LibraryModel.GetDbObject(filter.ScenesViewMasterRecordId);
                if (null != master)
                {
                    FilterText = string.Format(StringTranslator.GetString("FilterBarControl.filterByScenesString"), master.Record.DisplayName);
                }
                UserRatingActive = false;
                filterByText.Visibility = Visibility.Collapsed;
                s3DTextBlock.Visibility = Visibility.Collapsed;
            }
            else
            {
                // content filter
                filterByText.Visibility = Visibility.Visible;
                string result;
                // One phrase per kind of content filter (tags, search) is collected here and later
                // joined with ";   ".
                var criteria = new List<string>();
                // Tags
                if (filter.HasNamedPatterns("tags:"))
                {
                    var tags = new List<string>();
                    foreach (string pattern in filter.GetNamedPatterns("tags:"))
                    {
                        // "not tag:*" stands for untagged items. Other "not " patterns have those
                        // four characters stripped before the tag is extracted.
                        if (pattern == "not tag:*")
                        {
                            tags.Add(StringTranslator.GetString("FilterBarControl.filterByTagsNotTaggedString"));
                        }
                        else if (pattern.StartsWith("not "))
                        {
                            // negative match
                            var tag = AssetFilter.ExtractExactPattern(SearchQualifierFlags.Tag, pattern.Substring(4));
                            result = string.Format(
                                StringTranslator.GetString("FilterBarControl.filterByTagsNotThisTagString"),
                                tag);
                            tags.Add(result);
                        }
                        else
                        {
                            tags.Add(AssetFilter.ExtractExactPattern(SearchQualifierFlags.Tag, pattern));
                        }
                    }

                    // For example, a tag A and a negated tag B give the tags prefix, a space, "A",
                    // ", " and the translated phrase for not-B.
                    criteria.Add(StringTranslator.GetString("FilterBarControl.filterByTagsString") + " " + string.Join(", ", tags.ToArray()));
                }

                // Search
                if (!string.IsNullOrEmpty(filter.SearchPattern))
                {
                    // Trailing spaces are trimmed, so "sunset " counts as one keyword. Any
                    // remaining space means several keywords, worded by whether SearchPatternFlags
                    // is And or Or.
                    var pattern = filter.SearchPattern.TrimEnd(' ');
                    if (!pattern.Contains(' '))
                    {
                        criteria.Add(
                            string.Format(StringTranslator.GetString("FilterBarControl.filterBySearchOneKeywordString"),
                                          pattern));
                    }
                    else if (filter.SearchPatternFlags == BoolConjunction.And)
                    {
                        criteria.Add(
                            string.Format(StringTranslator.GetString("FilterBarControl.filterBySearchAndString"),
                                          pattern));
                    }
                    else
                    {
                        criteria.Add(
                            string.Format(StringTranslator.GetString("FilterBarControl.filterBySearchOrString"),
                                          pattern));
                    }
                }

                // Rating
                if (filter.Rating > 0 && filter.IsRatingModifiable)
                {
                    // The rating is shown through the bound RatingValue and UserRatingActive
                    // rather than in the criteria text, and only when it is positive and
                    // modifiable.
                    UserRatingActive = true;
                    RatingValue = filter.Rating;
                }
                else
                {
                    UserRatingActive = false;
                }

                // S3D
                if (!filter.IsS3DContent)
                {
                    s3DTextBlock.Visibility = Visibility.Collapsed;
                }
                else
                {
                    s3DTextBlock.Visibility = Visibility.Visible;
                    // The 3D text gets a leading separator when the rating part is also shown.
                    s3DTextBlock.Text = (UserRatingActive) ? ";   " : String.Empty;
                    s3DTextBlock.Text += StringTranslator.GetString("FilterBarControl.filterBy3DString");
                }
                
                // The criteria get a leading separator only when a rating or 3D part is shown and
                // there is at least one criterion. For example, an active rating with one search
                // keyword gives ";   " followed by the search phrase; with no criteria, FilterText
                // becomes empty.
                FilterText = (UserRatingActive || (filter.IsS3DContent)) && (criteria.Count > 0) ? ";   " : "";
                FilterText += string.Join(";   ", criteria.ToArray());
            }
        }

	    #endregion
	    #region Misc

        private void OnClearFiltersButtonClicked(object sender, RoutedEventArgs e)
        {
            // exit Scenes view if it was engaged
            var model = DataContext as RichLibraryModel;
            // While Scenes view is on, the first click only leaves it and keeps the content
            // filters. A later click resets them.
            if (model.LibraryModel.IsScenesViewActive)
            {
                model.LibraryModel.IsScenesViewActive = false;
                return;
            }

            model.ResetFilters();
        }

        #endregion
        #region Member Variables

        private bool _isOpen;
        private bool _filterChangePending;
        /// <summary>
        /// A shared zero-length duration that SetOpen and SetClosed use to snap the height without
        /// visible animation.
        /// </summary>
        private static Duration _zeroDuration = new Duration(new TimeSpan(0));

	    #endregion
	}

    /// <summary>
    /// One-way converter: ConvertBack returns Binding.DoNothing, so edits never flow back to the
    /// source.
    /// </summary>
    [ValueConversion(typeof(string), typeof(string))]
    internal class TagPrettyPrintConverter : IValueConverter
    {
        #region Implementation of IValueConverter

        /// <summary>
        /// Display a tag path as the tag's name followed by the path of its parent tags.
        /// </summary>
        public object Convert(Object value, Type targetType, Object parameter, System.Globalization.CultureInfo culture)
        {
            // Map: "/Folder1/Folder2/one tag" -> "one tag (in Folder1/Folder2)" eg
            string tagPath = value as string;                                                   // get full tag path
            // Leading slashes are removed; a path with no slash left, such as "/solo", is returned
            // unchanged as "solo".
            tagPath = tagPath.TrimStart(new char[] { '/' } );                                   // remove leading '/' as needed
            int lastSeparator = tagPath.LastIndexOf('/');                                       // find the last path separator
            if (0 > lastSeparator)
            {
                return tagPath;
            }
            // The text after the last separator is the tag name; everything before it becomes the
            // parent path in parentheses.
            string tag = tagPath.Substring(lastSeparator + 1)
                        + " (in "
                        + tagPath.Substring(0, lastSeparator) + ")";
            return tag;
        }

        public object ConvertBack(Object value, Type targetType, Object parameter, System.Globalization.CultureInfo culture)
        {
            return Binding.DoNothing;
        }
        #endregion
    }
}
