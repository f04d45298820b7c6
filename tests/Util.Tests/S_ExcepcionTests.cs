/*
 * Tests for the message windows of S_Excepcion and for S_DecimalConverterFilter. The first class
 * raises messages inside Ventanas.Atender, answers each window with a button, and compares titles,
 * texts and answers. The second posts a real numeric-keypad Decimal key-down through the WinForms
 * message queue under es-ES. It checks that the text box receives the culture's separator, then
 * feeds other messages straight to the filter.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Util;
using Xunit;

namespace Util.Tests
{
    public class S_ExcepcionTests
    {
        [Fact]
        public void MensajesConTituloPorDefectoOPropio()
        {
            var vistas = Ventanas.Atender(() =>
            {
                new S_Excepcion("E", "Fallo");
                new S_Excepcion("I", "Hecho", "");
                new S_Excepcion("A", "Cuidado", "Mi titulo");
            }, f => Ventanas.Pulsar(f, "OK"));

            Assert.Equal(new[] { "Error|Fallo", "Información|Hecho", "Mi titulo|Cuidado" }, vistas.Select(f => f.Text + "|" + Ventanas.Texto(f)));
        }

        [Fact]
        public void Pregunta_DevuelveLaRespuesta()
        {
            DialogResult respuesta = DialogResult.None;
            // The handler answers No, and Pregunta is expected to return that answer from a window
            // titled Pregunta.
            var vistas = Ventanas.Atender(() => respuesta = new S_Excepcion().Pregunta("¿Seguro?", null), f => Ventanas.Pulsar(f, "No"));

            Assert.Equal(DialogResult.No, respuesta);
            Assert.Equal("Pregunta", vistas[0].Text);
        }

        [Fact]
        public void ConTipoMensaje_MuestraMensajeConElDetalle()
        {
            Form padre = new Form();
            var vistas = Ventanas.Atender(() => new S_Excepcion(TipoMensaje.Advertencia, "No se pudo guardar", "Disco lleno", padre), f => Ventanas.Pulsar(f, "Aceptar"));

            Mensaje mensaje = Assert.IsType<Mensaje>(vistas.Single());
            Assert.Equal("Advertencia", mensaje.Text);
            Assert.Same(padre, mensaje.Owner);
            Assert.Contains(Ventanas.Controles(mensaje), c => c is Label && c.Text == "No se pudo guardar");
            Assert.True(Ventanas.Controles(mensaje).OfType<TextBox>().Single(c => c.Text == "Disco lleno").ReadOnly);
        }
    }

    public class S_DecimalConverterFilterTests
    {
        /// <summary>Pone un WM_KEYDOWN en la cola de mensajes, como la tecla real (en Mono, XplatUI.PostMessage)</summary>
        static void PulsarTecla(Control control, Keys tecla)
        {
            Assembly winforms = typeof(Form).Assembly;
            // Among the non-public static PostMessage methods, this picks the overload taking a
            // window handle first.
            MethodInfo publicar = winforms.GetType("System.Windows.Forms.XplatUI").GetMethods(BindingFlags.NonPublic | BindingFlags.Static)
                .First(m => m.Name == "PostMessage" && m.GetParameters()[0].ParameterType == typeof(IntPtr));
            // Msg is an internal enum, so 0x0100 is boxed into it with Enum.ToObject. The key code
            // travels in wParam.
            publicar.Invoke(null, new object[] { control.Handle, Enum.ToObject(winforms.GetType("System.Windows.Forms.Msg"), 0x0100), (IntPtr)(int)tecla, IntPtr.Zero });
        }

        [Fact]
        public void DecimalDelTecladoNumericoEscribeElSeparadorDeLaCultura()
        {
            CultureInfo cultura = Thread.CurrentThread.CurrentCulture;
            // es-ES uses a comma as decimal separator, so the filter must produce a comma here.
            Thread.CurrentThread.CurrentCulture = new CultureInfo("es-ES");
            S_DecimalConverterFilter filtro = new S_DecimalConverterFilter();
            // The filter applies application-wide. It is removed, and the culture restored, in
            // finally so later tests are unaffected.
            Application.AddMessageFilter(filtro);
            Form form = new Form();
            TextBox caja = new TextBox();
            form.Controls.Add(caja);
            int ticks = 0;
            System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer { Interval = 100 };
            // Ticks arrive only once ShowDialog's loop runs. On the third (about 300 ms) the box
            // is focused and the key posted. The form then closes once text appears, or at tick 30
            // (about 3 s).
            timer.Tick += (s, e) =>
            {
                if (++ticks == 3)
                {
                    form.Activate();
                    caja.Focus();
                    PulsarTecla(caja, Keys.Decimal);
                }
                else if (ticks > 3 && (caja.Text != "" || ticks == 30))
                    form.Close();
            };
            try
            {
                timer.Start();
                form.ShowDialog();
            }
            finally
            {
                timer.Dispose();
                Application.RemoveMessageFilter(filtro);
                Thread.CurrentThread.CurrentCulture = cultura;
            }

            Assert.Equal(",", caja.Text);
            // Las demas teclas y mensajes pasan sin tocar
            Message otra = Message.Create(IntPtr.Zero, 0x0100, (IntPtr)(int)Keys.A, IntPtr.Zero);
            Message soltar = Message.Create(IntPtr.Zero, 0x0101, (IntPtr)(int)Keys.Decimal, IntPtr.Zero);
            // A false return from PreFilterMessage lets WinForms dispatch the message as usual.
            Assert.False(filtro.PreFilterMessage(ref otra));
            Assert.False(filtro.PreFilterMessage(ref soltar));
        }
    }
}
