/*
 * Builds three calculator mode panels, scientific, programmer and geometry, each a PainelModo that
 * fills colunaEsquerda and colunaDireita with its controls and a PainelFerramentas. The scientific
 * and programmer panels get a context object (ContextoReal or ContextoInteiro) in the constructor.
 * Their option controls write into that context through change handlers, and the evaluation lambda
 * given to AreaExpressao passes the same context to Calculadora on every calculation. The
 * programmer panel caches the last integer result and redraws it in four bases whenever the base,
 * word size or sign setting changes. The geometry panel builds a read-only formula reference from
 * the same catalogue list its tool panel uses.
 */
using System;
using System.Drawing;
using System.Numerics;
using System.Windows.Forms;
using CalculadoraAcessivel.Ferramentas;
using CalculadoraAcessivel.Matematica;

namespace CalculadoraAcessivel.Interface
{
    internal sealed class PainelCientifica : PainelModo
    {
        public override string Titulo { get { return "Científica"; } }
        /// <summary>
        /// Reads the context on every call, so the text follows angle-unit changes made after
        /// construction.
        /// </summary>
        public override string Apresentacao { get { return "Modo científico: trigonometria, logaritmos, estatística, equações, matrizes e números complexos. Ângulos em " + ContextoReal.NomeAngulo(contexto.Angulo) + "."; } }
        public override int Topico { get { return Topicos.Cientifica; } }

        private readonly ContextoReal contexto;
        public readonly Label RotuloAngulo = Ui.Rotulo("Unidade de â&ngulo (Ctrl+G alterna):");
        public readonly ComboBox Angulo = Ui.Escolha("Unidade de ângulo");
        public readonly CheckBox Fracao = new CheckBox { Text = "Mostrar o resultado em fração quando for exato", AutoSize = true, Margin = new Padding(3, 8, 3, 4) };

        public PainelCientifica(ContextoReal contexto)
        {
            this.contexto = contexto;
            // Fracao.Checked is read inside the lambda, so toggling the checkbox affects the next
            // calculation without rebuilding the area.
            Area = new AreaExpressao(t => Calculadora.CalcularReal(t, contexto, Fracao.Checked));
            Area.MontarEm(colunaEsquerda);
            // The item order must match the numeric values of UnidadeAngulo, because the selected
            // index is cast to the enum and back in both directions.
            Angulo.Items.AddRange(new object[] { "Graus", "Radianos", "Grados" });
            // Set before the handler below is attached, so this initial selection does not write
            // back into the context.
            Angulo.SelectedIndex = (int)contexto.Angulo;
            // The -1 guard skips a cleared selection. DefinirAngulo and AlternarAngulo change the
            // index, and this handler is what carries their choice into the context.
            Angulo.SelectedIndexChanged += delegate { if (Angulo.SelectedIndex >= 0) contexto.Angulo = (UnidadeAngulo)Angulo.SelectedIndex; };
            Ui.Adicionar(colunaEsquerda, RotuloAngulo); Ui.Adicionar(colunaEsquerda, Angulo); Ui.Adicionar(colunaEsquerda, Fracao);

            // Starts from the shared numeric keys and appends the scientific ones; function keys
            // insert the name with an open parenthesis so the argument is typed next.
            var botoes = TeclasNumericas(Area);
            botoes.AddRange(new[] {
                new Tecla("sen", "sen(", "seno"), new Tecla("cos", "cos(", "cosseno"), new Tecla("tg", "tg(", "tangente"),
                new Tecla("log", "log(", "logaritmo decimal"), new Tecla("ln", "ln(", "logaritmo natural"), new Tecla("asen", "asen(", "arco seno"),
                new Tecla("acos", "acos(", "arco cosseno"), new Tecla("atg", "atg(", "arco tangente"), new Tecla("10ˣ", "10^", "10 elevado a"),
                new Tecla("eˣ", "exp(", "e elevado a"), new Tecla("x²", "^2", "ao quadrado"), new Tecla("xʸ", "^", "elevado a"),
                new Tecla("√", "raiz(", "raiz quadrada"), new Tecla("∛", "raizc(", "raiz cúbica"), new Tecla("n!", "!", "fatorial"),
                new Tecla("π", "pi", "pi"), new Tecla("e", "e", "número de Euler"), new Tecla("|x|", "abs(", "valor absoluto"),
                new Tecla("1/x", "inv(", "inverso"), new Tecla("EE", "E", "vezes 10 elevado a"), new Tecla("mod", " mod ", "resto da divisão"),
                new Tecla(";", ";", "ponto e vírgula"), new Tecla("ans", "ans", "último resultado"), new Tecla("mem", "mem", "memória"), new Tecla("°", "°", "graus")
            });
            Ui.Adicionar(colunaEsquerda, TecladoVirtual.Montar("Teclado virtual", botoes, 5, Area, teclas));

            Ferramentas = new PainelFerramentas("Ferramentas do modo científico", Catalogo.Cientifica());
            Ferramentas.MontarEm(colunaDireita);
            LigarSugestoes(Sugestoes.Cientifica);
            DicasDaArea("Exemplos: sen(30), log(1000), ln(e), 5!, comb(10; 3), media(4; 8; 15), 2,5E3, x = 7 para guardar numa variável.");
            Voz.Dica(Angulo, "Unidade usada por seno, cosseno, tangente e pelas funções inversas. Setas escolhem. Ctrl+G alterna de qualquer lugar.");
            Voz.Dica(Fracao, "Marcado, mostra resultados exatos como fração. Desmarcado, mostra o decimal e a fração nos detalhes.");
        }

