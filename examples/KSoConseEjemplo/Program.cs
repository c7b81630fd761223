// Hace la parte del cliente Delphi: mono KSoConseEjemplo.exe HOST PUERTO USUARIO CLAVE
using System;
using KSoConseBD;

public static class Program
{
    public static int Main(string[] args)
    {
        KSoConse k = new KSoConse();
        // Host and port are passed as strings straight from the command line; with fewer than four
        // arguments, the args indexing throws before anything is sent.
        k.Set_Appserver(args[0], args[1]);
        object salida;
        string error;
        // A nonzero result means the login was refused, with the reason in error, and the program
        // exits with code 1.
        if (k.ProgramLogin(new object[] { args[2], args[3] }, out salida, out error) != 0)
        {
            Console.WriteLine("ProgramLogin rechazado: " + error);
            return 1;
        }
        Console.WriteLine("ProgramLogin: " + string.Join(", ", (object[])salida));
        // Each line prints the returned count followed by any error text; IF NOT EXISTS and INSERT
        // OR REPLACE let the example run again against the same server.
        Console.WriteLine("EjecutarSQL: " + k.EjecutarSQL(new object[] { "CREATE TABLE IF NOT EXISTS CLIENTES(ID PRIMARY KEY, NOMBRE)" }, out salida, out error) + error);
        Console.WriteLine("EjecutarSQL: " + k.EjecutarSQL(new object[] { "INSERT OR REPLACE INTO CLIENTES VALUES (1, 'Ana'), (2, 'Luis')" }, out salida, out error) + error);
        Console.WriteLine("AS_GetProviderNames:\n" + k.AS_GetProviderNames());
        int filas;
        object parametros = DBNull.Value, owner = null;
        Console.WriteLine("AS_GetRecords:\n" + k.AS_GetRecords("CLIENTES", -1, out filas, 0, "", ref parametros, ref owner));
        Console.WriteLine("BuscarFechaServidor: " + k.BuscarFechaServidor());
        k.Dispose();
        return 0;
    }
}
