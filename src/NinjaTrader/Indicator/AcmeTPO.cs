/*
 * Builds time-price-opportunity market profiles on a price chart and draws them over the bars.
 * Initialize adds a secondary minute series whose bars are the TPO periods; OnBarUpdate on that
 * series opens a new ATPOProfile through CreateProfile at each session or RTH boundary and feeds
 * every period's low, high and close into the inherited AddPrint. The profiles list, the current
 * profile, lastPrice and nakedPOCs are shared with the base class and read back by Plot, which on
 * each repaint draws TPO blocks, bracket letters, session levels, pivots and summaries. OnStartUp
 * must run before any bar update because it chooses the session mode and profile term and creates
 * the brushes and font that Plot uses and OnTermination disposes. With export on, each profile
 * becomes one CSV row when the next profile replaces it.
 */
#region Using declarations
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Text;
using System.IO;
using System.Text;
using System.Windows.Forms;
using System.Xml.Serialization;
using NinjaTrader.Cbi;
using NinjaTrader.Data;
using NinjaTrader.Gui.Chart;
using NinjaTrader.Gui.Design;
using DisplayNameAttribute = NinjaTrader.Gui.Design.DisplayNameAttribute;

#endregion

namespace NinjaTrader.Indicator
{
	/// <summary>
	/// Sealed chart indicator on top of AcmeTPOBase. The base class holds the profile data and the
	/// drawing helpers, and this class decides when profiles start, what goes into them and how
	/// they are painted.
	/// </summary>
	[Description("")]
    public sealed class AcmeTPO : AcmeTPOBase
	{
		#region Variables
		/// <summary>
		/// Joins the instrument name, the bar period and the session template name in FileNameFor,
		/// giving a name of the form name-period-template.csv.
		/// </summary>
		private const string SEGMENT_DELIMITER 		= "-";
		/// <summary>
		/// Full export path. OnStartUp sets it only when exportStatistics is true, so it stays null
		/// while exporting is off.
		/// </summary>
		private string exportFile;
		private bool exportStatistics;
		/// <summary>
		/// Set in Initialize to true only when Period is exactly 30. Plot works out its own
		/// bracket-letter condition from showBracketLetters, the profile term and Period.
		/// </summary>
		private bool canPrintBrackets;
		/// <summary>
		/// Pixel-sized font for the bracket letters. It is created in OnStartUp with a height of
		/// tpoBlockWidth and disposed in OnTermination.
		/// </summary>
		private Font bracketFont;
		/// <summary>
		/// A single brush reused for every TPO block. Plot sets its Color before each FillRectangle
		/// instead of allocating a new brush per block.
		/// </summary>
		private SolidBrush tpoBrush;
		private SolidBrush bracketBrush;
		private SolidBrush summaryBrush;
		/// <summary>
		/// Backing field for RTHPivotStyle. Plot draws pivots for every profile when it is All, and
		/// only for the current profile when it is CurrentOnly.
		/// </summary>
		private ATPOPivotStyle pivotStyleRTH;
		/// <summary>
		/// Goes between columns in both FormatHeader and FormatRow, so the header and the rows
		/// always use the same separator.
		/// </summary>
		private string fieldSeparator 				= ",";
		/// <summary>
		/// Export folder under the user's Personal (documents) folder. The trailing backslash lets
		/// Export and OnStartUp append a file name with plain concatenation.
		/// </summary>
		private string exportFolder 				= Environment.GetFolderPath(Environment.SpecialFolder.Personal) + Path.DirectorySeparatorChar + "AcmeTPO\\";
		private bool showSessionLines 				= true;
		/// <summary>
		/// With Normal, block colours are interpolated between a start and an end colour. The
		/// spectrum schemes pick colours from a fixed array in GetPeriodColor.
		/// </summary>
		private ATPOColorScheme colorScheme 		= ATPOColorScheme.Normal;
		/// <summary>
		/// Any colour with alpha 0 (Transparent) turns off the special opening-TPO colour in Plot,
		/// and that block gets its normal period colour instead.
		/// </summary>
		private Color openTPOColor 					= Color.OrangeRed;
		private Color startColor 					= Color.Gray;
		private Color endColor 						= Color.White;
		private Color vaStartColor 					= Color.DarkSlateBlue;
		private Color vaEndColor 					= Color.LightSlateGray;
		private Color pocColor 						= Color.Red;
		private Color ibColor 						= Color.DarkOrange;
		private Color ibExColor 					= Color.White;
		private Color vaColor 						= Color.Silver;
		private Color onColor 						= Color.DarkSlateBlue;
		private Color hmlColor 						= Color.Silver;
		private Color openCloseColor 				= Color.White;
		private Color bracketLetterColor 			= Color.Black;
		private Color summaryColor 					= Color.White;
		/// <summary>
		/// Alpha 1 out of 255, so bars painted with this colour are practically invisible while the
		/// chart still treats them as coloured bars.
		/// </summary>
		private Color hiddenBars 					= Color.FromArgb(1, 0, 0, 0);
		/// <summary>
		/// These four fields keep the chart's bar and pen colours from OnStartUp, and OnTermination
		/// puts them back when hidePriceBars is set.
		/// </summary>
		private Color previousUpColor 				= Color.Empty;
		private Color previousDownColor 			= Color.Empty;
		private Color previousPenColor 				= Color.Empty;
		private Color previousPen2Color 			= Color.Empty;
		#endregion

		#region Indicator Code - Do Not Modify!
		/// <summary>
		/// Runs before any data is loaded. It registers the secondary series that becomes
		/// BarsInProgress 1 and carries the TPO periods, plus one dashed POC plot.
		/// </summary>
		protected override void Initialize()
        {
            // The base initialisation runs first, so the series and settings added below sit on
            // top of whatever the base class configured.
            base.Initialize();
            subclassed = true;
			if( DisplayStyle == ATPODisplayStyle.Profile )
			{
	            // In Profile style the secondary series uses Period minutes, so each of its bars
	            // is one TPO period.
	            Add(Instrument.FullName , PeriodType.Minute, Period);
			}
			else if( DisplayStyle == ATPODisplayStyle.Bars || DisplayStyle == ATPODisplayStyle.BarsCurrentOnly )
			{
	            // Both bar styles use a fixed 30-minute series, and Period is forced to 30 so that
	            // period counts and bracket letters match that series.
	            Add(Instrument.FullName , PeriodType.Minute, 30);
				Period = 30;
			}
            Add(new Plot(Color.DarkRed, PlotStyle.Line, "POC"));
            Plots[0].Pen.DashStyle = DashStyle.Dash;
            canPrintBrackets = Period == 30;
            Overlay				= true;
            ChartOnly			= true;
            // OnBarUpdate runs on every tick. The FirstTickOfBar checks there are what keep
            // profile creation to once per bar.
            CalculateOnBarClose = false;
			// No warm-up bars are needed, so processing starts with the first bar. The negative
			// ZOrder asks the chart to paint this indicator behind other objects.
			BarsRequired 		= 0;
            ZOrder				= -1;
        }
        #endregion

		/// <summary>
		/// Chooses between long-term mode (weekly, monthly or yearly chart bars) and intraday mode.
		/// For intraday it also decides whether ETH and RTH get separate profiles, then allocates
		/// the drawing resources.
		/// </summary>
		protected override void OnStartUp()
		{
			base.OnStartUp();
			if( exportStatistics )
			{
				// The path is fixed once at startup, so a later change to the chart's template or
				// instrument only takes effect when the indicator restarts.
				exportFile                     = String.Concat(exportFolder, FileNameFor());
			}
			// barSession follows the chart's session template, and instrumentSession follows the
			// master instrument's own session. In Split mode the RTH boundaries come from the
			// instrument session.
			barSession 					   = BarsArray[0].Session;
			instrumentSession              = Instrument.MasterInstrument.Session;
			barSession.InSession(Time[0], Bars.Period, true, Bars.BarsType);
			inSessionAtStartup             = instrumentSession.InSession(Time[0], Bars.Period, true, Bars.BarsType);
			if( IsLongTermBars() )
			{
				// Enum.Parse maps the period text (Weekly, Monthly or Yearly, as checked in
				// IsLongTermBars) onto the ProfileTerm member with the same name. It throws
				// ArgumentException if there is no such member.
				profileTerm                    = (ProfileTerm)Enum.Parse(typeof(ProfileTerm), Bars.Period.ToString());
				sessionMode                    = SessionMode.Combined;
				DisplayStyle                   = ATPODisplayStyle.Profile;
				// A long-term profile gets one whole-level print per closed bar. Ticks per level
				// is forced to 1 and the style to Profile whatever the user chose.
				CalculateOnBarClose 		   = true;
				ticksPerLevel				   = 1;
				// Long-term profiles expect a continuous 24/7 template. Any other template only
				// triggers an on-chart warning and processing goes on.
				if( Bars.Session.TemplateName != "Default 24/7" )
				{
					DrawTextFixed("TPOTemplateWarning", "Please switch this chart's session template to 'Default 24/7'" , TextPosition.Center);
				}
			}
			else
			{
				if( combineSessionProfiles )
				{
					sessionMode                    = SessionMode.Combined;
				}
				else
				{
					// Compares the length of the next session in the chart template with that of
					// the instrument session. For example, a 23-hour chart session against a
					// 6-hour-45-minute instrument session gives Split mode (separate ETH and RTH
					// profiles). Equal or shorter chart sessions give Combined mode.
					TimeSpan instrumentInterval = instrumentSession.NextEndTime - instrumentSession.NextBeginTime;
					TimeSpan barInterval       = barSession.NextEndTime - barSession.NextBeginTime;
					if (barInterval > instrumentInterval)
					{
						sessionMode = SessionMode.Split;
					}
					else if (barInterval == instrumentInterval || instrumentInterval > barInterval)
					{
						sessionMode = SessionMode.Combined;
					}
				}
				// Templates whose names start with "Default" do not carry the session boundaries
				// the split logic relies on, so the user gets a warning text instead.
				if( Bars.Session.TemplateName.StartsWith("Default") )
				{
					DrawTextFixed("NoDefaultPlease", "Please select an appropriate session template for instrument " + Instrument.FullName + " to view session profiles.\n" + "Your current template (" + Bars.Session.TemplateName + ") does not provide the needed session start and end times." , TextPosition.Center);
				}
				if( DisplayStyle == ATPODisplayStyle.Bars )
				{
					Period 			= 30;
				}
				CalculateOnBarClose = false;
			}
			// The chart's colours are saved before they are overwritten so that OnTermination can
			// restore them. Restoring only happens if hidePriceBars is still true at termination.
			if( hidePriceBars )
			{
				previousUpColor 						= ChartControl.UpColor;
				previousDownColor 						= ChartControl.DownColor;
				previousPenColor 						= ChartControl.ChartStyle.Pen.Color;
				previousPen2Color 						= ChartControl.ChartStyle.Pen2.Color;
				ChartControl.UpColor			 		= hiddenBars;
				ChartControl.DownColor			 		= hiddenBars;
				ChartControl.ChartStyle.Pen.Color 		= hiddenBars;
				ChartControl.ChartStyle.Pen2.Color		= hiddenBars;
			}
			tpoBrush					= new SolidBrush(Color.Empty);
			bracketBrush 				= new SolidBrush(bracketLetterColor);
			// The font height in pixels equals the TPO block width, so each bracket letter fills
			// about one block.
			bracketFont                	= new Font("Lucida Console" ,
													tpoBlockWidth , 
													bracketFontBold ? FontStyle.Bold : FontStyle.Regular, 
													GraphicsUnit.Pixel );
			summaryBrush				= new SolidBrush(summaryColor);
		}
		
