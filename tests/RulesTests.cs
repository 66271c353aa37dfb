using System;
using System.Linq;
using System.Reflection;
using NinjaTrader.Data;
using NinjaTrader.Indicator;
using Xunit;
using static Harness;

/// <summary>
/// The rules the studies rest on, through the studies as the chart runs them.
/// </summary>
public class RulesTests
{
	[Fact]
	public void PocIsTheLongestRowNearestTheMiddleAndTheValueAreaGrowsFromIt()
	{
		var chart = Chart("ETH", PeriodType.Minute, 30);
		EthSession(chart);
		var rth = Profiles(Run(chart, new AcmeTPO()))[1];

		// 102.75 and 103 both hold three TPOs; 103 is the middle of 102 to 104.
		Assert.Equal(103, rth.POC);
		// 70% of 16 TPOs is 11: from the POC's 3, down to 102.75 (3 against 2 above), then
		// on to 103.50 and 102.50.
		Assert.Equal(103.5, rth.VAHigh);
		Assert.Equal(102.5, rth.VALow);

		// Rows 99.50 to 100.50 hold 4, 2, 5, 2 and 1 TPOs: 70% of 14 is 9, reached when the
		// equal rows beside the POC are taken together.
		chart = Chart("RTH", PeriodType.Minute, 30);
		double[][] periods = { new[] { 99.5 }, new[] { 99.5 }, new[] { 99.5, 100 }, new[] { 99.5, 100 }, new[] { 100, 100.5 }, new[] { 100, 100.25 }, new[] { 100.0 } };
		for (int i = 0; i < periods.Length; i++)
			Prints(chart, Monday.AddHours(9 + i / 2.0), periods[i]);
		var tied = Profiles(Run(chart, new AcmeTPO())).Single();
		Assert.Equal(new[] { 100, 100.25, 99.75 }, new[] { tied.POC, tied.VAHigh, tied.VALow });
	}

	[Fact]
	public void InitialBalanceIsTheFirstHourAndExtendsByWholeRanges()
	{
		var chart = Chart("ETH", PeriodType.Minute, 30);
		EthSession(chart);
		var p = Profiles(Run(chart, new AcmeTPO()));

		Assert.Equal(new[] { 102, 103.5 }, new[] { p[1].IBLow, p[1].IBHigh });
		Assert.Equal(new[] { 105, 106.5, 108, 109.5 }, new[] { p[1].IBHighEx1, p[1].IBHighEx2, p[1].IBHighEx3, p[1].IBHighEx4 });
		Assert.Equal(new[] { 100.5, 99, 97.5, 96 }, new[] { p[1].IBLowEx1, p[1].IBLowEx2, p[1].IBLowEx3, p[1].IBLowEx4 });
		Assert.True(p[1].IsIBSet);
		// Nothing printed after the ETH profile's first hour: its IB is begun but not set.
		Assert.True(p[0].IsIBInitialized);
		Assert.False(p[0].IsIBSet);
	}

	[Fact]
	public void SplitSessionsTakeFloorPivotsFromThePreviousRthProfile()
	{
		var chart = Chart("ETH", PeriodType.Minute, 30);
		EthSession(chart);
		Prints(chart, Monday.AddHours(17.5), 95);
		Prints(chart, Monday.AddHours(33), 103);
		var p = Profiles(Run(chart, new AcmeTPO()));

		Assert.Equal(new[] { false, true, false, true }, p.Select(x => x.IsRTH));
		Assert.False(p[2].ArePivotsSet);
		// Monday's RTH: high 104, low 102, close 104; PP 103.33 and the rest on whole ticks.
		Assert.Equal(new[] { 103.25, 104.75, 102.75, 105.25, 101.25, 106.75, 100.75 }, new[] { p[3].PP, p[3].R1, p[3].S1, p[3].R2, p[3].S2, p[3].R3, p[3].S3 });
	}

	[Fact]
	public void RotationFactorScoresHigherAndLowerHighsAndLows()
	{
		var chart = ThreePeriods();
		Prints(chart, Monday.AddHours(10.5), 100.75, 101.25);
		var study = Start(chart, new AcmeTPOClassic());
		chart.Replay(Monday.AddHours(10));
		var p = Profiles(study).Single();

		// Closed bars: +2 (higher high and low), then -2; the forming bar scores +2 on top.
		Assert.Equal(0, p.HistoricalRotationFactor);
		Assert.Equal(2, p.RealtimeRotationFactor);
	}

	[Fact]
	public void BracketOpensMarkEachPeriodsFirstTpoAtItsOpenAndLettersWrapAfterZ()
	{
		var chart = ThreePeriods();
		var p = Profiles(Run(chart, new AcmeTPOClassic())).Single();

		var opens = p.Levels.SelectMany(l => l.Value.Where(t => t.FirstInPeriod).Select(t => l.Key * 0.25 + "/" + t.Period));
		Assert.Equal(new[] { "100/0", "100.25/2", "100.5/1" }, opens);

		// A full ETH part, Sunday 17:00 to Monday 08:30, has 31 periods: from W, the last is
		// letter 22 + 30 = 52, which wraps twice to A. The RTH profile paints after it.
		chart = Chart("ETH", PeriodType.Minute, 30);
		for (int i = 1; i <= 32; i++)
			Prints(chart, Monday.AddHours(-7 + i / 2.0), 100, 100.25);
		var study = Run(chart, new AcmeTPO { StartBracketERTH = 22 });
		chart.Paint();
		Assert.Equal(31, Profiles(study)[0].PeriodCount);
		// The licence stand-in's refusal is the only line logged.
		Assert.Single(chart.LogLines);
		var bracketForIndex = typeof(AcmeTPO).GetMethod("BracketForIndex", BindingFlags.Instance | BindingFlags.NonPublic);
		Assert.Equal("A", bracketForIndex.Invoke(study, new object[] { 30, false }));
	}

	[Theory]
	[InlineData(1, 0)]
	[InlineData(0.03125, 5)]
	public void TickDecimalsFollowTheTickSize(double tickSize, int decimals)
	{
		Assert.Equal(decimals, AcmeUtils.DecimalsForTickSize(tickSize));
	}
}
