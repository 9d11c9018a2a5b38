// Stand-in for the application server, which can't be had here. It hosts the bridge's own
// contract IKactusService over net.tcp and answers from one in-memory SQLite database.
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using KactusBridge.ServiceReference;
using KactusDiscovery;
using Mono.Data.Sqlite;

namespace AppServer
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, IncludeExceptionDetailInFaults = true)]
    public class KactusService : IKactusService
    {
        static readonly SqliteConnection Db = new SqliteConnection("Data Source=:memory:");
        static string Password;

        string user;
        object company;

        static void Main(string[] args)
        {
            var host = Open(args[0], args[1]);
            Console.WriteLine("AppServer listening on " + args[0]);
            Console.In.ReadToEnd();
            host.Close();
        }

        public static ServiceHost Open(string address, string password)
        {
            lock (Db)
            {
                if (Db.State != System.Data.ConnectionState.Open)
                {
                    Db.Open();
                    Query("CREATE TABLE salidas(programa, usuario)");
                    Query("CREATE TABLE programas(codigo, ruta)");
                }
            }
            Password = password;
            var host = new ServiceHost(typeof(KactusService));
            var endpoint = host.AddServiceEndpoint(typeof(IKactusService), new NetTcpBinding(SecurityMode.None), address);
            KnownTypesSerializerBehavior.ApplyTo(endpoint.Contract);
            host.Open();
            return host;
        }

        /// <summary>Runs sql with args bound to its ? in order; returns at most max rows (all when max is negative).</summary>
        static object[] Query(string sql, IEnumerable<object> args = null, int max = -1)
        {
            lock (Db)
            {
                using (var command = Db.CreateCommand())
                {
                    command.CommandText = sql;
                    foreach (var arg in args ?? new object[0])
                        command.Parameters.Add(new SqliteParameter { Value = arg });
                    var rows = new List<object>();
                    using (var reader = command.ExecuteReader())
                    {
                        while ((max < 0 || rows.Count < max) && reader.Read())
                        {
                            var row = new object[reader.FieldCount];
                            for (int i = 0; i < row.Length; i++)
                                row[i] = reader.IsDBNull(i) ? null : reader.GetValue(i);
                            rows.Add(row);
                        }
                    }
                    return rows.ToArray();
                }
            }
        }

        static string Table(string name)
        {
            return "\"" + name.Replace("\"", "\"\"") + "\"";
        }

        static string FirstColumn(string table)
        {
            return Table((string)((object[])Query("PRAGMA table_info(" + Table(table) + ")")[0])[1]);
        }

        void CheckLogin()
        {
            if (user == null)
                throw new FaultException("There is no login on this session");
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            if (!Equals(pDataIN[1], Password))
            {
                pDataOUT = new object[0];
                pStError = "Login refused for user " + pDataIN[0];
                return 1;
            }
            user = (string)pDataIN[0];
            pDataOUT = new object[] { user };
            pStError = "";
            return 0;
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            CheckLogin();
            company = pDataIN[0];
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            CheckLogin();
            pDataOUT = new object[] { user, company }.Concat(pDataIN).ToArray();
            return pDataIN.Length;
        }

        public DateTime BuscarFechaServidor()
        {
            CheckLogin();
            return DateTime.Now;
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            CheckLogin();
            try
            {
                pDataOUT = Query((string)pDataIN[0], pDataIN.Skip(1));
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

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            CheckLogin();
            var rows = Query(CommandText != "" ? CommandText : "SELECT * FROM " + Table(ProviderName), Params, Count);
            RecsOut = rows.Length;
            return rows;
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            CheckLogin();
            Query(CommandText, Params as object[] ?? new[] { Params });
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            CheckLogin();
            var errors = new List<object>();
            foreach (object[] row in (object[])Delta)
            {
                try
                {
                    Query("INSERT INTO " + Table(ProviderName) + " VALUES (" + string.Join(",", row.Select(v => "?")) + ")", row);
                }
                catch (SqliteException e)
                {
                    errors.Add(e.Message);
                }
            }
            ErrorCount = errors.Count;
            return errors.Count == 0 ? null : errors.ToArray();
        }

        public object AS_GetProviderNames()
        {
            CheckLogin();
            return string.Join(";", Query("SELECT name FROM sqlite_master WHERE type = 'table'").Select(r => ((object[])r)[0]));
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            CheckLogin();
            return Query("PRAGMA table_info(" + Table(ProviderName) + ")").Select(r => ((object[])r)[1]).ToArray();
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            CheckLogin();
            return Query("SELECT * FROM " + Table(ProviderName) + " WHERE " + FirstColumn(ProviderName) + " = ?", new[] { Row }, 1).FirstOrDefault();
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            CheckLogin();
            var all = Equals(Data[0], "");
            var where = all ? "" : " WHERE " + FirstColumn(ProviderName) + " = ?";
            return ((object[])Query("SELECT count(*) FROM " + Table(ProviderName) + where, Data.Take(all ? 0 : 1))[0])[0];
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            CheckLogin();
            Query("INSERT INTO salidas VALUES (?, ?)", new object[] { pStCodProg, user });
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            CheckLogin();
            pDataOUT = pArrPrograma.Select(codigo => ((object[])Query("SELECT ruta FROM programas WHERE codigo = ?", new[] { codigo }, 1).FirstOrDefault() ?? new object[] { "" })[0]).ToArray();
        }

        public int GenerarRMT(object[] pDataIN)
        {
            CheckLogin();
            return pDataIN.Length;
        }
    }
}
