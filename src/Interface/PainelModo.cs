// Tópicos do manual, a base comum dos painéis de modo e o modo básico.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using CalculadoraAcessivel.Ferramentas;
using CalculadoraAcessivel.Matematica;

namespace CalculadoraAcessivel.Interface
{
    /// <summary>
    /// Manual topic numbers. Each constant n is also the index in Arquivos of its HTML page, and
    /// index 0, the index page, is the fallback for unknown numbers.
    /// </summary>
    static class Topicos
    {
        public const int Apresentacao = 1, PrimeirosPassos = 2, FalaNativa = 3, AjudaGuiada = 4, Janela = 5,
            Expressoes = 6, Basica = 7, Cientifica = 8, Programador = 9, Redes = 10, Geometria = 11, Funcoes = 12,
            Atalhos = 13, Opcoes = 14, Problemas = 15, Sobre = 16;
        /// <summary>
        /// Seventeen entries: the index page, then topics 1 to 16 in order. Adding a topic
        /// therefore needs both a constant and a file name at the matching position.
        /// </summary>
        public static readonly string[] Arquivos = { "index.html", "01-apresentacao.html", "02-primeiros-passos.html", "03-fala-nativa.html",
            "04-ajuda-guiada.html", "05-janela.html", "06-expressoes.html", "07-modo-basico.html", "08-modo-cientifico.html",
            "09-modo-programador.html", "10-sub-redes.html", "11-geometria.html", "12-funcoes.html", "13-atalhos.html",
            "14-opcoes.html", "15-problemas.html", "16-sobre.html" };
    }

    /// <summary>
    /// Base of a mode panel: two equal scrollable columns, with an optional expression area and an
    /// optional tool panel that subclasses set through Area and Ferramentas. The virtual members
    /// below check both for null, but LigarSugestoes and DicasDaArea need Area set.
    /// </summary>
    abstract class PainelModo : UserControl
    {
        public AreaExpressao Area { get; protected set; }
        public PainelFerramentas Ferramentas { get; protected set; }
        public abstract string Titulo { get; }
        public abstract string Apresentacao { get; }
        /// <summary>
        /// Manual topic of the mode; it defaults to the basic mode's topic unless a subclass
        /// overrides it.
        /// </summary>
        public virtual int Topico { get { return Topicos.Basica; } }
        protected readonly TableLayoutPanel colunaEsquerda = Ui.Coluna();
        protected readonly TableLayoutPanel colunaDireita = Ui.Coluna();
        /// <summary>
        /// Keypad buttons collected by the subclass; font and tab-stop changes apply to every
        /// button here.
        /// </summary>
        protected readonly List<Button> teclas = new List<Button>();

