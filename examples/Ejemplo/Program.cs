using System;
using System.Data;
using System.Text;
using Util;

namespace Ejemplo
{
    /// <summary>
    /// Ejemplo de uso: lee un CSV, lo traspone y lo imprime; luego escribe una cifra como moneda.
    /// Uso: Ejemplo.exe archivo.csv [cifra]
    /// </summary>
    class Program
    {
        static void Main(string[] args)
        {
            DataTable tabla = new S_Import_Export_CSV().ImportarCSV(args[0], Encoding.UTF8, ";");
            DataTable traspuesta = new S_Convertir().TransponerTabla(tabla, 0, false);
            foreach (DataRow fila in traspuesta.Rows)
                Console.WriteLine(string.Join("\t", fila.ItemArray));

            if (args.Length > 1)
                Console.WriteLine("Moneda: " + new S_Convertir().ToMoneda(args[1]));
        }
    }
}
