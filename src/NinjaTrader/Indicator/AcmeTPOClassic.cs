/*
 * Builds per-session time-price (TPO) profiles and volume profiles from minute bars and paints
 * them over the chart. Initialize adds a secondary 1-tick or 1-minute series of the same
 * instrument. OnBarUpdate sends primary-series updates through session detection, CreateProfile
 * and AddTPOPrint into the base class's profiles list and current profile. It sends
 * secondary-series updates into ATPOVProfile objects held in volumeProfiles. OnStartUp sets the
 * period, session mode, key hooks and drawing objects that both later phases read, and
 * OnTermination disposes and restores them. Plot walks the profiles in list order and pairs the
 * i-th TPO profile with the i-th volume profile.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Drawing;
using System.Drawing.Design;
using System.Drawing.Drawing2D;
using System.Drawing.Printing;
using System.Drawing.Text;
using System.Xml.Serialization;
using NinjaTrader.Cbi;
using NinjaTrader.Data;
using NinjaTrader.Gui.Chart;
using NinjaTrader.Gui.Design;
using NinjaTrader.Gui.Tools;
using NinjaTrader.Indicator;
using DisplayNameAttribute = NinjaTrader.Gui.Design.DisplayNameAttribute;

// This namespace holds all indicators and is required. Do not change it.
namespace NinjaTrader.Indicator {
	/// <summary>
	/// Sealed subclass of AcmeTPOBase. The profiles list, current, refID, the level helpers and
	/// most colour and font fields come from the base class; this class adds the volume profile,
	/// the keyboard toggle and the drawing of each session.
	/// </summary>
	[Description("")]
	public sealed class AcmeTPOClassic : AcmeTPOBase {
		#region Fields

		/// <summary>
		/// Starting value of period before OnStartUp replaces it with the chart's bar length in
		/// minutes; SetPeriodCount divides session minutes by period.
		/// </summary>
		private const int	TPO_TRADITIONAL_PERIOD		= 30;

		// volume profile
		private List<ATPOVProfile>		volumeProfiles;
		/// <summary>
		/// The volume profile that secondary-series prints go into. It stays null until that series
		/// reaches its first session start, and until then AddVolumePrint discards every print.
		/// </summary>
		private ATPOVProfile			volumeCurrent;
		/// <summary>
		/// Volume value-area percentage as a fraction, for example 68.2 becomes 0.682. Each new
		/// ATPOVProfile copies it into ValueAreaWidth, so a change only affects profiles created
		/// afterwards.
		/// </summary>
		private double					vpVAWidthScaled;

		// these are used when processing volume data to determine the vol traded between
		// prints, since NT only gives us total volume
		private long lastVolume;

		// volume profile variables
		private bool						showVPValueArea				= false;
		private bool						showBracketOpens			= false;
		private bool						hiliteBracketOpens			= false;
		private bool						showSessionLines			= false;
		/// <summary>
		/// Runtime flag rather than a user setting: the key handlers flip it and Plot reads it to
		/// decide whether volume-at-price text is drawn.
		/// </summary>
		private bool						showVolumeAtPrice			= false;
		private ATPOCLevelPriceStyle		levelPriceStyle;
		private ATPOCDisplayStyle			displayStyle;
		private ATPOCColorStyle				colorStyle;
		/// <summary>
		/// Chooses both the secondary series added in Initialize (tick or minute) and how
		/// AddVolumePrint turns that series' volume into prints.
		/// </summary>
		private ATPOCDataType				dataType;
		private ATPOCSummaryStyle			summaryStyle;
		/// <summary>
		/// None leaves the key handlers unhooked; Flash shows the text only while Shift+Space is
		/// held; Toggle flips it on each Shift+Space press.
		/// </summary>
		private ATPOVolumeAtPrice			volumeAtPriceStyle;

		// formatting
		private Font						bracketFont;
		/// <summary>
		/// Shared brush whose Color is reassigned before each fill (IB strip, VA strip, extensions,
		/// TPOs), so every drawing step must set the colour before using it.
		/// </summary>
		private SolidBrush					bracketBrush;
		private SolidBrush					summaryBrush;
		/// <summary>
		/// Painted in the chart background colour behind each volume-at-price label so the label
		/// stays readable over the bars.
		/// </summary>
		private SolidBrush					vapBrush;
		/// <summary>
		/// Vertically centred, left-aligned format, so a label drawn at the middle of a level row
		/// sits centred on that row.
		/// </summary>
		private StringFormat				vapFormat;
		/// <summary>
		/// Its colour and alpha are reset for each volume level before filling.
		/// </summary>
		private SolidBrush					volumeProfileBrush;

		// user props
		private ATPOCColorScheme			colorScheme;

		#endregion

		/// <summary>
		/// Runs before OnStartUp. The base setup runs first, then the secondary data series is
		/// registered and the chart flags are set.
		/// </summary>
		protected override void Initialize() {
			base.Initialize();

			subclassed				= true;

			// The series added here becomes BarsInProgress 1 in OnBarUpdate. Because dataType is
			// read at this point, changing the volume data type only takes effect when the
			// indicator is initialized again.
			this.Add(
				Instrument.FullName,
				dataType == ATPOCDataType.Tick ? PeriodType.Tick : PeriodType.Minute,
				1
			);

			volumeProfiles				= new List<ATPOVProfile>(32);
			// Color is a struct, so the array holds the values of cs0 to cs15 as they are now;
			// GetPeriodColor indexes it modulo its 16 entries.
			spectrumCustom				= new Color[] {
											cs0, cs1, cs2, cs3, cs4, cs5, cs6, cs7,
											cs8, cs9, cs10, cs11, cs12, cs13, cs14, cs15,
										};

			// Drawn on the price panel and updated on every tick rather than at bar close; the
			// live rotation factor and the per-tick volume deltas depend on intra-bar updates.
			Overlay						= true;
			ChartOnly					= true;
			CalculateOnBarClose			= false;
			// No warm-up bars are required, so profile building starts with the first loaded bar.
			BarsRequired				= 0;
		}

		/// <summary>
		/// Validates the chart, works out the period and session mode, optionally hides the price
		/// bars, hooks the keys and creates the drawing objects. An early return leaves those
		/// objects null, which OnTermination checks for.
		/// </summary>
		protected override void OnStartUp() {
			base.OnStartUp();
			// Recomputed here so the fraction matches vpVAWidth even if the setter ran before the
			// field existed in this form.
			vpVAWidthScaled				= vpVAWidth / 100d;

			// For any non-minute primary series, refID is set to 0. Both OnBarUpdate and Plot
			// return at once on that value, so only the warning text is drawn.
			if (Bars.BarsType.PeriodType != PeriodType.Minute) {
				refID					= 0;
				DrawTextFixed(
					"TPOClassicWarning",
					"The Acme TPO Classic study can only be used on Minute bars.",
					TextPosition.Center
				);

				return;
			}

			// period is the bar length in minutes, for example 30 on a 30-minute chart. The
			// initial balance cannot be shorter than one bar: an IB duration of 15 on that chart
			// is raised to 30.
			period						= Bars.Period.Value;
			if (ibDuration < period) {
				ibDuration				= period;
			}

			// barSession is the chart's session template and instrumentSession is the instrument's
			// own session; the mode chosen below depends on how their lengths compare.
			barSession					= BarsArray[0].Session;
			instrumentSession			= Instrument.MasterInstrument.Session;

			// The return value is not used. The NextBeginTime and NextEndTime read below are taken
			// from this session after the call.
			barSession.InSession(Time[0], Bars.Period, true, Bars.BarsType);
			inSessionAtStartup			= instrumentSession.InSession(Time[0], Bars.Period, true, Bars.BarsType);

			// If the user asks to combine, there is one profile per chart session. Otherwise a
			// chart session longer than the instrument session (for example 23 hours against 6.5)
			// gives Split, with separate ETH and RTH profiles. An equal or shorter length gives
			// Combined.
			if (combineSessionProfiles) {
				sessionMode				= SessionMode.Combined;
			} else {
				TimeSpan barDuration	= barSession.NextEndTime - barSession.NextBeginTime;
				TimeSpan instDuration	= instrumentSession.NextEndTime - instrumentSession.NextBeginTime;

				if (barDuration > instDuration) {
					sessionMode			= SessionMode.Split;
				} else if (barDuration == instDuration || instDuration > barDuration) {
					sessionMode			= SessionMode.Combined;
				}
			}

			CalculateOnBarClose			= false;

			// show the price bars or not
			if (!showPriceBars) {
				lastUpColor				= ChartControl.UpColor;
				lastDownColor			= ChartControl.DownColor;
				lastPen					= ChartControl.ChartStyle.Pen.Color;
				lastPen2				= ChartControl.ChartStyle.Pen2.Color;

				ChartControl.UpColor	= emptyColor;
				ChartControl.DownColor	= emptyColor;
				ChartControl.ChartStyle.Pen.Color	= emptyColor;
				ChartControl.ChartStyle.Pen2.Color	= emptyColor;
			}

			// Handlers are hooked only when volume-at-price is enabled and a panel exists.
			// OnTermination unhooks them under the same test, so the two stay paired only while
			// volumeAtPriceStyle is unchanged.
			if (volumeAtPriceStyle != ATPOVolumeAtPrice.None && ChartControl.ChartPanel != null) {
	            ChartControl.ChartPanel.KeyUp		+= OnKeyUp;
	            ChartControl.ChartPanel.KeyDown		+= OnKeyDown;
			}

			// formatting
			bracketFont					= new Font("Lucida Console", tpoBlockWidth, bracketFontBold ? FontStyle.Bold : FontStyle.Regular, GraphicsUnit.Pixel);
			bracketBrush				= new SolidBrush(singleColor);
			summaryBrush				= new SolidBrush(summaryColor);
			vapBrush					= new SolidBrush(ChartControl.BackColor);
			volumeProfileBrush			= new SolidBrush(volumeBarColor);

			vapFormat					= new StringFormat();
			vapFormat.LineAlignment		= StringAlignment.Center;
			vapFormat.Alignment			= StringAlignment.Near;
		}

		/// <summary>
		/// Releases every brush, font and string format created in OnStartUp. The null checks cover
		/// the case where OnStartUp returned early on a non-minute chart and never created them.
		/// </summary>
		protected override void OnTermination() {
			// turn the chart bars back on as needed
			if (bracketBrush != null) {
				bracketBrush.Dispose();
			}

			if (bracketFont != null) {
				bracketFont.Dispose();
			}

			if (summaryFont != null) {
				summaryFont.Dispose();
			}

			if (summaryBrush != null) {
				summaryBrush.Dispose();
			}

			if (vapBrush != null) {
				vapBrush.Dispose();
			}

			if (volumeProfileBrush != null) {
				volumeProfileBrush.Dispose();
			}

			if (vapFormat != null) {
				vapFormat.Dispose();
			}

			// The colours are put back under the same condition that blanked them, so hidden bars
			// come back when the study is removed; on other bar types OnStartUp returned first.
			if (!showPriceBars && Bars.BarsType.PeriodType == PeriodType.Minute) {
				ChartControl.UpColor					= lastUpColor;
				ChartControl.DownColor					= lastDownColor;
				ChartControl.ChartStyle.Pen.Color		= lastPen;
				ChartControl.ChartStyle.Pen2.Color		= lastPen2;
			}

			if (volumeAtPriceStyle != ATPOVolumeAtPrice.None && ChartControl.ChartPanel != null) {
	            ChartControl.ChartPanel.KeyUp			-= OnKeyUp;
	            ChartControl.ChartPanel.KeyDown			-= OnKeyDown;
			}

			base.OnTermination();
		}

        /// <summary>
        /// Shift+Space only. In Flash mode the flag is set only while it is false, so key
        /// auto-repeat while the keys are held does not cause repeated refreshes. Toggle inverts
        /// the flag on every press. Refresh makes Plot run again with the new value.
        /// </summary>
        private void OnKeyDown(object sender, System.Windows.Forms.KeyEventArgs e) {
        	// volume-at-price
			try {
        		if (e.KeyCode == System.Windows.Forms.Keys.Space && e.Shift) {
        			if (volumeAtPriceStyle == ATPOVolumeAtPrice.Flash && showVolumeAtPrice == false) {
        				showVolumeAtPrice		= true;
        				ChartControl.Refresh();
					} else if (volumeAtPriceStyle == ATPOVolumeAtPrice.Toggle) {
        				showVolumeAtPrice		= !showVolumeAtPrice;
						ChartControl.Refresh();
					}
				}
			} catch (Exception) {
			}
        }

        /// <summary>
        /// Releasing Space ends a flash whether or not Shift is still down; Toggle mode ignores
        /// key-up.
        /// </summary>
        private void OnKeyUp(object sender, System.Windows.Forms.KeyEventArgs e) {
        	// volume-at-price
			try {
        		if (volumeAtPriceStyle == ATPOVolumeAtPrice.Flash && e.KeyCode == System.Windows.Forms.Keys.Space) {
        			showVolumeAtPrice		= false;
					ChartControl.Refresh();
				}
			} catch (Exception) {
			}
        }

        /// <summary>
        /// Handles two series: BarsInProgress 0 (chart minute bars) feeds the TPO profiles and
        /// rotation factor, and BarsInProgress 1 (tick or minute series) feeds the volume profiles.
        /// refID 0 means OnStartUp rejected the chart.
        /// </summary>
        protected override void OnBarUpdate() {
			#region Safties

			if (refID == 0) {
				return;
			}

			#endregion

			#region TPO data

        	if (BarsInProgress == 0) {
				#region Calculate HRF

        		// Needs a current profile with a positive Period and CurrentBar above 1, so that
        		// High[2] and Low[2] exist.
        		if (current != null && current.Period > 0 && CurrentBar > 1) {
					// On the first tick of a new bar, the just-closed bar [1] is scored against
					// [2] and the score is committed: a higher high or higher low adds 1, a lower
					// high or lower low subtracts 1. A bar with both a higher high and a lower low
					// nets 0.
					if (FirstTickOfBar) {
						if (High[1] > High[2]) {  // start out assuming the prior bar will be the high
							current.HistoricalRotationFactor	+= 1;
						} else if (High[1] < High[2]) {
							current.HistoricalRotationFactor	-= 1;
						}

						if (Low[1] < Low[2]) {
							current.HistoricalRotationFactor	-= 1;
						} else if (Low[1] > Low[2]) {
							current.HistoricalRotationFactor	+= 1;
						}
					}

					if (!FirstTickOfBar || Historical) {
						// Within a forming bar, and on a historical bar, whose one update is its
						// first tick, the live bar is scored on top of the committed historical
						// total. The result goes only to RealtimeRotationFactor, so it is never
						// counted twice when the bar closes.
						int rf					= current.HistoricalRotationFactor;

						// Example: a committed total of 3 and a live bar with a higher high and a
						// higher low than the previous bar give RealtimeRotationFactor 5, while
						// HistoricalRotationFactor stays 3.
						if (High[0] > High[1]) {
							rf					+= 1;
						} else if (High[0] < High[1]) {
							rf					-= 1;
						}

						if (Low[0] < Low[1]) {
							rf					-= 1;
						} else if (Low[0] > Low[1]) {
							rf					+= 1;
						}

						current.RealtimeRotationFactor			= rf;
					}
				}

				#endregion

				// Both series use the primary bar number, so TPO and volume profiles share one
				// anchor numbering and the AnchorBar checks below can recognise a profile already
				// made on this bar.
				int barIndex					= CurrentBars[0];

				#region Tick-based session start detection

				// Split mode makes two profiles per chart session. The first bar of the session
				// opens a non-RTH profile ending at the next RTH begin. The first bar past that
				// begin time, while current is still non-RTH, opens the RTH profile, and
				// CreateProfile copies the ETH high and low into it.
				if (sessionMode == SessionMode.Split) {
					if (Bars.FirstBarOfSession && FirstTickOfBar) {
						// the ETH RTH are disparate, so use their beginning and ending points to check for new sessions
						DateTime nextRTHEnd	= DateTime.Now;
						instrumentSession.GetNextBeginEnd(Time[0], ref nextRTHBegin, ref nextRTHEnd);

						// nextRTHBegin is stored in a field so that later bars of the same session
						// can test against it.
						CreateProfile(barIndex, barIndex, BarStartForEnd(Time[0]), nextRTHBegin, Open[0], tickDecimals, false);
					} else if (Time[0] > nextRTHBegin && FirstTickOfBar && current.IsRTH == false && current.AnchorBar != barIndex) {
						DateTime nextBegin	= DateTime.Now;
						DateTime nextEnd	= DateTime.Now;
			            instrumentSession.GetNextBeginEnd(Time[0], ref nextBegin, ref nextEnd);

						CreateProfile(barIndex, barIndex, nextBegin, nextEnd, Open[0], tickDecimals, true);
					}
				} else if (sessionMode == SessionMode.Combined) {
					// Combined mode makes one profile per chart session, spanning that session's
					// begin and end times. The AnchorBar test keeps it to one profile even if this
					// branch is reached twice for the same bar.
					if (Bars.FirstBarOfSession && FirstTickOfBar) {
						// the main session here is the ETH, and we have all session actual and anchor times here
						if (current == null || current.AnchorBar != barIndex) {
							DateTime nextBegin	= DateTime.Now;
							DateTime nextEnd	= DateTime.Now;
							barSession.GetNextBeginEnd(Time[0], ref nextBegin, ref nextEnd);

							CreateProfile(barIndex, barIndex, nextBegin, nextEnd, Open[0], tickDecimals, true);
						}
					}
				}

				#endregion

				// Every primary update, including each live tick, adds the bar's full low-to-high
				// range as prints. The bar number serves as both period and anchor, and
				// FirstTickOfBar marks the start of a bracket.
				AddTPOPrint(Time[0], Open[0], High[0], Low[0], Close[0], barIndex, barIndex, FirstTickOfBar);
			}

			#endregion

			#region Volume data

			else if (BarsInProgress == 1) {
				// Uses the primary series' bar count, not this series' own, so volume profiles are
				// anchored on the same bar numbers as TPO profiles.
				int barIndex					= CurrentBars[0];

				#region Tick-based session start detection

				if (sessionMode == SessionMode.Split) {
					// In tick mode the lookup time is one second after the tick; vpTime is used
					// only for the chart-session lookup below.
					DateTime vpTime				= dataType == ATPOCDataType.Tick ? Time[0].AddSeconds(1) : Time[0];

					if (Bars.FirstBarOfSession && FirstTickOfBar) {
						// the anchor time must be after the previous RTH ended, so have profile created when that end time comes
						DateTime nextRTHEnd		= DateTime.Now;
						// vpNextRTHBegin is a separate copy kept for the volume side, because this
						// series reaches the session start on different calls than the primary
						// series.
						instrumentSession.GetNextBeginEnd(Time[0], ref vpNextRTHBegin, ref nextRTHEnd);

						DateTime nextBegin		= DateTime.Now;
						DateTime nextEnd		= DateTime.Now;
						barSession.GetNextBeginEnd(vpTime, ref nextBegin, ref nextEnd);

						// The non-RTH volume profile ends at whichever comes first: the chart
						// session end or the stored RTH begin.
						DateTime etEnd			= nextEnd < nextRTHBegin ? nextEnd : nextRTHBegin;

						volumeCurrent			= new ATPOVProfile(Instrument.MasterInstrument, ticksPerLevel, barIndex, Time[0], etEnd, Open[0], tickDecimals, false);
						volumeCurrent.ValueAreaWidth	= vpVAWidthScaled;
						volumeProfiles.Add(volumeCurrent);
					} else if (Time[0] >= vpNextRTHBegin && volumeCurrent != null && volumeCurrent.IsRTH == false && volumeCurrent.AnchorBar != barIndex) {
						DateTime nextBegin		= DateTime.Now;
						DateTime nextEnd		= DateTime.Now;
						instrumentSession.GetNextBeginEnd(Time[0], ref nextBegin, ref nextEnd);

						volumeCurrent			= new ATPOVProfile(Instrument.MasterInstrument, ticksPerLevel, barIndex, nextBegin, nextEnd, Open[0], tickDecimals, true);
						volumeCurrent.ValueAreaWidth	= vpVAWidthScaled;
						volumeProfiles.Add(volumeCurrent);
					}
				} else if (sessionMode == SessionMode.Combined) {
					// the main session here is the ETH, and we have all session actual and anchor times here
					if (Bars.FirstBarOfSession) {
						if (volumeCurrent == null || volumeCurrent.AnchorBar != barIndex) {
							DateTime nextBegin		= DateTime.Now;
							DateTime nextEnd		= DateTime.Now;
							barSession.GetNextBeginEnd(Time[0], ref nextBegin, ref nextEnd);

							volumeCurrent			= new ATPOVProfile(Instrument.MasterInstrument, ticksPerLevel, barIndex, nextBegin, nextEnd, Open[0], tickDecimals, true);
							volumeCurrent.ValueAreaWidth	= vpVAWidthScaled;
							volumeProfiles.Add(volumeCurrent);
						}
					}
				}

				#endregion

				// In minute mode Volume[0] is the running total of the forming bar; AddVolumePrint
				// turns it into a per-update amount.
				AddVolumePrint(Time[0], Open[0], High[0], Low[0], Close[0], Volume[0]);
			}

			#endregion
		}

		/// <summary>
		/// Historical minute bars are spread over their range by AddBar, while historical ticks are
		/// added one print each. On live minute data Volume[0] keeps growing, so only the change
		/// since the last update is added. For example, totals of 100, 140 and 175 become prints of
		/// 100, 40 and 35. Live ticks are added as they come.
		/// </summary>
		private void AddVolumePrint(DateTime ts, double o, double h, double l, double c, double v) {
			if (volumeCurrent == null) {
				return;
			}

			#region Tick

			if (Historical) {
				if (dataType == ATPOCDataType.Minute) {
					volumeCurrent.AddBar(ts, o, h, l, c, v);
				} else if (dataType == ATPOCDataType.Tick) {
					volumeCurrent.AddPrint(o, h, l, c, (long) v, ts);
				}
			} else if (!Historical) {
				if (dataType == ATPOCDataType.Minute) {
					if (FirstTickOfBar) {
						// Resets the running total at the start of each secondary bar so the first
						// update of the bar contributes its whole volume.
						lastVolume				= 0;
					}

					long volume					= ((long) v) - lastVolume;

					volumeCurrent.AddPrint(o, h, l, c, volume, ts);
					lastVolume					= (long) v;
				} else if (dataType == ATPOCDataType.Tick) {
					volumeCurrent.AddPrint(o, h, l, c, (long) v, ts);
				}
			}

			#endregion

			// The volume value area is recomputed after each print only when it is shown;
			// otherwise IsVASet never turns true and Plot draws no value-area colouring.
			if (showVPValueArea) {
				volumeCurrent.SetValueArea();
			}
		}

		/// <summary>
		/// Adds one print for every tick price from low to high inclusive; for example, low 100.00,
		/// high 100.50 and tick 0.25 give 100.00, 100.25 and 100.50. Rounding each step keeps
		/// repeated additions exactly on tick prices. Only the print in the same level as the open
		/// is flagged first-in-period. POC and value area are then recomputed on every update.
		/// </summary>
		private void AddTPOPrint(DateTime ts, double open, double high, double low, double last, int period, int anchorBar, bool firstInPeriod) {
			if (current == null) {
				return;
			}

			// Plot uses lastPrice to place the current-price arrow and to find the row length at
			// the last price.
			lastPrice			= last;
			lastPrintType		= ATPOPrintType.InRange;

			for (double price = low; price <= high; price = System.Math.Round(price + TickSize, tickDecimals)) {
				ATPOPrintType printType		= current.AddPrint(ts, price, period, anchorBar, firstInPeriod && LevelForPrice(price) == LevelForPrice(open));
				// Only the first non-InRange result in low-to-high order is kept, so if one update
				// yields both kinds, the one met at the lower price wins.
				if (printType != ATPOPrintType.InRange && lastPrintType == ATPOPrintType.InRange) {
					lastPrintType			= printType;
				}
			}

			current.Last		= last;
			current.SetPOC();
			current.SetValueArea();

			// Sounds play only on live data, in an RTH profile, and after its initial balance is
			// set.
			if (!Historical && current.IsRTH && current.IsIBSet) {
				if (lastPrintType == ATPOPrintType.NewHigh) {
					AcmeUtils.SoundOff(newHighSound);
				} else if (lastPrintType == ATPOPrintType.NewLow) {
					AcmeUtils.SoundOff(newLowSound);
				}
			}
		}

		/// <summary>
		/// Create new ATPO profile across new profile split
		/// </summary>
		private void CreateProfile(int ab, int pa, DateTime st, DateTime et, double open, int td, bool isRTH) {
			// Session length passed to the profile is et minus st. IsFirstOnChart is true only for
			// the first profile ever made, when current is still null. Only RTH profiles start
			// with a naked POC. When an RTH profile follows a non-RTH one, it takes that session's
			// high and low as ETHHigh and ETHLow. The new profile is appended and becomes current.
			ATPOProfile profile					= new ATPOProfile(Instrument.MasterInstrument, td, ticksPerLevel, et - st, ibDuration, 0, ab, pa, st, et);
			profile.Open						= open;
			profile.IsFirstOnChart				= current == null;
			profile.IsRTH						= isRTH;
			profile.IsPOCNaked					= isRTH;
			profile.ValueAreaWidth				= vaWidthScaled;

			if (current != null && current.IsRTH == false) {
				if (isRTH) {
					profile.ETHHigh				= current.High;
					profile.ETHLow				= current.Low;
				}
			}

			profiles.Add(profile);
			current								= profile;

			Print("\n\n---\n\n");
		}

		/// <summary>
		/// Draws each profile from left to right: range strips, level markers, TPO letters or
		/// blocks, volume bars and the summary text. Smoothing and text hints are changed for this
		/// pass and restored in finally. Any exception is logged and ends the pass, and
		/// isFirstRendering is cleared after the first pass either way.
		/// </summary>
		public override void Plot(Graphics graphics, Rectangle bounds, double min, double max) {
			#region Safties

			if (refID == 0 || current == null) {
				return;
			}

			#endregion

			SmoothingMode savedSmoothingMode	= graphics.SmoothingMode;
			graphics.SmoothingMode				= SmoothingMode.HighQuality;

			TextRenderingHint savedHint			= graphics.TextRenderingHint;
			graphics.TextRenderingHint			= TextRenderingHint.ClearTypeGridFit;

			#region Draw the profiles

			try {
				List<TPO>		periodRow		= null;
				ATPOProfile		profile			= null;

				// tpoWidth is the column width of one TPO: the measured width of "O", truncated,
				// minus 1, at least 2. A width of 9.6 px gives 8.
				SizeF labelSize					= graphics.MeasureString("◀", labelFont);
				SizeF tpoSize					= graphics.MeasureString("O", bracketFont);
				float tpoWidth					= Math.Max(2, (int) tpoSize.Width - 1);

				ATPOVProfile volumeProfile		= null;
				// Opacity span for volume bars; with the defaults 164 and 224 it is 60, so a level
				// at VPOC volume is drawn at alpha 224 and a level with half that volume at 194.
				float volumeRange				= volumeBarMaxOpacity - volumeBarMinOpacity;

				for (int i = 0; i < profiles.Count; i++) {
					profile						= profiles[i];

					#region Exclusions & checks

					// PeriodCount is computed once, on the first pass that reaches this profile.
					if (profile.PeriodCount == 0) {
						SetPeriodCount(profile);
					}

					float profileX				= 0;
					float nextX					= 0;
					GetProfileX(profile, ref profileX, ref nextX);

					// After the first pass, the loop stops at the first profile whose left edge is
					// past the right bound or, unless ignoreRightMargin, whose anchor bar is at or
					// after the last painted bar. Profiles ending left of the view are skipped
					// unless renderAll. The first pass visits every profile, so each RTH profile
					// can be entered in the naked-POC table.
					if (!isFirstRendering) {
						// stop if no more bars need painting
						if (profileX > bounds.Right || (!ignoreRightMargin && profile.AnchorBar >= LastBarIndexPainted)) {
							break;
						}

						// otherwise, skip bars if they are not rendered
						if (!renderAll && nextX < 0) {
							continue;
						}
					}

					#endregion

					#region Draw POC line only if price didn't come back

					// Each RTH profile is entered in nakedPOCs under its index i. Any earlier
					// entry whose POC lies within this profile's low-to-high range is marked not
					// naked and removed. For example, a POC of 4510.25 at index 2 is cleared when
					// the profile at index 5 trades from 4500 to 4515.
					if (profile.IsRTH) {
						if (profile.IsPOCNaked && !nakedPOCs.ContainsKey(i)) {
							nakedPOCs.Add(i, profile);
						}

						// use loop to avoid "collection modified" exception
						int[] nakedKeys				= new int[nakedPOCs.Count];
						nakedPOCs.Keys.CopyTo(nakedKeys, 0);

						foreach (int nakedKey in nakedKeys) {
							ATPOProfile np			= nakedPOCs[nakedKey];
							double pocPrice			= np.POC;
							if (nakedKey < i && pocPrice >= profile.Low && pocPrice <= profile.High) {
								np.IsPOCNaked		= false;
								nakedPOCs.Remove(nakedKey);
							}
						}
					}

					#endregion

					// draw IB range
					float maxDepth				= 0;
					float x						= 0;
					if (profile.IsIBInitialized) {
						// The -1 and +1 widen the strip by a pixel at each end.
						float y1				= ChartControl.GetYByValue(this, profile.IBHigh) - 1;
						float y2				= ChartControl.GetYByValue(this, profile.IBLow) + 1;

						bracketBrush.Color		= ibColor;
						if (profile.IsRTH || (!profile.IsRTH && showIBETH)) {
							graphics.FillRectangle(bracketBrush, profileX + x, y1, rangeThickness - 2, y2 - y1);
							x					+= rangeThickness;
						}

						// Extension bands are drawn in steps: a high above IBHigh draws the band
						// from IBHigh to Ex1, a high above Ex1 adds Ex1 to Ex2, and so on up to
						// Ex4; lows mirror this. They are drawn at profileX, in the column of the
						// IB strip.
						if (showIBExtensions && profile.IsIBSet && profile.IsRTH) {
							if (profile.High > profile.IBHigh) {
								if (showSessionLevels) {
									DrawProfileLevel(graphics, profile.IBHighEx1, ibEx1Color, "x1", profileX, profileX, nextX, profile == current, showSessionLines);
								}

								DrawExtension(graphics, profile.IBHigh, profile.IBHighEx1, profileX, ibEx1Color, true);
							}

							if (profile.High > profile.IBHighEx1) {
								if (showSessionLevels) {
									DrawProfileLevel(graphics, profile.IBHighEx2, ibEx2Color, "x2", profileX, profileX, nextX, profile == current, showSessionLines);
								}

								DrawExtension(graphics, profile.IBHighEx1, profile.IBHighEx2, profileX, ibEx2Color, true);
							}

							if (profile.High > profile.IBHighEx2) {
								if (showSessionLevels) {
									DrawProfileLevel(graphics, profile.IBHighEx3, ibEx3Color, "x3", profileX, profileX, nextX, profile == current, showSessionLines);
								}

								DrawExtension(graphics, profile.IBHighEx2, profile.IBHighEx3, profileX, ibEx3Color, true);
							}

							if (profile.High > profile.IBHighEx3) {
								if (showSessionLevels) {
									DrawProfileLevel(graphics, profile.IBHighEx4, ibEx4Color, "x4", profileX, profileX, nextX, profile == current, showSessionLines);
								}

								DrawExtension(graphics, profile.IBHighEx3, profile.IBHighEx4, profileX, ibEx4Color, true);
							}

							if (profile.Low < profile.IBLow) {
								if (showSessionLevels) {
									DrawProfileLevel(graphics, profile.IBLowEx1, ibEx1Color, "x1", profileX, profileX, nextX, profile == current, showSessionLines);
								}

								DrawExtension(graphics, profile.IBLowEx1, profile.IBLow, profileX, ibEx1Color, false);
							}

							if (profile.Low < profile.IBLowEx1) {
								if (showSessionLevels) {
									DrawProfileLevel(graphics, profile.IBLowEx2, ibEx2Color, "x2", profileX, profileX, nextX, profile == current, showSessionLines);
								}

								DrawExtension(graphics, profile.IBLowEx2, profile.IBLowEx1, profileX, ibEx2Color, false);
							}

							if (profile.Low < profile.IBLowEx2) {
								if (showSessionLevels) {
									DrawProfileLevel(graphics, profile.IBLowEx3, ibEx3Color, "x3", profileX, profileX, nextX, profile == current, showSessionLines);
								}

								DrawExtension(graphics, profile.IBLowEx3, profile.IBLowEx2, profileX, ibEx3Color, false);
							}

							if (profile.Low < profile.IBLowEx3) {
								if (showSessionLevels) {
									DrawProfileLevel(graphics, profile.IBLowEx4, ibEx4Color, "x4", profileX, profileX, nextX, profile == current, showSessionLines);
								}

								DrawExtension(graphics, profile.IBLowEx4, profile.IBLowEx3, profileX, ibEx4Color, false);
							}
						}
					}

					// draw VA range
					if (profile.IsVASet) {
						float y1				= ChartControl.GetYByValue(this, profile.VAHigh) - 1;
						float y2				= ChartControl.GetYByValue(this, profile.VALow) + 1;

						bracketBrush.Color		= vaColor;
						graphics.FillRectangle(bracketBrush, profileX + x, y1, rangeThickness - 2, y2 - y1);

						x						+= rangeThickness;
					}

					// Labels end right-aligned at profileX. Lines start after the last TPO in that
					// row, through OffsetFor plus the strip offset x, and run to nextX.
					if (showSessionLevels) {

						// overlapping ranges
						if (profile.IsRTH || (!profile.IsRTH && showIBETH)) {
							DrawProfileLevel(graphics, profile.IBHigh, ibColor, "IBH", profileX, profileX + OffsetFor(profile, tpoWidth, profile.IBHigh) + x, nextX, profile == current, showSessionLines);
							DrawProfileLevel(graphics, profile.IBLow, ibColor, "IBL", profileX, profileX + OffsetFor(profile, tpoWidth, profile.IBLow) + x, nextX, profile == current, showSessionLines);
						}

						DrawProfileLevel(graphics, profile.High, hmlColor, "HoD", profileX, profileX + OffsetFor(profile, tpoWidth, profile.High) + x, nextX, profile == current, showSessionLines);
						DrawProfileLevel(graphics, profile.Mid, hmlColor, "Mid", profileX, profileX + OffsetFor(profile, tpoWidth, profile.Mid) + x, nextX, profile == current, showSessionLines);
						DrawProfileLevel(graphics, profile.Low, hmlColor, "LoD", profileX, profileX + OffsetFor(profile, tpoWidth, profile.Low) + x, nextX, profile == current, showSessionLines);

						DrawProfileLevel(graphics, profile.VAHigh, vaColor, "VAH", profileX, profileX + OffsetFor(profile, tpoWidth, profile.VAHigh) + x, nextX, profile == current, showSessionLines);
						DrawProfileLevel(graphics, profile.VALow, vaColor, "VAL", profileX, profileX + OffsetFor(profile, tpoWidth, profile.VALow) + x, nextX, profile == current, showSessionLines);

						// A naked POC line runs to the chart's right edge, less the right margin
						// unless ignoreRightMargin. A POC that has been revisited runs only to
						// nextX. In the Bars layout the first profile's line starts half a TPO
						// width left (bars hidden) or a full width left (bars shown), for example
						// 4 px when tpoWidth is 8.
						if (showNakedPOCs && !isFirstRendering && profile.IsPOCNaked) {
							#region Draw extended POC

							int endBuffer		= ignoreRightMargin ? 0 : ChartControl.BarMarginRight;
							float pocY			= ChartControl.GetYByValue(this, profile.POC);
							levelPen.Color		= AcmeColor.Create(levelOpacity, pocColor);

							if (displayStyle == ATPOCDisplayStyle.Letters
								|| (displayStyle == ATPOCDisplayStyle.BarsCurrentOnly && profile != current)
							) {
								graphics.DrawLine(levelPen, profileX, pocY, bounds.Right - endBuffer, pocY);
							} else if (displayStyle == ATPOCDisplayStyle.Bars
								|| (displayStyle == ATPOCDisplayStyle.BarsCurrentOnly && profile == current)
							) {
								graphics.DrawLine(levelPen, profileX - (profile.IsFirstOnChart ? !showPriceBars ? tpoWidth / 2 : tpoWidth : 0), pocY, bounds.Right - endBuffer, pocY);
							}

							// The line was already drawn above, so the label is drawn with
							// withLine false.
							DrawProfileLevel(graphics, profile.POC, pocColor, "POC", profileX, profileX + OffsetFor(profile, tpoWidth, profile.POC) + x, nextX, profile == current, false);
							if (showNakedPOCPrices) {
								RenderExtendedLineLabel(graphics, bounds, profile.POC, pocColor, summaryBrush.Color);
							}

							#endregion
						} else {
							#region Open, Close & POC

							// open and close lines
							float pocY			= ChartControl.GetYByValue(this, profile.POC);
							levelPen.Color		= AcmeColor.Create(levelOpacity, pocColor);

							if (displayStyle == ATPOCDisplayStyle.Letters
								|| (displayStyle == ATPOCDisplayStyle.BarsCurrentOnly && profile != current)
							) {
								graphics.DrawLine(levelPen, profileX, pocY, nextX, pocY);
							} else if (displayStyle == ATPOCDisplayStyle.Bars
								|| (displayStyle == ATPOCDisplayStyle.BarsCurrentOnly && profile == current)
							) {
								graphics.DrawLine(levelPen, profileX - (profile.IsFirstOnChart ? !showPriceBars ? tpoWidth / 2 : tpoWidth : 0), pocY, nextX, pocY);
							}

							DrawProfileLevel(graphics, profile.POC, pocColor, "POC", profileX, profileX + OffsetFor(profile, tpoWidth, profile.POC) + x, nextX, profile == current, false);
						}

						DrawProfileLevel(graphics, profile.Open, openColor, "Open", profileX, profileX + OffsetFor(profile, tpoWidth, profile.Open) + x, nextX, profile == current, showSessionLines);
						// Only finished profiles get a Close marker, because the current profile's
						// Last still changes with each tick.
						if (profile != current) {
							DrawProfileLevel(graphics, profile.Last, openColor, "Close", profileX, profileX + OffsetFor(profile, tpoWidth, profile.Last) + x, nextX, profile == current, showSessionLines);
						}

						#endregion
					}

					// plot all the data for the current profile
					profile.UpTPOs				= 0;
					profile.POCTPOs				= 0;
					profile.DownTPOs			= 0;
					int lastTPOIndex			= 0;

					double priceInChart			= double.MaxValue;

					// The POC is rounded to tick decimals so it can be compared for exact equality
					// with each level's price.
					double roundedPOC			= Math.Round(profile.POC, tickDecimals);

					// For each level, the price is its bottom and high adds ticksPerLevel ticks.
					// The row is drawn half a tick lower so it centres on the prices. With 2 ticks
					// per level, tick 0.25 and level price 100.00, the row spans 100.375 down to
					// 99.875.
					foreach (int level in profile.Levels.Keys) {
						double price			= PriceForLevel(level);
						double high				= price + TickSize * ticksPerLevel;
						double low				= high - (ticksPerLevel * TickSize);


						float y					= ChartControl.GetYByValue(this, high - TickSize / 2);
						float rectHeight		= ChartControl.GetYByValue(this, low - TickSize / 2) - y;


						periodRow				= profile.Levels[level];

						// Letters layout packs TPOs left by their position in the row. Bars layout
						// places each TPO in a column for its anchor bar: anchored 3 bars after
						// the profile start, it sits at profileX + 3 * tpoWidth + x.
						int bracketIdx			= 0;
						foreach (TPO tpo in periodRow) {
							float xCoord		= profileX + bracketIdx * tpoWidth + x;

							// Highlighting an opening TPO needs both showBracketOpens and
							// hiliteBracketOpens and a non-transparent colour; otherwise the
							// colour comes from the TPO's period or, in Session style, from the
							// profile index.
							if (tpo.FirstInPeriod && showBracketOpens && hiliteBracketOpens && openTPOColor.A > 0) {
								bracketBrush.Color		= openTPOColor;
							} else {
							    bool isInValueArea	 = price >= profile.VALow && price <= profile.VAHigh;

							    if (colorStyle == ATPOCColorStyle.ByPeriod) {
									bracketBrush.Color	= GetPeriodColor(tpo.Period, isInValueArea);
							    }

								if (colorStyle == ATPOCColorStyle.Session) {
							    	bracketBrush.Color	= GetPeriodColor(i, isInValueArea);
								}
							}

							if (displayStyle == ATPOCDisplayStyle.Bars
								|| (displayStyle == ATPOCDisplayStyle.BarsCurrentOnly && profile == current)
							) {
								int depth			= tpo.Anchor - profile.AnchorBar;
								maxDepth			= Math.Max(maxDepth, depth);
								float depthStart	= profileX + depth * tpoWidth + x;

								RectangleF bracketR	= RectangleF.FromLTRB(depthStart, y, depthStart + tpoWidth, y + rectHeight);

								if (blockStyle == ATPOCBlockStyle.Letters) {
									// At the open price, the first TPO of the row gets index -1,
									// which BracketForIndex turns into "O".
									string bracket	= BracketForIndex(
										price != profile.Open || bracketIdx != 0 ? tpo.Period : -1,
										tpo.FirstInPeriod,
										profile.IsRTH
									);

									graphics.DrawString(bracket, bracketFont, bracketBrush, bracketR, centerFormat);
								} else if (blockStyle == ATPOCBlockStyle.Blocks) {
									graphics.FillRectangle(bracketBrush, bracketR);
								}
							} else if (displayStyle == ATPOCDisplayStyle.Letters
								|| (displayStyle == ATPOCDisplayStyle.BarsCurrentOnly && profile != current)
							) {
							    RectangleF bracketR	= RectangleF.FromLTRB(xCoord, y, xCoord + tpoWidth, y + rectHeight);

								if (blockStyle == ATPOCBlockStyle.Letters) {
									string bracket	= BracketForIndex(
										price != profile.Open || bracketIdx != 0 ? tpo.Period : -1,
										tpo.FirstInPeriod,
										profile.IsRTH
									);

									graphics.DrawString(bracket, bracketFont, bracketBrush, bracketR, centerFormat);
								} else if (blockStyle == ATPOCBlockStyle.Blocks) {
									graphics.FillRectangle(bracketBrush, bracketR);
								}
							}

							bracketIdx++;
						}

						// get lowest dispayed price to align summary
						priceInChart		= Math.Min(priceInChart, low);

						// For the current profile, records how many TPOs sit at the last price's
						// level; in Letters layout the price arrow goes just past that row.
						if (profile == current && level == LevelForPrice(lastPrice)) {
							lastTPOIndex		= periodRow.Count;
						}

						if (price > roundedPOC) {
							profile.UpTPOs		+= periodRow.Count;
						} else if (price < roundedPOC) {
							profile.DownTPOs	+= periodRow.Count;
						} else if (price == roundedPOC) {
							// POC TPOs are assigned rather than added, because only the level
							// exactly at the rounded POC matches.
							profile.POCTPOs		= periodRow.Count;
						}
					}

					// volume
					volumeProfile				= i < volumeProfiles.Count ? volumeProfiles[i] : null;

					#region VP

					if (showVolumeProfile && volumeProfile != null) {
						float proX				= 0;
						float profVWidth		= 0;
						if (displayStyle == ATPOCDisplayStyle.Bars
							|| (displayStyle == ATPOCDisplayStyle.BarsCurrentOnly && profile == current)
						) {
							// The volume bars start to the right of the TPOs: maxDepth + 4 columns
							// in Bars layout, PeriodMax + 3 in Letters, plus half the arrow width.
							// Width is the smaller of a quarter of the profile span and the room
							// left, capped at vpMaxWidth. Span 400, proX 120 and tpoWidth 8 give
							// min(100, 256) = 100.
							proX				= tpoWidth * (maxDepth + 4) + labelSize.Width / 2;
							profVWidth			= Math.Min((nextX - profileX) / 4, nextX - profileX - (proX + tpoWidth * 3));
						} else if (displayStyle == ATPOCDisplayStyle.Letters
							|| (displayStyle == ATPOCDisplayStyle.BarsCurrentOnly && profile != current)
						) {
							proX				= tpoWidth * (profile.PeriodMax + 3) + labelSize.Width / 2;
							profVWidth			= Math.Min((nextX - profileX) / 4, nextX - profileX - (proX + tpoWidth * 3));
						}

						if (profVWidth > 0) {
							if (profVWidth > vpMaxWidth) {
								profVWidth		= vpMaxWidth;
							}

							ATPOVLevel priceLevel	= null;

							foreach (int level in volumeProfile.Levels.Keys) {
								priceLevel			= volumeProfile.Levels[level];
								double price		= PriceForLevel(level);
								double high			= price + TickSize * ticksPerLevel;
								double low			= high - (ticksPerLevel * TickSize);


								float y				= ChartControl.GetYByValue(this, high - TickSize / 2);
								float rectHeight	= ChartControl.GetYByValue(this, low - TickSize / 2) - y;


								float xCoord		= profileX + proX;
								// The VPOC holds the largest volume, so the factor runs from 0 to
								// 1 and scales both length and alpha. A level of 500 against a
								// VPOC of 2000 gives 0.25: 25 px of 100, at alpha 164 + 60 * 0.25
								// = 179.
								float valFactor		= ((float) priceLevel.Volume) / volumeProfile.VPOC.Volume;
								float size			= valFactor * profVWidth;

								Color vpBarColor	= Color.Empty;
								// Ordinary levels are coloured as value area only when that
								// display is on and the value area is set; the VPOC level uses its
								// own colour and adds a line from its bar end to nextX.
								if (priceLevel != volumeProfile.VPOC) {
									bool isVA		= showVPValueArea && volumeProfile.IsVASet && price <= volumeProfile.VAHigh && price >= volumeProfile.VALow;
									vpBarColor		= isVA ? vaBarColor : volumeBarColor;
								} else if (priceLevel == volumeProfile.VPOC) {
									vpBarColor		= vpocBarColor;

									levelPen.Color	= AcmeColor.Create(levelOpacity, vpocBarColor);

									graphics.DrawLine(
										levelPen,
										xCoord + size,
										(int) (y + rectHeight / 2),
										nextX,
										(int) (y + rectHeight / 2)
									);
								}

								volumeProfileBrush.Color	= AcmeColor.Create(volumeBarMinOpacity + volumeRange * valFactor, vpBarColor);

								graphics.FillRectangle(volumeProfileBrush, xCoord, y, size, rectHeight);

								// side text
								if (volumeAtPriceStyle != ATPOVolumeAtPrice.None && showVolumeAtPrice && rectHeight > 3) {
									float sx		= xCoord + size;
									string s		= "◂" + (dataType == ATPOCDataType.Minute ? string.Format("{0:0.#}K", priceLevel.Volume / 1000d) : priceLevel.Volume.ToString());

									using (Font sf	= new Font("Segoe UI Symbol", rectHeight - 3, FontStyle.Regular, GraphicsUnit.Pixel)) {
										SizeF sz	= graphics.MeasureString(s, sf);
										graphics.FillRectangle(vapBrush, sx + 2, y, sz.Width, rectHeight);
										graphics.DrawString(s, sf, summaryBrush, sx + 2, y + rectHeight / 2, vapFormat);
									}
								}
							}
						}
					}

					#endregion

					#region Session summaries

					// The arrow marks lastPrice: after the deepest bar column in Bars layout, or
					// after the last-price row in Letters layout.
					if (profile == current) {
						float arrowX			= 0;
						if (displayStyle == ATPOCDisplayStyle.Bars
							|| (displayStyle == ATPOCDisplayStyle.BarsCurrentOnly && profile == current)
						) {
							arrowX				= profileX + tpoWidth * (maxDepth + 1) + x;
						} else if (displayStyle == ATPOCDisplayStyle.Letters
							|| (displayStyle == ATPOCDisplayStyle.BarsCurrentOnly && profile != current)
						) {
							arrowX				= profileX + lastTPOIndex * tpoWidth + x;
						}

						// current price arrow
						graphics.DrawString("◀", labelFont, summaryBrush, arrowX + tpoWidth, ChartControl.GetYByValue(this, lastPrice), centerFormat);
					}

					// current scores, etc.
					if (summaryStyle == ATPOCSummaryStyle.Long) {
						string summary		= string.Format(
							"R: {0:##0.00##}pts\nIB: {1:##0.00##}pts\nTPOs: {2} ({3}/{4}/{5})\nRF: {6}",
							profile.High - profile.Low,
							profile.IBHigh - profile.IBLow,
							profile.TotalTPOs,
							profile.UpTPOs,
							profile.POCTPOs,
							profile.DownTPOs,
							profile == current ? profile.RealtimeRotationFactor : profile.HistoricalRotationFactor
						);

						if (volumeProfile != null) {
							summary			+= string.Format("\n∑{0}K", volumeProfile.TotalVolume.ToString("0,"));
						}

						graphics.DrawString(
							summary,
							summaryFont,
							summaryBrush,
							profileX + ((displayStyle == ATPOCDisplayStyle.Letters) ? x : rangeThickness),
							ChartControl.GetYByValue(this, priceInChart) + Math.Max(summaryFontSize * 5f, 30.0f),
							leftFormat
						);
					} else if (summaryStyle == ATPOCSummaryStyle.Short) {
						string summary		= string.Format(
							"R: {0:##0.00##}pts\nTPOs: {1}",
							profile.High - profile.Low,
							profile.TotalTPOs
						);

						if (volumeProfile != null) {
							summary			+= string.Format("\n∑{0}K", volumeProfile.TotalVolume.ToString("0,"));
						}

						graphics.DrawString(
							summary,
							summaryFont,
							summaryBrush,
							profileX + ((displayStyle == ATPOCDisplayStyle.Letters) ? x : rangeThickness),
							ChartControl.GetYByValue(this, priceInChart) + Math.Max(summaryFontSize * 3f, 30.0f),
							leftFormat
						);
					}

					#endregion
				}
			} catch (Exception e) {
				// An exception ends drawing for this paint, so profiles after the failing one are
				// not drawn until the next paint.
				Log(e.Message, LogLevel.Warning);
			} finally {
				isFirstRendering				= false;

				graphics.SmoothingMode			= savedSmoothingMode;
				graphics.TextRenderingHint		= savedHint;
			}

			#endregion

			// The base class draws after this class's profiles, on top of them.
			base.Plot(graphics, bounds, min, max);
		}

		/// <summary>
		/// Returns where a level line should start relative to the profile. It is 0 when the level
		/// holds no TPOs. In Letters layout it is the end of the row: 5 TPOs at width 8 give 40. In
		/// Bars layout only the first profile shifts left, half a width with bars hidden or a full
		/// one with bars shown. BarsCurrentOnly always gets 0.
		/// </summary>
		private float OffsetFor(ATPOProfile profile, float width, double price) {
			List<TPO>	row						= null;
			float xOffset						= 0;

			int level							= LevelForPrice(price);
			if (profile.Levels.TryGetValue(level, out row)) {
				if (displayStyle == ATPOCDisplayStyle.Bars) {
					xOffset					= profile.IsFirstOnChart ? -(!showPriceBars ? width / 2 : width) : 0;
				} else if (displayStyle == ATPOCDisplayStyle.Letters) {
					xOffset					= row.Count * width;
				}
			}

			return xOffset;
		}

		/// <summary>
		/// Maps a TPO's period to its bracket letter. The RTH or ETH start offset is added first,
		/// then the result wraps modulo the Brackets length, so with N entries an index of N + 2
		/// gives entry 2.
		/// </summary>
		private string BracketForIndex(int index, bool firstInPeriod, bool isRTH) {
			// blank out opens
			if (index < 0 || (firstInPeriod && showBracketOpens)) {
				return "O";
			}

			if (isRTH) {
				index				+= startBracketRTH;
			}

			if (!isRTH) {
				index				+= startBracketETH;
			}

			int i				= index % Brackets.Length;
			return Brackets[i];
		}

		/// <summary>
		/// Dual uses one colour inside the value area and another outside it. The spectrum schemes
		/// pick by period modulo their length, so period 17 with 16 custom colours gives entry 1.
		/// Any other scheme falls back to singleColor.
		/// </summary>
		private Color GetPeriodColor(int period, bool inValueArea) {
			if (colorScheme == ATPOCColorScheme.Dual) {
				if (inValueArea) {
					return singleVAColor;
				}

				return singleColor;
			}

			Color[] packColors		= null;
			if (colorScheme == ATPOCColorScheme.SpectrumOne) {
				packColors			= spectrum1;
			} else if (colorScheme == ATPOCColorScheme.SpectrumTwo) {
				packColors			= spectrum2;
			} else if (colorScheme == ATPOCColorScheme.SpectrumCustom) {
				packColors			= spectrumCustom;
			}

			if (packColors != null) {
				int i				= period % packColors.Length;
				return packColors[i];
			}

			return singleColor;
		}

		/// <summary>
		/// Counts the bar periods the profile can span: whole days between start and end plus one,
		/// times session minutes, divided by period. A 390-minute session within one day on
		/// 30-minute bars gives 13.
		/// </summary>
		private void SetPeriodCount(ATPOProfile profile) {
			if (profile.PeriodCount != 0) {
				return;
			}

			int numDays				= ((int) (profile.EndTime - profile.StartTime).TotalDays) + 1;
			profile.PeriodCount		= (int) (profile.SessionLength.TotalMinutes * numDays / period);
		}

		/// <summary>
		/// Skipped when the colour is fully transparent. Upper bands are nudged 1 px up and lower
		/// bands 1 px down, so they line up with the widened IB strip.
		/// </summary>
		private void DrawExtension(Graphics graphics, double lo, double hi, float x, Color color, bool isHi) {
			if (color.A > 0) {
				float top			= ChartControl.GetYByValue(this, hi) + (isHi ? -1 : 1);
				float bot			= ChartControl.GetYByValue(this, lo) + (isHi ? -1 : 1);

				bracketBrush.Color	= color;

				graphics.FillRectangle(bracketBrush, x, top, rangeThickness - 2, bot - top);
			}
		}

		/// <summary>
		/// The first profile starts at bar 0's x, which may come before its session start time; the
		/// others start at their StartTime. If the chart throws ArgumentException, the values
		/// already assigned are kept; Plot passes 0 for both.
		/// </summary>
		private void GetProfileX(ATPOProfile profile, ref float startX, ref float endX) {
			if (profile == null) {
				return;
			}

			try {
				// special case for first profile
				startX				= profile.IsFirstOnChart ? ChartControl.GetXByBarIdx(BarsArray[0], 0) : ChartControl.GetXByTime(profile.StartTime);

				endX				= ChartControl.GetXByTime(profile.EndTime);
			} catch (ArgumentException) {
			}
		}

		/// <summary>
		/// Dates use the short date pattern of the current culture.
		/// </summary>
		private string GetLongTermLabel(ATPOProfile profile) {
			return profile.StartTime.ToString("d") + " - " + profile.EndTime.ToString("d");
		}

		/// <summary>
		/// Convenience overload that always draws the line.
		/// </summary>
		private void DrawProfileLevel(Graphics g, double price, Color color, string label, float lx, float sx, float ex, bool isCurrent) {
			DrawProfileLevel(g, price, color, label, lx, sx, ex, isCurrent, true);
		}

		/// <summary>
		/// Draws a line from sx to ex at the price's y when withLine is set, then a label ending
		/// right-aligned at lx, such as "4512.25 VAH ▶". The price is left out unless the style is
		/// All, or CurrentOnly for the current profile.
		/// </summary>
		private void DrawProfileLevel(Graphics g, double price, Color color, string label, float lx, float sx, float ex, bool isCurrent, bool withLine) {
			float y						= ChartControl.GetYByValue(this, price);

			if (withLine) {
				levelPen.Color			= AcmeColor.Create(levelOpacity, color);
				g.DrawLine(levelPen, sx, y, ex, y);
			}

			levelBrush.Color			= color;

			string pstr					= string.Empty;
			if (levelPriceStyle == ATPOCLevelPriceStyle.All || (levelPriceStyle == ATPOCLevelPriceStyle.CurrentOnly && isCurrent)) {
				pstr					= Instrument.MasterInstrument.FormatPrice(price);
			}

			g.DrawString(pstr + " " + label + " ▶", labelFont, levelBrush, lx, y, rightFormat);
		}

		#region DisplayName

		#region Profile - TPO

		[Description("This sets the width (in pixels) of the TPO blocks or letters, depending on the display style.")]
		[Category("Parameters")]
		[DisplayName("1. Profile - TPO, Block & Letter Size")]
		public int TPOBlockWidth {
			get {
				return tpoBlockWidth;
			}
			set {
				// Clamped to at least MIN_BLOCK_SIZE (5); the bracket font in OnStartUp is sized
				// from this value.
				tpoBlockWidth			= Math.Max(MIN_BLOCK_SIZE, value);
			}
		}

		[Description("The value area percentage for the TPO profile or blocks. Valid values are 1 - 99.")]
		[DisplayName("1. Profile - TPO, Value Area Percentage")]
		[Category("Parameters")]
		public float TPOValueAreaWidth {
			get {
				return vaWidth;
			}
			set {
				// Clamped to 1 through 99; 150 becomes 99 and 0 becomes 1.
				vaWidth					= Math.Min(Math.Max(1.0f, value), 99.0f);
			}
		}

		[Description("The number of prices which should be assigned to each level in the both the TPO and volume profile. This setting allows prices to be grouped to make profiles easier to read, especially letter-based profiles, at the cost of profile 'resolution.' NOTE: This value will automatically be set to 1 for long-term profile.")]
		[Category("Parameters")]
		[DisplayName("1. Profile - Prices Per Level")]
		public int TicksPerLevel {
			get {
				return ticksPerLevel;
			}
			set {
				// At least 1, because level numbers come from dividing tick counts by this value.
				ticksPerLevel			= Math.Max(1, value);
			}
		}
		
		[Description("If true, this will combine the ETH and RTH profiles if using an ETH session template on your chart. Set to false to allow separate ETH and RTH profiles.")]
		[Category("Parameters")]
		[DisplayName("1. Profile - Combine ETH + RTH")]
		public bool CombineSessionProfiles {
			get {
				return combineSessionProfiles;
			}
			set {
				// Read only in OnStartUp, when the session mode is chosen.
				combineSessionProfiles	= value;
			}
		}

		#endregion

		#region Profile - Volume

		[Description("The minumum opacity (brightness) of the volume profile bars, if shown. Valid range is 0 to 255.")]
		[Category("Parameters")]
		[DisplayName("1. Profile - Volume, Opacity, Min")]
		public int VolumeBarMinOpacity {
			get {
				return volumeBarMinOpacity;
			}
			set {
				// Only the lower bound is enforced; Plot adds a share of the max-min span to this
				// alpha.
				volumeBarMinOpacity		= Math.Max(0, value);
			}
		}

		[Description("The maximum opacity (brightness) of the volume profile bars, if shown. Valid range is 0 to 255.")]
		[Category("Parameters")]
		[DisplayName("1. Profile - Volume, Opacity, Max")]
		public int VolumeBarMaxOpacity {
			get {
				return volumeBarMaxOpacity;
			}
			set {
				volumeBarMaxOpacity		= Math.Max(0, value);
			}
		}
		
		[Description("Sets the type of data used to create the volume profile. Minute data is much faster but may be a bit less precise. Tick-based profiles are the most detailed, but slower to load.")]
		[Category("Parameters")]
		[DisplayName("1. Profile - Volume, Data Type")]
		public ATPOCDataType VolumeProfileDataType {
			get {
				return dataType;
			}
			set {
				// Read in Initialize to pick the secondary series, and on every secondary update
				// in AddVolumePrint.
				dataType = value;
			}
		}
		
		[Description("The value area percentage for the volume profile. Valid values are 1 - 99.")]
		[Category("Parameters")]
		[DisplayName("1. Profile - Volume, Value Area Percentage")]
		public float VolumeProfileValueAreaWidth {
			get {
				return vpVAWidth;
			}
			set {
				// Keeps the scaled fraction in step so profiles created later get the new width.
				vpVAWidth					= Math.Min(Math.Max(1.0f, value), 99.0f);
				vpVAWidthScaled				= vpVAWidth / 100d;
			}
		}

		[Description("The maximum width in pixels for the volume profile.")]
		[Category("Parameters")]
		[DisplayName("1. Profile - Volume, Max Width")]
		public int VolumeProfileMaxWidth {
			get {
				return vpMaxWidth;
			}
			set {
				// Plot uses this as the upper limit on the volume bar length.
				vpMaxWidth					= Math.Max(value, 1);
			}
		}

		[Description("Controls how volume-at-price is displayed. Set to Flash or Toggle then press SHIFT+Spacebar to see the display if the volume bars are tall enough. Set to None to hide.")]
		[Category("Parameters")]
		[DisplayName("1. Profile - Volume, At Price")]
		public ATPOVolumeAtPrice VolumeAtPriceStyle {
			get {
				return volumeAtPriceStyle;
			}
			set {
				// OnStartUp and OnTermination use this value to hook and unhook the key handlers.
				volumeAtPriceStyle			= value;
			}
		}

		#endregion

		[Description("The duration, in minutes, of the initial balance range. Must be equal or greater than the number of minutes in each chart bar.")]
		[Category("Parameters")]
		[DisplayName("1. Profile - IB Duration")]
		public int IBDuration {
			get {
				return ibDuration;
			}
			set {
				// OnStartUp raises this to the bar period when it is shorter.
				ibDuration				= Math.Max(1, value);
			}
		}

		[Description("This is an optimization setting. If true, all sessions that are loaded on a chart are rendered whether showing or scrolled out of view. If false, only the sessions in the visible chart area are drawn. This can impact the naked POC lines. If a profile has a naked POC and it is off screen, the extended line won't be drawn. Set to true if naked POCs are important to you.")]
		[Category("Parameters")]
		[DisplayName("1. Profile - Render All")]
		public bool RenderAll {
			get {
				return renderAll;
			}
			set {
				renderAll				= value;
			}
		}

		#region Style

		[Description("Sets the thickness of the lines used to mark the range of the initial balance and value areas, etc.")]
		[Category("Parameters")]
		[DisplayName("2. Style - Range Line Thickness")]
		public int RangeThickness {
			get {
				return rangeThickness;
			}
			set {
				// At least MIN_RANGE_LINE_THICKNESS, so the strips, drawn 2 px narrower, are never
				// thinner than 1 px.
				rangeThickness			= Math.Max(MIN_RANGE_LINE_THICKNESS, value);
			}
		}

		[Description("The style of the session profile level lines.")]
		[Category("Parameters")]
		[DisplayName("2. Style - Level Line")]
		public DashStyle LevelStyle {
			get {
				return levelStyle;
			}
			set {
				levelStyle				= value;
			}
		}

		[Description("The thickness of the session profile level lines.")]
		[Category("Parameters")]
		[DisplayName("2. Style - Level Line, Thickness")]
		public int LevelThickness {
			get {
				return levelThickness;
			}
			set {
				// No bounds are applied to this value.
				levelThickness			= value;
			}
		}

		[Description("The opacity of the session profile level lines. Valid range is 0 to 255.")]
		[Category("Parameters")]
		[DisplayName("2. Style - Level Line, Opacity")]
		public int LevelOpacity {
			get {
				return levelOpacity;
			}
			set {
				levelOpacity			= Math.Max(0, value);
			}
		}

		[Description("Controls the display of prices next to the session level markers, if shown.")]
		[Category("Parameters")]
		[DisplayName("2. Style - Level Price, Labels")]
		public ATPOCLevelPriceStyle LevelPriceStyle {
			get {
				return levelPriceStyle;
			}
			set {
				levelPriceStyle			= value;
			}
		}

		[Description("This sets the size (in pixels) of the font used to create the profile level labels.")]
		[Category("Parameters")]
		[DisplayName("2. Style - Font Size, Labels")]
		public float LabelFontSize {
			get {
				return labelFontSize;
			}
			set {
				// No bounds are applied to this value.
				labelFontSize			= value;
			}
		}

		[Description("This sets the size (in pixels) of the font used to create the profile summaries.")]
		[Category("Parameters")]
		[DisplayName("2. Style - Font Size, Summaries")]
		public float SummaryFontSize {
			get {
				return summaryFontSize;
			}
			set {
				summaryFontSize			= value;
			}
		}

		[Description("Set to true to use a bold font when printing bracket letters, false for regular font.")]
		[Category("Parameters")]
		[DisplayName("2. Style - Bracket Letter, Bold Font")]
		public bool LabelFontBold {
			get {
				return bracketFontBold;
			}
			set {
				// Sets bracketFontBold, which decides whether OnStartUp builds the bracket font in
				// bold.
				bracketFontBold			= value;
			}
		}

		[Description("Sets the starting bracket letter for the RTH session, if applicable.")]
		[Category("Parameters")]
		[TypeConverter(typeof(BracketCollectionConverter))]
		[DisplayName("2. Style - Bracket Letter, Start RTH")]
		public int StartBracketRTH {
			get {
				return startBracketRTH;
			}
			set {
				// Added to every RTH bracket index in BracketForIndex before wrapping.
				startBracketRTH			= value;
			}
		}

		[Description("Sets the starting bracket letter for the ETH session, if applicable.")]
		[Category("Parameters")]
		[TypeConverter(typeof(BracketCollectionConverter))]
		[DisplayName("2. Style - Bracket Letter, Start ETH")]
		public int StartBracketERTH {
			get {
				return startBracketETH;
			}
			set {
				// Added to every non-RTH bracket index in BracketForIndex before wrapping.
				startBracketETH			= value;
			}
		}

		[Description("Sets spectrum of colors to use with TPOs. Schemes can be one of the built-in specrums, a single color or one of your own.")]
		[Category("Parameters")]
		[DisplayName("2. Style - TPO Display, Color Scheme")]
		public ATPOCColorScheme TPOColorScheme {
			get {
				return colorScheme;
			}
			set {
				colorScheme				= value;
			}
		}

		[Description("Sets whether to color individual TPOs or all TPOs for a session using the specified color scneme.")]
		[Category("Parameters")]
		[DisplayName("2. Style - TPO Display, Coloration")]
		public ATPOCColorStyle ColorStyle {
			get {
				return colorStyle;
			}
			set {
				colorStyle				= value;
			}
		}

		[Description("Sets the display style for the session. A classic profile can be displayed, or the TPOs can be stacked up as vertcal bars.")]
		[Category("Parameters")]
		[DisplayName("2. Style - TPO Display")]
		public ATPOCDisplayStyle DisplayStyle {
			get {
				return displayStyle;
			}
			set {
				displayStyle			= value;
			}
		}
		
		[Description("Sets the display style for the TPO blocks. Either colored letters or colored blocks can be displayed.")]
		[Category("Parameters")]
		[DisplayName("2. Style - TPO Display, Format")]
		public ATPOCBlockStyle BlockStyle {
			get {
				return blockStyle;
			}
			set {
				blockStyle				= value;
			}
		}

		[Description("Set to true to show the first print of a TPO bracket with the reserved letter 'O' (if showing letters).")]
		[Category("Parameters")]
		[DisplayName("2. Style - TPO Display, Show Bracket Opens")]
		public bool ShowBracketOpens {
			get {
				return showBracketOpens;
			}
			set {
				// With this on, every first-in-period TPO is drawn as "O", and hiliteBracketOpens
				// becomes able to colour it.
				showBracketOpens		= value;
			}
		}

		[Description("Set to true to highlight the first print of a TPO bracket the specified opening TPO highlight color. NOTE: this parameter has no effect if 'Show Bracket Opens' is false.")]
		[Category("Parameters")]
		[DisplayName("2. Style - TPO Display, Highlight Bracket Opens")]
		public bool HiliteBracketOpens {
			get {
				return hiliteBracketOpens;
			}
			set {
				// Only read together with showBracketOpens and a non-transparent openTPOColor.
				hiliteBracketOpens		= value;
			}
		}

		[Description("Set to true to allow extended price levels such as naked POCs to extend all the way to the right side of the chart, even if the right margin value is set to a value greater than zero.")]
		[Category("Parameters")]
		[DisplayName("2. Style - Ignore Right Margin")]
		public bool IgnoreRightMargin {
			get {
				return ignoreRightMargin;
			}
			set {
				// Removes the right margin from naked POC lines and from the loop's stop test at
				// the last painted bar.
				ignoreRightMargin		= value;
			}
		}

		[Description("Controls the amount of information shown in the profile summary. Set to 'None' to hide the profile style.")]
		[Category("Parameters")]
		[DisplayName("2. Style - Session Summary")]
		public ATPOCSummaryStyle SessionSummaryStyle {
			get {
				return summaryStyle;
			}
			set {
				summaryStyle			= value;
			}
		}

		#endregion

		#region Show

		[Description("Set to true to display text markers for levels such as initial balance, value area, etc., false to hide.")]
		[Category("Parameters")]
		[DisplayName("3. Show - Level Markers")]
		public bool ShowSessionLevels {
			get {
				return showSessionLevels;
			}
			set {
				showSessionLevels		= value;
			}
		}

		[Description("Set to true to display horizontal lines for levels such as initial balance, value area, etc., false to hide. Note this setting has no effect when session level markers are not shown.")]
		[Category("Parameters")]
		[DisplayName("3. Show - Level Lines")]
		public bool ShowSessionLines {
			get {
				return showSessionLines;
			}
			set {
				// Passed as withLine for most level markers; the POC line is drawn separately
				// whatever this is set to.
				showSessionLines		= value;
			}
		}

		[Description("Set to true to display the volume profile, false to hide.")]
		[Category("Parameters")]
		[DisplayName("3. Show - Volume Profile")]
		public bool ShowVolumeProfile {
			get {
				return showVolumeProfile;
			}
			set {
				showVolumeProfile		= value;
			}
		}

		[Description("Set to true to display the volume profile value area, false to hide.")]
		[Category("Parameters")]
		[DisplayName("3. Show - Volume Profile, Value Area")]
		public bool ShowVolumeProfileValueArea {
			get {
				return showVPValueArea;
			}
			set {
				// Also decides whether AddVolumePrint recomputes the value area after each print.
				showVPValueArea			= value;
			}
		}

		[Description("Set to false to hide the chart bars, true to show.")]
		[Category("Parameters")]
		[DisplayName("3. Show - Price Bars")]
		public bool ShowPriceBars {
			get {
				return showPriceBars;
			}
			set {
				// Read in OnStartUp to hide the bars and in OnTermination to restore them, and by
				// the first-profile offsets in Plot.
				showPriceBars			= value;
			}
		}

		[Description("Sets whether to show the IB range in the ETH session, if configured for split profiles.")]
		[Category("Parameters")]
		[DisplayName("3. Show - Initial Balance, ETH Session")]
		public bool ShowIBETH {
			get {
				return showIBETH;
			}
			set {
				showIBETH				= value;
			}
		}

		[Description("Set true to show the initial balance extension levels, false to hide.")]
		[Category("Parameters")]
		[DisplayName("3. Show - Initial Balance, Extensions")]
		public bool ShowIBExtensions {
			get {
				return showIBExtensions;
			}
			set {
				showIBExtensions		= value;
			}
		}

		[Description("Set true to show naked POCs, based on the RTH session. Note that this parameter is affected by the 'Render All' setting.")]
		[Category("Parameters")]
		[DisplayName("3. Show - Naked POCs")]
		public bool ShowNakedPOCs {
			get {
				return showNakedPOCs;
			}
			set {
				showNakedPOCs			= value;
			}
		}

		[Description("Set true to show naked VPOCs price labels, if naked VPOCs are shown.")]
		[Category("Parameters")]
		[DisplayName("3. Show - Naked POCs, Price Labels")]
		public bool ShowNakedPOCPrices {
			get {
				return showNakedPOCPrices;
			}
			set {
				showNakedPOCPrices		= value;
			}
		}

		#endregion

		#region Sound

		[Description("The sound to play when a new high is achieved. Note that this sound will only be played after the IB is established, and during RTH only.")]
		[Category("Parameters")]
		[TypeConverter(typeof(SoundCollectionConverter))]
		[DisplayName("4. Sound - New High")]
		public string NewHighSound {
			get {
				return newHighSound;
			}
			set {
				// Played from AddTPOPrint on live RTH data once the IB is set.
				newHighSound			= value;
			}
		}

		[Description("The sound to play when a new low is established. Note that this sound will only be played after the IB is established, and during RTH only.")]
		[Category("Parameters")]
		[TypeConverter(typeof(SoundCollectionConverter))]
		[DisplayName("4. Sound - New Low")]
		public string NewLowSound {
			get {
				return newLowSound;
			}
			set {
				newLowSound				= value;
			}
		}

		#endregion

		#region Color

		#region Level

		[Description("A special color can be assigned to the first TPO of the profile for easy finding. Set to 'Transparent' to use the regular color for this TPO.")]
		[Category("Parameters")]
		[DisplayName("0. Color - Level, Opening TPO Highlight")]
		public Color OpenTPOColor {
			get {
				return openTPOColor;
			}
			set {
				openTPOColor			= value;
			}
		}

		/// <summary>
		/// Hidden from the property grid. These string twins save and restore each Color through
		/// SerializableColor, so every colour setting has a matching text form.
		/// </summary>
		[Browsable(false)]
		public string OpenTPOColorSerialize {
			get { return SerializableColor.ToString(openTPOColor); }
			set { openTPOColor = SerializableColor.FromString(value); }
		}

		[Description("The color of the lines marking the value area high and low.")]
		[Category("Parameters")]
		[DisplayName("0. Color - Level, Value Area")]
		public Color VAHiLowColor {
			get {
				return vaColor;
			}
			set {
				vaColor					= value;
			}
		}

		[Browsable(false)]
		public string VAHiLowColorSerialize {
			get { return SerializableColor.ToString(vaColor); }
			set { vaColor = SerializableColor.FromString(value); }
		}

		[Description("The color of the Point Of Control for the profile.")]
		[Category("Parameters")]
		[DisplayName("0. Color - Level, POC")]
		public Color POCColor {
			get {
				return pocColor;
			}
			set {
				pocColor				= value;
			}
		}

		[Browsable(false)]
		public string POCColorSerialize {
			get { return SerializableColor.ToString(pocColor); }
			set { pocColor = SerializableColor.FromString(value); }
		}

		[Description("The color of the initial balance labels and level lines.")]
		[Category("Parameters")]
		[DisplayName("0. Color - Level, Initial Balance")]
		public Color IBColor {
			get {
				return ibColor;
			}
			set {
				ibColor					= value;
			}
		}

		[Browsable(false)]
		public string IBColorSerialize {
			get { return SerializableColor.ToString(ibColor); }
			set { ibColor = SerializableColor.FromString(value); }
		}

		[Description("The color of the initial balance extension number 1.")]
		[Category("Parameters")]
		[DisplayName("0. Color - Level, IB Extension 1")]
		public Color IBEx1Color {
			get {
				return ibEx1Color;
			}
			set {
				ibEx1Color				= value;
			}
		}

		[Browsable(false)]
		public string IBEx1ColorSerialize {
			get { return SerializableColor.ToString(ibEx1Color); }
			set { ibEx1Color = SerializableColor.FromString(value); }
		}

		[Description("The color of the initial balance extension number 2.")]
		[Category("Parameters")]
		[DisplayName("0. Color - Level, IB Extension 2")]
		public Color IBEx2Color {
			get {
				return ibEx2Color;
			}
			set {
				ibEx2Color				= value;
			}
		}

		[Browsable(false)]
		public string IBEx2ColorSerialize {
			get { return SerializableColor.ToString(ibEx2Color); }
			set { ibEx2Color = SerializableColor.FromString(value); }
		}

		[Description("The color of the initial balance extension number 3.")]
		[Category("Parameters")]
		[DisplayName("0. Color - Level, IB Extension 3")]
		public Color IBEx3Color {
			get {
				return ibEx3Color;
			}
			set {
				ibEx3Color				= value;
			}
		}

		[Browsable(false)]
		public string IBEx3ColorSerialize {
			get { return SerializableColor.ToString(ibEx3Color); }
			set { ibEx3Color = SerializableColor.FromString(value); }
		}

		[Description("The color of the initial balance extension number 4.")]
		[Category("Parameters")]
		[DisplayName("0. Color - Level, IB Extension 4")]
		public Color IBEx4Color {
			get {
				return ibEx4Color;
			}
			set {
				ibEx4Color				= value;
			}
		}

		[Browsable(false)]
		public string IBEx4ColorSerialize {
			get { return SerializableColor.ToString(ibEx4Color); }
			set { ibEx4Color = SerializableColor.FromString(value); }
		}

		[Description("The color of the opening and closing prints.")]
		[Category("Parameters")]
		[DisplayName("0. Color - Level, Open/Close Prints")]
		public Color OpenColor {
			get {
				return openColor;
			}
			set {
				openColor				= value;
			}
		}

		[Browsable(false)]
		public string OpenColorSerialize {
			get { return SerializableColor.ToString(openColor); }
			set { openColor = SerializableColor.FromString(value); }
		}

		[Description("The color of the profile high, midpoint and low.")]
		[Category("Parameters")]
		[DisplayName("0. Color - Level, High/Mid/Low")]
		public Color HMLColor {
			get {
				return hmlColor;
			}
			set {
				hmlColor				= value;
			}
		}

		[Browsable(false)]
		public string HMLColorSerialize {
			get { return SerializableColor.ToString(hmlColor); }
			set { hmlColor = SerializableColor.FromString(value); }
		}

		[Description("The color of the session summary, if shown.")]
		[Category("Parameters")]
		[DisplayName("0. Color - Session Summary")]
		public Color SummaryColor {
			get {
				return summaryColor;
			}
			set {
				summaryColor			= value;
			}
		}

		[Browsable(false)]
		public string SummaryColorSerialize {
			get { return SerializableColor.ToString(summaryColor); }
			set { summaryColor = SerializableColor.FromString(value); }
		}

		[Description("The color of the regular volume profile bars, if volume profile is shown.")]
		[Category("Parameters")]
		[DisplayName("0. Color - Volume Profile")]
		public Color VolumeBarColor {
			get {
				return volumeBarColor;
			}
			set {
				volumeBarColor			= value;
			}
		}

		[Browsable(false)]
		public string VolumeBarColorSerialize {
			get { return SerializableColor.ToString(volumeBarColor); }
			set { volumeBarColor = SerializableColor.FromString(value); }
		}

		[Description("The color of the regular volume profile bars, if volume profile is shown")]
		[Category("Parameters")]
		[DisplayName("0. Color - Volume Profile, VPOC")]
		public Color VPOCBarColor {
			get {
				return vpocBarColor;
			}
			set {
				vpocBarColor			= value;
			}
		}

		[Browsable(false)]
		public string VPOCBarColorSerialize {
			get { return SerializableColor.ToString(vpocBarColor); }
			set { vpocBarColor = SerializableColor.FromString(value); }
		}

		[Description("The color of the value area volume profile bars, if volume profile is shown")]
		[Category("Parameters")]
		[DisplayName("0. Color - Volume Profile, Value Area")]
		public Color VABarColor {
			get {
				return vaBarColor;
			}
			set {
				vaBarColor				= value;
			}
		}

		[Browsable(false)]
		public string VABarColorSerialize {
			get { return SerializableColor.ToString(vaBarColor); }
			set { vaBarColor = SerializableColor.FromString(value); }
		}

		#endregion

		#region Color Schemes

		/// <summary>
		/// Used by the Dual scheme outside the value area, as the fallback colour of
		/// GetPeriodColor, and as the first colour of the bracket brush.
		/// </summary>
		[Category("Color Scheme - Dual")]
		[DisplayName("Color, Normal")]
		public Color SingleColor {
			get {
				return singleColor;
			}
			set {
				singleColor				= value;
			}
		}

		[Browsable(false)]
		public string SingleColorSerialize {
			get { return SerializableColor.ToString(singleColor); }
			set { singleColor = SerializableColor.FromString(value); }
		}

		[Category("Color Scheme - Dual")]
		[DisplayName("Color, Value Area")]
		public Color SingleVAColor {
			get {
				return singleVAColor;
			}
			set {
				singleVAColor			= value;
			}
		}

		[Browsable(false)]
		public string SingleVAColorSerialize {
			get { return SerializableColor.ToString(singleVAColor); }
			set { singleVAColor = SerializableColor.FromString(value); }
		}

		/// <summary>
		/// Color0 through Color15 feed spectrumCustom, which is built once in Initialize.
		/// </summary>
		[Category("Color Scheme - Custom Spectrum")]
		[DisplayName("Color 1")]
		public Color Color0 {
			get {
				return cs0;
			}
			set {
				cs0				= value;
			}
		}

		[Browsable(false)]
		public string Color0Serialize {
			get { return SerializableColor.ToString(cs0); }
			set { cs0 = SerializableColor.FromString(value); }
		}

		[Category("Color Scheme - Custom Spectrum")]
		[DisplayName("Color 2")]
		public Color Color1 {
			get {
				return cs1;
			}
			set {
				cs1				= value;
			}
		}

		[Browsable(false)]
		public string Color1Serialize {
			get { return SerializableColor.ToString(cs1); }
			set { cs1 = SerializableColor.FromString(value); }
		}

		[Category("Color Scheme - Custom Spectrum")]
		[DisplayName("Color 3")]
		public Color Color2 {
			get {
				return cs2;
			}
			set {
				cs2				= value;
			}
		}

		[Browsable(false)]
		public string Color2Serialize {
			get { return SerializableColor.ToString(cs2); }
			set { cs2 = SerializableColor.FromString(value); }
		}

		[Category("Color Scheme - Custom Spectrum")]
		[DisplayName("Color 4")]
		public Color Color3 {
			get {
				return cs3;
			}
			set {
				cs3				= value;
			}
		}

		[Browsable(false)]
		public string Color3Serialize {
			get { return SerializableColor.ToString(cs3); }
			set { cs3 = SerializableColor.FromString(value); }
		}

		[Category("Color Scheme - Custom Spectrum")]
		[DisplayName("Color 5")]
		public Color Color4 {
			get {
				return cs4;
			}
			set {
				cs4				= value;
			}
		}

		[Browsable(false)]
		public string Color4Serialize {
			get { return SerializableColor.ToString(cs4); }
			set { cs4 = SerializableColor.FromString(value); }
		}

		[Category("Color Scheme - Custom Spectrum")]
		[DisplayName("Color 6")]
		public Color Color5 {
			get {
				return cs5;
			}
			set {
				cs5				= value;
			}
		}

		[Browsable(false)]
		public string Color5Serialize {
			get { return SerializableColor.ToString(cs5); }
			set { cs5 = SerializableColor.FromString(value); }
		}

		[Category("Color Scheme - Custom Spectrum")]
		[DisplayName("Color 7")]
		public Color Color6 {
			get {
				return cs6;
			}
			set {
				cs6				= value;
			}
		}

		[Browsable(false)]
		public string Color6Serialize {
			get { return SerializableColor.ToString(cs6); }
			set { cs6 = SerializableColor.FromString(value); }
		}

		[Category("Color Scheme - Custom Spectrum")]
		[DisplayName("Color 8")]
		public Color Color7 {
			get {
				return cs7;
			}
			set {
				cs7				= value;
			}
		}

		[Browsable(false)]
		public string Color7Serialize {
			get { return SerializableColor.ToString(cs7); }
			set { cs7 = SerializableColor.FromString(value); }
		}

		[Category("Color Scheme - Custom Spectrum")]
		[DisplayName("Color 9")]
		public Color Color8 {
			get {
				return cs8;
			}
			set {
				cs8				= value;
			}
		}

		[Browsable(false)]
		public string Color8Serialize {
			get { return SerializableColor.ToString(cs8); }
			set { cs8 = SerializableColor.FromString(value); }
		}

		[Category("Color Scheme - Custom Spectrum")]
		[DisplayName("Color 10")]
		public Color Color9 {
			get {
				return cs9;
			}
			set {
				cs9				= value;
			}
		}

		[Browsable(false)]
		public string Color9Serialize {
			get { return SerializableColor.ToString(cs9); }
			set { cs9 = SerializableColor.FromString(value); }
		}

		[Category("Color Scheme - Custom Spectrum")]
		[DisplayName("Color 11")]
		public Color Color10 {
			get {
				return cs10;
			}
			set {
				cs10				= value;
			}
		}

		[Browsable(false)]
		public string Color10Serialize {
			get { return SerializableColor.ToString(cs10); }
			set { cs10 = SerializableColor.FromString(value); }
		}

		[Category("Color Scheme - Custom Spectrum")]
		[DisplayName("Color 12")]
		public Color Color11 {
			get {
				return cs11;
			}
			set {
				cs11				= value;
			}
		}

		[Browsable(false)]
		public string Color11Serialize {
			get { return SerializableColor.ToString(cs11); }
			set { cs11 = SerializableColor.FromString(value); }
		}

		[Category("Color Scheme - Custom Spectrum")]
		[DisplayName("Color 13")]
		public Color Color12 {
			get {
				return cs12;
			}
			set {
				cs12				= value;
			}
		}

		[Browsable(false)]
		public string Color12Serialize {
			get { return SerializableColor.ToString(cs12); }
			set { cs12 = SerializableColor.FromString(value); }
		}

		[Category("Color Scheme - Custom Spectrum")]
		[DisplayName("Color 14")]
		public Color Color13 {
			get {
				return cs13;
			}
			set {
				cs13				= value;
			}
		}

		[Browsable(false)]
		public string Color13Serialize {
			get { return SerializableColor.ToString(cs13); }
			set { cs13 = SerializableColor.FromString(value); }
		}

		[Category("Color Scheme - Custom Spectrum")]
		[DisplayName("Color 15")]
		public Color Color14 {
			get {
				return cs14;
			}
			set {
				cs14				= value;
			}
		}

		[Browsable(false)]
		public string Color14Serialize {
			get { return SerializableColor.ToString(cs14); }
			set { cs14 = SerializableColor.FromString(value); }
		}

		[Category("Color Scheme - Custom Spectrum")]
		[DisplayName("Color 16")]
		public Color Color15 {
			get {
				return cs15;
			}
			set {
				cs15				= value;
			}
		}

		[Browsable(false)]
		public string Color15Serialize {
			get { return SerializableColor.ToString(cs15); }
			set { cs15 = SerializableColor.FromString(value); }
		}

		#endregion

		#endregion

		#region Acme

		/// <summary>
		/// Read-only and excluded from XML, so it is shown but never saved.
		/// </summary>
		[XmlIgnore]
		[Category("Acme Market Analytics")]
		[Description("The version of this indicator or study.")]
		public string Version {
			get {
				return AcmeVersion.ForType(this.GetType());
			}
		}

		[Category("Acme Market Analytics")]
		[DisplayName("Summary")]
		[Description("Summary of your current license information.")]
		[XmlIgnore]
		public string Summary {
			get {
				return L2Cache.Summary;
			}
		}

		#endregion

		#endregion
		#region Overiddes

		/// <summary>
		/// Replaced in OnStartUp by the chart's bar length in minutes.
		/// </summary>
		private int period							= TPO_TRADITIONAL_PERIOD;

		// user fields
		private int MIN_BLOCK_SIZE					= 5;
		/// <summary>
		/// With 3, the drawn strip (thickness minus 2) is at least 1 px wide.
		/// </summary>
		private int MIN_RANGE_LINE_THICKNESS		= 3;

		// volume profile variables
		private float vpVAWidth						= 68.2f;
		private bool showVolumeProfile				= true;
		private int rangeThickness					= 4;
		/// <summary>
		/// Default cap, in pixels, on volume bar length.
		/// </summary>
		private int vpMaxWidth						= 125;

		private ATPOCBlockStyle						blockStyle					= ATPOCBlockStyle.Blocks;

		/// <summary>
		/// Replaced on the first secondary-series session bar in Split mode; until then it holds
		/// the time the indicator was created.
		/// </summary>
		private DateTime							vpNextRTHBegin				= DateTime.Now;

		#region Properties
		#region Color

		//  level
		private Color								openTPOColor						= Color.White;
		private Color								openColor					= Color.Silver;
		private Color								pocColor					= Color.Red;
		private Color								vaColor						= Color.SlateBlue;
		private Color								hmlColor					= Color.Silver;
		private Color								summaryColor				= Color.White;
		private Color								ibColor						= Color.DarkOrange;
		private Color								ibEx1Color					= Color.White;
		private Color								ibEx2Color					= Color.DarkGray;
		private Color								ibEx3Color					= Color.Gray;
		private Color								ibEx4Color					= Color.DimGray;
		private Color								volumeBarColor				= Color.White;
		private Color								vaBarColor					= Color.SteelBlue;
		private Color								vpocBarColor				= Color.Red;

		/// <summary>
		/// Defaults for the volume bar alpha range; Plot interpolates between them by volume
		/// relative to the VPOC.
		/// </summary>
		private int									volumeBarMinOpacity			= 164;
		private int									volumeBarMaxOpacity			= 224;

		#endregion
		#endregion
		#endregion
		#region Sub-studies

		/// <summary>
		/// Volume at price for one session, keyed by level number in a SortedList. AddPrint and
		/// AddBar add volume and track the VPOC, high, low and last. SetValueArea then grows a
		/// range outward from the VPOC until it covers the target share of the total volume.
		/// </summary>
		internal sealed class ATPOVProfile {
			internal SortedList<int, ATPOVLevel>	Levels;

			internal int							AnchorBar;
			internal DateTime						StartTime;
			internal DateTime						EndTime;

			/// <summary>
			/// Sentinels until SetValueArea runs with a VPOC.
			/// </summary>
			internal double							VAHigh						= double.MinValue;
			internal double							VALow						= double.MaxValue;
			/// <summary>
			/// Overwritten with vpVAWidthScaled right after construction.
			/// </summary>
			internal double							ValueAreaWidth				= 0.682;

			internal long							TotalVolume;
			/// <summary>
			/// The level with the most volume; ties keep the earlier level, because replacement
			/// needs strictly more volume.
			/// </summary>
			internal ATPOVLevel						VPOC;
			internal bool							IsVASet;

			/// <summary>
			/// Start at the opposite extremes so that the first print replaces both.
			/// </summary>
			internal double							High						= double.MinValue;
			internal double							Low							= double.MaxValue;
			internal double							Last						= double.MaxValue;

			internal double							Open;
			internal bool							IsRTH;
			internal bool							IsFirstProfile				= true;

			private int								ticksPerLevel				= 1;
			private int								tickDecimals;
			private MasterInstrument				instrument;

			internal ATPOVProfile(MasterInstrument mi, int tpl, int ab, DateTime st, DateTime et, double op, int td, bool isRTH) {
				instrument				= mi;

				ticksPerLevel			= tpl;
				AnchorBar				= ab;
				StartTime				= st;

				EndTime					= et;

				Open					= op;

				tickDecimals			= td;

				IsRTH					= isRTH;

				// Initial capacity only; the list grows as new levels appear.
				Levels					= new SortedList<int, ATPOVLevel>(50);
			}

			/// <summary>
			/// Volume goes to the level of the rounded close. A new level records the first price
			/// seen as its Price, so with several ticks per level that price need not be the
			/// level's bottom. High and Low follow the h and l arguments, not the close.
			/// </summary>
			internal void AddPrint(double o, double h, double l, double c, long v, DateTime t) {
				double price			= Math.Round(c, tickDecimals);

				Last					= c;

				ATPOVLevel priceLevel	= null;
				int level				= LevelForPrice(price);
				if (!Levels.TryGetValue(level, out priceLevel)) {
					priceLevel			= new ATPOVLevel();
					priceLevel.Price	= price;

					Levels.Add(level, priceLevel);
				}

				priceLevel.Volume		+= v;

				TotalVolume				+= v;

				// Comparing only the level just updated is enough, because volume only increases.
				if (VPOC == null || priceLevel.Volume > VPOC.Volume) {
					VPOC				= priceLevel;
				}

				// keep updating the high
				if (h > High) {
					High				= h;
				}

				// keep updating the low
				if (l < Low) {
					Low					= l;
				}
			}

			/// <summary>
			/// Spreads a bar's volume evenly over every tick price in its range. Integer division
			/// drops the remainder: 1000 over 9 prices gives 111 each, 999 in total. The final
			/// zero-volume print sets Last to the close.
			/// </summary>
			internal void AddBar(DateTime time, double open, double hi, double lo, double close, double volume) {
				double tickSize			= instrument.TickSize;

				// numTicks is the bar's range in whole ticks. A 2-point bar with a 0.25 tick gives
				// 8, which means 9 distinct prices from low to high inclusive.
				int numTicks			= (int) ((hi - lo) / tickSize);
				double price			= lo;
				int volPortion			= (int) (volume / (numTicks + 1));

				// price is re-rounded to the instrument's decimals on each step. Without this,
				// repeated floating-point additions of the tick size would drift and could skip
				// the high or create extra level keys.
				while (price <= hi) {
					AddPrint(open, hi, lo, price, volPortion, time);

					price				= Math.Round(price + tickSize, tickDecimals);
				}

				AddPrint(open, hi, lo, close, 0, time);
			}

			/// <summary>
			/// Starts at the VPOC and adds neighbouring levels until the target is reached: with a
			/// total of 10000 and width 0.682, the target is 6820. Each step takes the busier
			/// neighbour, or both on a tie. A level with no prints ends growth on that side, and
			/// the loop stops when both sides end.
			/// </summary>
			internal void SetValueArea() {
				if (VPOC == null) {
					return;
				}

				VAHigh					= VPOC.Price;
				VALow					= VPOC.Price;

				double tickSize			= instrument.TickSize;
				// Truncated to an int; the loop compares the running volume against it.
				int target				= (int) (TotalVolume * ValueAreaWidth);

				long vaVolume			= VPOC.Volume;

				int pocLevel			= LevelForPrice(VPOC.Price);

				// These are the candidate prices of the levels above and below the VPOC level. A
				// price is written into VAHigh or VALow only after its level has been absorbed.
				double abovePrice		= CenterPriceForLevel(pocLevel + 1);
				double belowPrice		= CenterPriceForLevel(pocLevel - 1);

				// The expansion walks level keys outward from the VPOC level. The upper side grows
				// through upLevel and the lower side through downLevel, and each side advances
				// independently.
				int upLevel				= pocLevel + 1;
				int downLevel			= pocLevel - 1;

				ATPOVLevel above		= null;
				ATPOVLevel below		= null;

				// Caps the iterations at the range's tick count plus one; with several ticks per
				// level there are fewer levels than this, so the cap is loose.
				int numTicks			= (int) (Math.Round((High - Low), tickDecimals) / tickSize);

				for (int i = 0; i <= numTicks; i++) {
					// already covering target
					if (vaVolume >= target) {
						// Only this path sets IsVASet, so it stays unset if both sides run out
						// before the target is reached.
						IsVASet			= true;

						break;
					}

					// exhausted available prices
					Levels.TryGetValue(upLevel, out above);
					Levels.TryGetValue(downLevel, out below);
					if (above != null && below != null) {
						// Example: VPOC 3000, above 1500, below 1200 gives VAHigh one level up and
						// a running total of 4500. The next pair, 800 above and 1200 below, moves
						// VALow down to 5700.
						if (above.Volume > below.Volume) {
							// values
							VAHigh		= abovePrice;
							vaVolume	+= above.Volume;

							// prices
							upLevel++;
							abovePrice	= CenterPriceForLevel(upLevel);
						} else if (above.Volume < below.Volume) {
							// values
							VALow		= belowPrice;
							vaVolume	+= below.Volume;

							// prices
							downLevel--;
							belowPrice	= CenterPriceForLevel(downLevel);
						} else if (above.Volume == below.Volume) {
							// values
							VAHigh		= abovePrice;
							vaVolume	+= above.Volume;

							// prices
							upLevel++;
							abovePrice	= CenterPriceForLevel(upLevel);

							// values
							VALow		= belowPrice;
							vaVolume	+= below.Volume;

							// prices
							downLevel--;
							belowPrice	= CenterPriceForLevel(downLevel);
						}
					} else if (above != null && below == null) {
						// values
						VAHigh			= abovePrice;
						vaVolume		+= above.Volume;

						// prices
						upLevel++;
						abovePrice		= CenterPriceForLevel(upLevel);
					} else if (above == null && below != null) {
						// values
						VALow			= belowPrice;
						vaVolume		+= below.Volume;

						// prices
						downLevel--;
						belowPrice		= CenterPriceForLevel(downLevel);
					} else if (above == null && below == null) {
						break;
					}
				}
			}

			/// <summary>
			/// Integer division truncates the tick count into levels: 18051 ticks with 4 ticks per
			/// level gives level 4512.
			/// </summary>
			private int LevelForPrice(double price) {
				int tick			= instrument.GetTicks(price);
				
				return tick / ticksPerLevel;
			}

			/// <summary>
			/// Bottom price of a level: level 4512 with tick 0.25 and 4 ticks per level gives
			/// 4512.0.
			/// </summary>
			private double PriceForLevel(int level) {
				return level * instrument.TickSize * ticksPerLevel;
			}

			/// <summary>
			/// With several ticks per level, half of ticksPerLevel in whole ticks (integer
			/// division) is added before rounding: 4 ticks adds 2 ticks (0.5 at 0.25), and 3 ticks
			/// adds 1.
			/// </summary>
			private double CenterPriceForLevel(int level) {
				if (ticksPerLevel == 1) {
					return PriceForLevel(level);
				}

				return instrument.Round2TickSize(PriceForLevel(level) + (ticksPerLevel / 2 * instrument.TickSize));
			}
		}

		/// <summary>
		/// One volume level: the first price seen at that level and the total volume added to it.
		/// </summary>
		internal sealed class ATPOVLevel {
			internal double							Price;
			internal long							Volume;
		}

		#endregion
	}
}
