/*
 * Event data that carries a single State value.
 */
using System;
using Velvenor.NetCim6.OsdHandler.Core;

namespace Velvenor.NetCim6.OsdHandler.Model
{

    public class HandlerStateEventArgs : EventArgs
    {

        #region Properties

        public State State { get; set; }

        #endregion

    }

}
