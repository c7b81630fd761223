namespace KSoConseBD.ServiceReference {
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(Namespace="http://valrevia", ConfigurationName="ServiceReference.IKSoConseWCF", SessionMode=System.ServiceModel.SessionMode.Required)]
    public interface IKSoConseWCF {
        
        [System.ServiceModel.OperationContractAttribute(Action="http://valrevia/IKSoConseWCF/AS_ApplyUpdates", ReplyAction="http://valrevia/IKSoConseWCF/AS_ApplyUpdatesResponse")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://valrevia/IKSoConseWCF/AS_GetRecords", ReplyAction="http://valrevia/IKSoConseWCF/AS_GetRecordsResponse")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://valrevia/IKSoConseWCF/AS_DataRequest", ReplyAction="http://valrevia/IKSoConseWCF/AS_DataRequestResponse")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        object AS_DataRequest(string ProviderName, object[] Data);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://valrevia/IKSoConseWCF/AS_GetProviderNames", ReplyAction="http://valrevia/IKSoConseWCF/AS_GetProviderNamesResponse")]
        object AS_GetProviderNames();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://valrevia/IKSoConseWCF/AS_GetParams", ReplyAction="http://valrevia/IKSoConseWCF/AS_GetParamsResponse")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        object AS_GetParams(string ProviderName, ref object OwnerData);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://valrevia/IKSoConseWCF/AS_RowRequest", ReplyAction="http://valrevia/IKSoConseWCF/AS_RowRequestResponse")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://valrevia/IKSoConseWCF/AS_Execute", ReplyAction="http://valrevia/IKSoConseWCF/AS_ExecuteResponse")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://valrevia/IKSoConseWCF/ProgramLogin", ReplyAction="http://valrevia/IKSoConseWCF/ProgramLoginResponse")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://valrevia/IKSoConseWCF/Generic", ReplyAction="http://valrevia/IKSoConseWCF/GenericResponse")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        int Generic(object[] pDataIN, out object[] pDataOUT);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://valrevia/IKSoConseWCF/BuscarFechaServidor", ReplyAction="http://valrevia/IKSoConseWCF/BuscarFechaServidorResponse")]
        System.DateTime BuscarFechaServidor();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://valrevia/IKSoConseWCF/ActualizarSalidas", ReplyAction="http://valrevia/IKSoConseWCF/ActualizarSalidasResponse")]
        void ActualizarSalidas(string pStCodProg);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://valrevia/IKSoConseWCF/BuscarPathProgramaArreglo", ReplyAction="http://valrevia/IKSoConseWCF/BuscarPathProgramaArregloResponse")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://valrevia/IKSoConseWCF/GenerarRMT", ReplyAction="http://valrevia/IKSoConseWCF/GenerarRMTResponse")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        int GenerarRMT(object[] pDataIN);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://valrevia/IKSoConseWCF/AsignaEmpresa", ReplyAction="http://valrevia/IKSoConseWCF/AsignaEmpresaResponse")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        void AsignaEmpresa(object[] pDataIN);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://valrevia/IKSoConseWCF/EjecutarSQL", ReplyAction="http://valrevia/IKSoConseWCF/EjecutarSQLResponse")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError);
    }
}
