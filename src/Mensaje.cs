/*
 * Builds a fixed-size message window. The title and system icon follow the message type, and an
 * icon, the message label, a read-only box with the exception's message and an Aceptar button sit
 * at fixed pixel positions. The window is attached to an optional parent for centring, and showing
 * it is left to the caller.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Util
{
    /// <summary>
    /// Ventana de mensaje con el detalle de la excepcion, centrada en la ventana padre
    /// </summary>
    public class Mensaje : Form
    {
        public Mensaje(TipoMensaje tipo, string mensaje, Exception excepcion, Form padre)
        {
            PictureBox icono = new PictureBox();
            Label texto = new Label();
            TextBox detalle = new TextBox();
            Button aceptar = new Button();

            //Titulo e icono segun el tipo de mensaje
            if (tipo == TipoMensaje.Error)
            {
                Text = "Error";
                icono.Image = SystemIcons.Hand.ToBitmap();
            }
            else if (tipo == TipoMensaje.Informacion)
            {
                Text = "Información";
                icono.Image = SystemIcons.Information.ToBitmap();
            }
            else
            {
                // Any TipoMensaje other than Error and Informacion ends here with the warning
                // title and icon.
                Text = "Advertencia";
                icono.Image = SystemIcons.Exclamation.ToBitmap();
            }
            icono.SetBounds(12, 12, 32, 32);

            texto.Text = mensaje;
            texto.SetBounds(56, 12, 320, 40);

            // A null exception leaves the box empty. Only Message is shown, not the stack trace or
            // inner exceptions.
            detalle.Text = excepcion == null ? string.Empty : excepcion.Message;
            detalle.ReadOnly = true;
            detalle.Multiline = true;
            detalle.ScrollBars = ScrollBars.Vertical;
            detalle.SetBounds(12, 60, 364, 80);

            aceptar.Text = "Aceptar";
            // With DialogResult set, clicking the button closes a window opened through ShowDialog
            // and returns OK. AcceptButton makes Enter do the same.
            aceptar.DialogResult = DialogResult.OK;
            aceptar.SetBounds(296, 150, 80, 26);

            Controls.AddRange(new Control[] { icono, texto, detalle, aceptar });
            AcceptButton = aceptar;
            ClientSize = new Size(388, 188);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            ShowInTaskbar = false;
            Owner = padre;
            // Without a parent the window centres on the screen rather than on its owner.
            StartPosition = padre == null ? FormStartPosition.CenterScreen : FormStartPosition.CenterParent;
        }
    }
}
