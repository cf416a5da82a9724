/*
 * Registers a factory whose controls draw clips in the navigator view as filled rounded
 * rectangles. At startup the registration fetches the published IClipControlRegister and adds a
 * BasicNavigatorClipControlFactory to it. The factory reports a perfect match only for the
 * "NavigatorView" id and recognises only its own control type. Each control loads eight skin
 * brushes from the application resources once, in its constructor. Its render overrides then pick
 * one of them through GetBrush, based on the clip's object type, its selection and its ripple trim
 * state.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Braveren.TaltaNia;
using Braveren.NGStudio.Api;
using Braveren.AppFramework;
using Braveren.AppFramework.WPF;

namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
  internal class BasicNavigatorClipControlRegister : ExtenderRegistration
  {
    /// <summary>
    /// Names the interface that Init fetches; GetDependencies reports it as this registration's
    /// dependency.
    /// </summary>
    private static string[] dependon = { "IClipControlRegister" };
    /// <summary>
    /// Nothing is published, so GetDependencies returns an empty array for it.
    /// </summary>
    private static string[] publish = { };
    /// <summary>
    /// Hands out the static arrays themselves, with no copy, and always reports NoError.
    /// </summary>
    public override Error GetDependencies(out string[] depending, out string[] publishing)
    {
      depending = dependon;
      publishing = publish;
      return Error.NoError;
    }

    public override Error Init()
    {
      IClipControlRegister iclip = PublicInterface.Get<IClipControlRegister>();
      iclip.Register(new BasicNavigatorClipControlFactory());

      return Error.NoError; // return an error to indicate start problem
    }


  }

  public class BasicNavigatorClipControlFactory : IClipControlFactory
  {
    /// <summary>
    /// Uses an exact, case-sensitive string compare, so "NavigatorView" ranks as a perfect match
    /// and every other id, including null, ranks as a mismatch.
    /// </summary>
    public MvRanking GetRanking(string viewId)
    {
      if (viewId == "NavigatorView")
      {
        return MvRanking.PerfectMatch;
      }
      else 
      {
        return MvRanking.MisMatch;
      }
    }
    /// <summary>
    /// Both tests must hold: a BasicNavigatorClipControl asked about any other view id gives false,
    /// and so does any other control type asked about "NavigatorView".
    /// </summary>
    public bool IsControlMatchViewId(object control, string viewId)
    {
      if (control is BasicNavigatorClipControl && viewId == "NavigatorView")
      {
        return true;
      }
      return false;
    }

    /// <summary>
    /// Every call builds a new control, which loads its brushes again.
    /// </summary>
    public ITimelineClipControl Create()
    {
      return new BasicNavigatorClipControl();
    }
  }
  /// <summary>
  /// Interaction logic for BasicNavigatorClipControl.xaml
  /// </summary>
  public partial class BasicNavigatorClipControl : BasicControl, ITimelineClipControl
  {
    #region Constructor

    public BasicNavigatorClipControl()
    {
			InitializeComponent();

      // The "as" cast gives null, without an exception, when the resource is missing or is not a
      // Brush; a null fill brush makes DrawRoundedRectangle draw no fill.
      _clipTypeAudioBrush = Application.Current.Resources["Skin02_NavAudioBGGradient_Brush"] as System.Windows.Media.Brush;
      _clipTypeVideoBrush = Application.Current.Resources["Skin02_NavVideoBGGradient_Brush"] as System.Windows.Media.Brush;
      _clipMontageBrush = Application.Current.Resources["Skin02_NavMontBGGradient_Brush"] as System.Windows.Media.Brush;
      _clipSequenceBrush = Application.Current.Resources["Skin02_NavSeqBGGradient_Brush"] as System.Windows.Media.Brush;
      _clipMotienTitleBrush = Application.Current.Resources["Skin02_NavTitleBGGradient_Brush"] as System.Windows.Media.Brush;
      _clipScorefitterBrush = Application.Current.Resources["Skin02_NavScoreBGGradient_Brush"] as System.Windows.Media.Brush;
      _clipStillBrush = Application.Current.Resources["Skin02_NavImageBGGradient_Brush"] as System.Windows.Media.Brush;
      _clipMenuBrush = Application.Current.Resources["Skin02_NavMenuBGGradient_Brush"] as System.Windows.Media.Brush;
    }
    #endregion

    #region Private Methods

    /// <summary>
    /// Priority is highlight, then selection, then object type. For example, a selected Audio_Clip
    /// that is not highlighted gets ClipSelectionBrush, not the audio brush.
    /// </summary>
    System.Windows.Media.Brush GetBrush(Braveren.TaltaNia.ObjectType objectType, bool isSelected, bool isHighlighted)
    {
      if (isHighlighted)
      {
        return ClipForeGround;
      }
      else 
      {
        if (isSelected)
        {
          return ClipSelectionBrush;
        }
        else
        {
          // NGObject skips the switch. It falls to the video brush, as does any type not listed in
          // the switch.
          if (objectType != Braveren.TaltaNia.ObjectType.NGObject)
          {
            switch (objectType)
            {
              case Braveren.TaltaNia.ObjectType.Audio_Clip:
                return _clipTypeAudioBrush;
              case Braveren.TaltaNia.ObjectType.Sequence:
                return _clipSequenceBrush;
              case Braveren.TaltaNia.ObjectType.Montage:
                return _clipMontageBrush;
              case Braveren.TaltaNia.ObjectType.Soundstage:
                return _clipScorefitterBrush;
              case Braveren.TaltaNia.ObjectType.Title:
                return _clipMotienTitleBrush;
              case Braveren.TaltaNia.ObjectType.Still:
                return _clipStillBrush;
              case Braveren.TaltaNia.ObjectType.DVD:
                return _clipMenuBrush;
            }
          }
          return _clipTypeVideoBrush;
        }
      }
    }
    #endregion Private Methods
    
    #region Overriden Methods

    /// <summary>
    /// When track is non-null, the track's own selection state replaces the isSelected argument,
    /// and the ripple trim flag is passed as the highlight. When track is null, nothing is drawn.
    /// The rectangle has no outline and corner radii of 1.0.
    /// </summary>
    public override void RenderSimple(System.Windows.Media.DrawingContext dc, System.Windows.Rect rect, Braveren.TaltaNia.ITrack track, uint clipIndex, bool isSelected)
    {
      System.Windows.Rect drawRect = new System.Windows.Rect(rect.X, rect.Y, rect.Width, rect.Height);
      bool renderSelected = isSelected;
      if (track != null)
      {
        renderSelected = track.IsSelected(clipIndex);
        bool isRippleTrimming = track.IsRippleTrim(clipIndex);
        ObjectType type = track.GetClip(clipIndex).ObjectType;
        dc.DrawRoundedRectangle(GetBrush(type, renderSelected, isRippleTrimming), null, drawRect, 1.0, 1.0);
      }
    }

    /// <summary>
    /// There is no track here, so highlight is always false and selection comes only from the
    /// argument.
    /// </summary>
    public override void RenderBlock(System.Windows.Media.DrawingContext dc, System.Windows.Rect rect, Braveren.TaltaNia.ObjectType blockType, bool isSelected)
    {
      System.Windows.Rect drawRect = new Rect(rect.X, rect.Y, rect.Width, rect.Height);
      dc.DrawRoundedRectangle(GetBrush(blockType, isSelected, false), null, drawRect, 1.0, 1.0);
    }

    /// <summary>
    /// For example, w = 1.5 gives block detail, while w = 2.0 or more gives simple detail.
    /// </summary>
    public override ViewDetail GetViewDetail(double w)
    {
      if(w <  MIN_VIEWDETAIL_WIDTH)
      {
        return ViewDetail.block;
      }
      else 
      {
        return ViewDetail.simple;
      }
    }
    #endregion Overriden methods

    #region private fields
    /// <summary>
    /// Width threshold used by GetViewDetail; a value exactly equal to it counts as simple detail.
    /// </summary>
    private const double MIN_VIEWDETAIL_WIDTH = 2.0;

    Brush _clipTypeAudioBrush;
    Brush _clipTypeVideoBrush;
    Brush _clipMontageBrush;
    Brush _clipSequenceBrush;
    Brush _clipMotienTitleBrush;
    Brush _clipScorefitterBrush;
    Brush _clipStillBrush;
    Brush _clipMenuBrush;

    #endregion private fields
  }
}
