/*
 * Pairs a handler activity ID with the state that activity has changed to.
 */
using System;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.CommandWpf;
using Velvenor.NetCim6.OsdHandler.Core;

namespace Velvenor.NetCim6.OsdHandler.Model
{
    public class HandlerActivityStateChangedEventArgs
    {
        #region Properties

        public Guid ID { get; set; }

        public HandlerActivityState State { get; set; }

        #endregion

    }
}
