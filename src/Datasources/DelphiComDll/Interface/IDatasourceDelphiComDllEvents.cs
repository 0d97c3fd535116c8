/*
 * These are the delegate types behind the wrapper's events. The dispatch-only interface gives COM
 * clients the same log and progress callbacks, reached by DispId 1 and 2, with matching parameter
 * lists.
 */
using BravaLor.Datasources.RUS2015.Support;
using System.Runtime.InteropServices;

namespace BravaLor.Datasources.DelphiComDll.Interface {
    public delegate void LogEventHandler(DatasourceLogLevel LogLevel, string Message);
    public delegate void ProgressInfoEventHandler(string Message, int Progress, int TotalRecords);

    [Guid("C3B8F1E2-7D4A-4F6B-A05E-91D2E7C4B836")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    [ComVisible(true)]
    public interface IDatasourceDelphiComDllEvents {
        [DispId(1)]
        void OnLog(DatasourceLogLevel LogLevel, string Message);
        [DispId(2)]
        void OnProgressInfo(string Message, int Progress, int TotalRecords);
    }
}
