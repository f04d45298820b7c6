/*
 * Unit tests for S_Convertir that build small WinForms grids and DataTables in memory and check
 * its conversions, column sizing and arithmetic. Grid makes a DataGridView of a given pixel width
 * with text columns. Conversiones builds a unit table whose rows hold from-unit, to-unit, operator
 * and factor, and both unit-conversion methods read it.
 */
using System.Data;
using System.Linq;
using System.Windows.Forms;
using Util;
using Xunit;

namespace Util.Tests
{
    public class S_ConvertirTests
    {
        readonly S_Convertir convertir = new S_Convertir();

        static DataGridView Grid(int ancho, params string[] columnas)
        {
            DataGridView dgv = new DataGridView { Width = ancho };
            foreach (string columna in columnas)
                dgv.Columns.Add(columna, columna);
            return dgv;
        }

        static DataTable Conversiones()
        {
            DataTable t = new DataTable();
            foreach (string c in new[] { "Desde", "Hasta", "Operando", "Factor" })
                t.Columns.Add(c);
            // PAQ to KG multiplies by 5, GR to KG divides by 1000, and KG to LT multiplies by 2.
            t.Rows.Add("PAQ", "KG", "*", "5");
            t.Rows.Add("GR", "KG", "/", "1000");
            t.Rows.Add("KG", "LT", "*", "2");
            return t;
        }

        [Fact]
        public void DataGridView_a_DataTable_CheckBoxBooleanYSaltaFilasVacias()
        {
            DataGridView dgv = Grid(300, "Nombre");
            dgv.Columns.Add(new DataGridViewCheckBoxColumn { Name = "Activo", ValueType = typeof(int) });
            dgv.Rows.Add("Ana", 1);
            // This nameless row is expected to be dropped even though its check box cell holds 0.
            dgv.Rows.Add(null, 0);
            dgv.Rows.Add("Luis", 0);
            // Eva has no Activo value. The third converted row is expected to carry DBNull there,
            // not false.
            dgv.Rows.Add("Eva");

            DataTable dt = convertir.DataGridView_a_DataTable(dgv);

            Assert.Equal(typeof(object), dt.Columns["Nombre"].DataType);
            Assert.Equal(typeof(bool), dt.Columns["Activo"].DataType);
            Assert.Equal(new[] { "Ana", "Luis", "Eva" }, dt.Rows.Cast<DataRow>().Select(r => r["Nombre"].ToString()));
            Assert.Equal(true, dt.Rows[0]["Activo"]);
            Assert.Equal(System.DBNull.Value, dt.Rows[2]["Activo"]);
        }

        [Fact]
        public void FillAllCells_LlenaRejillaAnchaYRespetaMinimosEnEstrecha()
        {
            DataGridView ancha = Grid(800, "A", "B");
            // At 800 pixels two columns fit, so Fill is expected and each column grows past 100.
            convertir.FillAllCells(ancha, false);
            Assert.Equal(DataGridViewAutoSizeColumnsMode.Fill, ancha.AutoSizeColumnsMode);
            Assert.True(ancha.Columns[0].Width > 100);

            DataGridView estrecha = Grid(60, "A", "B");
            // At 60 pixels two 70-pixel minimums cannot fit, so AllCells is expected, with every
            // column held at the 70 minimum.
            convertir.FillAllCells(estrecha, false, 70);
            Assert.Equal(DataGridViewAutoSizeColumnsMode.AllCells, estrecha.AutoSizeColumnsMode);
            Assert.All(estrecha.Columns.Cast<DataGridViewColumn>(), c => Assert.Equal(70, c.Width));

            DataGridView forzada = Grid(60, "A", "B");
            // true forces Fill even though the columns do not fit.
            convertir.FillAllCells(forzada, true, 70);
            Assert.Equal(DataGridViewAutoSizeColumnsMode.Fill, forzada.AutoSizeColumnsMode);

            DataGridView porModo = Grid(800, "A", "B");
            convertir.FillAllCells(porModo, DataGridViewAutoSizeColumnMode.ColumnHeader, false);
            Assert.Equal(DataGridViewAutoSizeColumnsMode.Fill, porModo.AutoSizeColumnsMode);
            DataGridView porModoEstrecha = Grid(60, "A", "B");
            convertir.FillAllCells(porModoEstrecha, DataGridViewAutoSizeColumnMode.ColumnHeader, false);
            Assert.Equal(DataGridViewAutoSizeColumnsMode.ColumnHeader, porModoEstrecha.AutoSizeColumnsMode);
            // With no minimum given, the narrow grid is expected to fall back to the requested
            // mode with a 40-pixel column minimum.
            Assert.Equal(40, porModoEstrecha.Columns[0].MinimumWidth);
        }

        /// <summary>
        /// Digits are grouped by three with dots, and any sign, decimal comma or trailing % is
        /// kept. For example, -1234,56 becomes -1.234,56.
        /// </summary>
        [Theory]
        [InlineData("1234567", "1.234.567")]
        [InlineData("123", "123")]
        [InlineData("-1234,56", "-1.234,56")]
        [InlineData("12345%", "12.345%")]
        public void ToMoneda_MilesConPuntoYDecimalesConComa(string cifra, string esperado)
        {
            Assert.Equal(esperado, convertir.ToMoneda(cifra));
        }