		/// <summary>
		/// Disposes the GDI objects created in OnStartUp, checking each for null in case startup
		/// never finished, and then restores the saved bar colours before the base clean-up runs.
		/// </summary>
		protected override void OnTermination()
		{
			if( tpoBrush != null )
			{
				tpoBrush.Dispose();
			}
			if( bracketBrush != null ) 
			{
				bracketBrush.Dispose();
			}
			if( bracketFont != null )
			{
				bracketFont.Dispose();
			}
			if( summaryBrush != null )
			{
				summaryBrush.Dispose();
			}
			if( hidePriceBars )
			{
				ChartControl.UpColor			 		= previousUpColor;
				ChartControl.DownColor			 		= previousDownColor;
				ChartControl.ChartStyle.Pen.Color 		= previousPenColor;
				ChartControl.ChartStyle.Pen2.Color		= previousPen2Color;
			}
			base.OnTermination();
		}
		
		/// <summary>
		/// Routes updates by series. Primary-series updates only publish the current POC.
		/// Secondary-series updates, one per TPO period, open profiles at boundaries, add the
		/// period's prices, and handle sounds and the next-update label.
		/// </summary>
		protected override void OnBarUpdate()
        {
			// Nothing is processed while the base-class refID is 0. Plot uses the same guard.
			if( refID == 0 )
			{
				return;
			}
			if(BarsInProgress == 0)
			{
				// The POC plot only gets values for intraday profiles. Long-term profiles leave
				// the plot unset.
				if( showSessionLevels && current != null && profileTerm == ProfileTerm.Intraday )
				{
					Value.Set(current.POC);
				}
				return;
			}
			if(BarsInProgress == 1)
			{
				// The primary series' current bar index becomes the anchor of any profile opened
				// now. Bars-style drawing and the culling in Plot use it to place profiles.
				int barIndex = CurrentBars[0];
				if( sessionMode == SessionMode.Split )
				{
					// In Split mode the first bar of a chart session opens the ETH profile. It
					// runs from the start BarStartForEnd returns for this bar time up to the
					// instrument session's next begin, which also becomes nextRTHBegin for the RTH
					// check below.
					if ( BarsArray[1].FirstBarOfSession && FirstTickOfBar )
					{
						// Only the ref-filled value is used. The DateTime.Now initial value is
						// always overwritten by GetNextBeginEnd.
						DateTime nextEnd = DateTime.Now;
						instrumentSession.GetNextBeginEnd(Time[0] ,
						                                  ref nextRTHBegin , 
						                                  ref nextEnd);
						CreateProfile(barIndex , 
						              CurrentBars[1] , 
						              BarStartForEnd(Time[0]) , 
						              nextRTHBegin , 
						              Open[0] ,
						              tickDecimals, 
						              false);
					}
					else if( Time[0] > nextRTHBegin && FirstTickOfBar  && !current.IsRTH && current.AnchorBar != barIndex ) 
					{
						DateTime		beginTime                      		= DateTime.Now;
						DateTime    	endTime                      		= DateTime.Now;
						instrumentSession.GetNextBeginEnd(Time[0], ref beginTime , ref endTime);
						CreateProfile(barIndex , 
						              CurrentBars[1] , 
						              beginTime , 
						              endTime , 
						              Open[0] , 
						              tickDecimals, 
						              true);
					}
				}
				else if( sessionMode == SessionMode.Combined )
				{
					// In Combined mode there is one profile per chart session. The AnchorBar
					// comparison stops a second profile from being opened on the same primary bar.
					if ( BarsArray[1].FirstBarOfSession && FirstTickOfBar )
					{
						if( current == null || current.AnchorBar != barIndex )
						{
							if( profileTerm == ProfileTerm.Intraday )
							{
								DateTime		beginTime                      		= DateTime.Now;
								DateTime    	endTime                      		= DateTime.Now;
								// Intraday combined profiles take their begin and end from the
								// chart's session template, so the profile spans the whole ETH+RTH
								// session.
								barSession.GetNextBeginEnd(Time[0], ref beginTime , ref endTime);
								CreateProfile(barIndex , 
								              CurrentBars[1] , 
								              beginTime , 
								              endTime , 
								              Open[0] , 
								              tickDecimals, 
								              true);
							}
							else 
							{
								// Long-term profiles start and end at the bar's own time, so the
								// session length handed to the profile is zero.
								CreateProfile(barIndex , 
								              CurrentBars[1] , 
								              Time[0] , 
								              Time[0] , 
								              Open[0] , 
								              tickDecimals, 
								              true);
							}
						}
					}
				}				
				// This six-argument call resolves to the inherited AddPrint, because the private
				// overload in this class takes seven parameters.
				AddPrint(Time[0] , 
				         Low[0] , 
				         High[0] , 
				         Close[0] , 
				         CurrentBars[1] , 
				         barIndex);
				
				// Sounds only play on live data, only for an RTH profile whose initial balance is
				// complete, and only when the last print made a new high or a new low.
				if( !Historical )
				{
					if( showSessionLevels && current != null && current.IsRTH && current.IsIBSet  )
					{
						if( lastPrintType == ATPOPrintType.NewHigh )
						{
							AcmeUtils.SoundOff(newHighSound);
						}
						else if( lastPrintType == ATPOPrintType.NewLow )
						{
							AcmeUtils.SoundOff(newLowSound);
						}
					}
				}
				// Long-term profiles update once per secondary bar. For example, a bar stamped
				// 14:00 with Period 30 shows "Next Update:" followed by 14:30 in the machine's
				// short time format.
				if( showNextUpdate && !Historical && profileTerm != ProfileTerm.Intraday && barIndex >= 0 )
				{
					DrawTextFixed("NextUpdateAcmeTPO" , "Next Update: " + Time[0].AddMinutes(Period).ToShortTimeString() , nextUpdatePosition );
				}
			}
        }
		
		/// <summary>
		/// Recognises long-term charts by the text of the bar period. Every other period, including
		/// daily and all intraday ones, counts as intraday.
		/// </summary>
		private bool IsLongTermBars()
		{
			return Bars.Period.ToString() == "Weekly" || 
				   Bars.Period.ToString() == "Monthly" ||
				   Bars.Period.ToString() == "Yearly";
		}
		
		/// <summary>
		/// Closes the current profile and opens a new one from the given anchors and time bounds.
		/// The new profile inherits ETH extremes and pivots from earlier profiles, and the previous
		/// profile is exported before current is replaced.
		/// </summary>
		private void CreateProfile(int anchorBar , 
		                           int profileAnchor , 
		                           DateTime profileStart , 
		                           DateTime profileEnd , 
		                           double open , 
		                           int tickDecimals , 
		                           bool isRTH)
		{
			if( current != null )
			{
				// The last traded price becomes the closed profile's Last value. Plot draws it as
				// the Close level and FormatRow writes it in the CLOSE column.
				current.Last 	= lastPrice;
			}
			// The span profileEnd minus profileStart becomes the profile's SessionLength.
			// SetPeriodCount later multiplies it into the expected number of TPO periods.
			ATPOProfile newProfile				  		= new ATPOProfile(Instrument.MasterInstrument,
																		  tickDecimals ,
			                                          	  				  ticksPerLevel,
				                                          				  profileEnd - profileStart, 
				                                          				  ibDuration , 
			                                                  			  0, 
			                                                  			  anchorBar, 
			                                                  			  profileAnchor, 
			                                                  			  profileStart, 
			                                                  			  profileEnd);
			newProfile.Open 									  = open;
			// Only the first profile created gets IsFirstOnChart. GetProfileX then places it at
			// bar 0, because its StartTime can lie before the first loaded bar.
			newProfile.IsFirstOnChart							  = current == null;
			newProfile.IsRTH 									  = isRTH;
			// New RTH profiles start with a naked POC. Plot clears the flag once a later RTH
			// profile's range covers that POC price.
			newProfile.IsPOCNaked								  = isRTH;
			newProfile.ValueAreaWidth							  = vaWidthScaled;
			// When an ETH profile hands over to an RTH one, the ETH high and low are copied across
			// as the overnight levels. Plot skips ONH and ONL while these still hold
			// double.MinValue and double.MaxValue.
			if( current != null && !current.IsRTH )
			{
				if( isRTH )
				{
					newProfile.ETHHigh							  = current.High;	
					newProfile.ETHLow							  = current.Low;
				}
			}
			profiles.Add(newProfile);
			// The export runs before current is reassigned, so ExportProfile writes the profile
			// that has just been closed, not the new one.
			if( exportStatistics )
			{
				ExportProfile();
			}
			if( profileTerm == ProfileTerm.Intraday )
			{
				if( newProfile.IsRTH )
				{
					ATPOProfile previous =       null;
					// In Split mode the list alternates ETH and RTH profiles. The new RTH profile
					// is at Count-1, the ETH before it at Count-2 and the previous RTH at Count-3.
					// For example, with 4 profiles the pivots come from index 1.
					if( sessionMode == SessionMode.Split )
					{
						previous = (profiles.Count > 3 ? profiles[profiles.Count - 3] : null);
					}
					else if(sessionMode == SessionMode.Combined ) 
					{
						// In Combined mode every profile is flagged RTH, so pivots come straight
						// from the profile being closed.
						previous = current;
					}
					if( previous != null && previous.IsRTH )
					{
						newProfile.SetPivots(previous);
					}
				}
			}
			current = newProfile;
		}
		
