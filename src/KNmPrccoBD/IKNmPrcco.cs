/*
 * Declares the COM-visible contract, under a fixed interface GUID, that COM clients use for login,
 * generic data calls, the server date, SQL execution and the other program operations listed
 * below.
 */
namespace KNmPrccoBD
{
    using System.Runtime.InteropServices;

    [ComVisible(true)]
    [Guid("4ECBE027-E0E9-406D-A8E8-99D938A78645")]
    public interface IKNmPrcco
    {
        #region Public Methods and Operators

        /// <summary>
        /// In the implementation this must be called first, because it builds the service channel
        /// that every other member uses.
        /// </summary>
        void Set_Appserver(string pStServidor, string pStPuerto);
        
        int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError);

        int Generic(object pDataIN, out object pDataOUT);

        System.DateTime BuscarFechaServidor();

        void ActualizarSalidas(string pStCodProg);

        void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua,out object pDataOUT);

        int GenerarRMT(object pDataIN);

        void AsignaEmpresa(object pDataIN);

        int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError);

        #endregion
    }
}