        /// <summary>
        /// Values outside the three items leave the selection, and therefore the context,
        /// unchanged.
        /// </summary>
        public void DefinirAngulo(UnidadeAngulo u) { int i = (int)u; if (i >= 0 && i < Angulo.Items.Count) Angulo.SelectedIndex = i; }
        public void AlternarAngulo()
        {
            // Cycles through the three units, e.g. index 2 wraps to 0; a cleared selection of -1
            // becomes 0. The change handler runs synchronously, so the announcement below already
            // reads the new unit.
            Angulo.SelectedIndex = (Angulo.SelectedIndex + 1) % 3;
            Voz.Anunciar("Ângulos em " + ContextoReal.NomeAngulo(contexto.Angulo) + ".");
        }
    }

    internal sealed class PainelProgramador : PainelModo
    {
        public override string Titulo { get { return "Programador"; } }
        public override string Apresentacao { get { return "Modo programador: base " + AvaliadorInteiro.NomeCurtoBase(contexto.Base) + ", " + contexto.Bits + " bits " + (contexto.ComSinal ? "com sinal" : "sem sinal") + ". Sub-redes nas ferramentas."; } }
        /// <summary>
        /// The network topic is reported only while the tool panel has focus and its current
        /// category name contains "IP", compared ordinally and case-sensitively.
        /// </summary>
        public override int Topico { get { return Ferramentas.ContemFoco && Ferramentas.CategoriaAtual.IndexOf("IP", StringComparison.Ordinal) >= 0 ? Topicos.Redes : Topicos.Programador; } }

        private readonly ContextoInteiro contexto;
        /// <summary>
        /// Last integer result, null until the first calculation that yields an integer; it feeds
        /// the four base fields and is re-fitted when the word size or sign changes.
        /// </summary>
        private BigInteger? ultimo;
        public readonly Label RotuloBase = Ui.Rotulo("&Base de entrada:");
        public readonly ComboBox Base = Ui.Escolha("Base de entrada");
        public readonly Label RotuloBits = Ui.Rotulo("&Tamanho da palavra:");
        public readonly ComboBox Bits = Ui.Escolha("Tamanho da palavra");
        public readonly CheckBox ComSinal = new CheckBox { Text = "Com sinal (complemento de dois)", AutoSize = true, Checked = true, Margin = new Padding(3, 8, 3, 4) };
        public readonly TextBox CampoDecimal = Ui.Campo("Decimal");
        public readonly TextBox CampoHex = Ui.Campo("Hexadecimal");
        public readonly TextBox CampoOctal = Ui.Campo("Octal");
        public readonly TextBox CampoBinario = Ui.Campo("Binário");

