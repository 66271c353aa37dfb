using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using NinjaTrader.Data;
using NinjaTrader.Indicator;
using Xunit;
using static Harness;

public class OtherStudiesTests
{
	[Fact]
	public void EvolutionBuildsWeeklyProfilesColouredByWeekdayWithAverages()
	{
		var chart = Chart("Default 24/7", PeriodType.Week, 1);
		Prints(chart, Monday.AddHours(9), 100, 101);
		Prints(chart, Monday.AddHours(33), 100.5, 102);
		Prints(chart, Monday.AddDays(7).AddHours(9), 101, 104);
		Prints(chart, Monday.AddDays(14).AddHours(9), 102, 103);
		// 100 to 100.75 is an odd number of ticks; the lowest row, 100, is the widest.
		Prints(chart, Monday.AddDays(21).AddHours(9), 100, 100.75);
		Prints(chart, Monday.AddDays(21).AddHours(9.5), 100);
		Prints(chart, Monday.AddDays(21).AddHours(10), 100);
		var study = Run(chart, new AcmeTPOEvolution { MondayColor = Color.Khaki, TuesdayColor = Color.Plum });
		chart.Paint();
		var profiles = (System.Collections.IList)Get(study, "profiles");
		var first = (AcmeTPOEvolution.ATPOProfile)profiles[0];
		var third = (AcmeTPOEvolution.ATPOProfile)profiles[2];
		var fourth = (AcmeTPOEvolution.ATPOProfile)profiles[3];

		Assert.Equal(4, profiles.Count);
		Assert.Equal(Monday.AddHours(9), first.StartTime);
		Assert.Equal(Monday.AddHours(33), first.EndTime);
		Assert.Equal(12, first.TotalTPOs);
		// The POC is the widest row nearest the middle, on either side, and its width is kept.
		Assert.Equal(101, first.POC);
		Assert.Equal(2, first.POCWidth);
		Assert.Equal(100, fourth.POC);
		Assert.Equal(3, fourth.POCWidth);
		// 100 was traded on Monday only, 102 on Tuesday only.
		Assert.Equal(Color.Khaki, first.Levels[100][0].ProfileColor);
		Assert.Equal(Color.Plum, first.Levels[102][0].ProfileColor);
		Assert.Equal(7, ((Dictionary<string, Color>)Get(study, "legend")).Count);
		// Averages of the two weeks before: ranges 2 and 3, 12 and 13 TPOs.
		Assert.Equal(2.5, third.Averages.BarRange);
		Assert.Equal(12.5, third.Averages.TotalTPOs);

		// With a 0.1 tick, the POC four ticks above the middle (100.20) is found.
		chart = Chart("Default 24/7", PeriodType.Week, 1, 0.1);
		Prints(chart, Monday.AddHours(9), 99.9, 100.6);
		Prints(chart, Monday.AddHours(9.5), 100.6);
		Prints(chart, Monday.AddHours(10), 100.6);
		var tenths = (AcmeTPOEvolution.ATPOProfile)((System.Collections.IList)Get(Run(chart, new AcmeTPOEvolution()), "profiles"))[0];
		Assert.Equal(100.6, tenths.POC);
	}

	[Fact]
	public void IntradayProfilesRunOverNBarsAndRestartAtEachSession()
	{
		var chart = Chart("RTH", PeriodType.Minute, 30);
		for (int i = 0; i < 5; i++)
			Prints(chart, Monday.AddHours(9 + i / 2.0), 100 + i, 101 + i);
		Prints(chart, Monday.AddHours(33), 101.5, 102.5);
		Prints(chart, Monday.AddHours(33.5), 102);
		var study = Run(chart, new AcmeTPOIntraday { ProfileBarLength = 3 });
		chart.Paint();
		var p = Profiles(study);

		Assert.Equal(new[] { 0, 3, 5 }, p.Select(x => x.AnchorBar));
		Assert.Equal(new[] { 2, 4, 6 }, p.Select(x => x.EndBar));
		Assert.Equal(new[] { 102, 104, 102.0 }, p.Select(x => x.POC));
		// Tuesday's range holds the first profile's POC, which is no longer naked.
		Assert.False(p[0].IsPOCNaked);
		Assert.True(p[1].IsPOCNaked);
	}

	[Fact]
	public void ValueChannelKeepsOneCheckpointPerBar()
	{
		var chart = Chart("RTH", PeriodType.Minute, 30);
		Prints(chart, Monday.AddHours(9), 100, 101);
		Prints(chart, Monday.AddHours(9.5), 100.5, 102);
		Prints(chart, Monday.AddHours(10), 102, 101, 103);
		// the session's last bar, cut short at 15:15
		chart.AddTick(Monday.AddHours(15.1), 101, 1);
		var study = Start(chart, new AcmeTPOValueChannel());
		// the third bar's ticks arrive one at a time
		chart.Replay(Monday.AddHours(9.5).AddSeconds(30));
		var profile = Profiles(study).Single();

		Assert.Equal(new[] { 0, 1, 2, 3 }, profile.Checkpoints.Values.Select(c => c.AnchorBar));
		// The short last bar is keyed one past its own index.
		Assert.Equal(new[] { 0, 1, 2, 4 }, profile.Checkpoints.Keys);
		var first = profile.Checkpoints[0];
		Assert.Equal(new[] { 100.5, 100.75, 100.25 }, new[] { first.POC, first.High, first.Low });
		var last = profile.Checkpoints[4];
		Assert.Equal(new[] { profile.POC, profile.VAHigh, profile.VALow }, new[] { last.POC, last.High, last.Low });
	}
}
