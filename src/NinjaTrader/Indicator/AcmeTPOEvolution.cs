/*
 * Builds market profiles for week, month or year charts by feeding a secondary minute series,
 * whose bar length is the TPO period, into one ATPOProfile per primary bar. OnBarUpdate opens a
 * new profile whenever the primary bar index changes. It then hands each minute bar to AddPrint,
 * which spreads the bar over every tick from its low to its high and refreshes the POC and value
 * area. Plot walks the stored profiles on each repaint and draws TPO cells colored by weekday,
 * week of month or month, plus level markers, a summary against an average of earlier profiles, a
 * date range and a legend. A nonzero refID and a valid chart period gate both updating and
 * painting, and OnStartUp must run first because it creates the profile list, legend and drawing
 * objects.
 */
#region Using declarations
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Text;
using System.Windows.Forms;
using System.Xml.Serialization;
using NinjaTrader.Cbi;
using NinjaTrader.Data;
using NinjaTrader.Gui.Chart;
using NinjaTrader.Gui.Design;
#endregion



// This namespace holds all indicators and is required. Do not change it.
namespace NinjaTrader.Indicator
{
    /// <summary>
    /// Displays long term (week, month and year) TPO profiles.
    /// </summary>
    [Description("")]
    public sealed class AcmeTPOEvolution : Indicator
    {
    	#region Variables
    	
    	/// <summary>
    	/// Set in Initialize only when the primary period text names Week, Month or Year; while
    	/// false, OnBarUpdate does nothing and OnStartUp stops before building any drawing objects.
    	/// </summary>
    	private bool isValidChart;
    	/// <summary>
    	/// Number of decimals in the tick size, used to round stepped prices so that equal levels
    	/// hash to the same dictionary key.
    	/// </summary>
    	private int tickDecimals;
    	/// <summary>
    	/// Every profile built so far, in creation order; CalculateAverages relies on that order to
    	/// look back at earlier profiles.
    	/// </summary>
    	private List<ATPOProfile> profiles;
    	/// <summary>
    	/// The profile receiving minute bars; null until the first minute bar arrives, and Plot
    	/// paints nothing while it is null.
    	/// </summary>
    	private ATPOProfile current;
    	/// <summary>
    	/// Close of the last minute bar added; Plot places the current price marker at the row
    	/// whose key equals this value.
    	/// </summary>
    	private double lastPrice;
    	/// <summary>
    	/// TPO length in minutes and also the bar length of the minute series added in Initialize,
    	/// so one minute bar equals one TPO period.
    	/// </summary>
    	private int periodTPOs = 30;
    	/// <summary>
    	/// How many earlier profiles CalculateAverages averages for the summary; the property keeps
    	/// it at 2 or more.
    	/// </summary>
    	private int periodAverages = 21;
    	/// <summary>
    	/// Target pixel width of a profile's widest row; Plot divides it by PeriodMax to size each
    	/// TPO cell.
    	/// </summary>
    	private int desiredWidth = 150;
    	private bool showValueArea = true;
    	private bool showProfileLevels = true;
    	private bool showSummary = true;
    	private bool showDateRange = true;
    	private bool showPivot = true;
    	private bool showNextUpdate = true;
    	/// <summary>
    	/// Label-to-color map for the active term, built once by CreateLegend and drawn by Plot in
    	/// the legend box.
    	/// </summary>
    	private Dictionary<string, Color> legend;
    	/// <summary>
    	/// Chosen in OnStartUp from the primary period text; GetTPOColor and CreateLegend branch on
    	/// it.
    	/// </summary>
    	private ProfileTerm profileTerm;
    	private float levelThickness = 1f;
    	/// <summary>
    	/// Alpha from 0 to 255 applied to level lines through AcmeColor.Create, so lines can be
    	/// fainter than their labels.
    	/// </summary>
    	private int levelOpacity = 128;
    	private ATEvoLevelPriceStyle levelPriceStyle;
    	private ATEvoLegendStyle legendStyle;
    	private TextPosition nextUpdatePosition;
    	private bool enableTemplateWarning = true;
    	private DashStyle levelStyle;
    	private bool showLevelLines;
    	private float summaryFontSize = 8f;
    	private float labelFontSize = 8f;
    	
    	// profile levels
    	private Color pocColor = Color.White;
    	private Color vaColor = Color.Silver;
    	private Color hmlColor = Color.Silver;
    	private Color ppColor = Color.White;
    	private Color summaryColor = Color.White;
    	
    	// color legend, weekly
    	private Color weeklySundayColor = Color.FromArgb(255, 190, 0, 9);
    	private Color weeklyMondayColor = Color.FromArgb(255, 255, 0, 18);
    	private Color weeklyTuesdayColor = Color.FromArgb(255, 255, 125, 0);
    	private Color weeklyWednesdayColor = Color.FromArgb(255, 255, 217, 0);
    	private Color weeklyThursdayColor = Color.FromArgb(255, 91, 227, 0);
    	private Color weeklyFridayColor = Color.FromArgb(255, 0, 132, 176);
    	private Color weeklySaturdayColor = Color.FromArgb(255, 64, 64, 64);

    	// monthly
    	private Color monthlyOneColor = Color.FromArgb(255, 255, 0, 18);
    	private Color monthlyTwoColor = Color.FromArgb(255, 255, 125, 0);
    	private Color monthlyThreeColor = Color.FromArgb(255, 255, 217, 0);
    	private Color monthlyFourColor = Color.FromArgb(255, 91, 227, 0);
    	private Color monthlyFiveColor = Color.FromArgb(255, 0, 132, 176);
    	
    	// yearly
    	private Color yearlyJanColor = Color.RoyalBlue;
		 private Color yearlyFebColor = Color.DarkViolet;
		 private Color yearlyMarColor = Color.SeaGreen;
		 private Color yearlyAprColor = Color.Orange;
		 private Color yearlyMayColor = Color.Red;
		 private Color yearlyJunColor = Color.DarkViolet;
		 private Color yearlyJulColor = Color.DodgerBlue;
		 private Color yearlyAugColor = Color.Magenta;
		 private Color yearlySepColor = Color.Tomato;
		 private Color yearlyOctColor = Color.Gold;
		 private Color yearlyNovColor = Color.LimeGreen;
		 private Color yearlyDecColor = Color.Cyan;
    	
    	// drawing stuff
    	private Font summaryFont;
    	private Font labelFont;
    	
    	/// <summary>
    	/// Reused for every TPO cell; Plot changes its color per cell instead of allocating a
    	/// brush.
    	/// </summary>
    	private SolidBrush tpoBrush;
    	private Pen tpoPen;
    	
    	/// <summary>
    	/// Shared by level labels, legend markers and the legend background, so each user sets its
    	/// Color just before drawing.
    	/// </summary>
    	private SolidBrush levelBrush;
    	private Pen levelPen;
    	private SolidBrush summaryBrush;
    	
    	/// <summary>
    	/// The three formats differ only in horizontal alignment; DrawString uses them with a point
    	/// origin, so Far places the text to the left of the x coordinate.
    	/// </summary>
    	private StringFormat centerFormat;
    	private StringFormat leftFormat;
    	private StringFormat rightFormat;
       /// <summary>
       /// Filled by L2Cache.Try in OnStartUp; zero is treated as disabled by OnBarUpdate and Plot,
       /// and OnStartUp sets it to zero on an unusable chart.
       /// </summary>
       private long refID;

    	#endregion
    	
    	#region Private properties
    	
    	/// <summary>
    	/// Selects the color scheme and legend: day of week, week of month, or calendar month of
    	/// each TPO's timestamp.
    	/// </summary>
    	private enum ProfileTerm
    	{
    		Weekly = 0,
    		Monthly = 1,
    		Yearly = 2
    	}
    	
    	#endregion
    	
    	#region Indicator structs and classes
    	
    	/// <summary>
    	/// A TPO for the profile.
    	/// </summary>
    	internal sealed class TPO
    	{
    		#region Variables

    		/// <summary>
    		/// Period index relative to the owning profile's PeriodAnchor, so the first minute bar
    		/// of a profile is period 0.
    		/// </summary>
    		internal int Period;
    		internal DateTime TimeStamp;
    		/// <summary>
    		/// Color cache filled by Plot on first paint from GetTPOColor, so each TPO's color is
    		/// looked up once; Color.Empty means not yet set.
    		/// </summary>
    		internal Color ProfileColor = Color.Empty;
    		internal Color ValueAreaColor = Color.Empty;
    		
    		#endregion
    		
    		#region Constructor
    		
    		internal TPO(int p, DateTime ts)
    		{
    			Period = p;
    			TimeStamp = ts;
    		}
    		
    		#endregion
    	}
    	
    	/// <summary>
    	/// An individual profile. Includes metrics used to calculate TPOs, summary, etc.
    	/// </summary>
		internal sealed class ATPOProfile
		{
			#region Variables
			
			/// <summary>
			/// Index of the primary series bar this profile is anchored to.
			/// </summary>
			internal int AnchorBar;
			
			/// <summary>
			/// First TPO anchor date for this profile.
			/// </summary>
			internal DateTime StartTime;
			
			/// <summary>
			/// End time of this profile, by default the timestamp of the last price processed.
			/// </summary>
			internal DateTime EndTime;
			
			/// <summary>
			/// The first minutes' TPO, used to offset incoming minute bars' period to index a TPO block.
			/// </summary>
			internal int PeriodAnchor;
			
