#region Using declarations
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Globalization;
using System.IO;
using NinjaTrader.Cbi;
using NinjaTrader.Data;
using NinjaTrader.Gui.Chart;
using NinjaTrader.Gui.Tools;
#endregion

// This namespace holds all indicators and is required. Do not change it.
namespace NinjaTrader.Indicator
{
	/// <summary>
	/// Shared base of the session TPO studies: the settings they have in common, the licence
	/// check, the profile classes and the drawing helpers.
	/// </summary>
	public abstract class AcmeTPOBase : Indicator
	{
		#region Types

		/// <summary>
		/// Split gives ETH and RTH their own profiles, Combined one profile per chart session.
		/// </summary>
		public enum SessionMode
		{
			Split,
			Combined
		}

		/// <summary>
		/// Intraday profiles follow the sessions. The long-term terms are parsed from the bar
		/// period's text, so their names must match it.
		/// </summary>
		public enum ProfileTerm
		{
			Intraday,
			Weekly,
			Monthly,
			Yearly
		}

		/// <summary>
		/// A TPO for the profile.
		/// </summary>
		public sealed class TPO
		{
			internal int Period;
			internal int Anchor;
			internal bool FirstInPeriod;
			internal Color ProfileColor = Color.Empty;
			internal Color ValueAreaColor = Color.Empty;

			internal TPO(int period, int anchor, bool firstInPeriod)
			{
				Period = period;
				Anchor = anchor;
				FirstInPeriod = firstInPeriod;
			}
		}

		/// <summary>
		/// The developing POC and value area of a profile as of one bar.
		/// </summary>
		public sealed class ATPOVC
		{
			internal double POC;
			internal double High;
			internal double Low;
			internal int AnchorBar;
		}

		/// <summary>
		/// An individual session profile. Levels are keyed by LevelForPrice, that is the price in
		/// ticks divided by the ticks per level.
		/// </summary>
		public sealed class ATPOProfile
		{
			#region Variables

			internal SortedDictionary<int, List<TPO>> Levels = new SortedDictionary<int, List<TPO>>();
			/// <summary>
			/// The developing value area by bar, in bar order.
			/// </summary>
			internal SortedDictionary<int, ATPOVC> Checkpoints = new SortedDictionary<int, ATPOVC>();

			internal int AnchorBar;
			internal int EndBar;
			internal DateTime StartTime;
			/// <summary>
			/// The session end, or the timestamp of the last print where that is later.
			/// </summary>
			internal DateTime EndTime;
			internal TimeSpan SessionLength;
			/// <summary>
			/// The first period's index, which incoming periods are counted from.
			/// </summary>
			internal int PeriodAnchor;
			internal int PeriodCount;
			internal int PeriodMax;
			internal int Period;

			internal double Open;
			internal double High = double.MinValue;
			internal double Low = double.MaxValue;
			internal double Mid;
			internal double Last;
			internal double POC;
			internal double VAHigh = double.MinValue;
			internal double VALow = double.MaxValue;
			/// <summary>
			/// The share of all TPOs the value area holds, as a fraction.
			/// </summary>
			internal double ValueAreaWidth = 0.7;
			internal bool IsVASet;

			internal double IBHigh = double.MinValue;
			internal double IBLow = double.MaxValue;
			internal double IBHighEx1, IBHighEx2, IBHighEx3, IBHighEx4;
			internal double IBLowEx1, IBLowEx2, IBLowEx3, IBLowEx4;
			internal bool IsIBInitialized;
			internal bool IsIBSet;

			internal double PP, R1, R2, R3, S1, S2, S3;
			internal bool ArePivotsSet;

			internal double ETHHigh = double.MinValue;
			internal double ETHLow = double.MaxValue;
			internal bool IsRTH;
			internal bool IsFirstOnChart;
			internal bool IsPOCNaked;

			internal int TotalTPOs;
			internal int UpTPOs;
			internal int POCTPOs;
			internal int DownTPOs;
			internal int HistoricalRotationFactor;
			internal int RealtimeRotationFactor;

