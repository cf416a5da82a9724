/*
 * Draws the header row for one group in the media browser. The constructor looks up all skin
 * brushes and fonts once and builds two frozen triangle geometries for the collapsed and expanded
 * arrow. Draw then paints the background, optional shadow, arrow, title or rating stars, item
 * counts and, for date groups, the parent path into the given DrawingContext. Draw also records
 * where the arrow landed, so IsPointOverExpandArrow answers for the position from the most recent
 * Draw call.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Globalization;
using System.IO;

using Braveren.AppFramework;
using Braveren.AppFramework.WPF;
using Braveren.NGStudio.ElromexTools;
using Braveren.NGStudio.Api;


namespace Braveren.NGStudio.EditorComponents.MediaBrowser
{
  class GroupHeader
  {
    private Brush            _strokeBrush;
    private Brush            _bgBrush;
    private Brush            _activeStrokeBrush;
    private Brush            _activeBgBrush;
    private Brush            _shadowBrush;
    private Brush            _text1Brush;
    private Brush            _text2Brush;
    private Brush            _expandArrowBrush;
    private StreamGeometry   _collapsedGeometry;
    private StreamGeometry   _expandedGeometry;
    /// <summary>
    /// _expandArrowRect is the arrow's hit area in drawing coordinates and is recomputed on every
    /// Draw. _expandArrowBounds is the union of both arrow shapes, so the hit area stays the same
    /// whether the group is collapsed or expanded.
    /// </summary>
    private Rect             _expandArrowRect;
    private Rect             _expandArrowBounds;
    private Pen              _borderPen;
    private Typeface         _headerTypeFace;
    private Typeface         _subHeaderTypeFace;
    private double           _headerFontSize;
    private double           _subHeaderFontSize;

    /// <summary>
    /// Chooses between the active and normal background brush in Draw.
    /// </summary>
    private bool             _isActive;
    private bool             _drawShadow;

    public bool IsActive {
      get {
        return _isActive;
      }
      set {
        _isActive = value;
      }
    }

    public bool DrawShadow {
      get {
        return _drawShadow;
      }
      set {
        _drawShadow = value;
      }
    }

    /// <summary>
    /// One star renderer is reused across Draw calls, and its Height is reset before each use.
    /// </summary>
    private RatingStars   _ratingStars = new RatingStars();

    public GroupHeader() {
      _activeStrokeBrush          = (Brush)Application.Current.FindResource("Skin02_GroupheaderStrokeActive_Brush");
      _activeBgBrush              = (Brush)Application.Current.FindResource("Skin02_GroupHeaderActiveBackground_Brush");
      _strokeBrush                = (Brush)Application.Current.FindResource("Skin02_GroupheaderStroke_Brush");
      _bgBrush                    = (Brush)Application.Current.FindResource("Skin02_GroupHeaderBackground_Brush");
      _shadowBrush                = (Brush)Application.Current.FindResource("Skin02_BevelShadow_Brush");

      _text1Brush                 = (Brush)Application.Current.FindResource("Skin02_GroupheaderText1_Brush");
      _text2Brush                 = (Brush)Application.Current.FindResource("Skin02_GroupheaderText2_Brush");
      _expandArrowBrush           = (Brush)Application.Current.FindResource("Skin02_GeneralAppHighlight_Brush");
       _borderPen                  = new Pen(_strokeBrush, 0.0);

      FontFamily hf               = (FontFamily)Application.Current.FindResource("Skin02_Header_FontFamily");
      FontWeight hw               = (FontWeight)Application.Current.FindResource("Skin02_Default_FontWeight");
      FontStyle  hs               = (FontStyle) Application.Current.FindResource("Skin02_GroupHeader_FontStyle");

      _headerFontSize             = (double)Application.Current.FindResource("Skin02_GroupHeader_FontSize");
      _headerTypeFace             = new Typeface(hf, hs, hw, FontStretches.Medium);

      // get sub header font info
      FontFamily hfs              = (FontFamily)Application.Current.FindResource("Skin02_Default_FontFamily");
      FontWeight hws              = (FontWeight)Application.Current.FindResource("Skin02_Default_FontWeight");
      FontStyle  hss              = (FontStyle) Application.Current.FindResource("Skin02_Default_FontStyle");

      _subHeaderFontSize          = (double)Application.Current.FindResource("Skin02_Propertyview_FontSize");
      _subHeaderTypeFace          = new Typeface(hfs, hss, hws, FontStretches.Medium);

      _collapsedGeometry = new StreamGeometry();
      using (StreamGeometryContext ctx = _collapsedGeometry.Open()) {
        ctx.BeginFigure(new Point(0, -5), true, true);
        ctx.LineTo(new Point(5, 0), false, false);
        ctx.LineTo(new Point(0, 5), false, false);
      }
      _collapsedGeometry.Freeze();

      _expandedGeometry = new StreamGeometry();
      using (StreamGeometryContext ctx = _expandedGeometry.Open()) {
        ctx.BeginFigure(new Point(-5, -2.5), true, true);
        ctx.LineTo(new Point(5, -2.5), false, false);
        ctx.LineTo(new Point(0, 2.5), false, false);
      }
      _expandedGeometry.Freeze();

      // The collapsed bounds (0,-5)-(5,5) and the expanded bounds (-5,-2.5)-(5,2.5) combine into
      // (-5,-5) with size 10x10, centred on the arrow origin.
      _expandArrowBounds = _collapsedGeometry.Bounds;
      _expandArrowBounds.Union(_expandedGeometry.Bounds);
    }

    public bool IsPointOverExpandArrow(Point p) {
      return _expandArrowRect.Contains(p);
    }

    public void Draw(DrawingContext dc, BrowserSortKey groupKey, string groupDesc, bool isCollapsed, int itemCount, int selectedCount, Size size, double verticalOffset) {
      // A zero-sized header draws nothing and leaves the previous arrow hit area unchanged.
      if (size.Width == 0.0 || size.Height == 0.0)
        return;

      // The group descriptions coming from the ItemsGroupingView are using '/' as path separator.
      // We need to convert it to the Windows version before parsing and displaying.
      // Some of the group descriptions are file paths.

      groupDesc = FilePathHelper.GetDisplayPathName(groupDesc.Replace('/', '\\')); // strip on UNC if needed
      groupDesc = groupDesc.Replace('/', System.IO.Path.DirectorySeparatorChar);

      Brush      bgBrush     = IsActive ? _activeBgBrush : _bgBrush;
      Pen        borderPen   = IsActive ? _borderPen : _borderPen;
      
      double     topMargin   = 0.0;
      double     bottomMargin= 2.0;
      double     leftMargin  = 0.0;
      double     rightMargin = 0.0;

      // The body keeps the full width but leaves a gap of bottomMargin below it. For example, a
      // size of 300x24 gives a 300x22 body.
      Size       bSize        = new Size(Math.Max(0.0, size.Width - rightMargin), Math.Max(0.0, size.Height - topMargin - bottomMargin));

      double     top          = verticalOffset + topMargin;

      // The shadow is drawn first so the background rectangle paints over it.
      if (_drawShadow)
        dc.DrawRectangle(_shadowBrush, null, new Rect(new Point(leftMargin + rightMargin, verticalOffset + topMargin + rightMargin), bSize));

      dc.DrawRectangle(bgBrush, borderPen, new Rect(new Point(leftMargin, verticalOffset + topMargin), bSize));

      // The arrow sits 15 units in from the left and is centred vertically. For example, top 100
      // with a body height of 22 gives the origin (15, 111).
      Point arrowOrigin = new Point(leftMargin + 15, top + bSize.Height * 0.5);
      // With that origin, the hit rectangle becomes (10, 106, 10, 10).
      _expandArrowRect = new Rect(arrowOrigin.X + _expandArrowBounds.X, arrowOrigin.Y + _expandArrowBounds.Y, _expandArrowBounds.Width, _expandArrowBounds.Height);
      TranslateTransform arrowTransform = new TranslateTransform(arrowOrigin.X, arrowOrigin.Y);
      arrowTransform.Freeze();
      dc.PushTransform(arrowTransform);
      dc.DrawGeometry(_expandArrowBrush, null, isCollapsed ? _collapsedGeometry : _expandedGeometry);
      dc.Pop();

      double   hHeight;   // main header height
      int      starCount = 0;   // how many starts to render in the main header
      string   path = "";

      // A rating group description is expected to be a number. Text that fails to parse leaves
      // starCount at 0, which shows the translated "not rated" string instead of stars.
      if (groupKey == BrowserSortKey.Rating) {
        try {
          starCount = Int32.Parse(groupDesc);
        }
        catch (FormatException ) { 
        }
        if (starCount == 0)
          groupDesc = (String)Application.Current.FindResource("notRatedString");
      }

      else if (groupKey == BrowserSortKey.CreationDate 
            || groupKey == BrowserSortKey.ModifiedDate) {
        // For date groups, the last path segment becomes the title and everything before it
        // becomes the path shown to the right. For example, "A\B\C\" becomes the title "C" with
        // the path "A\B".
        groupDesc = groupDesc.TrimEnd(Path.DirectorySeparatorChar);
        int pos = groupDesc.LastIndexOf(Path.DirectorySeparatorChar);
        if (pos >= 0 && pos < groupDesc.Length - 1) {
          path      = groupDesc.Substring(0, pos);
          groupDesc = groupDesc.Substring(pos + 1);
        }
      }
      else if (groupKey == BrowserSortKey.Project 
            || groupKey == BrowserSortKey.Collections) {
        // Empty segments are dropped. Exactly two segments are swapped and joined with a space, so
        // "X\Y" shows as "Y X". Any other count shows "????".
        string[] words = groupDesc.Split(new Char[]{Path.DirectorySeparatorChar}, StringSplitOptions.RemoveEmptyEntries);
        if (words.Length == 2) {
            groupDesc = words[1] + " " + words[0];
        }
        else{
            groupDesc = "????";
        }
      }

      FormattedText    text = null;
      double starheight = 0;
      double starwidth = 0;
      // Stars are 14 units each, so 3 stars reserve 42 units of width. Without stars, the measured
      // title sets both the height and the width.
      if (starCount > 0) {
        hHeight =     14.0;  // size of a star
        starwidth =   hHeight * starCount;
      }
      else {
        text = new FormattedText(groupDesc, CultureInfo.CurrentCulture, FlowDirection.LeftToRight, _headerTypeFace, _headerFontSize, _text1Brush);
        hHeight = text.Height; // standard height of a group, used for other calculation even with starHeader
        starwidth = text.Width;
      }

      // The translated pattern receives the item count and the selected count, in that order.
      String  subHeaderText = String.Format(StringTranslator.GetString("groupHeaderStatusString"), itemCount, selectedCount);
      FormattedText    subTextL = new FormattedText(subHeaderText, CultureInfo.CurrentCulture, FlowDirection.LeftToRight, _subHeaderTypeFace, _subHeaderFontSize, _text2Brush);

      // The font size difference shifts the smaller subheader text down so it lines up below the
      // header's top.
      double     vDistance  = _headerFontSize - _subHeaderFontSize;
      // The label starts 15 units right of the arrow centre (x = 30) and is centred vertically on
      // the header height.
      Point labelPoint  = new Point(arrowOrigin.X + 15, top + 0.5 * (bSize.Height - hHeight - starheight));
      Point subPointR   = new Point(labelPoint.X , labelPoint.Y + subTextL.Height + vDistance);

      // The count text is right-aligned 10 units from the edge. It is drawn only if it starts past
      // the end of the title or stars. For example, a body width of 300 and a count width of 80
      // give 210, which is drawn when 30 plus the title width is under 210.
      double valR = bSize.Width - subTextL.Width - 10;

      if (valR > labelPoint.X + starwidth) {
        dc.DrawText(subTextL, new Point(valR, labelPoint.Y + vDistance));
      }
      
      if (starCount > 0) {
        // The stars are drawn 4 units shorter than the 14-unit slot, so they are 10 units high.
        _ratingStars.Height = hHeight - 4;
        _ratingStars.Draw(dc, new Point(labelPoint.X, labelPoint.Y), starCount, _text1Brush, null);
      }
      else {
        // The title is limited to the width right of the label and to about one line of height, so
        // long titles are cut off rather than wrapping into the counts.
        text.MaxTextWidth = Math.Max(0.0, bSize.Width - labelPoint.X);
        text.MaxTextHeight = 1.5 * _headerFontSize;
        dc.DrawText(text, labelPoint);

        if (!String.IsNullOrEmpty(path)) {
          FormattedText pathText = new FormattedText(path, CultureInfo.CurrentCulture, FlowDirection.LeftToRight, _subHeaderTypeFace, _subHeaderFontSize, _text2Brush);
          pathText.MaxTextHeight = 1.5 * _subHeaderFontSize;
          // The path starts at 30% of the body width past the label, or 10 units after the title
          // if that is further right. It ends 10 units before the counts and is skipped if fewer
          // than 10 units remain. For example, width 300, label x 30 and title width 40 give a
          // start of 120 and a width of 300-120-80-10 = 90.
          double valL2 = text.Width + labelPoint.X + 10;

          // We want the path to start at 1/3 of the Body size but not before the headergroup ends
          double valL = Math.Max(0.3 * bSize.Width + labelPoint.X, valL2);
          double width = bSize.Width - valL - subTextL.Width - 10;
          if (width > 10) {
            pathText.MaxTextWidth = width;
            dc.DrawText(pathText, new Point(valL, labelPoint.Y + vDistance));
          }
        }
      }
    }
  }
}
