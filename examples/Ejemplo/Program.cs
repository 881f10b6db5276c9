// Example: what a VB6 caller does with KNmPsegeBD.KNmPsege.
// Usage: dotnet run --project examples/Ejemplo -- host:port user password sentence
using KNmPsegeBD;
using System;

// Connects to the server named in the first argument and logs in with the second and third; only
// if the login returns 0 does it print the server date and the result of running the fourth
// argument as a sentence.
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
