/*
 * Adapts any IDatasource to the COM-facing IDatasourceDelphiComDll. Each interface member forwards
 * to the wrapped datasource. Results that are objects or sequences are serialized to JSON strings
 * with Json.NET, so a COM client only ever receives text. The constructor relays the datasource's
 * two events as flat delegate calls. The wrapper keeps no state besides the datasource reference,
 * so any call order comes from the wrapped datasource.
 */
using BravaLor.Datasources.DelphiComDll.Interface;
using BravaLor.Datasources.RUS2015.Interface;
using Newtonsoft.Json;
using System.Runtime.InteropServices;

namespace BravaLor.Datasources.DelphiComDll {
    [ComVisible(true)]
    public class ConvertIDatasourceToDelphiComDll : IDatasourceDelphiComDll {

        #region Constructor
        public ConvertIDatasourceToDelphiComDll(IDatasource Datasource) {
            _datasource = Datasource;
            // These subscriptions are made once, at construction; a host that attaches no handler
            // causes the null-conditional invoke to drop the event.
            _datasource.OnLog += (sender, e) => OnLog?.Invoke(e.LogLevel, e.Message);
            // COM takes a plain int, so an unknown (null) total becomes -1; for example, progress
            // 20 with a null total arrives as (message, 20, -1).
            _datasource.OnProgressInfo += (sender, e) => OnProgressInfo?.Invoke(e.Message, e.Progress, e.TotalRecords ?? -1);
        }
        #endregion

        #region Events
        public event LogEventHandler OnLog;
        public event ProgressInfoEventHandler OnProgressInfo;
        #endregion

        #region IDatasourceDelphiComDll
        bool IDatasourceDelphiComDll.FinishedReading {
            get { return _datasource.FinishedReading; }
        }

        string IDatasourceDelphiComDll.GetInfo(string JsonDatasourceGetInfoRequest) {
            // GetInfo yields a plain object, which is serialized here; an array such as one
            // endpoint name becomes the string ["Contacts"].
            return JsonConvert.SerializeObject(_datasource.GetInfo(JsonDatasourceGetInfoRequest));
        }

        string IDatasourceDelphiComDll.Initialize(string JsonDatasourceSettings, bool FullImport) {
            // Initialize already returns a string, which is passed through unchanged.
            return _datasource.Initialize(JsonDatasourceSettings, FullImport);
        }

        string IDatasourceDelphiComDll.AutoCreateFields() {
            return JsonConvert.SerializeObject(_datasource.AutoCreateFields());
        }

        void IDatasourceDelphiComDll.PrepareForPreview(int PreviewSize) {
            _datasource.PrepareForPreview(PreviewSize);
        }

        void IDatasourceDelphiComDll.PrepareForRead() {
            _datasource.PrepareForRead();
        }

        int IDatasourceDelphiComDll.GetTotalRecords() {
            return _datasource.GetTotalRecords();
        }

        string IDatasourceDelphiComDll.ReadNextData(int Portion) {
            // A lazy sequence is enumerated during serialization, so reading happens inside this
            // call; an empty portion becomes "[]".
            return JsonConvert.SerializeObject(_datasource.ReadNextData(Portion));
        }

        void IDatasourceDelphiComDll.Finalize() {
            _datasource.Finalize();
        }
        #endregion

        #region private class variables
        private readonly IDatasource _datasource;
        #endregion
    }
}
