/*
 * Hosts at most one library bar tool at a time, inside a border added to barToolPanelGrid. The
 * border's height comes from the tool's Height or a skin default, and an open storyboard is then
 * started. A close request comes either from the tool's NeedClose event or from a close click, and
 * it only starts the close storyboard. The size-changed handler does the real teardown when it
 * sees the panel at height zero: it calls the tool's OnClose, raises ToolClosed and drops the
 * border. ToolOpened is raised when the panel height reaches the border height.
 */
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows;
using System;
using Api=Braveren.NGStudio.Api;
using AssetDb=Braveren.TaltaNia.AssetDb;
using System.Collections.Generic;
using Braveren.AppFramework.WPF;

namespace Braveren.NGStudio.EditorComponents.MediaBrowser
{
	public partial class BarToolPanel : UserControl
	{
		public event EventHandler ToolOpened;
		public event EventHandler ToolClosed;

		Border _barToolBorder;
		Api.ILibraryBarTool _currentTool;

		public Api.ILibraryBarTool CurrentTool { get { return _currentTool; } }
		/// <summary>
		/// Open state depends on the border, not the tool, so the panel counts as open until the
		/// close animation ends and the size-changed handler removes the border.
		/// </summary>
		public bool IsToolOpen { get { return _barToolBorder != null; } }

		public BarToolPanel()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Opens a specific tool
		/// </summary>
		public void Open( Api.ILibraryBarTool tool, IList<AssetDb.IDbObject> dbObjects )
		{
			// if a tool is already opened, do not open a new one
			if ( _barToolBorder != null )
				return;

			// add border
			_barToolBorder = new Border();

			double height;
			// A tool height of 0 selects the skin default. For example, Height 0 uses the resource
			// value, and Height 120 gives a 120-unit border.
			if ( tool.Height != 0 )
			{
				height = tool.Height;
			}
			else
			{
				height = (double)FindResource( "Skin02_Browser_BarToolPanelDefaultHeight" );
			}

			_barToolBorder.Height = height;
			barToolPanelGrid.Children.Add( _barToolBorder );
			// The tool gets the border only after the border is in the grid, so it can fill it
			// with its own content.
			tool.OnOpening( _barToolBorder, dbObjects );

			Storyboard s = FindResource( "Skin02_Browser_BarToolPanelOpenStoryboard" ) as Storyboard;
			DoubleAnimation anim = FindResource( "Skin02_Browser_BarToolPanelOpenAnimation" ) as DoubleAnimation;
			// The shared animation resource gets this tool's height as its target before the
			// storyboard starts. The size-changed handler later compares against the same border
			// height to detect that opening has finished.
			anim.To = height;
			s.Begin( this );

			_currentTool = tool;
			_currentTool.NeedClose += OnCurrentTool_NeedClose;
		}

		void OnCurrentTool_NeedClose( object sender, EventArgs e )
		{
			AnimatedClose();
		}

		void OnBarToolPanelCloseClick( object sender, RoutedEventArgs e )
		{
			AnimatedClose();
		}

		private void AnimatedClose()
		{
			// Detached before the animation, so later NeedClose events from this tool no longer
			// reach the panel. _currentTool is still used by the size-changed teardown.
			_currentTool.NeedClose -= OnCurrentTool_NeedClose;
			Storyboard s = FindResource( "Skin02_Browser_BarToolPanelCloseAnimation" ) as Storyboard;
			s.Begin( this );
		}

		private void OnBarToolPanelSizeChanged( object sender, SizeChangedEventArgs e )
		{
			// sanity check
			if ( _barToolBorder == null )
				return;

			Size size = e.NewSize;

			// A height of 0 marks the end of the close animation, so the tool's OnClose runs only
			// after the panel has collapsed.
			if ( size.Height == 0 )
			{
				// hide help if it's open and there isn't another control to displace it
				if ( Help.HelpWindowVisible )
				{
					Help.ShowF1Help( this );
				}

				// close animation completed
				_currentTool.OnClose();

				if ( ToolClosed != null )
				{
					ToolClosed( this, new EventArgs() );
				}

				barToolPanelGrid.Children.Remove( _barToolBorder );
				_barToolBorder = null;
			}
			// open animation completed
			else if ( e.NewSize.Height == _barToolBorder.Height && ToolOpened != null )
			{
				ToolOpened( this, new EventArgs() );
			}
		}
	}
}