        [Fact]
        public void ToCapital_y_agregarEspaciosEnLetraCapital()
        {
            Assert.Equal("Hola Mundo", convertir.ToCapital("hola MUNDO"));
            // true also splits before the last capital of an uppercase run, separating ID from
            // Nuevo. false keeps IDNuevo whole.
            Assert.Equal("Cliente ID Nuevo", convertir.agregarEspaciosEnLetraCapital("ClienteIDNuevo", true));
            Assert.Equal("Cliente IDNuevo", convertir.agregarEspaciosEnLetraCapital("ClienteIDNuevo", false));
            Assert.Equal("", convertir.agregarEspaciosEnLetraCapital("", true));
        }

        [Fact]
        public void TransponerTabla_SimpleEnBloquesYConEspaciador()
        {
            DataTable t = new DataTable();
            t.Columns.Add("A"); t.Columns.Add("B"); t.Columns.Add("C");
            t.Rows.Add("1", "2", "3");
            t.Rows.Add("4", "5", "6");

            // Each source column becomes a row: its name with a colon, then that column's values.
            // For example, B gives B:, 2, 5.
            DataTable simple = convertir.TransponerTabla(t, 0, false);
            Assert.Equal(new object[] { "B:", "2", "5" }, simple.Rows[1].ItemArray);

            // With 2, at most two output rows are kept, and column C wraps into a second block
            // beside A. The block's missing row is padded with empty strings.
            DataTable bloques = convertir.TransponerTabla(t, 2, false);
            Assert.Equal(new object[] { "A:", "1", "4", "C:", "3", "6" }, bloques.Rows[0].ItemArray);
            Assert.Equal(new object[] { "B:", "2", "5", "", "", "" }, bloques.Rows[1].ItemArray);

            // The spacer flag is expected to insert one DBNull column between blocks.
            DataTable espaciador = convertir.TransponerTabla(t, 2, true);
            Assert.Equal(new object[] { "A:", "1", "4", System.DBNull.Value, "C:", "3", "6" }, espaciador.Rows[0].ItemArray);
        }

        [Fact]
        public void DataTable_a_ListviewItem_BooleanosASiNo()
        {
            DataTable t = new DataTable();
            t.Columns.Add("N"); t.Columns.Add("Activo", typeof(bool)); t.Columns.Add("Cant", typeof(int));
            t.Rows.Add("x", true, 5);
            t.Rows.Add("y", false, 6);

            ListViewItem[] items = convertir.DataTable_a_ListviewItem(t);

            Assert.Equal(new[] { "x", "Si", "5" }, items[0].SubItems.Cast<ListViewItem.ListViewSubItem>().Select(s => s.Text));
            Assert.Equal("No", items[1].SubItems[1].Text);
        }

        [Fact]
        public void sumarCeldasDatagrid_TotalYPromedioIgnorandoColumnaConTextoYCeldasVacias()
        {
            DataGridView dgv = Grid(300, "A", "B");
            dgv.AllowUserToAddRows = false;
            dgv.Rows.Add("1", "x");
            dgv.Rows.Add(null, "y");
            dgv.Rows.Add("2", "10");
            dgv.SelectAll();

            // The expected total 3 is 1 + 2 from column A only; B holds text, so its 10 is left
            // out. The expected 0.5 is 3 divided by all six selected cells.
            Assert.Equal(new[] { 3m, 0.5m }, convertir.sumarCeldasDatagrid(dgv.SelectedCells, 2));
        }

        [Fact]
        public void getTamanoGranel_y_convertirUnidadMedida_PorLaTabla()
        {
            DataTable t = Conversiones();
            // 3 PAQ times 5 gives 15 and 500 GR divided by 1000 gives 0.5. kg is expected to stay
            // 10, not be sent through the KG to LT row.
            Assert.Equal(15m, convertir.getTamanoGranel(t, "3", "PAQ"));
            Assert.Equal(0.5m, convertir.getTamanoGranel(t, "500", "GR"));
            Assert.Equal(10m, convertir.getTamanoGranel(t, "10", "kg"));
            Assert.Equal(10m, convertir.convertirUnidadMedida(t, "2", "PAQ", "KG"));
            // Unit codes are expected to match regardless of case, so gr and kg use the GR row.
            // Converting a unit to itself returns the amount unchanged.
            Assert.Equal(0.5m, convertir.convertirUnidadMedida(t, "500", "gr", "kg"));
            Assert.Equal(7m, convertir.convertirUnidadMedida(t, "7", "KG", "kg"));
        }

        [Fact]
        public void DataGridView_copiar_y_SetGridViewSortMode()
        {
            DataGridView origen = Grid(300, "A", "B");
            origen.Rows.Add("1", "2");
            origen.Rows.Add("3", "4");

            DataGridView copia = convertir.DataGridView_copiar(origen);
            Assert.Equal(new[] { "A", "B" }, copia.Columns.Cast<DataGridViewColumn>().Select(c => c.Name));
            Assert.Equal("4", copia.Rows[1].Cells[1].Value);

            convertir.SetGridViewSortMode(copia, DataGridViewColumnSortMode.NotSortable);
            Assert.All(copia.Columns.Cast<DataGridViewColumn>(), c => Assert.Equal(DataGridViewColumnSortMode.NotSortable, c.SortMode));
        }
    }
}