			/// <summary>
			/// Number of TPO periods. 
			/// </summary>
			internal int PeriodCount;
			/// <summary>
			/// Length of the longest price row, which is the TPO count at the POC; SetPOC matches
			/// rows against it and Plot divides the desired width by it.
			/// </summary>
			internal int PeriodMax;
			/// <summary>
			/// Relative period of the most recent print, written by AddPrint before it compares
			/// against the row's last TPO.
			/// </summary>
			internal int Period;
			
			/// <summary>
			/// Set to end minus start at creation; SetPeriodCount multiplies it by the day count to
			/// estimate the number of periods.
			/// </summary>
			internal TimeSpan SessionLength = TimeSpan.Zero;
			
			// prices
			internal double High = double.MinValue;
			/// <summary>
			/// High and Low begin at the opposite extremes so the first print replaces both;
			/// CalculateAverages checks for these values to spot a profile with no prints.
			/// </summary>
			internal double Low = double.MaxValue;
			internal double Mid;
			internal double Open;
			internal double Last;
			internal double POC;
			/// <summary>
			/// TPO count of the POC row, shown in the summary and averaged across profiles.
			/// </summary>
			internal int POCWidth;
			/// <summary>
			/// Recomputed on every print as the tick-rounded mean of High, Low and the price just
			/// added.
			/// </summary>
			internal double Pivot;

			/// <summary>
			/// Range of prints within the first 60 minutes after StartTime, kept at the initial
			/// extremes until such a print arrives.
			/// </summary>
			internal double IBHigh = double.MinValue;
			internal double IBLow = double.MaxValue;
			
			/// <summary>
			/// Passed in by CreateProfile; when a non-RTH profile is followed by an RTH one, its
			/// range is copied into the new profile's ETH fields.
			/// </summary>
			internal bool IsRTH;
			internal double ETHHigh = double.MinValue;
			internal double ETHLow = double.MaxValue;
			/// <summary>
			/// True only for the profile created while no current profile existed.
			/// </summary>
			internal bool IsFirstOnChart;

			/// <summary>
			/// Start at the extremes and are reset to the POC by each SetValueArea call, which only
			/// runs when the value area is shown.
			/// </summary>
			internal double VAHigh = double.MinValue;
			internal double VALow = double.MaxValue;
			
			/// <summary>
			/// Count of distinct price-and-period TPOs added, the base for the 70 percent value
			/// area.
			/// </summary>
			internal int TotalTPOs;
			
			// summary for plotting
			internal ProfileAverages Averages;
			
			private MasterInstrument instrument;
		    /// <summary>
		    /// One row per tick-rounded price, each holding its TPOs in the order the periods
		    /// arrived.
		    /// </summary>
		    private Dictionary<double, List<TPO>> levels;
		    
		    /// <summary>
		    /// Decimals used to round incoming prices before they become dictionary keys.
		    /// </summary>
		    private int tickDecimals;
		    
    		#endregion
    		
    		#region Constructor
    		
    		/// <summary>
    		/// PeriodCount arrives as 0 from CreateProfile, which leaves SetPeriodCount to fill it
    		/// during painting.
    		/// </summary>
    		internal ATPOProfile(MasterInstrument mi, TimeSpan sl, int pc,
    		                     int ab, int pa, DateTime st, DateTime et,
    		                     int td)
    		{
    			instrument = mi;
    			SessionLength = sl;
    			PeriodCount = pc;
    			AnchorBar = ab;
    			StartTime = st;
    			EndTime = et;
    			PeriodAnchor = pa;
    			tickDecimals = td;
    			
    			levels = new Dictionary<double, List<TPO>>();
    		}
    		
    		#endregion
    		
    		#region Methods
    		
    		/// <summary>
    		/// Creates a TPO at the given price level.
    		/// </summary>
    		/// <param name="ts">Timestamp of the TPO.</param>
    		/// <param name="price">Price level of the TPO.</param>
    		/// <param name="period">Period of the TPO.</param>
    		internal void AddPrint(DateTime ts, double price, int period)
    		{
    			// Rounding removes floating-point drift from the caller's stepping, so 100.25
    			// reached by adding ticks maps to the same key as 100.25 read from a bar.
    			price = Math.Round(price, tickDecimals);

    			// Prints within an hour of StartTime widen the initial balance range; later prints
    			// leave it unchanged.
    			if ((ts - StartTime).TotalMinutes <= 60)
    			{
	    			IBLow = Math.Min(IBLow, price);
	    			IBHigh = Math.Max(IBHigh, price);
    			}
    			
    			List<TPO> prices;
    			// Creates an empty row the first time a price is seen, so every key in levels has
    			// a list.
    			if (!levels.TryGetValue(price, out prices))
    			{
					prices = new List<TPO>();
					levels.Add(price, prices);
    			}
    			
    			// Converts the minute-series bar index to a 0-based period for this profile; for
    			// example, bar 1205 in a profile anchored at 1200 becomes period 5.
    			Period = period - PeriodAnchor;
    			// AddPrint is called for every tick of a minute bar and for every tick of that
    			// bar's updates, so only a new period adds a TPO. A repeat price in the same
    			// period is ignored, keeping at most one TPO per price per period.
    			if (prices.Count == 0 || prices[prices.Count - 1].Period != Period)
    			{
    				prices.Add(new TPO(Period, ts));
    				TotalTPOs++;
    			}
    			
    			// Last becomes the current print and is later overwritten by the indicator's
    			// AddPrint with the bar's close.
    			Last = price;
    			High = Math.Max(High, price);
    			Low = Math.Min(Low, price);
    			// Midpoint snapped to the tick grid; for example, High 101 and Low 100 give 100.5.
    			Mid = instrument.Round2TickSize((High + Low) / 2);
    			
    			// Only the touched row can grow, so comparing its length with the running maximum
    			// keeps PeriodMax equal to the longest row.
    			PeriodMax = Math.Max(prices.Count, PeriodMax);
    			
    			// For High 101, Low 100 and price 100.5 this gives 301.5 / 3 = 100.5.
    			Pivot = instrument.Round2TickSize((High + Low + price) / 3);
    		}
    		
    		/// <summary>
    		/// Sets this profile's point of control value. Optimizes the common case where
    		/// POC = average of high and low. Note: requires high, low and mid to be set.
    		/// </summary>
    		internal void SetPOC()
    		{
    			List<TPO> prints;
    			// Fast path: if the Mid row is as long as the longest row, Mid is the POC and the
    			// scan is skipped.
    			if (levels.TryGetValue(Mid, out prints) && prints.Count == PeriodMax)
    			{
    				POC = Mid;
    				POCWidth = prints.Count;
    				return;
    			}
    			
    			// worst case counting
    			double tick = instrument.TickSize;
    			// The search covers the longer of Mid to High and Mid to Low: Mid is rounded to the
    			// tick, so on an odd number of ticks one side is a tick longer.
    			int ticks = (int)Math.Round(Math.Max(High - Mid, Mid - Low) / tick);
    			// Moves one tick further from Mid on each pass and checks above before below, so
    			// among equally long rows the one nearest Mid wins, with ties going to the higher
    			// price. For High 101, Low 100, Mid 100.5 and tick 0.25, ticks is 2 and the order
    			// is 100.5, 100.75, 100.25, 101, 100. If no row matches, POC keeps its previous
    			// value.
    			for (int i = 0; i <= ticks; i++)
    			{
    				// Snapped to the tick grid, as the rounded level keys are.
    				double up = instrument.Round2TickSize(Mid + tick * i);
    				double down = instrument.Round2TickSize(Mid - tick * i);
    				if (levels.TryGetValue(up, out prints) && prints.Count == PeriodMax)
    				{
    					POC = up;
    					POCWidth = prints.Count;
    					return;
    				}
    				if (levels.TryGetValue(down, out prints) && prints.Count == PeriodMax)
    				{
    					POC = down;
    					POCWidth = prints.Count;
    					return;
    				}
    			} 			
    		}
    		
    		/// <summary>
    		/// Sets this profile's value area. Does some minor sanity checking on ATPOEvolution's side.
    		/// </summary>
    		internal void SetValueArea()
    		{
    			// Both bounds collapse to the POC first, so a POC with no row leaves a one-price
    			// value area.
    			VAHigh = POC;
    			VALow = POC;
    			
    			List<TPO> prices;
    			int va = 0;
    			// Integer truncation: 47 TPOs give a limit of 32.
    			int valimit = (int)(TotalTPOs * 0.7); // 70% value area
    			
    			// POC is 0 before SetPOC finds a row; in that case there is nothing to grow from.
    			if (!levels.TryGetValue(POC, out prices))
    			{
    				return;
    			}
    			// The POC row's TPOs count toward the 70%.
    			va = prices.Count;
    			
    			double tick = instrument.TickSize;
    			// The tick span of the whole profile caps the number of passes, since each pass
    			// moves at least one bound by a tick.
    			int ticks = (int)((High - Low) / tick);
    			
    			List<TPO> up = null, down = null;
    			
    			// Candidate rows one tick outside the current value area; each pointer moves
    			// outward only when its row is taken.
    			double upPrice = POC + tick;
    			double downPrice = POC - tick;
    			
    			for (int i = 0; i <= ticks; i++)
    			{
    				// Checked before every expansion, so the area may end above the limit by the
    				// last row or pair added.
    				if (va >= valimit)
    					return;
    				
    				up = null; down = null;
    				// Re-snapping after each += tick keeps the candidates equal to the rounded
    				// keys stored by AddPrint.
    				upPrice = instrument.Round2TickSize(upPrice);
    				downPrice = instrument.Round2TickSize(downPrice);
    				levels.TryGetValue(upPrice, out up);
    				levels.TryGetValue(downPrice, out down);
    				
    				// With rows on both sides, the longer row is added. For example, with the POC
    				// at 10 TPOs, up 8 and down 6, VAHigh moves up and va becomes 18.
    				if (up != null && down != null)
    				{
    					if (up.Count > down.Count)
    					{
    						VAHigh = upPrice;
    						va += up.Count;
    						upPrice += tick;
    					}
    					else if (up.Count < down.Count)
    					{
    						VALow = downPrice;
    						va += down.Count;
		    				downPrice -= tick;
    					}
    					else if (up.Count == down.Count)
    					{
		    				// Equal rows are added together, which can move the count past the
		    				// limit by two rows in one pass.
		    				VAHigh = upPrice; va += up.Count; upPrice += tick;
		    				VALow = downPrice; va += down.Count; downPrice -= tick;
    					}
    					continue;
    				}
    				
    				// A missing row on one side means the profile ends there, so only the other
    				// side keeps growing.
    				if (up != null && down == null)
    				{
    					VAHigh = upPrice; va += up.Count; upPrice += tick;
    					continue;
    				}
    				
    				if (up == null && down != null)
    				{
    					VALow = downPrice; va += down.Count; downPrice -= tick;
    					continue;
    				}
    				
    				// No rows on either side: the profile has been fully absorbed and the loop
    				// ends.
    				if (up == null && down == null)
    				{
    					break;
    				}
    			}
    		}
    		
