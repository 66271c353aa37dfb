/*
 * Builds fixed-length TPO profiles on minute-bar charts and paints them as coloured blocks, one
 * run of bars per profile. OnBarUpdate opens a new profile when none exists, when the bar index
 * reaches nextStartIndex, or on the first tick of a session's first bar; it then feeds every
 * tick's bar low, high and close to AddPrint and stretches the current profile's EndBar. Plot
 * walks the profiles list in creation order, clears naked POCs that later profiles trade through,
 * and draws level markers, POC lines, TPO blocks, an outline and a summary for each. OnStartUp
 * creates the shared brushes, pen and font and can blank the chart's bar colours; OnTermination
 * disposes those objects and puts the saved colours back. A zero refID, which OnStartUp sets for
 * non-minute bars, turns off both updating and plotting.
 */
namespace NinjaTrader.Indicator {
  using System;
  using System.Collections.Generic;
  using System.Drawing;
  using System.Drawing.Drawing2D;
  using System.Drawing.Text;
  using System.IO;
  using System.Windows;
  using System.ComponentModel;
  using System.Xml.Serialization;
  using NinjaTrader.Cbi;
  using NinjaTrader.Data;
  using NinjaTrader.Gui.Chart;

  /// <summary>
  /// This indicator maintains a time/price matrix (TPO profile) for runs of bars.  This implementation allows you to
  /// select an arbitrary profile length (number of bars); a new profile is started once that many bars have passed
  /// or a new session begins.
  /// </summary>
  [Description("")]
  public sealed class AcmeTPOIntraday : AcmeTPOBase {

    #region Declarations

    /// <summary>
    /// Sets how many primary-series bars each profile spans. CreateProfile adds it to the anchor
    /// bar to get nextStartIndex, and SetPeriodCount copies it into a profile's PeriodCount, the
    /// divisor of the colour gradient. The setter raises 0 or negative input to 1, so the start
    /// index always moves forward; with 1, every bar gets its own profile.
    /// </summary>
    [Category("Parameters")]
    [Description("The number of bars to be included in the profile. This value can be used to control the total profile duration.")]
    [Gui.Design.DisplayName("1. Profile - Period")]
    public int ProfileBarLength {
        get { return profileLength; }
        set { profileLength = Math.Max(1, value); }
    } int profileLength = 10;

    [Description("This sets the width (in pixels) of the TPO block.")]
    [Gui.Design.DisplayName("1. Profile - TPO Block Size")]
    [Category("Parameters")]
    public int TPOBlockWidth {
        get { return tpoBlockWidth; }
        // Values below 1 become 1. OnStartUp also uses this as the pixel size of the bracket font,
        // and Plot measures an "O" in that font to get the block width of intraday profiles.
        set { tpoBlockWidth = Math.Max(1, value); }
    }

    [Description("The number of prices which should be assigned to each level in the profile. This setting allows "
      + "prices to be grouped to make letter-based profiles easier to read, at the cost of profile shape '" 
      + "resolution.' NOTE: This value will automatically be set to 1 for long-term profile.")]
    [Category("Parameters")]
    [Gui.Design.DisplayName("1. Profile - Prices Per Level")]
    public int TicksPerLevel {
        get { return ticksPerLevel; }
        // Values below 1 become 1. The value goes into each new ATPOProfile, and Plot multiplies
        // it by TickSize to get how tall one level's block is.
        set { ticksPerLevel = Math.Max(1, value); }
    }

    [Category("Parameters")]
    [Description("The value area percentage. Valid values are 1 - 99.")]
    [Gui.Design.DisplayName("1. Profile - Value Area, Percentage")]
    public float ValueAreaWidth {
        get { return vaWidth; }
        // Clamped into 1..99, so 0.5 becomes 1 and 150 becomes 99.
        set { vaWidth = Math.Min(Math.Max(1, value), 99); }
    }

    [Category("Parameters")]
    [Description("The style of the session profile level lines.")]
    [Gui.Design.DisplayName("2. Style - Level Line")]
    public DashStyle LevelStyle {
        get { return levelStyle; }
        set { levelStyle = value; }
    }

    [Description("The thickness of the session profile level lines.")]
    [Gui.Design.DisplayName("2. Style - Level Line, Thickness")]
    [Category("Parameters")]
    public int LevelThickness {
        get { return levelThickness; }
        set { levelThickness = value; }
    }

