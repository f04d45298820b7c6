using System.Windows.Forms;
using System.Data.SqlClient;

namespace Util
{
    /// <summary>
    /// Enumerador que almacena los tipos de mensajes de evento
    /// </summary>
    public enum TipoMensaje { Error = 1, Informacion = 2, Advertencia = 3};

    /// <summary>
    /// Enumerador que almacena los tipos de operaciones en mails
    /// </summary>
    public enum EmailOperacion { Enviar, Recibir, EnviarYrecibir };   
}
