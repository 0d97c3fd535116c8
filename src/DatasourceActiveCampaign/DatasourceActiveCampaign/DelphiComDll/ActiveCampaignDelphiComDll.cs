/*
 * Exposes the ActiveCampaign simple datasource to COM under the ProgId ActiveCampaign. All
 * behaviour comes from the base class that wraps the datasource.
 */
using BravaLor.Datasources.ActiveCampaign.RUS2015;
using BravaLor.Datasources.DelphiComDll;
using BravaLor.Datasources.DelphiComDll.Interface;
using BravaLor.Datasources.RUS2015.Interface;
using System;
using System.Runtime.InteropServices;

namespace BravaLor.Datasources.ActiveCampaign.DelphiComDll {
    [ProgId("ActiveCampaign")]
    [Guid("20E870ED-AA74-4DB4-AF19-4B6B5DEA3361")]
    [ClassInterface(ClassInterfaceType.None)]
    [ComSourceInterfaces(typeof(IDatasourceDelphiComDllEvents))]
    [ComVisible(true)]
    public class ActiveCampaignDelphiComDll : ConvertIDatasourceToDelphiComDll {
        /// <summary>
        /// Each COM-created object wraps its own fresh datasource instance.
        /// </summary>
        public ActiveCampaignDelphiComDll() : base(new ActiveCampaignSimpleDatasource()) { }
    }
}
