// Stand-in for the Kactus application server: the KNmPrccoWCF service over net.tcp, on one
// SQLite database in memory shared by all sessions, so that KNmPrcco can be run and tested here.
// Start: mono KNmPrccoWCF.exe PORT; it stops when its standard input ends.
namespace KNmPrccoWCF
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.IO;
    using System.Linq;
    using System.ServiceModel;
    using System.Xml;

    using KNmPrccoBD.ServiceReference;

    using Mono.Data.Sqlite;

    // Mono's dispatcher sends a fault's own message only with IncludeExceptionDetailInFaults.
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, IncludeExceptionDetailInFaults = true)]
    public class Servicio : IKNmPrccoWCF
    {
        #region Fields

        /// <summary>Where every call is written, one line each; a test may replace it.</summary>
        public static TextWriter Log = Console.Out;

        private static readonly SqliteConnection Base = new SqliteConnection("Data Source=:memory:");

        private string usuario;

        private string empresa;

        #endregion

        #region Host

        static Servicio()
        {
            Base.Open();
        }

        public static void Main(string[] args)
        {
            using (var _host = Abrir(int.Parse(args[0])))
            {
                Log.WriteLine("KNmPrccoWCF escucha en " + _host.Description.Endpoints[0].Address);
                Console.In.ReadToEnd();
            }
        }

        /// <summary>Hosts the service at net.tcp://localhost:PORT/KNmPrccoWCF, listening on loopback only.</summary>
        public static ServiceHost Abrir(int puerto)
        {
            var _host = new ServiceHost(typeof(Servicio));
            _host.AddServiceEndpoint(typeof(IKNmPrccoWCF), new NetTcpBinding(SecurityMode.None), "net.tcp://localhost:" + puerto + "/KNmPrccoWCF",
                new Uri("net.tcp://127.0.0.1:" + puerto + "/KNmPrccoWCF"));
            _host.Open();
            return _host;
        }

        #endregion

        #region Public Methods

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            Registrar("ProgramLogin", pDataIN);
            var _usuario = pDataIN?.Length > 1 ? Convert.ToString(pDataIN[0]) : "";
            var _clave = pDataIN?.Length > 1 ? Convert.ToString(pDataIN[1]) : "";
            if (_usuario == "" || _clave == "")
            {
                pDataOUT = new object[0];
                pStError = "Usuario o clave no válidos";
                return 1;
            }
            usuario = _usuario;
            pDataOUT = new object[] { usuario, OperationContext.Current.SessionId };
            pStError = "";
            return 0;
        }

        public DateTime BuscarFechaServidor()
        {
            Registrar("BuscarFechaServidor");
            return DateTime.Now;
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            Registrar("EjecutarSQL", pDataIN);
            try
            {
                pDataOUT = new object[] { Paquete(Consultar((string)pDataIN[0])) };
                pStError = "";
                return 0;
            }
            catch (SqliteException _ex)
            {
                pDataOUT = new object[0];
                pStError = _ex.Message;
                return 1;
            }
        }

        public object AS_GetProviderNames()
        {
            Registrar("AS_GetProviderNames");
            return String.Join(",", Consultar("SELECT name FROM sqlite_master WHERE type = 'table'").Rows.Cast<DataRow>().Select(_fila => _fila[0]));
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            Registrar("AS_GetRecords", ProviderName, Count, Options, CommandText, Params);
            var _tabla = Consultar(String.IsNullOrEmpty(CommandText) ? "SELECT * FROM " + ProviderName : CommandText,
                Params.Where(_valor => Convert.ToString(_valor) != "").ToArray());
            while (Count >= 0 && _tabla.Rows.Count > Count)
                _tabla.Rows.RemoveAt(Count);
            RecsOut = _tabla.Rows.Count;
            return Paquete(_tabla);
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            Registrar("AS_ApplyUpdates", ProviderName, Delta, MaxErrors);
            var _delta = new DataSet();
            _delta.ReadXml(new StringReader((string)Delta));
            var _errores = new List<string>();
            foreach (var _fila in _delta.Tables.Cast<DataTable>().SelectMany(_tabla => _tabla.Rows.Cast<DataRow>()))
            {
                var _columnas = _fila.Table.Columns.Cast<DataColumn>().Select(_columna => _columna.ColumnName);
                try
                {
                    Ejecutar("INSERT INTO " + ProviderName + " (" + String.Join(",", _columnas) + ") VALUES (" + String.Join(",", _columnas.Select(_columna => "?")) + ")", _fila.ItemArray);
                }
                catch (SqliteException _ex)
                {
                    _errores.Add(_ex.Message);
                }
            }
            ErrorCount = _errores.Count;
            return ErrorCount == 0 ? null : String.Join("\n", _errores);
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            Registrar("AS_GetParams", ProviderName);
            return String.Join(",", Columnas(ProviderName));
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            Registrar("AS_RowRequest", ProviderName, Row, RequestType);
            return Paquete(Consultar("SELECT * FROM " + ProviderName + " WHERE " + Columnas(ProviderName).First() + " = ?", Row));
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            Registrar("AS_DataRequest", ProviderName, Data);
            return String.Join(",", Data);
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            Registrar("AS_Execute", ProviderName, CommandText, Params);
            Params = Ejecutar(CommandText, Convert.ToString(Params) == "" ? new object[0] : new[] { Params });
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            Registrar("Generic", pDataIN);
            pDataOUT = pDataIN;
            return pDataIN.Length;
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            Registrar("AsignaEmpresa", pDataIN);
            empresa = Convert.ToString(pDataIN[0]);
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            Registrar("ActualizarSalidas", pStCodProg);
        }

        public int GenerarRMT(object[] pDataIN)
        {
            Registrar("GenerarRMT", pDataIN);
            return pDataIN.Length;
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            Registrar("BuscarPathProgramaArreglo", pArrPrograma, pStParams, pStTipUsua, pStCodUsua);
            var _carpeta = Path.GetDirectoryName(typeof(Servicio).Assembly.Location);
            pDataOUT = pArrPrograma.Select(_programa => (object)(Path.Combine(_carpeta, _programa + ".exe") + " " + pStParams)).ToArray();
        }

        #endregion

        #region Methods

        private void Registrar(string operacion, params object[] argumentos)
        {
            lock (Log)
                Log.WriteLine("{0} {1} {2} {3}", usuario, empresa, operacion, String.Join(" ", argumentos.Select(Texto)));
            if (usuario == null && operacion != "ProgramLogin")
                throw new FaultException("Sesión no iniciada");
        }

        private static string Texto(object valor)
        {
            return valor is object[] _valores ? "[" + String.Join("|", _valores.Select(Texto)) + "]" : Convert.ToString(valor);
        }

        private static SqliteCommand Comando(string sql, object[] valores)
        {
            var _comando = new SqliteCommand(sql, Base);
            foreach (var _valor in valores)
                _comando.Parameters.Add(new SqliteParameter { Value = _valor });
            return _comando;
        }

        private static DataTable Consultar(string sql, params object[] valores)
        {
            var _tabla = new DataTable("Table");
            lock (Base)
                using (var _comando = Comando(sql, valores))
                using (var _lector = _comando.ExecuteReader())
                    _tabla.Load(_lector);
            return _tabla;
        }

        private static int Ejecutar(string sql, object[] valores)
        {
            lock (Base)
                using (var _comando = Comando(sql, valores))
                    return _comando.ExecuteNonQuery();
        }

        private static IEnumerable<string> Columnas(string tabla)
        {
            return Consultar("SELECT * FROM " + tabla + " LIMIT 0").Columns.Cast<DataColumn>().Select(_columna => _columna.ColumnName);
        }

        /// <summary>The rows as DataSet.WriteXml writes them, without schema, on one line.</summary>
        private static string Paquete(DataTable tabla)
        {
            var _paquete = new DataSet();
            _paquete.Tables.Add(tabla);
            var _texto = new StringWriter();
            using (var _escritor = XmlWriter.Create(_texto, new XmlWriterSettings { OmitXmlDeclaration = true }))
                _paquete.WriteXml(_escritor);
            return _texto.ToString();
        }

        #endregion
    }
}
