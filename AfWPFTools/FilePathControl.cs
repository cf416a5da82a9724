/*
 * Shows a path in a templated text box and lets the user pick a new one through a routed command.
 * The command opens either a shell folder picker or a file-open dialog. The static constructor
 * binds ShowPathSelectDialogCommand at class level, so any template element that raises it reaches
 * OnBrowseForPath on the owning instance. OnBrowseForPath first offers the choice to BrowseForPath
 * handlers, then writes the chosen path into the Path dependency property, whose changes are
 * relayed through PathChanged. OnApplyTemplate and IsFolderSelect changes both call
 * UpdateTextBinding, which rebinds the optional template parts to Path with a validation rule
 * matching the current mode.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;

using Microsoft.Win32;

using Braveren.AppFramework.WPF.Shell;

namespace Braveren.AppFramework.WPF
{
  /// <summary>
  /// Presents a text box and a Browse button for selecting a directory on a path.
  /// </summary>
  public class FilePathControl : Control
  {
    #region Constructors
    static FilePathControl()
    {
      // Points the control at the style keyed by its own type, so its look comes from the theme
      // template that supplies PART_TextBox and PART_TextControl.
      DefaultStyleKeyProperty.OverrideMetadata(typeof(FilePathControl), new FrameworkPropertyMetadata(typeof(FilePathControl)));

      // The binding is registered once for the class rather than per instance; the handler
      // receives as sender the instance the command was routed to and casts it back to
      // FilePathControl.
      CommandManager.RegisterClassCommandBinding( typeof( FilePathControl ), new CommandBinding( ShowPathSelectDialogCommand, new ExecutedRoutedEventHandler( OnExecuteShowPathSelectDialog ) ) );
    }
  #endregion

    #region Public Events
    /// <summary>
    /// Triggered when the control needs to be update its Path property. 
    /// The client can intercept the event and set the Handled property to true.
    /// </summary>
    public event RoutedEventHandler BrowseForPath;
    #endregion

    #region Public Properties
    public String Title
    {
      get { return (String)GetValue( TitleProperty ); }
      set { SetValue( TitleProperty, value ); }
    }
    public static readonly DependencyProperty TitleProperty =
        DependencyProperty.Register(
        "Title",
        typeof( String ),
        typeof( FilePathControl ),
        new UIPropertyMetadata( null ) );

    public double TitleWidth
    {
      get { return (double)GetValue( TitleWidthProperty ); }
      set { SetValue( TitleWidthProperty, value ); }
    }
    public static readonly DependencyProperty TitleWidthProperty =
        DependencyProperty.Register(
        "TitleWidth",
        typeof( double ),
        typeof( FilePathControl ),
        new UIPropertyMetadata( double.PositiveInfinity ) );

    public TextAlignment TitleTextAlignment
    {
      get { return (TextAlignment)GetValue( TitleTextAlignmentProperty ); }
      set { SetValue( TitleTextAlignmentProperty, value ); }
    }
    public static readonly DependencyProperty TitleTextAlignmentProperty =
        DependencyProperty.Register(
        "TitleTextAlignment",
        typeof( TextAlignment ),
        typeof( FilePathControl ),
        new UIPropertyMetadata( TextAlignment.Left ) );

    public String Path
    {
      get { return (String)GetValue( PathProperty ); }
      set { SetValue( PathProperty, value ); }
    }
    /// <summary>
    /// Binds two-way by default and updates the source as soon as Path changes rather than on focus
    /// loss. Animating the value is prohibited, and every change runs OnPathChanged, which raises
    /// PathChanged.
    /// </summary>
    public static readonly DependencyProperty PathProperty =
        DependencyProperty.Register(
        "Path",
        typeof( String ),
        typeof( FilePathControl ),
        new FrameworkPropertyMetadata( String.Empty, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnPathChanged, null, true, UpdateSourceTrigger.PropertyChanged ) );

    /// <summary>
    /// Determinate whether the user selects a folder or a file on a path 
    /// </summary>
    public bool IsFolderSelect
    {
      get { return (bool)GetValue( IsFolderSelectProperty ); }
      set { SetValue( IsFolderSelectProperty, value ); }
    }
    /// <summary>
    /// Changing the mode calls UpdateTextBinding, so the text box's validation switches between
    /// folder and file existence checks.
    /// </summary>
    public static readonly DependencyProperty IsFolderSelectProperty =
        DependencyProperty.Register(
        "IsFolderSelect",
        typeof( bool ),
        typeof( FilePathControl ),
        new FrameworkPropertyMetadata( false, OnIsFolderSelectChanged ) );

    public bool IsReadOnly
    {
        get { return (bool)GetValue(IsReadOnlyProperty); }
        set { SetValue(IsReadOnlyProperty, value); }
    }
    public static readonly DependencyProperty IsReadOnlyProperty =
        DependencyProperty.Register(
        "IsReadOnly",
        typeof(bool),
        typeof(FilePathControl),
        new UIPropertyMetadata(false));
    #endregion

    #region Public Methods

    public override void OnApplyTemplate()
    {
        base.OnApplyTemplate();
        // Both parts are looked up with as, so a template may leave either out; a missing part
        // stays null and UpdateTextBinding skips it. The bindings need these lookups first, which
        // is why they are built here and not in the constructor.
        this.m_TextBox = GetTemplateChild("PART_TextBox") as System.Windows.Controls.TextBox;
        this.m_TextControl = GetTemplateChild("PART_TextControl") as TextControl;
        UpdateTextBinding();
    }
    #endregion

    #region Private methods

    /// <summary>
    /// Class command handler registered in the static constructor; it forwards to the instance
    /// method.
    /// </summary>
    private static void OnExecuteShowPathSelectDialog( object sender, ExecutedRoutedEventArgs e )
    {
      ((FilePathControl) sender).OnBrowseForPath();
    }

    /// <summary>
    /// Triggered when the value of the Path dependancy property changes
    /// </summary>
    private static void OnPathChanged( DependencyObject d, DependencyPropertyChangedEventArgs e )
    {
      ((FilePathControl) d).OnPathChanged( e );
    }
    
    /// <summary>
    /// Triggered when the value of the Path dependancy property changes
    /// </summary>
    protected virtual void OnPathChanged( DependencyPropertyChangedEventArgs e )
    {
      // Passes on the dependency property change arguments, so subscribers get both the old and
      // the new Path.
      if (PathChanged != null)
      { PathChanged(this, e); }
    }

    /// <summary>
    /// Fires the BrowseForPath event then if the event is not handled
    /// prompts the user to select a path (folder or file based on the 
    /// IsFolderSelect property.
    /// </summary>
    protected virtual void OnBrowseForPath()
    {
        // Ignores a second request while a dialog from this control is still open; the flag is set
        // just before a dialog is shown and cleared after it closes.
        if (m_IsBrowsing) return;
      // A BrowseForPath handler that sets Handled replaces the built-in dialogs entirely, and Path
      // is then left to that handler.
      if (BrowseForPath != null)
      {
        RoutedEventArgs eventArgs = new RoutedEventArgs();
        BrowseForPath(this, eventArgs);
        if (eventArgs.Handled)
        { return; }
      }
        m_IsBrowsing = true;
        if (IsFolderSelect)
      {
        // pop out a folder select dialog and set the value to Path property
        ShellFolderSelectDialog fsd = new ShellFolderSelectDialog();
        // Asks the shell browser for file system directories only, with validation of typed names
        // and the newer dialog style.
        fsd.DetailsFlags = ShellFolderSelectDialog.BrowseInfoFlag.BIF_RETURNONLYFSDIRS|ShellFolderSelectDialog.BrowseInfoFlag.BIF_VALIDATE|ShellFolderSelectDialog.BrowseInfoFlag.BIF_NEWDIALOGSTYLE;
        // Once the dialog window exists, OnShellFolderSelectDialogInitialized preselects the
        // current Path in it.
        fsd.OnInitialized += OnShellFolderSelectDialogInitialized;
        bool? result = fsd.ShowDialog();
            // Path is replaced only when the dialog returns true and the chosen directory exists,
            // so cancelling leaves it unchanged.
            if (result.Value && System.IO.Directory.Exists(fsd.Path))
            {
                Path = fsd.Path;
            }
            
      }
      else

      {
        OpenFileDialog fd = new OpenFileDialog();
        // Prefills the dialog with the current Path; CheckFileExists and CheckPathExists make the
        // dialog itself refuse names that do not exist.
        fd.FileName = Path;
        fd.CheckFileExists = true;
        fd.CheckPathExists = true;
        fd.DefaultExt = "";
        // A single filter that shows every file.
        fd.Filter = "All |*.*";
        bool? result = fd.ShowDialog();
        // Compares with true because ShowDialog returns a nullable bool; a cancel gives false and
        // leaves Path alone.
        if (result == true && System.IO.File.Exists(fd.FileName))
        {
          Path = fd.FileName;
        }
      }
        // Cleared after either branch so the next command can open a dialog again.
        m_IsBrowsing = false;
    }

    private void OnShellFolderSelectDialogInitialized( ShellFolderSelectDialog sender, ShellFolderSelectDialog.InitializedEventArgs args)
    {
      // Uses the window handle from the initialization arguments to select the current Path in the
      // folder tree.
      sender.SetSelection( args.hwnd, Path ); 
    }

    private static void OnIsFolderSelectChanged( DependencyObject dependencyObject, DependencyPropertyChangedEventArgs e )
    {
      ((FilePathControl) dependencyObject).UpdateTextBinding();
    }

    /// <summary>
    /// Builds fresh bindings each time it runs, replacing the previous ones, so switching
    /// IsFolderSelect swaps the validation rule. Before the template is applied both fields are
    /// null and nothing happens.
    /// </summary>
    private void UpdateTextBinding()
    {

        if (m_TextBox != null)
        {
            Binding binding = new Binding("Path");
            binding.Source = this;
            if (IsFolderSelect)
                binding.ValidationRules.Add(new FolderPathExistsValidationRule(true));
            else
                binding.ValidationRules.Add(new FilePathExistsValidationRule(true));

            // The text box is bound through the PathTrimmer.Path attached property rather than its
            // Text property, and the validation rule belongs to that binding.
            m_TextBox.SetBinding(PathTrimmer.PathProperty, binding);

        }
        if (m_TextControl != null)
        {
            Binding binding = new Binding("Path");
            binding.Source = this;
            // The display part shows Path through FilePathDisplayNameConverter instead of the raw
            // string.
            binding.Converter = new FilePathDisplayNameConverter();
            m_TextControl.SetBinding(TextControl.TextProperty, binding);
        }
    }

    public event DependencyPropertyChangedEventHandler PathChanged;
    #endregion

    #region Commands
    /// <summary>
    /// Routed command owned by this type; raising it from inside the control runs OnBrowseForPath
    /// through the class binding.
    /// </summary>
    public static readonly RoutedCommand ShowPathSelectDialogCommand = new RoutedCommand("ShowPathSelectDialog", typeof(FilePathControl));

    private System.Windows.Controls.TextBox m_TextBox;
    private TextControl m_TextControl;
    /// <summary>
    /// True only while OnBrowseForPath has a dialog open.
    /// </summary>
    private bool m_IsBrowsing;
    #endregion
  }
}