        public PainelProgramador(ContextoInteiro contexto)
        {
            this.contexto = contexto;
            Area = new AreaExpressao(t => Calculadora.CalcularInteiro(t, contexto));
            // Results without an integer leave the cache and the base fields as they were.
            Area.Calculado += delegate(ResultadoCalculo r) { if (r.TemInteiro) { ultimo = r.Inteiro; MostrarValor(); } };
            Area.MontarEm(colunaEsquerda);

            Base.Items.AddRange(new object[] { "Binário (2)", "Octal (8)", "Decimal (10)", "Hexadecimal (16)" });
            Bits.Items.AddRange(new object[] { "8 bits (byte)", "16 bits (word)", "32 bits (dword)", "64 bits (qword)", "128 bits" });
            // Falls back to index 2 (decimal) when the context base is not 2, 8, 10 or 16. Because
            // the handlers are attached only afterwards, these initial assignments neither write
            // to the context nor redraw.
            Base.SelectedIndex = System.Array.IndexOf(BasesValores, contexto.Base) < 0 ? 2 : System.Array.IndexOf(BasesValores, contexto.Base);
            // Falls back to index 3, the 64-bit entry, when the context width is not one of the
            // listed sizes.
            Bits.SelectedIndex = System.Array.IndexOf(BitsValores, contexto.Bits) < 0 ? 3 : System.Array.IndexOf(BitsValores, contexto.Bits);
            ComSinal.Checked = contexto.ComSinal;
            // Changing the base only redraws; the cached value itself is untouched.
            Base.SelectedIndexChanged += delegate { if (Base.SelectedIndex >= 0) { contexto.Base = BasesValores[Base.SelectedIndex]; MostrarValor(); } };
            // Word size and sign changes go through Reajustar because the cached value may no
            // longer fit.
            Bits.SelectedIndexChanged += delegate { if (Bits.SelectedIndex >= 0) { contexto.Bits = BitsValores[Bits.SelectedIndex]; Reajustar(); } };
            ComSinal.CheckedChanged += delegate { contexto.ComSinal = ComSinal.Checked; Reajustar(); };
            Ui.Adicionar(colunaEsquerda, RotuloBase); Ui.Adicionar(colunaEsquerda, Base);
            Ui.Adicionar(colunaEsquerda, RotuloBits); Ui.Adicionar(colunaEsquerda, Bits);
            Ui.Adicionar(colunaEsquerda, ComSinal);

            foreach (TextBox c in new[] { CampoDecimal, CampoHex, CampoOctal, CampoBinario })
            {
                // Read-only text boxes are given the window background so they keep the look of
                // normal fields.
                c.ReadOnly = true; c.BackColor = SystemColors.Window;
                Ui.Adicionar(colunaEsquerda, Ui.Rotulo(c.AccessibleName + ":"));
                Ui.Adicionar(colunaEsquerda, c);
                Voz.Dica(c, "Último resultado em " + c.AccessibleName.ToLowerInvariant() + ". Somente leitura; Ctrl+A e Ctrl+C copiam.");
            }

            // Operators are padded with spaces so they stay separate tokens from adjacent digits
            // and hex letters A to F.
            var botoes = new System.Collections.Generic.List<Tecla>
            {
                new Tecla("A", "A", "A"), new Tecla("B", "B", "B"), new Tecla("C", "C", "C"), new Tecla("D", "D", "D"), new Tecla("E", "E", "E"), new Tecla("F", "F", "F"),
                new Tecla("7", "7", "7"), new Tecla("8", "8", "8"), new Tecla("9", "9", "9"), new Tecla("AND", " and ", "e lógico, and"), new Tecla("OR", " or ", "ou lógico, or"), new Tecla("XOR", " xor ", "ou exclusivo, xor"),
                new Tecla("4", "4", "4"), new Tecla("5", "5", "5"), new Tecla("6", "6", "6"), new Tecla("NOT", "not ", "negação, not"), new Tecla("<<", " << ", "deslocar à esquerda"), new Tecla(">>", " >> ", "deslocar à direita"),
                new Tecla("1", "1", "1"), new Tecla("2", "2", "2"), new Tecla("3", "3", "3"), new Tecla("÷", "/", "divisão inteira"), new Tecla("×", "*", "vezes"), new Tecla("mod", " mod ", "resto"),
                new Tecla("0", "0", "0"), new Tecla("(", "(", "abre parêntese"), new Tecla(")", ")", "fecha parêntese"), new Tecla("−", "-", "menos"), new Tecla("+", "+", "mais"),
                new Tecla("=", "Igual, calcular", () => Area.Calcular()), new Tecla("Limpar", "Apagar tudo", delegate { Area.Entrada.Clear(); Voz.Anunciar("Expressão apagada."); }), new Tecla("⌫", "Apagar o último caractere", () => Area.Apagar())
            };
            Ui.Adicionar(colunaEsquerda, TecladoVirtual.Montar("Teclado virtual", botoes, 6, Area, teclas));

            Ferramentas = new PainelFerramentas("Ferramentas do programador e de redes", Catalogo.Programador());
            Ferramentas.MontarEm(colunaDireita);
            // Text recognised by Sugestoes.Programador, such as an address with a prefix length,
            // is sent to the tool panel instead of the integer evaluator. It returns true when it
            // handled the text and false otherwise.
            Area.Interceptar = texto =>
            {
                var s = Sugestoes.Programador(texto);
                if (s == null) return false;
                // On success the result area gets a header in front of the tool output; on failure
                // it shows only the tool output. The history entry is labelled to match.
                var calculou = Ferramentas.Preencher(s, true);
                Area.Resultado.Text = calculou ? "Endereço calculado na ferramenta " + s.Ferramenta + ". Alt+S vai para os resultados completos.\r\n" + Ferramentas.Resultados.Text : Ferramentas.Resultados.Text;
                Area.AdicionarAoHistorico(texto, calculou ? "sub-rede calculada" : "erro");
                return true;
            };
            DicasDaArea("Exemplos: 0xFF + 0b1010, 255 and 15, 1 << 8, not 0, rol(1; 3). Os números sem prefixo usam a base de entrada. Um endereço como 192.168.0.10/24 calcula a sub-rede.");
            Voz.Dica(Base, "Base em que você digita os números. 0x, 0b e 0o no início do número escolhem outra base só para ele. Atalhos: Ctrl+Shift+H, D, O e B.");
            Voz.Dica(Bits, "Quantidade de bits dos números. Valores que não cabem são ajustados, como num processador.");
            Voz.Dica(ComSinal, "Marcado, os números usam complemento de dois e podem ser negativos. Desmarcado, são sempre positivos.");
        }