		/// <summary>
		/// Forwards one price bar to the base AddPrint once a profile exists. On live data it then
		/// plays the new-high or new-low sound for an RTH profile whose initial balance is set.
		/// Before the first profile exists, the print is dropped.
		/// </summary>
		private void AddPrint(DateTime ts , 
		                      double low , 
		                      double high , 
		                      double last , 
		                      int currentBar , 
		                      int barIndex , 
		                      bool isFirstTickOfBar)
		{
			if( current == null )
			{
				return;
			}
			base.AddPrint( ts, low , high, last , currentBar , barIndex );
			if( !Historical )
			{
				if( current.IsRTH && current.IsIBSet )
				{
					if( lastPrintType == ATPOPrintType.NewHigh )
					{
						AcmeUtils.SoundOff(newHighSound);
					}
					else if( lastPrintType == ATPOPrintType.NewLow )
					{
						AcmeUtils.SoundOff(newLowSound);
					}
				}
			}
		}
		
		/// <summary>
		/// Chooses the colour of one TPO block from its period number. Intraday profiles use either
		/// a fixed spectrum or a linear blend from sc to ec, and long-term profiles always get sc.
		/// Long-term profiles can have a zero PeriodCount, but never reach the division below.
		/// </summary>
		private Color GetPeriodColor(int periodCount , int period , Color sc , Color ec )
		{	
			if( profileTerm == ProfileTerm.Intraday )
			{
				if( colorScheme != ATPOColorScheme.Normal )
				{
					Color[] spectrum 			   = null;
							
					if(colorScheme == ATPOColorScheme.SpectrumOne ) 
					{
						spectrum 					   = spectrum1;
					}
					else if(colorScheme == ATPOColorScheme.SpectrumTwo ) 
					{
						spectrum 					   = spectrum2;
					}
					// The spectrum repeats when there are more periods than colours. For example,
					// an array of 10 colours would give period 13 index 3.
					int index			   			   = period % spectrum.Length;
					return spectrum[index];
				}
				else
				{
					// Linear interpolation on each channel. Example: PeriodCount 13, period 6,
					// Gray (128) to White (255) gives scale 0.4615, a red step of (int)(127 ×
					// 0.4615) = 58, so red is 186. The clamps keep the result in range when period
					// is larger than PeriodCount.
					double scale					   = period / (double)periodCount;
					int	aE							   = (int)(((ec.A - sc.A) * scale));
					int	rE							   = (int)(((ec.R - sc.R) * scale));
					int	gE							   = (int)(((ec.G - sc.G) * scale));
					int	bE							   = (int)(((ec.B - sc.B) * scale));
					return Color.FromArgb(Math.Min(255,Math.Max(0,sc.A + aE)),
					                      Math.Min(255,Math.Max(0,sc.R + rE)),
					                      Math.Min(255,Math.Max(0,sc.G + gE)),
					                      Math.Min(255,Math.Max(0,sc.B + bE)));
				}
			}
			else
			{
				return sc;
			}
		}
		
