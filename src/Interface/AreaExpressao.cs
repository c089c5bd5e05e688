using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using CalculadoraAcessivel.Matematica;

namespace CalculadoraAcessivel.Interface
{
    /// <summary>
    /// A expressão nas suas três peças, que juntas formam uma coluna só e que se repetem na
    /// Básica, na Científica e no Programador: a caixa onde se digita, o resultado e o histórico.
    /// Quem hospeda escolhe a fórmula de calcular (cada modo tem as funções dele); cada linha do
    /// histórico pode ser reutilizada, copiada ou apagada pelo item de menu ou pela tecla.
    /// </summary>
    internal sealed class AreaExpressao
    {
        private readonly Func<string, ResultadoCalculo> calcular;

        private const int LimiteHistorico = 200;

        /// <summary>
        /// Recebe o que foi digitado antes do cálculo. Devolve true quando tratou a expressão
        /// por conta própria; aí o cálculo normal não acontece.
        /// </summary>
        public Func<string, bool> Interceptar;

        /// <summary>
        /// True right after a successful or intercepted calculation. The next printable character,
        /// or Inserir, then replaces the box contents instead of adding to them.
        /// </summary>
        private bool recemCalculado;

        /// <summary>
        /// Sobe sempre que a conta foi calculada, com o resultado já em <see cref="Ultimo"/>.
        /// </summary>
        public event Action<ResultadoCalculo> Calculado;

        /// <summary>
        /// A conta que acabou de dar certo. Só é preenchida quando o digitado é exatamente o que
        /// foi calculado; se o resultado anterior entrou na frente ("ans"), fica nula.
        /// </summary>
        public string UltimaConta { get; private set; }

        public ResultadoCalculo Ultimo { get; private set; }

        public readonly Label RotuloEntrada = Ui.Rotulo("&Expressão (Enter calcula, Esc apaga, setas percorrem o histórico):");
        public readonly TextBox Entrada = Ui.Campo("Expressão");
        public readonly Button BotaoCalcular = Ui.Botao("Ca&lcular", "Calcular");
        public readonly Button BotaoApagar = Ui.Botao("Apagar expressão", "Apagar expressão");
        public readonly Label RotuloResultado = Ui.Rotulo("&Resultado:");
        public readonly TextBox Resultado = Ui.CaixaLeitura("Resultado", 4);
        public readonly Label RotuloHistorico = Ui.Rotulo("&Histórico (Enter reutiliza, Delete apaga, Ctrl+C copia):");
        public readonly ListBox Historico = new ListBox
        {
            AccessibleName = "Histórico",
            Anchor = AnchorStyles.Left | AnchorStyles.Right,
            Height = 120,
            HorizontalScrollbar = true,
            IntegralHeight = false
        };
        public readonly Button BotaoLimparHistorico = Ui.Botao("Limpar histórico", "Limpar histórico");

        /// <summary>A explicação de como cada conta foi resolvida, quando ligada.</summary>
        public Func<bool> FalarDetalhes = () => true;

        /// <summary>Se o digitado começa por um operador, a conta recomeça do resultado anterior.</summary>
        public Func<bool> ContinuarDoResultado = () => true;

        /// <summary>-1 é a linha de digitar; 0, 1... são as contas de cima, da mais nova para as mais antigas.</summary>
        private int posicaoHistorico = -1;

        /// <summary>
        /// Holds the typing line's text while the history is being browsed.
        /// </summary>
        private string rascunho = "";