    [Description("The opacity of the session profile level lines. Valid range is 0 to 255.")]
    [Category("Parameters")]
    [Gui.Design.DisplayName("2. Style - Level Line, Opacity")]
    public int LevelOpacity {
        get { return levelOpacity; }
        // Negative input becomes 0. The value is the alpha that AcmeColor.Create gets for the
        // outline pen and for the POC lines.
        set { levelOpacity = Math.Max(0, value);}
    }

    [Description("Controls the display of price levels next to the session level labels.")]
    [Gui.Design.DisplayName("2. Style - Labels, Level Prices")]
    [Category("Parameters")]
    public ATPOLevelPriceStyle LevelPriceStyle {
        get { return levelPriceStyle; }
        set { levelPriceStyle = value; }
    }

    [Description("Sets spectrum of colors to use with TPOs. Schemes can be one of the built-in specrums, a " 
      + "single color or one of your own.")]
    [Category("Parameters")]
    [Gui.Design.DisplayName("2. Style - TPO Display, Color Scheme")]
    public ATPOIColorScheme TPOColorScheme {
        get { return colorScheme; }
        set { colorScheme = value; }
    }

    [Description("Set to true to allow extended price levels such as naked POCs to extend all the way to the " 
      + "right side of the chart, even if the right margin value is set to a value greater than zero.")]
    [Category("Parameters")]
    [Gui.Design.DisplayName("2. Style - Ignore Right Margin")]
    public bool IgnoreRightMargin {
        get { return ignoreRightMargin; }
        set { ignoreRightMargin = value; }
    }

    [Category("Parameters")]
    [Description("Sets the size (in pixels) of the font used to create the profile summaries.")]
    [Gui.Design.DisplayName("2. Style - Font Size, Summary")]
    public float SummaryFontSize {
        get { return summaryFontSize; }
        set { summaryFontSize = value; }
    }

    [Description("This sets the size (in pixels) of the font used to create the profile level labels.")]
    [Category("Parameters")]
    [Gui.Design.DisplayName("2. Style - Font Size, Labels")]
    public float LabelFontSize {
        get { return labelFontSize; }
        set { labelFontSize = value; }
    }

    [Description("Set true to display an outline around the profile range, false to hide")]
    [Category("Parameters")]
    [Gui.Design.DisplayName("3. Show - Profile Outline")]
    public bool ShowBoundingBox {
        get { return showBoundingBox; }
        set { showBoundingBox = value; }
    }

    [Description("Set to true to display the high, midpoint and low markers on the profile, false to hide.")]
    [Category("Parameters")]
    [Gui.Design.DisplayName("3. Show - Level Marker, High/Mid/Low")]
    public bool ShowMarkerHiMidLo {
        get { return showMarkerHiMidLo; }
        set { showMarkerHiMidLo = value; }
    }

    [Description("Set to true to display the POC level marker.")]
    [Category("Parameters")]
    [Gui.Design.DisplayName("3. Show - Level Marker, POC")]
    public bool ShowMarkerVPOC {
        get { return showMarkerVPOC; }
        set { showMarkerVPOC = value; }
    }

    [Description("Set to true to display the VPOC level marker, false to hide.")]
    [Category("Parameters")]
    [Gui.Design.DisplayName("3. Show - Level Marker, Value Area")]
    public bool ShowMarkerValueArea {
        get { return showMarkerValueArea; }
        set { showMarkerValueArea = value; }
    }

    [Description("Set true to show the value area in the colors you specify.")]
    [Category("Parameters")]
    [Gui.Design.DisplayName("3. Show - Profile, Value Area")]
    public bool ShowValueArea {
        get { return showValueArea; }
        set { showValueArea = value; }
    }

    [Description("Set to true to show the profile summary, false to hide.")]
    [Category("Parameters")]
    [Gui.Design.DisplayName("3. Show - Profile, Summary")]
    public bool ShowSummary {
        get { return showSummary; }
        set { showSummary = value; }
    }

    [Description("Set true to show naked POCs, based on the RTH session. Note that this parameter is affected by " 
      + "the 'Render All' setting.")]
    [Category("Parameters")]
    [Gui.Design.DisplayName("3. Show - Naked POCs")]
    public bool ShowNakedPOCs {
        get { return showNakedPOCs; }
        set { showNakedPOCs = value; }
    }

    [Description("Set true to show naked VPOCs price labels, if naked VPOCs are shown.")]
    [Category("Parameters")]
    [Gui.Design.DisplayName("3. Show - Naked POCs, Price Labels")]
    public bool ShowNakedPOCPrices {
        get { return showNakedPOCPrices; }
        set { showNakedPOCPrices = value; }
    }

