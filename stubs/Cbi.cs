// Stand-in for the NinjaTrader 7 host: instruments and log levels (NinjaTrader.Cbi).
using System;
using System.Globalization;

namespace NinjaTrader.Cbi
{
	public enum LogLevel { Information, Warning, Alert, Error }

	public class MasterInstrument
	{
		readonly int decimals;

		internal MasterInstrument(string name, double tickSize, string sessionTemplateName)
		{
			if (!(tickSize > 0))
				throw new ArgumentException("The tick size must be positive.", "tickSize");
			Name = name;
			TickSize = tickSize;
			Session = NinjaTrader.Data.Session.Get(sessionTemplateName);
			decimals = DecimalsOf(tickSize);
		}

		public string Name { get; private set; }
		public double TickSize { get; private set; }

		// The instrument's own regular-hours session (not shared with any chart's bars).
		public NinjaTrader.Data.Session Session { get; private set; }

		public int GetTicks(double price)
		{
			return (int)Math.Round(price / TickSize);
		}

		public double Round2TickSize(double price)
		{
			return Math.Round(Math.Round(price / TickSize) * TickSize, decimals);
		}

		public string FormatPrice(double price)
		{
			return price.ToString("F" + decimals, CultureInfo.InvariantCulture);
		}

		// The number of decimals needed to write the tick size exactly (0.25 -> 2, 1 -> 0).
		static int DecimalsOf(double tickSize)
		{
			int d = 0;
			double scaled = tickSize;
			while (d < 10 && Math.Abs(scaled - Math.Round(scaled)) > 1e-9 * Math.Max(1, scaled))
			{
				d++;
				scaled *= 10;
			}
			return d;
		}
	}

	public class Instrument
	{
		public Instrument(string fullName, double tickSize, string sessionTemplateName)
		{
			if (string.IsNullOrWhiteSpace(fullName))
				throw new ArgumentException("An instrument needs a name.", "fullName");
			FullName = fullName.Trim();
			// "ES 12-26" -> master instrument "ES".
			string master = FullName.Split(' ')[0];
			// This stub makes a new master instrument for every instrument, where NinjaTrader
			// keeps one master instrument shared by all contracts of a symbol.
			MasterInstrument = new MasterInstrument(master, tickSize, sessionTemplateName);
		}

		public string FullName { get; private set; }
		public MasterInstrument MasterInstrument { get; private set; }
	}
}
