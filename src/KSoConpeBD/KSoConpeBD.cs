using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.ServiceModel;
using KSoConpeBD.ServiceReference;
using KactusDiscovery;

namespace KSoConpeBD
{
    /// <summary>
    /// COM-facing wrapper over the WCF channel in com. Each member forwards one call and turns
    /// failures into COMException, so COM clients get an error result instead of a .NET exception.
    /// Set_Appserver must run first, because com is null until then.
    /// </summary>
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [ProgId("KSoConpeBD.KSoConpe")]
    [Guid("FF23CBDF-FD3A-4116-8BEC-8A6BDF8C80DA")]
    public class KSoConpe : IKSoConpe, Midas.IAppServer, IDisposable
    {
        /// <summary>
        /// Session channel to the server. Every Set_Appserver call replaces it, including the one
        /// inside InicializaServer.
        /// </summary>
        private IKSoConpeWCF com;

        /// <summary>
        /// Input of the last ProgramLogin call, kept so that InicializaServer can log in again with
        /// the same values.
        /// </summary>
        private object g_data_in;
        private object g_data_out;
        private string g_Txterror;
        /// <summary>
        /// Endpoint values of the last Set_Appserver call, reused when the channel is rebuilt.
        /// </summary>
        private string g_appServer = null;
        private string g_serviceName = null;

        /// <summary>
        /// Apply mechod through that the client request the server for insert, delete or update.
        /// </summary>
        /// <param name="ProviderName">Provider Name</param>
        /// <param name="Delta">Delta row</param>
        /// <param name="MaxErrors">Max Errors</param>
        /// <param name="ErrorCount">Error count</param>
        /// <param name="OwnerData">Owner data</param>
        /// <returns>Server result, or DBNull when the server returns nothing</returns>
        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            object retVal;
            
            try
            {
                retVal = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);

