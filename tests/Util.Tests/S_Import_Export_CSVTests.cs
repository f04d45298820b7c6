/*
 * Checks S_Import_Export_CSV. It imports a separated file into a DataTable and exports a DataTable
 * or DataGridView to a CSV file, which the desktop then opens. It also exports TXT through a save
 * dialog and shows a confirmation message. The test desktop copies each opened file to a known
 * path, and the tests wait for that copy. Modal windows are answered by Ventanas.Atender, which
 * clicks the buttons.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using Util;
using Xunit;

namespace Util.Tests
{
    public class S_Import_Export_CSVTests
    {
        readonly S_Import_Export_CSV csv = new S_Import_Export_CSV();

        /// <summary>El escritorio de pruebas (test.sh) copia aqui cada archivo que abre</summary>
        internal static readonly string Abierto = Path.Combine(Environment.GetEnvironmentVariable("XDG_DATA_HOME"), "abierto.csv");

        /// <summary>Espera a que el escritorio haya abierto (copiado) el archivo exportado y devuelve sus lineas</summary>
        internal static string[] LineasAbiertas()
        {
            // Checks every 100 ms, up to 100 times (about 10 seconds), for the copy to appear.
            for (int i = 0; i < 100 && !File.Exists(Abierto); i++)
                System.Threading.Thread.Sleep(100);
            // Waits a little more so the copy can finish before it is read.
            System.Threading.Thread.Sleep(200);
            // If the copy never appears, this read throws and the test fails.
            return File.ReadAllLines(Abierto);
        }

        /// <summary>
        /// Prices use a decimal comma, so the tests use ";" as the separator to keep prices from
        /// being split.
        /// </summary>
        static DataTable Tabla()
        {
            DataTable t = new DataTable();
            t.Columns.Add("Producto"); t.Columns.Add("Precio");
            t.Rows.Add("Tornillo", "1,5");
            t.Rows.Add("Tuerca", "2");
            return t;
        }

        [Fact]
        public void ImportarCSV_CabeceraComillasConSeparadorYLineasCortas()
        {
            string archivo = Path.GetTempFileName();
            // The quoted field contains the separator, and the last row has only two of the three
            // fields.
            File.WriteAllText(archivo, "Producto;Precio;Stock\n\"Tornillo; M6\";1,5;300\nTuerca;2\n");

            DataTable t = csv.ImportarCSV(archivo, Encoding.UTF8, ";");

            Assert.Equal(new[] { "Producto", "Precio", "Stock" }, t.Columns.Cast<DataColumn>().Select(c => c.ColumnName));
            Assert.Equal(new object[] { "Tornillo; M6", "1,5", "300" }, t.Rows[0].ItemArray);
            // A field missing from a short row becomes DBNull.
            Assert.Equal(new object[] { "Tuerca", "2", DBNull.Value }, t.Rows[1].ItemArray);
            // An empty path and a path that does not exist both throw FileNotFoundException.
            Assert.Throws<FileNotFoundException>(() => csv.ImportarCSV("", Encoding.UTF8, ";"));
            Assert.Throws<FileNotFoundException>(() => csv.ImportarCSV(archivo + ".no", Encoding.UTF8, ";"));
        }

        [Fact]
        public void ExportarCSV_DataTable_BorraLosAnterioresAbreElArchivoYSeReimporta()
        {
            // This leftover CSV must be deleted by the export.
            string viejo = Application.LocalUserAppDataPath + "/viejo.csv";
            File.WriteAllText(viejo, "x");
            // Removing the old copy makes LineasAbiertas wait for this export's copy.
            File.Delete(Abierto);

            csv.ExportarCSV(Tabla(), ";", "\"");

            Assert.False(File.Exists(viejo));
            // Single checks that exactly one CSV is left in the folder: the new one.
            string exportado = Directory.GetFiles(Application.LocalUserAppDataPath, "*.csv").Single();
            // Each field, headers included, is wrapped in the quote character and followed by the
            // separator, including the last field.
            Assert.Equal(new[] { "\"Producto\";\"Precio\";", "\"Tornillo\";\"1,5\";", "\"Tuerca\";\"2\";" }, File.ReadAllLines(exportado));
            Assert.Equal(File.ReadAllLines(exportado), LineasAbiertas());

            DataTable leida = csv.ImportarCSV(exportado, Encoding.Default, ";");
            Assert.Equal(new[] { "Tornillo|1,5", "Tuerca|2" }, leida.Rows.Cast<DataRow>().Select(r => r["Producto"] + "|" + r["Precio"]));
        }

        [Fact]
        public void ExportarCSV_DataGridView_EscribeCabecerasYFilasConCeldasVaciasYLoAbre()
        {
            // With no extra row for the user to add, no blank last line is exported.
            DataGridView dgv = new DataGridView { AllowUserToAddRows = false };
            dgv.Columns.Add("A", "Producto"); dgv.Columns.Add("B", "Precio");
            dgv.Rows.Add("Tornillo", "1,5");
            // The null cell is exported as an empty quoted field.
            dgv.Rows.Add(null, "2");
            File.Delete(Abierto);

            csv.ExportarCSV(dgv, ",", "'");

            Assert.Equal(new[] { "'Producto','Precio',", "'Tornillo','1,5',", "'','2'," }, LineasAbiertas());
        }

        [Fact]
        public void ExportarTXT_GuardaConElDialogoYAvisa()
        {
            string archivo = Path.Combine(Path.GetTempPath(), "util-exportado.txt");
            File.Delete(archivo);

            // The save dialog (its title starts with "Escoja") gets the path and a click on Save.
            // Every other modal window, such as the message box, gets OK.
            var vistas = Ventanas.Atender(() => csv.ExportarTXT(Tabla()), f =>
            {
                if (f.Text.StartsWith("Escoja"))
                {
                    // The exact ComboBox type with DropDown style picks the editable file name
                    // box, not subclasses or fixed lists.
                    Ventanas.Controles(f).OfType<ComboBox>().First(c => c.GetType() == typeof(ComboBox) && c.DropDownStyle == ComboBoxStyle.DropDown).Text = archivo;
                    Ventanas.Pulsar(f, "Save");
                }
                else
                    Ventanas.Pulsar(f, "OK");
            });

            // TXT output joins a row's fields with no separator.
            Assert.Equal(new[] { "Tornillo1,5", "Tuerca2" }, File.ReadAllLines(archivo));
            // The second modal window seen is the confirmation message box.
            Assert.Equal("Información", vistas[1].Text);
            Assert.Equal("Archivo Exportado con éxito", Ventanas.Texto(vistas[1]));
        }

        [Fact]
        public void ExportarTXT_CanceladoNoEscribeNada()
        {
            var vistas = Ventanas.Atender(() => csv.ExportarTXT(Tabla()), f => Ventanas.Pulsar(f, "Cancel"));

            // Sin archivo no hay aviso de exportacion: solo se vio el dialogo
            Assert.Single(vistas);
        }
    }
}
