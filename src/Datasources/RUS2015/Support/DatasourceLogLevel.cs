/*
 * Log severities, passed to COM hosts as the log delegate's first argument.
 */
namespace BravaLor.Datasources.RUS2015.Support {
    public enum DatasourceLogLevel {
        Trace,
        Debug,
        Error
    }
}
