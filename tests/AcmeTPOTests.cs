using System;
using System.Drawing;
using System.IO;
using NinjaTrader.Data;
using NinjaTrader.Gui.Tools;
using NinjaTrader.Indicator;
using Xunit;
using static Harness;

public class AcmeTPOTests
{
	[Fact]
	public void SplitsEthAndRthProfilesOrCombinesThem()
	{
		var chart = Chart("ETH", PeriodType.Minute, 30);
		EthSession(chart);
		var split = Profiles(Run(chart, new AcmeTPO()));

		Assert.Equal(2, split.Count);
		Assert.False(split[0].IsRTH);
		Assert.Equal(Monday.AddHours(-7), split[0].StartTime);
		Assert.Equal(Monday.AddHours(8.5), split[0].EndTime);
		Assert.True(split[1].IsRTH);
		Assert.Equal(Monday.AddHours(8.5), split[1].StartTime);
		Assert.Equal(Monday.AddHours(15.25), split[1].EndTime);
		Assert.Equal(16, split[1].TotalTPOs);
		Assert.Equal(103, split[1].POC);
		// the overnight high and low go to the RTH profile
		Assert.Equal(101.5, split[1].ETHHigh);
		Assert.Equal(100, split[1].ETHLow);

		chart = Chart("ETH", PeriodType.Minute, 30);
		EthSession(chart);
		var combined = Profiles(Run(chart, new AcmeTPO { CombineSessionProfiles = true }));
		Assert.Single(combined);
		Assert.Equal(26, combined[0].TotalTPOs);
	}

	[Theory]
	[InlineData(ATPODisplayStyle.Profile, true, true)]
	[InlineData(ATPODisplayStyle.Bars, false, false)]
	[InlineData(ATPODisplayStyle.BarsCurrentOnly, true, false)]
	public void DisplayStyleStacksTposOrPutsThemOnTheirBars(ATPODisplayStyle style, bool ethStacked, bool rthStacked)
	{
		var chart = Chart("ETH", PeriodType.Minute, 30);
		EthSession(chart);
		chart.ChartControl.BarSpace = 40;
		Color poc = Color.FromArgb(255, 250, 0, 250);
		var study = Run(chart, new AcmeTPO { DisplayStyle = style, POCColor = poc, OpenTPOColor = Color.Transparent, ShowBracketLetters = false, ShowSessionLevels = false });
		Bitmap bitmap = chart.Paint();
		var cc = chart.ChartControl;

		// The ETH POC row (100.75, periods A and B) and the RTH POC row (103, periods A to C).
		int ethY = cc.GetYByValue(study, 100.75), rthY = cc.GetYByValue(study, 103);
		int ethStart = cc.GetXByBarIdx(chart.Bars, 0), rthStart = cc.GetXByTime(Profiles(study)[1].StartTime);
		Assert.Equal(ethStacked, bitmap.GetPixel(ethStart + 2, ethY) == poc);
		Assert.Equal(!ethStacked, bitmap.GetPixel(cc.GetXByBarIdx(chart.Bars, 1) - 3, ethY) == poc);
		Assert.Equal(rthStacked, bitmap.GetPixel(rthStart + 2, rthY) == poc);
		Assert.Equal(!rthStacked, bitmap.GetPixel(cc.GetXByBarIdx(chart.Bars, 4) - 3, rthY) == poc);
	}

	[Fact]
	public void SessionLevelsPivotsNakedPocsAndThePocPlot()
	{
		var chart = Chart("RTH", PeriodType.Minute, 30);
		Prints(chart, Monday.AddHours(9), 100, 102);
		Prints(chart, Monday.AddHours(9.5), 101, 103);
		Prints(chart, Monday.AddHours(33), 104, 106);
		Prints(chart, Monday.AddHours(33.5), 105, 107);
		Prints(chart, Monday.AddHours(57), 105.5, 106.5);
		Prints(chart, Monday.AddHours(57.5), 106);
		var study = Run(chart, new AcmeTPO());
		chart.Paint();
		var p = Profiles(study);

		Assert.Equal(new[] { 101.5, 105.5, 106 }, new[] { p[0].POC, p[1].POC, p[2].POC });
		// Tuesday's pivots from Monday: high 103, low 100, close 103.
		Assert.True(p[1].ArePivotsSet);
		Assert.Equal(new double[] { 102, 104, 101, 105, 99, 107, 98 }, new[] { p[1].PP, p[1].R1, p[1].S1, p[1].R2, p[1].S2, p[1].R3, p[1].S3 });
		// Wednesday traded through Tuesday's POC but not Monday's.
		Assert.True(p[0].IsPOCNaked);
		Assert.False(p[1].IsPOCNaked);
		// The POC plot follows the current profile.
		Assert.Equal(106, study.Value[0]);
	}