			private MasterInstrument instrument;
			private int tickDecimals;
			private int ticksPerLevel;
			private int ibDuration;

			#endregion

			internal ATPOProfile(MasterInstrument mi, int td, int tpl, TimeSpan sl, int ibd,
			                     int pc, int ab, int pa, DateTime st, DateTime et)
			{
				instrument = mi;
				tickDecimals = td;
				ticksPerLevel = tpl;
				SessionLength = sl;
				ibDuration = ibd;
				PeriodCount = pc;
				AnchorBar = ab;
				PeriodAnchor = pa;
				StartTime = st;
				EndTime = et;
			}

			/// <summary>
			/// Adds one price to the profile: one TPO per period per level. Returns NewHigh or
			/// NewLow when the price passes the profile's earlier high or low.
			/// </summary>
			internal ATPOPrintType AddPrint(DateTime ts, double price, int period, int anchorBar, bool firstInPeriod)
			{
				price = Math.Round(price, tickDecimals);
				ATPOPrintType type = ATPOPrintType.InRange;
				if (TotalTPOs > 0 && price > High)
					type = ATPOPrintType.NewHigh;
				else if (TotalTPOs > 0 && price < Low)
					type = ATPOPrintType.NewLow;

				// The initial balance is what prints within ibDuration minutes of the start; the
				// first print after that sets it.
				if ((ts - StartTime).TotalMinutes <= ibDuration)
				{
					IBHigh = Math.Max(IBHigh, price);
					IBLow = Math.Min(IBLow, price);
					IsIBInitialized = true;
					double range = IBHigh - IBLow;
					IBHighEx1 = IBHigh + range;
					IBHighEx2 = IBHigh + range * 2;
					IBHighEx3 = IBHigh + range * 3;
					IBHighEx4 = IBHigh + range * 4;
					IBLowEx1 = IBLow - range;
					IBLowEx2 = IBLow - range * 2;
					IBLowEx3 = IBLow - range * 3;
					IBLowEx4 = IBLow - range * 4;
				}
				else if (IsIBInitialized)
				{
					IsIBSet = true;
				}

				int level = instrument.GetTicks(price) / ticksPerLevel;
				List<TPO> tpos;
				if (!Levels.TryGetValue(level, out tpos))
				{
					tpos = new List<TPO>();
					Levels.Add(level, tpos);
				}
				Period = period - PeriodAnchor;
				if (tpos.Count == 0 || tpos[tpos.Count - 1].Period != Period)
				{
					tpos.Add(new TPO(Period, anchorBar, firstInPeriod));
					TotalTPOs++;
					PeriodMax = Math.Max(PeriodMax, tpos.Count);
				}

				Last = price;
				High = Math.Max(High, price);
				Low = Math.Min(Low, price);
				Mid = instrument.Round2TickSize((High + Low) / 2);
				if (ts > EndTime)
					EndTime = ts;
				return type;
			}

			/// <summary>
			/// The POC is the level with the most TPOs nearest the middle of the range; at equal
			/// distance the upper one.
			/// </summary>
			internal void SetPOC()
			{
				int mid = instrument.GetTicks(Mid) / ticksPerLevel;
				int reach = (instrument.GetTicks(High) - instrument.GetTicks(Low)) / ticksPerLevel + 1;
				List<TPO> tpos;
				for (int i = 0; i <= reach; i++)
				{
					if (Levels.TryGetValue(mid + i, out tpos) && tpos.Count == PeriodMax)
					{
						POC = PriceForLevel(mid + i);
						return;
					}
					if (Levels.TryGetValue(mid - i, out tpos) && tpos.Count == PeriodMax)
					{
						POC = PriceForLevel(mid - i);
						return;
					}
				}
			}

