/*
 * Declares the COM-visible contract, under a fixed interface GUID, that COM clients bind to. Each
 * member mirrors an IKNmPsegeWCF operation but takes plain object parameters where the contract
 * uses object arrays.
 */
using KactusDiscovery;
using KNmPsegeBD.ServiceReference;
using Midas;
using System;
using System.Runtime.InteropServices;
using System.ServiceModel;

namespace KNmPsegeBD
{
    [ComVisible(true)]
    [Guid("715E11CE-CA97-4FED-B2E1-2ECF92C93225")]
    public interface IKNmPsege
    {
        /// <summary>
        /// Must be the first call, since it builds the channel that every other member uses.
        /// </summary>
        void Set_Appserver(string valueA, string valueB);

        int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError);
        int Generic(object pDataIN, out object pDataOUT);
        DateTime BuscarFechaServidor();
        void ActualizarSalidas(string pStCodProg);
        void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT);
        int GenerarRMT(object pDataIN);
        void AsignaEmpresa(object pDataIN);
        int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError);
    }
}
