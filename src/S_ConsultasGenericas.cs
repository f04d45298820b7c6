/*
 * Runs SQL Server queries and hands back the results as an ArrayList, a List<string>, a string[,],
 * a DataTable or a DataSet. The two single-column readers open and close the connection
 * themselves, while the adapter-based methods leave that to SqlDataAdapter.Fill. Apart from the
 * List<string> reader, which rethrows, each method logs errors to the console, usually shows a
 * message box, and returns an empty or partial result. The search methods assemble either a
 * stored-procedure call or a filtered SELECT and run it through the SqlCommand DataTable overload.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Windows.Forms;
using System.Collections;
using System.Data.SqlClient;

namespace Util
{
    public class S_ConsultasGenericas
    {
        /// <summary>
        /// Collects the first column of every row as strings. The connection must arrive closed,
        /// because an already open one makes Open throw, which ends in the generic error dialog.
        /// Rows read before a failure stay in the returned list.
        /// </summary>
        public ArrayList Consultas_1_Dimension(SqlConnection con, string consulta)
        {
            ArrayList alValores = new ArrayList();
            try
            {
                con.Open();
                SqlCommand com = new SqlCommand(consulta, con);
                SqlDataReader dr = com.ExecuteReader();
                while (dr.Read())
                {
                    alValores.Add(dr[0].ToString());
                }
                con.Close();
            }
            catch (SqlException ex)
            {
                Console.WriteLine(ex.Message);
                // SQL errors go one of three ways: 208 shows the wrong-database dialog, 10054 is
                // only written to the console, and any other number is shown with its text.
                if (ex.Number == 208)
                {
                    //Base de datos seleccionada en el app.config no existe o no esta accesible
                    MessageBox.Show("Error con la base de datos\n¿Seguro que la base de datos que eligío es la correcta?", "Base de datos Incorrecta", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
                else if (ex.Number == 10054)
                {
                }
                else
                {
                    MessageBox.Show("Error Número:" + ex.Number.ToString() + "\n" + ex.Message, "Error de BD", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                MessageBox.Show("Error al obtener la información de la base de datos", "Error de BD", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            finally
            {
                // Runs even after an exception, so the connection is not left open; after the
                // Close in the try block this second call has no effect.
                con.Close();
            }
            return alValores;
        }
        public List<string> Consultas_1_Dimension(SqlCommand com, string nombrePrimerElemento)
        {
            List<string> listaValores = new List<string>();
            // Passing null leaves out the leading extra entry, so the list holds only query
            // values.
            if(nombrePrimerElemento!=null)
                listaValores.Add(nombrePrimerElemento);
            try
            {
                com.Connection.Open();
                SqlDataReader dr = com.ExecuteReader();
                while (dr.Read())
                {
                    listaValores.Add(dr[0].ToString());
                }
            }
            catch (SqlException ex)
            {
                Console.WriteLine(ex.Message);
                throw ex;
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                throw ex;
            }
            finally
            {
                // Closes the command's connection whether the read finished or threw.
                com.Connection.Close();
            }
            return listaValores;
        }
        /// <summary>
        /// Obtiene un arreglo de 2 Dimensiones directamente de la base de datos
        /// </summary>
        /// <param name="con">Conexion de la base de datos</param>
        /// <param name="consulta">Consulta en SQL</param>
        /// <returns>Arreglo bidimencional de la consulta</returns>
        public string[,] Consultas_2_Dimensiones_Array(SqlConnection con, string consulta)
        {
            // Stays null if the fill throws, so callers must check for null; a query with no rows
            // instead gives a 0 by n array.
            string[,] strMatriz2Dim = null;
            try
            {
                SqlDataAdapter da = new SqlDataAdapter(consulta, con);
                DataTable dt = new DataTable();
                da.Fill(dt);
                // Sized rows by columns, so 3 rows of 2 columns gives [3,2].
                strMatriz2Dim = new string[dt.Rows.Count, dt.Columns.Count];
                int i;
                int cantRows = 0;
                foreach (DataRow dr in dt.Rows)
                {
                    // i is reset for each row and indexes the columns by position, while cantRows
                    // advances once per row.
                    i = 0;
                    foreach (DataColumn dc in dt.Columns)
                    {
                        // A database null becomes an empty string, because DBNull.ToString returns
                        // String.Empty.
                        strMatriz2Dim[cantRows, i] = dr[i].ToString();
                        i++;
                    }
                    cantRows++;
                }
            }
            catch (SqlException sqlEx)
            {
                Console.WriteLine(sqlEx.Message);
                if (sqlEx.Number == 10054)
                {
                }
                else
                {
                    MessageBox.Show("Error al obtener la información,\nNumero de error:" + sqlEx.Number.ToString() + "\n" + sqlEx.Message, "Error:" + sqlEx.Number.ToString(), MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                MessageBox.Show("Error al obtener la información de la base de datos", "Error de BD", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            return strMatriz2Dim;
        }
        /// <summary>
        /// Fills a DataSet and returns only its first table. If the fill failed or produced no
        /// tables, it returns a fresh empty DataTable, so the result is never null.
        /// </summary>
        public DataTable Consultas_2_Dimensiones_DT(SqlConnection con, string consulta)
        {
            DataSet ds = new DataSet();
            try
            {
                SqlDataAdapter da = new SqlDataAdapter(consulta, con);
                da.Fill(ds);
                
            }
            catch (SqlException sqlEx)
            {
                Console.WriteLine(sqlEx.Message);
                if (sqlEx.Number == 10054)
                {
                }
                else
                {
                    MessageBox.Show("Error al obtener la información,\nNumero de error:" + sqlEx.Number.ToString() + "\n" + sqlEx.Message, "Error:" + sqlEx.Number.ToString(), MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
                Console.WriteLine(sqlEx.Message);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                MessageBox.Show("Error al obtener la informacion de la base de datos", "Error de BD", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            if (ds.Tables.Count == 0) return new DataTable();
            return ds.Tables[0];
            

        }
        /// <summary>
        /// The DataTable is created before the fill, so a failure returns an empty or partly filled
        /// table rather than null. doBuscarCualquierColumna runs every search through this method.
        /// </summary>
        public DataTable Consultas_2_Dimensiones_DT(SqlCommand com)
        {
            DataTable dt = new DataTable();
            try
            {
                SqlDataAdapter da = new SqlDataAdapter(com);
                da.Fill(dt);

            }
            catch (SqlException sqlEx)
            {
                Console.WriteLine(sqlEx.Message);
                if (sqlEx.Number == 10054)
                {
                }
                else
                {
                    MessageBox.Show("Error al obtener la información,\nNumero de error:" + sqlEx.Number.ToString() + "\n" + sqlEx.Message, "Error:" + sqlEx.Number.ToString(), MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
                Console.WriteLine(sqlEx.Message);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                MessageBox.Show("Error al obtener la informacion de la base de datos", "Error de BD", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            return dt;
        }

        /// <summary>
        /// Each result set of the query becomes one table in the DataSet; on error the set comes
        /// back empty or partial.
        /// </summary>
        public DataSet Consultas_2_Dimensiones_DS(SqlConnection con, string consulta)
        {
            DataSet ds = new DataSet();
            try
            {
                SqlDataAdapter da = new SqlDataAdapter(consulta, con);
                da.Fill(ds);
            }
            catch (SqlException sqlEx)
            {
                Console.WriteLine(sqlEx.Message);
                if (sqlEx.Number == 10054)
                {
                }
                else
                {
                    MessageBox.Show("Error al obtener la información,\nNumero de error:" + sqlEx.Number.ToString() + "\n" + sqlEx.Message, "Error:" + sqlEx.Number.ToString(), MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                MessageBox.Show("Error al obtener la informacion de la base de datos", "Error de BD", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            return ds;
        }
        /// <summary>
        /// Same as the overload above, but runs a prepared command, so its parameters and command
        /// type are used as given.
        /// </summary>
        public DataSet Consultas_2_Dimensiones_DS(SqlCommand com)
        {
            DataSet ds = new DataSet();
            try
            {
                SqlDataAdapter da = new SqlDataAdapter(com);
                da.Fill(ds);
            }
            catch (SqlException sqlEx)
            {
                Console.WriteLine(sqlEx.Message);
                if (sqlEx.Number == 10054)
                {
                }
                else
                {
                    MessageBox.Show("Error al obtener la información,\nNumero de error:" + sqlEx.Number.ToString() + "\n" + sqlEx.Message, "Error:" + sqlEx.Number.ToString(), MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                MessageBox.Show("Error al obtener la informacion de la base de datos", "Error de BD", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            return ds;
        }
        public DataTable BuscarCualquierColumna(String nombreColumnaABuscar, string valorEnColumna, String nombreColumnaVigente, String filtroAdicional, String orderBy, string nombreVista, string nombreColumnaPK, bool top200, SqlConnection con)
        {
            // Passes null for ejecutarCOMO, so the search runs without the prefix and the trailing
            // revert.
            return doBuscarCualquierColumna(nombreColumnaABuscar, valorEnColumna, nombreColumnaVigente, filtroAdicional, orderBy, nombreVista, nombreColumnaPK, top200, null, con);
        }
        public DataTable BuscarCualquierColumna(String nombreColumnaABuscar, string valorEnColumna, String nombreColumnaVigente, String filtroAdicional, String orderBy, string nombreVista, string nombreColumnaPK, bool top200, string ejecutarCOMO, SqlConnection con)
        {
            return doBuscarCualquierColumna(nombreColumnaABuscar, valorEnColumna, nombreColumnaVigente, filtroAdicional, orderBy, nombreVista, nombreColumnaPK, top200, ejecutarCOMO, con);
        }
        /// <summary>
        /// Has two modes: "Cualquiera" calls the stored procedure BuscarCualquierColumna with every
        /// fragment as a parameter, and any other value builds a text SELECT over nombreVista.
        /// nombreColumnaPK must not be null in the text mode, because Replace is called on it
        /// outside any try block.
        /// </summary>
        private DataTable doBuscarCualquierColumna(String nombreColumnaABuscar, string valorEnColumna, String nombreColumnaVigente, String filtroAdicional, String orderBy, string nombreVista, string nombreColumnaPK, bool top200, string ejecutarCOMO, SqlConnection con)
        {
            SqlCommand com = new SqlCommand();
            com.Connection = con;
            String strComandoSQL = String.Empty;

            //Tratamos la columna VIGENTE
            if (nombreColumnaVigente == null) nombreColumnaVigente = String.Empty;
            // Brackets are stripped so the name can be wrapped in exactly one pair below.
            nombreColumnaVigente = nombreColumnaVigente.Replace("[", "").Replace("]", "");
            // For example, "Vigente" becomes " and [Vigente]=1"; both modes use this fragment.
            if (nombreColumnaVigente != String.Empty)
                strComandoSQL = " and [" + nombreColumnaVigente + "]=1";
            //Tratamos los filtros Adicionales
            if (filtroAdicional == null) filtroAdicional = "";
            //Debe venir un orderBy
            if (orderBy == null) orderBy = String.Empty;

            //ejecutar COMO
            String revertirCOMO = String.Empty;
            if (ejecutarCOMO == null) ejecutarCOMO = String.Empty;
            // A non-empty ejecutarCOMO is put in front of the text query and " revert " is
            // appended after it; the procedure receives it as a parameter instead.
            if (ejecutarCOMO != String.Empty) revertirCOMO = " revert ";


            // The match is exact and case-sensitive, so "cualquiera" takes the text path.
            if (nombreColumnaABuscar.Equals("Cualquiera"))
            {
                // "Nombre" becomes " order by Nombre"; a value that already contains the lowercase
                // "order by" is left as it is.
                if (orderBy != String.Empty & !orderBy.Contains("order by")) orderBy = " order by " + orderBy;

                // Here no SQL is assembled; the filter, order and top-200 choice are passed to the
                // procedure to apply.
                com.CommandType = CommandType.StoredProcedure;
                com.CommandText = "BuscarCualquierColumna";
                com.Parameters.Add("@buscarTermino", SqlDbType.VarChar).Value = valorEnColumna;
                com.Parameters.Add("@tabla", SqlDbType.VarChar).Value = nombreVista;
                com.Parameters.Add("@vigente", SqlDbType.VarChar).Value = strComandoSQL;
                com.Parameters.Add("@filtrosAdicionales", SqlDbType.VarChar).Value = filtroAdicional;
                com.Parameters.Add("@top200", SqlDbType.Bit).Value = top200;
                com.Parameters.Add("@orderBy", SqlDbType.VarChar).Value = orderBy;
                com.Parameters.Add("@ejecutarCOMO", SqlDbType.VarChar).Value = ejecutarCOMO;
            }
            else
            {
                // The parameter takes the search value before the variable is reused below to hold
                // the WHERE fragment. A null value becomes an empty string.
                com.Parameters.Add("@valorEnColumna", SqlDbType.VarChar).Value = valorEnColumna ?? String.Empty;
                //Tratamos el filtro sql
                if (nombreColumnaABuscar.Contains("+"))
                {
                    nombreColumnaPK = nombreColumnaPK.Replace("[", "").Replace("]", "");
                    //Buscar en varias columna
                    String[] strFiltro = nombreColumnaABuscar.Split('+');
                    // and ([1] like '%' + @valorEnColumna + '%' or [2] like '%' + @valorEnColumna + '%')
                    String strCondicion = " and (";
                    foreach (String str in strFiltro)
                    {
                        // Each listed column gets a contains-style match on the same parameter.
                        strCondicion += "[" + str.Replace("[", "").Replace("]", "") + "] like '%' + @valorEnColumna + '%' or ";
                    }
                    strCondicion += ")";
                    // "Nombre+Apellido" yields " and ([Nombre] like '%' + @valorEnColumna + '%' or
                    // [Apellido] like '%' + @valorEnColumna + '%' )"; the replace drops the
                    // trailing "or".
                    valorEnColumna = strCondicion.Replace("or )", ")");
                }
                else
                {
                    nombreColumnaABuscar = nombreColumnaABuscar.Replace("[", "").Replace("]", "");
                    nombreColumnaPK = nombreColumnaPK.Replace("[", "").Replace("]", "");
                    // No wildcards are added here, so the caller's value decides the match: "ab"
                    // matches only exactly "ab", while "ab%" matches anything starting with "ab".
                    valorEnColumna = " and [" + nombreColumnaABuscar + "] like @valorEnColumna";
                }

                String strTop = String.Empty;
                if (top200) strTop = " top 200 ";

                if (orderBy != String.Empty & !orderBy.Contains("order by")) orderBy = " order by " + orderBy;
                // [PK]=[PK] holds for every row with a non-null key, so each later fragment can
                // begin with " and ", and filtroAdicional must bring its own leading " and ".
                // Example: " select  top 200  * from V where [Id]=[Id]  and [Nombre] like
                // @valorEnColumna and [Vigente]=1 order by Nombre".
                com.CommandText = ejecutarCOMO + " select " + strTop + " * from " + nombreVista + " where [" + nombreColumnaPK + "]=[" + nombreColumnaPK + "] " + valorEnColumna + strComandoSQL + filtroAdicional + orderBy + revertirCOMO;
            }
            // Errors are handled inside this call, so a failed search returns an empty table.
            return Consultas_2_Dimensiones_DT(com);
        }
    }
}
