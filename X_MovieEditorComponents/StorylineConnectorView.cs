/*
 * View that links a storyline range pin at the top to a timeline range pin at the bottom, with
 * ranges measured in MTime. The constructor creates the WPF control and makes this view its data
 * context, so the control's bindings resolve against this object. UIElement returns that same
 * control on every call. SetConnectionPins registers the two pins under the names "Storyline" and
 * "Timeline".
 */
using System.Linq;

using Braveren.TaltaNia;
using Braveren.NGStudio.Api;
using System.Windows;

namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
  public class StorylineConnectorView : BaseTopBottomRangeConnectorView<MTime>, IStorylineConnectorView
  {

    #region Constructors

    public StorylineConnectorView()
    {
      _userControl = new StorylineConnectorViewControl();
      _userControl.DataContext = this;
    }

    #endregion Constructors

    #region overridden from IView
    public override System.Windows.FrameworkElement UIElement
    {
      get { return _userControl; }
    }

    public override string ViewName
    {
      get { return "StorylineConnectorView"; }
    }
    #endregion overridden from IView

    #region IStorylineConnectorView
    public void SetConnectionPins(IViewRangeConnectionPin<MTime> storylinePin, IViewRangeConnectionPin<MTime> timelinePin)
    {
      this.RegisterTopPin("Storyline", storylinePin);
      this.RegisterBottomPin("Timeline", timelinePin);
    }
    #endregion IStorylineConnectorView

    private FrameworkElement _userControl;
  }
}
