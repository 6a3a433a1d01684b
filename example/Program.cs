// Does what a COM caller of KNmPahegBD.KNmPaheg does: dotnet run --project example -- HOST PORT USER PASSWORD
using System;
using KNmPahegBD;

var paheg = new KNmPaheg();
// Each call opens a new session, so ProgramLogin has to follow it.
paheg.Set_Appserver(args[0], args[1]);
// A result of 1 means the login failed and error holds the reason; otherwise sesion is an object
// array.
if (paheg.ProgramLogin(new object[] { args[2], args[3] }, out object sesion, out string error) == 1)
{
    Console.WriteLine("ProgramLogin: " + error);
    return;
}
Console.WriteLine("ProgramLogin: " + string.Join(", ", (object[])sesion));
paheg.AsignaEmpresa(new object[] { "01" });
object ownerData = null;
paheg.AS_ApplyUpdates("Empleados", new object[] { "Ana", "Luis" }, 0, out int errores, ref ownerData);
Console.WriteLine("AS_ApplyUpdates: " + errores + " errores");
Console.WriteLine("AS_GetProviderNames: " + string.Join(", ", (object[])paheg.AS_GetProviderNames()));
// Params is passed by reference. DBNull.Value stands for no parameters, and the call leaves an
// empty string in it.
object parametros = DBNull.Value;
var registros = (object[])paheg.AS_GetRecords("Empleados", -1, out int cuantos, 0, null, ref parametros, ref ownerData);
Console.WriteLine("AS_GetRecords: " + cuantos + " registros: " + string.Join(", ", registros));
paheg.EjecutarSQL(new object[] { "SELECT * FROM EMPLEADOS" }, out object salida, out error);
Console.WriteLine("EjecutarSQL: " + string.Join(", ", (object[])salida));
Console.WriteLine("BuscarFechaServidor: " + paheg.BuscarFechaServidor());
// After Dispose, any further call throws a COMException.
paheg.Dispose();
