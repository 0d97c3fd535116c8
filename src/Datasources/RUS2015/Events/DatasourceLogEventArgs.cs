/*
 * Log event payload: a severity and message text, relayed unchanged to COM hosts.
 */
using BravaLor.Datasources.RUS2015.Support;
using System;

namespace BravaLor.Datasources.RUS2015.Events {
    public class DatasourceLogEventArgs : EventArgs {
        public DatasourceLogLevel LogLevel { get; set; }
        public string Message { get; set; }
    }
}
