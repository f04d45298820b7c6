// Sustituto de SQL Server para las pruebas (SQL Server no se puede tener en estas máquinas).
// Un servidor TDS pequeño en 127.0.0.1 que habla con el System.Data.SqlClient de Mono y entrega cada
// sentencia a SQLite (Microsoft.Data.Sqlite), en una sola base de datos que comparten todas sus conexiones.
// Entiende PRELOGIN, LOGIN7 (acepta cualquier usuario), SQLBatch y RPC (sp_executesql y el procedimiento
// BuscarCualquierColumna, que responde él mismo como sql/BuscarCualquierColumna.sql), y el T-SQL que envían
// la biblioteca y sus llamadores, traducido para SQLite.
// Uso: dotnet SqlServer.dll <puerto>
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.Data.Sqlite;

// All data lives in one in-memory SQLite connection, so unlike SQL Server nothing persists after
// the process stops. Every client sees the same tables, whatever database it names. Each accepted
// connection gets its own Sesion on a pool task, but batches and table lookups lock the shared
// connection, so statements from different clients run one at a time rather than concurrently. A
// Sesion reads a whole message, builds a Respuesta token stream for it and sends that back before
// reading the next message.
SqliteConnection baseDatos = new SqliteConnection("Data Source=:memory:");
baseDatos.Open();
TcpListener escucha = new TcpListener(IPAddress.Loopback, int.Parse(args[0]));
escucha.Start();
Console.WriteLine("SqlServer de prueba en " + escucha.LocalEndpoint);
while (true)
{
    TcpClient cliente = await escucha.AcceptTcpClientAsync();
    _ = Task.Run(() => new Sesion(cliente, baseDatos).Atender());
}

/// <summary>
/// Una conexión de un cliente: lee sus mensajes TDS y contesta
/// </summary>
class Sesion
{
    const int TamanoPaquete = 4096;
    readonly TcpClient cliente;
    readonly Stream red;
    readonly SqliteConnection baseDatos;

    public Sesion(TcpClient cliente, SqliteConnection baseDatos)
    {
        this.cliente = cliente;
        red = cliente.GetStream();
        this.baseDatos = baseDatos;
    }

    public void Atender()
    {
        using (cliente)
        {
            try
            {
                while (LeerMensaje(out byte tipo, out byte[] datos))
                {
                    Respuesta respuesta = new Respuesta();
                    if (tipo == 0x12)
                        PreLogin(respuesta);
                    else if (tipo == 0x10)
                        Login(datos, respuesta);
                    else if (tipo == 0x01)
                        Ejecutar(Encoding.Unicode.GetString(datos, BitConverter.ToInt32(datos, 0), datos.Length - BitConverter.ToInt32(datos, 0)), new Dictionary<string, object>(), respuesta, false);
                    else if (tipo == 0x03)
                        Rpc(new Lector(datos), respuesta);
                    else
                        respuesta.Done(0xFD, 0, 0);
                    Enviar(respuesta.ToArray());
                }
            }
            catch (IOException) { }
        }
    }

    /// <summary>Junta los paquetes de un mensaje (el último lleva el bit 0x01 en el estado)</summary>
    bool LeerMensaje(out byte tipo, out byte[] datos)
    {
        MemoryStream mensaje = new MemoryStream();
        byte[] cabecera = new byte[8];
        tipo = 0;
        while (true)
        {
            if (!Leer(cabecera))
            {
                datos = null;
                return false;
            }
            tipo = cabecera[0];
            byte[] cuerpo = new byte[(cabecera[2] << 8 | cabecera[3]) - 8];
            if (!Leer(cuerpo))
            {
                datos = null;
                return false;
            }
            mensaje.Write(cuerpo);
            if ((cabecera[1] & 0x01) != 0)
                break;
        }
        datos = mensaje.ToArray();
        return true;
    }

