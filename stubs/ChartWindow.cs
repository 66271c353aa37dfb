// Stand-in for the NinjaTrader 7 host: the chart that holds the ticks, builds the bars, runs the
// studies over them (history, then real time) and paints (NinjaTrader.Gui.Chart).
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using NinjaTrader.Cbi;
using NinjaTrader.Data;
using NinjaTrader.Indicator;
using Study = NinjaTrader.Indicator.Indicator;

namespace NinjaTrader.Gui.Chart
{
	public class ChartWindow
	{
		struct Tick
		{
			public DateTime Time;
			public double Price;
			public long Volume;
		}

		readonly List<Tick> ticks = new List<Tick>();
		readonly List<Study> studies = new List<Study>();
		readonly Dictionary<Study, int[]> lastFed = new Dictionary<Study, int[]>();

		public ChartWindow(Instrument instrument, string sessionTemplate, Period period)
		{
			Instrument = instrument;
			Bars = new Bars(period, sessionTemplate);
			ChartControl = new ChartControl(this);
			LogLines = new List<string>();
			OutputLines = new List<string>();
			Width = 1200;
			Height = 700;
		}

		public Instrument Instrument { get; private set; }
		public Bars Bars { get; private set; }
		public ChartControl ChartControl { get; private set; }
		public IList<Study> Studies { get { return studies; } }
		public IList<string> LogLines { get; private set; }
		public IList<string> OutputLines { get; private set; }
		public int Width { get; set; }
		public int Height { get; set; }
		public Bitmap LastPaint { get; private set; }

		#region Ticks

		// One tick a line: "yyyyMMdd HHmmss;price;volume".
		public void LoadTicks(string path)
		{
			int lineNumber = 0;
			foreach (string raw in File.ReadLines(path))
			{
				lineNumber++;
				string line = raw.Trim();
				if (line.Length == 0)
					continue;
				string[] f = line.Split(';');
				DateTime time;
				double price;
				long volume;
				if (f.Length != 3
					|| !DateTime.TryParseExact(f[0].Trim(), "yyyyMMdd HHmmss", CultureInfo.InvariantCulture, DateTimeStyles.None, out time)
					|| !double.TryParse(f[1].Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out price)
					|| !long.TryParse(f[2].Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out volume))
					throw new FormatException(path + ":" + lineNumber + ": expected \"yyyyMMdd HHmmss;price;volume\", got '" + raw + "'.");
				AddTick(time, price, volume);
			}
		}

		public void AddTick(DateTime time, double price, long volume)
		{
			if (ticks.Count > 0 && time < ticks[ticks.Count - 1].Time)
				throw new ArgumentException("Ticks must be added in time order: " + time.ToString("s", CultureInfo.InvariantCulture)
					+ " comes before " + ticks[ticks.Count - 1].Time.ToString("s", CultureInfo.InvariantCulture) + ".", "time");
			ticks.Add(new Tick { Time = time, Price = price, Volume = volume });
		}

		// Ticks outside every session of the chart's template make no bars.
		bool InChartSession(DateTime time)
		{
			DateTime b, e;
			return Bars.Session.Find(time, true, out b, out e);
		}

		#endregion

		#region Studies

		public void Add(Study study)
		{
			study.Bind(this);
			studies.Add(study);
			study.RunInitialize();
		}

		public void StartUp()
		{
			BuildBars(DateTime.MaxValue);
			foreach (Study study in studies)
			{
				for (int s = 0; s < study.BarsArray.Length; s++)
					study.CurrentBars[s] = study.BarsArray[s].Count > 0 ? 0 : -1;
				study.SetState(0, false, true);
				study.RunStartUp();
				for (int s = 0; s < study.CurrentBars.Length; s++)
					study.CurrentBars[s] = -1;
			}
		}

		public void Replay()
		{
			Replay(DateTime.MaxValue, true);
		}

		public void Replay(DateTime realtimeStart)
		{
			Replay(realtimeStart, false);
		}

