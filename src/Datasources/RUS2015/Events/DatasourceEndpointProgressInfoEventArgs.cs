/*
 * Counts for the protected endpoint progress event; TotalRecords null means unknown.
 */
using System;

namespace BravaLor.Datasources.RUS2015.Events {
    public class DatasourceEndpointProgressInfoEventArgs : EventArgs {
        public int Progress { get; set; }
        public int? TotalRecords { get; set; }
    }
}