    		#endregion
    		
    		#region Accessors
    		
    		/// <summary>
    		/// Returns the live dictionary rather than a copy; Plot enumerates it and reads rows by
    		/// key.
    		/// </summary>
    		internal Dictionary<double, List<TPO>> Levels
    		{
    			get { return levels; }
    		}
    		
    		#endregion
    	}
    	
    	/// <summary>
    	/// Averages of range, POC width and TPO count over earlier profiles, cached on a profile
    	/// for the summary text.
    	/// </summary>
    	internal sealed class ProfileAverages
    	{
    		internal double BarRange;
    		internal double POCWidth;
    		internal double TotalTPOs;
    		
    		/// <summary>
    		/// Argument order is range, POC width, then TPO count, matching how CalculateAverages
    		/// builds it.
    		/// </summary>
    		internal ProfileAverages(double br, double pw, double ttpo)
    		{
    			BarRange = br;
    			POCWidth = pw;
    			TotalTPOs = ttpo;
    		}
    	}
    	
    	#endregion
    	
    	#region User properties
    	
    	// user settings
    	[Gui.Design.DisplayName("1. Profile - Period, TPOs")]
        [Description("The length in minutes of each TPO used in the profile. Valid range is 5 to 120.")]
        [Category("Parameters")]
		public int PeriodTPOs
		{
			get { return periodTPOs; }
			// Clamped to 5 through 120 minutes; for example, 200 becomes 120 and 1 becomes 5.
			set { periodTPOs = Math.Min(120, Math.Max(5, value)); }
		}
    	
    	[Description("The moving averages persiod used to calculate profile statistics such as range, TPO count, etc.")]
    	[Gui.Design.DisplayName("1. Profile - Period, Averages")]
        [Category("Parameters")]
		public int PeriodAverages
		{
			get { return periodAverages; }
			// Floored at 2; smaller values become 2.
			set { periodAverages = Math.Max(2, value); }
		}

        [Description("Desired width (in pixels) of the profile. Note that the profiles may be wider than than this in certain situations, such as yearly or longer profiles.")]
    	[Category("Parameters")]
        [Gui.Design.DisplayName("1. Profile - Desired Width")]
		public int DesiredWidth
		{
			get { return desiredWidth; }
			// Floored at 10 pixels.
			set { desiredWidth = Math.Max(10, value); }
		}
		
		#region User properties - Style
		
        [Description("Sets the size (in pixels) of the font used to create the profile summaries.")]
        [Gui.Design.DisplayName("2. Style - Font Size, Summary")]
        [Category("Parameters")]
		public float SummaryFontSize
		{
			get { return summaryFontSize; }
			set { summaryFontSize = value; }
		}
		
        [Gui.Design.DisplayName("2. Style - Font Size, Labels")]
        [Description("This sets the size (in pixels) of the font used to create the profile level labels.")]
        [Category("Parameters")]
		public float LabelFontSize
		{
			get { return labelFontSize; }
			set { labelFontSize = value; }
		}
		
		[Category("Parameters")]
		[Gui.Design.DisplayName("2. Style - Level Price Labels")]
        [Description("Controls the display of price levels next to the profile level labels.")]
		public ATEvoLevelPriceStyle  LevelPriceStyle
		{
			get { return levelPriceStyle ; }
			set { levelPriceStyle  = value; }
		}		
		
        [Gui.Design.DisplayName("2. Style - Level Lines, Width")]
        [Description("Width (in pixels) of the level lines, if shown.")]
        [Category("Parameters")]
		public float LevelLineThickness
		{
			get { return levelThickness; }
			// Floored at 1 pixel before the pen is built in OnStartUp.
			set { levelThickness = Math.Max(1f, value); }
		}

        [Gui.Design.DisplayName("2. Style - Level Lines, Opacity")]
        [Description("The opacity (or brightness) of the level lines, if shown. Valid range is 0 to 255.")]
        [Category("Parameters")]
		public int LevelLineOpacity
		{
			get { return levelOpacity; }
			// Clamped to 0 through 255, the valid alpha range; for example, 300 becomes 255.
			set { levelOpacity = Math.Min(Math.Max(0, value), 255); }
		}
		
		#endregion
		
		#region User properties - Show
		
        [Gui.Design.DisplayName("3. Show - Level Lines")]
        [Category("Parameters")]
        [Description("Set true to show the profile level lines, false to hide.")]
		public bool ShowLevelLines
		{
			get { return showLevelLines; }
			set { showLevelLines = value; }
		}
		
        [Gui.Design.DisplayName("3. Show - Profile, Value Area")]
        [Category("Parameters")]
        [Description("Set true to show the value area markers, false to hide. NOTE: this setting is ignored if the profile level markers are hidden.")]
		public bool ShowValueArea
		{
			get { return showValueArea; }
			set { showValueArea = value; }
		}
		
		[Category("Parameters")]
        [Gui.Design.DisplayName("3. Show - Profile, Levels")]
        [Description("Set true to show the profile level markers, false to hide.")]
		public bool ShowProfileLevels
		{
			get { return showProfileLevels; }
			set { showProfileLevels = value; }
		}
		
        [Gui.Design.DisplayName("3. Show - Profile, Summary")]
        [Category("Parameters")]
        [Description("Set true to show the profile summary, false to hide.")]
		public bool ShowSummary
		{
			get { return showSummary; }
			set { showSummary = value; }
		}

        [Description("Set true to show the profile date range, false to hide.")]
        [Gui.Design.DisplayName("3. Show - Profile, Date Range")]
        [Category("Parameters")]
		public bool ShowDateRange
		{
			get { return showDateRange; }
			set { showDateRange = value; }
		}
		
        [Gui.Design.DisplayName("3. Show - Next Update, Time")]
        [Category("Parameters")]
        [Description("Set true to show the time of the next update to the profile, false to hide.")]
		public bool ShowNextUpdate
		{
			get { return showNextUpdate; }
			set { showNextUpdate = value; }
		}
		
		// positioning
        [Gui.Design.DisplayName("3. Show - Position, Next Update")]
        [Description("Positions the 'next update' display, if shown.")]
        [Category("Parameters")]
		public TextPosition NextUpdatePosition
		{
			get { return nextUpdatePosition; }
			set { nextUpdatePosition = value; }
		}
		
		[Category("Parameters")]
		[Description("Places the legend in one of the four corners, or hides it if desired")]
		[Gui.Design.DisplayName("3. Show - Position, Legend")]
		public ATEvoLegendStyle LegendStyle
		{
			get { return legendStyle; }
			set { legendStyle = value; }
		}
		
		[Gui.Design.DisplayName("3. Show - Session Template Warning")]
		[Description("Set to true to enable a warning message when the chart's session template is not set to Default 24/7, false to disable.")]
        [Category("Parameters")]
		public bool EnableTemplateWarning
		{
			get { return enableTemplateWarning; }
			set { enableTemplateWarning = value; }
		}
		
		#endregion

    	#region User properties -- Colors
    			
		[Gui.Design.DisplayName("0. Color - Value Area Levels")]
        [Category("Parameters")]
        [Description("The color of the lines marking the value area high and low.")]
		public Color VAHiLowColor
		{
			get { return vaColor; }
			set { vaColor = value; }
		}
		
		[Browsable(false)]
		public string VAHiLowColorSerialize
		{
			// Hidden string twin of the Color property, converting through SerializableColor;
			// every color setting below has the same pair.
			get { return SerializableColor.ToString(vaColor); }
			set { vaColor = SerializableColor.FromString(value); }
		}
		
		[Category("Parameters")]
        [Description("The color of the Point Of Control for the profile.")]
		[Gui.Design.DisplayName("0. Color - POC")]
		public Color POCColor
		{
			get { return pocColor; }
			set { pocColor = value; }
		}
		
		[Browsable(false)]
		public string POCColorSerialize
		{
			get { return SerializableColor.ToString(pocColor); }
			set { pocColor = SerializableColor.FromString(value); }
		}

    	[Description("The color of the open, high, midpoint, low and closing levels.")]
        [Category("Parameters")]
		[Gui.Design.DisplayName("0. Color - Open/HoD/Mid/LoD/Close")]
		public Color HMLColor
		{
			get { return hmlColor; }
			set { hmlColor = value; }
		}
		
