/*
 * Draws a running value-area channel on minute charts. OnBarUpdate opens a profile at each session
 * start, or an ETH profile and then an RTH profile when the chart session is longer than the
 * instrument's. AddPrint feeds each tick into the current profile and stores its POC, value area
 * high and value area low as a per-bar checkpoint. Plot joins the checkpoints of all profiles into
 * a filled channel with POC, high, low and optional extension lines, plus the previous RTH value
 * area. OnStartUp picks the session mode and creates the pen, brush and format that Plot needs. A
 * refID of zero stops both updating and drawing.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Xml.Serialization;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using NinjaTrader.Gui.Design;
using NinjaTrader.Data;
using NinjaTrader.Cbi;
using DisplayNameAttribute = NinjaTrader.Gui.Design.DisplayNameAttribute;

namespace NinjaTrader.Indicator
{
    [Description("")]
    public sealed class AcmeTPOValueChannel : AcmeTPOBase
    {
        /// <summary>
        /// Layout for the level labels. It is created in OnStartUp and disposed in OnTermination.
        /// </summary>
        protected StringFormat formatChannel;

        /// <summary>
        /// Alpha of the fill between the high and low lines; a value of 0 skips the fill.
        /// </summary>
        private int vaFillOpacity = 96;

        /// <summary>
        /// Shared by every line draw. Each draw sets the colour it needs first. The previous-RTH
        /// lines set only the colour, so they use whatever width and dash style were set last.
        /// </summary>
        private Pen channelPen;
        /// <summary>
        /// Used both for the channel fill and for the label text, with its colour reset before each
        /// use.
        /// </summary>
        private SolidBrush channelBrush;
        private Color vaFillColor = Color.DimGray;
        private Color vaHighColor = Color.White;
        private Color vaLowColor = Color.White;
        private Color vpocColor = Color.Red;
        private Color yvahColor = Color.SteelBlue;
        private Color yvalColor = Color.SteelBlue;
        private Color ext1Color = Color.DeepSkyBlue;
        private Color ext2Color = Color.Cyan;
        /// <summary>
        /// Alpha of the POC line. The line is drawn only when levelOpacity is also above 0.
        /// </summary>
        private int pocLineWidth = 1;
        private int pocLineOpacity = 255;
        private int vaLineWidth = 1;
        /// <summary>
        /// Alpha shared by the VAH, VAL and extension lines.
        /// </summary>
        private int vaLineOpacity = 128;
        private bool showLevelLabels = true;
        private DashStyle pocLineStyle = DashStyle.Solid;
        private DashStyle vaLineStyle = DashStyle.Solid;
        /// <summary>
        /// Distances in ticks of the two extension pairs beyond the value area high and low; 0
        /// hides a pair.
        /// </summary>
        private int extension1;
        private int extension2;
        /// <summary>
        /// When set, each RTH profile also gets the prior RTH profile's value area high and low
        /// drawn across it.
        /// </summary>
        private bool showYdayValueArea;

        protected override void Initialize()
        {
            base.Initialize();

            subclassed = true;

            newHighSound = "None";
            newLowSound = "None";

            // Converts the percentage into a fraction for the profiles. For example, 70 becomes
            // 0.70, the form assigned to each profile's ValueAreaWidth.
            vaWidthScaled = (double)vaWidth / 100;

            Overlay = true;

            PriceTypeSupported = false;
            BarsRequired = 0;
            ZOrder = -1;

            ClearOutputWindow();
        }

        protected override void OnStartUp()
        {
            base.OnStartUp();

            // A template whose name starts with Default only gets an on-chart warning; setup still
            // continues.
            if (Bars.Session.TemplateName.StartsWith("Default"))
                DrawTextFixed("NoDefaultPlease", "Please select an appropriate session template for " + Instrument.FullName + " to view session profiles. Your current template \"" + Bars.Session.TemplateName +
                              "\" does not provide the needed session start and end times.", TextPosition.BottomLeft);

            // Setting refID to 0 before returning makes OnBarUpdate and Plot do nothing. The pen,
            // brush and format then stay null, which OnTermination allows for.
            if (Bars.BarsType.PeriodType != PeriodType.Minute)
            {
                refID = 0;
                DrawTextFixed("TPOValueChannelWarning1", "The Acme TPO Value Channel study can only be used on Minute bars.", TextPosition.BottomLeft);
                return;
            }

            // Updates on every tick rather than only at bar close, so the current profile and its
            // checkpoint follow each tick.
            CalculateOnBarClose = false;

            tickDecimals = AcmeUtils.DecimalsForTickSize(TickSize);

            barSession = BarsArray[0].Session;
            instrumentSession = Instrument.MasterInstrument.Session;

            // Both sessions are evaluated for the first bar's time before their NextBeginTime and
            // NextEndTime spans are read below.
            barSession.InSession(Time[0], Bars.Period, true, Bars.BarsType);
            instrumentSession.InSession(Time[0], Bars.Period, true, Bars.BarsType);

            // Split mode needs separate profiles, differing templates and a chart session longer
            // than the instrument's. For example, a 23-hour chart session over a 6.75-hour
            // instrument session gives Split, while equal spans or a shorter chart session give
            // Combined.
            if (!combineSessionProfiles && barSession.TemplateName != instrumentSession.TemplateName)
            {
                var barsSpan = barSession.NextEndTime - barSession.NextBeginTime;
                var instSpan = instrumentSession.NextEndTime - instrumentSession.NextBeginTime;

                if (barsSpan > instSpan)
                    sessionMode = SessionMode.Split;
                else if (barsSpan == instSpan || instSpan > barsSpan)
                    sessionMode = SessionMode.Combined;
            }
            else
                sessionMode = SessionMode.Combined;

            // Labels begin at their x position and are centred vertically on the level, without
            // trimming.
            formatChannel = new StringFormat();
            formatChannel.Alignment = System.Drawing.StringAlignment.Near;
            formatChannel.LineAlignment = System.Drawing.StringAlignment.Center;
            formatChannel.Trimming = System.Drawing.StringTrimming.None;

            // Every use sets the pen's colour first, so its starting colour is never drawn.
            channelPen = new Pen(Color.Empty, 1);
            channelBrush = new SolidBrush(AcmeColor.Create(vaFillOpacity, vaFillColor));
        }

        /// <summary>
        /// Releases the GDI pen, brush and string format created in OnStartUp. Null checks cover a
        /// run that returned before they were made.
        /// </summary>
        protected override void OnTermination()
        {
            if (channelPen != null)
            {
                channelPen.Dispose();
                channelPen = null;
            }

            if (channelBrush != null)
            {
                channelBrush.Dispose();
                channelBrush = null;
            }

            if (formatChannel != null)
            {
                formatChannel.Dispose();
                formatChannel = null;
            }

            base.OnTermination();
        }

        protected override void OnBarUpdate()
        {
            // Skipped when disabled in OnStartUp or before BarsRequired bars have loaded; only the
            // primary series is processed.
            if (refID != 0 && CurrentBars[BarsInProgress] >= BarsRequired)
            {
                if (BarsInProgress == 0)
                {
                    int barIdx = CurrentBars[0];

                    // Split mode alternates profiles. An ETH profile opens at the chart session's
                    // first bar and ends at the next instrument session begin, and an RTH profile
                    // opens once bar time passes that begin.
                    if (sessionMode == SessionMode.Split)
                    {
                        if (Bars.FirstBarOfSession && FirstTickOfBar)
                        {
                            // Placeholder that GetNextBeginEnd overwrites through ref. The begin
                            // time goes into the nextRTHBegin field, which the next branch
                            // compares against.
                            DateTime nextRTHEnd = DateTime.Now;

                            instrumentSession.GetNextBeginEnd(Time[0], ref nextRTHBegin, ref nextRTHEnd);

                            CreateProfile(barIdx, barIdx, Time[0], nextRTHBegin, Open[0], false);
                        }
                        else if (Time[0] > nextRTHBegin && FirstTickOfBar && !current.IsRTH && current.AnchorBar != barIdx)
                        {
                            DateTime rthEnd = DateTime.Now;
                            DateTime rthBegin = DateTime.Now;

                            instrumentSession.GetNextBeginEnd(Time[0], ref rthBegin, ref rthEnd);

                            CreateProfile(barIdx, barIdx, rthBegin, rthEnd, Open[0], true);
                        }
                    }
                    else if (sessionMode == SessionMode.Combined && Bars.FirstBarOfSession && FirstTickOfBar)
                    {
                        // The anchor check keeps a repeated first-tick call on the same bar from
                        // adding a second profile.
                        if (current == null || current.AnchorBar != barIdx)
                        {
                            DateTime start = DateTime.Now;
                            DateTime end = DateTime.Now;

                            barSession.GetNextBeginEnd(Time[0], ref start, ref end);

                            CreateProfile(barIdx, barIdx, start, end, Open[0], true);
                        }
                    }

                    // Every tick, first or not, goes to the current profile, with the bar's index
                    // used as both period and anchor.
                    AddPrint(Time[0], Low[0], High[0], Close[0], barIdx, barIdx, FirstTickOfBar);
                }
            }
        }

        /// <summary>
        /// Passes the bar's low, high and last price to the current profile through the base class.
        /// It then copies the profile's current POC and value area into the checkpoint for this
        /// bar.
        /// </summary>
        private void AddPrint(DateTime ts, double low, double high, double last, int period, int anchorBar, bool firstTickOfBar)
        {
            // Bars that arrive before the first profile is opened are ignored.
            if (current == null)
                return;

            base.AddPrint(ts, low, high, last, period, anchorBar);

            // barMinutes is the length in minutes of the bar that ends at ts. When it is below the
            // bar period (a session's last bar, cut at the session end), the checkpoint key is one
            // past the current bar. Otherwise it is the current bar.
            double barMinutes = (ts - BarStartForEnd(ts)).TotalMinutes;
            int cpBar = CurrentBars[0] + (barMinutes < BarsArray[0].Period.Value ? 1 : 0);

            ATPOVC vc = null;

            // Each key holds one checkpoint: the first tick of a bar adds it and later ticks
            // overwrite it. The checkpoint therefore ends up holding the values after the bar's
            // last tick.
            if (!current.Checkpoints.TryGetValue(cpBar, out vc))
            {
                vc = new ATPOVC();

                current.Checkpoints.Add(cpBar, vc);
            }

            vc.POC = current.POC;
            vc.High = current.VAHigh;
            vc.Low = current.VALow;
            vc.AnchorBar = anchorBar;
        }

        /// <summary>
        /// Builds a profile spanning st to et, with a duration of et - st, anchored at bar ab, and
        /// makes it current. IsFirstOnChart and the ETH carry-over read the old current profile, so
        /// they must run before the assignment at the end.
        /// </summary>
        private void CreateProfile(int ab, int pa, DateTime st, DateTime et, double open, bool isRTH)
        {
            var profile = new ATPOProfile(Instrument.MasterInstrument, tickDecimals, 1, et - st, 0, 0, ab, pa, st, et);

            profile.Open = open;
            profile.IsFirstOnChart = current == null;
            profile.IsRTH = isRTH;
            profile.ValueAreaWidth = vaWidthScaled;

            // When an RTH profile follows an ETH one, the ETH profile's high and low are copied
            // into it as ETHHigh and ETHLow.
            if (current != null && !current.IsRTH)
            {
                if (isRTH)
                {
                    profile.ETHHigh = current.High;
                    profile.ETHLow = current.Low;
                }
            }

            profiles.Add(profile);
            current = profile;
        }

        public override void Plot(Graphics graphics, Rectangle bounds, double min, double max)
        {
            // Nothing is drawn when the indicator is disabled or before the first profile exists.
            if (refID == 0 || current == null)
                return;

            // Smoothing mode and text hint are saved here and restored in finally, so the chart's
            // settings come back even if drawing throws.
            var smoothingMode = graphics.SmoothingMode;
            graphics.SmoothingMode = SmoothingMode.HighQuality;
            var oldRendHint = graphics.TextRenderingHint;
            graphics.TextRenderingHint = System.Drawing.Text.TextRenderingHint.ClearTypeGridFit;

            try
            {
                // After the loop these hold the last processed checkpoint's values, which the
                // level labels at the end use.
                double high = 0, low = 0, poc = 0;
                double eh1 = 0, el1 = 0, eh2 = 0, el2 = 0;

                float yHigh = 0, yLow = 0, yPOC = 0;
                float yEH1 = 0, yEL1 = 0, yEH2 = 0, yEL2 = 0, checkpointX = 0;

                // Each list collects points from all visible profiles, so each line runs
                // continuously from one profile to the next.
                var xyValuePOC = new List<PointF>();
                var xyValueHigh = new List<PointF>();
                // Low points are prepended, so this list runs in reverse of the high list. The
                // high points followed by the low points trace a closed outline for the fill.
                var xyValueLow = new LinkedList<PointF>();

                // Created only when the extension is on; every use below sits inside the same
                // extension check.
                var xyExtValue1High = (extension1 > 0) ? new List<PointF>() : null;
                var xyExtValue1Low = (extension1 > 0) ? new List<PointF>() : null;
                
                var xyExtValue2High = (extension2 > 0) ? new List<PointF>() : null;
                var xyExtValue2Low = (extension2 > 0) ? new List<PointF>() : null;

                float endX = 0;
                float startX = 0;

                ATPOProfile profile = null;

                for (int i = 0; i < profiles.Count; i++)
                {
                    profile = profiles[i];

                    if (!GetProfileX(profile, out startX, out endX))
                        continue;

                    // Profiles that end left of the visible area are skipped; profiles to the
                    // right of it are still added.
                    if (endX < bounds.Left)
                        continue;

                    foreach (var vc in profile.Checkpoints.Values)
                    {
                        poc = vc.POC;
                        high = vc.High;
                        low = vc.Low;

                        yPOC = ChartControl.GetYByValue(this, poc);
                        yHigh = ChartControl.GetYByValue(this, high);
                        yLow = ChartControl.GetYByValue(this, low);
                        // Each checkpoint is placed at its anchor bar. The last checkpointX from the
                        // loop becomes the x for the level labels.
                        checkpointX = ChartControl.GetXByBarIdx(BarsArray[0], vc.AnchorBar);

                        xyValuePOC.Add(new PointF(checkpointX, yPOC));

                        xyValueHigh.Add(new PointF(checkpointX, yHigh));
                        xyValueLow.AddFirst(new PointF(checkpointX, yLow));

                        if (extension1 > 0)
                        {
                            // For example, with VAH 4500.00, VAL 4490.00, TickSize 0.25 and
                            // extension1 set to 4, the lines fall at 4501.00 and 4489.00.
                            eh1 = high + (TickSize * extension1);
                            el1 = low - (TickSize * extension1);

                            yEH1 = ChartControl.GetYByValue(this, eh1);
                            yEL1 = ChartControl.GetYByValue(this, el1);

                            xyExtValue1High.Add(new PointF(checkpointX, yEH1));
                            xyExtValue1Low.Add(new PointF(checkpointX, yEL1));
                        }

                        if (extension2 > 0)
                        {
                            eh2 = high + (TickSize * extension2);
                            el2 = low - (TickSize * extension2);

                            yEH2 = ChartControl.GetYByValue(this, eh2);
                            yEL2 = ChartControl.GetYByValue(this, el2);

                            xyExtValue2High.Add(new PointF(checkpointX, yEH2));
                            xyExtValue2Low.Add(new PointF(checkpointX, yEL2));
                        }
                    }

                    if (showYdayValueArea && profile.IsRTH)
                    {
                        // A previous RTH profile is two back in Split mode, where ETH and RTH
                        // alternate, and one back in Combined mode. For example, in Split mode
                        // with [ETH, RTH, ETH, RTH], i = 3 compares with profiles[1].
                        if (i > (sessionMode == SessionMode.Combined ? 0 : 1))
                        {
                            var previousProfile = profiles[i - (sessionMode == SessionMode.Split ? 2 : 1)];

                            if (previousProfile != null && previousProfile.IsRTH)
                            {
                                float yYH = ChartControl.GetYByValue(this, previousProfile.VAHigh);

                                channelPen.Color = AcmeColor.Create(levelOpacity, yvahColor);

                                // The current profile's line stops at its latest checkpoint, while
                                // finished profiles draw to their end time.
                                graphics.DrawLine(channelPen, startX, yYH, profile == current ? checkpointX : endX, yYH);

                                // The label sits at this profile's last checkpoint x position.
                                if (showLevelLabels)
                                    DrawProfileLevel(graphics, previousProfile.VAHigh, yvahColor, "PVAH", checkpointX);

                                float yYL = ChartControl.GetYByValue(this, previousProfile.VALow);

                                channelPen.Color = AcmeColor.Create(levelOpacity, yvalColor);

                                graphics.DrawLine(channelPen, startX, yYL, profile == current ? checkpointX : endX, yYL);

                                if (showLevelLabels)
                                    DrawProfileLevel(graphics, previousProfile.VALow, yvalColor, "PVAL", checkpointX);
                            }
                        }
                    }
                }

                PointF[] xyValueHighArray = xyValueHigh.ToArray();
                PointF[] xyValueLowArray = xyValueLow.ToArray();

                var linePoints = new PointF[xyValueHighArray.Length + xyValueLowArray.Length];

                // The fill needs both a positive opacity setting and a fill colour that is not
                // fully transparent.
                if (vaFillOpacity > 0 && vaFillColor.A > 0)
                {
                    Array.Copy(xyValueHighArray, linePoints, xyValueHighArray.Length);
                    Array.Copy(xyValueLowArray, 0, linePoints, xyValueHighArray.Length, xyValueLowArray.Length);

                    channelBrush.Color = AcmeColor.Create(vaFillOpacity, vaFillColor);
                    graphics.FillPolygon(channelBrush, linePoints);
                }

                // levelOpacity gates every line, but the alpha actually drawn comes from
                // pocLineOpacity or vaLineOpacity.
                if (levelOpacity > 0 && vpocColor.A > 0)
                {
                    channelPen.Color = AcmeColor.Create(pocLineOpacity, vpocColor);
                    channelPen.Width = pocLineWidth;
                    channelPen.DashStyle = pocLineStyle;

                    graphics.DrawLines(channelPen, xyValuePOC.ToArray());
                }

                if (levelOpacity > 0 && vaHighColor.A > 0)
                {
                    channelPen.Color = AcmeColor.Create(vaLineOpacity, vaHighColor);
                    channelPen.Width = vaLineWidth;
                    channelPen.DashStyle = vaLineStyle;

                    graphics.DrawLines(channelPen, xyValueHighArray);
                }

                if (levelOpacity > 0 && vaLowColor.A > 0)
                {
                    channelPen.Color = AcmeColor.Create(vaLineOpacity, vaLowColor);
                    channelPen.Width = vaLineWidth;
                    channelPen.DashStyle = vaLineStyle;

                    graphics.DrawLines(channelPen, xyValueLowArray);
                }

                // Extension lines reuse the value area line opacity, width and dash style.
                if (extension1 > 0)
                {
                    if (levelOpacity > 0 && ext1Color.A > 0)
                    {
                        channelPen.Color = AcmeColor.Create(vaLineOpacity, ext1Color);
                        channelPen.Width = vaLineWidth;
                        channelPen.DashStyle = vaLineStyle;

                        graphics.DrawLines(channelPen, xyExtValue1High.ToArray());
                        graphics.DrawLines(channelPen, xyExtValue1Low.ToArray());
                    }
                }

                if (extension2 > 0)
                {
                    if (levelOpacity > 0 && ext2Color.A > 0)
                    {
                        channelPen.Color = AcmeColor.Create(vaLineOpacity, ext2Color);
                        channelPen.Width = vaLineWidth;
                        channelPen.DashStyle = vaLineStyle;

                        graphics.DrawLines(channelPen, xyExtValue2High.ToArray());
                        graphics.DrawLines(channelPen, xyExtValue2Low.ToArray());
                    }
                }

                // Labels use the last checkpoint processed, which is the latest one of the last
                // visible profile, placed 6 pixels to its right. Both lines of an extension pair
                // share one label text.
                if (showLevelLabels)
                {
                    DrawProfileLevel(graphics, poc, vpocColor, "POC", checkpointX + 6);
                    DrawProfileLevel(graphics, high, vaHighColor, "VAH", checkpointX + 6);
                    DrawProfileLevel(graphics, low, vaLowColor, "VAL", checkpointX + 6);

                    if (extension1 > 0)
                    {
                        DrawProfileLevel(graphics, eh1, ext1Color, "x1", checkpointX + 6);
                        DrawProfileLevel(graphics, el1, ext1Color, "x1", checkpointX + 6);
                    }

                    if (extension2 > 0)
                    {
                        DrawProfileLevel(graphics, eh2, ext2Color, "x2", checkpointX + 6);
                        DrawProfileLevel(graphics, el2, ext2Color, "x2", checkpointX + 6);
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors during drawing are logged at Alert level and not rethrown.
                Log(ex.Message, LogLevel.Alert);
            }
            finally
            {
                graphics.SmoothingMode = smoothingMode;
                graphics.TextRenderingHint = oldRendHint;

                // Base drawing runs after this class's drawing, whether or not it threw.
                base.Plot(graphics, bounds, min, max);
            }
        }

        /// <summary>
        /// Maps a profile's start and end times to x positions. It returns false, with both
        /// positions at 0, for a null profile or a negative anchor bar.
        /// </summary>
        private bool GetProfileX(ATPOProfile profile, out float startX, out float endX)
        {
            startX = endX = 0;

            if (profile != null && profile.AnchorBar >= 0)
            {
                startX = ChartControl.GetXByTime(profile.StartTime);
                endX = ChartControl.GetXByTime(profile.EndTime);

                return true;
            }
            return false;
        }

        /// <summary>
        /// Writes "◀ label price" at the level's y position, starting at lx.
        /// </summary>
        private void DrawProfileLevel(Graphics g, double price, Color color, string label, float lx)
        {
            float ly = ChartControl.GetYByValue(this, price);

            // Overwrites the shared brush colour at full alpha; the fill sets its own colour again
            // before it draws.
            channelBrush.Color = color;

            var text = Instrument.MasterInstrument.FormatPrice(price);

            g.DrawString("◀ " + label + " " + text, labelFont, channelBrush, lx, ly, formatChannel);
        }

        #region Properties

        [Description("The color of the value surface area.")]
        [DisplayName("0. Color - Value Area, Fill")]
        [Category("Parameters")]
        public Color FillColor
        {
            get { return vaFillColor; }
            set { vaFillColor = value; }
        }

        /// <summary>
        /// String form of the fill colour used when saving settings, hidden from the property grid.
        /// The other Serialize properties below work the same way for their colours.
        /// </summary>
        [Browsable(false)]
        public string FillColorSerialize
        {
            get { return SerializableColor.ToString(vaFillColor); }
            set { vaFillColor = SerializableColor.FromString(value); }
        }

        [Description("The color of the value area high line.")]
        [DisplayName("0. Color - Value Area, High Line")]
        [Category("Parameters")]
        public Color HighColor
        {
            get { return vaHighColor; }
            set { vaHighColor = value; }
        }

        [Browsable(false)]
        public string HighColorSerialize
        {
            get { return SerializableColor.ToString(vaHighColor); }
            set { vaHighColor = SerializableColor.FromString(value); }
        }

        [Description("The color of value area low line.")]
        [DisplayName("0. Color - Value Area, Low Line")]
        [Category("Parameters")]
        public Color LowColor
        {
            get { return vaLowColor; }
            set { vaLowColor = value; }
        }

        [Browsable(false)]
        public string LowColorSerialize
        {
            get { return SerializableColor.ToString(vaLowColor); }
            set { vaLowColor = SerializableColor.FromString(value); }
        }

        [Description("The color of value area low line from the previous RTH session.")]
        [DisplayName("0. Color - Value Area, Previous High")]
        [Category("Parameters")]
        public Color YVAHighColor
        {
            get { return yvahColor; }
            set { yvahColor = value; }
        }

        [Browsable(false)]
        public string YVAHighColorSerialize
        {
            get { return SerializableColor.ToString(yvahColor); }
            set { yvahColor = SerializableColor.FromString(value); }
        }

        [Description("The color of value area low line from the previous RTH session.")]
        [DisplayName("0. Color - Value Area, Previous Low")]
        [Category("Parameters")]
        public Color YVALowColor
        {
            get { return yvalColor; }
            set { yvalColor = value; }
        }

        [Browsable(false)]
        public string YVALowColorSerialize
        {
            get { return SerializableColor.ToString(yvalColor); }
            set { yvalColor = SerializableColor.FromString(value); }
        }

        [Description("The color of the POC line.")]
        [DisplayName("0. Color - POC Line")]
        [Category("Parameters")]
        public Color VpocColor
        {
            get { return vpocColor; }
            set { vpocColor = value; }
        }

        [Browsable(false)]
        public string VpocColorSerialize
        {
            get { return SerializableColor.ToString(vpocColor); }
            set { vpocColor = SerializableColor.FromString(value); }
        }

        [Description("The color of the first value area extension line.")]
        [DisplayName("0. Color - Value Area Ext., First")]
        [Category("Parameters")]
        public Color VAExt1Color
        {
            get { return ext1Color; }
            set { ext1Color = value; }
        }

        [Browsable(false)]
        public string VAExt1ColorSerialize
        {
            get { return SerializableColor.ToString(ext1Color); }
            set { ext1Color = SerializableColor.FromString(value); }
        }

        [Description("The color of the second value area extension line.")]
        [DisplayName("0. Color - Value Area Ext., Second")]
        [Category("Parameters")]
        public Color VAExt2Color
        {
            get { return ext2Color; }
            set { ext2Color = value; }
        }

        [Browsable(false)]
        public string VAExt2ColorSerialize
        {
            get { return SerializableColor.ToString(ext2Color); }
            set { ext2Color = SerializableColor.FromString(value); }
        }

        [Description("The value area percentage. Valid values are 1 - 99.")]
        [DisplayName("1. Value Area - Percentage")]
        [Category("Parameters")]
        public float ValueAreaWidth
        {
            get { return vaWidth; }
            // Clamped to 1 through 99, so 150 becomes 99 and 0 becomes 1. vaWidthScaled is derived
            // from this value in Initialize.
            set { vaWidth = Math.Min(Math.Max(1, value), 99); }
        }

        [Description("Opacity of the value area fill color, if specified. Valid range is 0 to 255.")]
        [DisplayName("1. Value Area - Fill, Opacity")]
        [Category("Parameters")]
        public int ValueAreaOpacity
        {
            get { return vaFillOpacity; }
            // Only negative values are raised, to 0; no upper limit is applied here.
            set { vaFillOpacity = Math.Max(0, value); }
        }

        [Description("This sets the size (in pixels) of the font used to create the value area level labels.")]
        [DisplayName("1. Value Area - Level Labels, Font Size")]
        [Category("Parameters")]
        public float LabelFontSize
        {
            get { return labelFontSize; }
            set { labelFontSize = value; }
        }

        [Description("Sets the opacity of the value area high/low channel lines. Valid range is 0 to 255.")]
        [DisplayName("1. Value Area - VAH/VAL, Line Opacity")]
        [Category("Parameters")]
        public int VALineOpacity
        {
            get { return vaLineOpacity; }
            set { vaLineOpacity = Math.Max(0, value); }
        }

        [Description("Sets the width of the value area high/low channel lines")]
        [DisplayName("1. Value Area - VAH/VAL, Line Width ")]
        [Category("Parameters")]
        public int VALineWidth
        {
            get { return vaLineWidth; }
            // Widths below 1 become 1.
            set { vaLineWidth = Math.Max(1, value); }
        }

        [Description("The style of the value area high/low channel lines.")]
        [DisplayName("1. Value Area - VAH/VAL, Line Style")]
        [Category("Parameters")]
        public DashStyle VALineStyle
        {
            get { return vaLineStyle; }
            set { vaLineStyle = value; }
        }

        [Description("The style of the POC channel line.")]
        [DisplayName("1. Value Area - POC, Line Style")]
        [Category("Parameters")]
        public DashStyle POCLineStyle
        {
            get { return pocLineStyle; }
            set { pocLineStyle = value; }
        }

        [Description("Sets the width style of the POC channel line.")]
        [DisplayName("1. Value Area - POC, Line Width")]
        [Category("Parameters")]
        public int POCLineWidth
        {
            get { return pocLineWidth; }
            set { pocLineWidth = Math.Max(1, value); }
        }

        [Description("Sets the opacity of the POC channel line. Valid range is 0 to 255.")]
        [DisplayName("1. Value Area - POC, Line Opacity")]
        [Category("Parameters")]
        public int POCLineOpacity
        {
            get { return pocLineOpacity; }
            set { pocLineOpacity = Math.Max(0, value); }
        }

        [Description("If true, this will combine the ETH and RTH value areas if using an ETH session template on your chart. Set to false to allow separate ETH and RTH value areas.")]
        [DisplayName("1. Value Area - Combine ETH + RTH")]
        [Category("Parameters")]
        public bool CombineSessionProfiles
        {
            get { return combineSessionProfiles; }
            // Read in OnStartUp, where true always selects Combined mode.
            set { combineSessionProfiles = value; }
        }

        [DisplayName("2. Value Area Extension - First")]
        [Description("Sets the distance from the value are (in ticks) for the first extension. Set to zero to hide.")]
        [Category("Parameters")]
        public int ExtensionFirst
        {
            get { return extension1; }
            // Negative values become 0, which hides this extension.
            set { extension1 = Math.Max(0, value); }
        }

        [DisplayName("2. Value Area Extension - Second")]
        [Description("Sets the distance from the value are (in ticks) for the second extension. Set to zero to hide.")]
        [Category("Parameters")]
        public int ExtensionSecond
        {
            get { return extension2; }
            set { extension2 = Math.Max(0, value); }
        }

        [Description("Set true to show value area channel labels, false to hide.")]
        [DisplayName("3. Show - Value Area, Level Labels")]
        [Category("Parameters")]
        public bool ShowLevelLabels
        {
            get { return showLevelLabels; }
            set { showLevelLabels = value; }
        }

        [Description("If true, this will show the value area of the previous RTH session.")]
        [DisplayName("3. Show - Value Area, Previous RTH")]
        [Category("Parameters")]
        public bool ShowYDayValueArea
        {
            get { return showYdayValueArea; }
            set { showYdayValueArea = value; }
        }

        /// <summary>
        /// Both read-only properties below are marked XmlIgnore, so they are not saved with the
        /// settings.
        /// </summary>
        [Description("The version of this indicator or study.")]
        [Category("Acme Market Analytics")]
        [XmlIgnore()]
        public string Version
        {
            get { return AcmeVersion.ForType(GetType()); }
        }

        [Description("Summary of your current license information.")]
        [DisplayName("License Summary")]
        [Category("Acme Market Analytics")]
        [XmlIgnore()]
        public string Summary
        {
            get { return L2Cache.Summary; }
        }

        #endregion
    }
}