			/// <summary>
			/// Grows the value area from the POC level, one level at a time on the side with more
			/// TPOs (both sides when equal), until it holds ValueAreaWidth of all TPOs.
			/// </summary>
			internal void SetValueArea()
			{
				int pocLevel = instrument.GetTicks(POC) / ticksPerLevel;
				List<TPO> tpos;
				if (!Levels.TryGetValue(pocLevel, out tpos))
					return;
				int target = (int)(TotalTPOs * ValueAreaWidth);
				int va = tpos.Count;
				int up = pocLevel, down = pocLevel;
				List<TPO> above, below;
				while (va < target)
				{
					Levels.TryGetValue(up + 1, out above);
					Levels.TryGetValue(down - 1, out below);
					if (above == null && below == null)
						break;
					int a = above == null ? -1 : above.Count;
					int b = below == null ? -1 : below.Count;
					if (a >= b)
					{
						up++;
						va += a;
					}
					if (b >= a)
					{
						down--;
						va += b;
					}
				}
				VAHigh = PriceForLevel(up);
				VALow = PriceForLevel(down);
				IsVASet = true;
			}

			/// <summary>
			/// Floor pivots from the previous profile's high, low and close.
			/// </summary>
			internal void SetPivots(ATPOProfile previous)
			{
				double h = previous.High, l = previous.Low, c = previous.Last;
				double pp = (h + l + c) / 3;
				PP = instrument.Round2TickSize(pp);
				R1 = instrument.Round2TickSize(2 * pp - l);
				S1 = instrument.Round2TickSize(2 * pp - h);
				R2 = instrument.Round2TickSize(pp + (h - l));
				S2 = instrument.Round2TickSize(pp - (h - l));
				R3 = instrument.Round2TickSize(h + 2 * (pp - l));
				S3 = instrument.Round2TickSize(l - 2 * (h - pp));
				ArePivotsSet = true;
			}

			private double PriceForLevel(int level)
			{
				return Math.Round(level * instrument.TickSize * ticksPerLevel, tickDecimals);
			}
		}

		/// <summary>
		/// Shows the int bracket settings as their letters in the property grid, and takes a
		/// letter back.
		/// </summary>
		public class BracketCollectionConverter : TypeConverter
		{
			public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
			{
				return sourceType == typeof(string) || base.CanConvertFrom(context, sourceType);
			}

			public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
			{
				string text = value as string;
				if (text == null)
					return base.ConvertFrom(context, culture, value);
				int index = Array.IndexOf(Brackets, text.Trim());
				if (index < 0)
					throw new FormatException("'" + text + "' is not a bracket letter: use one of " + string.Join(" ", Brackets) + ".");
				return index;
			}

			public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
			{
				if (destinationType == typeof(string) && value is int)
					return Brackets[(int)value];
				return base.ConvertTo(context, culture, value, destinationType);
			}

			public override bool GetStandardValuesSupported(ITypeDescriptorContext context)
			{
				return true;
			}

			public override bool GetStandardValuesExclusive(ITypeDescriptorContext context)
			{
				return true;
			}

			public override StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
			{
				int[] indexes = new int[Brackets.Length];
				for (int i = 0; i < indexes.Length; i++)
					indexes[i] = i;
				return new StandardValuesCollection(indexes);
			}
		}

		/// <summary>
		/// Offers "None" and the sound files of the host's sounds folder.
		/// </summary>
		public class SoundCollectionConverter : StringConverter
		{
			public override bool GetStandardValuesSupported(ITypeDescriptorContext context)
			{
				return true;
			}

			public override StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
			{
				List<string> names = new List<string>();
				names.Add("None");
				if (Directory.Exists(Sounds.Folder))
				{
					string[] files = Directory.GetFiles(Sounds.Folder, "*.wav");
					Array.Sort(files, StringComparer.OrdinalIgnoreCase);
					foreach (string file in files)
						names.Add(Path.GetFileName(file));
				}
				return new StandardValuesCollection(names);
			}
		}

		#endregion

		#region Variables