    [Description("Set to false to hide the chart bars, true to show.")]
    [Category("Parameters")]
    [Gui.Design.DisplayName("3. Show - Price Bars")]
    public bool ShowPriceBars {
        get { return showPriceBars; }
        // When false, OnStartUp saves the chart's bar colours and makes them transparent, and
        // OnTermination restores them.
        set { showPriceBars = value; }
    }

    [Description("The color of the high, midpoint and low of profile levels.")]
    [Gui.Design.DisplayName("0. Color - High/Mid/Low")]
    [Category("Parameters")]
    public Color HMLColor {
        get { return hmlColor; }
        set { hmlColor = value; }
    }
    /// <summary>
    /// Each Browsable(false) string property mirrors the Color property above it through
    /// SerializableColor, so the colour can be saved and reloaded as text while only the Color
    /// shows in the property grid.
    /// </summary>
    [Browsable(false)]
    public string HMLColorSerialize {
        get { return NinjaTrader.Gui.Design.SerializableColor.ToString(hmlColor); }
        set { hmlColor = NinjaTrader.Gui.Design.SerializableColor.FromString(value); }
    }

    [Description("The color profile summary, if shown.")]
    [Category("Parameters")]
    [Gui.Design.DisplayName("0. Color - Summary")]
    public Color SummaryColor {
        get { return summaryColor; }
        set { summaryColor = value; }
    }
    [Browsable(false)]
    public string SummaryColorSerialize {
        get { return NinjaTrader.Gui.Design.SerializableColor.ToString(summaryColor); }
        set { summaryColor = NinjaTrader.Gui.Design.SerializableColor.FromString(value); }
    }

    [Description("The color of the profile range outline, if shown.")]
    [Category("Parameters")]
    [Gui.Design.DisplayName("0. Color - Box Color")]
    public Color BoundingBoxColor {
        get { return boundingBoxColor; }
        set { boundingBoxColor = value; }
    }
    [Browsable(false)]
    public string BoundingBoxColorSerialize {
        get { return NinjaTrader.Gui.Design.SerializableColor.ToString(boundingBoxColor); }
        set { boundingBoxColor = NinjaTrader.Gui.Design.SerializableColor.FromString(value); }
    }

    [Description("A special color can be assigned to the first TPO of the profile for easy finding. Set to " 
      + "'Transparent' to use the regular color for this TPO.")]
    [Category("Parameters")]
    [Gui.Design.DisplayName("0. Color - Profile, Opening TPO")]
    public Color OpenTPOColor {
        get { return openTPOColor; }
        // Plot uses this colour only while its alpha is above zero, so Transparent falls back to
        // the block's normal colour.
        set { openTPOColor = value; }
    }
    [Browsable(false)]
    public string OpenTPOColorSerialize {
        get { return NinjaTrader.Gui.Design.SerializableColor.ToString(openTPOColor); }
        set { openTPOColor = NinjaTrader.Gui.Design.SerializableColor.FromString(value); }
    }

    [Description("The color of the Point Of Control for the profile as well as naked POC lines, if shown.")]
    [Gui.Design.DisplayName("0. Color - Profile, POC")]
    [Category("Parameters")]
    public Color POCColor {
        get { return pocColor; }
        set { pocColor = value; }
    }
    [Browsable(false)]
    public string POCColorSerialize {
        get { return NinjaTrader.Gui.Design.SerializableColor.ToString(pocColor); }
        set { pocColor = NinjaTrader.Gui.Design.SerializableColor.FromString(value); }
    }


    [Description("The 'destination color,' or the color of the last TPOs of the profile value area.")]
    [Category("Parameters")]
    [Gui.Design.DisplayName("0. Color - Profile, Value Area End")]
    public Color VAEndColor {
      get { return vaEndColor; }
      set { vaEndColor = value; }
    }
    [Browsable(false)]
    public string VAEndColorSerialize {
      get { return NinjaTrader.Gui.Design.SerializableColor.ToString(vaEndColor); }
      set { vaEndColor = NinjaTrader.Gui.Design.SerializableColor.FromString(value); }
    }

    [Description("The 'origin color,' or the color of the first TPOs of the profile value area.")]
    [Category("Parameters")]
    [Gui.Design.DisplayName("0. Color - Profile, Value Area Start")]
    public Color VAStartColor {
      get { return vaStartColor; }
      set { vaStartColor = value; }
    }
    [Browsable(false)]
    public string VAStartColorSerialize {
      get { return NinjaTrader.Gui.Design.SerializableColor.ToString(vaStartColor); }
      set { vaStartColor = NinjaTrader.Gui.Design.SerializableColor.FromString(value); }
    }