        public AreaExpressao(Func<string, ResultadoCalculo> calcular)
        {
            this.calcular = calcular;
            Entrada.KeyDown += EntradaTecla;
            Entrada.KeyPress += delegate(object s, KeyPressEventArgs e)
            {
                // O primeiro caractere digitado depois de calcular começa uma conta nova.
                if (recemCalculado && !char.IsControl(e.KeyChar)) Entrada.Clear();
                // Any key, control keys included, ends the after-calculation state, but only
                // printable ones clear the box.
                recemCalculado = false;
            };
            // O clique posiciona o cursor: quem clicou quer editar, não recomeçar.
            Entrada.MouseDown += delegate { recemCalculado = false; };
            BotaoCalcular.Click += delegate { Calcular(); Entrada.Focus(); };
            BotaoApagar.Click += delegate { Entrada.Clear(); Entrada.Focus(); Voz.Anunciar("Expressão apagada."); };
            Historico.KeyDown += HistoricoTecla;
            Historico.DoubleClick += delegate { Reutilizar(); };
            BotaoLimparHistorico.Click += delegate { LimparHistorico(); };

            ContextMenuStrip menu = new ContextMenuStrip();
            menu.Items.Add("Reutilizar a expressão", null, delegate { Reutilizar(); });
            menu.Items.Add("Copiar a linha", null, delegate { CopiarLinha(false); });
            menu.Items.Add("Copiar só o resultado", null, delegate { CopiarLinha(true); });
            menu.Items.Add("Apagar a linha", null, delegate { ApagarLinha(); });
            menu.Items.Add("Limpar todo o histórico", null, delegate { LimparHistorico(); });
            Historico.ContextMenuStrip = menu;
        }

        public void MontarEm(TableLayoutPanel coluna)
        {
            Ui.Adicionar(coluna, RotuloEntrada);
            Ui.Adicionar(coluna, Entrada);
            FlowLayoutPanel linha = Ui.Linha();
            linha.Controls.Add(BotaoCalcular);
            linha.Controls.Add(BotaoApagar);
            Ui.Adicionar(coluna, linha);
            Ui.Adicionar(coluna, RotuloResultado);
            Ui.Adicionar(coluna, Resultado);
            Ui.Adicionar(coluna, RotuloHistorico);
            Ui.Adicionar(coluna, Historico);
            Ui.Adicionar(coluna, BotaoLimparHistorico);
        }

        public void AjustarFonte(Font fonteBase)
        {
            // The old fonts are kept so they can be disposed only after the controls have switched
            // to the new ones.
            Font entrada = Entrada.Font, resultado = Resultado.Font;
            Entrada.Font = new Font(fonteBase.FontFamily, fonteBase.Size + 4);
            Resultado.Font = new Font(fonteBase.FontFamily, fonteBase.Size + 2);
            // Na primeira vez as duas ainda herdam a fonte da janela, que não é desta área.
            if (entrada != fonteBase) entrada.Dispose();
            if (resultado != fonteBase) resultado.Dispose();
            // This leaves room for about seven lines plus a margin: a 20-pixel line height gives
            // 150.
            Historico.Height = (int)(fonteBase.GetHeight() * 7) + 10;
        }

        private void EntradaTecla(object sender, KeyEventArgs e)
        {
            // Movimentar o cursor, apagar ou colar deixa de ser "depois de calcular": digitar o
            // caractere seguinte não apaga mais a caixa inteira.
            if (e.KeyCode == Keys.Left || e.KeyCode == Keys.Right
                || e.KeyCode == Keys.Home || e.KeyCode == Keys.End
                || e.KeyCode == Keys.Back || e.KeyCode == Keys.Delete
                || (e.Control && e.KeyCode == Keys.V)) recemCalculado = false;

            // Keys with modifiers are left alone here. The check above runs first, so Ctrl+V still
            // ends the after-calculation state.
            if (e.Modifiers != Keys.None) return;
            switch (e.KeyCode)
            {
                case Keys.Return:
                    e.SuppressKeyPress = true;
                    e.Handled = true;
                    Calcular();
                    break;
                case Keys.Escape:
                    // Esc on an empty box is not handled and goes on to the default handling.
                    if (Entrada.TextLength > 0)
                    {
                        e.SuppressKeyPress = true;
                        e.Handled = true;
                        Entrada.Clear();
                        posicaoHistorico = -1;
                        Voz.Anunciar("Expressão apagada.");
                    }
                    break;
                case Keys.Up:
                    e.SuppressKeyPress = true;
                    e.Handled = true;
                    // Up moves to older entries (+1). Down moves toward newer ones and finally
                    // back to the draft (-1).
                    NavegarHistorico(1);
                    break;
                case Keys.Down:
                    e.SuppressKeyPress = true;
                    e.Handled = true;
                    NavegarHistorico(-1);
                    break;
            }
        }

