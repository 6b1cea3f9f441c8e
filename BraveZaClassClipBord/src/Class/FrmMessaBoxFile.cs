/*
 * Asks whether an existing file at the destination should be overwritten during a copy, and hands
 * back the user's choice. The static ShowDialog creates the form on its own STA thread with its
 * own message loop and blocks the calling thread until the form closes. This lets any thread ask
 * the question, even one without a UI. The caller then reads Resultado and AplicarParaTodos from
 * the instance it gets back.
 */
using System;
using System.Threading;
using System.Windows.Forms;
using PrisaZa;

namespace BraveZa.Class
{
    /// <summary>
    /// Pergunta se o arquivo que já existe no destino é substituído: Substituir (Yes), Ignorar (No)
    /// ou Cancelar (Cancel), com "aplicar para todos" quando há mais de um conflito.
    /// </summary>
    public class FrmMessaBoxFile : Form
    {
        /// <summary>
        /// Only a button click changes this value, so it stays at its Cancel default when no button
        /// was pressed.
        /// </summary>
        public DialogResult Resultado { get; private set; } = DialogResult.Cancel;
        public bool AplicarParaTodos { get; private set; }

        private FrmMessaBoxFile(string nomeArquivoRemoto, string nomeArquivoLocal, string pastaDestino, string dataRemota, string dataLocal, long tamanhoRemoto, long tamanhoLocal, int quantidadeConflitos)
        {
            Text = "Substituir ou Ignorar Arquivos";
            Width = 460;
            Height = 250;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterScreen;
            MaximizeBox = false;
            MinimizeBox = false;
            Controls.Add(new Label
            {
                Left = 12, Top = 10, Width = 420, Height = 100,
                Text = "O destino \"" + pastaDestino + "\" já tem um arquivo chamado \"" + nomeArquivoLocal + "\"." + Environment.NewLine +
                    "Remoto: " + nomeArquivoRemoto + " - " + UtilDiversos.FormataTamanhoArquivo(tamanhoRemoto) + " " + dataRemota + Environment.NewLine +
                    "Local: " + nomeArquivoLocal + " - " + UtilDiversos.FormataTamanhoArquivo(tamanhoLocal) + " " + dataLocal
            });
            // The apply-to-all box is shown only for two or more conflicts. With a single conflict
            // it stays hidden and unchecked, so AplicarParaTodos comes back false.
            CheckBox todos = new CheckBox { Left = 12, Top = 115, Width = 420, Text = "Fazer isso para os " + quantidadeConflitos + " conflitos", Visible = quantidadeConflitos > 1 };
            Controls.Add(todos);
            int esquerda = 12;
            // Each tuple pairs a button label with the result it sets. The buttons are laid out
            // left to right 110 pixels apart, at x = 12, 122 and 232.
            foreach (var opcao in new[] { Tuple.Create("Substituir", DialogResult.Yes), Tuple.Create("Ignorar", DialogResult.No), Tuple.Create("Cancelar", DialogResult.Cancel) })
            {
                Button botao = new Button { Text = opcao.Item1, Left = esquerda, Top = 150, Width = 100 };
                // Since C# 5 the foreach variable is a new variable on each pass, so each button's
                // lambda keeps its own label and result. The check box is read at click time, not
                // when the button is built.
                botao.Click += (s, e) => { Resultado = opcao.Item2; AplicarParaTodos = todos.Checked; Close(); };
                Controls.Add(botao);
                esquerda += 110;
            }
        }

        // Mostra a pergunta numa thread STA própria e espera a resposta; fechar a janela vale como Cancelar.
        public static FrmMessaBoxFile ShowDialog(IntPtr owner, string nomeArquivoRemoto, string nomeArquivoLocal, string pastaDestino, string dataRemota, string dataLocal, long tamanhoRemoto, long tamanhoLocal, int quantidadeConflitos)
        {
            FrmMessaBoxFile frm = null;
            // frm is assigned inside the new thread, and Application.Run returns only after the
            // form is closed.
            Thread thread = new Thread(() =>
            {
                frm = new FrmMessaBoxFile(nomeArquivoRemoto, nomeArquivoLocal, pastaDestino, dataRemota, dataLocal, tamanhoRemoto, tamanhoLocal, quantidadeConflitos);
                Application.Run(frm);
            });
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            // Join blocks the caller until the dialog's thread ends, so the returned form already
            // holds the final Resultado and AplicarParaTodos.
            thread.Join();
            return frm;
        }
    }
}
