using System.Drawing;
using System.Windows.Forms;

namespace Lapiz2
{
    /// <summary>
    /// Keeps the Windows Forms designer from treating this file as a designer-generated form.
    /// </summary>
    [System.ComponentModel.DesignerCategory("Code")]
    public class ToastNotification : Form
    {

        private Label lblMessage;

        // Constructor para inicializar el mensaje
        public ToastNotification(string message)
        {
            InitializeComponent();
            lblMessage.Text = message;
        }

        // Inicializar los componentes del formulario
        private void InitializeComponent()
        {
            // Configurar el formulario
            FormBorderStyle = FormBorderStyle.None;
            StartPosition = FormStartPosition.Manual;
            ShowInTaskbar = false;
            TopMost = true;

            lblMessage = new Label
            {
                AutoSize = false,
                Dock = DockStyle.Fill,
                TextAlign = ContentAlignment.MiddleCenter,
                Font = new System.Drawing.Font("Arial", 12, FontStyle.Bold),
                ForeColor = Color.Black,
                BackColor = Color.White  // Fondo del label cambiado a blanco
            };

            Controls.Add(lblMessage);

            ClientSize = new Size(300, 80);
            BackColor = Color.Turquoise;
            Opacity = 0.9;
        }

        // Método para mostrar la notificación
        public void ShowNotification(int duration = 2000) // Duración predeterminada de 2 segundos (2000 ms)
        {
            // Ubicar el formulario en el centro de la pantalla
            var screenBounds = Screen.PrimaryScreen.Bounds;
            // Centres the toast on the primary screen using that screen's bounds, which start at
            // 0,0.
            this.Location = new System.Drawing.Point(
                (screenBounds.Width - this.Width) / 2,
                (screenBounds.Height - this.Height) / 2
            );

            // Mostrar la notificación
            this.Show();

            // Crear un Timer para cerrar el formulario después del tiempo especificado
            var closeTimer = new Timer
            {
                Interval = duration // Duración del Timer en milisegundos
            };
            // The WinForms Timer ticks on the UI thread, so the form can be closed directly from
            // this handler. Stopping the timer first ensures it fires only once.
            closeTimer.Tick += (sender, e) =>
            {
                closeTimer.Stop();
                closeTimer.Dispose(); // Limpiar el Timer
                Close(); // Cerrar la notificación
            };
            closeTimer.Start(); // Iniciar el Timer
        }

        // Mostrar el formulario como ventana de herramientas
        protected override CreateParams CreateParams
        {
            get
            {
                var cp = base.CreateParams;
                // WS_EX_TOOLWINDOW keeps the toast out of the Alt+Tab list as well as the taskbar.
                cp.ExStyle |= 0x80; // WS_EX_TOOLWINDOW
                return cp;
            }
        }
    }
}