    bool Leer(byte[] destino)
    {
        int leidos = 0;
        while (leidos < destino.Length)
        {
            int n = red.Read(destino, leidos, destino.Length - leidos);
            if (n == 0)
                return false;
            leidos += n;
        }
        return true;
    }

    /// <summary>Envía la respuesta (tipo 0x04) partida en paquetes</summary>
    void Enviar(byte[] datos)
    {
        byte idPaquete = 1;
        int posicion = 0;
        do
        {
            int trozo = Math.Min(TamanoPaquete - 8, datos.Length - posicion);
            bool ultimo = posicion + trozo == datos.Length;
            int largo = trozo + 8;
            red.Write(new byte[] { 0x04, (byte)(ultimo ? 1 : 0), (byte)(largo >> 8), (byte)largo, 0, 0, idPaquete++, 0 });
            red.Write(datos, posicion, trozo);
            posicion += trozo;
        } while (posicion < datos.Length);
        red.Flush();
    }

    /// <summary>VERSION, ENCRYPTION = 0x02 (sin cifrado), INSTOPT, THREADID, MARS = 0 y el terminador</summary>
    static void PreLogin(Respuesta respuesta)
    {
        // The client's PRELOGIN payload is never read, and this fixed reply says encryption is not
        // supported, whereas SQL Server can negotiate TLS with the client.
        byte[][] opciones = { new byte[] { 15, 0, 0x07, 0xD0, 0, 0 }, new byte[] { 0x02 }, new byte[] { 0 }, new byte[4], new byte[] { 0 } };
        int desplazamiento = opciones.Length * 5 + 1;
        for (int i = 0; i < opciones.Length; i++)
        {
            respuesta.Byte((byte)i);
            respuesta.UInt16BE(desplazamiento);
            respuesta.UInt16BE(opciones[i].Length);
            desplazamiento += opciones[i].Length;
        }
        respuesta.Byte(0xFF);
        foreach (byte[] opcion in opciones)
            respuesta.Bytes(opcion);
    }

    /// <summary>Acepta el inicio de sesión: base de datos, intercalación, tamaño de paquete, LOGINACK (TDS 7.4) y DONE</summary>
    static void Login(byte[] datos, Respuesta respuesta)
    {
        int posicion = BitConverter.ToUInt16(datos, 68), largo = BitConverter.ToUInt16(datos, 70);
        string baseNombre = largo > 0 ? Encoding.Unicode.GetString(datos, posicion, largo * 2) : "master";
        // The requested database name is only echoed back in the ENVCHANGE and is never checked,
        // whereas SQL Server rejects an unknown database at login.
        respuesta.EnvChange(1, baseNombre, "master");
        respuesta.Byte(0xE3);
        respuesta.UInt16(3 + Respuesta.Intercalacion.Length);
        respuesta.Byte(7);
        respuesta.Byte((byte)Respuesta.Intercalacion.Length);
        respuesta.Bytes(Respuesta.Intercalacion);
        respuesta.Byte(0);
        // The packet size is fixed at 4096 and the size the client requests in LOGIN7 is ignored,
        // unlike SQL Server, which grants the requested size.
        respuesta.EnvChange(4, TamanoPaquete.ToString(), TamanoPaquete.ToString());
        byte[] programa = Encoding.Unicode.GetBytes("SqlServer");
        respuesta.Byte(0xAD);
        respuesta.UInt16(1 + 4 + 1 + programa.Length + 4);
        respuesta.Byte(1);
        respuesta.Bytes(new byte[] { 0x74, 0x00, 0x00, 0x04 });
        respuesta.BVarchar("SqlServer");
        respuesta.Bytes(new byte[] { 15, 0, 0, 0 });
        respuesta.Done(0xFD, 0, 0);
    }

