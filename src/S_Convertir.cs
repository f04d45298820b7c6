using System;
using System.Collections.Generic;
using System.Text;
using System.Windows.Forms;
using System.Data;
using System.Globalization;


namespace Util
{
    public class S_Convertir
    {
        /// <summary>
        /// Metodo para convertir un Datagrid en un datatable.
        /// </summary>
        /// <param name="miDataGrid">DataGrid a convertir</param>
        /// <returns></returns>
        public DataTable DataGridView_a_DataTable(DataGridView miDataGrid)
        {
            DataTable dt = new DataTable();
            DataColumn dc;
            DataRow dr;
            int j;

            // This loop writes back to the grid: a column with no ValueType becomes object and a
            // checkbox column becomes Boolean, so the DataTable column types match the cells.
            foreach (DataGridViewColumn column in miDataGrid.Columns)
            {
                if(column.ValueType == null)
                    column.ValueType = typeof(object);
                else if (column.CellType == typeof(DataGridViewCheckBoxCell))
                    column.ValueType = typeof(Boolean);
                dc = new DataColumn(column.Name, column.ValueType);
                dt.Columns.Add(dc);
            }

            j = dt.Columns.Count;
            
            foreach (DataGridViewRow miFila in miDataGrid.Rows)
            {
                // Rows whose first cell is null are skipped, and so is a row with values only in
                // later cells.
                if (miFila.Cells[0].Value != null)
                {
                    dr = dt.NewRow();
                    for (int i = 0; !(i > j - 1); i++)
                    {
                        // DataRow columns take DBNull rather than null for missing values.
                        dr[i] = miFila.Cells[i].Value ?? DBNull.Value;
                    }
                    dt.Rows.Add(dr);
                }
            }

            return dt;
        }
        /// <summary>
        /// Cambia el tamaño de las columnas para cubrir todo el contenedor. Optimizado para columnas menores de 50px
        /// </summary>
        /// <param name="datagrid"></param>
        public void FillAllCells(DataGridView datagrid, bool forzarFill)
       {
            // The two-argument form uses 40 px as the minimum column width.
            getFillAllCells(datagrid, forzarFill, 40);
        }
        /// <summary>
        /// Cambia el tamaño de las columnas para cubrir todo el contenedor.
        /// </summary>
        /// <param name="datagrid">DataGridView</param>
        /// <param name="forzarFill">Establece otro ancho predeterminado para las columnas</param>
        /// <param name="anchoMinimoColumna">Ancho minimo de las columnas de este datagrid</param>
        public void FillAllCells(DataGridView datagrid, bool forzarFill, int anchoMinimoColumna) {
            getFillAllCells(datagrid, forzarFill, anchoMinimoColumna);
        }
        /// <summary>
        /// GridSize is the content width: for each visible column, the larger of its minimum and
        /// its AllCells preferred width. Visible columns whose MinimumWidth is below
        /// anchoMinimoColumna are raised to it on the grid itself.
        /// </summary>
        private void getFillAllCells(DataGridView datagrid, bool forzarFill, int anchoMinimoColumna)
        {
            datagrid.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.None;
            int GridSize = 0;
            int Columnvisible = 0;

            //Calculamos el ancho máximo segun las columnas
            foreach (DataGridViewColumn column in datagrid.Columns)
            {
                if (column.Visible == true)
                {
                    if (column.MinimumWidth < anchoMinimoColumna)
                        column.MinimumWidth = anchoMinimoColumna;
                    if (column.MinimumWidth > (column.GetPreferredWidth(DataGridViewAutoSizeColumnMode.AllCells, false)))
                        GridSize += column.MinimumWidth;
                    else
                        GridSize += column.GetPreferredWidth(DataGridViewAutoSizeColumnMode.AllCells, false);

                    Columnvisible += 1;
                }
            }

            int compoundwidth = 0;

            // With no visible columns nothing is resized, which also avoids dividing by zero.
            if (Columnvisible > 0)
                if (forzarFill) // Si forzamos el tamaño de 100%
                {

                    datagrid.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill;
                    // Dividimos la suma (Tamaño contenedor - Tamaño columnas) / Nº Columnas
                    compoundwidth = (datagrid.Width - GridSize - datagrid.RowHeadersWidth) / Columnvisible;
                    // Extra width per visible column is (grid width - content - row headers) /
                    // visible columns, truncated. For example, 800 - 500 - 40 = 260 over 4 columns
                    // gives 65 each. A negative result is clamped to 0 so columns never go below
                    // their preferred width.
                    if (compoundwidth < 0)
                        compoundwidth = 0;

                    // Cambiar tamaño a las columnas segun el resultado
                    foreach (DataGridViewColumn column in datagrid.Columns)
                    {
                        if (column.Visible == true)
                        {
                            // Each column gets max(minimum, preferred + extra).
                            if (column.MinimumWidth > (column.GetPreferredWidth(DataGridViewAutoSizeColumnMode.AllCells, false) + compoundwidth))
                                column.Width = column.MinimumWidth;
                            else
                                column.Width = column.GetPreferredWidth(DataGridViewAutoSizeColumnMode.AllCells, false) + compoundwidth;
                            
                        }
                    }
                }
                else // No Forzamos el tamaño de 100% sino no llega, si llega usamos AutoSizeColumnsMode = Fill
                {

                    // if the control width > the sum of the column size then increase the size of each columns
                    if (GridSize + datagrid.RowHeadersWidth < datagrid.Width)
                    {
                        datagrid.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill;
                        // Dividimos la suma (Tamaño contenedor - Tamaño columnas) / Nº Columnas
                         compoundwidth = (datagrid.Width - GridSize - datagrid.RowHeadersWidth) / Columnvisible;
                         if (compoundwidth < 0)
                             compoundwidth = 0;

                        // Cambiar tamaño a las columnas segun el resultado
                        foreach (DataGridViewColumn column in datagrid.Columns)
                        {
                            if (column.Visible == true)
                                column.Width = column.GetPreferredWidth(DataGridViewAutoSizeColumnMode.AllCells, false) + compoundwidth;
                        }
                    }
                    else //Sino llega, revertimos
                    {
                        // When the content does not fit, the grid stays in AllCells mode with each
                        // column at max(minimum, preferred), so columns keep their content width
                        // even if the grid overflows.
                        datagrid.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.AllCells;

                        // Si existe alguna columna con tamaño superior a la máxima por celda lo cambiamos para que que aparezca el datagrid en toda su amplitud
                        foreach (DataGridViewColumn column in datagrid.Columns)
                        {
                            if(column.Visible) // Solo Columnas visibles
                                if (column.MinimumWidth > (column.GetPreferredWidth(DataGridViewAutoSizeColumnMode.AllCells, false)))
                                    column.Width = column.MinimumWidth;
                                else
                                    column.Width = column.GetPreferredWidth(DataGridViewAutoSizeColumnMode.AllCells, false);
                        }
                    }
                }

        }
        /// <summary>
        /// Cambia el tamaño automatico por celdas/columna/filas deseado para cubrir todo el datagrid
        /// </summary>
        /// <param name="datagrid">Datagrid para cambiar el tamaño</param>
        /// <param name="autoSize">Tamaño de autoajuste</param>
        /// <param name="forzar_fill">Establece otro ancho predeterminado para las columnas</param>
        public void FillAllCells(DataGridView datagrid, DataGridViewAutoSizeColumnMode autoSize, bool forzar_fill)
        {

            datagrid.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.None;
            int GridSize = 0;
            int Columnvisible = 0;

            //Calculamos el ancho máximo segun las columnas
            foreach (DataGridViewColumn column in datagrid.Columns)
            {
                if (column.Visible == true)
                {
                    // Every visible column's MinimumWidth is overwritten with 40, which lowers any
                    // larger minimum the caller had set. GridSize here is measured with the
                    // requested autoSize mode.
                    column.MinimumWidth = 40;// valor fijo para calcular el maximo,luego agrendaré
                    GridSize += column.GetPreferredWidth(autoSize, false);
                    Columnvisible += 1;
                }
            }

            int compoundwidth = 0;

            if (Columnvisible > 0) {
                if (forzar_fill) // Si forzamos el tamaño de 100%
                {

                    datagrid.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill;
                    // Dividimos la suma (Tamaño contenedor - Tamaño columnas) / Nº Columnas
                    compoundwidth = (datagrid.Width - GridSize - datagrid.RowHeadersWidth) / Columnvisible;
                    if (compoundwidth < 0)
                        compoundwidth = 0;

                    // Cambiar tamaño a las columnas segun el resultado
                    foreach (DataGridViewColumn column in datagrid.Columns)
                    {
                        // This loop and the ones below size every column, hidden ones included.
                        // This one and the fallback use AllCells, while the fit branch uses
                        // autoSize.
                        column.Width = column.GetPreferredWidth(DataGridViewAutoSizeColumnMode.AllCells, false) + compoundwidth;
                    }
                }
                else // No Forzamos el tamaño de 100% sino no llega, si llega usamos AutoSizeColumnsMode = Fill
                {

                    // if the control width > the sum of the column size then increase the size of each columns
                    if (GridSize + datagrid.RowHeadersWidth < datagrid.Width)
                    {
                        datagrid.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill;
                        // Dividimos la suma (Tamaño contenedor - Tamaño columnas) / Nº Columnas
                        compoundwidth = (datagrid.Width - GridSize - datagrid.RowHeadersWidth) / Columnvisible;
                        if (compoundwidth < 0)
                            compoundwidth = 0;

                        // Cambiar tamaño a las columnas segun el resultado
                        foreach (DataGridViewColumn column in datagrid.Columns)
                        {
                            column.Width = column.GetPreferredWidth(autoSize, false) + compoundwidth;
                        }
                    }
                    else //Sino llega, revertimos
                    {
                        // The cast maps by numeric value. The column and grid enums share values
                        // member for member, except NotSet, which has no grid-wide equivalent.
                        datagrid.AutoSizeColumnsMode = (DataGridViewAutoSizeColumnsMode)autoSize;

                        // Si existe alguna columna con tamaño superior a la máxima por celda lo cambiamos para que que aparezca el datagrid en toda su amplitud
                        foreach (DataGridViewColumn column in datagrid.Columns)
                        {
                            column.Width = column.GetPreferredWidth(DataGridViewAutoSizeColumnMode.AllCells, false);
                        }
                    }
                }

            }
        }
        /// <summary>
        /// Pone la cifra monetaria con . entre miles
        /// </summary>
        /// <param name="cadena">Cifra a convertir</param>
        /// <returns></returns>
        public string ToMoneda(string cadena)
        {
            // Formats a comma-decimal number string with dots between thousands, e.g.
            // "-1234567,89" gives "-1.234.567,89" and "1234%" gives "1.234%". Everything from the
            // first comma on is kept as the decimal part, so a '%' after the comma stays in it.
            int con = 0;
            bool negativo = false;
            string decimales = "";
            string porcentaje = "";
            if (cadena.StartsWith("-"))
            {
                // Replace removes every '-', not just the leading one.
                cadena = cadena.Replace("-", "");
                negativo = true;
            }
            if(cadena.Contains(",")){
                decimales = cadena.Substring(cadena.IndexOf(","),cadena.Length-cadena.IndexOf(","));
                cadena = cadena.Remove(cadena.IndexOf(","),cadena.Length-cadena.IndexOf(","));
            }
            if(cadena.Contains("%")){
                porcentaje = cadena.Substring(cadena.IndexOf("%"),cadena.Length-cadena.IndexOf("%"));
                cadena = cadena.Remove(cadena.IndexOf("%"), cadena.Length - cadena.IndexOf("%"));
            }

            // Walks right to left counting digits. Inserting at i leaves the unvisited characters
            // to its left in place, so the indexes stay valid. A dot goes before every third digit
            // from the right and never at position 0, so "123" stays as it is and "1234" becomes
            // "1.234". Existing dots are counted like digits.
            for (int i = cadena.Length; i > 0; i--)
            {
                if (con == 3)
                {
                    cadena = cadena.Insert(i, ".");
                    con = 0;
                }

                con++;
            }
            if (negativo)
                cadena = "-" + cadena;
            if(!decimales.Equals(""))
                cadena += decimales;
            if (!porcentaje.Equals(""))
                cadena += porcentaje;

            return cadena;
        }
        /// <summary>
        /// Convierte la cadena en capital, inicios de paabara en mayuscula
        /// </summary>
        /// <param name="cadena">Texto a convertir</param>
        /// <returns></returns>
        public string ToCapital(string cadena)
        {
            // Lower-casing first lets ToTitleCase change all-caps words, which it otherwise leaves
            // untouched. For example, "HOLA MUNDO" becomes "Hola Mundo". Casing follows the
            // current culture.
            cadena = cadena.ToLower();
            return CultureInfo.CurrentCulture.TextInfo.ToTitleCase(cadena);
           
        }
        /// <summary>
        /// dada una cadena de texto en pascal case retorna la cadena separada por espacios
        /// </summary>
        /// <param name="texto"></param>
        /// <param name="preservarAcronimos"></param>
        /// <returns></returns>
        public string agregarEspaciosEnLetraCapital(string texto, bool preservarAcronimos)
        {
            // `|` evaluates both checks, which is harmless since == on strings accepts null.
            if (texto == null | texto == string.Empty)
            {
                return string.Empty;
            }
            // Twice the length covers the worst case of a space before every character.
            StringBuilder resultado = new StringBuilder(texto.Length * 2);
            resultado.Append(texto[0]);
            for (int i = 1; i < texto.Length; i++)
            {
                // "NombreCliente" becomes "Nombre Cliente", and a capital after a space gets no
                // extra space. With preservarAcronimos, "XMLParser" becomes "XML Parser"; without
                // it, the run of capitals stays joined.
                if (char.IsUpper(texto[i]))
                    // Si dentro de aqui esta preservar acrónimos añadimos espacios si el en vez de Loquehay... Resultado 
                    if ((texto[i - 1] != ' ' && !char.IsUpper(texto[i - 1])) || 
                        // Comprobar Acrónimos
                        (preservarAcronimos && char.IsUpper(texto[i - 1]) && i < texto.Length - 1 && !char.IsUpper(texto[i + 1])))
                    {
                        resultado.Append(' ');
                    }
                resultado.Append(texto[i]);
            }
            return resultado.ToString();
        }
        /// <summary>
        /// Traspone una tabla pudiendo dividirla en funcion de dividirResultadosEn, tambien puede o no añadir el espaciador en funcion de conEspaciador
        /// </summary>
        /// <param name="inputTable"></param>
        /// <param name="dividirResultadosEn"></param>
        /// <param name="conEspaciador"></param>
        /// <returns></returns>
        public DataTable TransponerTabla(DataTable inputTable, int dividirResultadosEn, bool conEspaciador)
        {

            // The first output column holds each input column name followed by ':'. Each input row
            // becomes one further column, and all values are strings.
            DataTable table = new DataTable();
            table.Columns.Add();
            foreach (DataRow row in inputTable.Rows)
            {
                table.Columns.Add(); // Añadimos las columnas 

            }
            for (int i = 0; i <= inputTable.Columns.Count - 1; i++)
            {
                DataRow newrow = table.NewRow();
                newrow[0] = inputTable.Columns[i].ColumnName + ":";
                for (int j = 0; j <= inputTable.Rows.Count - 1; j++)
                {
                    newrow[j + 1] = inputTable.Rows[j][i].ToString();
                }
                table.Rows.Add(newrow);
            }
            
            // A dividirResultadosEn below 2 returns the single-block transposition.
            if(dividirResultadosEn < 2) // Filas divididas en X bloques
                return table;
            else
            {
                int espaciadores = 0, division = 0,columnasExistentes = table.Columns.Count; 
                // Rows per block, rounded up. For example, 7 rows in 3 blocks gives 3 rows per
                // block, and the last block holds one row and two rows of "". Casting the count to
                // decimal keeps the fraction that reveals a remainder.
                division = table.Rows.Count / dividirResultadosEn;
                if ((decimal)table.Rows.Count / dividirResultadosEn % 1 > 0)
                    division++;

                DataTable tableNueva = new DataTable();
                // Blocks sit side by side, with block k starting at column k*columnasExistentes.
                // Spacer columns are appended after all of them.
                for (int j = 0; j < (dividirResultadosEn * columnasExistentes); j++)
                    tableNueva.Columns.Add();

                if (conEspaciador)
                {
                    for (int j = 0; j < (dividirResultadosEn - 1); j++)
                    {
                        tableNueva.Columns.Add(); // añadimos columna para separar las dos columnas
                        espaciadores++;
                    }
                }

                
                // Continuamos transponiendo la tabla principal
                for (int i = 0; i < division; i++)
                {
                    DataRow newrow = tableNueva.NewRow();
                    for (int j = 0; j < columnasExistentes; j++)
                    {
                        for (int k = 0; k < dividirResultadosEn; k++)
                        {
                            // Row i of block k is transposed row i + k*division. Positions past
                            // the end are filled with "".
                            if ((i + (k * division)) >= table.Rows.Count)
                                newrow[j + (k * columnasExistentes)] = "";
                            else
                                newrow[j + (k * columnasExistentes)] = table.Rows[i + (k * division)][j].ToString();
                        }
                    }
                    tableNueva.Rows.Add(newrow);
                }

                // Spacers are moved only after all rows are filled, because the fill loop
                // addresses columns by position and assumes no spacers in between. Each pass moves
                // the current last column to just after block i. With 3 columns per block and 3
                // blocks the layout becomes 0-2, spacer, 3-5, spacer, 6-8.
                if (conEspaciador)
                {
                    for (int i = 1; i <= espaciadores; i++)
                        tableNueva.Columns[tableNueva.Columns.Count - 1].SetOrdinal((i * (columnasExistentes)) + (i - 1));
                }

                return tableNueva;
            }
            
        }
        /// <summary>
        /// Convierte un datatable en listviewItem del tamaño de filas del datatable
        /// </summary>
        /// <param name="dt"></param>
        /// <returns></returns>
        public ListViewItem[] DataTable_a_ListviewItem(DataTable dt)
        {
            // Los items que se insertaran en el listView
            ListViewItem[] items = new ListViewItem[dt.Rows.Count];
            // Returns one item per row, with the first column as the item text and the rest as
            // subitems. An empty table gives an empty array.
            int i = 0;

            // Recorremos todas las filas y añadimos los registros en la coleccion de elementmos para después añadirlos
            foreach (DataRow row in dt.Rows)
            {
                ListViewItem item = new ListViewItem(row[0].ToString()); // Añadimos la primera columna no la añadimos en el bucle porque son columnas iterativas
                for (int j = 1; j < dt.Columns.Count; j++)
                {
                    // Values whose text is "True" or "False" are shown as "Si" or "No". The first
                    // column is never translated.
                    if (row[j].ToString().Equals("True"))
                        item.SubItems.Add("Si");
                    else if (row[j].ToString().Equals("False"))
                        item.SubItems.Add("No");
                    else
                        item.SubItems.Add(row[j].ToString()); // Añadimos las columnas
                }
                items[i] = item; // Los añadimos
                i++;
            }
            return items;
        }
        /// <summary>
        /// Suma el valor de las celdas elegidas
        /// </summary>
        /// <param name="celdas"></param>
        /// <returns></returns>
        public List<decimal> sumarCeldasDatagrid(DataGridViewSelectedCellCollection celdas, int redondeo)
        {
            // Always returns two values, the total first and the average second. Parsing uses the
            // current culture.
            decimal total = 0, promedio = 0;
            List<decimal> totalYPromedio = new List<decimal>();
            List<DataGridViewColumn> columnasNoNumericas = new List<DataGridViewColumn>();
            try
            {
                foreach (DataGridViewCell cell in celdas)
                {
                    try
                    {
                        // Las columnas con valores no numericos se guardan en esta lista para ignorar el resto de sus celdas
                        bool columnaNumerica = true;
                        foreach (DataGridViewColumn columna in columnasNoNumericas)
                            if (cell.OwningColumn == columna)
                                columnaNumerica = false;

                        // Si entra no existe la columna, por lo tanto sumamos
                        if (columnaNumerica)
                            if (!Convert.ToString(cell.Value).Equals(""))
                                total += decimal.Parse(cell.Value.ToString());
                    }
                    catch
                    {
                        // The first cell that fails to parse marks its whole column as
                        // non-numeric. Cells of that column already added stay in the total, and
                        // later ones are skipped. Empty or null cells are skipped without marking
                        // the column.
                        columnasNoNumericas.Add(cell.OwningColumn);
                    }
                }
                // If redondeo is outside 0-28, Round throws, and the outer catch leaves the total
                // unrounded and the average at 0.
                total = decimal.Round(total, redondeo);
                // The average divides by all selected cells, including empty and skipped ones: 10,
                // 20, "" and "abc" give 30 and 7.5. With no cells the division throws, the outer
                // catch swallows it and the average stays 0.
                promedio = decimal.Round((total / celdas.Count), redondeo);
            }
            catch { }

            totalYPromedio.Add(total);
            totalYPromedio.Add(promedio);
            return totalYPromedio;
        }