        private void NavegarHistorico(int direcao)
        {
            if (Historico.Items.Count == 0) return;
            int posicao = posicaoHistorico + direcao;
            // Navigation stops at the oldest entry and at the typing line; it never wraps around.
            if (posicao >= Historico.Items.Count) return;
            if (posicao < -1) return;
            // The draft is saved only when leaving the typing line, so coming back with Down
            // restores what was being typed.
            if (posicaoHistorico == -1 && posicao == 0) rascunho = Entrada.Text;
            posicaoHistorico = posicao;
            // A expressão trazida do histórico é para editar: o primeiro caractere digitado não a apaga.
            recemCalculado = false;
            Entrada.Text = posicao == -1 ? rascunho : ((ItemHistorico)Historico.Items[posicao]).Expressao;
            Entrada.SelectionStart = Entrada.TextLength;
        }

        // Começando com operador, a conta anterior entra na frente, como numa calculadora de mesa. O menos não entra: pode ser o sinal do número.
        private static bool ComecaComOperador(string s)
        {
            if (s.Length == 0) return false;
            char c = s[0];
            if (c == '*' && s.Length > 1 && s[1] == '*') return true; // "**" também é potência.
            return c == '+' || c == '*' || c == '/' || c == '^' || c == '×' || c == '÷' || c == ':' || c == '&' || c == '|';
        }

        public void Calcular()
        {
            string digitado = Entrada.Text.Trim();
            if (digitado.Length == 0)
            {
                Voz.Anunciar("Digite uma conta e pressione Enter. Por exemplo: 2 + 3 * 4. F1 abre a ajuda.");
                return;
            }
            // Quem intercepta recebe o que foi digitado, antes de o resultado anterior entrar na frente.
            if (Interceptar != null)
            {
                bool tomada = false;
                // An exception thrown by the interceptor counts as not taken, so the normal
                // calculation still runs.
                try { tomada = Interceptar(digitado); } catch { tomada = false; }
                if (tomada)
                {
                    // A taken expression is treated like a finished calculation: the next
                    // printable character starts a new expression.
                    posicaoHistorico = -1;
                    recemCalculado = true;
                    return;
                }
            }
            string conta = digitado;
            // After a result, typing "*2" computes "ans*2". Typing "-2" is computed as typed.
            if (Ultimo != null && ContinuarDoResultado() && ComecaComOperador(digitado)) conta = "ans" + digitado;

            ResultadoCalculo r;
            try
            {
                r = calcular(conta);
            }
            catch (ErroCalculo erro)
            {
                // The error position refers to the text sent to calcular. Subtracting the length
                // of the "ans" prefix maps it back onto what was typed: for "+x" sent as "ans+x",
                // an error at 4 points to 1 in the box.
                MostrarErro(erro.Message, erro.Posicao - (conta.Length - digitado.Length));
                return;
            }
            catch (Exception erro)
            {
                MostrarErro("Não foi possível fazer esta conta (" + erro.Message + ").", -1);
                return;
            }

            Ultimo = r;
            // With the prefix, the typed text alone is not the calculation, so UltimaConta stays
            // null.
            UltimaConta = conta == digitado ? digitado : null;
            Resultado.Text = r.TextoCompleto();
            // The history stores the expression actually computed, "ans" prefix included when it
            // was added.
            AdicionarAoHistorico(conta, r.Principal);
            posicaoHistorico = -1;
            rascunho = "";
            // O cursor volta ao fim da expressão.
            Entrada.SelectionStart = Entrada.TextLength;
            recemCalculado = true;
            // "Igual a" is prefixed only when the result has a numeric value or an integer.
            Voz.AnunciarResultado((r.Valor != null || r.TemInteiro ? "Igual a " : "") + r.FalaCompleta(FalarDetalhes()));
            if (Calculado != null) Calculado(r);
        }

        private void MostrarErro(string mensagem, int posicao)
        {
            recemCalculado = false;
            Resultado.Text = "Erro: " + mensagem;
            // Negative positions, such as the -1 for unexpected errors, and positions past the end
            // leave the cursor where it was.
            if (posicao >= 0 && posicao <= Entrada.TextLength)
            {
                Entrada.SelectionStart = posicao;
                Entrada.SelectionLength = 0;
            }
            Voz.AnunciarResultado("Erro: " + mensagem);
        }