		/// <summary>
		/// The bracket letters, one per TPO period.
		/// </summary>
		protected static readonly string[] Brackets = {
			"A", "B", "C", "D", "E", "F", "G", "H", "I", "J", "K", "L", "M",
			"N", "O", "P", "Q", "R", "S", "T", "U", "V", "W", "X", "Y", "Z"
		};

		/// <summary>
		/// Zero means no licence: OnBarUpdate and Plot return at once.
		/// </summary>
		protected long refID;
		protected bool subclassed;

		protected List<ATPOProfile> profiles;
		protected ATPOProfile current;
		/// <summary>
		/// RTH profiles whose POC no later RTH session has traded through, by profile index.
		/// </summary>
		protected Dictionary<int, ATPOProfile> nakedPOCs;
		protected SessionMode sessionMode = SessionMode.Combined;
		protected ProfileTerm profileTerm = ProfileTerm.Intraday;

		// profile settings
		protected int period = 30;
		protected int ticksPerLevel = 1;
		protected int tickDecimals;
		protected int ibDuration = 60;
		protected float vaWidth = 70f;
		protected double vaWidthScaled = 0.7;
		protected int tpoBlockWidth = 10;
		protected bool combineSessionProfiles;
		protected bool renderAll;
		protected ATPODisplayStyle displayStyle = ATPODisplayStyle.Profile;
		protected bool hidePriceBars;
		protected bool showPriceBars = true;
		protected bool ignoreRightMargin;

		// style
		protected DashStyle levelStyle = DashStyle.Solid;
		protected int levelThickness = 1;
		protected int levelOpacity = 128;
		protected ATPOLevelPriceStyle levelPriceStyle = ATPOLevelPriceStyle.CurrentOnly;
		protected ATPODirection labelDirection = ATPODirection.Left;
		protected float labelFontSize = 8f;
		protected float summaryFontSize = 8f;
		protected bool bracketFontBold;
		protected int startBracketRTH;
		protected int startBracketETH;

		// show
		protected bool showBracketLetters = true;
		protected bool showValueArea = true;
		protected bool showValueAreaLevels = true;
		protected bool showIBETH;
		protected bool showIBExtensions = true;
		protected bool showSessionLevels = true;
		protected bool showYDONLevels = true;
		protected bool showYDValueAreaLevels = true;
		protected bool showNakedPOCs = true;
		protected bool showNakedPOCPrices = true;
		protected bool showNextUpdate = true;
		protected TextPosition nextUpdatePosition = TextPosition.BottomRight;

		// sounds
		protected string newHighSound = "Alert1.wav";
		protected string newLowSound = "Alert2.wav";

		// colours
		protected Color ppColor = Color.White;
		protected Color r1Color = Color.LimeGreen;
		protected Color r2Color = Color.LimeGreen;
		protected Color r3Color = Color.LimeGreen;
		protected Color s1Color = Color.Red;
		protected Color s2Color = Color.Red;
		protected Color s3Color = Color.Red;
		protected Color singleColor = Color.Gray;
		protected Color singleVAColor = Color.SteelBlue;
		protected Color cs0 = Color.FromArgb(255, 0, 18);
		protected Color cs1 = Color.FromArgb(255, 70, 0);
		protected Color cs2 = Color.FromArgb(255, 125, 0);
		protected Color cs3 = Color.FromArgb(255, 175, 0);
		protected Color cs4 = Color.FromArgb(255, 217, 0);
		protected Color cs5 = Color.FromArgb(200, 227, 0);
		protected Color cs6 = Color.FromArgb(91, 227, 0);
		protected Color cs7 = Color.FromArgb(0, 200, 80);
		protected Color cs8 = Color.FromArgb(0, 190, 160);
		protected Color cs9 = Color.FromArgb(0, 160, 200);
		protected Color cs10 = Color.FromArgb(0, 132, 176);
		protected Color cs11 = Color.FromArgb(0, 90, 210);
		protected Color cs12 = Color.FromArgb(60, 60, 230);
		protected Color cs13 = Color.FromArgb(120, 50, 220);
		protected Color cs14 = Color.FromArgb(170, 40, 200);
		protected Color cs15 = Color.FromArgb(210, 30, 150);
		protected Color[] spectrum1;
		protected Color[] spectrum2;
		protected Color[] spectrumCustom;