        /// <summary>
        /// Nos sirve para convertir la unidad a la que se quiere convertir un tamaño
        /// </summary>
        /// <param name="conversiones">Datatable de las conversiones de unidades de medida</param>
        /// <param name="tamano">El tamaño a convertir. Ej: 50 PAQ 5 KG o 20 FDX6 LT</param>
        /// <param name="unidadMedida">Unidad a la que se pasa</param>
        /// <returns></returns>
        public decimal getTamanoGranel(DataTable conversiones, string tamano, string unidadMedida)
        {
            // tamano must parse as a decimal by itself under the current culture, or the exception
            // propagates. Units already KG or LT, in any case, return the parsed value unchanged.
            decimal resultadoTamano = decimal.Parse(tamano);
           
            if (!unidadMedida.ToUpper().Equals("KG") & !unidadMedida.ToUpper().Equals("LT"))
            {
                // `&` and `|` evaluate every operand. `&` binds tighter, so the row test reads
                // (Desde matches and Hasta is KG) or (Desde matches and Hasta is LT).
                foreach (DataRow conversion in conversiones.Rows)
                    // Desde = Unidad de medida del producto
                    // Hasta = Unidad a la que queremos pasar, en este caso siempre que la unidad final sea KG o LT
                    if (conversion["Desde"].ToString().ToUpper().Equals(unidadMedida.ToUpper()) & conversion["Hasta"].ToString().ToUpper().Equals("KG") |
                        conversion["Desde"].ToString().ToUpper().Equals(unidadMedida.ToUpper()) & conversion["Hasta"].ToString().ToUpper().Equals("LT"))
                    {
                        // Extraemos el operador y el factor de la fila seleccionada
                        string operador = conversion["Operando"].ToString();
                        // Each match recomputes from the original tamano, so when several rows
                        // match the last one wins. With no match, or an operator other than "*" or
                        // "/", the parsed value is returned. For example, Operando "/" with Factor
                        // "1000" turns 500 into 0.5.
                        string factor = conversion["Factor"].ToString();
                        if (operador.Equals("*"))
                            resultadoTamano = decimal.Parse(tamano) * decimal.Parse(factor);
                        else if (operador.Equals("/"))
                            resultadoTamano = decimal.Parse(tamano) / decimal.Parse(factor);
                    }
            }

            return resultadoTamano;
        }

