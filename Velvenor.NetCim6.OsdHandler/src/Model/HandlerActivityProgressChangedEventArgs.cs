/*
 * Event data reporting progress for the activity with the given ID: current and maximum values
 * plus a dictionary of extra string key-value pairs.
 */
using System;
using System.Collections.Generic;
using Velvenor.NetCim6.OsdHandler.Core;

namespace Velvenor.NetCim6.OsdHandler.Model
{
    public class HandlerActivityProgressChangedEventArgs : EventArgs
    {

        #region Properties

        public Guid ID { get; set; }

        public Int32 ProgressMaxValue { get; set; }

        public Int32 ProgressCurrentValue { get; set; }

        public IDictionary<string, string> ExtendedValues { get; set; }

        #endregion

    }
}