		/// <summary>
		/// Paints every profile, from oldest to newest, on each chart repaint. For each one it does
		/// naked-POC bookkeeping, session levels, TPO blocks with letters, the last-price marker,
		/// pivots and the summary text. The graphics settings are restored and the isFirstRendering
		/// flag is cleared even if drawing throws.
		/// </summary>
		public override void Plot(Graphics graphics , Rectangle bounds , double min , double max)
        {
            if( refID != 0 && current != null )
			{
	            // Anti-aliasing and ClearType are switched on only for this indicator's drawing.
	            // The previous settings are put back in the finally block so other chart objects
	            // are not affected.
	            SmoothingMode savedSmoothingMode    = graphics.SmoothingMode;
	            graphics.SmoothingMode              = SmoothingMode.AntiAlias;
	            TextRenderingHint saveHint 			= graphics.TextRenderingHint;
	            graphics.TextRenderingHint 			= TextRenderingHint.ClearTypeGridFit;
	            try
	            {
					List<TPO>            printList      = null;
					ATPOProfile  profile;
		            // The width of "O" in the bracket font sets the column width of intraday
		            // profiles, so a letter always fits its block.
		            SizeF                charSize       = graphics.MeasureString("O" , bracketFont);
					int					 profileCount   = profiles.Count;
		            for (int idx = 0; idx < profileCount; idx++)
		            {
			            profile                         = profiles[idx];
			            // PeriodCount is computed lazily on first paint because it depends on
			            // Period and on the profile's final time bounds.
			            if( profile.PeriodCount == 0 )
			            {
				            SetPeriodCount(profile);
			            }
			            float adjWidth                  = 0;
			            if( profileTerm == ProfileTerm.Intraday )
			            {
				            adjWidth                    = (int)charSize.Width;
			            }
			            else
			            {
				            // Long-term profiles fit PeriodMax columns into 90% of one bar's
				            // spacing, with at least 1 pixel. For example, BarSpace 40 and
				            // PeriodMax 12 give 3 pixels per column.
				            adjWidth                    = Math.Max(1, ChartControl.BarSpace * 0.9f / profile.PeriodMax);
			            }
			            float startX                    = 0;
			            float endX                      = 0;
			            GetProfileX(profile, ref startX , ref endX);
			            // From the second paint onward, profiles off screen are skipped. Profiles
			            // are appended in time order, so the loop can stop at the first one past
			            // the right edge or anchored at or after the last painted bar. Profiles
			            // starting left of the visible area are skipped unless renderAll is set.
			            if( !isFirstRendering )
			            {
				            if( startX > bounds.Right || (!ignoreRightMargin && profile.AnchorBar >= LastBarIndexPainted) )
				            {
					            break;
				            }
				            else if( !renderAll && startX < 0 )
				            {
					            continue;
				            }
			            }
			            if( profile.IsRTH )
			            {
				            // Each RTH profile with a naked POC is registered under its list
				            // index. Any earlier naked POC whose price lies inside this profile's
				            // low-high range is then cleared. For example, a POC at 4500.25 is
				            // cleared by a later profile that trades from 4495 to 4510.
				            if( profile.IsPOCNaked && !nakedPOCs.ContainsKey(idx) )
				            {
					            nakedPOCs.Add(idx , profile);
				            }
				            // The keys are copied to an array first because entries are removed
				            // inside the loop, and changing the collection while enumerating its
				            // Keys would throw.
				            int[] nakedProfileIDs      = new int[nakedPOCs.Count];
								nakedPOCs.Keys.CopyTo(nakedProfileIDs , 0);
				            foreach(int nakedProfileID in nakedProfileIDs )
				            {
					            ATPOProfile np = nakedPOCs[nakedProfileID];
					            double priceLevel  = np.POC;
					            if( nakedProfileID < idx && priceLevel >= profile.Low && priceLevel <= profile.High )
					            {
						            np.IsPOCNaked  = false;
						            nakedPOCs.Remove(nakedProfileID);
					            }
				            }
			            }
			            // Draw session reference lines and labels.
			            if( DisplaySessionLevels() )
			            {
				            float             labelX                = startX;
				            if( DisplayStyle == ATPODisplayStyle.Profile )
		                    {
				            	labelX             		  = startX;
		                    }
		                    else if( DisplayStyle == ATPODisplayStyle.Bars )
		                    {
				            	// In Bars style the first profile's labels move one column left so
				            	// that they sit beside its first bar.
				            	labelX                    = startX - (profile.IsFirstOnChart ? adjWidth : 0.0F);
		                    }
				            
				            if( profile.IsIBInitialized )  
				            {
					            if( profile.IsRTH || (!profile.IsRTH && showIBETH) )
					            {
						            DrawProfileLevel(graphics, profile.IBHigh, ibColor, "IBH", labelX, startX, endX, profile == current , showSessionLines);
						            DrawProfileLevel(graphics, profile.IBLow, ibColor, "IBL", labelX, startX, endX, profile == current , showSessionLines);
					            }
				            }
				            // Each extension level is drawn only after price has traded beyond the
				            // one before it. x2 on the high side needs High above IBHighEx1, and
				            // x4 needs High above IBHighEx3. The low side works the same way.
				            if( showIBExtensions )
				            {
					            if( profile.IsIBSet && profile.IsRTH )
					            {
						            if( profile.High > profile.IBHigh )
						            {
							            DrawProfileLevel(graphics, profile.IBHighEx1, ibExColor, "x1", labelX, startX, endX, profile == current , showSessionLines);
						            }
						            if( profile.High > profile.IBHighEx1 )
						            {
							            DrawProfileLevel(graphics, profile.IBHighEx2, ibExColor, "x2", labelX, startX, endX, profile == current , showSessionLines);
						            }
						            if( profile.High > profile.IBHighEx2 )
						            {
							            DrawProfileLevel(graphics, profile.IBHighEx3, ibExColor, "x3", labelX, startX, endX, profile == current , showSessionLines);
						            }
						            if( profile.High > profile.IBHighEx3 )
						            {
							            DrawProfileLevel(graphics, profile.IBHighEx4, ibExColor, "x4", labelX, startX, endX, profile == current , showSessionLines);
						            }
						            if( profile.Low < profile.IBLow )
						            {
							            DrawProfileLevel(graphics, profile.IBLowEx1, ibExColor, "x1", labelX, startX, endX, profile == current , showSessionLines);
						            }
						            if( profile.Low < profile.IBLowEx1 )
						            {
							            DrawProfileLevel(graphics, profile.IBLowEx2, ibExColor, "x2", labelX, startX, endX, profile == current , showSessionLines);
						            }
						            if( profile.Low < profile.IBLowEx2 )
						            {
							            DrawProfileLevel(graphics, profile.IBLowEx3, ibExColor, "x3", labelX, startX, endX, profile == current , showSessionLines);
						            }
						            if( profile.Low < profile.IBLowEx3 )
						            {
							            DrawProfileLevel(graphics, profile.IBLowEx4, ibExColor, "x4", labelX, startX, endX, profile == current , showSessionLines);
						            }
					            }
				            }
				            DrawProfileLevel(graphics, profile.High, hmlColor, "HoD", labelX, startX, endX, profile == current , showSessionLines);
				            DrawProfileLevel(graphics, profile.Mid, hmlColor, "Mid", labelX, startX, endX, profile == current , showSessionLines);
				            DrawProfileLevel(graphics, profile.Low, hmlColor, "LoD", labelX, startX, endX, profile == current , showSessionLines);
				            DrawProfileLevel(graphics, profile.Open, openCloseColor, "Open", labelX, startX, endX, profile == current , showSessionLines);
				            // The Close level is only drawn for finished profiles, since the
				            // current profile's Last has not been set yet.
				            if( profile != current )
				            {
					            DrawProfileLevel(graphics, profile.Last, openCloseColor, "Close", labelX, startX, endX, profile == current , false);
				            }
				            // The extended naked-POC line is only drawn from the second paint
				            // onward. It runs to the right edge, or stops short of the chart's
				            // right margin unless ignoreRightMargin is set.
				            if( showNakedPOCs && !isFirstRendering && profile.IsPOCNaked )
				            {
                                int marginRight = ignoreRightMargin ? 0 : ChartControl.BarMarginRight;
					            levelPen.Color                  = AcmeColor.Create(levelOpacity, pocColor);
					            float y1        				= ChartControl.GetYByValue(this , profile.POC);
					            graphics.DrawLine(levelPen, startX, y1, bounds.Right- marginRight, y1);
					            DrawProfileLevel(graphics, profile.POC, pocColor, "POC", labelX, startX, endX, profile == current, false);
					            if( showNakedPOCPrices )
					            {
						            RenderExtendedLineLabel(graphics , bounds , profile.POC , pocColor , summaryBrush.Color);
					            }
				            }
				            else
				            {
					            DrawProfileLevel(graphics, profile.POC, pocColor, "POC", labelX, startX, endX, profile == current, showSessionLines);
				            }
				            // Value area.
				            if( showValueArea  && showValueAreaLevels)
				            {
					            DrawProfileLevel(graphics, profile.VAHigh, vaColor, "VAH", labelX, startX, endX, profile == current , showSessionLines);
					            DrawProfileLevel(graphics, profile.VALow, vaColor, "VAL", labelX, startX, endX, profile == current , showSessionLines);
				            }
				            // Draw overnight and previous value area reference lines.
				            if( profile.IsRTH )
				            {
					            // Each overnight line starts just past the TPO blocks already
					            // printed at its level. For example, 7 TPOs at the ONH level with
					            // 9-pixel columns move that line's start 63 pixels right in
					            // Profile style.
					            if( showYDONLevels && profile.ETHHigh != double.MinValue &&
					                profile.ETHLow != double.MaxValue )
					            {
						            List<TPO> levelTPOs    	= null;
						            float overnightX       	= startX;
						            if( profile.Levels.TryGetValue(LevelForPrice(profile.ETHHigh) ,out levelTPOs) )
						            {
										overnightX             	= startX + (DisplayStyle == ATPODisplayStyle.Profile ? levelTPOs.Count * adjWidth : 0);
									}
						            DrawProfileLevel(graphics, profile.ETHHigh, onColor, "ONH", labelX, overnightX , endX, profile == current, showSessionLines);
						            overnightX             	= startX;
						            if( profile.Levels.TryGetValue(LevelForPrice(profile.ETHLow) ,out levelTPOs) )
						            {
										overnightX             	= startX + (DisplayStyle == ATPODisplayStyle.Profile ? levelTPOs.Count * adjWidth : 0);	
						            }
						            DrawProfileLevel(graphics, profile.ETHLow, onColor, "ONL", labelX, overnightX, endX, profile == current, showSessionLines);
					            }
					            if( showYDValueAreaLevels && profile.IsRTH && showValueArea )
					            {
						            // The previous RTH profile is two entries back in Split mode
						            // and one back in Combined mode. The idx guard keeps that
						            // index at 0 or above.
						            if( idx > (sessionMode == SessionMode.Split ? 1 : 0) ) 
						            {
							            ATPOProfile previousDayProfile = profiles[idx - (sessionMode == SessionMode.Split ? 2 : 1)];
							            if( previousDayProfile != null && previousDayProfile.IsRTH )
							            {
								            DrawProfileLevel(graphics, previousDayProfile.VAHigh, vaStartColor, "YVAH", labelX, startX, endX, profile == current, showSessionLines);
								            DrawProfileLevel(graphics, previousDayProfile.VALow, vaStartColor, "YVAL", labelX, startX, endX, profile == current, showSessionLines);
							            }
						            }
					            }
				            }
			            }
			            // Initialize for next drawing pass
			            int      lastPriceTPOs      = 0;
			            // These track the profile's lowest block bottom and highest block top,
			            // which position the summary below it and the long-term date label above
			            // it.
			            double   minDrawpoint       = double.MaxValue;
			            double   maxDrawpoint       = double.MinValue;
			            // Draw levels.
			            bool showBrackets = showBracketLetters && profileTerm == ProfileTerm.Intraday && Period == 30;
			            foreach( int level in profile.Levels.Keys )
			            {
				            // A level spans ticksPerLevel ticks upward from its base price and is
				            // drawn half a tick lower so that blocks centre on price ticks.
				            // Example: TickSize 0.25 and ticksPerLevel 2 put level 9000 at
				            // 4500.00–4500.50, drawn from 4500.375 down to 4499.875.
				            double price                    = PriceForLevel(level);
				            double top                      = price + TickSize * ticksPerLevel;
				            double bottom                   = top - ticksPerLevel * TickSize;
				            float y                      = ChartControl.GetYByValue(this , top - TickSize / 2.0);
				            float rectHeight             = ChartControl.GetYByValue(this , bottom - TickSize / 2.0) - y;
				            // row counts the TPOs at this level from the left. Row 0, the first
				            // entry in the level's list, is the one that can get the opening
				            // colour and letter.
				            int row                         = 0;
				            // Draw TPO shapes
				            printList                       = profile.Levels[level];
				            foreach( TPO print in printList )
				            {
					            Color baseColor              = startColor;
					            // The POC level uses the plain POC colour in the Normal scheme.
					            // Spectrum schemes use value-area shading there, and it is cached
					            // on the TPO.
					            if( level == LevelForPrice(profile.POC) )
					            {
						            if( colorScheme == ATPOColorScheme.Normal ) 
						            {
							            baseColor            = pocColor;
						            }
						            else
						            {
							            baseColor           = GetPeriodColor(profile.PeriodCount , print.Period , vaStartColor , vaEndColor);
							            print.ValueAreaColor 	= baseColor;
						            }
					            }
					            else if( showValueArea && level >= LevelForPrice(profile.VALow) && level <= LevelForPrice(profile.VAHigh) )
					            {
						            // A colour is computed once per TPO and then cached, so later
						            // paints reuse it. A colour setting changed after that only
						            // affects TPOs that have no cached colour yet.
						            if( print.ValueAreaColor != Color.Empty )
						            {
							            baseColor        = print.ValueAreaColor;
						            }
						            else
						            {
							            baseColor        = GetPeriodColor(profile.PeriodCount , print.Period , vaStartColor , vaEndColor);
							            print.ValueAreaColor=baseColor;
						            }
					            }
					            else
					            {
						            if( print.ProfileColor != Color.Empty )
						            {
							            baseColor        = print.ProfileColor;
						            }
						            else
						            {
						                baseColor        = GetPeriodColor(profile.PeriodCount , print.Period , startColor , endColor);
						                print.ProfileColor=baseColor;
						            }
					            }
					            // The opening colour is used only for the first block at the open
					            // price's level, and only when OpenTPOColor is not fully
					            // transparent.
					            tpoBrush.Color = openTPOColor.A == 0 || level != LevelForPrice(profile.Open) || row != 0 ? baseColor : openTPOColor;
					            float tpoX                   = startX + row * adjWidth;
					            // Profile style stacks blocks sideways from startX.
					            // BarsCurrentOnly draws finished profiles the same way and spreads
					            // only the current profile across its bars.
					            if( DisplayStyle == ATPODisplayStyle.Profile || (DisplayStyle == ATPODisplayStyle.BarsCurrentOnly && profile != current) )
					            {
						            graphics.FillRectangle(tpoBrush , tpoX , y , adjWidth , rectHeight);
						            // Draw TPO bracket letter
						            if( showBrackets )
						            {
							            RectangleF  letterRect  = RectangleF.FromLTRB(tpoX , y , tpoX + adjWidth , y + rectHeight);
							            // Index -1 makes BracketForIndex return "O", marking the
							            // first block at the open price.
							            string letter        	    = BracketForIndex(price == profile.Open && row == 0 ? -1 : print.Period , profile.IsRTH);
							            graphics.DrawString(letter , bracketFont , bracketBrush , letterRect , centerFormat);
						            }
					            }
					            else if( DisplayStyle == ATPODisplayStyle.Bars || DisplayStyle == ATPODisplayStyle.BarsCurrentOnly )
					            {
						            // The block is placed at the primary bar that received the
						            // print. Both half-width shifts together put its right edge at
						            // the bar's centre. For example, a bar at x 200 with 8-pixel
						            // blocks fills 192 to 200.
						            float barX           = ChartControl.GetXByBarIdx(BarsArray[0] , print.Anchor) - adjWidth / 2.0F;
						            graphics.FillRectangle(tpoBrush , barX - adjWidth / 2.0F , y , adjWidth , rectHeight );
						            if(showBrackets)
						            {
							            RectangleF rect  = RectangleF.FromLTRB(barX - adjWidth / 2.0F , y , barX + adjWidth / 2.0F, y + rectHeight );
							            string letter    = BracketForIndex(price == profile.Open && row == 0 ? -1 : print.Period , profile.IsRTH);
							            graphics.DrawString(letter ,bracketFont , bracketBrush , rect , centerFormat);
						            }
					            }
					            row++;
				            }
				            minDrawpoint                    = Math.Min(minDrawpoint, bottom);
				            maxDrawpoint                    = Math.Max(maxDrawpoint, top);
				            // The number of TPOs at the last price level of the current profile
				            // places the last-price arrow just past those blocks in Profile style.
				            if( profile == current && level == LevelForPrice(lastPrice) )
				            {
					            lastPriceTPOs               = printList.Count;
				            }
			            }
			            if( profile == current ) 
			            {
				            SizeF lastSize                  = graphics.MeasureString("◀" , labelFont);
				            if( DisplayStyle == ATPODisplayStyle.Bars || DisplayStyle == ATPODisplayStyle.BarsCurrentOnly )
				            {
					            float lastX           = ChartControl.GetXByBarIdx(BarsArray[0] , CurrentBars[0]);
					            graphics.DrawString("◀" , labelFont , summaryBrush , lastX + lastSize.Width , ChartControl.GetYByValue(this , lastPrice) , centerFormat);
				            }
				            else if( DisplayStyle == ATPODisplayStyle.Profile )
				            {
					            float lastX       = startX + lastPriceTPOs * adjWidth;
					            graphics.DrawString("◀" , labelFont , summaryBrush , lastX + lastSize.Width , ChartControl.GetYByValue(this , lastPrice) , centerFormat);
				            }
			            }

			            // Pivot levels
			            if( profileTerm == ProfileTerm.Intraday )
			            {
				            if( RTHPivotStyle == ATPOPivotStyle.All || (RTHPivotStyle == ATPOPivotStyle.CurrentOnly && profile == current) )
				            {
					            if( profile.ArePivotsSet )
					            {
						            DrawProfileLevelSpecial(graphics, profile.PP, ppColor , "PP" , startX , startX , endX , profile == current);
						            DrawProfileLevelSpecial(graphics, profile.S1, s1Color , "S1" , startX , startX , endX , profile == current);
						            DrawProfileLevelSpecial(graphics, profile.R1, r1Color , "R1" , startX , startX , endX , profile == current);
						            DrawProfileLevelSpecial(graphics, profile.S2, s2Color , "S2" , startX , startX , endX , profile == current);
						            DrawProfileLevelSpecial(graphics, profile.R2, r2Color , "R2" , startX , startX , endX , profile == current);
						            DrawProfileLevelSpecial(graphics, profile.S3, s3Color , "S3" , startX , startX , endX , profile == current);
						            DrawProfileLevelSpecial(graphics, profile.R3, r3Color , "R3" , startX , startX , endX , profile == current);
					            }
				            }
			            }
			            // Render profile range and total count
			            string summary           = string.Format("↕{0:##0.00##}pts\n{1} tpos" , profile.High - profile.Low , profile.TotalTPOs);
			            graphics.DrawString(summary ,
			            	summaryFont , 
			            	summaryBrush , 
			            	startX , 
			            	ChartControl.GetYByValue(this , minDrawpoint) + Math.Max(labelFontSize * 3, 30) ,
			            	leftFormat );
			            if( profileTerm != ProfileTerm.Intraday )
			            {
				            graphics.DrawString(GetLongTermLabel(profile) ,
				            	summaryFont , 
				            	summaryBrush , 
				            	startX , 
				            	ChartControl.GetYByValue(this , maxDrawpoint) - Math.Max(labelFontSize * 3, 30) ,
				            	leftFormat );
			            }
		            }
	            }
	            catch( Exception exception )
	            {
					// Any drawing exception is only logged, so one bad profile stops this paint
					// pass but does not crash the chart.
					Log(exception.Message , LogLevel.Error);
	            }
	            finally
	            {
		            // Clearing isFirstRendering turns on the off-screen culling and the naked-POC
		            // extension lines for every later paint.
		            isFirstRendering                    = false;
		            graphics.SmoothingMode              = savedSmoothingMode;
		            graphics.TextRenderingHint 			= saveHint;
	            }
	            base.Plot(graphics, bounds, min, max);
			}
        }
		
