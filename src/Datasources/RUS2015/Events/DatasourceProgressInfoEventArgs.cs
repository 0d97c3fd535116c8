/*
 * Progress event payload: a message, records handled so far, and a total that is null when
 * unknown.
 */
using System;

namespace BravaLor.Datasources.RUS2015.Events {
    public class DatasourceProgressInfoEventArgs : EventArgs {
        public string Message { get; set; }
        public int Progress { get; set; }
        public int? TotalRecords { get; set; }
    }
}
