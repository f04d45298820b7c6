using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.Data.SqlClient;
using System.IO;
using System.Text.RegularExpressions;

namespace Util
{
    /// <summary>
    /// Es una clase que permite exportar los datos del DataGridView e importar datos de archivos CSV
    /// </summary>
    public class S_Import_Export_CSV
    {
        /// <summary>
        /// Metodo que devuelve un datatable desde un archivo csv
        /// </summary>
        /// <param name="fileName">Nombre del Archivo</param>
        /// <param name="encoding">Codificacion con la cual se carga el archivo(RECOMENDADO: Default)</param>
        /// <param name="separator">Separador de valores del archivo</param>
        /// <returns>DataTable con todo el Contenido del archivo</returns>
        public DataTable ImportarCSV(string fileName, System.Text.Encoding encoding, string separator)
        {
            DataTable datos = null;
            string DELIMITADOR = "\"";
            //obtenemos el contenido del archivo
            if (fileName != null && !fileName.Equals(string.Empty) && File.Exists(fileName))
            {
                try
                {
                    FileInfo fileinfo = new FileInfo(fileName);
                    // The table is named after the file, extension included, e.g. "clientes.csv".
                    string datatable_name = fileinfo.Name;
                    List<string> LineasCSV = new List<string>();  //Array que almacenará las líneas del csv
                    // With this constructor a byte order mark in the file overrides the given
                    // encoding, which only applies to files without one.
                    StreamReader sr = new StreamReader(fileName, encoding);
                    try
                    {
                        String linea = sr.ReadLine();
                        while (linea != null)
                        {
                            LineasCSV.Add(linea);
                            linea = sr.ReadLine();
                        }
                    }
                    finally
                    {
                        // Closed in finally so a failed read still releases the file before the
                        // IOException branch reports it.
                        sr.Close();
                    }
                    //organizamos los datos
                    List<string[]> Datos = new List<string[]>();
                    int max_Columnas = 0;
                    // Cada valor empieza tras el separador: o entre comillas (puede llevar el separador dentro) o hasta el siguiente separador
                    string sep = Regex.Escape(separator);
                    // Each match is a separator followed by either a quoted value that ends right
                    // before the next separator or the line end, or everything up to the next
                    // separator. A quoted value may contain the separator but no quote. With ";"
                    // the line a;"b;c";d gives a, b;c and d.
                    Regex campo = new Regex(sep + "(" + DELIMITADOR + "[^" + DELIMITADOR + "]*" + DELIMITADOR + "(?=" + sep + "|$)|(?:(?!" + sep + ").)*)");
                    foreach (string l in LineasCSV)
                    {
                        // The separator is prepended because the pattern expects one before every
                        // value, the first included. An empty line yields one empty value, and a
                        // trailing separator adds an empty last value. Every quote character is
                        // removed, whether or not the value was quoted.
                        string[] valores = campo.Matches(separator + l).Cast<Match>().Select(m => m.Groups[1].Value.Replace(DELIMITADOR, "")).ToArray();
                        // Rows may differ in length; the table gets as many columns as the widest
                        // line, header included.
                        if (valores.Length > max_Columnas) max_Columnas = valores.Length;
                        // The header line is stored as a data row too and removed once the table
                        // is built. A row shorter than the column count is padded with DBNull when
                        // it is added.
                        Datos.Add(valores);
                    }
                    // aqui realizamos la creación del DataTable con los datos
                    datos = new DataTable(datatable_name);
                    // :::::::::::::::::::::::::::::::::::::::::::
                    // ::::de primer definimos las columnas::::::
                    // :::::::::::::::::::::::::::::::::::::::::::
                    for (int i = 0; i < max_Columnas; i++)
                    {
                        DataColumn dc = new DataColumn();
                        try
                        {
                            // The first line gives the names. When it is shorter than the widest
                            // row, GetValue throws and the catch leaves the name empty, so Add
                            // gives the column a default name.
                            dc.ColumnName = Datos[0].GetValue(i).ToString();
                        }
                        catch
                        {

                        }
                        // Two equal header names make Add throw a DuplicateNameException, which
                        // reaches the general catch and becomes the generic read error.
                        datos.Columns.Add(dc);
                    }
                    // :::::::::::::::::::::::::::::::::::::
                    // ::::Definimos las filas y ::::::::::
                    // ::::llenamos con los datos::::::::::
                    // :::::::::::::::::::::::::::::::::::::
                    foreach (string[] data in Datos)
                        datos.Rows.Add(data);
                    //borramos el primero que es el titulo
                    datos.Rows.RemoveAt(0);
                    // :::::::::::::::::::::::::::::::::::::::
                    // ::::::Guardamos la definición::::::::::
                    // :::::::::::::::::::::::::::::::::::::::
                    datos.AcceptChanges();
                }
                catch (IOException)
                {
                    throw new Exception("No se puede obtener acceso exclusivo al archivo o no se puede leer.\nCompruebe que otra aplicación no lo esté utilizando");
                }
                catch
                {
                    // Any other failure ends here, including an empty file, where there is no
                    // first row to remove. The original exception is not kept.
                    throw new Exception("No se puede leer el archivo CSV.");
                }
            }
            else
            {
                // A null, empty or nonexistent path throws before anything is read.
                throw new System.IO.FileNotFoundException("El sistema no puede encontrar el archivo CSV.");
            }
            return datos;
        }