		private int LevelForPrice(double price)
		{
			// Integer division groups ticks into levels. For example, 4500.75 at TickSize 0.25 is
			// 18003 ticks, which with ticksPerLevel 2 becomes level 9001. PriceForLevel maps that
			// level back to its base price, 4500.50.
			return Instrument.MasterInstrument.GetTicks(price) / ticksPerLevel;
		}
		
		private double PriceForLevel(int level)
		{
			return level * TickSize * ticksPerLevel;
		}
		
		/// <summary>
		/// Turns a TPO period into its bracket letter. A negative index gives "O" for the opening
		/// TPO, and other indexes are shifted by the session's start offset and wrapped around the
		/// Brackets array.
		/// </summary>
		private string BracketForIndex(int index , bool isRTH)
		{
			if( index < 0 )
			{
				return "O";
			}
			// Offset the index if starting at a letter other than 'A'
			if( isRTH )
			{
				// Start offsets shift the letter sequence. An index that passes the end wraps
				// back to 'A' as often as it needs to.
				index += startBracketRTH;
			}
			// ETH profiles use their own start offset, so ETH and RTH letter sequences can begin
			// at different letters.
			if( !isRTH )
			{
				index += startBracketETH;
			}
			// Any index past the end wraps around. An index equal to Brackets.Length becomes 0.
			if( index > Brackets.Length - 1 )
			{
				index %= Brackets.Length;
			}
			return Brackets[index];
		}
		
		private bool DisplaySessionLevels()
		{
			// Long-term profiles never draw session levels, whatever ShowSessionLevels is set to.
			return profileTerm == ProfileTerm.Intraday && showSessionLevels;
		}
		
		/// <summary>
		/// Estimates how many TPO periods a profile will hold, which GetPeriodColor uses as the end
		/// of its colour gradient.
		/// </summary>
		private void SetPeriodCount(ATPOProfile profile)
		{
			if( profile.PeriodCount != 0 )
			{
				return;
			}
			// The day count is the number of whole days spanned, plus 1. Example: a
			// 6-hour-45-minute session with Period 30 gives dayCount 1 and PeriodCount (int)(405 /
			// 30) = 13.
			int dayCount         = (int)((profile.EndTime - profile.StartTime).TotalDays) + 1;
			profile.PeriodCount  = (int)(profile.SessionLength.TotalMinutes * dayCount / Period);
		}
		
		/// <summary>
		/// Finds the horizontal start and end of a profile. Intraday profiles map their start and
		/// end times to x positions. Long-term profiles take the slot one bar to the right of their
		/// anchor bar.
		/// </summary>
		private void GetProfileX(ATPOProfile profile , ref float startX , ref float endX)
		{
			if( profile == null )
			{
				return;
			}
			try
			{
				if( profileTerm == ProfileTerm.Intraday )
				{
					startX   = profile.IsFirstOnChart ? ChartControl.GetXByBarIdx(BarsArray[0], 0) : ChartControl.GetXByTime(profile.StartTime);
				} 
				else
				{
					startX   = ChartControl.GetXByBarIdx(BarsArray[0], profile.AnchorBar);
				}
			}
			catch(ArgumentException)
			{
				// If the chart cannot map the bar or time, the method returns early and leaves
				// both outputs as they were, which is 0 when called from Plot.
				return;
			}
			if( profileTerm == ProfileTerm.Intraday )
			{
				endX     = ChartControl.GetXByTime(profile.EndTime);
			}
			else
			{
				startX  += ChartControl.BarSpace;
				endX     = startX + ChartControl.BarSpace;
			}
			
		}
		
		private string GetLongTermLabel(ATPOProfile profile)
		{
			// The "d" short-date pattern follows the machine's culture, so the label's look
			// changes with regional settings.
			return profile.StartTime.ToString("d") + " - " + profile.EndTime.ToString("d");
		}

		private void ExportProfile()
		{
			// Writes the profile that is current at call time. CreateProfile calls this after
			// adding the new profile, so index is the new profile's position, which is 1 on the
			// second profile created.
			if( exportStatistics && current != null )
			{
				Export(current, profiles.Count - 1);
			}
		}
		
		private string FileNameFor()
		{	
			// Replace any invalid path characters
			string templateName 	= Bars.Session.TemplateName;
			string instrumentName 	= Instrument.FullName;
			foreach(char invalid in Path.GetInvalidFileNameChars() )
			{
				templateName 		= templateName.Replace(invalid , ' ');
				instrumentName 		= instrumentName.Replace(invalid , ' ');
			}
			// Characters that are invalid in file names, such as '/', have already been turned
			// into spaces, so the name can be joined onto the export folder directly.
			return instrumentName + SEGMENT_DELIMITER + 
				   Bars.BarsType.Period + SEGMENT_DELIMITER +
				   templateName + ".csv";
		}
		
		/// <summary>
		/// Appends one CSV row. On index 1, the first export of a run, it also creates the folder,
		/// deletes any old file and writes the header, so each chart load starts a fresh file. Any
		/// I/O failure is logged and the row is skipped.
		/// </summary>
		private void Export(ATPOProfile profile , int index)
		{
			try
			{
				if( index == 1 )
				{
					Directory.CreateDirectory(exportFolder);
					File.Delete(exportFile);
					File.AppendAllText(exportFile , FormatHeader());
				}
				File.AppendAllText(exportFile , FormatRow(profile));
			}
			catch( Exception exception )
			{
				Log("Statistics export failed for profile " + profile.StartTime + ": " + exception.Message , LogLevel.Error);
			}
		}
		
		private string FormatHeader()
		{
			// 18 column names. Their order must match the 18 value arguments in FormatRow.
			string[] cols              = new string[]{
				"START TIME", "END TIME", "IS RTH",
				"OPEN", "HIGH", "MID", "LOW", "CLOSE", "RANGE",
				"IB HIGH", "IB LOW", "IB RANGE", 
				"VA HIGH", "VA LOW", "VA RANGE",
				"POC", "POC TPOS", "TOTAL TPOS"
			};
			StringBuilder builder      = new StringBuilder();
			foreach(string col in cols)
			{
				if( builder.Length > 0 )
				{
					builder.Append(fieldSeparator);
				}
				builder.Append(col);
			}
			// A CRLF line ending after the header. FormatRow ends each row the same way.
			builder.Append("\r\n");
			return builder.ToString();
		}
		
		private string FormatRow(ATPOProfile profile)
		{
			// Ranges are formatted with tickDecimals places. For example, "F2" gives "12.50" for a
			// range of 12.5. Other prices use default formatting.
			string format              = "F" + tickDecimals;
			// Index 0 is the separator and 1–18 are the column values. When the value area is
			// hidden, the three VA columns are empty strings so the column count stays at 18. MID
			// is recomputed from high and low and rounded to the tick size.
			return string.Format("{1}{0}{2}{0}{3}{0}{4}{0}{5}{0}{6}{0}{7}{0}{8}{0}{9}{0}{10}{0}{11}{0}{12}{0}{13}{0}{14}{0}{15}{0}{16}{0}{17}{0}{18}\r\n" ,
                     fieldSeparator,
                     profile.StartTime,
                     profile.EndTime,
                     profile.IsRTH,
                     profile.Open, 
                     profile.High, 
                     Instrument.MasterInstrument.Round2TickSize((profile.High + profile.Low) / 2.0),
                     profile.Low, 
                     profile.Last,
                     (profile.High - profile.Low).ToString(format),
                     profile.IBHigh,
                     profile.IBLow,
                     (profile.IBHigh - profile.IBLow).ToString(format),
                     showValueArea ? profile.VAHigh.ToString(format) : string.Empty,
                     showValueArea ? profile.VALow.ToString(format) : string.Empty,
                     showValueArea ? (profile.VAHigh - profile.VALow).ToString(format) : string.Empty,
                     profile.POC,
                     profile.PeriodMax,
                     profile.TotalTPOs);
		}