    [Description("The 'destination color,' or the color of the last TPOs of the profile.")]
    [Gui.Design.DisplayName("0. Color - Profile, Session End")]
    [Category("Parameters")]
    public Color EndColor {
        get { return endColor; }
        set { endColor = value; }
    }
    [Browsable(false)]
    public string EndColorSerialize {
        get { return NinjaTrader.Gui.Design.SerializableColor.ToString(endColor); }
        set { endColor = NinjaTrader.Gui.Design.SerializableColor.FromString(value); }
    }

    [Description("The 'origin color,' or the color of the first TPOs of the profile.")]
    [Gui.Design.DisplayName("0. Color - Profile, Session Start")]
    [Category("Parameters")]
    public Color StartColor {
        get { return startColor; }
        set { startColor = value; }
    }
    [Browsable(false)]
    public string StartColorSerialize {
        get { return NinjaTrader.Gui.Design.SerializableColor.ToString(startColor); }
        set { startColor = NinjaTrader.Gui.Design.SerializableColor.FromString(value); }
    }

    [Category("Acme Market Analytics")]
    [Description("The version of this indicator or study.")]
    [XmlIgnore]
    public string Version {
        // Computed from the runtime type on every read and marked XmlIgnore, so it is never stored
        // with the settings.
        get { return AcmeVersion.ForType(GetType()); }
    }

    [Description("Summary of your current license information.")]
    [Gui.Design.DisplayName("License Summary")]
    [XmlIgnore]
    [Category("Acme Market Analytics")]
    public string Summary {
        get { return L2Cache.Summary; }
    }
    #endregion

    #region Overrides

    // This study's defaults are set when it is created, so that the user's settings, applied
    // before Initialize, are kept.
    public AcmeTPOIntraday() {
      showPriceBars = true;
      showNakedPOCPrices = true;
      showNakedPOCs = true;
      tpoBlockWidth = 5;
    }

    protected override void Initialize() {
      base.Initialize();

      subclassed = true;


      // Draws on the price panel and only on charts.
      Overlay = true;
      ChartOnly = true;

      // Per-tick updates let the current profile grow while a bar forms, and OnBarUpdate needs
      // FirstTickOfBar to spot a session's opening bar.
      CalculateOnBarClose = false;

      // With zero required bars, the CurrentBars guard in OnBarUpdate lets even the first bar
      // through.
      BarsRequired = 0;

      ZOrder = -1;
    }

    protected override void OnStartUp() {
      base.OnStartUp();

      // Leaving here skips creating every GDI object; the zero refID makes Plot and OnBarUpdate do
      // nothing, and OnTermination checks each object for null.
      if (Bars.BarsType.PeriodType != PeriodType.Minute) {
        refID = 0;
        DrawTextFixed("TPOIntradayWarning", "The Acme TPO Intraday study can only be used on Minute bars.",
          TextPosition.Center);
        return;
      }

      // Set again at startup so that OnBarUpdate still sees every tick even if the value changed
      // after Initialize.
      CalculateOnBarClose = false;

      // The original colours are copied out before being overwritten, and priceBarsHidden records
      // this, so OnTermination only restores colours that were actually replaced.
      if (!showPriceBars) {
        clrUp = ChartControl.UpColor;
        clrDown = ChartControl.DownColor;
        clrBarColor = ChartControl.ChartStyle.Pen.Color;
        clrBarColor2 = ChartControl.ChartStyle.Pen2.Color;

        ChartControl.UpColor = clrTransparent;
        ChartControl.DownColor = clrTransparent;
        ChartControl.ChartStyle.Pen.Color = clrTransparent;
        ChartControl.ChartStyle.Pen2.Color = clrTransparent;
        priceBarsHidden = true;
      }

      // One brush serves every TPO block; Plot sets its Color before each FillRectangle, so the
      // starting Empty colour is never drawn.
      tpoBrush = new SolidBrush(Color.Empty);
      summaryBrush = new SolidBrush(summaryColor);
      boundingBoxPen = new Pen(AcmeColor.Create(levelOpacity, boundingBoxColor), levelThickness);
      boundingBoxPen.DashStyle = levelStyle;
      bracketBrush = new SolidBrush(bracketLetterColor);
      bracketFont = new Font("Lucida Console", tpoBlockWidth,
        (bracketFontBold ? System.Drawing.FontStyle.Bold : System.Drawing.FontStyle.Regular), GraphicsUnit.Pixel);
    }