    /// <summary>Llamada RPC: sp_executesql (id 10) o el procedimiento BuscarCualquierColumna</summary>
    void Rpc(Lector lector, Respuesta respuesta)
    {
        lector.Posicion = lector.Int32();
        int largoNombre = lector.UInt16();
        string procedimiento = largoNombre == 0xFFFF ? "#" + lector.UInt16() : lector.Texto(largoNombre);
        lector.UInt16();
        List<KeyValuePair<string, object>> parametros = new List<KeyValuePair<string, object>>();
        try
        {
            while (!lector.Fin)
            {
                string nombre = lector.Texto(lector.Byte());
                lector.Byte();
                parametros.Add(new KeyValuePair<string, object>(nombre, lector.Valor()));
            }
        }
        catch (NotSupportedException e)
        {
            // Parameters of any type other than int, bit, varchar and nvarchar end the call with
            // error 50000 here, whereas SQL Server accepts them.
            respuesta.Error(50000, e.Message);
            respuesta.Done(0xFE, 0x0002, 0);
            return;
        }

        if (procedimiento == "#10")
        {
            Dictionary<string, object> valores = parametros.Skip(2).ToDictionary(p => p.Key, p => p.Value);
            Ejecutar((string)parametros[0].Value, valores, respuesta, true);
        }
        else if (procedimiento.Replace("[", "").Replace("]", "").Replace("dbo.", "").Equals("BuscarCualquierColumna", StringComparison.OrdinalIgnoreCase))
            BuscarCualquierColumna(parametros.ToDictionary(p => p.Key, p => p.Value), respuesta);
        else
        {
            respuesta.Error(2812, "Could not find stored procedure '" + procedimiento + "'.");
            respuesta.Done(0xFE, 0x0002, 0);
        }
    }

    /// <summary>
    /// Lo mismo que sql/BuscarCualquierColumna.sql: las filas de @tabla en que cualquier columna contiene
    /// @buscarTermino, con @vigente y @filtrosAdicionales, 200 como mucho si @top200, en el orden de @orderBy
    /// </summary>
    void BuscarCualquierColumna(Dictionary<string, object> p, Respuesta respuesta)
    {
        string Texto(string nombre) => p.TryGetValue(nombre, out object v) && v is string s ? s : "";
        string tabla = Texto("@tabla");
        string ejecutarComo = Texto("@ejecutarCOMO");
        List<string> columnas = new List<string>();
        lock (baseDatos)
        {
            SqliteCommand consulta = baseDatos.CreateCommand();
            consulta.CommandText = "select name from pragma_table_info($tabla)";
            consulta.Parameters.AddWithValue("$tabla", Regex.Replace(tabla, @"(\[dbo\]|\bdbo)\s*\.|[\[\]]", "", RegexOptions.IgnoreCase).Trim());
            using (SqliteDataReader lector = consulta.ExecuteReader())
                while (lector.Read())
                    columnas.Add(lector.GetString(0));
        }
        string condicion = columnas.Count == 0 ? "1=0" : string.Join(" or ", columnas.Select(c => "[" + c + "] like '%' + @termino + '%'"));
        bool top200 = p.TryGetValue("@top200", out object top) && Convert.ToBoolean(top);
        string sql = ejecutarComo + " select " + (top200 ? "top 200 " : "") + "* from " + tabla + " where (" + condicion + ")"
            + Texto("@vigente") + Texto("@filtrosAdicionales") + Texto("@orderBy") + (ejecutarComo != "" ? " revert" : "");
        Ejecutar(sql, new Dictionary<string, object> { { "@termino", Texto("@buscarTermino") } }, respuesta, true);
    }