		void Replay(DateTime realtimeStart, bool allHistorical)
		{
			// History: the bars complete before realtimeStart, each once, by close time.
			int firstRealtime = BuildBars(realtimeStart);
			foreach (Study study in studies)
			{
				int n = study.BarsArray.Length;
				int[] fed = new int[n], complete = new int[n];
				for (int s = 0; s < n; s++)
				{
					Bars bars = study.BarsArray[s];
					fed[s] = -1;
					complete[s] = bars.Count == 0 || allHistorical || bars.LastBarComplete(realtimeStart) ? bars.Count : bars.Count - 1;
					study.CurrentBars[s] = -1;
				}
				lastFed[study] = fed;
				while (true)
				{
					// The earliest next bar; the lower series first at equal times.
					int next = -1;
					for (int s = 0; s < n; s++)
					{
						if (fed[s] + 1 < complete[s] && (next < 0
							|| study.BarsArray[s].Get(fed[s] + 1).Time < study.BarsArray[next].Get(fed[next] + 1).Time))
							next = s;
					}
					if (next < 0)
						break;
					Feed(study, next, fed[next] + 1, true, true);
				}
			}

			// Real time: tick by tick, every series in BarsInProgress order.
			for (int i = firstRealtime; i < ticks.Count; i++)
			{
				Tick tick = ticks[i];
				if (!InChartSession(tick.Time))
					continue;
				bool primaryOpened = Bars.AddTick(tick.Time, tick.Price, tick.Volume);
				foreach (Study study in studies)
				{
					for (int s = 0; s < study.BarsArray.Length; s++)
					{
						Bars bars = study.BarsArray[s];
						bool opened = s == 0 ? primaryOpened : bars.AddTick(tick.Time, tick.Price, tick.Volume);
						int last = bars.Count - 1;
						if (!study.CalculateOnBarClose)
						{
							// The bar that was forming at realtimeStart and got no real-time tick
							// is fed once, as history, when the next bar opens.
							if (last - 1 > lastFed[study][s])
								Feed(study, s, last - 1, true, true);
							// A bar is new to the study on its first tick (or, for the bar that was
							// forming at realtimeStart, on its first real-time tick).
							Feed(study, s, last, last != lastFed[study][s], false);
						}
						else if (opened && last - 1 > lastFed[study][s])
							Feed(study, s, last - 1, true, false);
					}
				}
			}
		}

		void Feed(Study study, int series, int barIndex, bool firstTickOfBar, bool historical)
		{
			study.CurrentBars[series] = barIndex;
			lastFed[study][series] = barIndex;
			study.SetState(series, firstTickOfBar, historical);
			if (barIndex >= study.BarsRequired)
				study.RunBarUpdate();
		}

		// Rebuilds every series from the ticks before the given time; returns the index of the first
		// tick not used.
		int BuildBars(DateTime until)
		{
			List<Bars> all = new List<Bars> { Bars };
			foreach (Study study in studies)
			{
				for (int s = 1; s < study.BarsArray.Length; s++)
					all.Add(study.BarsArray[s]);
			}
			foreach (Bars bars in all)
				bars.Clear();
			int i = 0;
			for (; i < ticks.Count && ticks[i].Time < until; i++)
			{
				if (!InChartSession(ticks[i].Time))
					continue;
				foreach (Bars bars in all)
					bars.AddTick(ticks[i].Time, ticks[i].Price, ticks[i].Volume);
			}
			return i;
		}

		public void Terminate()
		{
			foreach (Study study in studies)
				study.RunTermination();
		}

		#endregion

		#region Painting

		const int PriceScaleWidth = 70;

		public Bitmap Paint()
		{
			Bitmap bitmap = new Bitmap(Width, Height);
			ChartControl cc = ChartControl;
			Rectangle bounds = new Rectangle(0, 0, Math.Max(1, Width - PriceScaleWidth), Height);

			// The bars that fit, the right-most one BarMarginRight from the panel's right edge.
			int last = Bars.Count - 1;
			int fit = Math.Max(1, (bounds.Width - cc.BarMarginRight) / Math.Max(1, cc.BarSpace));
			int first = Math.Max(0, last - fit + 1);
			double min = double.MaxValue, max = double.MinValue;
			for (int i = first; i <= last; i++)
			{
				min = Math.Min(min, Bars.Get(i).Low);
				max = Math.Max(max, Bars.Get(i).High);
			}
			if (last < 0)
			{
				min = 0;
				max = 1;
			}
			double margin = Math.Max((max - min) * 0.05, Instrument.MasterInstrument.TickSize);
			min -= margin;
			max += margin;
			cc.Bounds = bounds;
			cc.Min = min;
			cc.Max = max;
			cc.FirstPainted = first;
			cc.LastPainted = last;

			using (Graphics g = Graphics.FromImage(bitmap))
			using (Font font = new Font(FontFamily.GenericSansSerif, 11f, GraphicsUnit.Pixel))
			{
				g.Clear(cc.BackColor);
				PaintPriceScale(g, font, bounds);
				g.SetClip(bounds);
				PaintBars(g, first, last);

				List<Study> byZOrder = new List<Study>(studies);
				byZOrder.Sort((a, b) => a.ZOrder != b.ZOrder ? a.ZOrder.CompareTo(b.ZOrder) : studies.IndexOf(a).CompareTo(studies.IndexOf(b)));
				// Every study is painted over the price bars on the one price scale, whatever its
				// Overlay; NinjaTrader 7 gives a study with Overlay false a panel of its own.
				foreach (Study study in byZOrder)
				{
					// The painted range always ends at the newest bar here, unlike NinjaTrader 7,
					// where the user can scroll the chart back.
					study.LastBarIndexPainted = last;
					study.RunPlot(g, bounds, min, max);
				}
				g.ResetClip();
				PaintFixedTexts(g, font, bounds);
			}
			LastPaint = bitmap;
			return bitmap;
		}

