/*
 * Shows errors for an error-handler model. The control displays a message box and raises
 * ClearErrors. The factory ranks error-handler models as a perfect match and creates the view. The
 * view wraps the control and empties the model's ErrorList whenever ClearErrors fires, so Model
 * must already hold an ErrorHandlerMainModel by then.
 */
using System;
using Braveren.AppFramework;
using Braveren.NGStudio.ElromexTools;
using Braveren.AppFramework.WPF;
using Braveren;
using Braveren.NGStudio.Api;
using System.Windows;
using System.Windows.Controls;

namespace Braveren.NGStudio.ElromexTools
{
  /// <summary>
  /// Interaction logic for ErrorHandlerView.xaml
  /// </summary>
  public partial class ErrorHandlerControl : UserControl
  {
    public ErrorHandlerControl()
    {
      InitializeComponent();
      this.Loaded += new RoutedEventHandler(ErrorHandlerControl_Loaded);
      this.Unloaded += new RoutedEventHandler(ErrorHandlerControl_Unloaded);
    }

    internal void ShowError(String message)
    {
      // The caption comes from a translated key, while the message is shown unchanged.
      String caption = StringTranslator.GetString("DesktopNS.Desktop.ControlPanel.ErrorHandling");
      MessageBox.Show(message, caption);
    }

    void ErrorHandlerControl_Unloaded(object sender, RoutedEventArgs e)
    {
    }

    void ErrorHandlerControl_Loaded(object sender, RoutedEventArgs e)
    {
    }

    public delegate void ClearErrorsEventHandler(Object sender);
    public event ClearErrorsEventHandler ClearErrors;

    /// <summary>
    /// The control itself is passed as sender, not the routed event's source. When nothing is
    /// subscribed, nothing happens.
    /// </summary>
    private void OnClearErrors(Object sender, RoutedEventArgs e)
    {
      if (ClearErrors != null)
      {
        ClearErrors(this);
      }
    }

    private void OnLoaded(object sender, RoutedEventArgs e)
    {

    }
  }

  public class ErrorHandlerViewFactory : IViewFactory
  {
    #region IViewFactory Members

    public IView Create(IModel model, MvViewHint hint)
    {
      return new ErrorHandlerMainView();
    }

    public MvRanking GetRanking(IModel model, MvViewHint hint)
    {
      // IsAssignableFrom makes subclasses of ErrorHandlerMainModel match perfectly too.
      if (typeof(ErrorHandlerMainModel).IsAssignableFrom(model.GetType()))
        return MvRanking.PerfectMatch;

      return MvRanking.MisMatch;
    }

    #endregion
  }

  public class ErrorHandlerMainView : View
  {
    public ErrorHandlerMainView()
    {
      _userControl = new ErrorHandlerControl();
      // The view subscribes once, in its constructor, for the control's whole lifetime.
      _userControl.ClearErrors += OnClearErrors;
    }

    public void OnClearErrors(object sender)
    {
      // _model is null until Model is set to an ErrorHandlerMainModel.
      _model.ErrorList.Clear();
    }

    ErrorHandlerControl _userControl;
    public override FrameworkElement UIElement
    {
      get { return _userControl; }
    }

    ErrorHandlerMainModel _model;
    public override IModel Model
    {
      set
      {
        base.Model = value; 
        _model = value as ErrorHandlerMainModel;
        // Binding to the model lets the control's XAML bindings read it directly.
        _userControl.DataContext = base.Model;
      }
    }

    public override string ViewName
    {
      // This name is a fixed literal and is not translated.
      get { return "Error Handler View"; }
    }
  }

}
