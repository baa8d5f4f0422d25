/*
 * Declares the WCF contract that KNmTrans calls through its channel, with one operation for each
 * method KNmTrans forwards and the same ref and out parameters and return types. Each Action and
 * ReplyAction must match the service's SOAP action values, or the service will not dispatch the
 * request or the reply will not be matched. The contract requires a session, so the binding used
 * for the channel must support sessions, and all calls on one channel belong to one session.
 * Operations marked with ServiceKnownType(object[]) let the serializer carry arrays inside
 * parameters typed as object.
 */
namespace KNmTransBD.ServiceReference {
    
    
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [global::System.ServiceModel.ServiceContractAttribute(Namespace="http://kactus", ConfigurationName="ServiceReference.IKNmTransWCF", SessionMode=System.ServiceModel.SessionMode.Required)]
    public interface IKNmTransWCF {
        
        /// <summary>
        /// ErrorCount comes back in the reply as an out value, and OwnerData travels both ways, out
        /// in the request and back in the reply.
        /// </summary>
        [global::System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmTransWCF/AS_ApplyUpdates", ReplyAction="http://kactus/IKNmTransWCF/AS_ApplyUpdatesResponse")]
        [global::System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData);
        
        /// <summary>
        /// Params is typed object[] here while KNmTrans receives it as object, so KNmTrans wraps
        /// scalar values into a one-element array before calling.
        /// </summary>
        [global::System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmTransWCF/AS_GetRecords", ReplyAction="http://kactus/IKNmTransWCF/AS_GetRecordsResponse")]
        [global::System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData);
        
        /// <summary>
        /// Data must already be an array; KNmTrans substitutes [""] when it receives DBNull.
        /// </summary>
        [global::System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmTransWCF/AS_DataRequest", ReplyAction="http://kactus/IKNmTransWCF/AS_DataRequestResponse")]
        [global::System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        object AS_DataRequest(string ProviderName, object[] Data);
        
        /// <summary>
        /// This is one of the few operations here with no known-type attribute.
        /// </summary>
        [global::System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmTransWCF/AS_GetProviderNames", ReplyAction="http://kactus/IKNmTransWCF/AS_GetProviderNamesResponse")]
        object AS_GetProviderNames();
        
        [global::System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmTransWCF/AS_GetParams", ReplyAction="http://kactus/IKNmTransWCF/AS_GetParamsResponse")]
        [global::System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        object AS_GetParams(string ProviderName, ref object OwnerData);
        
        [global::System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmTransWCF/AS_RowRequest", ReplyAction="http://kactus/IKNmTransWCF/AS_RowRequestResponse")]
        [global::System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData);
        
        [global::System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmTransWCF/AS_Execute", ReplyAction="http://kactus/IKNmTransWCF/AS_ExecuteResponse")]
        [global::System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData);
        
        /// <summary>
        /// KNmTrans treats a return of 1 as a failed login, with the reason in pStError.
        /// </summary>
        [global::System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmTransWCF/ProgramLogin", ReplyAction="http://kactus/IKNmTransWCF/ProgramLoginResponse")]
        [global::System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError);
        
        [global::System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmTransWCF/Generic", ReplyAction="http://kactus/IKNmTransWCF/GenericResponse")]
        [global::System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        int Generic(object[] pDataIN, out object[] pDataOUT);
        
        /// <summary>
        /// KNmTrans returns this DateTime unchanged.
        /// </summary>
        [global::System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmTransWCF/BuscarFechaServidor", ReplyAction="http://kactus/IKNmTransWCF/BuscarFechaServidorResponse")]
        System.DateTime BuscarFechaServidor();
        
        [global::System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmTransWCF/ActualizarSalidas", ReplyAction="http://kactus/IKNmTransWCF/ActualizarSalidasResponse")]
        void ActualizarSalidas(string pStCodProg);
        
        [global::System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmTransWCF/BuscarPathProgramaArreglo", ReplyAction="http://kactus/IKNmTransWCF/BuscarPathProgramaArregloResponse")]
        [global::System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT);
        
        /// <summary>
        /// KNmTrans passes the int result straight back to its COM caller.
        /// </summary>
        [global::System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmTransWCF/GenerarRMT", ReplyAction="http://kactus/IKNmTransWCF/GenerarRMTResponse")]
        [global::System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        int GenerarRMT(object[] pDataIN);
        
        [global::System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmTransWCF/AsignaEmpresa", ReplyAction="http://kactus/IKNmTransWCF/AsignaEmpresaResponse")]
        [global::System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        void AsignaEmpresa(object[] pDataIN);
        
        /// <summary>
        /// The same shape as ProgramLogin: an int status, an out array and an out error string.
        /// </summary>
        [global::System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmTransWCF/EjecutarSQL", ReplyAction="http://kactus/IKNmTransWCF/EjecutarSQLResponse")]
        [global::System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError);
    }
}
