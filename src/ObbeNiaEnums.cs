/// <summary>
/// Declares standalone option enums; none sets explicit values, so each member's integer value is
/// its zero-based position.
/// </summary>
public enum ATPOLevelPriceStyle { None, All, CurrentOnly };
public enum ATPOColorScheme { SpectrumOne, SpectrumTwo, Normal };
/// <summary>
/// Same member names as ATPOColorScheme but a separate type, so converting between them needs an
/// explicit cast.
/// </summary>
public enum ATPOIColorScheme { SpectrumOne, SpectrumTwo, Normal };
public enum ATPOPrintType { InRange, NewHigh, NewLow };
public enum ATPOPivotStyle { None, All, CurrentOnly };
public enum ATPODisplayStyle { Profile, Bars, BarsCurrentOnly };
public enum ATPODirection { Left, Right };
public enum ATPOVolumeAtPrice { None, Flash, Toggle };