        public void AdicionarAoHistorico(string expressao, string resultado)
        {
            Historico.Items.Insert(0, new ItemHistorico { Expressao = expressao, Resultado = resultado });
            // Newest entries go on top. Beyond 200, the oldest are dropped from the bottom.
            while (Historico.Items.Count > LimiteHistorico)
                Historico.Items.RemoveAt(Historico.Items.Count - 1);
        }

        /// <summary>Insere onde o cursor estiver.</summary>
        public void Inserir(string texto)
        {
            if (recemCalculado)
            {
                Entrada.Clear();
                recemCalculado = false;
            }
            Entrada.SelectedText = texto;
            // Collapses the selection so the cursor stays right after the inserted text.
            Entrada.Select(Entrada.SelectionStart, 0);
        }

        public void Apagar()
        {
            // Apagar depois de calcular edita o que está na caixa, sem recomeçar a conta.
            recemCalculado = false;
            int inicio = Entrada.SelectionStart;
            if (Entrada.SelectionLength > 0)
                Entrada.SelectedText = "";
            else if (inicio > 0)
            {
                // With no selection this removes the character before the cursor, like Backspace.
                // At position 0 nothing happens.
                Entrada.Text = Entrada.Text.Remove(inicio - 1, 1);
                Entrada.SelectionStart = inicio - 1;
            }
        }

        // --- Histórico ---

        private void HistoricoTecla(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Return && e.Modifiers == Keys.None)
            {
                e.SuppressKeyPress = true;
                Reutilizar();
            }
            else if (e.KeyCode == Keys.Delete && e.Modifiers == Keys.None)
            {
                e.SuppressKeyPress = true;
                ApagarLinha();
            }
            else if (e.KeyCode == Keys.C && e.Modifiers == Keys.Control)
            {
                e.SuppressKeyPress = true;
                CopiarLinha(false);
            }
        }

        private ItemHistorico Selecionado { get { return Historico.SelectedItem as ItemHistorico; } }

        private void Reutilizar()
        {
            ItemHistorico item = Selecionado;
            if (item == null) { Voz.Anunciar("O histórico está vazio."); return; }
            Entrada.Text = item.Expressao;
            recemCalculado = false;
            Entrada.Focus();
            Entrada.SelectionStart = Entrada.TextLength;
        }

        private void CopiarLinha(bool soResultado)
        {
            ItemHistorico item = Selecionado;
            if (item == null) { Voz.Anunciar("O histórico está vazio."); return; }
            string texto = soResultado ? item.Resultado : item.ToString();
            try
            {
                Clipboard.SetText(texto);
                Voz.Anunciar("Copiado: " + Formatacao.Falavel(texto));
            }
            catch (Exception)
            {
                // A área de transferência pode estar ocupada por outro programa.
                Voz.Anunciar("Não foi possível copiar para a área de transferência.");
            }
        }

        private void ApagarLinha()
        {
            int i = Historico.SelectedIndex;
            if (i < 0) { Voz.Anunciar("O histórico está vazio."); return; }
            Historico.Items.RemoveAt(i);
            // Selects the same index again, or the new last line when the removed line was the
            // last one.
            if (Historico.Items.Count > 0) Historico.SelectedIndex = Math.Min(i, Historico.Items.Count - 1);
            Voz.Anunciar("Linha apagada. " + (Historico.Items.Count == 0 ? "O histórico ficou vazio." : ""));
        }

        public void LimparHistorico()
        {
            Historico.Items.Clear();
            // Back to the typing line, since the entries it could point to are gone.
            posicaoHistorico = -1;
            Voz.Anunciar("Histórico limpo.");
        }

        /// <summary>Até 50 linhas, as mais novas, no formato "expressão&lt;TAB&gt;resultado".</summary>
        public List<string> ExportarHistorico()
        {
            List<string> linhas = new List<string>();
            foreach (object item in Historico.Items)
            {
                ItemHistorico h = item as ItemHistorico;
                // Items are newest first, so the 50 kept are the newest ones.
                if (h != null && linhas.Count < 50) linhas.Add(h.Expressao + "\t" + h.Resultado);
            }
            return linhas;
        }

