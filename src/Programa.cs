/*
 * Starts the calculator: it fixes the thread culture to Brazilian Portuguese, routes unhandled
 * exceptions from the UI thread and the app domain to Erro, loads the settings storage and runs
 * the main window until it closes. If the storage cannot be created or loaded, a message is shown
 * and the program exits without opening a window.
 */
using System;
using System.Globalization;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using CalculadoraAcessivel.Interface;

namespace CalculadoraAcessivel
{
    internal static class Programa
    {
        /// <summary>
        /// True while the error dialog is open, so a second exception raised during that dialog is
        /// logged but not shown again.
        /// </summary>
        private static bool mostrandoErro;

        [STAThread]
        private static void Main()
        {
            CultureInfo cultura = new CultureInfo("pt-BR");
            Thread.CurrentThread.CurrentCulture = cultura;
            Thread.CurrentThread.CurrentUICulture = cultura;

            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            // CatchException sends UI-thread exceptions to ThreadException instead of ending the
            // process; WinForms requires this call before any window is created.
            Application.SetUnhandledExceptionMode(UnhandledExceptionMode.CatchException);
            Application.ThreadException += (s, e) => Erro(e.Exception);
            AppDomain.CurrentDomain.UnhandledException += (s, e) => Erro(e.ExceptionObject as Exception);

            Armazenamento armazenamento;
            try
            {
                armazenamento = new Armazenamento();
                armazenamento.Carregar();
            }
            catch (Exception ex)
            {
                MessageBox.Show("Não foi possível abrir a pasta de configurações: " + ex.Message,
                    "Calculadora Acessível", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            using (JanelaPrincipal janela = new JanelaPrincipal(armazenamento))
                Application.Run(janela);
        }

        private static void Erro(Exception ex)
        {
            if (ex == null) return;
            // Logging comes first and its failures are swallowed, so a broken log file cannot stop
            // the dialog from appearing.
            try
            {
                File.AppendAllText(Pastas.Arquivo("erros.log"),
                    DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "  " + ex + Environment.NewLine + Environment.NewLine);
            }
            catch (Exception) { }

            if (mostrandoErro) return;
            mostrandoErro = true;
            try
            {
                MessageBox.Show("Ocorreu um erro inesperado: " + ex.Message
                    + "\r\n\r\nA calculadora continua funcionando. Os detalhes foram gravados em "
                    + Pastas.Arquivo("erros.log") + ".",
                    "Calculadora Acessível", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
            finally
            {
                mostrandoErro = false;
            }
        }
    }
}
