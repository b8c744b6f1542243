using System;
using System.Runtime.InteropServices;
using Midas;
using System.ServiceModel;
using System.ServiceModel.Description;
using KBpDecomBD.ServiceReference;

namespace KBpDecomBD
{
    [Guid("80A0E4A8-BBEF-4C4D-8F8A-6B8176AEB8FC")]
    [ComVisible(true)]
    public interface IKBpDecom
    {
        /// <summary>
        /// Must be called first. It builds the channel, and its arguments are stored so the channel
        /// can be rebuilt after a failure.
        /// </summary>
        void Set_Appserver(string valueA, string valueB);
        int ProgramLogin(object p_data_in, out Object p_data_out, out string p_txtError);
        int Generic(object pDataIN, out Object pDataOUT);
        DateTime BuscarFechaServidor();
        void ActualizarSalidas(String pStCodProg);
        void BuscarPathProgramaArreglo(Object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out Object pDataOUT);
        int GenerarRMT(object pDataIN);
        void AsignaEmpresa(object pDataIN);
        int EjecutarSQL(object pDataIN, out Object pDataOUT, out String pStError);
        int Procesar(Object pDataIn, out Object pDataOut, out String pStError);
        int Progreso(Object pDataIn, out Object pDataOut, out String pStError);
    }

    [Guid("03969A32-E845-49C4-A0A4-15845A6C4A7F")]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [ComVisible(true)]
    [ProgId("KBpDecomBD.KBpDecom")]
    public class KBpDecom : IKBpDecom, IAppServer, IDisposable
    {
        private IKBpDecomWCF com;
        private object g_data_in;
        private object g_data_out;
        private string g_Txterror;
        private string g_valueA;
        private string g_valueB;

        /// <summary>
        /// This text is added to the exception type name in the COMException raised for timeouts
        /// and, in some methods, for communication failures. It tells the user to log in again.
        /// </summary>
        private string Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";

        public KBpDecom()
        {
        }

        /// <summary>
        /// Rebuilds the channel with the last Set_Appserver arguments and logs in again with the
        /// last ProgramLogin input. The recovery paths call this before they repeat a call once.
        /// </summary>
        private void InicializaServer()
        {
            // The channel has to be rebuilt before the login, because ProgramLogin is sent over
            // the new channel held in com.
            Set_Appserver(g_valueA, g_valueB);

            // ProgramLogin returns 0 with 0 in p_data_out after a communication failure or
            // timeout, so that is turned into a COMException here, as is a return value of 1.
            // Calling this before ProgramLogin has run once passes a null g_data_in to the login.
            if (ProgramLogin(g_data_in, out g_data_out, out g_Txterror) == 1 || g_data_out is int)
                throw new COMException(g_Txterror);
        }