        /// <summary>
        /// Convierte la cantidad a la deseada
        /// </summary>
        /// <param name="conversiones">Datatable de las conversiones de unidades de medida</param>
        /// <param name="cantidadOTamano">Número a la que se le aplicara la conversión</param>
        /// <param name="desde">Unidad a convertir</param>
        /// <param name="hasta">Unidad a la que se quiere convertir</param>
        /// <returns></returns>
        public decimal convertirUnidadMedida(DataTable conversiones, string cantidadOTamano, string desde, string hasta)
        {
            decimal resultadoTamano = decimal.Parse(cantidadOTamano);
            // Unit names compare case-insensitively, and equal units skip the table.
            if (!desde.ToUpper().Equals(hasta.ToUpper()))
            {
                foreach (DataRow conversion in conversiones.Rows)
                    if (conversion["Desde"].ToString().ToUpper().Equals(desde.ToUpper())
                        && conversion["Hasta"].ToString().ToUpper().Equals(hasta.ToUpper()))
                    {
                        string operador = conversion["Operando"].ToString();
                        string factor = conversion["Factor"].ToString();
                        // Same rules as getTamanoGranel: the last matching row wins, no match
                        // returns the parsed amount, and a "/" row with Factor 0 throws
                        // DivideByZeroException.
                        if (operador.Equals("*"))
                            resultadoTamano = decimal.Parse(cantidadOTamano) * decimal.Parse(factor);
                        else if (operador.Equals("/"))
                            resultadoTamano = decimal.Parse(cantidadOTamano) / decimal.Parse(factor);
                    }
            }
            return resultadoTamano;
        }