		#region Properties
		[Description("The TPO interval in minutes. NOTE: When the TPO Display is set to bars, the Period will automatically be set to 30.")]
		[DisplayName("1. Profile - TPO Length")]
		[GridCategory("Parameters")]
		public int Period
		{
			get
			{
				return period;
			}
			set
			{
				// Values below 1 become 1, which keeps SetPeriodCount's division by Period safe.
				period                              = Math.Max(1, value);
			}
		}
		#region Display Settings
		[Description("This sets the width (in pixels) of the TPO block. This setting also controls the size of the bracket letters, if shown.")]
		[Category("Parameters")]
		[DisplayName("1. Profile - TPO Block & Letter Size")]
		public int TPOBlockWidth
		{
			get
			{
				return tpoBlockWidth;
			}
			set
			{
				// Also sets the bracket font's pixel height in OnStartUp, so it is kept at 1 or
				// more.
				tpoBlockWidth                       = Math.Max(1, value);
			}
		}
		
		[Description("If true, this will combine the ETH and RTH profiles if using an ETH session template on your chart. Set to false to allow separate ETH and RTH profiles.")]
		[Category("Parameters")]
		[DisplayName("1. Profile - Combine ETH + RTH")]
		public bool CombineSessionProfiles
		{
			get
			{
				return combineSessionProfiles;
			}
			set
			{
				combineSessionProfiles              = value;
			}
		}
		
		[Description("The duration, in minutes, of the initial balance range. Must be equal or greater than the value of the 'Profile - TPO Length' setting.")]
		[Category("Parameters")]
		[DisplayName("1. Profile - IB Duration")]
		public int IBDuration
		{
			get
			{
				return ibDuration;
			}
			set
			{
				// Values below Period are raised to Period. For example, 15 with Period 30 stores
				// 30. The check uses whatever Period holds when this setter runs.
				ibDuration                          = value < period ? period : value ;
			}
		}
		
		[Description("The number of prices which should be assigned to each level in the profile. This setting allows prices to be grouped to make letter-based profiles easier to read, at the cost of profile shape 'resolution.' NOTE: This value will automatically be set to 1 for long-term profile.")]
		[Category("Parameters")]
		[DisplayName("1. Profile - Prices Per Level")]
		public int TicksPerLevel
		{
			get
			{
				return ticksPerLevel;
			}
			set
			{
				// Kept at 1 or more because LevelForPrice divides by it.
				ticksPerLevel                       = Math.Max(1 , value);
			}
		}
		
		[Description("This is an optimization setting. If true, all sessions that are loaded on a chart are rendered whether showing or scrolled out of view. If false, only the sessions in the visible chart area are drawn. This can impact the naked POC lines. If a profile has a naked POC and it is off screen, the extended line won't be drawn. Set to true if naked POCs are important to you.")]
		[Category("Parameters")]
		[DisplayName("1. Profile - Render All")]
		public bool RenderAll
		{
			get
			{
				return renderAll;
			}
			set
			{
				renderAll                           = value;
			}
		}
		
		[Description("The value area percentage. Valid values are 1 - 99.")]
		[Category("Parameters")]
		[DisplayName("1. Profile - Value Area, Percentage")]
		public float ValueAreaWidth
		{
			get
			{
				return vaWidth;
			}
			set
			{
				// Clamped to 1–99. For example, 150 stores 99 and 0 stores 1.
				vaWidth                             = Math.Min(Math.Max(1 , value) , 99);
			}
		}
		
		[Description("The style of the session profile level lines.")]
		[Category("Parameters")]
		[DisplayName("2. Style - Level Line")]
		public DashStyle LevelStyle
		{
			get
			{
				return levelStyle;
			}
			set
			{
				levelStyle                          = value;
			}
		}
		
		[Description("The thickness of the session profile level lines.")]
		[Category("Parameters")]
		[DisplayName("2. Style - Level Line, Thickness")]
		public int LevelThickness
		{
			get
			{
				return levelThickness;
			}
			set
			{
				levelThickness                      = value;
			}
		}
		
		[Description("The opacity of the session profile level lines. Valid range is 0 to 255.")]
		[Category("Parameters")]
		[DisplayName("2. Style - Level Line, Opacity")]
		public int LevelOpacity
		{
			get
			{
				return levelOpacity;
			}
			set
			{
				// Negative values become 0. The value is passed to AcmeColor.Create for the
				// naked-POC line.
				levelOpacity      = Math.Max(0,value);
			}
		}

		[Description("Controls the display of price levels next to the session level labels.")]
		[Category("Parameters")]
		[DisplayName("2. Style - Labels, Level Prices")]
		public ATPOLevelPriceStyle LevelPriceStyle
		{
			get
			{
				return levelPriceStyle;
			}
			set
			{
				levelPriceStyle               = value;
			}
		}
		
		[Description("When set to 'Left', session level labels will be anchored to the left or session open, when 'Right' they will be anchored at the session end. ")]
		[Category("Parameters")]
		[DisplayName("2. Style - Labels, Attach To")]
		public ATPODirection LabelDirection
		{
			get
			{
				return labelDirection;
			}
			set
			{
				labelDirection                      = value;
			}
		}
		
		[Description("Sets the size (in pixels) of the font used to create the profile summaries.")]
		[Category("Parameters")]
		[DisplayName("2. Style - Font Size, Summary")]
		public float SummaryFontSize
		{
			get
			{
				return summaryFontSize;
			}
			set
			{
				summaryFontSize                     = value;
			}
		}
		
		[Description("This sets the size (in pixels) of the font used to create the profile level labels.")]
		[Category("Parameters")]
		[DisplayName("2. Style - Font Size, Labels")]
		public float LabelFontSize
		{
			get
			{
				return labelFontSize;
			}
			set
			{
				labelFontSize                       = value;
			}
		}
		
		[Description("Set to true to use a bold font when printing bracket letters, false for regular font.")]
		[Category("Parameters")]
		[DisplayName("2. Style - Bracket Letter, Font Bold")]
		public bool LabelFontBold
		{
			get
			{
				return bracketFontBold;
			}
			set
			{
				bracketFontBold                     = value;
			}
		}
		
		[Description("Sets the starting bracket letter for the RTH session, if applicable.")]
		[Category("Parameters")]
		[DisplayName("2. Style - Bracket Letter, Start RTH")]
		[TypeConverter(typeof(AcmeTPOBase.BracketCollectionConverter))]
		public int StartBracketRTH
		{
			get
			{
				return startBracketRTH;
			}
			set
			{
				// The index is added to the period number in BracketForIndex for RTH profiles.
				// Out-of-range results wrap around the Brackets array.
				startBracketRTH                     = value;
			}
		}

		[Description("Sets the starting bracket letter for the ETH session, if applicable.")]
		[Category("Parameters")]
		[DisplayName("2. Style - Bracket Letter, Start ETH")]
		[TypeConverter(typeof(AcmeTPOBase.BracketCollectionConverter))]
		public int StartBracketERTH
		{
			get
			{
				return startBracketETH;
			}
			set
			{
				startBracketETH                     = value;
			}
		}
		
		[Description("Sets the display style for the TPOs. The profile can be displayed, or the TPOs can be 'exploded' onto the price bars for the session.")]
		[Category("Parameters")]
		[DisplayName("2. Style - TPO Display")]
		public ATPODisplayStyle DisplayStyle
		{
			get
			{
				return displayStyle;
			}
			set
			{
				// Choosing Bars style sets Period to 30 through its property before the style is
				// stored, matching the 30-minute series Initialize adds.
				if( value == ATPODisplayStyle.Bars )
				{
					Period = 30;
				}
				displayStyle                        = value;
			}
		}

		[Description("Set to true to hide the chart bars when the TPO Display style is set to Bars. This setting is ignored when using the Profile display style.")]
		[Category("Parameters")]
		[DisplayName("2. Style - Hide Price Bars")]
		public bool HidePriceBars
		{
			get
			{
				return hidePriceBars;
			}
			set
			{
				// Read in OnStartUp to hide the bars and in OnTermination to restore them.
				hidePriceBars                       = value;
			}
		}

		[Description("Set to true to allow extended price levels such as naked VPOCs and open gaps to extend all the way to the right side of the chart, even if the right margin value is set to a value greater than zero.")]
		[Category("Parameters")]
		[DisplayName("2. Style - Ignore Right Margin")]
		public bool IgnoreRightMargin
		{
			get
			{
				return ignoreRightMargin;
			}
			set
			{
				ignoreRightMargin                   = value;
			}
		}
		
		[Description("Set true to show the alphabetical TPO bracket letters. Setting is ignored if 'Period' is any value other than 30.")]
		[Category("Parameters")]
		[DisplayName("3. Show - Profile, Bracket Letters")]
		public bool ShowBracketLetters
		{
			get
			{
				return showBracketLetters;
			}
			set
			{
				// Only has an effect when Period is 30 and the profile is intraday.
				showBracketLetters                  = value;
			}
		}

		[Description("Sets spectrum of colors to use with TPOs. Schemes can be one of the built-in specrums, a single color or one of your own.")]
		[Category("Parameters")]
		[DisplayName("2. Style - TPO Display, Color Scheme")]
		public ATPOColorScheme TPOColorScheme
		{
			get
			{
				return colorScheme;
			}
			set
			{
				colorScheme                         = value;
			}
		}
		
		[Description("Set true to show the value area in the colors you specify.")]
		[Category("Parameters")]
		[DisplayName("3. Show - Profile, Value Area")]
		public bool ShowValueArea
		{
			get
			{
				return showValueArea;
			}
			set
			{
				showValueArea                       = value;
			}
		}
		
		[Description("Sets whether to show the initial balance range in the ETH session, if configured for split profiles.")]
		[Category("Parameters")]
		[DisplayName("3. Show - Initial Balance, ETH Session")]
		public bool ShowIBETH
		{
			get
			{
				return showIBETH;
			}
			set
			{
				showIBETH                           = value;
			}
		}

		[Description("Set true to show the initial balance extension levels, false to hide.")]
		[Category("Parameters")]
		[DisplayName("3. Show - Initial Balance, Extensions")]
		public bool ShowIBExtensions
		{
			get
			{
				return showIBExtensions;
			}
			set
			{
				showIBExtensions                    = value;
			}
		}
		