        /// <summary>
        /// Metodo que exporta los datos de un DataGridView a CSV
        /// </summary>
        /// <param name="data">DataGridView a exportar</param>
        /// <param name="separador">Caracter de separacion de registros</param>
        /// <param name="delimitador_texto">Delimitador de Texto</param>
        public void ExportarCSV(DataGridView data, string separador, string delimitador_texto)
        {
            //Creamos las variables necesarias 
            int Fila, Columna, numFilas, numCol;
            // The name comes from the minutes elapsed today in the current culture: 13:30:15 gives
            // "temp 810.25.csv". The same time on another day gives the same name, hence the
            // delete below.
            String dir = Application.LocalUserAppDataPath + "\\temp " + DateTime.Now.TimeOfDay.TotalMinutes.ToString() + ".csv";
            String texto;
            //Iniciamos las variables
            numFilas = data.RowCount;
            numCol = data.ColumnCount;
            texto = "";

            //Ruta en la que se guarda en CSV...
            try
            {
                // File.OpenWrite does not truncate an existing file, so an old file with this name
                // is deleted first; a failed delete is ignored.
                File.Delete(dir);
            }
            catch
            {
            }
            //Definimos los controladores necesarios
            Stream objStreamCSV = File.OpenWrite(dir);
            // Encoding.Default is the platform's default encoding, so the output bytes depend on
            // the machine.
            StreamWriter objStreamWriter = new StreamWriter(objStreamCSV, Encoding.Default);
            //ESCRIBIMOS LOS ENCABEZADOS
            for (Columna = 0; Columna < numCol; Columna++)
            {
                //Estructura 
                // com1;com2;com3... 
                texto += delimitador_texto + data.Columns[Columna].HeaderText + delimitador_texto + separador;
            }
            //Escribimos los encabezados
            objStreamWriter.WriteLine(texto);
            texto = "";
            //ESCRIBIMOS ELEMENTOS
            //Recorremos todo los valores del DataGridView
            for (Fila = 0; Fila < numFilas; Fila++)
            {
                // RowCount includes the new-row line when the grid lets users add rows; its cells
                // are null and export as empty values.
                for (Columna = 0; Columna < numCol; Columna++)
                {
                    DataGridViewRow r = data.Rows[Fila];
                    // A cell that throws is left out along with its delimiters and separator, so
                    // later values in that row shift one column left.
                    try
                    {
                        //Estructura
                        // com1;
                        // com1;com2;com3...
                        // com1;com2;com3...
                        texto += delimitador_texto + Convert.ToString(r.Cells[Columna].Value) + delimitador_texto + separador;
                    }
                    catch { }
                }
                // Every value, header included, is followed by the separator and nothing is
                // escaped: with ";" and a double quote, A and B give "A";"B"; . Read back with
                // ImportarCSV, that trailing separator adds an empty last column.
                objStreamWriter.WriteLine(texto);
                texto = "";
            }
            //CERRAMOS EL ESCRITOR
            objStreamWriter.Close();

            try
            {
                // Any failure to start the viewer is reported as file-not-found, although the file
                // has already been written.
                AbrirArchivo(Path.GetFullPath(dir));
            }
            catch (Exception)
            {
                throw new Exception("No se encuentra el archivo");
            }
        }