		[Browsable(false)]
		public string HMLColorSerialize
		{
			get { return SerializableColor.ToString(hmlColor); }
			set { hmlColor = SerializableColor.FromString(value); }
		}

		[Category("Parameters")]
		[Gui.Design.DisplayName("0. Color - Pivot Point")]
        [Description("The color of the pivot point level.")]
		public Color PPColor
		{
			get { return ppColor; }
			set { ppColor = value; }
		}
		
		[Browsable(false)]
		public string PPColorSerialize
		{
			get { return SerializableColor.ToString(ppColor); }
			set { ppColor = SerializableColor.FromString(value); }
		}

		[Category("Parameters")]
		[Gui.Design.DisplayName("0. Color - Summary")]
		[Description("The color profile summary, if shown.")]
		public Color SummaryColor
		{
			get { return summaryColor; }
			set { summaryColor = value; }
		}
		
		[Browsable(false)]
		public string SummaryColorSerialize
		{
			get { return SerializableColor.ToString(summaryColor); }
			set { summaryColor = SerializableColor.FromString(value); }
		}
		
		
		#region Weekly colors

    	[Description("For Weekly profiles, the color to be used for Sunday's TPOs")]
        [Gui.Design.DisplayName("1 - Sunday")]
        [Category("Weekly Color")]
		public Color SundayColor
		{
			get { return weeklySundayColor; }
			set { weeklySundayColor = value; }
		}
		
		[Browsable(false)]
		public string SundayColorSerialize
		{
			get { return SerializableColor.ToString(weeklySundayColor); }
			set { weeklySundayColor = SerializableColor.FromString(value); }
		}

    	[Description("For Weekly profiles, the color to be used for Monday's TPOs")]
        [Gui.Design.DisplayName("2 - Monday")]
        [Category("Weekly Color")]
		public Color MondayColor
		{
			get { return weeklyMondayColor; }
			set { weeklyMondayColor = value; }
		}
		
		[Browsable(false)]
		public string MondayColorSerialize
		{
			get { return SerializableColor.ToString(weeklyMondayColor); }
			set { weeklyMondayColor = SerializableColor.FromString(value); }
		}
		
    	[Description("For Weekly profiles, the color to be used for Tuesday's TPOs")]
        [Gui.Design.DisplayName("3 - Tuesday")]
        [Category("Weekly Color")]
		public Color TuesdayColor
		{
			get { return weeklyTuesdayColor; }
			set { weeklyTuesdayColor = value; }
		}
		
		[Browsable(false)]
		public string TuesdayColorSerialize
		{
			get { return SerializableColor.ToString(weeklyTuesdayColor); }
			set { weeklyTuesdayColor = SerializableColor.FromString(value); }
		}
		
    	[Description("For Weekly profiles, the color to be used for Wednesday's TPOs")]
        [Gui.Design.DisplayName("4 - Wednesday")]
        [Category("Weekly Color")]
		public Color WednesdayColor
		{
			get { return weeklyWednesdayColor; }
			set { weeklyWednesdayColor = value; }
		}
		
		[Browsable(false)]
		public string WednesdayColorSerialize
		{
			get { return SerializableColor.ToString(weeklyWednesdayColor); }
			set { weeklyWednesdayColor = SerializableColor.FromString(value); }
		}
		
    	[Description("For Weekly profiles, the color to be used for Thursday's TPOs")]
        [Gui.Design.DisplayName("5 - Thursday")]
        [Category("Weekly Color")]
		public Color ThursdayColor
		{
			get { return weeklyThursdayColor; }
			set { weeklyThursdayColor = value; }
		}
		
		[Browsable(false)]
		public string ThursdayColorSerialize
		{
			get { return SerializableColor.ToString(weeklyThursdayColor); }
			set { weeklyThursdayColor = SerializableColor.FromString(value); }
		}
		
    	[Description("For Weekly profiles, the color to be used for Friday's TPOs")]
        [Gui.Design.DisplayName("6 - Friday")]
        [Category("Weekly Color")]
		public Color FridayColor
		{
			get { return weeklyFridayColor; }
			set { weeklyFridayColor = value; }
		}
		
		[Browsable(false)]
		public string FridayColorSerialize
		{
			get { return SerializableColor.ToString(weeklyFridayColor); }
			set { weeklyFridayColor = SerializableColor.FromString(value); }
		}
		
    	[Description("For Weekly profiles, the color to be used for Saturday's TPOs")]
        [Gui.Design.DisplayName("7 - Saturday")]
        [Category("Weekly Color")]
		public Color SaturdayColor
		{
			get { return weeklySaturdayColor; }
			set { weeklySaturdayColor = value; }
		}
		
		[Browsable(false)]
		public string SaturdayColorSerialize
		{
			get { return SerializableColor.ToString(weeklySaturdayColor); }
			set { weeklySaturdayColor = SerializableColor.FromString(value); }
		}
		
		#endregion
		
		#region Monthly colors

    	[Description("For Monthly profiles, the color to be used for week one's TPOs")]
        [Gui.Design.DisplayName("1 - Week One")]
        [Category("Monthly Color")]
		public Color MonthlyOneColor
		{
			get { return monthlyOneColor; }
			set { monthlyOneColor = value; }
		}
		
		[Browsable(false)]
		public string MonthlyOneColorSerialize
		{
			get { return SerializableColor.ToString(monthlyOneColor); }
			set { monthlyOneColor = SerializableColor.FromString(value); }
		}
		
    	[Description("For Monthly profiles, the color to be used for week two's TPOs")]
        [Gui.Design.DisplayName("2 - Week Two")]
        [Category("Monthly Color")]
		public Color MonthlyTwoColor
		{
			get { return monthlyTwoColor; }
			set { monthlyTwoColor = value; }
		}
		
		[Browsable(false)]
		public string MonthlyTwoColorSerialize
		{
			get { return SerializableColor.ToString(monthlyTwoColor); }
			set { monthlyTwoColor = SerializableColor.FromString(value); }
		}
		
    	[Description("For Monthly profiles, the color to be used for week three's TPOs")]
        [Gui.Design.DisplayName("3 - Week Three")]
        [Category("Monthly Color")]
		public Color MonthlyThreeColor
		{
			get { return monthlyThreeColor; }
			set { monthlyThreeColor = value; }
		}
		
		[Browsable(false)]
		public string MonthlyThreeColorSerialize
		{
			get { return SerializableColor.ToString(monthlyThreeColor); }
			set { monthlyThreeColor = SerializableColor.FromString(value); }
		}
		
    	[Description("For Monthly profiles, the color to be used for week four's TPOs")]
        [Gui.Design.DisplayName("4 - Week Four")]
        [Category("Monthly Color")]
		public Color MonthlyFourColor
		{
			get { return monthlyFourColor; }
			set { monthlyFourColor = value; }
		}
		
		[Browsable(false)]
		public string MonthlyFourColorSerialize
		{
			get { return SerializableColor.ToString(monthlyFourColor); }
			set { monthlyFourColor = SerializableColor.FromString(value); }
		}
		
    	[Description("For Monthly profiles, the color to be used for week five's TPOs")]
        [Gui.Design.DisplayName("5 - Week Five")]
        [Category("Monthly Color")]
		public Color MonthlyFiveColor
		{
			get { return monthlyFiveColor; }
			set { monthlyFiveColor = value; }
		}
		
		[Browsable(false)]
		public string MonthlyFiveColorSerialize
		{
			get { return SerializableColor.ToString(monthlyFiveColor); }
			set { monthlyFiveColor = SerializableColor.FromString(value); }
		}		
		
		#endregion

		#region Yearly colors

    	[Description("For Yearly profiles, the color to be used for January's TPOs")]
        [Gui.Design.DisplayName("1 - January")]
        [Category("Yearly Color")]
		public Color YearlyJanColor
		{
			get { return yearlyJanColor; }
			set { yearlyJanColor = value; }
		}
		
		[Browsable(false)]
		public string YearlyJanColorSerialize
		{
			get { return SerializableColor.ToString(yearlyJanColor); }
			set { yearlyJanColor = SerializableColor.FromString(value); }
		}
		
    	[Description("For Yearly profiles, the color to be used for February's TPOs")]
        [Gui.Design.DisplayName("2 - February")]
        [Category("Yearly Color")]
		public Color YearlyFebColor
		{
			get { return yearlyFebColor; }
			set { yearlyFebColor = value; }
		}
		
		[Browsable(false)]
		public string YearlyFebColorSerialize
		{
			get { return SerializableColor.ToString(yearlyFebColor); }
			set { yearlyFebColor = SerializableColor.FromString(value); }
		}
		
    	[Description("For Yearly profiles, the color to be used for March's TPOs")]
        [Gui.Design.DisplayName("3 - March")]
        [Category("Yearly Color")]
		public Color YearlyMarColor
		{
			get { return yearlyMarColor; }
			set { yearlyMarColor = value; }
		}
		
		[Browsable(false)]
		public string YearlyMarColorSerialize
		{
			get { return SerializableColor.ToString(yearlyMarColor); }
			set { yearlyMarColor = SerializableColor.FromString(value); }
		}
		
    	[Description("For Yearly profiles, the color to be used for April's TPOs")]
        [Gui.Design.DisplayName("4 - April")]
        [Category("Yearly Color")]
		public Color YearlyAprColor
		{
			get { return yearlyAprColor; }
			set { yearlyAprColor = value; }
		}
		
		[Browsable(false)]
		public string YearlyAprColorSerialize
		{
			get { return SerializableColor.ToString(yearlyAprColor); }
			set { yearlyAprColor = SerializableColor.FromString(value); }
		}
		