        public void Set_Appserver(string valueA, string valueB)
        {
            g_valueA = valueA;
            g_valueB = valueB;

            // The earlier channel is aborted before the proxy is replaced, so its session does not
            // stay open.
            if (com != null)
                ((IClientChannel)com).Abort();
            com = new KactusDiscovery.ServiceWrapper<IKBpDecomWCF>(valueA, valueB).Channel;
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            object result;
            try
            {
                result = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);

                // A null result becomes DBNull.Value, so the COM caller receives an empty value
                // and not a null reference.
                if (result == null)
                    return DBNull.Value;

                return result;
            }
            catch (FaultException f)
            {
                throw new COMException(f.Message);
            }
            catch (CommunicationException e)
            {
                // Only a CommunicationException leads to rebuilding the channel and logging in
                // again with the last values. The call is then retried once. If the retry fails,
                // the exception leaves this method as it is, because it is not caught a second time.
                InicializaServer();
                var returnValue = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (returnValue == null)
                    return DBNull.Value;

                return returnValue; 
            }
            catch (TimeoutException te)
            {
                // The server may already have applied the delta, so a timeout is not retried. It is
                // reported with the inactivity Message.
                throw new COMException(te.GetType().FullName + this.Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        /// <summary>
        /// A null CommandText is replaced with "" before it is sent.
        /// </summary>
        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
        {
            if (CommandText == null)
                CommandText = "";

            // A DBNull from COM becomes "", so it is sent below as a one-element array and not as
            // DBNull.
            if (Params is DBNull)
            {
                Params = "";
            }

            object[] aParams;
            // A bare scalar is wrapped in a one-element array, because the service contract takes
            // object[] for Params.
            if (Params is object[])
            {
                aParams = (object[])Params;
            }
            else
            {
                aParams = new object[1];
                aParams[0] = Params;
            }

            try
            {
                object result = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref aParams, ref OwnerData);

                // The caller's Params is reset to "" after every successful call. Any values the
                // service wrote back into aParams are not passed on.
                Params = "";
                return result;
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                InicializaServer();
                object result = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref aParams, ref OwnerData);
                Params = "";
                return result;
            }
            catch (TimeoutException te)
            {
                InicializaServer();
                object result = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref aParams, ref OwnerData);
                Params = "";
                return result;
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message); 
            }


        }

        public object AS_DataRequest(string ProviderName, Object Data)
        {
            object[] objData;
            // Any value that is not DBNull is cast directly to object[]. A null is sent as it is.
            if (!(Data is DBNull))
            {
                // The cast runs outside the try block, so a failed cast is raised as an
                // InvalidCastException and not as a COMException.
                objData = (object[])Data;                
            }
            else
            {
                objData = new object[1];
                objData[0] = "";
            }

            try
            {
                return com.AS_DataRequest(ProviderName, objData);
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                InicializaServer();
                return com.AS_DataRequest(ProviderName, objData);
            }
            catch (TimeoutException te)
            {
                // For this call a timeout does not reconnect. It is reported with the inactivity
                // Message, so the user is asked to log in again.
                throw new COMException(te.GetType().FullName + this.Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message); 
            }
           
        }

        public Object AS_GetProviderNames()
        {
            try
            {
                return com.AS_GetProviderNames();
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                InicializaServer();
                return com.AS_GetProviderNames();
            }
            catch (TimeoutException te)
            {
                throw new COMException(te.GetType().FullName + this.Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
           
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            try
            {
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                InicializaServer();
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (TimeoutException te)
            {
                throw new COMException(te.GetType().FullName + this.Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message); 
            }

        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            try
            {
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                InicializaServer();
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
                
            }
            catch (TimeoutException te)
            {
                throw new COMException(te.GetType().FullName + this.Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message); 
            }
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            try
            {
                com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                // This call is never retried after a communication failure. The failure goes
                // straight to the caller as a COMException.
                throw new COMException(e.Message);
            }
            catch (TimeoutException te)
            {
                throw new COMException(te.GetType().FullName + this.Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message); 
            }
        }

        public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
        {
            try
            {
                // The input is stored before the cast and before the call. A later reconnect then
                // repeats this login, even if this call fails.
                g_data_in = p_data_in;

                object[] p_data_in2 = (object[])p_data_in;

                object[] pDataOut;
                int retorno = com.ProgramLogin(p_data_in2, out pDataOut, out p_txtError);
                p_data_out = pDataOut;
                return retorno;
            }
            catch (FaultException fe)
            {
                throw new COMException(fe.Message);
            }
            catch (CommunicationException ce)
            {
                // On a communication failure or timeout the caller gets 0, with the exception text
                // in p_txtError and 0 in p_data_out, and no COM error is raised. InicializaServer
                // tells a failed login by the 0 in p_data_out.
                p_data_out = 0;
                p_txtError = ce.Message;
                return 0;
            }
            catch (TimeoutException te)
            {
                p_data_out = 0;
                p_txtError = te.Message;
                return 0;
            }
            catch (Exception e)
            {
                throw new COMException(e.Message);
            }
        }

        public int Generic(object pDataIN, out object pDataOUT)
        {
            object[] p_DataIn;
            // DBNull is replaced with a one-element array holding "". Any other value must already
            // be an object[].
            if (pDataIN is DBNull)
            {
                p_DataIn = new object[1];
                p_DataIn[0] = "";
            }
            else
            {
                // The cast is outside the try block, so an input that is not an array is raised as
                // InvalidCastException and not as COMException.
                p_DataIn = (object[])pDataIN;      
            }

            try
            {
                object[] pDataOut;
                int retorno = com.Generic(p_DataIn, out pDataOut);
                pDataOUT = pDataOut;
                return retorno;
            }
            catch (FaultException fe)
            {
                throw new COMException(fe.Message);
            }
            catch (CommunicationException ce)
            {
                // Generic does not reconnect on a communication failure. Both kinds of channel
                // failure produce the inactivity message.
                throw new COMException(ce.GetType().FullName + this.Message);
            }
            catch (TimeoutException te)
            {
                throw new COMException(te.GetType().FullName + this.Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        public DateTime BuscarFechaServidor()
        {
            try
            {
                return com.BuscarFechaServidor();
            }
            catch (FaultException fe)
            {
                throw new COMException(fe.Message);
            }
            catch (CommunicationException ce)
            {
                // This method and the ones after it put two spaces between the type name and the
                // message. Earlier methods join the two with no separator.
                throw new COMException(ce.GetType().FullName + "  " + this.Message);
            }
            catch (TimeoutException te)
            {
                throw new COMException(te.GetType().FullName + "  " + this.Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message); 
            }

        }

        public void ActualizarSalidas(string pStCodProg)
        {
            try
            {
                com.ActualizarSalidas(pStCodProg);
            }
            catch (FaultException fe)
            {
                throw new COMException(fe.Message);
            }
            catch (CommunicationException ce)
            {
                throw new COMException(ce.GetType().FullName + "  " + this.Message);
            }
            catch (TimeoutException te)
            {
                throw new COMException(te.GetType().FullName + "  " + this.Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message); 
            }

        }

        public void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT)
        {
            try
            {
                object[] p_pArrPrograma = (object[])pArrPrograma;

                object[] p_pDataOut;
                com.BuscarPathProgramaArreglo(p_pArrPrograma, pStParams, pStTipUsua, pStCodUsua, out p_pDataOut);
                pDataOUT = p_pDataOut;
            }
            catch (FaultException fe)
            {
                throw new COMException(fe.Message);
            }
            catch (CommunicationException ce)
            {
                throw new COMException(ce.GetType().FullName + "  " + this.Message);
            }
            catch (TimeoutException te)
            {
                throw new COMException(te.GetType().FullName + "  " + this.Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        public int GenerarRMT(object pDataIN)
        {
            try
            {
                object[] p_DataIn = (object[])pDataIN;

                return com.GenerarRMT(p_DataIn);
            }
            catch (FaultException fe)
            {
                throw new COMException(fe.Message);
            }
            catch (CommunicationException ce)
            {
                throw new COMException(ce.GetType().FullName + "  " + this.Message);
            }
            catch (TimeoutException te)
            {
                throw new COMException(te.GetType().FullName + "  " + this.Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        public void AsignaEmpresa(object pDataIN)
        {
            try
            {
                object[] p_DataIn = (object[])pDataIN;

                com.AsignaEmpresa(p_DataIn);
            }
            catch (FaultException fe)
            {
                throw new COMException(fe.Message);
            }
            catch (CommunicationException ce)
            {
                throw new COMException(ce.GetType().FullName + "  " + this.Message);
            }
            catch (TimeoutException te)
            {
                throw new COMException(te.GetType().FullName + "  " + this.Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
        {
            try
            {
                object[] p_DataIn = (object[])pDataIN;

                object[] pDataOut;
                int retorno = com.EjecutarSQL(p_DataIn, out pDataOut, out pStError);
                pDataOUT = pDataOut;
                return retorno;
            }
            catch (FaultException fe)
            {
                throw new COMException(fe.Message);
            }
            catch (CommunicationException ce)
            {
                InicializaServer();
                // The retry casts the same input again and sends it over the new channel. The
                // retry is not guarded.
                object[] p_DataIn = (object[])pDataIN;
                object[] pDataOut;
                int retorno = com.EjecutarSQL(p_DataIn, out pDataOut, out pStError);
                pDataOUT = pDataOut;
                return retorno;
            }
            catch (TimeoutException te)
            {
                // The server may already have run the statement, so a timeout is not retried.
                throw new COMException(te.GetType().FullName + "  " + this.Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message); 
            }
        }

        public int Procesar(object pDataIn, out object pDataOut, out string pStError)
        {
            try
            {
                object[] p_DataIn = (object[])pDataIn;

                object[] pDataOut2;
                int retorno = com.Procesar(p_DataIn, out pDataOut2, out pStError);
                pDataOut = pDataOut2;
                return retorno;
            }
            catch (FaultException fe)
            {
                throw new COMException(fe.Message);
            }
            catch (CommunicationException ce)
            {
                // In Procesar, failures produce 0, an empty pDataOut of 0, and the exception text,
                // without any reconnect. Progreso below reconnects instead.
                pDataOut = 0;
                pStError = ce.Message;
                return 0;
            }
            catch (TimeoutException te)
            {
                pDataOut = 0;
                pStError = te.Message;
                return 0;
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        public int Progreso(object pDataIn, out object pDataOut, out string pStError)
        {
            try
            {
                object[] p_DataIn = (object[])pDataIn;

                object[] pDataOut2;
                int retorno = com.Progreso(p_DataIn, out pDataOut2, out pStError);
                pDataOut = pDataOut2;
                return retorno;
            }
            catch (FaultException fe)
            {
                throw new COMException(fe.Message);
            }
            catch (CommunicationException ce)
            {
                // Progreso reconnects and repeats the call once, the same as EjecutarSQL.
                InicializaServer();
                object[] p_DataIn = (object[])pDataIn;
                object[] pDataOut2;
                int retorno = com.Progreso(p_DataIn, out pDataOut2, out pStError);
                
                pDataOut = pDataOut2;
                return retorno;
            }
            catch (TimeoutException te)
            {
                InicializaServer();
                object[] p_DataIn = (object[])pDataIn;
                object[] pDataOut2;
                int retorno = com.Progreso(p_DataIn, out pDataOut2, out pStError);
               
                pDataOut = pDataOut2;
                return retorno;
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message); 
            }
        }

        private void OnChannelFaulted(object sender, EventArgs e)
        {
        }

        public void Dispose()
        {           
            // A faulted channel must be aborted, because Close on a faulted channel throws. Any
            // other state is closed normally.
            if (com != null)
            {
                if (((IClientChannel)com).State == CommunicationState.Faulted)
                {
                    ((IClientChannel)com).Abort();
                }
                else
                {
                    ((IClientChannel)com).Close();
                }
            }
        }
    }
}
