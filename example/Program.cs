// Plays the bridge's COM client, since there is no COM here: logs in to the application server,
// creates a table, puts two rows into it, reads them back and prints them.
// Usage: Example.exe <address> <user> <password>
using System;
using System.Linq;
using KactusBridge;

static class Program
{
    static int Main(string[] args)
    {
        var client = new KactusClient();
        client.Set_Appserver("NetTcpBinding_IKNmRsfacWCF", args[0]);
        object dataOut;
        string error;
        int result = client.ProgramLogin(new object[] { args[1], args[2] }, out dataOut, out error);
        Console.WriteLine("ProgramLogin: " + result + " " + error);
        if (result != 0 || !string.IsNullOrEmpty(error))
            return 1;

        if (client.EjecutarSQL(new object[] { "CREATE TABLE example(codigo, nombre)" }, out dataOut, out error) != 0)
        {
            Console.WriteLine("EjecutarSQL: " + error);
            return 1;
        }

        object owner = null;
        int errorCount;
        object delta = new object[] { new object[] { 1, "uno" }, new object[] { 2, "dos" } };
        client.AS_ApplyUpdates("example", delta, 0, out errorCount, ref owner);
        Console.WriteLine("AS_ApplyUpdates: " + errorCount + " errors");

        int recsOut;
        object parameters = DBNull.Value;
        var rows = (object[])client.AS_GetRecords("example", -1, out recsOut, 0, "", ref parameters, ref owner);
        Console.WriteLine("AS_GetRecords: " + recsOut + " rows");
        foreach (object[] row in rows)
            Console.WriteLine(string.Join(", ", row.Select(value => value.ToString())));

        client.Dispose();
        return 0;
    }
}
