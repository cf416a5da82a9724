using System.Windows;
using System.Windows.Media;
using Braveren.AppFramework.WPF;
using Braveren.NGStudio.Api;


namespace Braveren.NGStudio.EditorComponents.MediaBrowser
{
  /// <summary>
  /// Base class for items that indicate library view options.
  /// </summary>
  public abstract class OptionsItem : System.ComponentModel.INotifyPropertyChanged
  {
    //===========================================
    // Fields
    //===========================================
    #region Fields
    /// <summary>
    /// The library model the option applies to
    /// </summary>
    protected IMediaLibraryModel _libModel;

    /// <summary>
    /// Caption is the text displayed to the user
    /// </summary>
    protected string _caption = string.Empty;

    /// <summary>
    /// Icon path is used to replace the tick when an item is "on"
    /// </summary>
    protected Geometry _iconPath = Geometry.Empty;
    #endregion

    //===========================================
    // Construction
    //===========================================
    #region Construction
    ///<summary>
    /// Create item but do not set its icon path.
    ///</summary>
    protected OptionsItem() { }
    #endregion

    //===========================================
    // Properties
    //===========================================
    #region Properties
    public string Caption
    {
      get { return this._caption; }
      set
      {
        // Raises PropertyChanged only when the value actually changes. Strings are compared by
        // value.
        if (this._caption != value)
        {
          this._caption = value;
          this.OnPropertyChanged("Caption");
        }
      }
    }

    public Geometry IconPath
    {
      get { return this._iconPath; }
      set
      {
        // Geometry does not overload ==, so this compares references. A different instance with
        // the same shape still raises the event.
        if (_iconPath != value)
        {
          this._iconPath = value;
          this.OnPropertyChanged("IconPath");
        }
      }
    }
    #endregion

    #region INotifyPropertyChanged Members

    /// <summary>
    /// Notify a property has changed
    /// </summary>
    public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

    protected virtual void OnPropertyChanged(string propertyName)
    {
      // With no subscribers nothing is raised.
      if (this.PropertyChanged != null)
      {
        PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
      }
    }
    #endregion
  }
}
