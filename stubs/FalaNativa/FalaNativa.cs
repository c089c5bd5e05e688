// SUBSTITUTO da biblioteca "Fala Nativa para Windows Forms 1.0.1" (namespace FalaNativa), do autor da
// Calculadora Acessível, que não é publicada. Escrito só a partir do que a calculadora chama. O controlador
// funciona de verdade (F2, Insert+Ctrl+setas, eco de palavras, pergunta na primeira abertura); o dispositivo
// de som não é refeito: SpeechOutput escreve cada texto falado numa linha "fala: ..." na saída padrão.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace FalaNativa
{
    /// <summary>Preferências da fala, gravadas pelo programa (XmlSerializer) junto das configurações dele.</summary>
    public sealed class SpeechOptions
    {
        public bool Enabled { get; set; }
        public bool ActivationAsked { get; set; }
        public string Voice { get; set; } = "";
        public int Rate { get; set; }
        public int Pitch { get; set; }
        public bool EchoWords { get; set; }

        public void Normalize()
        {
            if (Voice == null) Voice = "";
            Rate = Math.Max(-10, Math.Min(10, Rate));
            Pitch = Math.Max(-5, Math.Min(5, Pitch));
        }
    }

    public sealed class SpeechVoice
    {
        public string Id { get; set; }
        public string Name { get; set; }
    }

    /// <summary>Substituto simples do dispositivo de som: uma voz, e cada fala vira uma linha na saída padrão.</summary>
    public sealed class SpeechOutput
    {
        public List<SpeechVoice> Voices()
        {
            return new List<SpeechVoice> { new SpeechVoice { Id = "texto", Name = "Voz em texto (saída padrão)" } };
        }

        public bool Speak(string text, string voice, int rate, int pitch, bool interrupt)
        {
            if (!string.IsNullOrEmpty(voice) && Voices().All(v => v.Id != voice)) return false;
            Console.WriteLine("fala: " + (text ?? "").Replace("\r", " ").Replace("\n", " "));
            return true;
        }

        public void Reset() { }
    }

    /// <summary>Fala da janela quando não há leitor de telas: F2 liga e desliga, Insert+Ctrl+setas ajustam a voz.</summary>
    public sealed class WinFormsSpeechController : IDisposable
    {
        private static readonly string[] Ajustes = { "Voz", "Velocidade", "Tonalidade" };
        private readonly Form janela;
        private int ajuste;
        private bool insertPressionado;
        private Keys ultimaTecla;

        public SpeechOptions Options { get; private set; }
        public SpeechOutput Output { get; private set; }

        /// <summary>Teclas que pertencem a outro componente; o controlador não as trata.</summary>
        public Func<Keys, bool> ReservedKey { get; set; }

        public event Action<SpeechOptions> OptionsChanged;
        public event Action<string> StatusMessage;

        public WinFormsSpeechController(Form janela, SpeechOptions options)
        {
            this.janela = janela;
            Options = options;
            Output = new SpeechOutput();
            janela.KeyPreview = true;
            janela.KeyDown += TeclaDescida;
            janela.KeyUp += TeclaSubida;
            janela.KeyPress += TeclaDigitada;
        }

        /// <summary>Nesta plataforma não há interface para perguntar por um leitor de telas.</summary>
        public static bool ScreenReaderActive() { return false; }

        public bool SpeechActive { get { return Options.Enabled && !ScreenReaderActive(); } }

        public void Say(string text, bool interrupt)
        {
            if (SpeechActive && !string.IsNullOrWhiteSpace(text)) Output.Speak(text, Options.Voice, Options.Rate, Options.Pitch, interrupt);
        }

        /// <summary>Trata F2 e Insert+Ctrl+setas; devolve true quando a tecla foi usada.</summary>
        public bool HandleSpeechKey(Keys key, Keys modifiers, bool insertHeld, bool repeated)
        {
            if (ReservedKey != null && ReservedKey(key | modifiers)) return false;
            if (key == Keys.F2 && modifiers == Keys.None)
            {
                if (!repeated) Ligar(!Options.Enabled);
                return true;
            }
            if (!insertHeld || modifiers != Keys.Control || !SpeechActive) return false;
            if (key == Keys.Left || key == Keys.Right)
            {
                ajuste = (ajuste + (key == Keys.Right ? 1 : Ajustes.Length - 1)) % Ajustes.Length;
                Say(Ajustes[ajuste] + ": " + ValorDoAjuste(), true);
                return true;
            }
            if (key != Keys.Up && key != Keys.Down) return false;
            int passo = key == Keys.Up ? 1 : -1;
            if (ajuste == 1) Options.Rate += passo;
            else if (ajuste == 2) Options.Pitch += passo;
            else
            {
                List<string> vozes = new List<string> { "" };
                vozes.AddRange(Output.Voices().Select(v => v.Id));
                int atual = Math.Max(0, vozes.IndexOf(Options.Voice ?? ""));
                Options.Voice = vozes[(atual + passo + vozes.Count) % vozes.Count];
                Output.Reset();
            }
            Options.Normalize();
            Say(Ajustes[ajuste] + ": " + ValorDoAjuste(), true);
            Save();
            return true;
        }

        private string ValorDoAjuste()
        {
            if (ajuste == 1) return Options.Rate.ToString();
            if (ajuste == 2) return Options.Pitch.ToString();
            SpeechVoice voz = Output.Voices().FirstOrDefault(v => v.Id == Options.Voice);
            return voz == null ? "voz padrão" : voz.Name;
        }

        private void Ligar(bool ligar)
        {
            Options.ActivationAsked = true;
            string aviso = ligar ? "Fala nativa ligada. F2 desliga." : "Fala nativa desligada. F2 liga de novo.";
            if (ligar) Options.Enabled = true;
            Say(aviso, true);
            Options.Enabled = ligar;
            if (StatusMessage != null) StatusMessage(aviso);
            Save();
        }

        /// <summary>Na primeira abertura sem leitor de telas, pergunta uma vez se a fala deve ser ligada.</summary>
        public void PromptForActivation()
        {
            if (Options.ActivationAsked || ScreenReaderActive()) return;
            string pergunta = "Nenhum leitor de telas foi encontrado. Deseja que a própria calculadora fale? F2 liga e desliga a fala a qualquer momento.";
            Output.Speak(pergunta + " Sim ou Não.", Options.Voice, Options.Rate, Options.Pitch, true);
            Ligar(MessageBox.Show(janela, pergunta, "Fala nativa", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes);
        }

        public void Save()
        {
            if (OptionsChanged != null) OptionsChanged(Options);
        }

        private void TeclaDescida(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Insert) insertPressionado = true;
            bool repetida = e.KeyCode == ultimaTecla;
            ultimaTecla = e.KeyCode;
            if (HandleSpeechKey(e.KeyCode, e.Modifiers, insertPressionado, repetida)) { e.Handled = true; e.SuppressKeyPress = true; }
        }

        private void TeclaSubida(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Insert) insertPressionado = false;
            ultimaTecla = Keys.None;
        }

        // Com o eco de palavras, o espaço digitado faz falar a palavra que acabou de ser escrita.
        private void TeclaDigitada(object sender, KeyPressEventArgs e)
        {
            if (e.KeyChar != ' ' || !SpeechActive || !Options.EchoWords) return;
            Control c = janela;
            while (c is ContainerControl && ((ContainerControl)c).ActiveControl != null) c = ((ContainerControl)c).ActiveControl;
            TextBoxBase caixa = c as TextBoxBase;
            if (caixa == null) return;
            string antes = caixa.Text.Substring(0, Math.Min(caixa.SelectionStart, caixa.TextLength)).TrimEnd();
            string palavra = antes.Substring(antes.LastIndexOf(' ') + 1);
            if (palavra.Length > 0) Say(palavra, true);
        }

        public void Dispose()
        {
            janela.KeyDown -= TeclaDescida;
            janela.KeyUp -= TeclaSubida;
            janela.KeyPress -= TeclaDigitada;
        }
    }
}
