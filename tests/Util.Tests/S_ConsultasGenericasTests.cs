/*
 * Integration tests for S_ConsultasGenericas and the SQL-based exports of S_Import_Export_CSV, run
 * against the database in UTIL_SQL_CONEXION. The static constructor seeds it once for the class
 * with four Clientes rows and 250 Muchos rows. Each call gets a new connection from Con, or a
 * parameterised command from Comando. Methods that report errors in a window are run inside
 * Ventanas.Atender, which answers OK. The command overloads are expected to let SqlException
 * through instead.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using Util;
using Xunit;

namespace Util.Tests
{
    /// <summary>
    /// Contra el sustituto de SQL Server (stubs/SqlServer) que arranca test.sh
    /// </summary>
    public class S_ConsultasGenericasTests
    {
        static readonly string Conexion = Environment.GetEnvironmentVariable("UTIL_SQL_CONEXION");
        readonly S_ConsultasGenericas consultas = new S_ConsultasGenericas();

        /// <summary>
        /// The create statements have no existence check. The database must start without these
        /// tables, or seeding fails before any test runs.
        /// </summary>
        static S_ConsultasGenericasTests()
        {
            using (SqlConnection con = new SqlConnection(Conexion))
            {
                con.Open();
                // Muchos receives (1),(2)…(250), enough rows to pass the 200-row cap that the
                // restricted searches are expected to apply.
                new SqlCommand("create table Clientes (Id int, Nombre varchar(50), Ciudad varchar(50), Vigente bit);"
                    + "insert into Clientes values (1, 'Ana', 'Madrid', 1), (2, 'Luis', 'Sevilla', 0), (3, 'Marta', 'Madrid', 1), (4, 'Juan', 'Madrid', 0);"
                    + "create table Muchos (Id int); insert into Muchos values " + string.Join(",", Enumerable.Range(1, 250).Select(i => "(" + i + ")")), con).ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Connections are handed over unopened, so each method under test must open the one it
        /// receives.
        /// </summary>
        static SqlConnection Con()
        {
            return new SqlConnection(Conexion);
        }

        static SqlCommand Comando(string sql, string parametro, object valor)
        {
            SqlCommand com = new SqlCommand(sql, Con());
            com.Parameters.Add(parametro, SqlDbType.VarChar).Value = valor;
            return com;
        }

        static string[] Nombres(DataTable t)
        {
            return t.Rows.Cast<DataRow>().Select(r => r["Nombre"].ToString()).ToArray();
        }

        [Fact]
        public void Consultas_1_Dimension_PrimeraColumnaOAvisoDeTablaInexistente()
        {
            Assert.Equal(new[] { "Ana", "Luis", "Marta", "Juan" }, consultas.Consultas_1_Dimension(Con(), "select Nombre, Ciudad from Clientes order by Id").Cast<string>());

            System.Collections.ArrayList vacia = null;
            // A missing table is expected to give an empty list rather than an exception, after
            // one window titled Base de datos Incorrecta.
            var vistas = Ventanas.Atender(() => vacia = consultas.Consultas_1_Dimension(Con(), "select Nombre from NoExiste"), f => Ventanas.Pulsar(f, "OK"));
            Assert.Empty(vacia);
            Assert.Equal("Base de datos Incorrecta", vistas.Single().Text);
        }

        [Fact]
        public void Consultas_1_Dimension_ConComando()
        {
            // The second argument is expected as an extra first item: Todas comes before the three
            // Madrid names.
            Assert.Equal(new[] { "Todas", "Ana", "Marta", "Juan" }, consultas.Consultas_1_Dimension(Comando("select Nombre from Clientes where Ciudad = @c order by Id", "@c", "Madrid"), "Todas"));
            // With a command the error is expected to propagate. Error number 208 is SQL Server's
            // invalid object name.
            Assert.Equal(208, Assert.Throws<SqlException>(() => consultas.Consultas_1_Dimension(new SqlCommand("select * from NoExiste", Con()), null)).Number);
        }

        [Fact]
        public void Consultas_2_Dimensiones_ArrayDataTableYDataSet()
        {
            string[,] matriz = consultas.Consultas_2_Dimensiones_Array(Con(), "select Id, Nombre from Clientes where Id < 3 order by Id");
            // Cast over a two-dimensional array walks row by row, so row 1 (1, Ana) comes before
            // row 2 (2, Luis).
            Assert.Equal(new[] { "1", "Ana", "2", "Luis" }, matriz.Cast<string>());

            DataTable dt = consultas.Consultas_2_Dimensiones_DT(Con(), "select top 2 * from dbo.Clientes order by Id desc");
            Assert.Equal(new[] { "Juan", "Marta" }, Nombres(dt));
            Assert.Equal(new[] { typeof(int), typeof(string), typeof(string), typeof(bool) }, dt.Columns.Cast<DataColumn>().Select(c => c.DataType));
            Assert.Equal(new[] { "Luis" }, Nombres(consultas.Consultas_2_Dimensiones_DT(Comando("select * from [Clientes] where Ciudad = @c", "@c", "Sevilla"))));

            DataSet ds = consultas.Consultas_2_Dimensiones_DS(Con(), "select Id from Clientes; select Nombre from Clientes where Vigente = 0 order by Id");
            Assert.Equal(2, ds.Tables.Count);
            Assert.Equal(new[] { "Luis", "Juan" }, Nombres(ds.Tables[1]));
            Assert.Equal(new[] { "Ana" }, Nombres(consultas.Consultas_2_Dimensiones_DS(Comando("select Nombre from Clientes where Nombre like @n", "@n", "A%")).Tables[0]));
        }

        [Fact]
        public void BuscarCualquierColumna_PorColumnaVariasOCualquiera()
        {
            Assert.Equal(new[] { "Juan", "Luis" }, Nombres(consultas.BuscarCualquierColumna("[Nombre]", "%u%", null, null, "Nombre", "Clientes", "Id", false, Con())));
            // Madrid matches Ana, Marta and Juan. Ana fails Id > 1, and Juan has Vigente 0, so
            // only Marta is expected.
            Assert.Equal(new[] { "Marta" }, Nombres(consultas.BuscarCualquierColumna("Nombre+Ciudad", "Madrid", "Vigente", " and Id > 1", null, "Clientes", "[Id]", false, Con())));
            // Cualquiera is expected to search every column for the fragment. "adri" hits Madrid
            // for Ids 1, 3 and 4, listed by Id desc as Juan, Marta, Ana.
            Assert.Equal(new[] { "Juan", "Marta", "Ana" }, Nombres(consultas.BuscarCualquierColumna("Cualquiera", "adri", null, null, "Id desc", "Clientes", "Id", false, Con())));
            Assert.Equal(new[] { "Marta" }, Nombres(consultas.BuscarCualquierColumna("Cualquiera", "Madrid", "Vigente", " and Id > 1", "order by Id", "dbo.Clientes", "Id", true, "execute as user = 'lector'", Con())));

            // With the flag true the result is expected to stop at 200 of Muchos' 250 rows, and
            // with false all 250 come back. An empty Cualquiera search also stops at 200.
            Assert.Equal(200, consultas.BuscarCualquierColumna("Id", "%", null, null, null, "Muchos", "Id", true, "execute as user = 'lector'", Con()).Rows.Count);
            Assert.Equal(250, consultas.BuscarCualquierColumna("Id", "%", null, null, null, "Muchos", "Id", false, Con()).Rows.Count);
            Assert.Equal(200, consultas.BuscarCualquierColumna("Cualquiera", "", null, null, null, "Muchos", "Id", true, Con()).Rows.Count);
        }

        [Fact]
        public void ExportarConsultaPlantillaYGuardar_EscribenLoQueDevuelveLaConsultaOAvisanDelError()
        {
            S_Import_Export_CSV csv = new S_Import_Export_CSV();
            // The file is deleted first, so the lines checked can only come from this export.
            File.Delete(S_Import_Export_CSVTests.Abierto);
            csv.ExportarCSV("select Id, Nombre from Clientes where Ciudad = 'Sevilla'", "Clientes", ";", "\"", Con());
            Assert.Equal(new[] { "\"Id\";\"Nombre\";", "\"2\";\"Luis\";" }, S_Import_Export_CSVTests.LineasAbiertas());

            File.Delete(S_Import_Export_CSVTests.Abierto);
            csv.ExportarPlantilla("dbo.Clientes", ",", "", Con());
            Assert.Equal(new[] { "Id,Nombre,Ciudad,Vigente," }, S_Import_Export_CSVTests.LineasAbiertas());

            string ruta = Path.Combine(Path.GetTempPath(), "util-guardado");
            csv.ExportaryGuardar(ruta, "select Nombre, Vigente from Clientes where Id in (1, 2) order by Id", "Clientes", ";", "", Con());
            // ExportaryGuardar is expected to add .csv to the path. Bit values are written as True
            // and False, and every line ends with the separator.
            Assert.Equal(new[] { "Nombre;Vigente;", "Ana;True;", "Luis;False;" }, File.ReadAllLines(ruta + ".csv"));

            var vistas = Ventanas.Atender(() =>
            {
                csv.ExportarCSV("select * from NoExiste", "x", ";", "", Con());
                csv.ExportarPlantilla("NoExiste", ";", "", Con());
                csv.ExportaryGuardar(ruta + "-mal", "select * from NoExiste", "x", ";", "", Con());
            }, f => Ventanas.Pulsar(f, "OK"));
            // Each failing call is expected to show a window titled "Error:" plus the SQL error
            // number. The failed save must leave no file behind.
            Assert.Equal(new[] { "Error:208", "Error:208", "Error:208" }, vistas.Select(f => f.Text));
            Assert.False(File.Exists(ruta + "-mal.csv"));
        }
    }
}