        /// <summary>
        /// Copia una tabla en otra a partir del clone de las columnas
        /// </summary>
        /// <param name="origen">DataGridView a copiar</param>
        /// <returns></returns>
        public DataGridView DataGridView_copiar(DataGridView origen)
        {
            DataGridView destino = new DataGridView();
            // A fresh grid has no columns, so the clone loop always runs. Cloning copies the
            // column settings, not the cells.
            if (destino.ColumnCount == 0)
            {
                foreach (DataGridViewColumn column in origen.Columns)
                {
                    // La columna se hereda, se realiza un clone
                    destino.Columns.Add(column.Clone() as DataGridViewColumn);
                }
            }

            DataGridViewRow newRow;
            for (int c = 0; c < origen.Rows.Count; c++)
            {
                // Pasamos las filas y los valores
                newRow = (DataGridViewRow)destino.Rows[c].Clone();
                int i = 0;
                foreach (DataGridViewCell celda in origen.Rows[c].Cells)
                {
                    newRow.Cells[i].Value = celda.Value;
                    i += 1;
                }
                destino.Rows.Add(newRow);
            }

            return destino;
        }
        /// <summary>
        /// Cambia el modo de ordenación de todas las columnas del datagrid
        /// </summary>
        /// <param name="dgv">Datagrid a cambiar</param>
        /// <param name="sortMode">De que tipo</param>
        public void SetGridViewSortMode(DataGridView dgv, DataGridViewColumnSortMode sortMode)
        {
            foreach (DataGridViewColumn column in dgv.Columns)
                column.SortMode = sortMode;
        }

        public void HtmlToString(string html, RichTextBox output)
        {
            // Renders the html in an off-screen WebBrowser and moves it into the RichTextBox
            // through the clipboard, replacing whatever the user had copied.
            WebBrowser wb = new WebBrowser();
            wb.DocumentText = html;
            // DoEvents pumps messages so the browser can finish loading. Other UI events can run
            // while this loop waits.
            while (wb.ReadyState != WebBrowserReadyState.Complete)
                Application.DoEvents();
            wb.Document.ExecCommand("SelectAll", false, null);
            wb.Document.ExecCommand("Copy", false, null);

            // Paste inserts at the box's caret, replacing any selection.
            output.Paste();
        }
    }
}
