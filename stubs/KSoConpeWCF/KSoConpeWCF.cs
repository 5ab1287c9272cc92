// Stand-in for the Kactus application server behind ServiceReference.IKSoConpeWCF (a server
// that can't be had here): a plain net.tcp ServiceHost, run with Mono, that answers each
// operation from its input and a SQLite file. Sign-in is a plain stand-in: no password store.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;
using System.Xml;
using KSoConpeBD.ServiceReference;
using Mono.Data.Sqlite;

namespace KSoConpeWCF
{
    // Sin IncludeExceptionDetailInFaults, Mono cambia el mensaje de cada FaultException por uno generico
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, IncludeExceptionDetailInFaults = true)]
    public class KSoConpeWCF : IKSoConpeWCF
    {
        private static string g_dbFile;

        private string g_user;
        private string g_company;

        /// <summary>
        /// Inicia el servidor: KSoConpeWCF.exe PUERTO SERVICIO ARCHIVO_BD
        /// </summary>
        public static void Main(string[] args)
        {
            g_dbFile = Path.GetFullPath(args[2]);

            ServiceHost host = new ServiceHost(typeof(KSoConpeWCF));
            ServiceEndpoint endpoint = host.AddServiceEndpoint(typeof(IKSoConpeWCF), new NetTcpBinding(SecurityMode.None), "net.tcp://localhost:" + args[0] + "/" + args[1]);

            endpoint.EndpointBehaviors.Add(new FaultRelatesToBehavior());
            // Mono ignora [ServiceKnownType] en operaciones sincronas: se agrega object[] en cada operacion
            foreach (OperationDescription operation in endpoint.Contract.Operations)
            {
                operation.Behaviors.Remove<DataContractSerializerOperationBehavior>();
                operation.Behaviors.Add(new KnownArrayBehavior(operation));
            }

            host.Open();
            Console.WriteLine("KSoConpeWCF listening on " + endpoint.Address);
            System.Threading.Thread.Sleep(System.Threading.Timeout.Infinite);
        }

        /// <summary>
        /// Ejecuta una sentencia SQL con parametros posicionales y devuelve las filas leidas
        /// </summary>
        private static object[] Sql(string sql, IEnumerable<object> pars, int count, out int changed)
        {
            using (SqliteConnection con = new SqliteConnection("Data Source=" + g_dbFile))
            using (SqliteCommand cmd = new SqliteCommand(sql, con))
            {
                con.Open();
                foreach (object value in (pars ?? new object[0]).Take(sql.Count(c => c == '?')))
                {
                    cmd.Parameters.Add(new SqliteParameter { Value = value ?? DBNull.Value });
                }

                List<object> rows = new List<object>();

                using (SqliteDataReader reader = cmd.ExecuteReader())
                {
                    while ((count < 0 || rows.Count < count) && reader.Read())
                    {
                        object[] row = new object[reader.FieldCount];
                        reader.GetValues(row);
                        rows.Add(row.Select(v => v is DBNull ? null : v).ToArray());
                    }
                    changed = reader.RecordsAffected;
                }
                return rows.ToArray();
            }
        }

        private static object[] Sql(string sql, params object[] pars)
        {
            int changed;
            return Sql(sql, pars, -1, out changed);
        }

        private static string InsertSql(string table, int count)
        {
            return "INSERT INTO " + table + " VALUES (" + string.Join(",", Enumerable.Repeat("?", count)) + ")";
        }

        private void CheckLogin()
        {
            if (g_user == null)
            {
                throw new FaultException("La sesion no ha ingresado: llame primero a ProgramLogin");
            }
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            pDataOUT = new object[0];
            if (string.IsNullOrEmpty(pDataIN[4] as string) || string.IsNullOrEmpty(pDataIN[5] as string))
            {
                pStError = "Usuario o clave vacios";
                return 1;
            }
            g_user = (string)pDataIN[4];
            g_company = pDataIN[1] as string;
            pDataOUT = new object[] { g_user, g_company };
            pStError = "";
            return 0;
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            CheckLogin();
            int changed;
            object[] rows = Sql(CommandText == "" ? "SELECT * FROM " + ProviderName : CommandText, Params, Count, out changed);
            RecsOut = rows.Length;
            return rows;
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            CheckLogin();
            Sql(CommandText, Params as object[] ?? new[] { Params });
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            CheckLogin();
            ErrorCount = 0;
            foreach (object[] row in (object[])Delta)
            {
                try
                {
                    Sql(InsertSql(ProviderName, row.Length), row);
                }
                catch (SqliteException)
                {
                    ErrorCount++;
                }
            }
            return null;
        }

        public object AS_GetProviderNames()
        {
            CheckLogin();
            return Sql("SELECT name FROM sqlite_master WHERE type = 'table' ORDER BY name").Select(r => ((object[])r)[0]).ToArray();
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            CheckLogin();
            return Sql("PRAGMA table_info(" + ProviderName + ")").Select(r => ((object[])r)[1]).ToArray();
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            CheckLogin();
            object[] row = (object[])Row;
            object dummy = null;
            object[] columns = (object[])AS_GetParams(ProviderName, ref dummy);
            string sql;

            if (RequestType == 2)
            {
                sql = InsertSql(ProviderName, row.Length);
            }
            else if (RequestType == 3)
            {
                sql = "UPDATE " + ProviderName + " SET " + string.Join(",", columns.Take(row.Length).Select(c => c + " = ?")) + " WHERE " + columns[0] + " = ?";
                row = row.Concat(new[] { row[0] }).ToArray();
            }
            else if (RequestType == 4)
            {
                sql = "DELETE FROM " + ProviderName + " WHERE " + columns[0] + " = ?";
            }
            else
            {
                throw new FaultException("RequestType no soportado: " + RequestType);
            }

            int changed;
            Sql(sql, row, -1, out changed);
            return changed;
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            CheckLogin();
            return new object[] { ProviderName }.Concat(Data).ToArray();
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            CheckLogin();
            pDataOUT = new object[] { pDataIN[0], g_user, g_company };
            return 0;
        }

        public DateTime BuscarFechaServidor()
        {
            CheckLogin();
            return DateTime.Now;
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            CheckLogin();
            Sql("CREATE TABLE IF NOT EXISTS SALIDAS (programa TEXT, usuario TEXT, fecha TEXT);" +
                "INSERT INTO SALIDAS VALUES (?, ?, ?)", pStCodProg, g_user, DateTime.Now.ToString("s"));
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            CheckLogin();
            pDataOUT = pArrPrograma.Select(code => (object)Path.Combine(Path.GetDirectoryName(g_dbFile), pStTipUsua, pStCodUsua, code.ToString())).ToArray();
        }

        public int GenerarRMT(object[] pDataIN)
        {
            CheckLogin();
            object[] rows = Sql("CREATE TABLE IF NOT EXISTS RMT (id INTEGER PRIMARY KEY, evento TEXT);" +
                "INSERT INTO RMT (evento) VALUES (?); SELECT last_insert_rowid()", string.Join("|", pDataIN));
            return Convert.ToInt32(((object[])rows[0])[0]);
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            CheckLogin();
            g_company = pDataIN[0] as string;
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            CheckLogin();
            try
            {
                pDataOUT = Sql((string)pDataIN[0], pDataIN.Skip(1).ToArray());
                pStError = "";
                return 0;
            }
            catch (SqliteException e)
            {
                pDataOUT = new object[0];
                pStError = e.Message;
                return 1;
            }
        }
    }

    /// <summary>
    /// Serializador de cada operacion con object[] como tipo conocido
    /// </summary>
    public class KnownArrayBehavior : DataContractSerializerOperationBehavior
    {
        public KnownArrayBehavior(OperationDescription operation) : base(operation)
        {
        }

        public override XmlObjectSerializer CreateSerializer(Type type, string name, string ns, IList<Type> knownTypes)
        {
            return new DataContractSerializer(type, name, ns, knownTypes.Concat(new[] { typeof(object[]) }));
        }
    }

    /// <summary>
    /// Mono envia los FaultException sin RelatesTo: se le pone el MessageId de la peticion para que el cliente los reciba
    /// </summary>
    public class FaultRelatesToBehavior : IEndpointBehavior, IDispatchMessageInspector
    {
        public void ApplyDispatchBehavior(ServiceEndpoint endpoint, EndpointDispatcher endpointDispatcher)
        {
            endpointDispatcher.DispatchRuntime.MessageInspectors.Add(this);
        }

        public object AfterReceiveRequest(ref Message request, IClientChannel channel, InstanceContext instanceContext)
        {
            return request.Headers.MessageId;
        }

        public void BeforeSendReply(ref Message reply, object correlationState)
        {
            if (reply.Headers.RelatesTo == null)
            {
                reply.Headers.RelatesTo = (UniqueId)correlationState;
            }
        }

        public void AddBindingParameters(ServiceEndpoint endpoint, BindingParameterCollection bindingParameters)
        {
        }

        public void ApplyClientBehavior(ServiceEndpoint endpoint, ClientRuntime clientRuntime)
        {
        }

        public void Validate(ServiceEndpoint endpoint)
        {
        }
    }
}
