// Stand-in for the NinjaTrader 7 host: bar periods and session templates (NinjaTrader.Data).
using System;
using System.Collections.Generic;
using System.Globalization;

namespace NinjaTrader.Data
{
	public enum PeriodType { Tick, Minute, Day, Week, Month, Year }

	public class Period
	{
		public Period(PeriodType id, int value)
		{
			if (value < 1)
				throw new ArgumentOutOfRangeException("value", "A period's value must be at least 1.");
			Id = id;
			Value = value;
		}

		public PeriodType Id { get; private set; }
		public int Value { get; private set; }

		public override string ToString()
		{
			switch (Id)
			{
				case PeriodType.Tick: return Value + " Tick";
				case PeriodType.Minute: return Value + " Min";
				case PeriodType.Day: return Value == 1 ? "Daily" : Value + " Day";
				case PeriodType.Week: return Value == 1 ? "Weekly" : Value + " Week";
				case PeriodType.Month: return Value == 1 ? "Monthly" : Value + " Month";
				default: return Value == 1 ? "Yearly" : Value + " Year";
			}
		}

		const string Accepted = "accepted forms: \"N Tick\", \"N Min\", \"N Day\" or \"Daily\", \"N Week\" or \"Weekly\", "
			+ "\"N Month\" or \"Monthly\", \"N Year\" or \"Yearly\" (N a whole number of at least 1)";

		public static Period Parse(string text)
		{
			string t = (text ?? "").Trim();
			switch (t.ToLowerInvariant())
			{
				case "daily": return new Period(PeriodType.Day, 1);
				case "weekly": return new Period(PeriodType.Week, 1);
				case "monthly": return new Period(PeriodType.Month, 1);
				case "yearly": return new Period(PeriodType.Year, 1);
			}
			string[] parts = t.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
			int value;
			if (parts.Length == 2 && int.TryParse(parts[0], NumberStyles.None, CultureInfo.InvariantCulture, out value) && value >= 1)
			{
				switch (parts[1].ToLowerInvariant().TrimEnd('s'))
				{
					case "tick": return new Period(PeriodType.Tick, value);
					case "min": case "minute": return new Period(PeriodType.Minute, value);
					case "day": return new Period(PeriodType.Day, value);
					case "week": return new Period(PeriodType.Week, value);
					case "month": return new Period(PeriodType.Month, value);
					case "year": return new Period(PeriodType.Year, value);
				}
			}
			throw new ArgumentException("Unknown period '" + text + "'; " + Accepted + ".", "text");
		}
	}

	public class BarsType
	{
		internal BarsType(Period period)
		{
			Period = period;
		}

		public PeriodType PeriodType { get { return Period.Id; } }
		public Period Period { get; private set; }
	}

	// A session template: one session a day from a begin time of day to an end time of day. When
	// the end is not after the begin, the session is overnight and ends on the next day.
	public class Session
	{
		static readonly string[] names = { "RTH", "ETH", "Default 24/7" };
		static readonly TimeSpan[] begins = { new TimeSpan(8, 30, 0), new TimeSpan(17, 0, 0), TimeSpan.Zero };
		static readonly TimeSpan[] ends = { new TimeSpan(15, 15, 0), new TimeSpan(16, 15, 0), TimeSpan.Zero };

		readonly TimeSpan begin, end;

		Session(string name, TimeSpan begin, TimeSpan end)
		{
			TemplateName = name;
			this.begin = begin;
			this.end = end;
		}

		public static IEnumerable<string> TemplateNames { get { return (string[])names.Clone(); } }

		// A new instance on every call: each holder keeps its own NextBeginTime/NextEndTime.
		public static Session Get(string templateName)
		{
			int i = Array.IndexOf(names, templateName);
			if (i < 0)
				throw new ArgumentException("Unknown session template '" + templateName + "'; the templates are: "
					+ string.Join(", ", names) + ".", "templateName");
			return new Session(names[i], begins[i], ends[i]);
		}

		public string TemplateName { get; private set; }
		public DateTime NextBeginTime { get; private set; }
		public DateTime NextEndTime { get; private set; }

		// Sessions run every day of the week, so the period and bars type do not change the answer.
		// Without includesEndTimeStamp a time on a session's end is not in that session.
		public bool InSession(DateTime time, Period period, bool includesEndTimeStamp, BarsType barsType)
		{
			DateTime b, e;
			bool inside = Find(time, includesEndTimeStamp, out b, out e);
			NextBeginTime = b;
			NextEndTime = e;
			return inside;
		}

		public void GetNextBeginEnd(DateTime time, ref DateTime begin, ref DateTime end)
		{
			Find(time, true, out begin, out end);
		}

		// The session holding the time, else the next one after it; true when it holds the time.
		// Sessions are tried in order, so where two touch the earlier one wins.
		internal bool Find(DateTime time, bool endInclusive, out DateTime b, out DateTime e)
		{
			for (DateTime day = time.Date.AddDays(-1); ; day = day.AddDays(1))
			{
				b = day + begin;
				e = (end <= begin ? day.AddDays(1) : day) + end;
				if (endInclusive ? e >= time : e > time)
					return b <= time;
			}
		}
	}
}
