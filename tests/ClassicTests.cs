using System;
using System.Drawing;
using System.Windows.Forms;
using NinjaTrader.Data;
using NinjaTrader.Indicator;
using Xunit;
using static Harness;

public class ClassicTests
{
	static readonly Color C0 = Color.FromArgb(255, 11, 22, 33), C1 = Color.FromArgb(255, 44, 55, 66), C2 = Color.FromArgb(255, 77, 88, 99);

	static AcmeTPOClassic Blocks()
	{
		return new AcmeTPOClassic { BlockStyle = ATPOCBlockStyle.Blocks, ShowVolumeProfile = false, ShowSessionLevels = false, Color0 = C0, Color1 = C1, Color2 = C2 };
	}

	[Theory]
	[InlineData(ATPOCColorStyle.ByPeriod, ATPOCColorScheme.SpectrumCustom, true, true, true)]
	[InlineData(ATPOCColorStyle.Session, ATPOCColorScheme.SpectrumCustom, true, false, false)]
	[InlineData(ATPOCColorStyle.ByPeriod, ATPOCColorScheme.Dual, true, true, false)]
	public void ColoursTposByPeriodOrBySession(ATPOCColorStyle style, ATPOCColorScheme scheme, bool c0, bool c1, bool c2)
	{
		var chart = ThreePeriods();
		var study = Blocks();
		study.ColorStyle = style;
		study.TPOColorScheme = scheme;
		// Dual: one colour outside the value area, one inside.
		study.SingleColor = C0;
		study.SingleVAColor = C1;
		Run(chart, study);
		Bitmap bitmap = chart.Paint();

		Assert.Equal(new[] { c0, c1, c2 }, new[] { Pixels(bitmap, C0) > 0, Pixels(bitmap, C1) > 0, Pixels(bitmap, C2) > 0 });
	}

	[Theory]
	[InlineData(ATPOCDisplayStyle.Letters, false)]
	[InlineData(ATPOCDisplayStyle.Bars, true)]
	[InlineData(ATPOCDisplayStyle.BarsCurrentOnly, true)]
	public void DisplayStyleStacksTposOrPutsThemInTheirBarsColumn(ATPOCDisplayStyle display, bool byBar)
	{
		var chart = ThreePeriods();
		var study = Blocks();
		study.ColorStyle = ATPOCColorStyle.ByPeriod;
		study.TPOColorScheme = ATPOCColorScheme.SpectrumCustom;
		study.DisplayStyle = display;
		Run(chart, study);
		Bitmap bitmap = chart.Paint();

		// 100 holds only the first period's TPO, 101.50 only the second's.
		int first = FirstX(bitmap, chart.ChartControl.GetYByValue(study, 100), C0);
		int second = FirstX(bitmap, chart.ChartControl.GetYByValue(study, 101.5), C1);
		Assert.True(first > 0);
		Assert.Equal(byBar, second > first);
		Assert.Equal(!byBar, second == first);
	}

	[Fact]
	public void RangeBarsNakedPocsAndSummaryCounts()
	{
		var chart = ThreePeriods();
		Prints(chart, Monday.AddHours(33), 100.5, 101);
		Color ib = Color.FromArgb(255, 120, 1, 1), va = Color.FromArgb(255, 1, 120, 1);
		var study = Run(chart, new AcmeTPOClassic { IBColor = ib, VAHiLowColor = va, ShowSessionLevels = false, ShowVolumeProfile = false });
		Bitmap bitmap = chart.Paint();
		var p = Profiles(study)[0];

		Assert.Equal(new[] { 101.5, 100 }, new[] { p.IBHigh, p.IBLow });
		Assert.Equal(100.75, p.POC);
		Assert.True(p.IsVASet);
		Assert.True(Pixels(bitmap, ib) > 0);
		Assert.True(Pixels(bitmap, va) > 0);
		// TPOs above, at and below the POC: 101 to 101.50, 100.75, 100 to 100.50.
		Assert.Equal(new[] { 5, 3, 6 }, new[] { p.UpTPOs, p.POCTPOs, p.DownTPOs });
		// Tuesday traded through Monday's POC.
		Assert.False(p.IsPOCNaked);
		Assert.True(Profiles(study)[1].IsPOCNaked);
	}

	[Theory]
	[InlineData(ATPOCDataType.Minute, false, 81, 13)]
	[InlineData(ATPOCDataType.Tick, false, 82, 7)]
	[InlineData(ATPOCDataType.Minute, true, 82, 7)]
	public void VolumeProfileFromMinuteOrTickData(ATPOCDataType data, bool realtime, long total, long at10025)
	{
		var chart = Chart("RTH", PeriodType.Minute, 30);
		chart.AddTick(Monday.AddHours(8.5).AddSeconds(60), 100, 25);
		chart.AddTick(Monday.AddHours(8.5).AddSeconds(80), 100.5, 30);
		chart.AddTick(Monday.AddHours(8.5).AddSeconds(130), 100.25, 7);
		chart.AddTick(Monday.AddHours(8.5).AddSeconds(180), 100.5, 20);
		var study = Start(chart, new AcmeTPOClassic { VolumeProfileDataType = data, ShowVolumeProfileValueArea = true });
		if (realtime)
			chart.Replay(Monday);
		else
			chart.Replay();

		var volume = ((System.Collections.IList)Get(study, "volumeProfiles"))[0] as AcmeTPOClassic.ATPOVProfile;
		Assert.Equal(total, volume.TotalVolume);
		Assert.Equal(100.5, volume.VPOC.Price);
		// A historical minute bar's 27 contracts are spread over its two prices, 13 each.
		Assert.Equal(at10025, volume.Levels[401].Volume);
		// At the default width of 68.2%, the VPOC's share falls short and the value area takes in 100.25.
		Assert.True(volume.IsVASet);
		Assert.Equal(new[] { 100.5, 100.25 }, new[] { volume.VAHigh, volume.VALow });
	}

	[Theory]
	[InlineData(ATPOVolumeAtPrice.Flash)]
	[InlineData(ATPOVolumeAtPrice.Toggle)]
	public void ShiftSpaceShowsTheVolumeAtPrice(ATPOVolumeAtPrice style)
	{
		var chart = ThreePeriods();
		var study = Run(chart, new AcmeTPOClassic { VolumeAtPriceStyle = style });
		var panel = chart.ChartControl.ChartPanel;

		Assert.False((bool)Get(study, "showVolumeAtPrice"));
		panel.SendKey(Keys.Space | Keys.Shift, true);
		Assert.True((bool)Get(study, "showVolumeAtPrice"));
		Assert.NotNull(chart.LastPaint);
		if (style == ATPOVolumeAtPrice.Flash)
			panel.SendKey(Keys.Space, false);
		else
			panel.SendKey(Keys.Space | Keys.Shift, true);
		Assert.False((bool)Get(study, "showVolumeAtPrice"));
	}
}