    	[Description("For Yearly profiles, the color to be used for May's TPOs")]
        [Gui.Design.DisplayName("5 - May")]
        [Category("Yearly Color")]
		public Color YearlyMayColor
		{
			get { return yearlyMayColor; }
			set { yearlyMayColor = value; }
		}
		
		[Browsable(false)]
		public string YearlyMayColorSerialize
		{
			get { return SerializableColor.ToString(yearlyMayColor); }
			set { yearlyMayColor = SerializableColor.FromString(value); }
		}
		
    	[Description("For Yearly profiles, the color to be used for June's TPOs")]
        [Gui.Design.DisplayName("6 - June")]
        [Category("Yearly Color")]
		public Color YearlyJunColor
		{
			get { return yearlyJunColor; }
			set { yearlyJunColor = value; }
		}
		
		[Browsable(false)]
		public string YearlyJunColorSerialize
		{
			get { return SerializableColor.ToString(yearlyJunColor); }
			set { yearlyJunColor = SerializableColor.FromString(value); }
		}
		
    	[Description("For Yearly profiles, the color to be used for July's TPOs")]
        [Gui.Design.DisplayName("7 - July")]
        [Category("Yearly Color")]
		public Color YearlyJulColor
		{
			get { return yearlyJulColor; }
			set { yearlyJulColor = value; }
		}
		
		[Browsable(false)]
		public string YearlyJulColorSerialize
		{
			get { return SerializableColor.ToString(yearlyJulColor); }
			set { yearlyJulColor = SerializableColor.FromString(value); }
		}
		
    	[Description("For Yearly profiles, the color to be used for August's TPOs")]
        [Gui.Design.DisplayName("8 - August")]
        [Category("Yearly Color")]
		public Color YearlyAugColor
		{
			get { return yearlyAugColor; }
			set { yearlyAugColor = value; }
		}
		
		[Browsable(false)]
		public string YearlyAugColorSerialize
		{
			get { return SerializableColor.ToString(yearlyAugColor); }
			set { yearlyAugColor = SerializableColor.FromString(value); }
		}
		
    	[Description("For Yearly profiles, the color to be used for September's TPOs")]
        [Gui.Design.DisplayName("9 - September")]
        [Category("Yearly Color")]
		public Color YearlySepColor
		{
			get { return yearlySepColor; }
			set { yearlySepColor = value; }
		}
		
		[Browsable(false)]
		public string YearlySepColorSerialize
		{
			get { return SerializableColor.ToString(yearlySepColor); }
			set { yearlySepColor = SerializableColor.FromString(value); }
		}
		
    	[Description("For Yearly profiles, the color to be used for October's TPOs")]
        [Gui.Design.DisplayName("10 - October")]
        [Category("Yearly Color")]
		public Color YearlyOctColor
		{
			get { return yearlyOctColor; }
			set { yearlyOctColor = value; }
		}
		
		[Browsable(false)]
		public string YearlyOctColorSerialize
		{
			get { return SerializableColor.ToString(yearlyOctColor); }
			set { yearlyOctColor = SerializableColor.FromString(value); }
		}
		
    	[Description("For Yearly profiles, the color to be used for November's TPOs")]
        [Gui.Design.DisplayName("11 - November")]
        [Category("Yearly Color")]
		public Color YearlyNovColor
		{
			get { return yearlyNovColor; }
			set { yearlyNovColor = value; }
		}
		
		[Browsable(false)]
		public string YearlyNovColorSerialize
		{
			get { return SerializableColor.ToString(yearlyNovColor); }
			set { yearlyNovColor = SerializableColor.FromString(value); }
		}
		
    	[Description("For Yearly profiles, the color to be used for December's TPOs")]
        [Gui.Design.DisplayName("12 - December")]
        [Category("Yearly Color")]
		public Color YearlyDecColor
		{
			get { return yearlyDecColor; }
			set { yearlyDecColor = value; }
		}
		
		[Browsable(false)]
		public string YearlyDecColorSerialize
		{
			get { return SerializableColor.ToString(yearlyDecColor); }
			set { yearlyDecColor = SerializableColor.FromString(value); }
		}

		#endregion

		#endregion
		
    	#endregion
    	#region License stuff
    	#region Base license properties
    	
    	[Gui.Design.DisplayName("License Summary")]
        [Description("Summary of your current license information.")]
        [XmlIgnore]
        [Category("Acme Market Analytics")]
		public string Summary
		{
			// Read-only and XmlIgnore, so it shows in the grid without being saved with the
			// settings.
			get { return L2Cache.Summary; }
		}
		
        [XmlIgnore]
        [Description("The version of this indicator or study.")]
        [Category("Acme Market Analytics")]
		public string Version
		{
			// Read-only, derived from this object's runtime type.
			get { return AcmeVersion.ForType(GetType()); }
		}
		
		#endregion
		#endregion

    	#region Methods
    	/// <summary>
    	/// Called when the indicator is being setup and configured by Ninjatrader.
    	/// </summary>
		protected override void Initialize()
		{
			// The period is tested as text; a period without Week, Month or Year adds no minute
			// series and leaves the chart invalid.
			string period = BarsPeriod.ToString();
	    	if (period.Contains("Week") || period.Contains("Month") || period.Contains("Year"))
			{ 
	    		// Secondary series with BarsInProgress 1, whose bar length equals the TPO period,
	    		// so each of its bars is one TPO column.
	    		Add(Instrument.FullName, PeriodType.Minute, periodTPOs);
	    		isValidChart = true;
			}

			// Overlay draws on the price panel, and CalculateOnBarClose makes each minute bar
			// arrive once, when it closes.
			Overlay = true;
			ChartOnly = true;
			CalculateOnBarClose = true;
			BarsRequired = 0;
		}
		
    	/// <summary>
    	/// Called when Ninjatrader starts running the indicator.
    	/// </summary>
	    protected override void OnStartUp()
	    {
	    	// A zero refID afterwards disables OnBarUpdate and Plot for this instance.
	    	L2Cache.Try(this, AcmeTier.Bronze, ref refID);
	    		
	    	// cache these
	    	tickDecimals = AcmeUtils.DecimalsForTickSize(TickSize);
	    	
	    	Session session = BarsArray[0].Session;
	    	Session instrumentSession = Instrument.MasterInstrument.Session;

	    	session.InSession(Time[0], Bars.Period, true, Bars.BarsType);
	        instrumentSession.InSession(Time[0], Bars.Period, true, Bars.BarsType);
	    	
    		// Logs and zeroes refID so that neither OnBarUpdate nor Plot runs; the drawing objects
    		// are never created, which OnTermination's null checks allow for.
    		if (!isValidChart)
    		{
    			Log("Acme TPO Evolution profiles can only be viewed on Week, Month or Year bars", LogLevel.Alert);
    			refID = 0;
    			return;
    		}
    		
			// Same text tests as in Initialize, now choosing the term; the fallback branch
			// disables the indicator as above.
			string period = BarsPeriod.ToString();
			if (period.Contains("Week"))
			{
				profileTerm = ProfileTerm.Weekly;
			}
			else if (period.Contains("Month"))
			{
				profileTerm = ProfileTerm.Monthly;
			}
			else if (period.Contains("Year"))
			{
				profileTerm = ProfileTerm.Yearly;
			}
			else
			{
    			isValidChart = false;
    			refID = 0;
    			return;
			}
			
			// Set again here as well as in Initialize.
			CalculateOnBarClose = true;
			
			// Only the template name is compared; any other template shows a fixed centered
			// message.
			if (enableTemplateWarning && Bars.Session.TemplateName != "Default 24/7")
			{
				DrawTextFixed("TPOEvoTemplateWarning","Please switch this chart's session template to 'Default 24/7.'",TextPosition.Center);
			}
			
			// Created only on a valid chart; Plot's check on current keeps it from running before
			// a profile exists.
			profiles = new List<ATPOProfile>(256);
			
			// Must follow the term choice above, because CreateLegend reads profileTerm.
			CreateLegend();
			
			#region Setup draw tools

			// Center is used for the current price marker, Near for the summary, date range and
			// legend, and Far for level labels.
			centerFormat = new StringFormat();
			centerFormat.Alignment = StringAlignment.Center;
			centerFormat.LineAlignment = StringAlignment.Center;
			centerFormat.Trimming = StringTrimming.EllipsisCharacter;
			centerFormat.FormatFlags = StringFormatFlags.FitBlackBox | StringFormatFlags.NoWrap;

			leftFormat = new StringFormat();
			leftFormat.Alignment = StringAlignment.Near;
			leftFormat.LineAlignment = StringAlignment.Center;
			leftFormat.Trimming = StringTrimming.EllipsisCharacter;
			leftFormat.FormatFlags = StringFormatFlags.FitBlackBox | StringFormatFlags.NoWrap;

			rightFormat = new StringFormat();
			rightFormat.Alignment = StringAlignment.Far;
			rightFormat.LineAlignment = StringAlignment.Center;
			rightFormat.Trimming = StringTrimming.EllipsisCharacter;
			rightFormat.FormatFlags = StringFormatFlags.FitBlackBox | StringFormatFlags.NoWrap;

			// Colors start empty because Plot assigns them just before each use.
			tpoBrush = new SolidBrush(Color.Empty);
			tpoPen = new Pen(Color.Empty, 1f);
			
			// Pixel units make the font size setting a pixel height, independent of the display's
			// DPI.
			labelFont = new Font("Segoe UI Symbol", labelFontSize, FontStyle.Regular, GraphicsUnit.Pixel);
			levelBrush = new SolidBrush(Color.Empty);
			// Thickness and dash style are fixed here, so changing them needs a restart; only the
			// color changes per draw.
			levelPen = new Pen(Color.Empty, levelThickness);
			levelPen.DashStyle = levelStyle;
			
			summaryFont = new Font("Segoe UI Symbol", summaryFontSize, FontStyle.Regular, GraphicsUnit.Pixel);
			summaryBrush = new SolidBrush(summaryColor);

			#endregion
	    }
    	
