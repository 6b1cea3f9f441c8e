/*
 * Shows a Windows Forms progress window whose methods follow the call shape of the shell progress
 * dialog; the IntPtr reserved and hwnd arguments are ignored. CreateProgressDialog must be called
 * first: it builds the form on a background STA thread with its own message loop and waits until
 * the window handle exists. Every later UI change is posted to that thread through NaJanela.
 * Cancellation is a volatile flag that the copying thread polls through HasUserCancelled. A
 * Stopwatch restarted in StartProgressDialog feeds the remaining-time estimate in SetProgress.
 */
using System;
using System.Diagnostics;
using System.Threading;
using System.Windows.Forms;

namespace BraveZa.Class
{
    public enum PDTIMER : uint
    {
        Reset = 1,
        Pause = 2,
        Resume = 3
    }

    /// <summary>
    /// Janela de progresso da cópia em Windows Forms, com os métodos do diálogo de progresso do
    /// shell: título, três linhas, barra, cancelar e tempo restante. Roda numa thread STA própria.
    /// </summary>
    public class ProgressDialogOne
    {
        private Form form;
        private readonly Label[] linhas = new Label[3];
        private Label lblTempo;
        private ProgressBar barra;
        private readonly Stopwatch cronometro = new Stopwatch();
        private string mensagemCancelar = "";
        /// <summary>
        /// Set on the UI thread by the Cancel button or the close box, and cleared by
        /// StartProgressDialog. It is volatile because the copying thread reads it through
        /// HasUserCancelled.
        /// </summary>
        private volatile bool cancelado;

        public void CreateProgressDialog()
        {
            ManualResetEvent criado = new ManualResetEvent(false);
            Thread thread = new Thread(() =>
            {
                form = new Form { Width = 480, Height = 210, FormBorderStyle = FormBorderStyle.FixedDialog, MaximizeBox = false, MinimizeBox = false, StartPosition = FormStartPosition.CenterScreen };
                for (int i = 0; i < linhas.Length; i++)
                    form.Controls.Add(linhas[i] = new Label { Left = 12, Top = 10 + i * 22, Width = 440, AutoEllipsis = true });
                form.Controls.Add(barra = new ProgressBar { Left = 12, Top = 80, Width = 440, Height = 18 });
                form.Controls.Add(lblTempo = new Label { Left = 12, Top = 104, Width = 300 });
                Button cancelar = new Button { Text = "Cancelar", Left = 372, Top = 130, Width = 80 };
                cancelar.Click += (s, e) => { cancelado = true; linhas[0].Text = mensagemCancelar; };
                form.Controls.Add(cancelar);
                // A user close is turned into a cancel request and the form stays open. The window
                // is only hidden, by StopProgressDialog.
                form.FormClosing += (s, e) => { if (e.CloseReason == CloseReason.UserClosing) { e.Cancel = true; cancelado = true; } };
                // Reading Handle forces the window handle to be created, so BeginInvoke in
                // NaJanela works before the form is ever shown.
                IntPtr handle = form.Handle;
                // Releases CreateProgressDialog only after all controls exist and the handle is
                // created.
                criado.Set();
                // Runs a message loop with no main form. It has no exit of its own and ends with
                // the process, because the thread is a background thread.
                Application.Run();
            });
            thread.IsBackground = true;
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            criado.WaitOne();
        }

        private void NaJanela(Action acao)
        {
            // BeginInvoke posts the action and returns at once, so the copying thread never waits
            // on the UI. Calls made before the form exists, or after it is disposed, are dropped.
            if (form != null && !form.IsDisposed) form.BeginInvoke(acao);
        }

        public void SetTitle(string titulo) => NaJanela(() => form.Text = titulo);

        public void SetCancelMsg(string mensagem, IntPtr reservado) => mensagemCancelar = mensagem;

        // Linha 1 a 3; compactPath mostra só o fim de um caminho longo.
        public void SetLine(uint linha, string texto, bool compactPath, IntPtr reservado)
        {
            // Lines are numbered from 1. With compactPath, text longer than 60 characters keeps
            // only its last 57 behind "...", which makes 60 characters in all.
            NaJanela(() => linhas[linha - 1].Text = compactPath && texto.Length > 60 ? "..." + texto.Substring(texto.Length - 57) : texto);
        }

        // A animação de cópia do shell não existe aqui: a barra anima (marquee) até o primeiro SetProgress.
        public void SetAnimation(IntPtr hInstance, int idAnimation) => NaJanela(() => barra.Style = ProgressBarStyle.Marquee);

        /// <summary>
        /// Reset zeroes the elapsed time and stops the clock, Pause stops it, and Resume continues
        /// it. Any other value does nothing.
        /// </summary>
        public void Timer(PDTIMER acao, IntPtr reservado)
        {
            if (acao == PDTIMER.Reset) cronometro.Reset();
            else if (acao == PDTIMER.Pause) cronometro.Stop();
            else if (acao == PDTIMER.Resume) cronometro.Start();
        }

        public void StartProgressDialog(IntPtr hwndParent)
        {
            cancelado = false;
            // Restart zeroes and starts the clock, so the estimate is measured from this point.
            cronometro.Restart();
            NaJanela(() => { barra.Style = ProgressBarStyle.Continuous; barra.Value = 0; form.Show(); });
        }

        // Barra e tempo restante estimado pelo ritmo desde StartProgressDialog.
        public void SetProgress(uint completado, uint total)
        {
            double segundos = cronometro.Elapsed.TotalSeconds;
            // Remaining time is elapsed × (total − completado) / completado, rounded to whole
            // seconds. For example, 20 s with 25 of 100 done gives 20 × 75 / 25 = 60 s. The label
            // is empty at 0 done and once completado reaches total.
            string restante = completado > 0 && completado < total ? "Tempo restante: " + TimeSpan.FromSeconds(Math.Round(segundos * (total - completado) / completado)) : "";
            NaJanela(() =>
            {
                // Switches off the marquee set by SetAnimation as soon as real progress arrives.
                barra.Style = ProgressBarStyle.Continuous;
                barra.Maximum = (int)total;
                // The value is capped at total so it never passes Maximum.
                barra.Value = (int)Math.Min(completado, total);
                lblTempo.Text = restante;
            });
        }

        public bool HasUserCancelled() => cancelado;

        public void StopProgressDialog()
        {
            cronometro.Stop();
            // Only hides the form, so the same dialog can be started again with
            // StartProgressDialog.
            NaJanela(() => form.Hide());
        }
    }
}
