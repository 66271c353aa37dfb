using System;

/// <summary>
/// The version shown in each study's settings.
/// </summary>
public static class AcmeVersion
{
	public static string ForType(Type type)
	{
		return type.Assembly.GetName().Version.ToString();
	}
}