        protected PainelModo()
        {
            Dock = DockStyle.Fill;
            var dois = new TableLayoutPanel { Dock = DockStyle.Fill, ColumnCount = 2, RowCount = 1 };
            dois.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 50f));
            dois.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 50f));
            dois.RowStyles.Add(new RowStyle(SizeType.Percent, 100f));
            // Each column sits in its own auto-scrolling panel so a long column scrolls on its
            // own; TabIndex keeps the left column before the right one.
            var esq = new Panel { Dock = DockStyle.Fill, AutoScroll = true, TabIndex = 0 };
            var dir = new Panel { Dock = DockStyle.Fill, AutoScroll = true, TabIndex = 1 };
            esq.Controls.Add(colunaEsquerda); dir.Controls.Add(colunaDireita);
            dois.Controls.Add(esq, 0, 0); dois.Controls.Add(dir, 1, 0);
            Controls.Add(dois);
        }

        /// <summary>
        /// Focuses the expression entry, otherwise the tool category, otherwise nothing.
        /// </summary>
        public virtual void FocarInicio()
        {
            if (Area != null) Area.Entrada.Focus();
            else if (Ferramentas != null) Ferramentas.Categoria.Focus();
        }

        /// <summary>
        /// Returns the main regions in a fixed order: the area's entry, result and history, then
        /// the tools' category, their first field when there is one, and their results. The list is
        /// empty when the mode has neither.
        /// </summary>
        public virtual List<Control> Regioes()
        {
            var lista = new List<Control>();
            if (Area != null)
            {
                lista.Add(Area.Entrada); lista.Add(Area.Resultado); lista.Add(Area.Historico);
            }
            if (Ferramentas != null)
            {
                lista.Add(Ferramentas.Categoria);
                Control p = Ferramentas.PrimeiroCampo();
                if (p != null) lista.Add(p);
                lista.Add(Ferramentas.Resultados);
            }
            return lista;
        }

        /// <summary>
        /// Passing true puts every keypad button in the Tab order; passing false removes them all
        /// from it.
        /// </summary>
        public void TecladoNaTabulacao(bool valor) { foreach (Button b in teclas) b.TabStop = valor; }

        public virtual void AjustarFonte(Font fonte)
        {
            if (Area != null) Area.AjustarFonte(fonte);
            if (Ferramentas != null) Ferramentas.AjustarFonte(fonte);
            // Key height is 1.9 times the font's line height, truncated to an integer: a 20-pixel
            // line gives 38 pixels.
            foreach (Button b in teclas) b.Height = (int)(fonte.GetHeight() * 1.9f);
            Ui.AjustarAlturas(this);
        }

        /// <summary>
        /// Chooses the text to copy: the tool results when the tools hold focus, otherwise the main
        /// text of the area's last result, otherwise the tool results, and finally an empty string.
        /// </summary>
        public virtual string ResultadoParaCopiar()
        {
            if (Ferramentas != null && Ferramentas.ContemFoco) return Ferramentas.Resultados.Text;
            if (Area != null && Area.Ultimo != null) return Area.Ultimo.Principal;
            return Ferramentas != null ? Ferramentas.Resultados.Text : "";
        }

        /// <summary>Indica se as ferramentas do modo são preenchidas após cada cálculo.</summary>
        public Func<bool> FerramentaAutomatica = () => true;
        /// <summary>
        /// Replaceable switch. When it returns false, the spoken pointer to the step-by-step is
        /// skipped, but the tools are still filled.
        /// </summary>
        public Func<bool> AvisarPassoAPasso = () => true;

        /// <summary>
        /// Subscribes to Area.Calculado, so Area must be set before this call. After each
        /// calculation the last expression goes to sugerir; exceptions from it and a null
        /// suggestion are ignored. The announcement is made only when Preencher reports that it
        /// filled the tools.
        /// </summary>
        protected void LigarSugestoes(Func<string, Sugestao> sugerir)
        {
            Area.Calculado += (resultado) =>
            {
                // Nothing happens when automatic tools are off, the mode has no tools, or there is
                // no last expression.
                if (!FerramentaAutomatica() || Ferramentas == null || string.IsNullOrEmpty(Area.UltimaConta)) return;
                Sugestao s;
                try { s = sugerir(Area.UltimaConta); } catch (Exception) { return; }
                if (s == null) return;
                if (Ferramentas.Preencher(s, false) && AvisarPassoAPasso())
                    Voz.Anunciar("Passo a passo em " + s.Ferramenta + ": Alt+S.", false);
            };
        }

        /// <summary>
        /// Registers spoken hints for the area's controls and needs Area set. The exemplos text is
        /// inserted in the entry's hint between its first sentence and the key instructions.
        /// </summary>
        protected void DicasDaArea(string exemplos)
        {
            Voz.Dica(Area.Entrada, "Digite a conta e pressione Enter. " + exemplos + " Seta para cima traz as contas anteriores. Esc apaga. F1 explica todas as funções.");
            Voz.Dica(Area.BotaoCalcular, "Calcula a expressão digitada. É o mesmo que Enter no campo da expressão.");
            Voz.Dica(Area.BotaoApagar, "Apaga a expressão para começar outra conta.");
            Voz.Dica(Area.Resultado, "Resultado da última conta, com os detalhes em linhas separadas. Use as setas para ler. F3 repete o resultado em qualquer lugar.");
            Voz.Dica(Area.Historico, "Contas anteriores, da mais recente para a mais antiga. Enter coloca a conta de volta no campo da expressão; Delete apaga a linha; Ctrl+C copia.");
            Voz.Dica(Area.BotaoLimparHistorico, "Apaga todas as contas do histórico deste modo.");
        }

        /// <summary>
        /// Builds the shared 20-key pad, five keys per row. Clear, backspace and equals are given
        /// actions that work on area; clear also empties the entry and announces it.
        /// </summary>
        protected static List<Tecla> TeclasNumericas(AreaExpressao area)
        {
            return new List<Tecla>
            {
                new Tecla("7", "7", "7"), new Tecla("8", "8", "8"), new Tecla("9", "9", "9"), new Tecla("÷", "/", "dividido"), new Tecla("C", "Apagar tudo", () => { area.Entrada.Clear(); Voz.Anunciar("Expressão apagada."); }),
                new Tecla("4", "4", "4"), new Tecla("5", "5", "5"), new Tecla("6", "6", "6"), new Tecla("×", "*", "vezes"), new Tecla("⌫", "Apagar o último caractere", () => area.Apagar()),
                new Tecla("1", "1", "1"), new Tecla("2", "2", "2"), new Tecla("3", "3", "3"), new Tecla("−", "-", "menos"), new Tecla("(", "(", "abre parêntese"),
                new Tecla("0", "0", "0"), new Tecla(",", ",", "vírgula"), new Tecla("=", "Igual, calcular", () => area.Calcular()), new Tecla("+", "+", "mais"), new Tecla(")", ")", "fecha parêntese")
            };
        }
    }

    // ------------------------------------------------------------------------
    // Modo básico.
    // ------------------------------------------------------------------------
    sealed class PainelBasica : PainelModo
    {
        /// <summary>
        /// The area's lambda reads this box at each calculation, so toggling it takes effect on the
        /// next result.
        /// </summary>
        public readonly CheckBox Fracao = new CheckBox { Text = "Mostrar o resultado em fração quando for exato", AutoSize = true, Checked = true, Margin = new Padding(3, 8, 3, 4) };

        public override string Titulo { get { return "Básica"; } }
        public override string Apresentacao { get { return "Modo básico: operações, frações, porcentagem, potências, raízes, MMC e MDC."; } }
        public override int Topico { get { return Topicos.Basica; } }

        /// <summary>
        /// Order matters here: Area must exist before it is mounted, passed to the keypad and wired
        /// to suggestions, and Ferramentas must exist before LigarSugestoes so there are tools to
        /// fill.
        /// </summary>
        public PainelBasica(ContextoReal contexto)
        {
            Area = new AreaExpressao(t => Calculadora.CalcularReal(t, contexto, Fracao.Checked));
            Area.MontarEm(colunaEsquerda);
            Ui.Adicionar(colunaEsquerda, Fracao);
            var lista = TeclasNumericas(Area);
            // Ten extra keys bring the total to 30, six full rows of five. √ and ⁿ√ carry the same
            // text "raiz(" and differ only in their description.
            lista.AddRange(new[]
            {
                new Tecla("x²", "^2", "ao quadrado"), new Tecla("xʸ", "^", "elevado a"), new Tecla("√", "raiz(", "raiz quadrada"), new Tecla("ⁿ√", "raiz(", "raiz de índice n: digite o número, ponto e vírgula e o índice"),
                new Tecla("%", "%", "por cento"), new Tecla("a/b", "/", "fração"), new Tecla("mmc", "mmc(", "MMC"), new Tecla("mdc", "mdc(", "MDC"),
                new Tecla(";", ";", "ponto e vírgula"), new Tecla("ans", "ans", "último resultado")
            });
            // The 5 matches the five-key rows of the list.
            Ui.Adicionar(colunaEsquerda, TecladoVirtual.Montar("Teclado virtual", lista, 5, Area, teclas));
            Ferramentas = new PainelFerramentas("Ferramentas do modo básico", Catalogo.Basica());
            Ferramentas.MontarEm(colunaDireita);
            LigarSugestoes(Sugestoes.Basica);
            DicasDaArea("Exemplos: 358 + 47, 3/4 + 1/2, 15% de 80, {2 + [3 × (4 + 1)]}, 2^10, raiz(81), mmc(12; 18), fatorar(360). O passo a passo aparece nas ferramentas, ao lado.");
            Voz.Dica(Fracao, "Marcado, mostra 1/3 em vez de 0,333. O decimal aparece nos detalhes. Espaço marca ou desmarca.");
        }
    }
}