    /// <summary>Ejecuta el lote en SQLite y contesta cada conjunto de resultados, o el error</summary>
    void Ejecutar(string sql, Dictionary<string, object> parametros, Respuesta respuesta, bool rpc)
    {
        int estadoFinal = 0, afectadas = 0;
        lock (baseDatos)
        {
            try
            {
                SqliteCommand comando = baseDatos.CreateCommand();
                comando.CommandText = Traductor.Traducir(sql);
                foreach (KeyValuePair<string, object> parametro in parametros)
                    comando.Parameters.AddWithValue(parametro.Key, parametro.Value ?? DBNull.Value);
                using (SqliteDataReader lector = comando.ExecuteReader())
                {
                    do
                    {
                        if (lector.FieldCount == 0)
                            continue;
                        char[] tipos = new char[lector.FieldCount];
                        string[] nombres = new string[lector.FieldCount];
                        for (int i = 0; i < tipos.Length; i++)
                        {
                            nombres[i] = lector.GetName(i);
                            tipos[i] = Respuesta.TipoDe(lector.GetDataTypeName(i));
                        }
                        List<object[]> filas = new List<object[]>();
                        while (lector.Read())
                        {
                            object[] valores = new object[tipos.Length];
                            lector.GetValues(valores);
                            filas.Add(valores);
                        }
                        respuesta.Columnas(nombres, tipos);
                        foreach (object[] fila in filas)
                            respuesta.Fila(fila, tipos);
                        respuesta.Done(0xFD, 0x0010 | 0x0001, filas.Count, 0xC1);
                    } while (lector.NextResult());
                    afectadas = Math.Max(lector.RecordsAffected, 0);
                    estadoFinal = 0x0010;
                }
            }
            catch (Exception e) when (e is SqliteException || e is FormatException || e is InvalidCastException || e is OverflowException)
            {
                string mensaje = e.Message;
                // Only 208 (for SQLite's "no such table") or 50000 are used as error numbers, and
                // the text is SQLite's own message, so callers that match SQL Server error numbers
                // or wording see other values.
                respuesta.Error(mensaje.Contains("no such table") ? 208 : 50000, mensaje);
                estadoFinal = 0x0002;
            }
        }
        if (rpc)
        {
            respuesta.Byte(0x79);
            respuesta.Int32(estadoFinal == 0x0002 ? 1 : 0);
        }
        respuesta.Done((byte)(rpc ? 0xFE : 0xFD), estadoFinal, afectadas);
    }
}

/// <summary>
/// Pasa a SQLite el T-SQL que envían la biblioteca y sus llamadores
/// </summary>
static class Traductor
{
    const RegexOptions Opciones = RegexOptions.IgnoreCase;

    public static string Traducir(string sql)
    {
        // El sustituto tiene un solo usuario: execute as user = '...' <sentencia> revert ejecuta la sentencia
        sql = Regex.Replace(sql, @"\bexec(ute)?\s+as\s+user\s*=\s*N?'[^']*'", " ", Opciones);
        sql = Regex.Replace(sql, @"\brevert\b", " ", Opciones);
        // Sin esquema dbo, literales N'...' como '...', y + entre textos como ||
        sql = Regex.Replace(sql, @"(\[dbo\]|\bdbo)\s*\.\s*", "", Opciones);
        sql = Regex.Replace(sql, @"\bN'", "'");
        sql = Regex.Replace(sql, @"'\s*\+", "' ||");
        sql = Regex.Replace(sql, @"\+\s*'", "|| '");
        // Como en SQL Server, un número termina donde empieza una palabra: "Id > 1order by Id"
        sql = Regex.Replace(sql, @"\b(\d+)(?=[A-Za-z_](?<!\b0x))", "$1 ");
        // top N pasa a limit N al final de su sentencia
        return string.Join(";", Sentencias(sql).Select(sentencia =>
        {
            Match top = Regex.Match(sentencia, @"\bselect\s+top\s*\(?\s*(\d+)\s*\)?", Opciones);
            return top.Success ? sentencia.Remove(top.Index, top.Length).Insert(top.Index, "select ") + " limit " + top.Groups[1].Value : sentencia;
        }));
    }

    /// <summary>Parte el lote por los ; que no están entre comillas</summary>
    static IEnumerable<string> Sentencias(string sql)
    {
        bool enTexto = false;
        int inicio = 0;
        for (int i = 0; i < sql.Length; i++)
        {
            if (sql[i] == '\'')
                enTexto = !enTexto;
            else if (sql[i] == ';' && !enTexto)
            {
                yield return sql.Substring(inicio, i - inicio);
                inicio = i + 1;
            }
        }
        yield return sql.Substring(inicio);
    }
}

