// Stand-in for the maker's licence service, which cannot be had here. It always refuses: no
// study, setting, date or caller can make it accept.
using NinjaTrader.Cbi;
using NinjaTrader.Indicator;

/// <summary>
/// The licence tiers the studies ask for.
/// </summary>
public enum AcmeTier
{
	Bronze
}

public static class L2Cache
{
	/// <summary>
	/// Asks for a licence of the given tier for the study. The stand-in refuses: refID becomes
	/// 0 and the refusal is logged through the study.
	/// </summary>
	public static void Try(Indicator study, AcmeTier tier, ref long refID)
	{
		refID = 0;
		study.Log("Licence refused: no " + tier + " licence is held for " + study.GetType().Name + ".", LogLevel.Error);
	}

	public static string Summary
	{
		get { return "No licence is held."; }
	}
}