    	/// <summary>
    	/// Called when Ninjatrader is finished using the indicator.
    	/// </summary>
    	protected override void OnTermination()
    	{
    		// Each object is null-checked because OnStartUp returns before creating them on an
    		// invalid chart.
    		if (tpoBrush != null)
    			tpoBrush.Dispose();
    		if (tpoPen != null)
    			tpoPen.Dispose();
    		if (labelFont != null)
    			labelFont.Dispose();
    		if (levelBrush != null)
    			levelBrush.Dispose();
    		if (levelPen != null)
    			levelPen.Dispose();
    		if (summaryFont != null)
    			summaryFont.Dispose();
    		if (summaryBrush != null)
    			summaryBrush.Dispose();
    		if (centerFormat != null)
    			centerFormat.Dispose();
    		if (leftFormat != null)
    			leftFormat.Dispose();
    		if (rightFormat != null)
    			rightFormat.Dispose();
    	}

    	/// <summary>
    	/// Called when NT has a price/time update for the instrument
    	/// being executed or any of its auxiliary instruments (such as a 
    	/// bid/ask minute data stream if you're running the indicator
    	/// against the "Last" price).
    	/// </summary>
		protected override void OnBarUpdate()
		{
			// Disabled or invalid instances ignore all bar updates.
			if (refID == 0 || !isValidChart)
				return;
			
			// Primary bars only supply the anchor index read below; all profile work happens on
			// the minute series.
			if (BarsInProgress == 0)
			{
				// initial bar load, skip to long term time frame updates
				return;
			}
	    	
			if (BarsInProgress == 1)
			{			
				// Index of the week, month or year bar the minute bar falls in; a change marks the
				// start of a new profile.
				int anchorBar = CurrentBars[0];
				// the first tick of the tpo period, create a profile
				if (FirstTickOfBar)
				{
					// Opens a profile on the first minute bar of each new primary bar; later
					// minute bars of the same primary bar reuse current.
					if (current == null || current.AnchorBar != anchorBar)
					{
						// Start and end are both this bar's time, so the new profile's
						// SessionLength is zero. CurrentBars[1] becomes the PeriodAnchor that
						// makes later period indexes 0-based.
						CreateProfile(anchorBar, CurrentBars[1], Time[0], Time[0], Open[0], tickDecimals, true);
					}
				}
				
				// we always want to add a print regardless
				AddPrint(Time[0], Low[0], High[0], Close[0], CurrentBars[1]);
				
				// Only in real time, the label shows this bar's time plus one TPO period.
				if (showNextUpdate && !Historical && anchorBar >= 0)
				{
					DrawTextFixed("NextUpdateAcmeTPOLongTerm", "Next Update: " + Time[0].AddMinutes(periodTPOs).ToShortTimeString(), nextUpdatePosition);
				}
			}
		}
		
		/// <summary>
		/// Adds a minute price to the current profile, updating
		/// high, low, mid and POC metrics.
		/// </summary>
		/// <param name="ts">Timestamp of the minute bar.</param>
		/// <param name="low">Low price of the minute bar.</param>
		/// <param name="high">High price of the minute bar.</param>
		/// <param name="last">Last, close or tick price.</param>
		/// <param name="period">The minute bar series period for creation of the TPO.</param>
		private void AddPrint(DateTime ts, double low, double high, double last, int period)
		{
			// Guards against prints arriving before any profile exists.
			if (current == null)
				return; // user's looking left of where we can draw
				
			// Stored for Plot's current price marker.
			lastPrice = last;
			
			// add the bar to the profile (each tick's tpo's are the todal for the bar)
			for (double price = low; price <= high; price = Math.Round(price + TickSize, tickDecimals))
			{
				// Called once per tick from low to high; for a bar from 100 to 100.75 with tick
				// 0.25 that is four calls, each adding at most one TPO at its level.
				current.AddPrint(ts, price, period);
			}
			
			// POC needs High, Low, Mid and PeriodMax from the prints above, and the value area
			// grows from the POC, so this order is required.
			current.SetPOC();
			// Time and Close here refer to the minute series, because this runs while
			// BarsInProgress is 1.
			current.EndTime = Time[0];
			current.Last = Close[0];
			// The value area is recomputed from scratch after each bar, and only when it is shown.
			if (showValueArea)
				current.SetValueArea();
		}
		
