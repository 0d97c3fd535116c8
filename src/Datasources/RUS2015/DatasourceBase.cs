/*
 * This is the template base for datasources. Explicit IDatasource members forward to protected
 * abstract Datasource* methods that subclasses implement, and the fire* helpers raise the events.
 * The base owns FinishedReading. PrepareForRead resets it to false before the subclass prepares.
 * The subclass then sets it through the protected setter once no more data remains, which ends a
 * caller's ReadNextData loop.
 */
using BravaLor.Datasources.RUS2015.Events;
using BravaLor.Datasources.RUS2015.Interface;
using BravaLor.Datasources.RUS2015.Support;
using System;
using System.Collections.Generic;

namespace BravaLor.Datasources.RUS2015 {
    public abstract class DatasourceBase : IDatasource {

        #region Events
        public event EventHandler<DatasourceLogEventArgs> OnLog;
        public event EventHandler<DatasourceProgressInfoEventArgs> OnProgressInfo;
        /// <summary>
        /// This event is protected and absent from IDatasource, so only subclasses subscribe to it;
        /// the COM wrapper never relays it.
        /// </summary>
        protected event EventHandler<DatasourceEndpointProgressInfoEventArgs> OnEndpointProgressInfo;
        #endregion

        #region Properties
        /// <summary>
        /// Only subclasses can set this; a read loop waiting on it ends only once a subclass sets
        /// it to true.
        /// </summary>
        public bool FinishedReading { get; protected set; }
        #endregion

        #region IDatasource
        object IDatasource.GetInfo(string JsonDatasourceGetInfoRequest) {
            return DatasourceGetInfo(JsonDatasourceGetInfoRequest);
        }

        string IDatasource.Initialize(string JsonDatasourceSettings, bool FullImport) {
            return DatasourceInitialize(JsonDatasourceSettings, FullImport);
        }

        IEnumerable<DatasourceField> IDatasource.AutoCreateFields() {
            return DatasourceAutoCreateFields();
        }

        void IDatasource.PrepareForPreview(int PreviewSize) {
            DatasourcePrepareForPreview(PreviewSize);
        }

        void IDatasource.PrepareForRead() {
            // The flag is reset before the subclass prepares, so a second read after a finished
            // one starts unfinished. The subclass can still set it true during preparation.
            FinishedReading = false;
            DatasourcePrepareForRead();
        }

        int IDatasource.GetTotalRecords() {
            return DatasourceGetTotalRecords();
        }

        IEnumerable<object> IDatasource.ReadNextData(int Portion) {
            return DatasourceReadNextData(Portion);
        }

        void IDatasource.Finalize() {
            DatasourceFinalize();
        }
        #endregion

        #region Datasource
        protected abstract object DatasourceGetInfo(string JsonDatasourceGetInfoRequest);
        protected abstract string DatasourceInitialize(string JsonDatasourceSettings, bool FullImport);
        protected abstract IEnumerable<DatasourceField> DatasourceAutoCreateFields();
        protected abstract void DatasourcePrepareForPreview(int PreviewSize);
        protected abstract void DatasourcePrepareForRead();
        /// <summary>The number of records to read, or -1 when it is not known.</summary>
        protected abstract int DatasourceGetTotalRecords();
        protected abstract IEnumerable<object> DatasourceReadNextData(int Portion);
        protected abstract void DatasourceFinalize();
        #endregion

        #region Methods
        /// <summary>
        /// The event is raised with this instance as sender; it does nothing when there are no
        /// subscribers.
        /// </summary>
        protected void fireLog(DatasourceLogLevel LogLevel, string Message) {
            OnLog?.Invoke(this, new DatasourceLogEventArgs { LogLevel = LogLevel, Message = Message });
        }

        /// <summary>
        /// A null TotalRecords means the total is unknown; the COM wrapper turns it into -1.
        /// </summary>
        protected void fireProgressInfo(string Message, int Progress, int? TotalRecords) {
            OnProgressInfo?.Invoke(this, new DatasourceProgressInfoEventArgs { Message = Message, Progress = Progress, TotalRecords = TotalRecords });
        }

        /// <summary>
        /// This event carries counts only, with no message.
        /// </summary>
        protected void fireDatasourceEndpointProgressInfo(int Progress, int? TotalRecords) {
            OnEndpointProgressInfo?.Invoke(this, new DatasourceEndpointProgressInfoEventArgs { Progress = Progress, TotalRecords = TotalRecords });
        }
        #endregion
    }
}