		// price bars, hidden and restored
		protected Color emptyColor = Color.Transparent;
		protected Color clrTransparent = Color.Transparent;
		protected Color lastUpColor, lastDownColor, lastPen, lastPen2;
		protected Color clrUp, clrDown, clrBarColor, clrBarColor2;

		// sessions
		protected Session barSession;
		protected Session instrumentSession;
		protected bool inSessionAtStartup;
		protected DateTime nextRTHBegin = DateTime.Now;

		// prints
		protected double lastPrice;
		protected ATPOPrintType lastPrintType = ATPOPrintType.InRange;

		// drawing
		protected bool isFirstRendering;
		protected Pen levelPen;
		protected SolidBrush levelBrush;
		protected Font labelFont;
		protected Font summaryFont;
		protected StringFormat centerFormat;
		protected StringFormat leftFormat;
		protected StringFormat rightFormat;

		#endregion

		#region Methods

		protected override void Initialize()
		{
			spectrum1 = new Color[] {
				Color.FromArgb(255, 0, 18), Color.FromArgb(255, 125, 0), Color.FromArgb(255, 217, 0),
				Color.FromArgb(91, 227, 0), Color.FromArgb(0, 132, 176), Color.FromArgb(64, 64, 220),
				Color.FromArgb(160, 32, 240)
			};
			spectrum2 = new Color[] {
				Color.RoyalBlue, Color.DarkViolet, Color.SeaGreen, Color.Orange, Color.Red, Color.DodgerBlue,
				Color.Magenta, Color.Tomato, Color.Gold, Color.LimeGreen, Color.Cyan, Color.SlateBlue
			};
			Overlay = true;
			ChartOnly = true;
			BarsRequired = 0;
		}

		protected override void OnStartUp()
		{
			L2Cache.Try(this, AcmeTier.Bronze, ref refID);
			tickDecimals = AcmeUtils.DecimalsForTickSize(TickSize);
			profiles = new List<ATPOProfile>(256);
			nakedPOCs = new Dictionary<int, ATPOProfile>();
			vaWidthScaled = vaWidth / 100d;
			isFirstRendering = true;

			centerFormat = NewFormat(StringAlignment.Center);
			leftFormat = NewFormat(StringAlignment.Near);
			rightFormat = NewFormat(StringAlignment.Far);
			levelPen = new Pen(Color.Empty, levelThickness);
			levelPen.DashStyle = levelStyle;
			levelBrush = new SolidBrush(Color.Empty);
			labelFont = new Font("Segoe UI Symbol", labelFontSize, FontStyle.Regular, GraphicsUnit.Pixel);
			summaryFont = new Font("Segoe UI Symbol", summaryFontSize, FontStyle.Regular, GraphicsUnit.Pixel);
		}

		protected override void OnTermination()
		{
			IDisposable[] drawTools = { levelPen, levelBrush, labelFont, summaryFont, centerFormat, leftFormat, rightFormat };
			foreach (IDisposable tool in drawTools)
			{
				if (tool != null)
					tool.Dispose();
			}
		}

		private static StringFormat NewFormat(StringAlignment alignment)
		{
			StringFormat format = new StringFormat();
			format.Alignment = alignment;
			format.LineAlignment = StringAlignment.Center;
			format.Trimming = StringTrimming.EllipsisCharacter;
			format.FormatFlags = StringFormatFlags.FitBlackBox | StringFormatFlags.NoWrap;
			return format;
		}

