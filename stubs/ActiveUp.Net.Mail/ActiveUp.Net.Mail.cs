// Sustituto de MailSystem.NET (ActiveUp.Net.Mail), que ningún registro sirve.
// Solo tiene los miembros que usa Util.Email y delega el trabajo en MailKit (IMAP) y MimeKit (los mensajes).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using MailKit;
using MailKit.Net.Imap;
using MailKit.Security;

namespace ActiveUp.Net.Mail
{
    /// <summary>
    /// Cliente IMAP: cada orden devuelve la respuesta del servidor tal como llega
    /// </summary>
    public class Imap4Client
    {
        readonly RegistroServidor registro = new RegistroServidor();
        readonly ImapClient cliente;

        public Imap4Client()
        {
            cliente = new ImapClient(registro);
        }

        public string Connect(string host, int port)
        {
            return Conectar(host, port, SecureSocketOptions.None);
        }

        public string ConnectSsl(string host, int port)
        {
            return Conectar(host, port, SecureSocketOptions.SslOnConnect);
        }

        private string Conectar(string host, int port, SecureSocketOptions opciones)
        {
            registro.Vaciar();
            cliente.Connect(host, port, opciones);
            // El saludo del servidor es su primera línea
            return registro.Lineas().FirstOrDefault() ?? string.Empty;
        }

        public string Login(string user, string password)
        {
            registro.Vaciar();
            try
            {
                cliente.Authenticate(user, password);
            }
            catch (AuthenticationException ex)
            {
                throw new AuthenticationException(RespuestaEtiquetada(), ex);
            }
            return RespuestaEtiquetada();
        }

        /// <summary>
        /// Cierra la sesión (LOGOUT) y la conexión; devuelve la respuesta del servidor
        /// </summary>
        public string Disconnect()
        {
            registro.Vaciar();
            cliente.Disconnect(true);
            return RespuestaEtiquetada();
        }

        /// <summary>
        /// La primera respuesta con etiqueta (ni "*" ni "+"): la que cierra la orden enviada
        /// </summary>
        private string RespuestaEtiquetada()
        {
            return registro.Lineas().FirstOrDefault(l => !l.StartsWith("*") && !l.StartsWith("+")) ?? string.Empty;
        }

        public Mailbox SelectMailbox(string name)
        {
            IMailFolder carpeta = cliente.GetFolder(name);
            carpeta.Open(FolderAccess.ReadWrite);
            return new Mailbox((ImapFolder)carpeta);
        }
    }

    /// <summary>
    /// Guarda lo que responde el servidor
    /// </summary>
    internal class RegistroServidor : IProtocolLogger
    {
        readonly StringBuilder texto = new StringBuilder();

        public IAuthenticationSecretDetector AuthenticationSecretDetector { get; set; }

        public void Vaciar()
        {
            texto.Clear();
        }

        public IEnumerable<string> Lineas()
        {
            return texto.ToString().Split(new[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries);
        }

        public void LogConnect(Uri uri) { }

        public void LogClient(byte[] buffer, int offset, int count) { }

        public void LogServer(byte[] buffer, int offset, int count)
        {
            texto.Append(Encoding.UTF8.GetString(buffer, offset, count));
        }

        public void Dispose() { }
    }

    public class Mailbox
    {
        readonly ImapFolder carpeta;

        internal Mailbox(ImapFolder carpeta)
        {
            this.carpeta = carpeta;
        }

        /// <summary>
        /// Envía la búsqueda al servidor tal como viene y devuelve los mensajes que coinciden, enteros
        /// </summary>
        public MessageCollection SearchParse(string query)
        {
            MessageCollection mensajes = new MessageCollection();
            foreach (UniqueId uid in carpeta.Search(query).UniqueIds)
                mensajes.Add(new Message(carpeta.GetMessage(uid)));
            return mensajes;
        }
    }

    public class MessageCollection : List<Message> { }

    public class Message
    {
        public Address From { get; private set; }
        public List<Address> To { get; private set; }
        public string Subject { get; private set; }
        public MessageBody BodyText { get; private set; }
        public MessageBody BodyHtml { get; private set; }
        public DateTime Date { get; private set; }
        public List<MimePart> Attachments { get; private set; }
        public List<MimePart> UnknownDispositionMimeParts { get; private set; }

        internal Message(MimeKit.MimeMessage mensaje)
        {
            From = mensaje.From.Mailboxes.Select(m => new Address(m)).FirstOrDefault() ?? new Address(null);
            To = mensaje.To.Mailboxes.Select(m => new Address(m)).ToList();
            Subject = mensaje.Subject ?? string.Empty;
            BodyText = new MessageBody(mensaje.TextBody);
            BodyHtml = new MessageBody(mensaje.HtmlBody);
            Date = mensaje.Date.LocalDateTime;
            Attachments = mensaje.Attachments.OfType<MimeKit.MimePart>().Select(p => new MimePart(p)).ToList();
            // Partes que no son el cuerpo del mensaje y no tienen Content-Disposition
            UnknownDispositionMimeParts = mensaje.BodyParts.OfType<MimeKit.MimePart>()
                .Where(p => p.ContentDisposition == null && !(p is MimeKit.TextPart t && (t.IsPlain || t.IsHtml)))
                .Select(p => new MimePart(p)).ToList();
        }
    }

    public class MessageBody
    {
        public string Text { get; private set; }

        internal MessageBody(string texto)
        {
            Text = texto ?? string.Empty;
        }
    }

    public class Address
    {
        public string Email { get; private set; }
        public string Name { get; private set; }

        internal Address(MimeKit.MailboxAddress direccion)
        {
            Email = direccion?.Address ?? string.Empty;
            Name = direccion?.Name ?? string.Empty;
        }
    }

    public class MimePart
    {
        public string Filename { get; private set; }
        public byte[] BinaryContent { get; private set; }

        internal MimePart(MimeKit.MimePart parte)
        {
            Filename = parte.FileName ?? string.Empty;
            MemoryStream contenido = new MemoryStream();
            if (parte.Content != null)
                parte.Content.DecodeTo(contenido);
            BinaryContent = contenido.ToArray();
        }
    }
}