        /// <summary>
        /// Metodo que exporta los datos de un DataTable a CSV
        /// </summary>
        /// <param name="data">DataTable a exportar</param>
        /// <param name="separador">Caracter de separacion de registros</param>
        /// <param name="delimitador_texto">Delimitador de Texto</param>
        public void ExportarCSV(DataTable data, string separador, string delimitador_texto)
        {
            //Creamos las variables necesarias 
            int Columna, numFilas, numCol;
            String dir = Application.LocalUserAppDataPath + "\\temp " + DateTime.Now.TimeOfDay.TotalMinutes.ToString() + ".csv";
            String texto;
            //Iniciamos las variables
            numFilas = data.Rows.Count;
            numCol = data.Columns.Count;
            texto = "";
            // Before writing, every .csv in this folder is deleted, earlier exports included;
            // files that cannot be deleted, such as ones still open, are skipped.
            String[] archivos_borrar = Directory.GetFiles(Application.LocalUserAppDataPath + "\\", "*.csv");
            foreach (string archivo_borrar in archivos_borrar)
            {
                try
                {
                    File.Delete(archivo_borrar);
                }
                catch
                {
                }
            }
            //Ruta en la que se guarda en CSV...
            try
            {
                File.Delete(dir);
            }
            catch
            {
            }
            //Definimos los controladores necesarios
            Stream objStreamCSV = File.OpenWrite(dir);
            StreamWriter objStreamWriter = new StreamWriter(objStreamCSV, Encoding.Default);
            //ESCRIBIMOS LOS ENCABEZADOS
            for (Columna = 0; Columna < numCol; Columna++)
            {
                //Estructura 
                // com1;com2;com3... 
                texto += delimitador_texto + data.Columns[Columna].ColumnName + delimitador_texto + separador;
            }
            //Escribimos los encabezados
            objStreamWriter.WriteLine(texto);
            texto = "";
            //ESCRIBIMOS ELEMENTOS
            //Recorremos todo los valores del DataTable
            foreach (DataRow dr in data.Rows)
            {
                // DBNull values become empty strings through ToString.
                for (Columna = 0; Columna < numCol; Columna++)
                {
                    //Estructura
                    // com1;
                    // com1;com2;com3...
                    // com1;com2;com3...
                    texto += delimitador_texto + dr[Columna].ToString() + delimitador_texto + separador;
                }
                objStreamWriter.WriteLine(texto);
                texto = "";
            }
            //CERRAMOS EL ESCRITOR
            objStreamWriter.Close();

            try
            {
                AbrirArchivo(Path.GetFullPath(dir));
            }
            catch (Exception)
            {
                throw new Exception("No se encuentra el archivo");
            }
        }