    /// <summary>
    /// Objects can be null here when startup returned early for non-minute bars, hence each null
    /// check before Dispose.
    /// </summary>
    protected override void OnTermination() {
      if (tpoBrush != null) tpoBrush.Dispose();
      if (summaryBrush != null) summaryBrush.Dispose();
      if (boundingBoxPen != null) boundingBoxPen.Dispose();
      if (bracketBrush != null) bracketBrush.Dispose();
      if (bracketFont != null) bracketFont.Dispose();

      if (priceBarsHidden) {
        ChartControl.UpColor = clrUp;
        ChartControl.DownColor = clrDown;
        ChartControl.ChartStyle.Pen.Color = clrBarColor;
        ChartControl.ChartStyle.Pen2.Color = clrBarColor2;
      }

      base.OnTermination();
    }

    protected override void OnBarUpdate() {
      // idx is the bar index of the primary series, which is what profile anchors, EndBar and
      // nextStartIndex are measured in.
      if (refID != 0 && (CurrentBars[BarsInProgress] >= BarsRequired)) {
        int idx = CurrentBars[0];

        // The FirstTickOfBar check makes the session trigger fire once per opening bar, not on
        // every tick of it. After a profile is made, nextStartIndex moves on by profileLength, so
        // later ticks of the same bar do not start another. For example, with a length of 10, a
        // profile anchored at bar 100 sets the next start to 110, and bar 110 starts a new one.
        if ((current == null) || (idx >= nextStartIndex) || (FirstTickOfBar && Bars.FirstBarOfSession)) {
          // Start and end are both the bar's time, so the duration given to the profile is zero,
          // and every profile is flagged RTH, which puts all of them into naked-POC tracking.
          CreateProfile(idx, idx, Time[0], Time[0], Open[0], tickDecimals, true);
        }

        AddPrint(Time[0], Low[0], High[0], Close[0], idx, idx);

        // Keeping EndBar at the newest bar makes Plot's endX reach the bar now forming.
        if (current != null) current.EndBar = idx;
      }
    }

    /// <summary>
    /// Sets the next start index, builds the profile and makes it current. IsFirstOnChart is read
    /// before current is replaced, so only the very first profile gets it. Each profile starts with
    /// a naked POC and is appended, so the list stays in anchor order.
    /// </summary>
    private void CreateProfile(int anchor, int periodAnchor,
      DateTime start, DateTime end, double open, int td, bool isRTH) {

      nextStartIndex = anchor + profileLength;

      var profile = new ATPOProfile(Instrument.MasterInstrument, td, ticksPerLevel, (end - start),
        ibDuration, 0, anchor, periodAnchor, start, end) {
        EndBar = anchor,
        Open = open,
        IsFirstOnChart = (current == null),
        IsRTH = isRTH,
        IsPOCNaked = true,
        ValueAreaWidth = vaWidthScaled
      };

      profiles.Add(profile);
      current = profile;
    }