/// <summary>
/// Lee los valores de los parámetros RPC
/// </summary>
class Lector
{
    readonly byte[] datos;
    public int Posicion;

    public Lector(byte[] datos)
    {
        this.datos = datos;
    }

    public bool Fin => Posicion >= datos.Length;
    public byte Byte() => datos[Posicion++];
    public int UInt16() { Posicion += 2; return BitConverter.ToUInt16(datos, Posicion - 2); }
    public int Int32() { Posicion += 4; return BitConverter.ToInt32(datos, Posicion - 4); }
    public string Texto(int caracteres) => Encoding.Unicode.GetString(Bytes(caracteres * 2));

    byte[] Bytes(int cuantos)
    {
        Posicion += cuantos;
        return datos.AsSpan(Posicion - cuantos, cuantos).ToArray();
    }

    /// <summary>TYPE_INFO y valor: INTN, BITN, VARCHAR y NVARCHAR</summary>
    public object Valor()
    {
        byte tipo = Byte();
        if (tipo == 0x26 || tipo == 0x68)
        {
            Byte();
            byte[] valor = Bytes(Byte());
            if (valor.Length == 0)
                return null;
            if (tipo == 0x68)
                return valor[0] != 0;
            return valor.Length == 1 ? valor[0] : valor.Length == 2 ? BitConverter.ToInt16(valor) : valor.Length == 4 ? BitConverter.ToInt32(valor) : BitConverter.ToInt64(valor);
        }
        if (tipo == 0xE7 || tipo == 0xA7)
        {
            Encoding codificacion = tipo == 0xE7 ? Encoding.Unicode : Encoding.Latin1;
            int maximo = UInt16();
            Bytes(5);
            if (maximo != 0xFFFF)
            {
                int largo = UInt16();
                return largo == 0xFFFF ? null : codificacion.GetString(Bytes(largo));
            }
            // PLP: largo total de 8 bytes y trozos de 4 bytes de largo hasta uno vacío
            long total = BitConverter.ToInt64(Bytes(8));
            if (total == -1)
                return null;
            MemoryStream texto = new MemoryStream();
            for (int trozo = Int32(); trozo > 0; trozo = Int32())
                texto.Write(Bytes(trozo));
            return codificacion.GetString(texto.ToArray());
        }
        throw new NotSupportedException("Tipo de parámetro no admitido por el sustituto: 0x" + tipo.ToString("X2"));
    }
}

/// <summary>
/// Escribe los tokens de la respuesta
/// </summary>
class Respuesta
{
    /// <summary>Latin1_General_CI_AS, página de códigos 1252</summary>
    public static readonly byte[] Intercalacion = { 0x09, 0x04, 0xD0, 0x00, 0x34 };
    readonly MemoryStream datos = new MemoryStream();

    public byte[] ToArray() => datos.ToArray();
    public void Byte(byte valor) => datos.WriteByte(valor);
    public void Bytes(byte[] valor) => datos.Write(valor);
    public void UInt16(int valor) => Bytes(BitConverter.GetBytes((ushort)valor));
    public void UInt16BE(int valor) => Bytes(new[] { (byte)(valor >> 8), (byte)valor });
    public void Int32(int valor) => Bytes(BitConverter.GetBytes(valor));

    public void BVarchar(string texto)
    {
        Byte((byte)texto.Length);
        Bytes(Encoding.Unicode.GetBytes(texto));
    }

    public void EnvChange(byte tipo, string nuevo, string viejo)
    {
        Byte(0xE3);
        UInt16(3 + 2 * (nuevo.Length + viejo.Length));
        Byte(tipo);
        BVarchar(nuevo);
        BVarchar(viejo);
    }