        /// <summary>
        /// The query text runs as given, and only the first result table is exported.
        /// </summary>
        public void ExportarCSV(string consulta, string tabla, string separador, string delimitador_texto, SqlConnection con)
        {
            DataSet datos = getConsulta(consulta, tabla, con);
            if (datos.Tables.Count == 0) // La consulta ha fallado y getConsulta ya lo ha avisado
                return;
            //Creamos las variables necesarias 
            int Fila, Columna, numFilas, numCol;
            String dir = Application.LocalUserAppDataPath + "\\temp " + DateTime.Now.TimeOfDay.TotalMinutes.ToString() + ".csv";
            String texto;
            //Iniciamos las variables
            numFilas = datos.Tables[0].Rows.Count;
            numCol = datos.Tables[0].Columns.Count;
            texto = "";

            // The sweep also removes any earlier file at dir, as it sits in the same folder and
            // ends in .csv.
            String[] archivos_borrar = Directory.GetFiles(Application.LocalUserAppDataPath + "\\", "*.csv");
            foreach (string archivo_borrar in archivos_borrar)
            {
                try
                {
                    File.Delete(archivo_borrar);
                }
                catch
                {
                }
            }
            //Definimos los controladores necesarios
            Stream objStreamCSV = File.OpenWrite(dir);
            StreamWriter objStreamWriter = new StreamWriter(objStreamCSV, Encoding.Default);
            //ESCRIBIMOS LOS ENCABEZADOS
            for (Columna = 0; Columna < numCol; Columna++)
            {
                //Estructura 
                // com1;com2;com3... 
                texto += delimitador_texto + datos.Tables[0].Columns[Columna].ColumnName + delimitador_texto + separador;
            }
            //Escribimos los encabezados
            objStreamWriter.WriteLine(texto);
            texto = "";
            //ESCRIBIMOS ELEMENTOS
            //Recorremos todo los valores de la consulta
            for (Fila = 0; Fila < numFilas; Fila++)
            {
                for (Columna = 0; Columna < numCol; Columna++)
                {
                    DataRow r = datos.Tables[0].Rows[Fila];
                    //Estructura
                    // com1;
                    // com1;com2;com3...
                    // com1;com2;com3...
                    texto += delimitador_texto + r[Columna].ToString() + delimitador_texto + separador;
                }
                objStreamWriter.WriteLine(texto);
                texto = "";
            }
            //CERRAMOS EL ESCRITOR
            objStreamWriter.Close();

            try
            {
                AbrirArchivo(Path.GetFullPath(dir));
            }
            catch (Exception)
            {
                throw new Exception("No se encuentra el archivo");
            }
        }

        /// <summary>
        /// Metodo que exporta los datos de un DataTable a TXT
        /// </summary>
        /// <param name="data">DataTable a exportar</param>
        public void ExportarTXT(DataTable data)
        {
            SaveFileDialog ventana = new SaveFileDialog();
            ventana.AddExtension = true;
            ventana.CheckPathExists = true;
            ventana.DefaultExt = "txt";
            ventana.Filter = "Archivo TXT|*.txt";
            ventana.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
            ventana.OverwritePrompt = true;
            ventana.ShowHelp = false;
            ventana.Title = "Escoja un nombre para su archivo TXT";
            ventana.ValidateNames = true;
            // Cancelling the dialog writes nothing and returns without a message.
            if (ventana.ShowDialog() == DialogResult.OK)
            {
                if (ventana.FileName.Equals(""))
                    throw new S_Excepcion("E", "Debe indicar un nombre de archivo");

                //Creamos las variables necesarias 
                int Columna, numCol;
                String dir = ventana.FileName;
                //Iniciamos las variables
                numCol = data.Columns.Count;
                //Ruta en la que se guarda el TXT...
                try
                {
                    // OpenWrite below does not truncate, so the chosen file is removed first; the
                    // dialog has already asked before overwriting.
                    File.Delete(dir);
                }
                catch
                {
                }
                string linea = "";
                string texto = "";
                //Definimos los controladores necesarios
                foreach (DataRow dr in data.Rows)
                {
                    for (Columna = 0; Columna < numCol; Columna++)
                    {
                        // Values are joined with no separator: 12 and "ab" give "12ab".
                        linea += dr[Columna].ToString();
                    }
                    // The whole text is built in memory before the file is opened.
                    texto = texto + linea + Environment.NewLine;
                    linea = "";
                }
                Stream objStreamTXT = File.OpenWrite(dir);
                StreamWriter objStreamWriter = new StreamWriter(objStreamTXT, Encoding.Default);
                objStreamWriter.Write(texto);
                objStreamWriter.Close();
                new S_Excepcion("I", "Archivo Exportado con éxito");
            }
        }

