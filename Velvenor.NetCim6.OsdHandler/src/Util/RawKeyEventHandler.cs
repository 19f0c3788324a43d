namespace Velvenor.NetCim6.OsdHandler.Util
{
    /// <summary>
    /// Stellt die Methode(n) dar, die zum Behandeln eines Drücken- bzw. Loslassen-Ereignisses einer Taste verwendet werden.
    /// </summary>
    /// <param name="sender">Quelle des Ereignisses.</param>
    /// <param name="args">Die Ereignisdaten.</param>
    public delegate void RawKeyEventHandler(object sender, RawKeyEventArgs args);
}
