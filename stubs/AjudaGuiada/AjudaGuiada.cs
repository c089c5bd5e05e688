// SUBSTITUTO da biblioteca "Ajuda Guiada para Windows Forms 1.1.0" (namespace AjudaGuiada), do autor da
// Calculadora Acessível, que não é publicada. Escrito só a partir do que a calculadora chama. O controlador
// funciona de verdade (dicas faladas quando o foco fica parado, F4, Ctrl cancela); a notificação ao leitor
// de telas não é refeita: HelpNotificationControl escreve cada aviso numa linha "aviso: ..." na saída padrão.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace AjudaGuiada
{
    /// <summary>Preferências da ajuda guiada, gravadas pelo programa (XmlSerializer) junto das configurações dele.</summary>
    public sealed class GuidedHelpOptions
    {
        public const int DefaultDelayMilliseconds = 650;

        public bool Enabled { get; set; }
        public int DelayMilliseconds { get; set; } = DefaultDelayMilliseconds;

        public void Normalize()
        {
            DelayMilliseconds = Math.Max(100, Math.Min(5000, DelayMilliseconds));
        }

        /// <summary>Sem configurações lidas (primeira abertura), a ajuda começa ligada, com a espera padrão.</summary>
        public void Initialize(bool settingsRead)
        {
            if (settingsRead) return;
            Enabled = true;
            DelayMilliseconds = DefaultDelayMilliseconds;
        }
    }

    public sealed class HelpAnnouncement
    {
        public string Text { get; set; }

        /// <summary>True quando o aviso conta que a ajuda foi ligada ou desligada.</summary>
        public bool ModeChange { get; set; }
    }

    /// <summary>Substituto simples da notificação ao leitor de telas: cada aviso vira uma linha na saída padrão.</summary>
    public sealed class HelpNotificationControl : Control
    {
        public void Notify(string text, bool interrupt, string activityId)
        {
            Console.WriteLine("aviso: " + (text ?? "").Replace("\r", " ").Replace("\n", " "));
        }
    }

    /// <summary>Fala a dica de um controle quando o foco fica parado nele; F4 liga e desliga, Ctrl cancela.</summary>
    public sealed class GuidedHelpController : IDisposable
    {
        private readonly Form janela;
        private readonly Action<string, bool> falar;
        private readonly Dictionary<Control, Func<Control, string>> dicas = new Dictionary<Control, Func<Control, string>>();
        private readonly Timer relogio = new Timer { Interval = 100 };
        private Control focado;
        private int desde;
        private bool pendente;

        public GuidedHelpOptions Options { get; private set; }
        public bool UseDefaultHints { get; set; }

        public event Action<HelpAnnouncement> Announcement;
        public event Action<string> StatusMessage;
        public event Action<GuidedHelpOptions> OptionsChanged;

        /// <param name="falar">Quem fala os textos (a fala nativa ou o leitor de telas); o bool pede para interromper.</param>
        public GuidedHelpController(Form janela, GuidedHelpOptions options, Action<string, bool> falar)
        {
            this.janela = janela;
            this.falar = falar;
            Options = options;
            janela.KeyPreview = true;
            janela.KeyDown += TeclaDescida;
            janela.Disposed += delegate { Dispose(); };
            relogio.Tick += delegate { Verificar(); };
        }

        public void SetHint(Control control, string hint) { SetHint(control, c => hint); }

        public void SetHint(Control control, Func<Control, string> hint)
        {
            dicas[control] = hint;
            control.Disposed += delegate { dicas.Remove(control); };
        }

        public void Startup()
        {
            relogio.Start();
            if (Options.Enabled && StatusMessage != null) StatusMessage("Ajuda guiada ligada. F4 desliga.");
        }

        public void Toggle() { SetEnabled(!Options.Enabled); }

        public void SetEnabled(bool enabled)
        {
            Options.Enabled = enabled;
            pendente = false;
            Avisar(enabled ? "Ajuda guiada ligada. Cada controle é explicado quando o foco fica nele. F4 desliga." : "Ajuda guiada desligada. F4 liga de novo.", true);
            Save();
        }

        /// <summary>
        /// F4 alterna a ajuda e Ctrl cancela a orientação que ainda não foi falada. Com perform falso só
        /// responde se a tecla pertence à ajuda guiada.
        /// </summary>
        public bool HandleKey(Keys keyData, bool perform)
        {
            if (keyData == Keys.F4)
            {
                if (perform) Toggle();
                return true;
            }
            if ((keyData & Keys.KeyCode) != Keys.ControlKey) return false;
            if (perform && pendente)
            {
                pendente = false;
                if (StatusMessage != null) StatusMessage("Orientação cancelada.");
            }
            return true;
        }

        public void Save()
        {
            if (OptionsChanged != null) OptionsChanged(Options);
        }

        private void TeclaDescida(object sender, KeyEventArgs e)
        {
            if (HandleKey(e.KeyData, true) && e.KeyCode == Keys.F4) { e.Handled = true; e.SuppressKeyPress = true; }
        }

        private void Avisar(string texto, bool mudancaDeModo)
        {
            falar(texto, true);
            if (Announcement != null) Announcement(new HelpAnnouncement { Text = texto, ModeChange = mudancaDeModo });
        }

        // O foco é conferido a cada 100 ms; a dica sai quando ele fica parado no mesmo controle pela espera escolhida.
        private void Verificar()
        {
            Control c = Application.OpenForms.Cast<Form>().LastOrDefault(f => f.ContainsFocus) ?? janela;
            while (c is ContainerControl && !(c is UpDownBase) && ((ContainerControl)c).ActiveControl != null) c = ((ContainerControl)c).ActiveControl;
            if (c != focado)
            {
                focado = c;
                desde = Environment.TickCount;
                pendente = true;
                return;
            }
            if (!pendente || !Options.Enabled || Environment.TickCount - desde < Options.DelayMilliseconds) return;
            pendente = false;
            string dica = Dica(c);
            if (!string.IsNullOrWhiteSpace(dica)) Avisar(dica, false);
        }

        private string Dica(Control c)
        {
            Func<Control, string> fornecedor;
            if (dicas.TryGetValue(c, out fornecedor)) return fornecedor(c);
            if (!UseDefaultHints) return null;
            if (c is TextBoxBase) return ((TextBoxBase)c).ReadOnly ? "Texto somente leitura. Use as setas para ler." : "Campo de edição. Digite o texto.";
            if (c is ComboBox) return "Caixa de combinação. Use as setas para escolher.";
            if (c is CheckBox) return "Caixa de seleção. Espaço marca ou desmarca.";
            if (c is ButtonBase) return "Botão. Espaço ou Enter aciona.";
            if (c is ListBox) return "Lista. Use as setas para percorrer os itens.";
            if (c is TabControl) return "Guias. Setas para os lados trocam de guia.";
            if (c is UpDownBase) return "Campo numérico. Setas para cima e para baixo ajustam o valor.";
            return null;
        }

        public void Dispose()
        {
            janela.KeyDown -= TeclaDescida;
            relogio.Dispose();
        }
    }
}