		/// <summary>
		/// Adds a bar's range to the current profile, one print per tick from low to high, and
		/// updates its last price, POC and value area. lastPrintType keeps the bar's first new
		/// high or new low.
		/// </summary>
		protected void AddPrint(DateTime ts, double low, double high, double last, int period, int anchorBar)
		{
			if (current == null)
				return;
			lastPrintType = ATPOPrintType.InRange;
			for (double price = low; price <= high; price = Math.Round(price + TickSize, tickDecimals))
			{
				ATPOPrintType printType = current.AddPrint(ts, price, period, anchorBar, false);
				if (printType != ATPOPrintType.InRange && lastPrintType == ATPOPrintType.InRange)
					lastPrintType = printType;
			}
			lastPrice = last;
			current.Last = last;
			current.SetPOC();
			current.SetValueArea();
		}

		/// <summary>
		/// The start time of the bar of the series in progress that ends at the given time. Minute
		/// bars close at whole multiples of their length from the session begin, the last one at
		/// the session end, so a bar starts at the last multiple before its end.
		/// </summary>
		protected DateTime BarStartForEnd(DateTime end)
		{
			DateTime begin = end, sessionEnd = end;
			Bars.Session.GetNextBeginEnd(end, ref begin, ref sessionEnd);
			double length = Bars.Period.Value;
			double bars = Math.Ceiling((end - begin).TotalMinutes / length);
			return begin.AddMinutes(Math.Max(0, bars - 1) * length);
		}

		protected int LevelForPrice(double price)
		{
			return Instrument.MasterInstrument.GetTicks(price) / ticksPerLevel;
		}

		protected double PriceForLevel(int level)
		{
			return Math.Round(level * TickSize * ticksPerLevel, tickDecimals);
		}

		#endregion

		#region Drawing

		/// <summary>
		/// Draws a session level: the line from sx to ex, and its label right-aligned at lx, or at
		/// the session end (ex) when labels are attached to the right.
		/// </summary>
		protected void DrawProfileLevel(Graphics g, double price, Color color, string label,
		                                float lx, float sx, float ex, bool isCurrent, bool withLine)
		{
			float y = ChartControl.GetYByValue(this, price);
			if (withLine)
			{
				levelPen.Color = AcmeColor.Create(levelOpacity, color);
				g.DrawLine(levelPen, sx, y, ex, y);
			}
			levelBrush.Color = color;
			string txt = string.Empty;
			if (levelPriceStyle == ATPOLevelPriceStyle.All || (levelPriceStyle == ATPOLevelPriceStyle.CurrentOnly && isCurrent))
			{
				txt = Instrument.MasterInstrument.FormatPrice(price);
			}
			if (labelDirection == ATPODirection.Right)
				g.DrawString("◀ " + label + " " + txt, labelFont, levelBrush, ex, y, leftFormat);
			else
				g.DrawString(txt + " " + label + " ▶", labelFont, levelBrush, lx, y, rightFormat);
		}

		/// <summary>
		/// Draws a pivot level, always with its line.
		/// </summary>
		protected void DrawProfileLevelSpecial(Graphics g, double price, Color color, string label,
		                                       float lx, float sx, float ex, bool isCurrent)
		{
			DrawProfileLevel(g, price, color, label, lx, sx, ex, isCurrent, true);
		}

		/// <summary>
		/// Labels an extended line with its price in a box of the line's colour, where the line
		/// ends at the chart's right edge.
		/// </summary>
		protected void RenderExtendedLineLabel(Graphics g, Rectangle bounds, double price, Color color, Color textColor)
		{
			string txt = Instrument.MasterInstrument.FormatPrice(price);
			SizeF size = g.MeasureString(txt, labelFont);
			float right = bounds.Right - (ignoreRightMargin ? 0 : ChartControl.BarMarginRight);
			float y = ChartControl.GetYByValue(this, price);
			RectangleF box = new RectangleF(right - size.Width - 2, y - size.Height / 2, size.Width + 2, size.Height);
			levelBrush.Color = color;
			g.FillRectangle(levelBrush, box);
			levelBrush.Color = textColor;
			g.DrawString(txt, labelFont, levelBrush, box, centerFormat);
		}

		#endregion
	}
}