        /// <summary>
        /// Metodo que exporta los datos de una tabla a Plantilla
        /// </summary>
        /// <param name="tabla">Tabla que se desea exportar</param>
        /// <param name="separador">Caracter de separacion de registros</param>
        /// <param name="delimitador_texto">Delimitador de Texto</param>
        /// <param name="con">Conexion a la BD</param>
        public void ExportarPlantilla(string tabla, string separador, string delimitador_texto, SqlConnection con)
        {
            // Each dot-separated part is stripped of brackets and quoted again, so dbo.Clientes
            // and [dbo].[Clientes] both give [dbo].[Clientes]. A dot inside a bracketed name is
            // split like any other, and a null name becomes [].
            string[] partes = (tabla ?? "").Split('.');
            SqlCommandBuilder constructor = new SqlCommandBuilder();
            for (int i = 0; i < partes.Length; i++)
                partes[i] = constructor.QuoteIdentifier(partes[i].Trim().TrimStart('[').TrimEnd(']'));
            // One row is enough, because only the column names are written.
            DataSet datos = getConsulta("select top 1 * from " + string.Join(".", partes), tabla, con);
            if (datos.Tables.Count == 0) // La consulta ha fallado y getConsulta ya lo ha avisado
                return;
            //Creamos las variables necesarias 
            int Columna, numFilas, numCol;
            String dir = Application.LocalUserAppDataPath + "\\temp " + DateTime.Now.TimeOfDay.TotalMinutes.ToString() + ".csv";
            String texto;
            //Iniciamos las variables
            numFilas = datos.Tables[0].Rows.Count;
            numCol = datos.Tables[0].Columns.Count;
            texto = "";
            //Ruta en la que se guarda en CSV...
            String[] archivos_borrar = Directory.GetFiles(Application.LocalUserAppDataPath + "\\", "*.csv");
            foreach (string archivo_borrar in archivos_borrar)
            {
                try
                {
                    File.Delete(archivo_borrar);
                }
                catch { }
            }
            Stream objStreamCSV = File.OpenWrite(dir);
            StreamWriter objStreamWriter = new StreamWriter(objStreamCSV, Encoding.Default);
            for (Columna = 0; Columna < numCol; Columna++)
            {
                texto += delimitador_texto + datos.Tables[0].Columns[Columna].ColumnName + delimitador_texto + separador;
            }
            //Escribimos los encabezados
            objStreamWriter.WriteLine(texto);
            texto = "";
            //CERRAMOS EL ESCRITOR
            objStreamWriter.Close();
            
            try
            {
                AbrirArchivo(Path.GetFullPath(dir));
            }
            catch (Exception)
            {
                throw new Exception("No se encuentra el archivo");
            }
        }

