/*
 * Help window whose content is filled from application resources keyed by the current topic. After
 * load, and on each later topic change, SetHelpStrings finds named TextBlocks under the content
 * element and sets the info header and info text. It then walks the numbered CHM and tutorial
 * title blocks, stores each matching link in an array, and raises PropertyChanged so bindings to
 * CHMLinkN and TutorialLinkN refresh. The window itself is the data context of the content, and
 * dragging the caption moves the window.
 */
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;

namespace Braveren.AppFramework.WPF
{
	internal partial class HelpWindow : Window, INotifyPropertyChanged
    {
		string[] _chmLinks;
		string[] _tutorialLinks;
		
		public HelpWindow()
        {
			ResDebug.wPrintf(201u, 25u, "HelpWindow ctor\n");

			// The array sizes cap the links at seven CHM slots and six tutorial slots, matching
			// the CHMLink1-7 and TutorialLink1-6 properties.
			_chmLinks = new string[7];
			_tutorialLinks = new string[6];
			InitializeComponent();
        }

        private void OnSourceInitialized(object sender, EventArgs e)
        {
            ResDebug.wPrintf(201u, 25u, "HelpWindow.OnSourceInitialized\n");
        }

        #region dragging handlers for window
        private void CaptionMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            DragMove();
        }

        private void OnCloseButtonClicked(object sender, RoutedEventArgs e)
        {
            ResDebug.wPrintf(201u, 25u, "HelpWindow.OnCloseButtonClicked\n");
            Close();
        }

        private void OnMoved(object sender, EventArgs e)
        {
            ResDebug.wPrintf(201u, 25u, "HelpWindow.OnMoved\n");
        }
        #endregion

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            // Bindings read the link properties from this window, so the data context is set
            // before the first fill.
            content.DataContext = this;
            SetHelpStrings();
        }
		#region help strings
		public event PropertyChangedEventHandler PropertyChanged;
		private void OnPropertyChanged(string propname)
		{
			if (PropertyChanged != null) {
				PropertyChanged(this, new PropertyChangedEventArgs(propname));
			}
		}
		public string CHMLink1 { get { return _chmLinks[0]; } }
		public string CHMLink2 { get { return _chmLinks[1]; } }
		public string CHMLink3 { get { return _chmLinks[2]; } }
		public string CHMLink4 { get { return _chmLinks[3]; } }
		public string CHMLink5 { get { return _chmLinks[4]; } }
		public string CHMLink6 { get { return _chmLinks[5]; } }
		public string CHMLink7 { get { return _chmLinks[6]; } }

		public string TutorialLink1 { get { return _tutorialLinks[0]; } }
		public string TutorialLink2 { get { return _tutorialLinks[1]; } }
		public string TutorialLink3 { get { return _tutorialLinks[2]; } }
		public string TutorialLink4 { get { return _tutorialLinks[3]; } }
		public string TutorialLink5 { get { return _tutorialLinks[4]; } }
		public string TutorialLink6 { get { return _tutorialLinks[5]; } }
		
		public string Topic
		{
			get { return _Topic; }
			set
			{
				if (_Topic != value) {
					_Topic = value;
					// A topic set before load is applied by OnLoaded instead.
					if (this.IsLoaded) {
						SetHelpStrings();
					}
				}
			}
		}
		private string _Topic;

		public static string GetInfoString(string topic)
		{
			string res = null;
			// The key is the topic plus _Info, so topic Draw reads resource Draw_Info. A missing
			// or non-string resource gives null.
			string key = topic + "_Info";
			if (Application.Current.Resources.Contains(key)) {
				res = Application.Current.Resources[key] as string;
			}
			return res;
		}

		void SetHelpStrings()
		{
			// With no topic, the previous strings and links are left as they are.
			if (string.IsNullOrEmpty(Topic)) {
				return;
			}

			{
				TextBlock tb = VisualTree.FindChild(content, "InfoHeader") as TextBlock;
				if (tb != null) {
					if (Application.Current.Resources.Contains(Topic + "_InfoHeader")) {
						tb.Text = Application.Current.Resources[Topic + "_InfoHeader"] as string;
					}
				}

				tb = VisualTree.FindChild(content, "Info") as TextBlock;
				if (tb != null) {
					string info = GetInfoString(Topic);
					tb.Text = info;
				}
			}

			// The body runs at least once, so slot 1 is always refreshed. The loop stops after the
			// first index whose title block is missing, with that index's link still set, or once
			// all seven slots are done.
			int i = 1;
			TextBlock titleTB;
			do {
				string tp = "CHMTitle" + i.ToString();
				titleTB = VisualTree.FindChild(content, tp) as TextBlock;
				if (titleTB != null) {
					if (Application.Current.Resources.Contains(Topic + "_" + tp)) {
						titleTB.Text = Application.Current.Resources[Topic + "_" + tp] as string;
					}
				}
				string p = "CHMLink" + i.ToString();
				if (Application.Current.Resources.Contains(Topic + "_" + p)) {
					// A link is stored even when its title block is missing. A key absent for this
					// topic clears the slot to null, so a link from an earlier topic does not
					// linger.
					_chmLinks[i - 1] = Application.Current.Resources[Topic + "_" + p] as string;
				}
				else {
					_chmLinks[i - 1] = null;
				}
				OnPropertyChanged(p);

				++i;
			} while (titleTB != null && i <= _chmLinks.Length);

			// Repeats the same walk for the six tutorial slots, starting again at 1.
			i = 1;
			do {
				string tp = "TutorialTitle" + i.ToString();
				titleTB = VisualTree.FindChild(content, tp) as TextBlock;
				if (titleTB != null) {
					if (Application.Current.Resources.Contains(Topic + "_" + tp)) {
						titleTB.Text = Application.Current.Resources[Topic + "_" + tp] as string;
					}
				}

				string p = "TutorialLink" + i.ToString();
				if (Application.Current.Resources.Contains(Topic + "_" + p)) {
					_tutorialLinks[i - 1] = Application.Current.Resources[Topic + "_" + p] as string;
				}
				else {
					_tutorialLinks[i - 1] = null;
				}
				OnPropertyChanged(p);

				++i;
			} while (titleTB != null && i <= _tutorialLinks.Length);
		}
		#endregion 
    }
    
}
