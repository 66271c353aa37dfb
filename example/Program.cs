// The start: does the host's part for one study, with the real study classes and the host
// stand-in. It loads the ticks, adds the study to a chart, starts it, replays the data, paints
// the chart to a PNG, terminates the study and prints the log.
using System;
using System.ComponentModel;
using System.Globalization;
using NinjaTrader.Cbi;
using NinjaTrader.Data;
using NinjaTrader.Gui.Chart;

static class Program
{
	static readonly string[] Studies = { "AcmeTPO", "AcmeTPOClassic", "AcmeTPOEvolution", "AcmeTPOIntraday", "AcmeTPOValueChannel" };

	const string Usage = "usage: Example.exe STUDY TICKFILE PERIOD TEMPLATE INSTRUMENT TICKSIZE OUT.png [--realtime=\"yyyy-MM-dd HH:mm:ss\"] [Setting=Value ...]";

	static int Main(string[] args)
	{
		if (args.Length < 7)
			return Fail(Usage);
		if (Array.IndexOf(Studies, args[0]) < 0)
			return Fail("unknown study '" + args[0] + "'; the studies are: " + string.Join(", ", Studies));
		NinjaTrader.Indicator.Indicator study = (NinjaTrader.Indicator.Indicator)Activator.CreateInstance(
			typeof(NinjaTrader.Indicator.AcmeTPOBase).Assembly.GetType("NinjaTrader.Indicator." + args[0]));

		DateTime? realtime = null;
		PropertyDescriptorCollection properties = TypeDescriptor.GetProperties(study);
		for (int i = 7; i < args.Length; i++)
		{
			if (args[i].StartsWith("--realtime="))
			{
				realtime = DateTime.Parse(args[i].Substring("--realtime=".Length), CultureInfo.InvariantCulture);
				continue;
			}
			int eq = args[i].IndexOf('=');
			PropertyDescriptor property = eq > 0 ? properties.Find(args[i].Substring(0, eq), false) : null;
			if (property == null || property.IsReadOnly || !property.IsBrowsable)
				return Fail("unknown setting '" + args[i] + "'; the settings of " + args[0] + " are: " + SettingNames(properties));
			try
			{
				// As the property grid does: the text goes through the property's own converter.
				property.SetValue(study, property.Converter.ConvertFromInvariantString(args[i].Substring(eq + 1)));
			}
			catch (Exception e)
			{
				return Fail("setting '" + args[i] + "' is not valid: " + (e.InnerException ?? e).Message);
			}
		}

		Instrument instrument = new Instrument(args[4], double.Parse(args[5], CultureInfo.InvariantCulture), "RTH");
		ChartWindow chart = new ChartWindow(instrument, args[3], Period.Parse(args[2]));
		chart.LoadTicks(args[1]);
		chart.Add(study);
		chart.StartUp();
		if (realtime.HasValue)
			chart.Replay(realtime.Value);
		else
			chart.Replay();
		chart.SavePng(args[6]);
		chart.Terminate();

		Console.WriteLine("Chart written to " + args[6] + "; " + chart.LogLines.Count + " log line(s):");
		foreach (string line in chart.LogLines)
			Console.WriteLine("  " + line);
		return 0;
	}

	static string SettingNames(PropertyDescriptorCollection properties)
	{
		System.Collections.Generic.List<string> names = new System.Collections.Generic.List<string>();
		foreach (PropertyDescriptor property in properties)
		{
			if (!property.IsReadOnly && property.IsBrowsable)
				names.Add(property.Name);
		}
		names.Sort();
		return string.Join(", ", names);
	}

	static int Fail(string message)
	{
		Console.Error.WriteLine(message);
		return 2;
	}
}