        /// <summary>
        /// Metodo que exporta una consulta a CSV y guarda el archivo.
        /// </summary>
        /// <param name="ruta_archivo">ruta del archivo</param>
        /// <param name="consulta">Consulta a Ejecutar</param>
        /// <param name="tabla">Nombre de la tabla resultante</param>
        /// <param name="separador">caracter para separar registros</param>
        /// <param name="delimitador_texto">Delimitador de Texto</param>
        /// <param name="con">Conexion hacia la base de datos</param>
        public void ExportaryGuardar(string ruta_archivo, string consulta, string tabla, string separador, string delimitador_texto, SqlConnection con)
        {
            DataSet datos = getConsulta(consulta, tabla, con);
            if (datos.Tables.Count == 0) // La consulta ha fallado y getConsulta ya lo ha avisado
                return;
            //Creamos las variables necesarias 
            int Fila, Columna, numFilas, numCol;
            // ".csv" is always appended, so "informe.csv" would give "informe.csv.csv". This
            // overload neither clears the folder nor opens the file.
            String dir = ruta_archivo + ".csv";
            String texto;
            //Iniciamos las variables
            numFilas = datos.Tables[0].Rows.Count;
            numCol = datos.Tables[0].Columns.Count;
            texto = "";
            //Ruta en la que se guarda en CSV...
            try
            {
                File.Delete(ruta_archivo + ".csv");
            }
            catch
            {
            }
            //Definimos los controladores necesarios
            Stream objStreamCSV = File.OpenWrite(dir);
            StreamWriter objStreamWriter = new StreamWriter(objStreamCSV, Encoding.Default);
            //ESCRIBIMOS LOS ENCABEZADOS
            for (Columna = 0; Columna < numCol; Columna++)
            {
                //Estructura 
                // com1;com2;com3... 
                texto += delimitador_texto + datos.Tables[0].Columns[Columna].ColumnName + delimitador_texto + separador;
            }
            //Escribimos los encabezados
            objStreamWriter.WriteLine(texto);
            texto = "";
            //ESCRIBIMOS ELEMENTOS
            //Recorremos todo los valores de la consulta
            for (Fila = 0; Fila < numFilas; Fila++)
            {
                for (Columna = 0; Columna < numCol; Columna++)
                {
                    DataRow r = datos.Tables[0].Rows[Fila];
                    //Estructura
                    // com1;
                    // com1;com2;com3...
                    // com1;com2;com3...
                    texto += delimitador_texto + r[Columna].ToString() + delimitador_texto + separador;
                }
                objStreamWriter.WriteLine(texto);
                texto = "";
            }
            //CERRAMOS EL ESCRITOR
            objStreamWriter.Close();
        }

        /// <summary>
        /// Abre el archivo con el programa que el escritorio tiene asociado.
        /// En Linux lo abre xdg-open: Process.Start de un documento no lo abre con Mono.
        /// </summary>
        /// <param name="ruta">Ruta completa del archivo</param>
        private void AbrirArchivo(string ruta)
        {
            // Temporary names contain a space, e.g. "temp 810.25.csv", so the path is quoted to
            // reach xdg-open as one argument.
            if (Environment.OSVersion.Platform == PlatformID.Unix)
                System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo("xdg-open", "\"" + ruta + "\"") { UseShellExecute = false });
            else
                System.Diagnostics.Process.Start(ruta);
        }

        /// <summary>
        /// Metodo que ejecuta una consulta y devuelve un dataset
        /// </summary>
        /// <param name="consulta">consulta</param>
        /// <param name="tabla">nombre de la tabla resultante</param>
        /// <param name="con">Conexion hacia la BD</param>
        /// <returns>DataSet con el resultado de la consulta</returns>
        private DataSet getConsulta(string consulta, string tabla, SqlConnection con)
        {
            // Errors are shown to the user and not rethrown; callers detect failure by finding no
            // tables.
            DataSet datos = new DataSet();
            try
            {
                SqlDataAdapter da = new SqlDataAdapter(consulta, con);
                // Fill opens a closed connection and closes it again; an open one is left open.
                da.Fill(datos, tabla);
            }
            catch (SqlException error)
            {
                if (error.Number == 10054)
                    MessageBox.Show("Se ha Perdido la conexion,por favor conéctese nuevamente", "Error con la conexion", MessageBoxButtons.OK, MessageBoxIcon.Error);
                else
                    MessageBox.Show("Error al obtener la información,\nNumero de error:" + error.Number.ToString(), "Error:" + error.Number.ToString(), MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                MessageBox.Show("Error al obtener la informacion de la base de datos", "Error de BD", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            return datos;
        }

    }
}
