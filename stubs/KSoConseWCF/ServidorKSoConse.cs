// Stand-in for the application server's IKSoConseWCF service: one in-memory SQLite database for the process,
// a provider is a table, a data packet is text (column names, then a line a row, values separated by tabs).
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using Mono.Data.Sqlite;
using KSoConseBD.ServiceReference;

namespace KSoConseWCF
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, IncludeExceptionDetailInFaults = true)]
    public class ServidorKSoConse : IKSoConseWCF
    {
        static readonly SqliteConnection bd = new SqliteConnection("Data Source=:memory:");
        string usuario = "";
        string empresa = "";

        static ServidorKSoConse()
        {
            bd.Open();
            Sql("CREATE TABLE PROGRAMAS(CODIGO, RUTA); CREATE TABLE SALIDAS(PROGRAMA, USUARIO); CREATE TABLE RMT(NUMERO INTEGER PRIMARY KEY, EMPRESA, DATOS)", r => 0);
        }

        static void Log(string metodo, params object[] entradas)
        {
            Console.WriteLine(metodo + "(" + string.Join(", ", entradas.Select(e => e is object[] ? "[" + string.Join(", ", (object[])e) + "]" : e)) + ")");
        }

        static T Sql<T>(string sql, Func<SqliteDataReader, T> leer, params object[] valores)
        {
            lock (bd)
            {
                try
                {
                    using (SqliteCommand cmd = new SqliteCommand(sql, bd))
                    {
                        for (int i = 0; i < valores.Length; i++)
                            cmd.Parameters.AddWithValue("@p" + i, valores[i]);
                        using (SqliteDataReader r = cmd.ExecuteReader())
                            return leer(r);
                    }
                }
                catch (SqliteException ex) { throw new FaultException(ex.Message); }
            }
        }

        static string Paquete(string sql, int maximo, Func<object[], bool> filtro, out int filas)
        {
            List<string> lineas = new List<string>();
            Sql(sql, r =>
            {
                lineas.Add(string.Join("\t", Enumerable.Range(0, r.FieldCount).Select(r.GetName)));
                while ((maximo < 0 || lineas.Count <= maximo) && r.Read())
                {
                    object[] fila = new object[r.FieldCount];
                    r.GetValues(fila);
                    if (filtro(fila))
                        lineas.Add(string.Join("\t", fila));
                }
                return 0;
            });
            filas = lineas.Count - 1;
            return string.Join("\n", lineas);
        }

        static string Paquete(string ProviderName, Func<object[], bool> filtro)
        {
            int filas;
            return Paquete("SELECT * FROM " + ProviderName, -1, filtro, out filas);
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            Log("AS_ApplyUpdates", ProviderName, Delta, MaxErrors);
            string[] lineas = ((string)Delta).Split('\n');
            string[] columnas = lineas[0].Split('\t');
            string sql = "INSERT OR REPLACE INTO " + ProviderName + "(" + string.Join(", ", columnas) + ") VALUES ("
                + string.Join(", ", columnas.Select((c, i) => "@p" + i)) + ")";
            List<string> errores = new List<string>();
            foreach (string linea in lineas.Skip(1))
            {
                try { Sql(sql, r => 0, linea.Split('\t')); }
                catch (FaultException ex) { errores.Add(ex.Message); }
            }
            ErrorCount = errores.Count;
            return ErrorCount == 0 ? null : string.Join("\n", errores);
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            Log("AS_GetRecords", ProviderName, Count, Options, CommandText, Params);
            return Paquete(CommandText == "" ? "SELECT * FROM " + ProviderName : CommandText, Count, f => true, out RecsOut);
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            Log("AS_DataRequest", ProviderName, Data);
            return Paquete(ProviderName, f => Data.Any(d => Convert.ToString(d) == Convert.ToString(f[0])));
        }

        public object AS_GetProviderNames()
        {
            Log("AS_GetProviderNames");
            return Sql("SELECT name FROM sqlite_master WHERE type = 'table'", r =>
            {
                List<string> nombres = new List<string>();
                while (r.Read())
                    nombres.Add(r.GetString(0));
                return string.Join("\n", nombres);
            });
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            Log("AS_GetParams", ProviderName);
            return Paquete(ProviderName, f => false);
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            Log("AS_RowRequest", ProviderName, Row, RequestType);
            return Paquete(ProviderName, f => Convert.ToString(Row) == Convert.ToString(f[0]));
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            Log("AS_Execute", ProviderName, CommandText, Params);
            Sql(CommandText, r => 0);
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            Log("ProgramLogin", pDataIN);
            pDataOUT = new object[0];
            pStError = "";
            if (pDataIN.Length < 2 || string.IsNullOrEmpty(Convert.ToString(pDataIN[0])) || string.IsNullOrEmpty(Convert.ToString(pDataIN[1])))
            {
                pStError = "Usuario o clave vacíos";
                return 1;
            }
            usuario = Convert.ToString(pDataIN[0]);
            pDataOUT = new object[] { usuario };
            return 0;
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            Log("Generic", pDataIN);
            pDataOUT = pDataIN;
            return pDataIN.Length;
        }

        public DateTime BuscarFechaServidor()
        {
            Log("BuscarFechaServidor");
            return DateTime.Now;
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            Log("ActualizarSalidas", pStCodProg);
            Sql("INSERT INTO SALIDAS VALUES (@p0, @p1)", r => 0, pStCodProg, usuario);
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            Log("BuscarPathProgramaArreglo", pArrPrograma, pStParams, pStTipUsua, pStCodUsua);
            pDataOUT = pArrPrograma.Select(p => (object)Sql("SELECT RUTA FROM PROGRAMAS WHERE CODIGO = @p0", r => r.Read() ? r.GetValue(0) + " " + pStParams : "", p)).ToArray();
        }

        public int GenerarRMT(object[] pDataIN)
        {
            Log("GenerarRMT", pDataIN);
            return Sql("INSERT INTO RMT(EMPRESA, DATOS) VALUES (@p0, @p1); SELECT last_insert_rowid()", r => { r.Read(); return r.GetInt32(0); }, empresa, string.Join("\t", pDataIN));
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            Log("AsignaEmpresa", pDataIN);
            empresa = Convert.ToString(pDataIN[0]);
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            Log("EjecutarSQL", pDataIN);
            pStError = "";
            try
            {
                List<object> valores = new List<object>();
                int filas = Sql(Convert.ToString(pDataIN[0]), r =>
                {
                    if (r.FieldCount == 0)
                        return r.RecordsAffected;
                    int n = 0;
                    for (; r.Read(); n++)
                        for (int i = 0; i < r.FieldCount; i++)
                            valores.Add(r.IsDBNull(i) ? null : r.GetValue(i));
                    return n;
                });
                pDataOUT = valores.ToArray();
                return filas;
            }
            catch (FaultException ex)
            {
                pDataOUT = new object[0];
                pStError = ex.Message;
                return -1;
            }
        }
    }
}
