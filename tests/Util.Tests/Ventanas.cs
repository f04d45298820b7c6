using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;

namespace Util.Tests
{
    /// <summary>
    /// Responde desde un Timer a las ventanas modales que abre una llamada, como lo haria el usuario
    /// </summary>
    static class Ventanas
    {
        public static List<Form> Atender(Action llamada, Action<Form> responder)
        {
            List<Form> vistas = new List<Form>();
            // The Forms timer ticks on the UI thread, so the modal loop inside llamada keeps it
            // firing while the call blocks.
            Timer timer = new Timer { Interval = 100 };
            timer.Tick += (s, e) =>
            {
                // Copied to a list because responder may close forms, and vistas keeps each form
                // from being answered twice.
                foreach (Form f in Application.OpenForms.Cast<Form>().Where(f => f.Visible && f.Modal && !vistas.Contains(f)).ToList())
                {
                    vistas.Add(f);
                    responder(f);
                }
            };
            timer.Start();
            try { llamada(); }
            finally { timer.Dispose(); }
            return vistas;
        }

        /// <summary>Texto de un MessageBox (en Mono lo dibuja el formulario)</summary>
        public static string Texto(Form f)
        {
            return (string)f.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(f);
        }

        public static IEnumerable<Control> Controles(Control c)
        {
            return c.Controls.Cast<Control>().SelectMany(h => new[] { h }.Concat(Controles(h)));
        }

        public static void Pulsar(Form f, string boton)
        {
            // Throws if no button has exactly that text.
            Controles(f).OfType<Button>().First(b => b.Text == boton).PerformClick();
        }
    }
}