		[Description("Set true to show the session level lines. Setting is ignored if profiling a long term bar such as weekly, monthly or yearly.")]
		[Category("Parameters")]
		[DisplayName("3. Show - Levels, Session")]
		public bool ShowSessionLevels
		{
			get
			{
				return showSessionLevels;
			}
			set
			{
				showSessionLevels                   = value;
			}
		}
		
		[Description("Set true to show the value area level lines in the color you specify.")]
		[Category("Parameters")]
		[DisplayName("3. Show - Levels, Value Area")]
		public bool ShowValueAreaLevels
		{
			get
			{
				return showValueAreaLevels;
			}
			set
			{
				showValueAreaLevels                 = value;
			}
		}
		
		[Description("Set true to show the high and low of the previous ETH session.")]
		[Category("Parameters")]
		[DisplayName("3. Show - Levels, Previous Overnight H/L")]
		public bool ShowYDONLevels
		{
			get
			{
				return showYDONLevels;
			}
			set
			{
				showYDONLevels                      = value;
			}
		}
		
		[Description("Set true to show the value area high and low of the previous RTH session.")]
		[Category("Parameters")]
		[DisplayName("3. Show - Levels, Previous RTH Value Area")]
		public bool ShowYDValueAreaLevels
		{
			get
			{
				return showYDValueAreaLevels;
			}
			set
			{
				showYDValueAreaLevels               = value;
			}
		}
		
		[Description("Set true show the pivots for either the RTH or combined session, depending on your chart configuration.")]
		[Category("Parameters")]
		[DisplayName("3. Show - Levels, RTH Session Pivots")]
		public ATPOPivotStyle RTHPivotStyle
		{
			get
			{
				return pivotStyleRTH;
			}
			set
			{
				pivotStyleRTH = value;
			}
		}

		[Description("Set to true to display horizontal lines for levels such as initial balance, value area, etc., false to hide. Note this setting has no effect when session level markers are not shown.")]
		[Category("Parameters")]
		[DisplayName("3. Show - Levels, Lines")]
		public bool ShowSessionLines
		{
			get
			{
				return showSessionLines;
			}
			set
			{
				showSessionLines                    = value;
			}
		}
		
		[Description("Set true to show the time of the next update to the profile, false to hide. NOTE: this setting only applies to long-term profiles.")]
		[Category("Parameters")]
		[DisplayName("3. Show - Next Update, Time")]
		public bool ShowNextUpdate
		{
			get
			{
				return showNextUpdate;
			}
			set
			{
				showNextUpdate = value;
			}
		}
		
		[Description("Positions the 'next update' display, if shown. NOTE: this setting only applies to long-term profiles.")]
		[Category("Parameters")]
		[DisplayName("3. Show - Next Update, Position")]
		public TextPosition NextUpdatePosition
		{
			get
			{
				return nextUpdatePosition;
			}
			set
			{
				nextUpdatePosition                  = value;
			}
		}
		
		[Description("Set true to show naked POCs, based on the RTH session. Note that this parameter is affected by the 'Render All' setting.")]
		[Category("Parameters")]
		[DisplayName("3. Show - Naked POCs")]
		public bool ShowNakedPOCs
		{
			get
			{
				return showNakedPOCs;
			}
			set
			{
				showNakedPOCs                       = value;
			}
		}
		
		[Description("Set true to show naked VPOCs price labels, if naked VPOCs are shown.")]
		[Category("Parameters")]
		[DisplayName("3. Show - Naked POCs, Price Labels")]
		public bool ShowNakedPOCPrices
		{
			get
			{
				return showNakedPOCPrices;
			}
			set
			{
				showNakedPOCPrices                  = value;
			}
		}
		#endregion
		
		#region Colors
		[Description("The color of the TPO bracket letters, if shown.")]
		[Category("Parameters")]
		[DisplayName("0. Color - Bracket Letters")]
		public Color BracketLetterColor
		{
			get
			{
				return bracketLetterColor;
			}
			set
			{
				bracketLetterColor                  = value;
			}
		}
		
		///<summary>
		///Used to store BracketLetterColor color in workspace
		///</summary>
		[Browsable(false)]
		public string BracketLetterColorSerialize
		{
			get
			{
				// The workspace stores these colours through the string form written by
				// SerializableColor. Every Serialize property below follows the same pattern for
				// its colour field.
				return NinjaTrader.Gui.Design.SerializableColor.ToString(bracketLetterColor);
			}
			set
			{
				bracketLetterColor                  = NinjaTrader.Gui.Design.SerializableColor.FromString(value);
			}
		}
		
		[Description("The 'origin color,' or the color of the first TPOs of the session.")]
		[Category("Parameters")]
		[DisplayName("0. Color - Session Start")]
		public Color StartColor
		{
			get
			{
				return startColor;
			}
			set
			{
				startColor                          = value;
			}
		}
		
		///<summary>
		///Used to store StartColor color in workspace
		///</summary>
		[Browsable(false)]
		public string StartColorSerialize
		{
			get
			{
				return NinjaTrader.Gui.Design.SerializableColor.ToString(startColor);
			}
			set
			{
				startColor                          = NinjaTrader.Gui.Design.SerializableColor.FromString(value);
			}
		}

		[Description("The 'destination color,' or the color of the last TPOs of the session.")]
		[Category("Parameters")]
		[DisplayName("0. Color - Session End")]
		public Color EndColor
		{
			get
			{
				return endColor;
			}
			set
			{
				endColor                            = value;
			}
		}
		
		///<summary>
		///Used to store EndColor color in workspace
		///</summary>
		[Browsable(false)]
		public string EndColorSerialize
		{
			get
			{
				return NinjaTrader.Gui.Design.SerializableColor.ToString(endColor);
			}
			set
			{
				endColor                            = NinjaTrader.Gui.Design.SerializableColor.FromString(value);
			}
		}
		
		[Description("The 'origin color,' or the color of the first TPOs of the session value area.")]
		[Category("Parameters")]
		[DisplayName("0. Color - Value Area Start")]
		public Color VAStartColor
		{
			get
			{
				return vaStartColor;
			}
			set
			{
				vaStartColor                        = value;
			}
		}
		
		///<summary>
		///Used to store VAStartColor color in workspace
		///</summary>
		[Browsable(false)]
		public string VAStartColorSerialize
		{
			get
			{
				return NinjaTrader.Gui.Design.SerializableColor.ToString(vaStartColor);
			}
			set
			{
				vaStartColor                        = NinjaTrader.Gui.Design.SerializableColor.FromString(value);
			}
		}

		[Description("A special color can be assigned to the first TPO of the profile for easy finding. Set to 'Transparent' to use the regular color for this TPO.")]
		[Category("Parameters")]
		[DisplayName("0. Color - Opening TPO")]
		public Color OpenTPOColor
		{
			get
			{
				return openTPOColor;
			}
			set
			{
				openTPOColor                        = value;
			}
		}
		
		///<summary>
		///Used to store OpenTPOColor color in workspace
		///</summary>
		[Browsable(false)]
		public string OpenTPOColorSerialize
		{
			get
			{
				return NinjaTrader.Gui.Design.SerializableColor.ToString(openTPOColor);
			}
			set
			{
				openTPOColor                        = NinjaTrader.Gui.Design.SerializableColor.FromString(value);
			}
		}
		
		[Description("The color of the ON high and low levels.")]
		[Category("Parameters")]
		[DisplayName("0. Color - Overnight H/L")]
		public Color OvernightColor
		{
			get
			{
				return onColor;
			}
			set
			{
				onColor                             = value;
			}
		}
		
		///<summary>
		///Used to store OvernightColor color in workspace
		///</summary>
		[Browsable(false)]
		public string OvernightColorSerialize
		{
			get
			{
				return NinjaTrader.Gui.Design.SerializableColor.ToString(onColor);
			}
			set
			{
				onColor                             = NinjaTrader.Gui.Design.SerializableColor.FromString(value);
			}
		}
		
		[Description("The 'destination color,' or the color of the last TPOs of the session value area.")]
		[Category("Parameters")]
		[DisplayName("0. Color - Value Area End")]
		public Color VAEndColor
		{
			get
			{
				return vaEndColor;
			}
			set
			{
				vaEndColor                          = value;
			}
		}
		
		///<summary>
		///Used to store VAEndColor color in workspace
		///</summary>
		[Browsable(false)]
		public string VAEndColorSerialize
		{
			get
			{
				return NinjaTrader.Gui.Design.SerializableColor.ToString(vaEndColor);
			}
			set
			{
				vaEndColor                          = NinjaTrader.Gui.Design.SerializableColor.FromString(value);
			}
		}
		
		[Description("The color of the lines marking the value area high and low.")]
		[Category("Parameters")]
		[DisplayName("0. Color - Value Area Levels")]
		public Color VAHiLowColor
		{
			get
			{
				return vaColor;
			}
			set
			{
				vaColor                             = value;
			}
		}
		
		///<summary>
		///Used to store VAHiLowColor color in workspace
		///</summary>
		[Browsable(false)]
		public string VAHiLowColorSerialize
		{
			get
			{
				return NinjaTrader.Gui.Design.SerializableColor.ToString(vaColor);
			}
			set
			{
				vaColor                             = NinjaTrader.Gui.Design.SerializableColor.FromString(value);
			}
		}
		
		[Description("The color of the Point Of Control for the profile.")]
		[Category("Parameters")]
		[DisplayName("0. Color - POC")]
		public Color POCColor
		{
			get
			{
				return pocColor;
			}
			set
			{
				pocColor                            = value;
			}
		}
		
		///<summary>
		///Used to store POCColor color in workspace
		///</summary>
		[Browsable(false)]
		public string POCColorSerialize
		{
			get
			{
				return NinjaTrader.Gui.Design.SerializableColor.ToString(pocColor);
			}
			set
			{
				pocColor                            = NinjaTrader.Gui.Design.SerializableColor.FromString(value);
			}
		}
		
		[Description("The color of the initial balance labels and level lines.")]
		[Category("Parameters")]
		[DisplayName("0. Color - Initial Balance")]
		public Color IBColor
		{
			get
			{
				return ibColor;
			}
			set
			{
				ibColor                             = value;
			}
		}
		
		///<summary>
		///Used to store IBColor color in workspace
		///</summary>
		[Browsable(false)]
		public string IBColorSerialize
		{
			get
			{
				return NinjaTrader.Gui.Design.SerializableColor.ToString(ibColor);
			}
			set
			{
				ibColor                             = NinjaTrader.Gui.Design.SerializableColor.FromString(value);
			}
		}
		
