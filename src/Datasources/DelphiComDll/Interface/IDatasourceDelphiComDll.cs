/*
 * This is the dual COM interface a Delphi host calls. It mirrors IDatasource, but every structured
 * result is a JSON string. The fixed Guid is how COM clients find this interface.
 */
using System.Runtime.InteropServices;

namespace BravaLor.Datasources.DelphiComDll.Interface {
    [Guid("6A0E2D4B-5C1F-4E38-9B7A-2F4D8C61E0A3")]
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    [ComVisible(true)]
    public interface IDatasourceDelphiComDll {
        bool FinishedReading { get; }

        string GetInfo(string JsonDatasourceGetInfoRequest);
        string Initialize(string JsonDatasourceSettings, bool FullImport);
        string AutoCreateFields();
        void PrepareForPreview(int PreviewSize);
        void PrepareForRead();
        int GetTotalRecords();
        string ReadNextData(int Portion);
        void Finalize();
    }
}
