using Midas;
using System;
using System.ServiceModel;

namespace KNmPsegeBD.ServiceReference
{
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(Namespace="http://kactus", ConfigurationName="ServiceReference.IKNmPsegeWCF", SessionMode=System.ServiceModel.SessionMode.Required)]
    public interface IKNmPsegeWCF
    {
        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmPsegeWCF/AS_ApplyUpdates", ReplyAction="http://kactus/IKNmPsegeWCF/AS_ApplyUpdatesResponse"), ServiceKnownType(typeof(object[]))]
        object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData);
    
        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmPsegeWCF/AS_GetRecords", ReplyAction="http://kactus/IKNmPsegeWCF/AS_GetRecordsResponse"), ServiceKnownType(typeof(object[]))]
        object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmPsegeWCF/AS_DataRequest", ReplyAction="http://kactus/IKNmPsegeWCF/AS_DataRequestResponse"), ServiceKnownType(typeof(object[]))]
        object AS_DataRequest(string ProviderName, object[] Data);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmPsegeWCF/AS_GetProviderNames", ReplyAction="http://kactus/IKNmPsegeWCF/AS_GetProviderNamesResponse")]
        object AS_GetProviderNames();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmPsegeWCF/AS_GetParams", ReplyAction="http://kactus/IKNmPsegeWCF/AS_GetParamsResponse"), ServiceKnownType(typeof(object[]))]
        object AS_GetParams(string ProviderName, ref object OwnerData);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmPsegeWCF/AS_RowRequest", ReplyAction="http://kactus/IKNmPsegeWCF/AS_RowRequestResponse"), ServiceKnownType(typeof(object[]))]
        object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmPsegeWCF/AS_Execute", ReplyAction="http://kactus/IKNmPsegeWCF/AS_ExecuteResponse"), ServiceKnownType(typeof(object[]))]
        void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmPsegeWCF/ProgramLogin", ReplyAction="http://kactus/IKNmPsegeWCF/ProgramLoginResponse"), ServiceKnownType(typeof(object[]))]
        int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmPsegeWCF/Generic", ReplyAction="http://kactus/IKNmPsegeWCF/GenericResponse"), ServiceKnownType(typeof(object[]))]
        int Generic(object[] pDataIN, out object[] pDataOUT);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmPsegeWCF/BuscarFechaServidor", ReplyAction="http://kactus/IKNmPsegeWCF/BuscarFechaServidorResponse")]
        System.DateTime BuscarFechaServidor();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmPsegeWCF/ActualizarSalidas", ReplyAction="http://kactus/IKNmPsegeWCF/ActualizarSalidasResponse")]
        void ActualizarSalidas(string pStCodProg);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmPsegeWCF/BuscarPathProgramaArreglo", ReplyAction="http://kactus/IKNmPsegeWCF/BuscarPathProgramaArregloResponse"), ServiceKnownType(typeof(object[]))]
        void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmPsegeWCF/GenerarRMT", ReplyAction="http://kactus/IKNmPsegeWCF/GenerarRMTResponse"), ServiceKnownType(typeof(object[]))]
        int GenerarRMT(object[] pDataIN);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmPsegeWCF/AsignaEmpresa", ReplyAction="http://kactus/IKNmPsegeWCF/AsignaEmpresaResponse"), ServiceKnownType(typeof(object[]))]
        void AsignaEmpresa(object[] pDataIN);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmPsegeWCF/EjecutarSQL", ReplyAction="http://kactus/IKNmPsegeWCF/EjecutarSQLResponse"), ServiceKnownType(typeof(object[]))]
        int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError);
    }
}
