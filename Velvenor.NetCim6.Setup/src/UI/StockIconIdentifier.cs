namespace Velvenor.NetCim6.Setup.UI
{
    /// <summary>
    /// Shell stock icons that SHGetStockIconInfo loads (SHSTOCKICONID).
    /// </summary>
    public enum StockIconIdentifier : uint
    {
        Shield = 77
    }
}
