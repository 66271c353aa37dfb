using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using NinjaTrader.Data;
using NinjaTrader.Gui.Design;
using NinjaTrader.Gui.Tools;
using NinjaTrader.Indicator;
using Xunit;
using static Harness;

public class SettingsAndLicenceTests
{
	static readonly Type[] Studies = { typeof(AcmeTPO), typeof(AcmeTPOClassic), typeof(AcmeTPOEvolution), typeof(AcmeTPOIntraday), typeof(AcmeTPOValueChannel) };

	[Theory]
	[InlineData(typeof(AcmeTPOClassic), "RTH", "Daily", "TPOClassicWarning")]
	[InlineData(typeof(AcmeTPOIntraday), "RTH", "Daily", "TPOIntradayWarning")]
	[InlineData(typeof(AcmeTPOValueChannel), "RTH", "Daily", "TPOValueChannelWarning1")]
	[InlineData(typeof(AcmeTPOValueChannel), "Default 24/7", "30 Min", "NoDefaultPlease")]
	[InlineData(typeof(AcmeTPO), "Default 24/7", "30 Min", "NoDefaultPlease")]
	[InlineData(typeof(AcmeTPO), "RTH", "Weekly", "TPOTemplateWarning")]
	[InlineData(typeof(AcmeTPOEvolution), "RTH", "Weekly", "TPOEvoTemplateWarning")]
	[InlineData(typeof(AcmeTPOEvolution), "RTH", "30 Min", null)]
	public void WarnsOnTheWrongBarTypeOrSessionTemplate(Type type, string template, string period, string tag)
	{
		var chart = new NinjaTrader.Gui.Chart.ChartWindow(new NinjaTrader.Cbi.Instrument("ES 12-26", 0.25, "RTH"), template, Period.Parse(period));
		EthSession(chart);
		var study = Start(chart, (Indicator)Activator.CreateInstance(type), false);

		if (tag != null)
			Assert.True(study.FixedTexts.ContainsKey(tag));
		else
			Assert.Contains("ALERT: Acme TPO Evolution profiles can only be viewed on Week, Month or Year bars", chart.LogLines);
	}

	[Fact]
	public void BracketLetterAndSoundSettingsInThePropertyGrid()
	{
		var properties = TypeDescriptor.GetProperties(new AcmeTPO());
		var bracket = properties["StartBracketRTH"].Converter;
		Assert.Equal(2, bracket.ConvertFromInvariantString("C"));
		Assert.Equal("Z", bracket.ConvertToInvariantString(25));
		Assert.Equal(26, bracket.GetStandardValues().Count);
		Assert.ThrowsAny<Exception>(() => bracket.ConvertFromInvariantString("AA"));

		Sounds.Folder = Path.Combine(Path.GetTempPath(), "acmetpo-sounds-" + Guid.NewGuid().ToString("N"));
		try
		{
			Directory.CreateDirectory(Sounds.Folder);
			foreach (string file in new[] { "b.wav", "a.wav", "notes.txt" })
				File.WriteAllText(Path.Combine(Sounds.Folder, file), "");
			var sound = properties["NewHighSound"].Converter;
			Assert.Equal(new[] { "None", "a.wav", "b.wav" }, sound.GetStandardValues().Cast<string>());
		}
		finally
		{
			// Back to the host's own sounds folder.
			Sounds.Folder = null;
		}
	}

	[Fact]
	public void EachColourIsSavedThroughItsSerializeTwinAndTheStudiesShowVersionAndLicence()
	{
		Color probe = Color.FromArgb(255, 1, 2, 3), other = Color.FromArgb(255, 4, 5, 6);
		foreach (Type type in Studies)
		{
			var colours = TypeDescriptor.GetProperties(type).Cast<PropertyDescriptor>().Where(p => p.PropertyType == typeof(Color)).ToList();
			var twins = TypeDescriptor.GetProperties(type).Cast<PropertyDescriptor>().Where(p => p.Name.EndsWith("Serialize")).ToList();
			Assert.Equal(colours.Count, twins.Count);
			foreach (var twin in twins)
			{
				object study = Activator.CreateInstance(type);
				twin.SetValue(study, SerializableColor.ToString(probe));
				var colour = colours.Single(c => (Color)c.GetValue(study) == probe);
				study = Activator.CreateInstance(type);
				colour.SetValue(study, other);
				Assert.Equal(other, SerializableColor.FromString((string)twin.GetValue(study)));
			}

			object shown = Activator.CreateInstance(type);
			var grid = TypeDescriptor.GetProperties(shown);
			Assert.Equal("1.0.0.0", grid["Version"].GetValue(shown));
			Assert.Equal("No licence is held.", grid["Summary"].GetValue(shown));
		}
	}

	[Fact]
	public void WithoutALicenceEveryStudyStaysInert()
	{
		foreach (Type type in Studies)
		{
			bool longTerm = type == typeof(AcmeTPOEvolution);
			Func<NinjaTrader.Gui.Chart.ChartWindow> newChart = () =>
			{
				var c = longTerm ? Chart("Default 24/7", PeriodType.Week, 1) : Chart("RTH", PeriodType.Minute, 30);
				EthSession(c);
				return c;
			};
			var bare = newChart();
			bare.StartUp();
			bare.Replay();
			var chart = newChart();
			var study = Start(chart, (Indicator)Activator.CreateInstance(type), false);
			chart.Replay();

			Assert.Contains("ERROR: Licence refused: no Bronze licence is held for " + type.Name + ".", chart.LogLines);
			Assert.Empty((ICollection)Get(study, "profiles"));
			Assert.True(Same(bare.Paint(), chart.Paint()), type.Name + " painted without a licence");
		}
	}

	static bool Same(Bitmap a, Bitmap b)
	{
		for (int y = 0; y < a.Height; y += 2)
		{
			for (int x = 0; x < a.Width; x += 2)
			{
				if (a.GetPixel(x, y) != b.GetPixel(x, y))
					return false;
			}
		}
		return true;
	}
}
