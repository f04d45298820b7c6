/*
 * Wraps an IMAP client for reading a mailbox and an SmtpClient for sending, both created lazily
 * and set up in the constructor from an EmailConfig according to the requested operation. Reading
 * flows from the public LeerEmails overloads into GetEmails, which builds an IMAP SEARCH query,
 * selects the mailbox and converts each matching message into an EmailMensaje with its recipients,
 * bodies, date and attachments. Sending goes the other way, turning an EmailMensaje into a
 * MailMessage for the SmtpClient. Reading needs an instance built with Recibir or EnviarYrecibir,
 * because only then does the constructor connect and log in; Dispose closes whichever clients were
 * created.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace Util
{
    public class Email : IDisposable
    {
        /// <summary>
        /// Created on first use through ClienteImap and null until then, which is what Dispose
        /// checks.
        /// </summary>
        ActiveUp.Net.Mail.Imap4Client imap4;
        /// <summary>
        /// Created on first use through ClienteSmtp and null until then, which is what Dispose
        /// checks.
        /// </summary>
        System.Net.Mail.SmtpClient smtp;
        EmailConfig config;

        public EmailConfig EmailConfig { get { return config; } }
        /// <summary>
        /// Holds the server reply from the last IMAP call made in the constructor; stays empty for
        /// send-only instances.
        /// </summary>
        string _RespuestaConexion = string.Empty;

        /// <summary>
        /// For receive operations it connects with or without SSL according to SSLentrante and then
        /// logs in, so the stored reply is the login response because it overwrites the connect
        /// response. For send operations it only sets host, port, SSL and explicit credentials; no
        /// SMTP connection is made until EnviarMail.
        /// </summary>
        public Email(EmailConfig config, EmailOperacion operacion)
        {
            this.config = config;

            if (operacion == EmailOperacion.Recibir | operacion == EmailOperacion.EnviarYrecibir)
            {
                if (config.SSLentrante)
                    _RespuestaConexion = ClienteImap.ConnectSsl(config.ServidorEntrante, config.PuertoEntrante);
                else
                    _RespuestaConexion = ClienteImap.Connect(config.ServidorEntrante, config.PuertoEntrante);
                _RespuestaConexion = ClienteImap.Login(config.UsuarioMail, config.ContrasenaEmail);

            }

            if (operacion == EmailOperacion.Enviar | operacion == EmailOperacion.EnviarYrecibir)
            {
                ClienteSmtp.Host = config.ServidorSaliente;

                ClienteSmtp.Port = config.PuertoSaliente;

                ClienteSmtp.EnableSsl = config.SSLsaliente;

                ClienteSmtp.DeliveryMethod = System.Net.Mail.SmtpDeliveryMethod.Network;

                ClienteSmtp.UseDefaultCredentials = false;

                ClienteSmtp.Credentials = new System.Net.NetworkCredential(config.UsuarioMail, config.ContrasenaEmail);
            }


        }

        public string RespuestaConexion { get { return _RespuestaConexion; } }

        ///<summary>Cierra la sesion IMAP y la conexion SMTP que esten abiertas</summary>
        public void Dispose()
        {
            // Only clients that were actually created are closed; the IMAP client is disconnected
            // rather than disposed.
            if (imap4 != null)
                imap4.Disconnect();
            if (smtp != null)
                smtp.Dispose();
        }


        ///<summary>Metodo que devuelve todos los emails de la bandeja</summary>
        public List<EmailMensaje> LeerEmailsTodos(string nombreBandeja)
        {
            // With every filter null and sinLeer false, GetEmails ends up searching with the ALL
            // keyword.
            return GetEmails(nombreBandeja, null, null, null, false,null);
        }

        ///<summary>Metodo que devuelve los emails sin leer de una bandeja</summary>
        public List<EmailMensaje> LeerEmailsSinLeer(string nombreBandeja)
        {
            // With no other filter the query reduces to UNSEEN alone.
            return GetEmails(nombreBandeja, null, null, null, true,null);
        }
        ///<summary>Metodo que devuelve los emails de una bandeja buscando segun el parametro correspondiente</summary>
        public List<EmailMensaje> LeerEmailsBuscar(string nombreBandeja, string de)
        {
            return GetEmails(nombreBandeja, de, null, null, false, null);
        }
        ///<summary>Metodo que devuelve los emails de una bandeja buscando segun los parametros correspondientes</summary>
        public List<EmailMensaje> LeerEmailsBuscar(string nombreBandeja, string de, string asunto)
        {

            return GetEmails(nombreBandeja, de, asunto, null, false, null);

        }
        ///<summary>Metodo que devuelve los emails de una bandeja buscando segun los parametros correspondientes</summary>
        public List<EmailMensaje> LeerEmailsBuscar(string nombreBandeja, string de, string asunto, string mensaje, object fechaDesde)
        {

            // fechaDesde must be null or a boxed DateTime; any other type makes GetEmails throw
            // before contacting the server.
            return GetEmails(nombreBandeja, de, asunto, mensaje, false, fechaDesde);

        }
        ///<summary>Metodo que devuelve los emails de una bandeja buscando segun los parametros correspondientes y los que son unread</summary>
        public List<EmailMensaje> LeerEmailsBuscar(string nombreBandeja, string de, string asunto, string mensaje, object fechaDesde, bool sinLeer)
        {

            return GetEmails(nombreBandeja, de, asunto, mensaje, sinLeer, fechaDesde);

        }


        protected ActiveUp.Net.Mail.Imap4Client ClienteImap
        {
            get
            {
                return imap4 ?? (imap4 = new ActiveUp.Net.Mail.Imap4Client());
            }
        }


        /// <summary>
        /// Turns free text into an IMAP quoted string. It drops CR and LF, which a quoted string
        /// can't hold, and escapes backslashes before quotes so the added escapes aren't doubled,
        /// then wraps the result in double quotes. For example, the text a"b becomes "a\"b".
        /// </summary>
        private static string Entrecomillar(string valor)
        {
            string limpio = valor.Replace("\r", string.Empty).Replace("\n", string.Empty);
            limpio = limpio.Replace("\\", "\\\\").Replace("\"", "\\\"");
            return "\"" + limpio + "\"";
        }

        /// <summary>
        /// Every optional term is prefixed with a space and appended in a fixed order (FROM,
        /// SUBJECT, BODY, SINCE), and a null filter adds nothing, so IMAP combines the given
        /// filters with AND.
        /// </summary>
        private List<EmailMensaje> GetEmails(string nombreBandeja, string de, string asunto, string mensaje, bool sinLeer,object fechaDesde)
        {
            string query = string.Empty;
            string strfDesde = string.Empty;

            // The date is formatted with the invariant culture so the month is the English
            // three-letter abbreviation that the SEARCH date syntax uses.
            if (fechaDesde != null)
                if (fechaDesde.GetType() == typeof(DateTime))
                    strfDesde = " SINCE " + ((DateTime)fechaDesde).ToString("dd-MMM-yyyy", System.Globalization.CultureInfo.InvariantCulture);
                else
                    throw new Exception("La fecha debe ser un objeto Datetime");
            
            if (de != null) de = " FROM " + Entrecomillar(de); else de = string.Empty;
            if (asunto != null) asunto = " SUBJECT " + Entrecomillar(asunto); else asunto = string.Empty;
            if (mensaje != null) mensaje = " BODY " + Entrecomillar(mensaje); else mensaje = string.Empty;

            // For de = abc with sinLeer true the query becomes ' FROM "abc" UNSEEN ', and the
            // search receives it trimmed.
            query = de + asunto + mensaje + strfDesde;
            
            // SEARCH needs at least one criterion, so ALL fills an empty query; when sinLeer is
            // set, UNSEEN alone serves and ALL is not added.
            if (query == string.Empty & !sinLeer)
                query = "ALL";

            if (sinLeer)
                query += " UNSEEN ";


            ActiveUp.Net.Mail.Mailbox ImapBandeja = ClienteImap.SelectMailbox(nombreBandeja);
            // The mailbox must be selected before searching, and Trim removes the spaces left at
            // the ends by the concatenation.
            ActiveUp.Net.Mail.MessageCollection ImapColeccionMensajes = ImapBandeja.SearchParse(query.Trim());

            List<EmailMensaje> mensajes = new List<EmailMensaje>();

            EmailMensaje email;
            List<System.Net.Mail.MailAddress> para;
            List<EmailAdjunto> adjuntos;
            ActiveUp.Net.Mail.MimePart ImapMimePart;

            // Each matching message is copied field by field into a new EmailMensaje, and a fresh
            // recipient list and attachment list are built for each one.
            foreach (ActiveUp.Net.Mail.Message ImapMessage in ImapColeccionMensajes)
            {
                email = new EmailMensaje();
                email.De = new System.Net.Mail.MailAddress(ImapMessage.From.Email, ImapMessage.From.Name);
                para = new List<System.Net.Mail.MailAddress>();

                foreach (ActiveUp.Net.Mail.Address addr in ImapMessage.To)
                    para.Add(new System.Net.Mail.MailAddress(addr.Email, addr.Name));

                email.Para = para;
                email.Asunto = ImapMessage.Subject;
                email.Mensaje = ImapMessage.BodyText.Text;
                email.Mensaje_HTML = ImapMessage.BodyHtml.Text;
                email.Fecha = ImapMessage.Date;

                adjuntos = new List<EmailAdjunto>();

                // Parts the library classes as attachments are taken whether or not they have a
                // file name.
                if (ImapMessage.Attachments.Count > 0)
                {

                    foreach (object att in ImapMessage.Attachments)
                    {
                        ImapMimePart = (ActiveUp.Net.Mail.MimePart)att;

                        adjuntos.Add(new EmailAdjunto { NombreArchivo = ImapMimePart.Filename, Adjunto = ImapMimePart.BinaryContent });

                    }

                }

                // Parts with no recognised disposition count as attachments only when they carry a
                // file name, so unnamed inline parts are skipped.
                foreach (object unknown in ImapMessage.UnknownDispositionMimeParts)
                {
                    ImapMimePart = (ActiveUp.Net.Mail.MimePart)unknown;

                    if (ImapMimePart.Filename != string.Empty)
                        adjuntos.Add(new EmailAdjunto { NombreArchivo = ImapMimePart.Filename, Adjunto = ImapMimePart.BinaryContent });

                }

                email.Adjuntos = adjuntos;


                mensajes.Add(email);
            }

            return mensajes;


        }

        private System.Net.Mail.SmtpClient ClienteSmtp
        {
            get
            {
                return smtp ?? (smtp = new System.Net.Mail.SmtpClient());
            }
        }


        /// <summary>
        /// Para must be set, because only ResponderA and Adjuntos fall back to empty lists. The
        /// HTML body is used when Mensaje_HTML is non-empty, and otherwise the plain text is sent.
        /// The bytes of each attachment are wrapped in a new MemoryStream under its file name.
        /// </summary>
        public void EnviarMail(EmailMensaje email)
        {

            System.Net.Mail.MailMessage mail = new System.Net.Mail.MailMessage();
            mail.From = email.De;

            foreach (System.Net.Mail.MailAddress mailAddress in email.Para)
                mail.To.Add(mailAddress);

            foreach (System.Net.Mail.MailAddress mailAddress in email.ResponderA)
                mail.ReplyToList.Add(mailAddress);


            mail.Subject = email.Asunto;

            if (email.Mensaje_HTML != string.Empty)
            {
                mail.Body = email.Mensaje_HTML;
                mail.IsBodyHtml = true;
            }
            else
                mail.Body = email.Mensaje;


            foreach (EmailAdjunto emailAdjunto in email.Adjuntos)
                mail.Attachments.Add(new System.Net.Mail.Attachment(new MemoryStream(emailAdjunto.Adjunto), emailAdjunto.NombreArchivo));


            // Relies on the host, port, SSL and credentials that the constructor sets only for
            // Enviar or EnviarYrecibir.
            ClienteSmtp.Send(mail);
        }



    }



    /// <summary>
    /// Settings bag: the Entrante values drive the IMAP connection and the Saliente values drive
    /// the SMTP client, while both share the user and password.
    /// </summary>
    public class EmailConfig
    {
        public string ServidorEntrante { get; set; }
        public string ServidorSaliente { get; set; }
        public int PuertoEntrante { get; set; }
        public int PuertoSaliente { get; set; }
        public Boolean SSLentrante { get; set; }
        public Boolean SSLsaliente { get; set; }
        public string UsuarioMail { get; set; }
        public string ContrasenaEmail { get; set; }

    }

    /// <summary>
    /// The getters of ResponderA, Adjuntos and Mensaje_HTML turn a null into an empty list or
    /// string, so EnviarMail can loop over them and compare them without null checks. Para has no
    /// such fallback.
    /// </summary>
    public class EmailMensaje
    {
        string _Mensaje_HTML;
        List<System.Net.Mail.MailAddress> _ResponderA;
        List<EmailAdjunto> _Adjuntos;


        public System.Net.Mail.MailAddress De { get; set; }
        public List<System.Net.Mail.MailAddress> Para { get; set; }
        public List<System.Net.Mail.MailAddress> ResponderA
        {
            get
            {
                if (_ResponderA == null) _ResponderA = new List<System.Net.Mail.MailAddress>();

                return _ResponderA;
            }
            set
            {
                _ResponderA = value;
            }

        }
        public string Asunto { get; set; }
        public string Mensaje { get; set; }
        public string Mensaje_HTML
        {
            get
            {
                if (_Mensaje_HTML == null) _Mensaje_HTML = string.Empty;

                return _Mensaje_HTML;
            }
            set
            {
                _Mensaje_HTML = value;
            }

        }
        public List<EmailAdjunto> Adjuntos
        {
            get
            {
                if (_Adjuntos == null) _Adjuntos = new List<EmailAdjunto>();

                return _Adjuntos;
            }
            set
            {
                _Adjuntos = value;
            }
        }
        public DateTime Fecha { get; set; }

    }

    /// <summary>
    /// A file name paired with its raw bytes, filled from a MIME part when reading and turned into
    /// a stream attachment when sending.
    /// </summary>
    public class EmailAdjunto
    {
        public byte[] Adjunto { get; set; }
        public string NombreArchivo { get; set; }
    }






}
