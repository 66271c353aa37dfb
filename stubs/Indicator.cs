// Stand-in for the NinjaTrader 7 host: the base class of the chart studies (NinjaTrader.Indicator).
using System;
using System.Collections.Generic;
using System.Drawing;
using NinjaTrader.Cbi;
using NinjaTrader.Data;
using NinjaTrader.Gui.Chart;

namespace NinjaTrader.Indicator
{
	// In this namespace, where every study sees it, also those that do not import NinjaTrader.Gui.Chart.
	public enum TextPosition { BottomLeft, BottomRight, Center, TopLeft, TopRight }

	public abstract class Indicator
	{
		ChartWindow chart;
		Bars[] barsArray = new Bars[0];
		int[] currentBars = new int[0];
		readonly List<Plot> plots = new List<Plot>();
		readonly List<DataSeries> values = new List<DataSeries>();
		readonly Dictionary<string, string> fixedTexts = new Dictionary<string, string>();
		readonly Dictionary<string, TextPosition> fixedPositions = new Dictionary<string, TextPosition>();

		protected Indicator()
		{
			CalculateOnBarClose = true;
			BarsRequired = 20;
			PriceTypeSupported = true;
			LastBarIndexPainted = -1;
			Time = new TimeSeries(() => Bars);
			Open = new PriceSeries(() => Bars, b => b.Open);
			High = new PriceSeries(() => Bars, b => b.High);
			Low = new PriceSeries(() => Bars, b => b.Low);
			Close = new PriceSeries(() => Bars, b => b.Close);
			Volume = new PriceSeries(() => Bars, b => b.Volume);
		}

		#region Overridables (called by the chart)

		protected virtual void Initialize() { }
		protected virtual void OnStartUp() { }
		protected virtual void OnBarUpdate() { }
		protected virtual void OnTermination() { }

		// Draws each plot through its values at the painted primary bars.
		public virtual void Plot(Graphics graphics, Rectangle bounds, double min, double max)
		{
			ChartControl cc = ChartControl;
			for (int p = 0; p < plots.Count; p++)
			{
				Plot plot = plots[p];
				Point? previous = null;
				for (int i = Math.Max(0, cc.FirstPainted); i <= LastBarIndexPainted; i++)
				{
					double v = values[p].GetAt(i);
					if (double.IsNaN(v))
					{
						previous = null;
						continue;
					}
					Point pt = new Point(cc.GetXByBarIdx(barsArray[0], i), cc.GetYByValue(this, v));
					if (plot.PlotStyle == PlotStyle.Dot)
						graphics.DrawEllipse(plot.Pen, pt.X - 1, pt.Y - 1, 2, 2);
					else if (plot.PlotStyle == PlotStyle.Bar)
						graphics.DrawLine(plot.Pen, pt.X, bounds.Bottom, pt.X, pt.Y);
					else if (previous.HasValue)
						graphics.DrawLine(plot.Pen, previous.Value, pt);
					previous = pt;
				}
			}
		}

		internal void Bind(ChartWindow chart)
		{
			this.chart = chart;
			barsArray = new[] { chart.Bars };
			currentBars = new[] { -1 };
		}

		internal void RunInitialize() { Initialize(); }
		internal void RunStartUp() { SyncPositions(); OnStartUp(); }
		internal void RunBarUpdate() { SyncPositions(); OnBarUpdate(); }
		internal void RunTermination() { SyncPositions(); OnTermination(); }
		internal void RunPlot(Graphics g, Rectangle bounds, double min, double max) { SyncPositions(); Plot(g, bounds, min, max); }

		// The series are shared with the chart, so they take this study's current bars before it runs.
		void SyncPositions()
		{
			for (int i = 0; i < barsArray.Length; i++)
				barsArray[i].Position = currentBars[i];
		}

		internal void SetState(int barsInProgress, bool firstTickOfBar, bool historical)
		{
			BarsInProgress = barsInProgress;
			FirstTickOfBar = firstTickOfBar;
			Historical = historical;
		}