    /// <summary>DONE, DONEPROC o DONEINPROC; las filas de un SELECT (0xC1) no cuentan como afectadas</summary>
    public void Done(byte token, int estado, long filas, int orden = 0)
    {
        Byte(token);
        UInt16(estado);
        UInt16(orden);
        Bytes(BitConverter.GetBytes(filas));
    }

    public void Error(int numero, string mensaje)
    {
        byte[] texto = Encoding.Unicode.GetBytes(mensaje);
        byte[] servidor = Encoding.Unicode.GetBytes("SqlServer");
        Byte(0xAA);
        UInt16(4 + 1 + 1 + 2 + texto.Length + 1 + servidor.Length + 1 + 4);
        Int32(numero);
        Byte(1);
        Byte(16);
        UInt16(mensaje.Length);
        Bytes(texto);
        BVarchar("SqlServer");
        Byte(0);
        Int32(1);
    }

    /// <summary>Tipo de vuelta por el tipo declarado: int, bigint, bit, float (decimales y reales) o nvarchar</summary>
    public static char TipoDe(string declarado)
    {
        // Result columns are reduced to five wire types: decimal and money values come back as
        // float, and dates or other types come back as nvarchar text, unlike SQL Server, which
        // sends the declared column type.
        declarado = (declarado ?? "").ToLowerInvariant();
        if (declarado.StartsWith("bigint"))
            return 'l';
        if (declarado.Contains("int"))
            return 'i';
        if (declarado.StartsWith("bit") || declarado.StartsWith("bool"))
            return 'b';
        if (new[] { "dec", "num", "real", "floa", "doub", "money" }.Any(declarado.Contains))
            return 'f';
        return 's';
    }

    public void Columnas(string[] nombres, char[] tipos)
    {
        Byte(0x81);
        UInt16(nombres.Length);
        for (int i = 0; i < nombres.Length; i++)
        {
            Int32(0);
            UInt16(0x0001);
            if (tipos[i] == 's')
            {
                Byte(0xE7);
                UInt16(8000);
                Bytes(Intercalacion);
            }
            else
            {
                Byte(tipos[i] == 'b' ? (byte)0x68 : tipos[i] == 'f' ? (byte)0x6D : (byte)0x26);
                Byte(tipos[i] == 'b' ? (byte)1 : tipos[i] == 'i' ? (byte)4 : (byte)8);
            }
            BVarchar(nombres[i]);
        }
    }

    public void Fila(object[] valores, char[] tipos)
    {
        Byte(0xD1);
        for (int i = 0; i < valores.Length; i++)
        {
            object valor = valores[i];
            bool nulo = valor == null || valor is DBNull;
            if (tipos[i] == 's')
            {
                if (nulo)
                    UInt16(0xFFFF);
                else
                {
                    string texto = Convert.ToString(valor, System.Globalization.CultureInfo.InvariantCulture);
                    // Text is cut to 4000 characters because every text column is declared as
                    // nvarchar(4000), whereas SQL Server would return an nvarchar(max) value
                    // whole.
                    byte[] bytes = Encoding.Unicode.GetBytes(texto.Length > 4000 ? texto.Substring(0, 4000) : texto);
                    UInt16(bytes.Length);
                    Bytes(bytes);
                }
            }
            else if (nulo)
                Byte(0);
            else if (tipos[i] == 'i')
            {
                Byte(4);
                Int32(Convert.ToInt32(valor));
            }
            else if (tipos[i] == 'l')
            {
                Byte(8);
                Bytes(BitConverter.GetBytes(Convert.ToInt64(valor)));
            }
            else if (tipos[i] == 'b')
            {
                Byte(1);
                Byte(Convert.ToBoolean(valor) ? (byte)1 : (byte)0);
            }
            else
            {
                Byte(8);
                Bytes(BitConverter.GetBytes(Convert.ToDouble(valor, System.Globalization.CultureInfo.InvariantCulture)));
            }
        }
    }
}