    /// <summary>
    /// Smoothing and text settings are saved and restored in finally. Any exception is printed and
    /// logged rather than rethrown, so base.Plot still runs. isFirstRendering is cleared after the
    /// first pass, so only that first pass processes every profile without culling.
    /// </summary>
    public override void Plot(Graphics graphics, Rectangle bounds, double min, double max) {
      if (refID == 0 || current == null) {
        return;
      }

      SmoothingMode savedSmoothingMode = graphics.SmoothingMode;
      graphics.SmoothingMode = SmoothingMode.AntiAlias;

      TextRenderingHint savedHint = graphics.TextRenderingHint;
      graphics.TextRenderingHint = TextRenderingHint.ClearTypeGridFit;

      try {
        List<TPO> tpos = null;
        ATPOProfile profile = null;

        // Measured once per paint, because the intraday block width depends only on the font.
        var charSize = graphics.MeasureString("O", bracketFont);

        for (int pIdx = 0; pIdx < profiles.Count; pIdx++) {
          profile = profiles[pIdx];

          // PeriodCount is filled in lazily the first time a profile is painted, so GetPeriodColor
          // never gets a zero divisor from a new profile.
          if (profile.PeriodCount == 0)
            SetPeriodCount(profile);

          float width = 0;

          // Intraday profiles size each block to the width of one "O" in the bracket font. Otherwise
          // 90% of a bar's spacing is shared among PeriodMax blocks, with a minimum of 1 pixel.
          // For example, a BarSpace of 10 and a PeriodMax of 3 gives 3 pixels per block.
          if (profileTerm == ProfileTerm.Intraday)
            width = (int)charSize.Width;
          else
            width = Math.Max(1, (ChartControl.BarSpace * 0.9f) / profile.PeriodMax);

          float startX = 0;
          float endX = 0;

          // Turns the profile's anchor and end bars into pixel x positions.
          GetProfileX(profile, ref startX, ref endX);

          // After the first paint, profiles are culled. Because the list is in anchor order, one
          // that starts past the right edge, or at or after the last painted bar unless the right
          // margin is ignored, ends the loop. Profiles left of the view are skipped unless
          // renderAll is set. The first paint skips nothing, so every profile passes through
          // naked-POC tracking once.
          if (!isFirstRendering) {
            if ((startX > bounds.Right) || (!ignoreRightMargin && profile.AnchorBar >= LastBarIndexPainted)) break;
            if (!renderAll && (startX < 0)) continue;
          }

          if (profile.IsRTH) {
            // The dictionary is keyed by list index and holds profiles whose POC has not been
            // traded through yet.
            if (profile.IsPOCNaked && !nakedPOCs.ContainsKey(pIdx))
              nakedPOCs.Add(pIdx, profile);

            int[] nakedIndexes = new int[nakedPOCs.Count];
            // The keys are copied to an array first, because removing entries from a Dictionary
            // while enumerating its Keys throws.
            nakedPOCs.Keys.CopyTo(nakedIndexes, 0);
            foreach (int nakedIndex in nakedIndexes) {
              var prior = nakedPOCs[nakedIndex];
              double pocPrice = prior.POC;

              // Only earlier profiles can be cleared. A profile's own range always contains its
              // own POC, so without the nakedIndex < pIdx check every POC would be marked touched
              // as soon as it was added.
              if (nakedIndex < pIdx && pocPrice >= profile.Low && pocPrice <= profile.High) {
                // Clearing is permanent. For example, a prior POC at 100.5 and a current range of
                // 100 to 101 marks it touched, and it is not drawn as naked again.
                prior.IsPOCNaked = false;
                nakedPOCs.Remove(nakedIndex);
              }
            }
          }

          float x = startX;

          // In Bars style, labels for the first profile on the chart move one block width left of
          // its start.
          if (displayStyle == ATPODisplayStyle.Profile)
            x = startX;
          else if (displayStyle == ATPODisplayStyle.Bars)
            x = startX - ((profile.IsFirstOnChart) ? width : 0);

          if (showMarkerHiMidLo) {
            DrawProfileLevel(graphics, profile.High, hmlColor, "H", x, startX, endX,
              (profile == current), false);
            DrawProfileLevel(graphics, profile.Mid, hmlColor, "Mid", x, startX, endX,
              (profile == current), false);
            DrawProfileLevel(graphics, profile.Low, hmlColor, "L", x, startX, endX,
              (profile == current), false);
          }

          // Naked POCs are extended only after the first paint, because during that pass a profile
          // is drawn before the later profiles in the same loop have checked whether they touch
          // its POC.
          if (showNakedPOCs && !isFirstRendering && profile.IsPOCNaked) {
            // The naked line runs from the profile's start to the right edge of the panel, less
            // the chart's right margin unless that margin is ignored.
            int marginRight = ignoreRightMargin ? 0 : ChartControl.BarMarginRight;
            float pocY = ChartControl.GetYByValue(this, profile.POC);
            levelPen.Color = AcmeColor.Create(levelOpacity, pocColor);

            graphics.DrawLine(levelPen, startX, pocY, (bounds.Right - marginRight), pocY);

            if (showMarkerVPOC)
              DrawProfileLevel(graphics, profile.POC, pocColor, "POC", x,
                startX, endX, (profile == current), false);

            if (showNakedPOCPrices) {
              RenderExtendedLineLabel(graphics, bounds, profile.POC, pocColor, summaryBrush.Color);
            }
          } else {
            // A touched POC, or any POC when naked lines are off, gets a line only across the
            // profile's own width.
            float pocY = ChartControl.GetYByValue(this, profile.POC);
            levelPen.Color = AcmeColor.Create(levelOpacity, pocColor);
            graphics.DrawLine(levelPen, startX, pocY, endX, pocY);

            if (showMarkerVPOC) {
              DrawProfileLevel(graphics, profile.POC, pocColor, "POC", x, startX, endX,
                (profile == current), true);
            }
          }

          if (showValueArea && showMarkerValueArea) {
            DrawProfileLevel(graphics, profile.VAHigh, vaColor, "VAH", x, startX, endX,
              (profile == current), false);
            DrawProfileLevel(graphics, profile.VALow, vaColor, "VAL", x, startX, endX,
              (profile == current), false);
          }

          float minY = bounds.Bottom;
          float maxY = bounds.Top;

          // Every level is drawn as a row of blocks, one per TPO, from left to right starting at
          // startX.
          foreach (int level in profile.Levels.Keys) {
            double price = PriceForLevel(level);
            double top = price + TickSize * ticksPerLevel;
            // bottom works out to price again, so a level spans from half a tick above its top price
            // down to half a tick below its bottom price. With 2 prices per level, a tick of 0.25 and
            // price = 100, the block runs from 100.375 down to 99.875, covering the prices 100 and
            // 100.25.
            double bottom = top - ticksPerLevel * TickSize;

            // y is the block's top edge, half a tick above the level's upper price.
            float y = ChartControl.GetYByValue(this, top - TickSize / 2d);
            // rectHeight is a height relative to y, not an absolute y value.
            float rectHeight = ChartControl.GetYByValue(this, bottom - TickSize / 2d) - y;

            // block counts TPOs in this row, so with a width of 5 the fourth block (block 3)
            // starts at startX + 15.
            int block = 0;

            tpos = profile.Levels[level];

            foreach (TPO tpo in tpos) {
              Color baseColor = startColor;

              // The colour depends on the row: the POC row, rows inside the value area, then the
              // rest. Computed colours are cached on the TPO, with Color.Empty meaning not yet
              // cached, so the gradient is worked out once per TPO. The POC row under the Normal
              // scheme always takes pocColor.
              if (level == LevelForPrice(profile.POC)) { // POC
                if (colorScheme == ATPOIColorScheme.Normal)
                  baseColor = pocColor;
                else {
                  baseColor = GetPeriodColor(profile.PeriodCount, tpo.Period, vaStartColor, vaEndColor);
                  tpo.ValueAreaColor = baseColor;
                }
              } else if (showValueArea && level >= LevelForPrice(profile.VALow) && level <= LevelForPrice(profile.VAHigh)) {
                if (tpo.ValueAreaColor != Color.Empty)
                  baseColor = tpo.ValueAreaColor;
                else {
                  baseColor = GetPeriodColor(profile.PeriodCount, tpo.Period, vaStartColor, vaEndColor);
                  tpo.ValueAreaColor = baseColor;
                }
              } else {
                if (tpo.ProfileColor != Color.Empty)
                  baseColor = tpo.ProfileColor;
                else {
                  baseColor = GetPeriodColor(profile.PeriodCount, tpo.Period, startColor, endColor);
                  tpo.ProfileColor = baseColor;
                }
              }

              // Only the first block in the row of the profile's opening price gets the opening
              // colour, and only when that colour is not fully transparent.
              tpoBrush.Color = (level == LevelForPrice(profile.Open) &&
                block == 0 && openTPOColor.A > 0) ? openTPOColor : baseColor;

              float tpoX = startX + (block * width);
              graphics.FillRectangle(tpoBrush, tpoX, y, width, rectHeight);
              block++;
            }

            // minY and maxY start at the panel's bottom and top, the opposite extremes, so the
            // first drawn level sets both; the outline then covers every row.
            minY = Math.Min(minY, y);
            maxY = Math.Max(maxY, y + rectHeight);
          }

          if (showBoundingBox) {
            graphics.DrawRectangle(boundingBoxPen, startX, minY, endX - startX, maxY - minY);
          }

          if (showSummary) {
            // Shows the profile's high-low range in points with two to four decimals, so a range
            // of 12.5 reads 12.50, plus the TPO count, 30 pixels below the lowest block.
            var summary = string.Format("↕{0:##0.00##}pts\n{1} tpos", (profile.High - profile.Low),
              profile.TotalTPOs);
            graphics.DrawString(summary, summaryFont, summaryBrush, startX, maxY + 30, leftFormat);
          }
        }
      } catch (Exception ex) {
        Print(ex.ToString());
        Log(ex.Message, LogLevel.Error);
      } finally {
        isFirstRendering = false;
        graphics.SmoothingMode = savedSmoothingMode;
        graphics.TextRenderingHint = savedHint;
      }

      base.Plot(graphics, bounds, min, max);
    }

