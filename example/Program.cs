// The COM client's part: example -- HOST:PORT SERVICE USER PASSWORD "SQL"
using System;
using KSoConpeBD;

KSoConpe server = new KSoConpe();
server.Set_Appserver(args[0], args[1]);

// Entries 4 and 5 carry the user name and password from the command line, and ProgramLogin answers
// 0 on success. The SQL below runs only then.
object[] dataIn = { "EJEMPLO", "EMPRESA1", "GRUPO1", "A", args[2], args[3], Environment.UserName, "127.0.0.1", Environment.MachineName, "ES", "" };
int code = server.ProgramLogin(dataIn, out object dataOut, out string error);
Console.WriteLine("ProgramLogin: " + code + " " + error);

if (code == 0)
{
    object parameters = DBNull.Value;
    object ownerData = "";
    // Count -1 sets no row limit, and DBNull.Value stands for no parameters. The result is cast to
    // an array whose rows are themselves object arrays.
    object[] rows = (object[])server.AS_GetRecords("", -1, out int recsOut, 0, args[4], ref parameters, ref ownerData);
    foreach (object[] row in rows)
    {
        Console.WriteLine(string.Join(" | ", row));
    }
    Console.WriteLine("RecsOut: " + recsOut);
    Console.WriteLine("BuscarFechaServidor: " + server.BuscarFechaServidor());
}
server.Dispose();