                // A null result is returned as DBNull, which COM receives as a Null variant rather
                // than an empty reference.
                if (retVal == null)
                {
                    return DBNull.Value;
                }
                else
                {
                    return retVal;
                }
            }
            catch (FaultException wsfault)
            {
                // A fault carries the server-side error, and only its message reaches the COM
                // caller.
                throw new COMException(wsfault.Message);
            }
            catch (CommunicationException)
            {
                // A communication failure is treated as a lost session. The channel is rebuilt,
                // the client logs in again, and the call is retried once. An exception from this
                // retry is thrown inside the catch, so the sibling catch clauses do not see it and
                // it leaves unwrapped.
                InicializaServer();
                retVal = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (retVal == null)
                {
                    return DBNull.Value;
                }
                else
                {
                    return retVal;
                }
            }
            catch (TimeoutException csfault)
            {
                throw new COMException(csfault.GetType().FullName + "  " + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        /// <summary>
        /// Method to execute query to database
        /// </summary>
        /// <param name="ProviderName">Provider Name</param>
        /// <param name="Count">Max number of rows retrived from database</param>
        /// <param name="RecsOut">Number of registers obtained</param>
        /// <param name="Options">Optione to return results</param>
        /// <param name="CommandText">Sql query to execute</param>
        /// <param name="Params">Variable aditional</param>
        /// <param name="OwnerData">Variable aditional</param>
        /// <returns>Recordset</returns>
        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
        {
            // The contract always receives a string here, never null.
            if (CommandText == null)
            {
                CommandText = "";
            }

            // Params is normalised to an object[] for the contract. DBNull becomes {""}, an
            // object[] passes through unchanged, and any other value v becomes {v}.
            if (Params is DBNull)
            {
                Params = "";
            }

            object[] arrParams;

            if ((Params is object[]) & !(Params is System.DBNull))
            {
                arrParams = ((object[])Params);
            }
            else
            {
                arrParams = new object[1];
                arrParams[0] = Params;
            }

            try
            {
                object rObject = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref arrParams, ref OwnerData);
                // After every return the caller's Params is "". Whatever the server wrote back
                // into arrParams is not handed to the caller.
                Params = "";
                return rObject;
            }
            catch (FaultException wsfault)
            {
                throw new COMException(wsfault.Message);
            }
            catch (CommunicationException)
            {
                // Same single reconnect and retry as in AS_ApplyUpdates, and Params is also reset
                // to "" afterwards.
                InicializaServer();
                object rObject = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref arrParams, ref OwnerData);
                Params = "";
                return rObject;
            }
            catch (TimeoutException csfault)
            {
                throw new COMException(csfault.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        /// <summary>
        /// This method allows to do not contemplate in the explorer the server interface
        /// </summary>
        /// <param name="ProviderName">Provider name</param>
        /// <param name="Data">Custom Parameters</param>
        public object AS_DataRequest(string ProviderName, object Data)
        {
            object[] vntLista;

            // Any Data that is not DBNull must be an object[]. The cast sits outside the try, so a
            // wrong type throws InvalidCastException rather than COMException.
            if (!(Data is System.DBNull))
            {
                vntLista = (object[])Data;
            }
            else
            {
                vntLista = new object[1];
                vntLista[0] = "";
            }

            try
            {
                return com.AS_DataRequest(ProviderName, vntLista);
            }
            catch (FaultException wsfault)
            {
                throw new COMException(wsfault.Message);
            }
            catch (CommunicationException)
            {
                // Reconnect and retry once, as in AS_ApplyUpdates.
                InicializaServer();
                return com.AS_DataRequest(ProviderName, vntLista);
            }
            catch (TimeoutException csfault)
            {
                throw new COMException(csfault.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        /// <summary>
        /// Metodo que se conecta desde el cliente para hacer la petición correspondiente al servidor
        /// </summary>
        /// <returns>Vector indicando proveedores disponibles</returns>
        public object AS_GetProviderNames()
        {
            try
            {
                return com.AS_GetProviderNames();
            }
            catch (FaultException wsfault)
            {
                throw new COMException(wsfault.Message);
            }
            catch (CommunicationException)
            {
                // Reconnect and retry once, as in AS_ApplyUpdates.
                InicializaServer();
                return com.AS_GetProviderNames();
            }
            catch (TimeoutException csfault)
            {
                throw new COMException(csfault.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        /// <summary>
        /// Metodo para obtener los parametros
        /// </summary>
        /// <param name="ProviderName">Nombre que identifica el proovederdor de servicios</param>
        /// <param name="OwnerData">parametro adicional</param>
        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            try
            {
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (FaultException wsfault)
            {
                throw new COMException(wsfault.Message);
            }
            catch (CommunicationException)
            {
                // Reconnect and retry once, as in AS_ApplyUpdates.
                InicializaServer();
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (TimeoutException csfault)
            {
                throw new COMException(csfault.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        /// <summary>
        /// Metodo para identificar que proovedor se invoca
        /// </summary>
        /// <param name="ProviderName">Nombre que identifica el proveedor de servicios que presta el servidor</param>
        /// <param name="Row">Parametros entrantes </param>
        /// <param name="RequestType">Tipo de accion a realizar 2 = Insert, 3 = Update, 4 = Delete</param>
        /// <param name="OwnerData">Parametro adicional</param>
        /// <returns>Los datos solicitados</returns>
        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            try
            {
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (FaultException wsfault)
            {
                throw new COMException(wsfault.Message);
            }
            catch (CommunicationException)
            {
                // Reconnect and retry once, as in AS_ApplyUpdates.
                InicializaServer();
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (TimeoutException csfault)
            {
                throw new COMException(csfault.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        /// <summary>
        /// Metodo para ejecutar consultas SQL
        /// </summary>
        /// <param name="ProviderName">Nombre del registro</param>
        /// <param name="CommandText">Sql</param>
        /// <param name="Params">Parametro de salida</param>
        /// <param name="OwnerData">Parametro de salida</param>
        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            // No reconnect here. A communication failure reaches the caller as a COMException and
            // the call is not retried.
            try
            {
                com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);
            }
            catch (FaultException wsfault)
            {
                throw new COMException(wsfault.Message);
            }
            catch (CommunicationException csfault)
            {
                throw new COMException(csfault.Message);
            }
            catch (TimeoutException csfault)
            {
                throw new COMException(csfault.GetType().FullName + Message);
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
                object[] pDataOUT;
                int rLoginOK;

                // Stored before the remote call, so a later reconnect replays these values even if
                // this login fails.
                g_data_in = p_data_in;

                // p_data_in must be an object[]. Any other type fails the cast and reaches the
                // last catch as a COMException.
                rLoginOK = com.ProgramLogin((object[])p_data_in, out pDataOUT, out p_txtError);
                p_data_out = pDataOUT;
                return rLoginOK;
            }
            catch (FaultException wsfault)
            {
                throw new COMException(wsfault.Message);
            }
            catch (CommunicationException csfault)
            {
                if (((IClientChannel)com).State != CommunicationState.Opened)
                {
                    throw new COMException(csfault.Message);
                }
                else
                {
                    throw new COMException(csfault.Message);
                }
            }
            catch (TimeoutException csfault)
            {
                p_data_out = 0;
                p_txtError = csfault.Message;
                return 0;
            }
            catch (Exception e)
            {
                throw new COMException(e.Message);
            }
        }

        /// <summary>
        /// From here on no member reconnects. A communication failure or timeout reaches the caller
        /// as a COMException carrying Message.
        /// </summary>
        public int Generic(object pDataIN, out object pDataOUT)
        {
            object[] pDatosIN;

            // DBNull is sent as {""}. Any other value must be an object[], and because the cast
            // comes before the try, a wrong type escapes as InvalidCastException.
            if (pDataIN is System.DBNull)
            {
                pDatosIN = new object[1];
                pDatosIN[0] = "";
            }
            else
            {
                pDatosIN = (object[])pDataIN;
            }
            try
            {
                object[] pDatosOUT;

                int rGenericOK = com.Generic(pDatosIN, out pDatosOUT);
                pDataOUT = pDatosOUT;
                return rGenericOK;
            }
            catch (FaultException wsfault)
            {
                throw new COMException(wsfault.Message);
            }
            catch (CommunicationException csfault)
            {
                throw new COMException(csfault.GetType().FullName + Message);
            }
            catch (TimeoutException csfault)
            {
                throw new COMException(csfault.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        /// <summary>
        /// Metodo para devolver la fecha actual
        /// </summary>
        public DateTime BuscarFechaServidor()
        {
            try
            {
                return com.BuscarFechaServidor();
            }
            catch (FaultException wsfault)
            {
                throw new COMException(wsfault.Message);
            }
            catch (CommunicationException csfault)
            {
                throw new COMException(csfault.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException csfault)
            {
                throw new COMException(csfault.GetType().FullName + "  " + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        /// <summary>
        /// Metodo para actualizar las salidas de un programa
        /// </summary>
        /// <param name="pStCodProg">Codigo de programa</param>
        public void ActualizarSalidas(string pStCodProg)
        {
            try
            {
                com.ActualizarSalidas(pStCodProg);
            }
            catch (FaultException wsfault)
            {
                throw new COMException(wsfault.Message);
            }
            catch (CommunicationException csfault)
            {
                throw new COMException(csfault.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException csfault)
            {
                throw new COMException(csfault.GetType().FullName + "  " + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        /// <summary>
        /// Metodo para devolver el path de un archivo
        /// </summary>
        /// <param name="pArrPrograma">Parametros de entrada</param>
        /// <param name="pStParams">Parametros de salida</param>
        /// <param name="pStTipUsua">Tipo de usuario: E=empleado,I=Instructor,A=Administrador</param>
        /// <param name="pStCodUsua">Numero del empleado, si es instructor el numero de invitado si es administarodr no se envía</param>
        /// <param name="pDataOUT">Variable en la que se devuelve un vector con el path del archivo</param>
        public void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT)
        {
            try
            {
                object[] pDatosOUT;

                com.BuscarPathProgramaArreglo((object[])pArrPrograma, pStParams, pStTipUsua, pStCodUsua, out pDatosOUT);
                pDataOUT = pDatosOUT;
            }
            catch (FaultException wsfault)
            {
                throw new COMException(wsfault.Message);
            }
            catch (CommunicationException csfault)
            {
                throw new COMException(csfault.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException csfault)
            {
                throw new COMException(csfault.GetType().FullName + "  " + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        /// <summary>
        /// Metodo para Generar un evento en RMT
        /// </summary>
        /// <param name="pDataIN">PDataIN vector que contiene :</param>
        public int GenerarRMT(object pDataIN)
        {
            try
            {
                return com.GenerarRMT((object[])pDataIN);
            }
            catch (FaultException wsfault)
            {
                throw new COMException(wsfault.Message);
            }
            catch (CommunicationException csfault)
            {
                throw new COMException(csfault.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException csfault)
            {
                throw new COMException(csfault.GetType().FullName + "  " + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        /// <summary>
        /// Metodo para Asigna empresa
        /// </summary>
        /// <param name="pDataIN">PDataIN vector que contiene :</param>
        public void AsignaEmpresa(object pDataIN)
        {
            try
            {
                com.AsignaEmpresa((object[])pDataIN);
            }
            catch (FaultException wsfault)
            {
                throw new COMException(wsfault.Message);
            }
            catch (CommunicationException csfault)
            {
                throw new COMException(csfault.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException csfault)
            {
                throw new COMException(csfault.GetType().FullName + "  " + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        /// <summary>
        /// Metodo para EjecutarSQL
        /// </summary>
        /// <param name="pDataIN">pDataIN vector que contiene</param>
        /// <param name="pDataOUT">variable para retornar resultados de consultasql</param>
        /// <param name="pStError">variable para retornar mensaje de error</param>
        /// <returns>El codigo de ejecucion</returns>
        public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
        {
            try
            {
                object[] pDatosOUT;

                int rEjecutarSQL = com.EjecutarSQL((object[])pDataIN, out pDatosOUT, out pStError);
                pDataOUT = pDatosOUT;
                return rEjecutarSQL;
            }
            catch (FaultException wsfault)
            {
                throw new COMException(wsfault.Message);
            }
            catch (CommunicationException csfault)
            {
                throw new COMException(csfault.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException csfault)
            {
                throw new COMException(csfault.GetType().FullName + "  " + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        /// <summary>
        /// Appended to timeout and most communication errors in place of the exception's own text.
        /// It tells the user to log in again after inactivity.
        /// </summary>
        string Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";

        /// <summary>
        /// Constructor de la clase
        /// </summary>
        public KSoConpe()
        {
        }

        /// <summary>
        /// Re-establishes a lost session. The channel is rebuilt first because ProgramLogin runs on
        /// com. The contract requires a session, so the new channel is a new server session and
        /// must log in before the original call is retried.
        /// </summary>
        private void InicializaServer()
        {
            // Se vuelven a configurar los parametros del appserver 
            Set_Appserver(g_appServer, g_serviceName);
            // Se vuelve a loguear porque se perdio la sesión 
            if (ProgramLogin(g_data_in, out g_data_out, out g_Txterror) != 0)
            {
                // Login code 0 means success. Any other code stops the retry and reports the
                // server's error text instead.
                throw new COMException(g_Txterror);
            }
        }

        /// <summary>
        /// Metodo para asignar los valores del appserver y crear el Channel
        /// </summary>
        public void Set_Appserver(string appServer, string serviceName)
        {
            // Saved before the channel is built so that InicializaServer can rebuild it against
            // the same endpoint.
            g_appServer = appServer;
            g_serviceName = serviceName;

            // Every call builds a new factory and channel.
            com = new ServiceWrapper<IKSoConpeWCF>(appServer, serviceName).Channel;
        }

        /// <summary>
        /// Manejador de la falla del Channel
        /// </summary>
        private void OnChannelFaulted(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Metodo para dejar el Channel en un estado correcto de finalizado para una nueva instancia de invocación.
        /// </summary>
        public void Dispose()
        {
            //Se verifica que el Channel(com) esté creado
            if (com != null)
            {
                //Se verifica que el channel(com) este faulted
                if (((IClientChannel)com).State == CommunicationState.Faulted)
                {
                    //Si el channel(com) está faulted se aborta el Channel
                    ((IClientChannel)com).Abort();
                }
                else
                {
                    //Si el channel(com) está ok se cierra el Channel
                    ((ICommunicationObject)com).Close();
                }
            }
        }
    }
}
