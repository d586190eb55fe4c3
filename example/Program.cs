// What a COM caller does: dotnet run --project example -- <address> <user> <password> <sql>
using System;
using KBiMaefeBD;

// Set_Appserver takes the server's base address and the service path under it, here KBiMaefe.
var server = new KBiMaefe();
server.Set_Appserver(args[0], "KBiMaefe");
int login = server.ProgramLogin(new object[] { args[1], args[2] }, out _, out string loginError);
Console.WriteLine($"ProgramLogin: {login} {loginError}");
Console.WriteLine($"BuscarFechaServidor: {server.BuscarFechaServidor():yyyy-MM-dd HH:mm:ss}");
int count = server.EjecutarSQL(new object[] { args[3] }, out object rows, out string sqlError);
Console.WriteLine($"EjecutarSQL: {count} {sqlError}");
// rows holds one object array per row, and a null rows prints no rows at all.
foreach (object[] row in (object[])rows ?? Array.Empty<object>())
{
    Console.WriteLine(string.Join(" | ", row));
}
server.Dispose();