		[Description("The color of the initial balance extensions labels and level lines.")]
		[Category("Parameters")]
		[DisplayName("0. Color - Initial Balance Extensions")]
		public Color IBExColor
		{
			get
			{
				return ibExColor;
			}
			set
			{
				ibExColor                             = value;
			}
		}
		
		///<summary>
		///Used to store IBExColor color in workspace
		///</summary>
		[Browsable(false)]
		public string IBExColorSerialize
		{
			get
			{
				return NinjaTrader.Gui.Design.SerializableColor.ToString(ibExColor);
			}
			set
			{
				ibExColor                             = NinjaTrader.Gui.Design.SerializableColor.FromString(value);
			}
		}
		
		[Description("The color of the session opening and closing print.")]
		[Category("Parameters")]
		[DisplayName("0. Color - Open/Close")]
		public Color OpenCloseColor
		{
			get
			{
				return openCloseColor;
			}
			set
			{
				openCloseColor                      = value;
			}
		}
		
		///<summary>
		///Used to store OpenCloseColor color in workspace
		///</summary>
		[Browsable(false)]
		public string OpenColorSerialize
		{
			// The name does not match the property it serves, but it round-trips openCloseColor,
			// the colour of the Open and Close levels.
			get
			{
				return NinjaTrader.Gui.Design.SerializableColor.ToString(openCloseColor);
			}
			set
			{
				openCloseColor                      = NinjaTrader.Gui.Design.SerializableColor.FromString(value);
			}
		}
		
		[Description("The color of the high, midpoint and low of day levels.")]
		[Category("Parameters")]
		[DisplayName("0. Color - HoD/Mid/LoD")]
		public Color HMLColor
		{
			get
			{
				return hmlColor;
			}
			set
			{
				hmlColor                            = value;
			}
		}
		
		///<summary>
		///Used to store HMLColor color in workspace
		///</summary>
		[Browsable(false)]
		public string HMLColorSerialize
		{
			get
			{
				return NinjaTrader.Gui.Design.SerializableColor.ToString(hmlColor);
			}
			set
			{
				hmlColor                            = NinjaTrader.Gui.Design.SerializableColor.FromString(value);
			}
		}
		
		[Description("The color profile summary, if shown.")]
		[Category("Parameters")]
		[DisplayName("0. Color - Summary")]
		public Color SummaryColor
		{
			get
			{
				return summaryColor;
			}
			set
			{
				summaryColor                        = value;
			}
		}

		///<summary>
		///Used to store SummaryColor color in workspace
		///</summary>
		[Browsable(false)]
		public string SummaryColorSerialize
		{
			get
			{
				return NinjaTrader.Gui.Design.SerializableColor.ToString(summaryColor);
			}
			set
			{
				summaryColor                        = NinjaTrader.Gui.Design.SerializableColor.FromString(value);
			}
		}

		[Description("The color PP pivot level.")]
		[Category("Parameters")]
		[DisplayName("0. Color - Pivot Level, PP")]
		public Color PPColor
		{
			get
			{
				return ppColor;
			}
			set
			{
				ppColor              = value;
			}
		}
		
		///<summary>
		///Used to store PPColor color in workspace
		///</summary>
		[Browsable(false)]
		public string PPColorSerialize
		{
			get
			{
				return NinjaTrader.Gui.Design.SerializableColor.ToString(ppColor);
			}
			set
			{
				ppColor              = NinjaTrader.Gui.Design.SerializableColor.FromString(value);
			}
		}
		
		[Description("The color S1 pivot level.")]
		[Category("Parameters")]
		[DisplayName("0. Color - Pivot Level, S1")]
		public Color S1Color
		{
			get
			{
				return s1Color;
			}
			set
			{
				s1Color              = value;
			}
		}
		
		///<summary>
		///Used to store S1Color color in workspace
		///</summary>
		[Browsable(false)]
		public string S1ColorSerialize
		{
			get
			{
				return NinjaTrader.Gui.Design.SerializableColor.ToString(s1Color);
			}
			set
			{
				s1Color              = NinjaTrader.Gui.Design.SerializableColor.FromString(value);
			}
		}
		
		[Description("The color R1 pivot level.")]
		[Category("Parameters")]
		[DisplayName("0. Color - Pivot Level, R1")]
		public Color R1Color
		{
			get
			{
				return r1Color;
			}
			set
			{
				r1Color              = value;
			}
		}
		
		///<summary>
		///Used to store R1Color color in workspace
		///</summary>
		[Browsable(false)]
		public string R1ColorSerialize
		{
			get
			{
				return NinjaTrader.Gui.Design.SerializableColor.ToString(r1Color);
			}
			set
			{
				r1Color              = NinjaTrader.Gui.Design.SerializableColor.FromString(value);
			}
		}
		
		[Description("The color S2 pivot level.")]
		[Category("Parameters")]
		[DisplayName("0. Color - Pivot Level, S2")]
		public Color S2Color
		{
			get
			{
				return s2Color;
			}
			set
			{
				s2Color              = value;
			}
		}
		
		///<summary>
		///Used to store S2Color color in workspace
		///</summary>
		[Browsable(false)]
		public string S2ColorSerialize
		{
			get
			{
				return NinjaTrader.Gui.Design.SerializableColor.ToString(s2Color);
			}
			set
			{
				s2Color              = NinjaTrader.Gui.Design.SerializableColor.FromString(value);
			}
		}
		
		[Description("The color R2 pivot level.")]
		[Category("Parameters")]
		[DisplayName("0. Color - Pivot Level, R2")]
		public Color R2Color
		{
			get
			{
				return r2Color;
			}
			set
			{
				r2Color              = value;
			}
		}
		
		///<summary>
		///Used to store R2Color color in workspace
		///</summary>
		[Browsable(false)]
		public string R2ColorSerialize
		{
			get
			{
				return NinjaTrader.Gui.Design.SerializableColor.ToString(r2Color);
			}
			set
			{
				r2Color              = NinjaTrader.Gui.Design.SerializableColor.FromString(value);
			}
		}		

		[Description("The color S3 pivot level.")]
		[Category("Parameters")]
		[DisplayName("0. Color - Pivot Level, S3")]
		public Color S3Color
		{
			get
			{
				return s3Color;
			}
			set
			{
				s3Color              = value;
			}
		}
		
		///<summary>
		///Used to store S3Color color in workspace
		///</summary>
		[Browsable(false)]
		public string S3ColorSerialize
		{
			get
			{
				return NinjaTrader.Gui.Design.SerializableColor.ToString(s3Color);
			}
			set
			{
				s3Color              = NinjaTrader.Gui.Design.SerializableColor.FromString(value);
			}
		}
		
		[Description("The color R3 pivot level.")]
		[Category("Parameters")]
		[DisplayName("0. Color - Pivot Level, R3")]
		public Color R3Color
		{
			get
			{
				return r3Color;
			}
			set
			{
				r3Color              = value;
			}
		}
		
		///<summary>
		///Used to store R3Color color in workspace
		///</summary>
		[Browsable(false)]
		public string R3ColorSerialize
		{
			get
			{
				return NinjaTrader.Gui.Design.SerializableColor.ToString(r3Color);
			}
			set
			{
				r3Color              = NinjaTrader.Gui.Design.SerializableColor.FromString(value);
			}
		}		
		#endregion
		
		#region Sound
		[Description("The sound to play when a new high is achieved. Note that this sound will only be played after the IB is established, and during RTH only.")]
		[Category("Parameters")]
		[DisplayName("4. Sound - New High")]
		[TypeConverter(typeof(SoundCollectionConverter))]
		public string NewHighSound
		{
			get
			{
				return newHighSound;
			}
			set
			{
				// The sound is played by SoundOff from OnBarUpdate when a live RTH print makes a
				// new high after the initial balance.
				newHighSound                        = value;
			}
		}

		[Description("The sound to play when a new low is established. Note that this sound will only be played after the IB is established, and during RTH only.")]
		[Category("Parameters")]
		[DisplayName("4. Sound - New Low")]
		[TypeConverter(typeof(SoundCollectionConverter))]
		public string NewLowSound
		{
			get
			{
				return newLowSound;
			}
			set
			{
				newLowSound                         = value;
			}
		}
		#endregion		
		#region Export Properties
		[Description("Set to true to export the profile statistics. DON'T FORGET: Each time the chart is refreshed the current export file for a given [instrument + periodicity + session template] combination will be overwritten. Moreover, there is a small performance penalty for using this feature, so it is recommended that this parameter is only set to true when loading historical data. Set to false for best real-time performance.")]
		[Category("Parameters")]
		[DisplayName("5. TPO Statistics - Export")]
		public bool ExportProfileStatistics
		{
			get
			{
				return exportStatistics;
			}
			set
			{
				// When set, OnStartUp builds the export path, and CreateProfile appends a row each
				// time a profile is closed.
				exportStatistics 	 = value;
			}
		}

		[Description("The folder where the exported profile statistics will be stored, if the 'TPO Statistics - Export' parameter is set to true.")]
		[Category("Parameters")]
		[DisplayName("5. TPO Statistics - Export, Folder")]
		public string ExportProfileFolder
		{
			// No setter, and nothing else assigns exportFolder, so exports always go to the
			// default folder under the Personal folder.
			get
			{
				return exportFolder;
			}
		}
		
		[Description("The character or characters used to delmit the columns in the exported data.")]
		[Category("Parameters")]
		[DisplayName("5. TPO Statistics - Export, Field Separator")]
		public string FieldSeparatorString
		{
			get
			{
				return fieldSeparator;
			}
			set
			{
				// Inserted between columns in both the header and the rows. Separators that can
				// also appear inside values, such as a decimal comma, are not escaped.
				fieldSeparator 			 = value;
			}
		}
		#endregion
		#region Common Properties
		[Category("Acme Market Analytics")]
		[Description("The version of this indicator or study.")]
		[XmlIgnore]
		public string Version
		{
			get
			{
				// Computed from the runtime type on every read. XmlIgnore keeps it out of XML
				// serialization.
				return AcmeVersion.ForType(GetType());
			}
		}
		
		[Category("Acme Market Analytics")]
		[Description("Summary of your current license information.")]
		[XmlIgnore]
		[DisplayName("License Summary")]
		public string Summary
		{
			get
			{
				// Read straight from L2Cache on every access, and also kept out of XML
				// serialization.
				return L2Cache.Summary;
			}
		}
		#endregion
		#endregion		
	}
}