    #endregion

    #region Utilities

    /// <summary>
    /// Negative indexes give "O". Otherwise the RTH or ETH starting offset is added, and the
    /// brackets length is subtracted once when the result runs past the end; with length L, an
    /// index of L + 2 becomes 2.
    /// </summary>
    private string BracketForIndex(int index, bool isRTH) {
      if (index < 0) return "O";

      if (isRTH) index += startBracketRTH;
      if (!isRTH) index += startBracketETH;

      if (index > Brackets.Length - 1) index -= Brackets.Length;

      return Brackets[index];
    }

    private void SetPeriodCount(ATPOProfile profile) {
      // Returns early once set, so repeat calls keep the first value.
      if (profile.PeriodCount != 0) return;

      profile.PeriodCount = profileLength;
    }

    #endregion

    #region Rendering

    /// <summary>
    /// Spectrum schemes cycle through a fixed palette by period, so period 7 with 5 colours picks
    /// index 2. The Normal scheme blends each ARGB channel linearly by period / periodCount,
    /// truncating toward zero and clamping to 0..255. For example, Gray (128) to White (255) at
    /// period 5 of 10 gives 128 + (int)(127 × 0.5) = 191 per colour channel; periods past
    /// periodCount extrapolate until the clamp stops them.
    /// </summary>
    private Color GetPeriodColor(int periodCount, int period, Color sc, Color ec) {
      if (colorScheme != ATPOIColorScheme.Normal) {
        Color[] spectrum = null;

        if (colorScheme == ATPOIColorScheme.SpectrumOne) spectrum = spectrum1;
        else if (colorScheme == ATPOIColorScheme.SpectrumTwo) spectrum = spectrum2;

        int index = (period % spectrum.Length);

        return spectrum[index];
      } else {
        double pct = (period / (double)periodCount);
        int aD = (int)((ec.A - sc.A) * (pct));
        int rD = (int)((ec.R - sc.R) * (pct));
        int gD = (int)((ec.G - sc.G) * (pct));
        int bD = (int)((ec.B - sc.B) * (pct));

        return Color.FromArgb(Math.Min(255, Math.Max(0, (sc.A) + aD)),
          Math.Min(255, Math.Max(0, (sc.R) + rD)),
          Math.Min(255, Math.Max(0, (sc.G) + gD)),
          Math.Min(255, Math.Max(0, (sc.B) + bD)));
      }
    }