        public override System.Collections.Generic.List<Control> Regioes()
        {
            var lista = base.Regioes();
            // Inserts the decimal field at index 2 of the inherited region list, shifting later
            // entries down one place.
            lista.Insert(2, CampoDecimal);
            return lista;
        }

        private void Reajustar()
        {
            // The fitted value replaces the cache, so a later width change starts from it rather
            // than from the original result. The Ajustado flag is cleared before fitting.
            if (ultimo != null) { contexto.Ajustado = false; ultimo = contexto.Ajustar(ultimo.Value); }
            MostrarValor();
        }

        private void MostrarValor()
        {
            // Nothing is shown before the first integer result.
            if (ultimo == null) return;
            BigInteger v = ultimo.Value;
            CampoDecimal.Text = AvaliadorInteiro.Dec(v);
            CampoHex.Text = AvaliadorInteiro.Hex(v, contexto);
            CampoOctal.Text = AvaliadorInteiro.Oct(v, contexto);
            CampoBinario.Text = AvaliadorInteiro.Bin(v, contexto);
            // The result area is rewritten too, so it shows the value under the current settings,
            // not as first calculated.
            Area.Resultado.Text = AvaliadorInteiro.Formatar(v, contexto).TextoCompleto();
        }

        /// <summary>
        /// Setting the index runs the Base handler first, which updates the context. A base missing
        /// from BasesValores leaves the selection alone, yet the cached value is still spoken in
        /// base b.
        /// </summary>
        public void EscolherBase(int b) { int i = System.Array.IndexOf(BasesValores, b); if (i >= 0) Base.SelectedIndex = i; Voz.Anunciar("Base de entrada " + AvaliadorInteiro.NomeCurtoBase(b) + "." + (ultimo == null ? "" : " Último resultado: " + AvaliadorInteiro.FalaBase(AvaliadorInteiro.NaBase(ultimo.Value, b, contexto), b) + ".")); }
        /// <summary>
        /// Base and width are applied only when listed, while the sign is always applied. Each
        /// control raises its handler only if its value actually changes, so the cache may be
        /// re-fitted once for width and again for sign.
        /// </summary>
        public void Definir(int baseEntrada, int bits, bool comSinal) { int i = System.Array.IndexOf(BasesValores, baseEntrada); if (i >= 0) Base.SelectedIndex = i; int j = System.Array.IndexOf(BitsValores, bits); if (j >= 0) Bits.SelectedIndex = j; ComSinal.Checked = comSinal; }
        public BigInteger? UltimoValor { get { return ultimo; } }
        /// <summary>
        /// Fits v to the current width and sign, then writes it in the current base with any spaces
        /// removed.
        /// </summary>
        public string NaBaseAtual(BigInteger v) { return AvaliadorInteiro.NaBase(contexto.Ajustar(v), contexto.Base, contexto).Replace(" ", ""); }

