// Ejemplo: lo que hace un cliente VB6 con KNmPsegeBD.KNmPsege.
// Uso: dotnet run --project examples/Ejemplo -- servidor:puerto usuario clave sentencia
using KNmPsegeBD;
using System;

KNmPsege psege = new KNmPsege();
psege.Set_Appserver(args[0], "KNmPsegeWCF");
object datosSalida;
string error;
int login = psege.ProgramLogin(new object[] { args[1], args[2] }, out datosSalida, out error);
Console.WriteLine("ProgramLogin: " + login + " " + error);
if (login == 0)
{
    Console.WriteLine("BuscarFechaServidor: " + psege.BuscarFechaServidor());
    int resultado = psege.EjecutarSQL(new object[] { args[3] }, out datosSalida, out error);
    Console.WriteLine("EjecutarSQL: " + resultado + " " + string.Join(", ", (object[])datosSalida) + " " + error);
}
psege.Dispose();