    private void GetProfileX(ATPOProfile profile, ref float startX, ref float endX) {
      // For a null profile the ref values are left as the caller set them.
      if (profile == null) {
        return;
      }

      try {
        startX = ChartControl.GetXByBarIdx(BarsArray[0], profile.AnchorBar);
        endX = ChartControl.GetXByBarIdx(BarsArray[0], profile.EndBar);
      } catch (ArgumentException) { }
    }

    #endregion

    #region Variables

    /// <summary>
    /// Display defaults: the outline and summary start on, and the level markers start off.
    /// </summary>
    private bool showMarkerHiMidLo;
    private bool showMarkerVPOC;
    private bool showMarkerValueArea;
    private bool showBoundingBox = true;
    private bool showSummary = true;
    private ATPOIColorScheme colorScheme = ATPOIColorScheme.Normal;

    /// <summary>
    /// Default colours; the Normal gradient runs from startColor to endColor outside the value area
    /// and from vaStartColor to vaEndColor inside it.
    /// </summary>
    private Color startColor = Color.Gray;
    private Color endColor = Color.White;
    private Color vaStartColor = Color.DarkSlateBlue;
    private Color vaEndColor = Color.LightSlateGray;
    private Color openTPOColor = Color.OrangeRed;
    private Color pocColor = Color.Red;
    private Color vaColor = Color.Silver;
    private Color hmlColor = Color.Silver;
    private Color boundingBoxColor = Color.Silver;
    private Color bracketLetterColor = Color.Black;
    private Color summaryColor = Color.White;

    // Rendering
    private Font bracketFont;
    /// <summary>
    /// Created in OnStartUp, reused on every paint, and disposed in OnTermination.
    /// </summary>
    private SolidBrush tpoBrush;
    private SolidBrush bracketBrush;
    private SolidBrush summaryBrush;
    private Pen boundingBoxPen;
    /// <summary>
    /// True only after OnStartUp has replaced the chart's bar colours, so OnTermination knows to
    /// restore them.
    /// </summary>
    private bool priceBarsHidden;

    /// <summary>
    /// First bar index that starts a new profile. Its initial 0 does not matter, because the first
    /// bar also starts a profile when current is null.
    /// </summary>
    private int nextStartIndex = 0;

    #endregion
  }
} // namespace NinjaTrader.Indicator