        /// <summary>
        /// Each array's order must match the items of its combo, since the same index is used in
        /// both.
        /// </summary>
        private static readonly int[] BasesValores = { 2, 8, 10, 16 };
        private static readonly int[] BitsValores = { 8, 16, 32, 64, 128 };
    }

    internal sealed class PainelGeometria : PainelModo
    {
        public override string Titulo { get { return "Geometria"; } }
        public override string Apresentacao { get { return "Geometria: figuras planas, triângulos, círculo, sólidos e geometria analítica."; } }
        public override int Topico { get { return Topicos.Geometria; } }

        public readonly Label RotuloReferencia = Ui.Rotulo("Fórmulas de todas as figuras (consulta):");
        public readonly TextBox Referencia = Ui.CaixaLeitura("Fórmulas de todas as figuras", 24);

        public PainelGeometria()
        {
            // A single list feeds both the tool panel and the reference text, so the two always
            // list the same figures.
            var lista = Catalogo.Geometria();
            Ferramentas = new PainelFerramentas("Geometria", lista);
            // Here the tools take the left column, leaving the right column for the reference.
            Ferramentas.MontarEm(colunaEsquerda);
            var sb = new System.Text.StringBuilder();
            string cat = null;
            foreach (var f in lista)
            {
                // A heading is written each time the category differs from the previous item's.
                // For example, categories X, X, Y give heading X, two lines, a blank line, heading
                // Y and one line. A category that reappears later, non-adjacent, gets its heading
                // again.
                if (f.Categoria != cat) { cat = f.Categoria; if (sb.Length > 0) sb.Append("\r\n"); sb.Append(cat.ToUpperInvariant()).Append("\r\n"); }
                sb.Append(f.Nome).Append(": ").Append(f.Descricao).Append("\r\n");
            }
            Referencia.Text = sb.ToString();
            Ui.Adicionar(colunaDireita, RotuloReferencia); Ui.Adicionar(colunaDireita, Referencia);
            Voz.Dica(Referencia, "Lista de todas as figuras com suas fórmulas, para consulta. Use as setas para ler linha a linha.");
        }

        public override System.Collections.Generic.List<Control> Regioes()
        {
            var lista = base.Regioes();
            // The reference goes at the end of the region list.
            lista.Add(Referencia);
            return lista;
        }
    }
}