		/// <summary>
		/// Creates a new profile.
		/// </summary>
		/// <param name="ab">Anchor bar.</param>
		/// <param name="pa">Period anchor.</param>
		/// <param name="st">Start time.</param>
		/// <param name="et">End time.</param>
		/// <param name="open">Opening price.</param>
		/// <param name="td">Tick decimals.</param>
		/// <param name="isRTH">Regular trading hours, true or false.</param>
		private void CreateProfile(int ab, int pa, DateTime st, DateTime et, 
		                           double open, int td, bool isRTH)
		{
			// create the profile
			ATPOProfile profile = new ATPOProfile(Instrument.MasterInstrument, et - st, 
						     	       0, 
						                ab, 
						                pa, 
						                st, 
						                et,
						                td);
			// The opening price marks the O level in Plot.
			profile.Open = open;
			// True only for the first profile built, because current is still null at that point.
			profile.IsFirstOnChart = current == null;
			profile.IsRTH = isRTH;
			
			// Copies the previous profile's range into the ETH fields only when it was non-RTH and
			// the new one is RTH.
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
		
		/// <summary>
		/// Creates the color legend.
		/// </summary>
		private void CreateLegend()
		{
			// Rebuilt from scratch, and the insertion order sets the legend's row order in Plot.
			legend = new Dictionary<string, Color>();
			if (profileTerm == ProfileTerm.Weekly)
			{
				legend.Add(DayOfWeek.Sunday.ToString(),weeklySundayColor);
				legend.Add(DayOfWeek.Monday.ToString(),weeklyMondayColor);
				legend.Add(DayOfWeek.Tuesday.ToString(),weeklyTuesdayColor);
				legend.Add(DayOfWeek.Wednesday.ToString(),weeklyWednesdayColor);
				legend.Add(DayOfWeek.Thursday.ToString(),weeklyThursdayColor);
				legend.Add(DayOfWeek.Friday.ToString(),weeklyFridayColor);
				legend.Add(DayOfWeek.Saturday.ToString(),weeklySaturdayColor);
			}
			else if (profileTerm == ProfileTerm.Monthly)
			{
				legend.Add("Week 1", monthlyOneColor);
				legend.Add("Week 2", monthlyTwoColor);
				legend.Add("Week 3", monthlyThreeColor);
				legend.Add("Week 4", monthlyFourColor);
				legend.Add("Week 5", monthlyFiveColor);
			}
			else if (profileTerm == ProfileTerm.Yearly)
			{
				legend.Add("January", yearlyJanColor);
				legend.Add("February", yearlyFebColor);
				legend.Add("March", yearlyMarColor);
				legend.Add("April", yearlyAprColor);
				legend.Add("May", yearlyMayColor);
				legend.Add("June", yearlyJunColor);
				legend.Add("July", yearlyJulColor);
				legend.Add("August", yearlyAugColor);
				legend.Add("September", yearlySepColor);
				legend.Add("October", yearlyOctColor);
				legend.Add("November", yearlyNovColor);
				legend.Add("December", yearlyDecColor);
			}
		}
		
    	#region Drawing

		/// <summary>
		/// Plots the profiles on the chart. Only draws the profiles
		/// that are currently visible on the display.
		/// </summary>
		/// <param name="graphics">Graphics object.</param>
		/// <param name="bounds">Bounds of the chart.</param>
		/// <param name="min">Minimum visible paint value.</param>
		/// <param name="max">Maximum visible paint value.</param>
		public override void Plot(Graphics graphics, Rectangle bounds, double min, double max)
		{
			// Nothing is painted while disabled or before the first profile exists.
			if (refID == 0 || current == null)
				return;
				
			// Smoothing and text hints are saved here and restored in finally, so the chart's own
			// painting is unaffected even if drawing throws.
			SmoothingMode savedSmoothingMode = graphics.SmoothingMode;
			graphics.SmoothingMode = SmoothingMode.AntiAlias;
			
			TextRenderingHint savedHint = graphics.TextRenderingHint;
			graphics.TextRenderingHint = TextRenderingHint.ClearTypeGridFit;
			
			try
			{
				List<TPO>    prices;
				ATPOProfile  profile = null;

				// Every stored profile is visited, but those outside the visible x range are
				// skipped after GetProfileX.
				for (int n = 0; n < profiles.Count; n++)
				{
					profile = profiles[n];

					// Filled lazily during painting, once the profile's end time is known.
					if (profile.PeriodCount == 0)
						SetPeriodCount(profile);

    				float startX = 0f, endX = 0f;
    				// startX and endX stay 0 when GetProfileX hits its caught exception.
    				GetProfileX(profile, ref startX, ref endX);

					// out of view, skip ahead
					if (endX < 0 || startX > bounds.Right)
						continue;
						
					// Counts every TPO drawn for the profile, which equals its total TPOs, for the
					// summary's third line.
					int count = 0; // for computing the summary data
					
					// Remain 0 unless the current profile has a row at lastPrice; the marker below
					// is skipped while either is 0.
					float lastPriceY = 0, lastPriceX = 0;
					
					// find the max, use bars from left up to "current" bar that's the width we want here
					float width = Math.Max((int)((float)desiredWidth / profile.PeriodMax), 1);

					// Each TPO cell is the desired width divided by PeriodMax, truncated but at
					// least 1 pixel; for example, 150 / 40 gives 3 and 150 / 200 gives 1. Rows are
					// drawn in dictionary key order, each at its own price's y, so their order on
					// screen depends only on price.
					foreach (double price in profile.Levels.Keys)
					{
						// A row spans half a tick above and below its price, so adjacent rows meet
						// without gaps.
						float topY = ChartControl.GetYByValue(this, price + TickSize / 2);
						// Screen y grows downward, so the lower price gives the larger y; the
						// height is truncated to whole pixels and is at least 1.
						float rowHeight = (int)Math.Max(1, ChartControl.GetYByValue(this, price - TickSize / 2) - topY);
						float priceY = ChartControl.GetYByValue(this, price);

						int idx = 0;
						prices = profile.Levels[price];
						foreach (TPO print in prices)
						{

							Color c = Color.Empty;
							// The whole POC row uses the POC color, whatever day or month its TPOs
							// came from.
							if (price == profile.POC) // poc color
							{
								c = pocColor;
							}
							else
							{		
								// set the color, check value area
								if (print.ProfileColor != Color.Empty)
								{
									// Uses the color cached on an earlier paint.
									c = print.ProfileColor;
								}
								else
								{
									// First paint of this TPO: looks up the term color and caches
									// it. Colors changed later apply only to TPOs not yet cached.
									c = GetTPOColor(print);
									print.ProfileColor = c;
								}
							}
							
							// TPOs fill the row left to right in arrival order, one cell each,
							// starting at the profile's left edge.
							float x = startX + idx*width;
							
							tpoBrush.Color = c;
							graphics.FillRectangle(tpoBrush, x, topY, width, rowHeight);
							
							idx++;
							++count;
						}
						
						// Level markers are drawn per row, so a level appears only if its price is
						// an exact key in this profile.
						if (showProfileLevels)
						{
							// dx ends the line at the right edge of the row; dxh ends it one cell
							// earlier and is used for L, Mid and PP.
							float dx = prices.Count * width;
							// For a row with a single TPO, dxh is 0, so the line starts and ends
							// at startX.
							float dxh = (prices.Count-1) * width;
							if (price == profile.Open)
								DrawProfileLevel(graphics, price, hmlColor, "O", startX, startX+dx, endX, profile == current, ShowLevelLines);
							
							// The close is marked only on finished profiles; the current profile
							// shows the price marker instead.
							if (profile != current && price == profile.Last)
								DrawProfileLevel(graphics, price, hmlColor, "C", startX, startX+dx, endX, profile == current, ShowLevelLines);
							
							if (price == profile.High)
								DrawProfileLevel(graphics, price, hmlColor, "H", startX, startX+dx, endX, profile == current, ShowLevelLines);

							if (price == profile.Low)
								DrawProfileLevel(graphics, price, hmlColor, "L", startX, startX+dxh, endX, profile == current, ShowLevelLines);

							if (price == profile.Mid)
								DrawProfileLevel(graphics, price, hmlColor, "Mid", startX, startX+dxh, endX, profile == current, ShowLevelLines);
								
							if (price == profile.POC)
								DrawProfileLevel(graphics, price, pocColor, "POC", startX, startX+dx, endX, profile == current, ShowLevelLines);
								
							if (price == profile.VAHigh && showValueArea)
								DrawProfileLevel(graphics, price, vaColor, "VAH", startX, startX+dx, endX, profile == current, ShowLevelLines);

							if (price == profile.VALow && showValueArea)
								DrawProfileLevel(graphics, price, vaColor, "VAL", startX, startX+dx, endX, profile == current, ShowLevelLines);

							if (price == profile.Pivot && showPivot)
								DrawProfileLevel(graphics, price, ppColor, "PP", startX, startX+dxh, endX, profile == current, ShowLevelLines);
						}
						
						// Records where the current price row ends so the marker is drawn just
						// right of its last cell.
						if (profile == current && price == lastPrice)
						{
							lastPriceY = priceY;
							lastPriceX = startX + idx*width;
						}
					}
					
					// current price marker
					if (lastPriceY != 0 && lastPriceX != 0)
					{
						// The marker is drawn one glyph width past the row end, centered on the
						// price's y.
						SizeF tsz = graphics.MeasureString("◀", labelFont);
						graphics.DrawString("◀", labelFont, summaryBrush, lastPriceX + tsz.Width, lastPriceY, centerFormat);
					}
					
					// summary
					if (showSummary)
					{
						// Cached averages are reused for finished profiles; the current profile is
						// recalculated on every paint because its own values still change.
						ProfileAverages avg = profile.Averages;
						if (avg == null || profile == current)
						{
							avg = CalculateAverages(profiles, n, periodAverages);
							profile.Averages = avg;
						}
						// Three lines of this profile against the average of earlier ones: range
						// in points, POC width and total TPOs, each with a percentage. For
						// example, a range of 12 against an average of 10 shows 120%.
						string summary = string.Format("↕ {0:##0.00##} v  {1:##0.00##}pts ({6:###}%)\n" + 
						                               "PoC {2} v {3:F}tpos ({7:###}%)\n" + 
						                               "∑ {4} v {5:F}tpos ({8:###}%)",
						                               profile.High - profile.Low,
						                               avg.BarRange,
						                               profile.POCWidth,
						                               avg.POCWidth,
						                               count,
						                               avg.TotalTPOs,
						                               ((profile.High - profile.Low) / avg.BarRange * 100),
						                               (profile.POCWidth / avg.POCWidth * 100),
						                               (count / avg.TotalTPOs * 100));
						// Drawn 30 pixels below the profile's low, left-aligned at its left edge.
						graphics.DrawString(summary,
						                    summaryFont,
						                    summaryBrush,
						                    startX,
						                    ChartControl.GetYByValue(this, profile.Low) + 30,
						                    leftFormat);
					}
					
					// Start and end dates drawn 30 pixels above the profile's high.
					if (showDateRange)
					{
						graphics.DrawString(GetLongTermLabel(profile),
						                    summaryFont,
						                    summaryBrush,
						                    startX,
						                    ChartControl.GetYByValue(this, profile.High) - 30,
						                    leftFormat);
					}
					
					// The legend is sized from the widest of the title and each marker-plus-label
					// pair, with two spaces of padding on each side.
					string MARKER = "  ■  ";
					SizeF  mSize  = graphics.MeasureString(MARKER, labelFont);
					float  legendWidth = graphics.MeasureString("  TPO Evolution  ", labelFont).Width;
					
					// Widens the box when a padded label plus marker is wider than the title.
					foreach (string label in legend.Keys)
					{
						float width2 = mSize.Width + graphics.MeasureString("  " + label + "  ", labelFont).Width;
						if (width2 > legendWidth)
							legendWidth = width2;
					}
					
					// None skips the box; the other four values choose a chart corner.
					if (legendStyle != ATEvoLegendStyle.None)
					{
						// Each row is 1.15 times the marker height, and the box holds the title,
						// every label and half a spare row; for example, 7 weekly labels give 8.5
						// rows.
						float height = mSize.Height * 1.15f;
						float swidth = legendWidth;
						float sheight = height * (legend.Count + 1) + (height / 2);
						
						Rectangle rect = Rectangle.Empty;
						
						// Left corners sit 6 pixels from the left edge and right corners 6 pixels
						// from the right edge; the top corners sit 16 pixels below the top,
						// bottom-left sits 16 pixels above the bottom and bottom-right 6 pixels.
						if (legendStyle == ATEvoLegendStyle.BottomLeft)
						{
							rect = new Rectangle(bounds.Left + 6, bounds.Bottom - ((int)sheight + 16), (int)swidth, (int)sheight);
						}
						else if (legendStyle == ATEvoLegendStyle.TopLeft)
						{
							rect = new Rectangle(bounds.Left + 6, bounds.Top + 16, (int)swidth, (int)sheight);
						}
						else if (legendStyle == ATEvoLegendStyle.TopRight)
						{
							rect = new Rectangle(bounds.Right - ((int)swidth + 6), bounds.Top + 16, (int)swidth, (int)sheight);
						}
						else if (legendStyle == ATEvoLegendStyle.BottomRight)
						{
							rect = new Rectangle(bounds.Right - ((int)swidth + 6), bounds.Bottom - ((int)sheight + 6), (int)swidth, (int)sheight);
						}
						
						// The background is filled with the chart's own back color so the legend
						// hides the bars behind it.
						levelBrush.Color = ChartControl.BackColor;
						graphics.FillRectangle(levelBrush, rect);
						// Text is vertically centered, so starting three quarters of a row down
						// centers the title in the first row.
						float voffset = rect.Top + (height * 0.75f);
						graphics.DrawString("  TPO Evolution", summaryFont, summaryBrush, rect.Left, voffset, leftFormat);
						voffset += height;
						foreach (string label in legend.Keys)
						{
							levelBrush.Color = legend[label];
							graphics.DrawString(MARKER, labelFont, levelBrush, rect.Left, voffset, leftFormat);
							graphics.DrawString(label + "  ", labelFont, summaryBrush, rect.Left + mSize.Width, voffset, leftFormat);
							voffset += height;
						}
						
						// Outlined with the level pen in the axis color, so the level line
						// thickness and dash also apply to the legend border.
						levelPen.Color = ChartControl.AxisColor;
						graphics.DrawRectangle(levelPen, rect);
					}
				}
			}
			catch (Exception ex)
			{
				// Painting errors are logged as warnings rather than thrown, and finally still
				// restores the graphics state.
				Log(ex.Message, LogLevel.Warning);
			}
			finally
			{
				graphics.SmoothingMode = savedSmoothingMode;
				graphics.TextRenderingHint = savedHint;
				// The base plot is called after the graphics settings are restored, on both normal
				// and error paths.
				base.Plot(graphics, bounds, min, max);
			}
		}
		
		/// <summary>
		/// Builds the date range label for display.
		/// </summary>
		/// <param name="profile">Profile to build the label for.</param>
		private string GetLongTermLabel(ATPOProfile profile)
		{
			// Short date format of the current culture, from start to the end time of the last
			// minute bar added.
			return profile.StartTime.ToString("d") + " - " + profile.EndTime.ToString("d");
		}
		
		/// <summary>
		/// Sets the period of the profile.
		/// </summary>
		/// <param name="profile">Profile of which to set the period.</param>
		private void SetPeriodCount(ATPOProfile profile)
		{
			// Runs at most once per profile, unless the result is 0.
			if (profile.PeriodCount != 0)
				return;
			
			// Whole days spanned plus one; for example, start Monday and end Wednesday gives 3
			// days. With a 1440-minute session and 30-minute TPOs this gives 1440 × 3 / 30 = 144.
			int days = (int)(profile.EndTime - profile.StartTime).TotalDays + 1;
			profile.PeriodCount = (int)((profile.SessionLength.TotalMinutes * days) / periodTPOs);
		}
		
		/// <summary>
		/// Gets the (x) start and end coordinates for the given
		/// profile.
		/// </summary>
		/// <param name="profile">Profile to set the coordinates for.</param>
		/// <param name="startX">Start coordinate.</param>
		/// <param name="endX">End coordinate.</param>
		private void GetProfileX(ATPOProfile profile, ref float startX, ref float endX)
		{
			// A null profile leaves the caller's coordinates unchanged.
			if (profile == null)
				return;
			try
			{
				// Profiles start one bar width to the right of their anchor bar, and endX is one
				// bar width further.
				startX = ChartControl.GetXByBarIdx(BarsArray[0], profile.AnchorBar) + ChartControl.BarSpace;
				endX = startX + ChartControl.BarSpace;
			}
			catch(ArgumentException)
			{
				// draws fine, errors out on next redraw
			}
		}
		
		/// <summary>
		/// Uses GDI+ to draw the profile level markers.
		/// </summary>
		/// <param name="g">Graphics object to use.</param>
		/// <param name="price">Price level.</param>
		/// <param name="color">Color to use.</param>
		/// <param name="label">Text label to use.</param>
		/// <param name="lx">Left x coordinate.</param>
		/// <param name="sx">Start x coordinate.</param>
		/// <param name="ex">End x coordinate.</param>
		/// <param name="isCurrent">Whether this is the current profile or not, used to determine if the price for the level should be shown.</param>
		private void DrawProfileLevel(Graphics g, double price, Color color, string label,
		                              float lx, float sx, float ex, bool isCurrent)
		{
			// Convenience overload that always draws the line.
			DrawProfileLevel(g, price, color, label, lx, sx, ex, isCurrent, true);
		}
		
		/// <summary>
		/// Uses GDI+ to draw the profile level markers.
		/// </summary>
		/// <param name="g">Graphics object to use.</param>
		/// <param name="price">Price level.</param>
		/// <param name="color">Color to use.</param>
		/// <param name="label">Text label to use.</param>
		/// <param name="lx">Left x coordinate.</param>
		/// <param name="sx">Start x coordinate.</param>
		/// <param name="ex">End x coordinate.</param>
		/// <param name="isCurrent">Whether this is the current profile or not, used to determine if the price for the level should be shown.</param>
		/// <param name="withLine">Whether or not to render the line or just the label.</param>
		private void DrawProfileLevel(Graphics g, double price, Color color, string label,
		                              float lx, float sx, float ex, bool isCurrent, bool withLine)
		{
			// All level parts share this price's y, so labels line up with the row center.
			float y = ChartControl.GetYByValue(this, price);
			
			if (withLine)
			{
				// Only the line takes the opacity setting; the label below uses the full color.
				levelPen.Color = AcmeColor.Create(levelOpacity, color);
				g.DrawLine(levelPen, sx, y, ex, y);
			}
			
			levelBrush.Color = color;
			string txt = string.Empty;
			// All shows the price on every label, CurrentOnly only on the current profile's
			// labels, and any other value shows the tag alone.
			if (levelPriceStyle == ATEvoLevelPriceStyle.All ||
			    (levelPriceStyle == ATEvoLevelPriceStyle.CurrentOnly && isCurrent))
			{
				txt = Instrument.MasterInstrument.FormatPrice(price);
			}
			// Right-aligned at lx, the profile's left edge, so labels sit to the left of the
			// profile and the arrow points at it.
			g.DrawString(txt + " " + label + " ▶",
			          labelFont,
			          levelBrush,
			          lx,
			          y,
			          rightFormat);
		}
		
		/// <summary>
		/// Gets the TPO color for the given print.
		/// </summary>
		/// <param name="tpo"></param>
		/// <returns></returns>
		private Color GetTPOColor(TPO tpo)
		{
			
			// Weekly colors follow the weekday of each TPO's timestamp.
			if (profileTerm == ProfileTerm.Weekly)
			{
				if (tpo.TimeStamp.DayOfWeek == DayOfWeek.Sunday)
					return weeklySundayColor;
				if (tpo.TimeStamp.DayOfWeek == DayOfWeek.Monday)
					return weeklyMondayColor;
				if (tpo.TimeStamp.DayOfWeek == DayOfWeek.Tuesday)
					return weeklyTuesdayColor;
				if (tpo.TimeStamp.DayOfWeek == DayOfWeek.Wednesday)
					return weeklyWednesdayColor;
				if (tpo.TimeStamp.DayOfWeek == DayOfWeek.Thursday)
					return weeklyThursdayColor;
				if (tpo.TimeStamp.DayOfWeek == DayOfWeek.Friday)
					return weeklyFridayColor;
				if (tpo.TimeStamp.DayOfWeek == DayOfWeek.Saturday)
					return weeklySaturdayColor;
				
			}
			else if (profileTerm == ProfileTerm.Monthly)
			{
				// Days fall into 7-day buckets; for example, day 15 gives week three, and days 29
				// to 31 give week five.
				int day = tpo.TimeStamp.Day;
				if (day > 0 && day <= 7)
					return monthlyOneColor;
				if (day > 7 && day <= 14)
					return monthlyTwoColor;
				if (day > 14 && day <= 21)
					return monthlyThreeColor;
				if (day > 21 && day <= 28)
					return monthlyFourColor;
				if (day > 28)
					return monthlyFiveColor;
			}
			else if (profileTerm == ProfileTerm.Yearly)
			{
				// Yearly colors follow the calendar month, so each month of the profile shows as
				// its own color band.
				int month = tpo.TimeStamp.Month;
				if (month == 1)
					return yearlyJanColor;
				if (month == 2)
					return yearlyFebColor;
				if (month == 3)
					return yearlyMarColor;
				if (month == 4)
					return yearlyAprColor;
				if (month == 5)
					return yearlyMayColor;
				if (month == 6)
					return yearlyJunColor;
				if (month == 7)
					return yearlyJulColor;
				if (month == 8)
					return yearlyAugColor;
				if (month == 9)
					return yearlySepColor;
				if (month == 10)
					return yearlyOctColor;
				if (month == 11)
					return yearlyNovColor;
				if (month == 12)
					return yearlyDecColor;
			}

			// Reached only when no term branch returns, for example an unmatched weekday or month.
			return ChartControl.AxisColor;
		}
    	
    	#endregion
		
		/// <summary>
		/// Calculates the moving average of the given profile list at the given index,
		/// for the given number of periods. In other words, this calculates the average
		/// of X number of profiles before the current profile.
		/// </summary>
		/// <param name="profiles">ATPO profile list.</param>
		/// <param name="index">Index of the current profile in the list.</param>
		/// <param name="period">The period of historical profiles from which to calculate the average.</param>
		private ProfileAverages CalculateAverages(IList<ATPOProfile> profiles, int index, int period)
		{
			// Profiles 0 and 1 both use the first profile's own values, so their summary compares
			// profile 0 with itself.
			if (index < 2)
			{
				return new ProfileAverages(profiles[0].High - profiles[0].Low, profiles[0].POCWidth, profiles[0].TotalTPOs);
			}
			
			double pocWidth = 0,
				  barRange = 0;
				  
			double tpos = 0;
			
			ATPOProfile profile = null;
			
			double count = 0;
			
			// Walks backward from the profile just before index, so the profile being summarized
			// is never part of its own average.
			for (int i = index;
			     i-- > 0;)
			{
				// Stops after period profiles; for example, index 5 with period 21 averages
				// profiles 4 down to 0, a count of 5.
				if (count >= period)
				{
					break;
				}
				
				profile = profiles[i];
				// A profile that never received a print is left out of the range sum but still
				// counts toward the divisor and the other two averages.
				if (profile.High != double.MinValue && profile.Low != double.MaxValue)
					barRange += (profile.High - profile.Low);
				pocWidth += profile.POCWidth;
				tpos += profile.TotalTPOs;
				count++;
			}
				
			// count is a double, so the divisions keep fractions; for example, POC widths 12, 9
			// and 10 average 10.33.
			return new ProfileAverages((barRange/count), (pocWidth/count), (tpos/count));
		}

		#endregion
    }
}