		internal IDictionary<string, TextPosition> FixedTextPositions { get { return fixedPositions; } }

		#endregion

		#region Setup

		protected void Add(string instrumentName, PeriodType periodType, int period)
		{
			if (chart == null)
				throw new InvalidOperationException("A series can only be added once the study is on a chart (in Initialize).");
			// NinjaTrader adds a series of any instrument named here; this stub accepts only the
			// chart's own instrument and throws on any other name.
			if (instrumentName != Instrument.FullName)
				throw new ArgumentException("This host only adds series of the chart's instrument '" + Instrument.FullName
					+ "', not '" + instrumentName + "'.", "instrumentName");
			Bars bars = new Bars(new Period(periodType, period), chart.Bars.Session.TemplateName);
			int n = barsArray.Length;
			Array.Resize(ref barsArray, n + 1);
			Array.Resize(ref currentBars, n + 1);
			barsArray[n] = bars;
			currentBars[n] = -1;
		}

		protected void Add(Plot plot)
		{
			plots.Add(plot);
			values.Add(new DataSeries(() => currentBars.Length > 0 ? currentBars[0] : -1));
		}

		public List<Plot> Plots { get { return plots; } }
		public List<DataSeries> Values { get { return values; } }

		public DataSeries Value
		{
			get
			{
				if (values.Count == 0)
					throw new InvalidOperationException("The study has no plot: Value needs Add(Plot) first.");
				return values[0];
			}
		}

		public bool Overlay { get; set; }
		public bool ChartOnly { get; set; }
		public bool CalculateOnBarClose { get; set; }
		public int BarsRequired { get; set; }
		public int ZOrder { get; set; }
		public bool PriceTypeSupported { get; set; }

		#endregion

		#region State

		public Instrument Instrument { get { return chart == null ? null : chart.Instrument; } }
		public Bars Bars { get { return BarsInProgress < barsArray.Length ? barsArray[BarsInProgress] : null; } }
		public Bars[] BarsArray { get { return barsArray; } }
		public Period BarsPeriod { get { return barsArray.Length > 0 ? barsArray[0].Period : null; } }
		public int BarsInProgress { get; private set; }
		public int CurrentBar { get { return currentBars[BarsInProgress]; } }
		public int[] CurrentBars { get { return currentBars; } }
		public bool FirstTickOfBar { get; private set; }
		public bool Historical { get; private set; }
		public double TickSize { get { return Instrument.MasterInstrument.TickSize; } }
		public ChartControl ChartControl { get { return chart == null ? null : chart.ChartControl; } }
		public int LastBarIndexPainted { get; internal set; }

		public TimeSeries Time { get; private set; }
		public PriceSeries Open { get; private set; }
		public PriceSeries High { get; private set; }
		public PriceSeries Low { get; private set; }
		public PriceSeries Close { get; private set; }
		public PriceSeries Volume { get; private set; }

		#endregion

		#region Output

		// Fixed texts by tag; the chart paints them at their positions.
		public IDictionary<string, string> FixedTexts { get { return fixedTexts; } }

		protected void DrawTextFixed(string tag, string text, TextPosition position)
		{
			fixedTexts[tag] = text;
			fixedPositions[tag] = position;
		}

		public void Log(string text, LogLevel level)
		{
			string line = level.ToString().ToUpperInvariant() + ": " + text;
			// NinjaTrader writes log entries to the Log tab of its Control Center; this stub
			// prints them to the console and keeps them in the chart's LogLines.
			Console.WriteLine(line);
			if (chart != null)
				chart.LogLines.Add(line);
		}

		protected void Print(string text)
		{
			// NinjaTrader sends this text to its Output window; this stub prints it to the console
			// and keeps the line in the chart's OutputLines.
			Console.WriteLine(text);
			if (chart != null)
				chart.OutputLines.Add(text);
		}

		protected void ClearOutputWindow()
		{
			// Only the chart's OutputLines are cleared here; text already printed to the console
			// stays.
			if (chart != null)
				chart.OutputLines.Clear();
		}

		#endregion
	}
}
