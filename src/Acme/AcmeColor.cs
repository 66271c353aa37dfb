using System;
using System.Drawing;

/// <summary>
/// Colour helpers shared by the Acme studies.
/// </summary>
public static class AcmeColor
{
	/// <summary>
	/// The colour with the given alpha, clamped to 0 through 255.
	/// </summary>
	public static Color Create(double alpha, Color color)
	{
		return Color.FromArgb((int)Math.Min(255, Math.Max(0, alpha)), color);
	}
}
