using System;
using System.IO;
using NinjaTrader.Gui.Tools;

/// <summary>
/// Small helpers shared by the Acme studies.
/// </summary>
public static class AcmeUtils
{
	/// <summary>
	/// The number of decimals a tick size needs: 0.25 gives 2, 1 gives 0, 0.03125 gives 5.
	/// </summary>
	public static int DecimalsForTickSize(double tickSize)
	{
		int decimals = 0;
		double scaled = tickSize;
		while (decimals < 10 && Math.Abs(scaled - Math.Round(scaled)) > 1e-9)
		{
			decimals++;
			scaled = tickSize * Math.Pow(10, decimals);
		}
		return decimals;
	}

	/// <summary>
	/// Plays the named sound file of the host's sounds folder. "None" or an empty name plays
	/// nothing, and so does a name with no file behind it.
	/// </summary>
	public static void SoundOff(string sound)
	{
		if (string.IsNullOrEmpty(sound) || sound == "None")
			return;
		string path = Path.Combine(Sounds.Folder, sound);
		if (File.Exists(path))
			Sounds.Play(path);
	}
}