        public void ImportarHistorico(List<string> linhas)
        {
            Historico.Items.Clear();
            // A null list leaves the history empty.
            if (linhas == null) return;
            foreach (string linha in linhas)
            {
                int tab = linha.IndexOf('\t');
                // Splits at the first tab only, and skips lines with no tab or with an empty
                // expression. Lines are added in the given order, so a newest-first export comes
                // back newest first.
                if (tab > 0) Historico.Items.Add(new ItemHistorico { Expressao = linha.Substring(0, tab), Resultado = linha.Substring(tab + 1) });
            }
        }
    }

    /// <summary>
    /// Uma tecla do teclado visual: aparece com o nome que o leitor usa, e ao ser apertada faz ou insere o que ela é.
    /// </summary>
    internal sealed class Tecla
    {
        public string Rotulo;
        public string Inserir;
        public string Nome;
        public Action Acao;

        /// <summary>
        /// This key inserts text. Here the text to insert is the second argument; in the action
        /// constructor the name is second.
        /// </summary>
        public Tecla(string rotulo, string inserir, string nome)
        {
            Rotulo = rotulo;
            Nome = nome;
            Inserir = inserir;
        }

        /// <summary>
        /// This key runs an action instead of inserting, and Inserir stays null.
        /// </summary>
        public Tecla(string rotulo, string nome, Action acao)
        {
            Rotulo = rotulo;
            Nome = nome;
            Acao = acao;
        }
    }

    internal static class TecladoVirtual
    {
        public static TableLayoutPanel Montar(string titulo, IList<Tecla> teclas, int colunas,
                                              AreaExpressao area, List<Button> registro)
        {
            TableLayoutPanel bloco = new TableLayoutPanel
            {
                ColumnCount = 1,
                AutoSize = true,
                AutoSizeMode = AutoSizeMode.GrowAndShrink,
                Anchor = AnchorStyles.Left | AnchorStyles.Right,
                AccessibleName = titulo,
                AccessibleRole = AccessibleRole.Grouping,
                Margin = new Padding(0, 8, 0, 0)
            };
            bloco.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100));
            // Mnemonics are off so an '&' in the title is shown literally. The keys do the same,
            // where '&' is an operator.
            Label rotulo = new Label
            {
                Text = titulo + " (para mouse ou tela de toque):",
                AutoSize = true,
                UseMnemonic = false
            };

            TableLayoutPanel grade = new TableLayoutPanel
            {
                ColumnCount = colunas,
                AutoSize = true,
                AutoSizeMode = AutoSizeMode.GrowAndShrink,
                Anchor = AnchorStyles.Left | AnchorStyles.Right
            };
            for (int c = 0; c < colunas; c++)
                grade.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100f / colunas));
            // Rounds up: 10 keys in 4 columns need 3 rows.
            int linhas = (teclas.Count + colunas - 1) / colunas;
            grade.RowCount = linhas;
            for (int r = 0; r < linhas; r++) grade.RowStyles.Add(new RowStyle(SizeType.AutoSize));

            for (int i = 0; i < teclas.Count; i++)
            {
                Tecla t = teclas[i];
                // TabStop is false, so keys start outside the tab order. The click handler reads
                // TabStop at click time, so a key switched into the tab order through registro
                // keeps focus and announces the expression instead.
                Button b = new Button
                {
                    Text = t.Rotulo,
                    AccessibleName = t.Nome,
                    Anchor = AnchorStyles.Left | AnchorStyles.Right,
                    Height = 36,
                    Margin = new Padding(2),
                    UseMnemonic = false,
                    TabStop = false,
                    TabIndex = i
                };
                b.Click += delegate
                {
                    if (t.Acao != null) t.Acao();
                    else
                    {
                        area.Inserir(t.Inserir);
                        // Com o foco na própria tecla, a expressão é anunciada depois de cada inserção.
                        if (b.TabStop) Voz.Anunciar(Formatacao.Falavel(area.Entrada.Text));
                    }
                    // Fora da tabulação, o foco volta para a caixa da expressão.
                    if (!b.TabStop) area.Entrada.Focus();
                };

                // Keys fill row by row: with 4 columns, key 5 lands in column 1, row 1.
                grade.Controls.Add(b, i % colunas, i / colunas);
                registro.Add(b);
            }

            bloco.RowCount = 2;
            bloco.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            bloco.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            bloco.Controls.Add(rotulo, 0, 0);
            bloco.Controls.Add(grade, 0, 1);
            return bloco;
        }
    }
}
