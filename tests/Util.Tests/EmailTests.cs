/*
 * Integration tests for Util.Email against SMTP and IMAP ports read from UTIL_SMTP_PUERTO and
 * UTIL_IMAP_PUERTO, with the mailbox files under UTIL_MAILDIR. The INBOX is shared between tests.
 * Every subject therefore ends with the instance's random marker, and reads are filtered on it.
 * Messages are sent with EnviarMail and read back through the LeerEmails methods. Some checks look
 * straight at the raw Maildir files.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Mail;
using Util;
using Xunit;

namespace Util.Tests
{
    /// <summary>
    /// Contra los servidores reales que arranca test.sh: aiosmtpd (SMTP) y dovecot (IMAP) sobre el mismo Maildir
    /// </summary>
    public class EmailTests
    {
        static readonly string Maildir = Environment.GetEnvironmentVariable("UTIL_MAILDIR");
        /// <summary>
        /// xUnit builds a new instance for each test, so every test gets its own marker: the first
        /// 8 hex digits of an N-format GUID.
        /// </summary>
        readonly string marca = Guid.NewGuid().ToString("N").Substring(0, 8);

        static EmailConfig Config(string contrasena = "clave")
        {
            return new EmailConfig
            {
                ServidorEntrante = "127.0.0.1",
                ServidorSaliente = "127.0.0.1",
                PuertoEntrante = int.Parse(Environment.GetEnvironmentVariable("UTIL_IMAP_PUERTO")),
                PuertoSaliente = int.Parse(Environment.GetEnvironmentVariable("UTIL_SMTP_PUERTO")),
                UsuarioMail = "prueba@localhost",
                ContrasenaEmail = contrasena
            };
        }

        static EmailMensaje Mensaje(string de, string asunto, string texto)
        {
            return new EmailMensaje { De = new MailAddress(de), Para = new List<MailAddress> { new MailAddress("prueba@localhost", "Prueba") }, Asunto = asunto, Mensaje = texto };
        }

        IEnumerable<string> Asuntos(List<EmailMensaje> mensajes)
        {
            return mensajes.Select(m => m.Asunto).Where(a => a.EndsWith(marca)).OrderBy(a => a);
        }

        [Fact]
        public void EnviarYrecibir_TextoConAdjuntoYHtmlConResponderA()
        {
            Email email = new Email(Config(), EmailOperacion.EnviarYrecibir);
            // The connection reply is expected to be the tagged login line: any tag, then OK, then
            // text containing Logged in.
            Assert.Matches(@"^\S+ OK .*Logged in", email.RespuestaConexion);

            EmailMensaje texto = Mensaje("ana@ejemplo.es", "Factura " + marca, "Adjunto la factura");
            texto.De = new MailAddress("ana@ejemplo.es", "Ana");
            texto.Adjuntos.Add(new EmailAdjunto { NombreArchivo = "factura.bin", Adjunto = new byte[] { 0, 1, 2, 250 } });
            EmailMensaje html = Mensaje("luis@ejemplo.es", "Oferta " + marca, null);
            html.Mensaje_HTML = "<b>Oferta</b> de hoy";
            html.ResponderA.Add(new MailAddress("ventas@ejemplo.es"));
            email.EnviarMail(texto);
            email.EnviarMail(html);

            // Reading all of INBOX also returns other tests' mail, hence the marker filter.
            // Sorting by subject puts Factura before Oferta.
            List<EmailMensaje> leidos = email.LeerEmailsTodos("INBOX").Where(m => m.Asunto.EndsWith(marca)).OrderBy(m => m.Asunto).ToList();

            Assert.Equal(new[] { "Factura " + marca, "Oferta " + marca }, leidos.Select(m => m.Asunto));
            EmailMensaje factura = leidos[0];
            Assert.Equal("\"Ana\" <ana@ejemplo.es>", factura.De.ToString());
            Assert.Equal("\"Prueba\" <prueba@localhost>", factura.Para.Single().ToString());
            Assert.Equal("Adjunto la factura", factura.Mensaje.TrimEnd());
            Assert.Equal("", factura.Mensaje_HTML);
            Assert.InRange(factura.Fecha, DateTime.Now.AddMinutes(-5), DateTime.Now.AddMinutes(1));
            Assert.Equal("factura.bin", factura.Adjuntos.Single().NombreArchivo);
            Assert.Equal(new byte[] { 0, 1, 2, 250 }, factura.Adjuntos.Single().Adjunto);
            Assert.Equal("<b>Oferta</b> de hoy", leidos[1].Mensaje_HTML.TrimEnd());
            Assert.Empty(leidos[1].Adjuntos);
            // Reply-To is checked in the stored raw file holding this run's Oferta subject. Single
            // fails if no file or several files contain it.
            string crudo = Directory.GetFiles(Maildir, "*", SearchOption.AllDirectories).Select(File.ReadAllText).Single(t => t.Contains("Oferta " + marca));
            Assert.Contains("Reply-To: ventas@ejemplo.es", crudo);
        }

        [Fact]
        public void LeerSinLeerYBuscar_DevuelvenSoloLosQueCoinciden()
        {
            // Un mensaje ya leido (bandera S del Maildir)
            File.WriteAllText(Path.Combine(Maildir, "cur", marca + ".leido:2,S"),
                "From: vista@ejemplo.es\r\nTo: prueba@localhost\r\nSubject: Vista " + marca + "\r\n\r\ntuercas\r\n");
            // The two messages sent here arrive unseen, unlike the one placed directly in cur. So
            // only these two should come back from LeerEmailsSinLeer.
            Email envio = new Email(Config(), EmailOperacion.Enviar);
            envio.EnviarMail(Mensaje("ana@ejemplo.es", "Pedido " + marca, "tornillos"));
            envio.EnviarMail(Mensaje("ana@ejemplo.es", "Consulta " + marca, "tuercas"));

            Email email = new Email(Config(), EmailOperacion.Recibir);

            Assert.Equal(new[] { "Consulta " + marca, "Pedido " + marca }, Asuntos(email.LeerEmailsSinLeer("INBOX")));
            Assert.Equal(new[] { "Vista " + marca }, Asuntos(email.LeerEmailsBuscar("INBOX", "vista@ejemplo.es")));
            Assert.Equal(new[] { "Pedido " + marca }, Asuntos(email.LeerEmailsBuscar("INBOX", "ana@ejemplo.es", "Pedido " + marca)));
            Assert.Equal(new[] { "Consulta " + marca, "Vista " + marca }, Asuntos(email.LeerEmailsBuscar("INBOX", null, null, "tuercas", DateTime.Today)));
            Assert.Empty(Asuntos(email.LeerEmailsBuscar("INBOX", null, null, "tuercas", DateTime.Today.AddDays(1))));
            // The trailing true is expected to narrow the tuercas search to unseen mail, dropping
            // Vista.
            Assert.Equal(new[] { "Consulta " + marca }, Asuntos(email.LeerEmailsBuscar("INBOX", null, null, "tuercas", null, true)));
        }

        [Fact]
        public void Dispose_CierraLaConexionImap()
        {
            // /proc/net/tcp shows ports as four uppercase hex digits after a colon. For example,
            // port 143 gives ":008F". Column 2 is the remote address and state 01 is ESTABLISHED,
            // so this counts client sockets connected to the IMAP port.
            string puerto = ":" + Config().PuertoEntrante.ToString("X4");
            Func<int> establecidas = () => File.ReadLines("/proc/net/tcp").Select(l => l.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries))
                .Count(c => c[2].EndsWith(puerto) && c[3] == "01");
            Email email = new Email(Config(), EmailOperacion.Recibir);
            int abiertas = establecidas();

            email.Dispose();

            Assert.Equal(abiertas - 1, establecidas());
        }

        [Fact]
        public void Errores_FechaQueNoEsDateTimeYContrasenaIncorrecta()
        {
            Email email = new Email(Config(), EmailOperacion.Recibir);
            // Assert.Throws requires exactly Exception, not a subclass, so a plain Exception with
            // this message is expected for a string passed as the date.
            Exception fecha = Assert.Throws<Exception>(() => email.LeerEmailsBuscar("INBOX", null, null, null, "2024-01-01"));
            Assert.Equal("La fecha debe ser un objeto Datetime", fecha.Message);

            // ThrowsAny accepts any exception type. The message is expected to start with the
            // server's tagged NO [AUTHENTICATIONFAILED] reply.
            Exception login = Assert.ThrowsAny<Exception>(() => new Email(Config("mala"), EmailOperacion.Recibir));
            Assert.Matches(@"^\S+ NO \[AUTHENTICATIONFAILED\]", login.Message);
        }
    }
}
