using System.Timers;
using System.Windows.Forms;
using NinjaTrader.Gui.Design;
using NinjaTrader.Cbi;
using NinjaTrader.Data;
using System.Xml.Serialization;

#region Enums
#region Evolutive Enums

/// <summary>
/// Corner where the legend is placed, or None to hide it.
/// </summary>
public enum ATEvoLegendStyle
{
    BottomLeft,
    TopLeft,
    TopRight,
    BottomRight,
    None
}

/// <summary>
/// Which price levels get labels: none, all, or only the current one.
/// </summary>
public enum ATEvoLevelPriceStyle
{
    None,
    All,
    CurrentOnly
}

#endregion

#region Profile Chart Enums    

/// <summary>
/// TPOs are drawn as letters or as solid blocks.
/// </summary>
public enum ATPOCBlockStyle
{
    Letters,
    Blocks
}

public enum ATPOCColorScheme
{
    SpectrumOne,
    SpectrumTwo,
    SpectrumCustom,
    Dual
}

public enum ATPOCColorStyle
{
    ByPeriod,
    Session
}

public enum ATPOCDataType
{
    Minute,
    Tick
}

/// <summary>
/// Letters shows the distribution, while the Bars options draw bars for all sessions or only the
/// current one.
/// </summary>
public enum ATPOCDisplayStyle
{
    Letters,
    Bars,
    BarsCurrentOnly
}

public enum ATPOCLevelPriceStyle
{
    None,
    All,
    CurrentOnly
}

public enum ATPOCSummaryStyle
{
    Long,
    Short,
    None
}

#endregion
#endregion
