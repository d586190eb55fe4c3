/*
 * Declares the COM-visible contract that COM clients bind to through its fixed Guid. Each member
 * matches the same-named service operation, but takes loosely typed object arguments that KBiMaefe
 * casts to object arrays before calling the service.
 */
using System;
using System.Runtime.InteropServices;
using KactusDiscovery;

namespace KBiMaefeBD
{
    [ComVisible(true)]
    [Guid("34DD05C2-8EDA-467D-9A36-8C3442467D1F")]
    public interface IKBiMaefe
    {
        void Set_Appserver(string valueA, string valueB);
        int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError);
        int Generic(object pDataIN, out object pDataOUT);
        DateTime BuscarFechaServidor();
        void ActualizarSalidas(string pStCodProg);
        void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT);
        int GenerarRMT(object pDataIN);
        void AsignaEmpresa(object pDataIN);
        int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError);
        int EnviarCorreo(object pDataIn, out object pDataOut, out string pStError);
    }
}