		public void SavePng(string path)
		{
			Paint().Save(path, ImageFormat.Png);
		}

		void PaintBars(Graphics g, int first, int last)
		{
			ChartControl cc = ChartControl;
			int bodyWidth = Math.Max(1, cc.BarSpace * 6 / 10);
			using (SolidBrush up = new SolidBrush(cc.UpColor))
			using (SolidBrush down = new SolidBrush(cc.DownColor))
			{
				for (int i = first; i <= last; i++)
				{
					Bar bar = Bars.Get(i);
					bool rising = bar.Close >= bar.Open;
					Pen pen = rising ? cc.ChartStyle.Pen : cc.ChartStyle.Pen2;
					int x = cc.GetXByBarIdx(Bars, i);
					g.DrawLine(pen, x, cc.GetYByValue(null, bar.High), x, cc.GetYByValue(null, bar.Low));
					int top = cc.GetYByValue(null, Math.Max(bar.Open, bar.Close));
					int height = Math.Max(1, cc.GetYByValue(null, Math.Min(bar.Open, bar.Close)) - top);
					Rectangle body = new Rectangle(x - bodyWidth / 2, top, bodyWidth, height);
					g.FillRectangle(rising ? up : down, body);
					g.DrawRectangle(pen, body);
				}
			}
		}

		// A price scale on the right, about one label per 50 pixels, on whole ticks.
		void PaintPriceScale(Graphics g, Font font, Rectangle bounds)
		{
			ChartControl cc = ChartControl;
			double tick = Instrument.MasterInstrument.TickSize;
			double step = Math.Max(tick, Math.Ceiling((cc.Max - cc.Min) / Math.Max(1, bounds.Height / 50) / tick) * tick);
			using (Pen pen = new Pen(cc.AxisColor))
			using (SolidBrush brush = new SolidBrush(cc.AxisColor))
			{
				g.DrawLine(pen, bounds.Right, bounds.Top, bounds.Right, bounds.Bottom);
				for (double p = Math.Ceiling(cc.Min / step) * step; p <= cc.Max; p += step)
				{
					int y = cc.GetYByValue(null, p);
					g.DrawLine(pen, bounds.Right, y, bounds.Right + 4, y);
					g.DrawString(Instrument.MasterInstrument.FormatPrice(p), font, brush, bounds.Right + 6, y - 7);
				}
			}
		}

		void PaintFixedTexts(Graphics g, Font font, Rectangle bounds)
		{
			Rectangle area = Rectangle.Inflate(bounds, -6, -6);
			using (SolidBrush brush = new SolidBrush(Color.White))
			using (StringFormat format = new StringFormat())
			{
				foreach (Study study in studies)
				{
					foreach (KeyValuePair<string, string> entry in study.FixedTexts)
					{
						TextPosition pos;
						if (!study.FixedTextPositions.TryGetValue(entry.Key, out pos))
							pos = TextPosition.Center;
						format.Alignment = pos == TextPosition.Center ? StringAlignment.Center
							: pos == TextPosition.BottomLeft || pos == TextPosition.TopLeft ? StringAlignment.Near : StringAlignment.Far;
						format.LineAlignment = pos == TextPosition.Center ? StringAlignment.Center
							: pos == TextPosition.TopLeft || pos == TextPosition.TopRight ? StringAlignment.Near : StringAlignment.Far;
						g.DrawString(entry.Value, font, brush, area, format);
					}
				}
			}
		}

		#endregion
	}
}
