// Stand-in for the NinjaTrader 7 host: plots, chart style, chart panel and the chart control's
// coordinate mapping (NinjaTrader.Gui.Chart).
using System;
using System.Drawing;
using System.Windows.Forms;
using NinjaTrader.Data;

namespace NinjaTrader.Gui.Chart
{
	public enum PlotStyle { Line, Dot, Bar }

	public class Plot
	{
		public Plot(Color color, PlotStyle style, string name)
		{
			Pen = new Pen(color);
			PlotStyle = style;
			Name = name;
		}

		public Pen Pen { get; private set; }
		public string Name { get; set; }
		public PlotStyle PlotStyle { get; set; }
	}

	// The price bars' pens: Pen for up bars, Pen2 for down bars.
	public class ChartStyle
	{
		internal ChartStyle()
		{
			Pen = new Pen(Color.LightGreen);
			Pen2 = new Pen(Color.LightPink);
		}

		public Pen Pen { get; private set; }
		public Pen Pen2 { get; private set; }
	}

	// The chart's panel; SendKey stands in for the user pressing or releasing keys on it.
	public class ChartPanel : Panel
	{
		public void SendKey(Keys keyData, bool down)
		{
			KeyEventArgs e = new KeyEventArgs(keyData);
			if (down)
				OnKeyDown(e);
			else
				OnKeyUp(e);
		}
	}

	public class ChartControl
	{
		readonly ChartWindow chart;
		ChartPanel panel;

		// The layout of the paint in progress (or of the last one).
		internal Rectangle Bounds = new Rectangle(0, 0, 1, 1);
		internal double Min, Max = 1;
		internal int FirstPainted, LastPainted = -1;

		internal ChartControl(ChartWindow chart)
		{
			this.chart = chart;
			BarSpace = 8;
			BarMarginRight = 8;
			UpColor = Color.LimeGreen;
			DownColor = Color.Red;
			BackColor = Color.Black;
			AxisColor = Color.Gray;
			ChartStyle = new ChartStyle();
		}

		public int BarSpace { get; set; }
		public int BarMarginRight { get; set; }
		public Color UpColor { get; set; }
		public Color DownColor { get; set; }
		public Color BackColor { get; set; }
		public Color AxisColor { get; set; }
		public ChartStyle ChartStyle { get; private set; }

		// Created on first use: a WinForms control needs a display.
		public ChartPanel ChartPanel
		{
			get
			{
				if (panel == null)
					panel = new ChartPanel();
				return panel;
			}
		}

		public void Refresh()
		{
			chart.Paint();
		}

		// All studies share the price panel, so the study does not change the mapping.
		public int GetYByValue(NinjaTrader.Indicator.Indicator study, double price)
		{
			double range = Max - Min;
			if (!(range > 0))
				range = 1;
			return (int)Math.Round(Bounds.Bottom - (price - Min) / range * Bounds.Height);
		}

		// The x centre of a bar: of the primary series by index; of another series by its time.
		public int GetXByBarIdx(Bars bars, int barIndex)
		{
			if (bars != chart.Bars)
				return GetXByTime(bars.Get(barIndex).Time);
			return XOf(barIndex);
		}

		public int GetXByTime(DateTime time)
		{
			Bars bars = chart.Bars;
			int n = Math.Min(LastPainted + 1, bars.Count);
			if (n <= 0)
				return XOf(LastPainted);
			DateTime first = bars.Get(0).Time, last = bars.Get(n - 1).Time;
			if (time <= first)
				return (int)Math.Round(XOf(0) - (first - time).Ticks / BarDuration(bars, n) * BarSpace);
			if (time >= last)
				return (int)Math.Round(XOf(n - 1) + (time - last).Ticks / BarDuration(bars, n) * BarSpace);
			// Binary search for the bars i, i + 1 with Time[i] <= time < Time[i + 1].
			int lo = 0, hi = n - 1;
			while (hi - lo > 1)
			{
				int mid = (lo + hi) / 2;
				if (bars.Get(mid).Time <= time)
					lo = mid;
				else
					hi = mid;
			}
			DateTime a = bars.Get(lo).Time, b = bars.Get(hi).Time;
			return (int)Math.Round(XOf(lo) + (double)(time - a).Ticks / (b - a).Ticks * BarSpace);
		}

		int XOf(int barIndex)
		{
			return Bounds.Right - BarMarginRight - BarSpace / 2 - (LastPainted - barIndex) * BarSpace;
		}

		// The time one bar spans, for extrapolating: the minute period's length, otherwise the
		// spacing of the last two bars (one minute while there are fewer than two).
		static double BarDuration(Bars bars, int n)
		{
			if (bars.Period.Id == PeriodType.Minute)
				return TimeSpan.FromMinutes(bars.Period.Value).Ticks;
			if (n < 2)
				return TimeSpan.TicksPerMinute;
			return Math.Max(TimeSpan.TicksPerSecond, (bars.Get(n - 1).Time - bars.Get(n - 2).Time).Ticks);
		}
	}
}
