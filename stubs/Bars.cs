// Stand-in for the NinjaTrader 7 host: bar series and the bars-ago series studies read (NinjaTrader.Data).
using System;
using System.Collections.Generic;

namespace NinjaTrader.Data
{
	// One bar, stamped with its close time.
	internal sealed class Bar
	{
		public DateTime Time;
		public double Open, High, Low, Close;
		public long Volume;
		public bool FirstOfSession;
		public DateTime SessionBegin;
		public int Ticks;
	}

	public class Bars
	{
		readonly List<Bar> bars = new List<Bar>();

		internal Bars(Period period, string sessionTemplateName)
		{
			Period = period;
			BarsType = new BarsType(period);
			Session = Session.Get(sessionTemplateName);
		}

		public Period Period { get; private set; }
		public BarsType BarsType { get; private set; }
		public Session Session { get; private set; }
		public int Count { get { return bars.Count; } }

		// The current bar of the study being run (the chart sets it from that study's CurrentBars).
		internal int Position = -1;

		public bool FirstBarOfSession
		{
			get { return Position >= 0 && Position < bars.Count && bars[Position].FirstOfSession; }
		}

		internal Bar Get(int index)
		{
			return bars[index];
		}

		internal Bar Ago(int barsAgo)
		{
			int i = Position - barsAgo;
			if (barsAgo < 0 || i < 0 || i >= bars.Count)
				throw new ArgumentOutOfRangeException("barsAgo", barsAgo, "No bar " + barsAgo + " bar(s) ago: the current bar of the "
					+ Period + " series is " + Position + " and it has " + bars.Count + " bar(s).");
			return bars[i];
		}

		internal void Clear()
		{
			bars.Clear();
			Position = -1;
		}

		// Whether the last bar is complete once the ticks before realtimeStart are in.
		internal bool LastBarComplete(DateTime realtimeStart)
		{
			Bar last = bars[bars.Count - 1];
			return Period.Id == PeriodType.Tick ? last.Ticks >= Period.Value : last.Time < realtimeStart;
		}

		// Adds a tick that lies in a session of this series' template; true when it opened a new bar.
		internal bool AddTick(DateTime time, double price, long volume)
		{
			DateTime begin = time, end = time;
			Session.GetNextBeginEnd(time, ref begin, ref end);
			Bar last = bars.Count > 0 ? bars[bars.Count - 1] : null;
			DateTime stamp;
			bool same;
			if (Period.Id == PeriodType.Tick)
			{
				stamp = time;
				same = last != null && last.SessionBegin == begin && last.Ticks < Period.Value;
			}
			else
			{
				stamp = Period.Id == PeriodType.Minute ? MinuteClose(time, begin, end) : CalendarClose(time);
				same = last != null && last.Time == stamp;
			}
			if (same)
			{
				last.Time = stamp;
				last.High = Math.Max(last.High, price);
				last.Low = Math.Min(last.Low, price);
				last.Close = price;
				last.Volume += volume;
				last.Ticks++;
				return false;
			}
			bars.Add(new Bar
			{
				Time = stamp, Open = price, High = price, Low = price, Close = price, Volume = volume, Ticks = 1,
				SessionBegin = begin,
				// Day and longer bars are each their own session.
				FirstOfSession = Period.Id >= PeriodType.Day || last == null || last.SessionBegin != begin
			});
			return true;
		}

		// Minute bars close at whole multiples of their length from the session begin, the last one
		// at the session end; a tick on the begin goes to the first bar.
		DateTime MinuteClose(DateTime time, DateTime begin, DateTime end)
		{
			long length = TimeSpan.FromMinutes(Period.Value).Ticks;
			long elapsed = (time - begin).Ticks;
			long n = Math.Max(1, (elapsed + length - 1) / length);
			DateTime close = begin.AddTicks(n * length);
			return close > end ? end : close;
		}

		// Day, week (Sunday to Saturday), month and year bars are stamped at the last second of
		// their calendar period; a value above 1 groups that many periods.
		DateTime CalendarClose(DateTime time)
		{
			int v = Period.Value;
			DateTime origin = DateTime.MinValue; // Monday 1 January 0001
			DateTime firstSunday = origin.AddDays(6);
			switch (Period.Id)
			{
				case PeriodType.Day:
					return origin.AddDays((time.Date - origin).Days / v * v + v).AddSeconds(-1);
				case PeriodType.Week:
					return firstSunday.AddDays(7 * ((time.Date - firstSunday).Days / 7 / v * v + v)).AddSeconds(-1);
				case PeriodType.Month:
					return origin.AddMonths(((time.Year - 1) * 12 + time.Month - 1) / v * v + v).AddSeconds(-1);
				default:
					return origin.AddYears((time.Year - 1) / v * v + v).AddSeconds(-1);
			}
		}
	}

	// A study's values, one per bar of the primary series; unset values are NaN.
	public class DataSeries
	{
		readonly Func<int> currentBar;
		readonly List<double> values = new List<double>();

		internal DataSeries(Func<int> currentBar)
		{
			this.currentBar = currentBar;
		}

		public double this[int barsAgo]
		{
			get
			{
				int i = currentBar() - barsAgo;
				if (barsAgo < 0 || i < 0)
					throw new ArgumentOutOfRangeException("barsAgo", barsAgo, "No bar " + barsAgo + " bar(s) ago.");
				return GetAt(i);
			}
		}

		public void Set(double value)
		{
			int i = currentBar();
			if (i < 0)
				throw new InvalidOperationException("No bar of the primary series has been fed yet.");
			while (values.Count <= i)
				values.Add(double.NaN);
			values[i] = value;
		}

		internal double GetAt(int index)
		{
			return index >= 0 && index < values.Count ? values[index] : double.NaN;
		}
	}

	// Bar times, by bars ago from the current bar of the series in progress.
	public class TimeSeries
	{
		readonly Func<Bars> bars;

		internal TimeSeries(Func<Bars> bars)
		{
			this.bars = bars;
		}

		public DateTime this[int barsAgo] { get { return bars().Ago(barsAgo).Time; } }
	}

	// Bar prices or volume, by bars ago from the current bar of the series in progress.
	public class PriceSeries
	{
		readonly Func<Bars> bars;
		readonly Func<Bar, double> pick;

		internal PriceSeries(Func<Bars> bars, Func<Bar, double> pick)
		{
			this.bars = bars;
			this.pick = pick;
		}

		public double this[int barsAgo] { get { return pick(bars().Ago(barsAgo)); } }
	}
}