	[Fact]
	public void LongTermProfilesPerWeekWithTheNextUpdateInRealTime()
	{
		var chart = Chart("Default 24/7", PeriodType.Week, 1);
		Prints(chart, Monday.AddHours(9), 100, 101);
		Prints(chart, Monday.AddHours(9.5), 100.5);
		Prints(chart, Monday.AddDays(7).AddHours(9), 102, 103);
		Prints(chart, Monday.AddDays(7).AddHours(9.5), 102.5);
		var study = Start(chart, new AcmeTPO { TicksPerLevel = 4 });
		chart.Replay(Monday.AddDays(7).AddHours(8));
		var p = Profiles(study);

		Assert.Equal(2, p.Count);
		Assert.Equal(new[] { -1, 0 }, new[] { p[0].AnchorBar, p[1].AnchorBar });
		// one tick a level on long-term bars
		Assert.Equal(5, p[0].Levels.Count);
		Assert.True(study.CalculateOnBarClose);
		Assert.Equal("Next Update: " + Monday.AddDays(7).AddHours(9.5).ToShortTimeString(), study.FixedTexts["NextUpdateAcmeTPO"]);
	}

	[Fact]
	public void ExportsTheStatisticsOfEachFinishedProfile()
	{
		// The export goes to the user's documents folder; here, a folder of the test's own.
		string folder = Path.Combine(Path.GetTempPath(), "acmetpo-export-" + Guid.NewGuid().ToString("N")) + Path.DirectorySeparatorChar;
		var chart = Chart("ETH", PeriodType.Minute, 30);
		EthSession(chart);
		Prints(chart, Monday.AddHours(17.5), 104);
		var study = new AcmeTPO { ExportProfileStatistics = true };
		Set(study, "exportFolder", folder);
		Run(chart, study);
		var p = Profiles(study);

		string[] lines = File.ReadAllLines(Path.Combine(folder, "ES 12-26-30 Min-ETH.csv"));
		Assert.Equal(3, lines.Length);
		Assert.Equal("START TIME,END TIME,IS RTH,OPEN,HIGH,MID,LOW,CLOSE,RANGE,IB HIGH,IB LOW,IB RANGE,VA HIGH,VA LOW,VA RANGE,POC,POC TPOS,TOTAL TPOS", lines[0]);
		Assert.Equal(string.Join(",", p[1].StartTime, p[1].EndTime, true, 102, 104, 103, 102, 104, "2.00", 103.5, 102, "1.50", "103.50", "102.50", "1.00", 103, 3, 16), lines[2]);
	}

	[Theory]
	[InlineData(typeof(AcmeTPO))]
	[InlineData(typeof(AcmeTPOClassic))]
	public void NewHighAndLowSoundsPlayInRealTimeAfterTheIB(Type type)
	{
		Sounds.Played.Clear();

		var chart = Chart("RTH", PeriodType.Minute, 30);
		Prints(chart, Monday.AddHours(9), 102, 103);
		Prints(chart, Monday.AddHours(9.5), 102.5, 103.5);
		chart.AddTick(Monday.AddHours(9.6), 104, 1);
		chart.AddTick(Monday.AddHours(9.7), 101, 1);
		chart.AddTick(Monday.AddHours(9.8), 102.5, 1);
		Start(chart, (Indicator)Activator.CreateInstance(type));
		chart.Replay(Monday.AddHours(9.55));

		// The default sounds, from the host's sounds folder; the historical new high of the IB
		// stays silent.
		Assert.Equal(new[] { "Alert1.wav", "Alert2.wav" }, Sounds.Played.ConvertAll(Path.GetFileName));
	}

	[Theory]
	[InlineData(typeof(AcmeTPO), "HidePriceBars", true)]
	[InlineData(typeof(AcmeTPOClassic), "ShowPriceBars", false)]
	[InlineData(typeof(AcmeTPOIntraday), "ShowPriceBars", false)]
	public void HidesThePriceBarsAndRestoresThemOnTermination(Type type, string setting, bool value)
	{
		var chart = Chart("RTH", PeriodType.Minute, 30);
		EthSession(chart);
		var study = (Indicator)Activator.CreateInstance(type);
		type.GetProperty(setting).SetValue(study, value);
		Start(chart, study, false);
		chart.Replay();

		Assert.Equal(0, Pixels(chart.Paint(), Color.LimeGreen));
		Assert.True(chart.ChartControl.ChartStyle.Pen.Color.A <= 1);
		chart.Terminate();
		Assert.Equal(Color.LimeGreen, chart.ChartControl.UpColor);
		Assert.Equal(Color.LightGreen, chart.ChartControl.ChartStyle.Pen.Color);
		Assert.NotEqual(0, Pixels(chart.Paint(), Color.LimeGreen));
	}
}
