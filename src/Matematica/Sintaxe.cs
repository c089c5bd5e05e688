/*
 * Parses a calculator expression into a tree, then turns an evaluated value into screen text and
 * spoken text. Parsing is recursive descent: each method handles one precedence level and calls
 * the next stronger one, and every level shares the cursor p into the token list produced by
 * Lexico. Analisar and AnalisarInteiro run the top level and then reject any token left
 * unconsumed, with a 1-based position in the message and the 0-based index in ErroCalculo.Posicao.
 * Formatacao.Formatar fills a ResultadoCalculo with a main line and Linha details (fraction, mixed
 * number, exact or periodic decimal), each paired with a reading built by Falavel. Its static
 * Algarismos and SeparadorMilhar settings affect every formatting call.
 */
using System;
using System.Collections.Generic;

namespace CalculadoraAcessivel.Matematica
{
    /// <summary>
    /// Analisador sintático: monta a árvore da expressão com operadores binários, unários,
    /// posfixos (fatorial, porcentagem, graus) e chamadas de função.
    /// </summary>
    public sealed class Sintaxe
    {
        /// <summary>
        /// Atual reads tokens[p] with no bounds check. Consumir never moves past a Fim token, so p
        /// stays in range as long as the list ends with Fim.
        /// </summary>
        readonly List<Token> tokens;
        int p;
        readonly bool inteiro;
        readonly Func<string, bool> nomeConhecido;
        /// <summary>
        /// -1 keeps hex-letter names from being read as numbers. Only AnalisarInteiro assigns it,
        /// copying its base argument, and BaseHexAtiva accepts only 16.
        /// </summary>
        int baseHex = -1;

        Sintaxe(List<Token> lista, bool modoInteiro, Func<string, bool> conhecido)
        {
            tokens = lista;
            inteiro = modoInteiro;
            nomeConhecido = conhecido;
        }

        /// <summary>Analisa a expressão inteira; lança ErroCalculo se ela estiver incompleta.</summary>
        /// <param name="baseEntrada">2 (dígitos 0-1), 8 ou 16 (padrão); só vale em modo inteiro.</param>
        public static No Analisar(string texto, bool modoInteiro, int baseEntrada, Func<string, bool> nomeConhecido)
        {
            // Whitespace-only text is rejected before lexing, with the same message as text that
            // lexes to nothing.
            if (string.IsNullOrWhiteSpace(texto)) throw new ErroCalculo("A expressão está vazia.");
            var analisador = new Sintaxe(Lexico.Ler(texto, modoInteiro, baseEntrada), modoInteiro, nomeConhecido);
            // Text whose first token is already Fim produced nothing to parse.
            if (analisador.Atual.Tipo == TipoToken.Fim)
                throw new ErroCalculo("A expressão está vazia.");
            No raiz = analisador.Expressao();
            // Whatever Expressao left unread is a token that no level could attach. For "2 3" the
            // 3 is left over, because a number straight after a number never starts an implicit
            // product. The message then reads "Falta um operador antes de '3', na posição 3.".
            Token sobra = analisador.Atual;
            if (sobra.Tipo != TipoToken.Fim)
            {
                if (sobra.Tipo == TipoToken.Fecha)
                    throw new ErroCalculo("Há um parêntese fechado na posição " + (sobra.Posicao + 1) + " sem o parêntese aberto correspondente.", sobra.Posicao);
                if (sobra.Tipo == TipoToken.Numero || sobra.Tipo == TipoToken.Nome)
                    throw new ErroCalculo("Falta um operador antes de '" + sobra.Texto + "', na posição " + (sobra.Posicao + 1) + ".", sobra.Posicao);
                if (sobra.Tipo == TipoToken.Separador)
                    throw new ErroCalculo("Ponto e vírgula fora de uma função, na posição " + (sobra.Posicao + 1) +
                        ". Ele separa argumentos, como em mmc(4; 6).", sobra.Posicao);
                throw new ErroCalculo("Símbolo inesperado: '" + sobra.Texto + "', na posição " + (sobra.Posicao + 1) + ".", sobra.Posicao);
            }
            return raiz;
        }

        Token Atual { get { return tokens[p]; } }
        /// <summary>
        /// Null at the first token. Callers check for null before reading its type.
        /// </summary>
        Token Anterior { get { return p > 0 ? tokens[p - 1] : null; } }

        bool EhOperador(string op) { return Atual.Tipo == TipoToken.Operador && Atual.Texto == op; }

        bool EhPalavra(params string[] palavras)
        {
            if (Atual.Tipo != TipoToken.Nome) return false;
            // Names are normalized before the compare, so the word lists in this class must be
            // written in normalized form.
            string v = Texto.Normalizar(Atual.Texto);
            foreach (string w in palavras) if (v == w) return true;
            return false;
        }

        Token Consumir()
        {
            Token t = tokens[p];
            // At the end, repeated calls keep returning Fim. This lets error paths read Atual and
            // Anterior safely.
            if (t.Tipo != TipoToken.Fim) p++;
            return t;
        }

        No Binario(string op, No esquerda, No direita, int posicao)
        {
            return new NoBinario { Operador = op, Esquerda = esquerda, Direita = direita, Posicao = posicao };
        }

        // precedência, do mais fraco ao mais forte:
        // ou/nor | xor/xnor | e/nand | deslocamento | soma/subtração | multiplicação/mod/div | unário | potência | posfixo | fator

        No Expressao() { return Ou(); }

        /// <summary>
        /// Each binary level loops instead of recursing, so the chains it builds associate to the
        /// left: "1 | 2 | 3" becomes ((1 | 2) | 3). The symbol "|" becomes "or", while the words
        /// keep their normalized text.
        /// </summary>
        No Ou()
        {
            No esq = OuExclusivo();
            while (EhOperador("|") || EhPalavra("or", "nor"))
            {
                Token t = Consumir();
                string op = t.Tipo == TipoToken.Operador ? "or" : Texto.Normalizar(t.Texto);
                esq = Binario(op, esq, OuExclusivo(), t.Posicao);
            }
            return esq;
        }

        /// <summary>
        /// This level has no symbol form; only the words xor and xnor reach it.
        /// </summary>
        No OuExclusivo()
        {
            No esq = E();
            while (EhPalavra("xor", "xnor"))
            {
                Token t = Consumir();
                esq = Binario(Texto.Normalizar(t.Texto), esq, E(), t.Posicao);
            }
            return esq;
        }

        /// <summary>
        /// "&amp;" becomes "and". Because this level sits above Ou, "1 | 2 &amp; 3" groups as 1 |
        /// (2 &amp; 3).
        /// </summary>
        No E()
        {
            No esq = Deslocamento();
            while (EhOperador("&") || EhPalavra("and", "nand"))
            {
                Token t = Consumir();
                string op = t.Tipo == TipoToken.Operador ? "and" : Texto.Normalizar(t.Texto);
                esq = Binario(op, esq, Deslocamento(), t.Posicao);
            }
            return esq;
        }

        No Deslocamento()
        {
            No esq = Aditiva();
            while (EhOperador("<<") || EhOperador(">>") || EhPalavra("shl", "shr"))
            {
                Token t = Consumir();
                // "<<" and "shl" both become "<<". Every other token that entered the loop (">>"
                // or "shr") becomes ">>".
                string op = (t.Texto == "<<" || Texto.Normalizar(t.Texto) == "shl") ? "<<" : ">>";
                esq = Binario(op, esq, Aditiva(), t.Posicao);
            }
            return esq;
        }

        /// <summary>
        /// Operators keep their own text. "5-2-1" builds ((5-2)-1), which is 2.
        /// </summary>
        No Aditiva()
        {
            No esq = Multiplicativa();
            while (EhOperador("+") || EhOperador("-"))
            {
                Token t = Consumir();
                esq = Binario(t.Texto, esq, Multiplicativa(), t.Posicao);
            }
            return esq;
        }

        // Palavras que são operadores e não podem virar multiplicação implícita: 2 mod 3 2 and 5.
        static readonly HashSet<string> PalavrasOperador = new HashSet<string>
        {
            "mod", "div", "and", "or", "xor", "not", "nand", "nor", "xnor", "shl", "shr"
        };

        // "6x2(3+4)" é como o aluno escreve na matemática de papel. Nunca no modo inteiro:
        // lá o computador e os programadores querem que "2(3)" seja erro, não seis.
        bool ComecaFatorImplicito()
        {
            // Integer mode never joins factors without an operator, so "2(3)" leaves "(" unread
            // and fails in Analisar.
            if (inteiro) return false;
            Token t = Atual;
            Token ant = Anterior;
            // "2(3+4)" becomes 2 * (3+4).
            if (t.Tipo == TipoToken.Abre) return true;
            if (t.Tipo == TipoToken.Operador && t.Texto == "√") return true; // 2√8
            // "2x" or "2 pi" multiplies, but an operator word such as mod keeps its binary
            // meaning.
            if (t.Tipo == TipoToken.Nome) return !PalavrasOperador.Contains(Texto.Normalizar(t.Texto));
            // número depois de parêntese fechado ou de nome
            if (t.Tipo == TipoToken.Numero && ant != null &&
                (ant.Tipo == TipoToken.Fecha || ant.Tipo == TipoToken.Nome))
                return true;
            // A number after another number or after an operator is not a new factor.
            return false;
        }

        No Multiplicativa()
        {
            No esq = Unaria();
            while (true)
            {
                // '%' means modulo only in integer mode. Outside it, '%' is left for Posfixo as
                // percent.
                if (EhOperador("*") || EhOperador("/") ||
                    (inteiro && EhOperador("%")) || EhPalavra("mod", "div"))
                {
                    Token t = Consumir();
                    // Words keep their normalized text, '%' becomes "mod", and "*" and "/" stay as
                    // written.
                    string op = t.Tipo == TipoToken.Nome ? Texto.Normalizar(t.Texto) :
                                (t.Texto == "%" ? "mod" : t.Texto);
                    esq = Binario(op, esq, Unaria(), t.Posicao);
                }
                else if (ComecaFatorImplicito())
                {
                    // No operator token exists here, so the node takes the position of the token
                    // that starts the right factor.
                    int pos = Atual.Posicao;
                    // The right factor is parsed by Unaria, so a power binds first: "2(3)^2" is 2
                    // * 9, which is 18.
                    esq = Binario("*", esq, Unaria(), pos);
                }
                else break;
            }
            return esq;
        }

        No Unaria()
        {
            // "not" is turned into the same "~" node as the symbol.
            if (EhOperador("-") || EhOperador("+") || EhOperador("~") || EhPalavra("not"))
            {
                Token t = Consumir();
                string op = t.Tipo == TipoToken.Nome ? "~" : t.Texto;
                // The operand is parsed by Unaria, which goes down to Potencia. So "--3" is -(-3),
                // and "-3^2" applies the minus to 9.
                No operando = Unaria();            // -3^2 = -(3^2), como manda a matemática
                // Unary plus adds no node and returns its operand unchanged.
                if (op == "+") return operando;
                return new NoUnario { Operador = op, Operando = operando, Posicao = t.Posicao };
            }
            return Potencia();
        }

        No Potencia()
        {
            No esq;
            // The root's operand comes from Posfixo, so the root binds tighter than '^': "√16^2"
            // is (√16)^2, and "√4!" is √(4!).
            if (EhOperador("√"))                   // raiz: √16, √2·√8, 2√8, √-27
            {
                Token t = Consumir();
                if (Atual.Tipo == TipoToken.Fim)
                    throw new ErroCalculo("Falta o número depois do símbolo de raiz.", t.Posicao);
                // A following minus goes through Unaria, so "√-27" takes -27 as the operand
                // instead of failing on '-'.
                No operando = EhOperador("-") ? Unaria() : Posfixo();
                esq = new NoUnario { Operador = "√", Operando = operando, Posicao = t.Posicao };
            }
            else esq = Posfixo();
            if (EhOperador("^"))
            {
                Token t = Consumir();
                // Checking for Fim here gives a message that points at the '^' itself, not the
                // generic end-of-text message from Primario.
                if (Atual.Tipo == TipoToken.Fim)
                    throw new ErroCalculo("Falta o expoente depois do sinal de potência, na posição " + (t.Posicao + 1) + ".", t.Posicao);
                // The exponent is parsed by Unaria, which can reach Potencia again. So "2^3^2" is
                // 2^(3^2), which is 512, and "2^-1" is accepted.
                return Binario("^", esq, Unaria(), t.Posicao);  // ^ é assim (direita-para-esquerda)
            }
            return esq;
        }

        No Posfixo()
        {
            No no = Primario();
            // Postfix operators stack from left to right: "3!%" is percent of (3!). Percent and
            // degrees exist only outside integer mode.
            while (EhOperador("!") || (!inteiro && EhOperador("%")) || (!inteiro && EhOperador("°")))
            {
                Token t = Consumir();
                no = new NoPosfixo { Operador = t.Texto, Operando = no, Posicao = t.Posicao };
            }
            return no;
        }

        No Primario()
        {
            Token t = Atual;
            switch (t.Tipo)
            {
                case TipoToken.Numero:
                    Consumir();
                    // The node keeps the whole token, so the number's digits, base and parts are
                    // converted later, not here.
                    return new NoNumero { Token = t, Posicao = t.Posicao };

                case TipoToken.Nome:
                    {
                        Consumir();
                        string nome = Texto.Normalizar(t.Texto);
                        // Only a "(" right after the name makes a call. Otherwise the name is a
                        // constant, a variable, a hex number or an error.
                        if (Atual.Tipo == TipoToken.Abre)
                        {
                            // função: seno(...), mmc(...), max(...)
                            Consumir();
                            var chamada = new NoChamada { Nome = nome, Posicao = t.Posicao };
                            // "f()" gives a call with an empty argument list.
                            if (Atual.Tipo == TipoToken.Fecha)
                            {
                                Consumir();
                                return chamada;
                            }
                            while (true)
                            {
                                // Each argument is a full Expressao, so "max(1+2; 3)" has two
                                // arguments.
                                chamada.Argumentos.Add(Expressao());
                                if (Atual.Tipo == TipoToken.Separador) { Consumir(); continue; }
                                break;
                            }
                            // An unclosed call at the end of the text is accepted: "seno(30"
                            // parses as if it were closed.
                            if (Atual.Tipo == TipoToken.Fecha) Consumir();
                            else if (Atual.Tipo != TipoToken.Fim)
                                throw new ErroCalculo("Falta fechar o parêntese da função " + t.Texto +
                                    " ou separar os argumentos com ponto e vírgula.", Atual.Posicao);
                            return chamada;
                        }
                        // Calculadora de programador: número hexadecimal escrito em letras, como C1 ou B.
                        // Só no modo inteiro com base 16 ativa, e só se o nome não for de uma
                        // constante ou variável conhecida: o nome conhecido tem preferência.
                        if (inteiro && nomeConhecido != null && !nomeConhecido(nome) &&
                            SoDigitosHex(t.Texto) && BaseHexAtiva())
                            return new NoNumero
                            {
                                Token = new Token { Tipo = TipoToken.Numero, Texto = t.Texto,
                                                    Inteira = t.Texto, Base = 16, Posicao = t.Posicao },
                                Posicao = t.Posicao
                            };
                        // A binary operator word reaches here only when nothing stands on its
                        // left, as in "mod 3". With a left operand, the word is consumed earlier
                        // in Multiplicativa or in the levels above it.
                        if (PalavrasOperador.Contains(nome))
                            throw new ErroCalculo("A palavra '" + t.Texto + "' é um operador e precisa de números dos dois lados, como em 7 mod 3.", t.Posicao);
                        return new NoNome { Nome = nome, Posicao = t.Posicao };
                    }

                case TipoToken.Abre:
                    {
                        Consumir();
                        // "()" is rejected. A parenthesised group adds no node of its own and
                        // returns the inner tree, so grouping is kept only in the tree's shape.
                        if (Atual.Tipo == TipoToken.Fecha)
                            throw new ErroCalculo("Parênteses vazios na posição " + (t.Posicao + 1) + ".", t.Posicao);
                        No dentro = Expressao();
                        // As with calls, a missing ")" at the end of the text is accepted.
                        if (Atual.Tipo == TipoToken.Fecha) Consumir();
                        else if (Atual.Tipo != TipoToken.Fim)
                            throw new ErroCalculo("Falta fechar o parêntese aberto na posição " + (t.Posicao + 1) + ".", Atual.Posicao);
                        return dentro;
                    }

                case TipoToken.Fim:
                    {
                        Token ant = Anterior;
                        // "2+" ends right after an operator, so the message names '+'. Any other
                        // early end gets the generic message.
                        if (ant != null && ant.Tipo == TipoToken.Operador)
                            throw new ErroCalculo("A conta termina com o operador '" + ant.Texto + "': falta um número depois dele.", ant.Posicao);
                        throw new ErroCalculo("A expressão terminou antes do esperado: falta um número.", t.Posicao);
                    }

                case TipoToken.Fecha:
                    // Reached for "2*)" or "()" inside a call, where an operand was expected.
                    throw new ErroCalculo("Falta um número antes do parêntese fechado na posição " + (t.Posicao + 1) + ".", t.Posicao);

                case TipoToken.Separador:
                    throw new ErroCalculo("Falta um número antes do ponto e vírgula na posição " + (t.Posicao + 1) + ".", t.Posicao);

                default:
                    // An operator that cannot start an operand, as in "*3", gets a message saying
                    // it needs a number before it.
                    if (t.Texto == "*" || t.Texto == "/" || t.Texto == "^" || t.Texto == "%" || t.Texto == "!")
                        throw new ErroCalculo("O operador '" + t.Texto + "' na posição " + (t.Posicao + 1) + " precisa de um número antes dele.", t.Posicao);
                    throw new ErroCalculo("Símbolo inesperado: '" + t.Texto + "', na posição " + (t.Posicao + 1) + ".", t.Posicao);
            }
        }

        bool BaseHexAtiva() { return baseHex == 16; }

        /// <summary>O texto é só dígitos de hexadecimal (0-9 e A-F)? Sublinhado passa — separa de 4 em 4.</summary>
        public static bool SoDigitosHex(string s)
        {
            if (string.IsNullOrEmpty(s)) return false;
            for (int i = 0; i < s.Length; i++)
            {
                char c = s[i];
                // Any character whose digit value from Numeros.ValorDigito is 16 or more rejects
                // the whole name, except the '_' separator.
                if (Numeros.ValorDigito(c) >= 16 && c != '_') return false;
            }
            return true;
        }

        /// <summary>Modo inteiro com base explícita: aceita A..F em qualquer parte da conta.</summary>
        public static No AnalisarInteiro(string texto, int baseEntrada, Func<string, bool> nomeConhecido)
        {
            if (string.IsNullOrWhiteSpace(texto)) throw new ErroCalculo("A expressão está vazia.");
            // Always integer mode. Unlike Analisar, it sets baseHex so that names like "FF" can
            // become numbers when the base is 16.
            var analisador = new Sintaxe(Lexico.Ler(texto, true, baseEntrada), true, nomeConhecido) { baseHex = baseEntrada };
            if (analisador.Atual.Tipo == TipoToken.Fim)
                throw new ErroCalculo("A expressão está vazia.");
            No raiz = analisador.Expressao();
            Token sobra = analisador.Atual;
            // Leftover tokens get only two messages: one for an unmatched ")" and one for a
            // missing operator.
            if (sobra.Tipo != TipoToken.Fim)
            {
                if (sobra.Tipo == TipoToken.Fecha)
                    throw new ErroCalculo("Há um parêntese fechado na posição " + (sobra.Posicao + 1) + " sem o parêntese aberto correspondente.", sobra.Posicao);
                throw new ErroCalculo("Falta um operador antes de '" + sobra.Texto + "', na posição " + (sobra.Posicao + 1) + ".", sobra.Posicao);
            }
            return raiz;
        }
    }

    /// <summary>Uma linha do resultado: o texto da tela e como ele é falado.</summary>
    public sealed class Linha
    {
        public string Texto { get; private set; }
        public string Fala { get; private set; }

        public Linha(string texto, string fala)
        {
            Texto = texto;
            // When no reading is given, it is derived from the screen text.
            Fala = fala ?? Formatacao.Falavel(texto);
        }

        public Linha(string texto) : this(texto, null) { }
    }

    /// <summary>
    /// A conta já organizada para mostrar: o essencial (Principal) e o detalhamento
    /// (fração, número misto, decimal exato), além do mesmo tudo versado para a fala.
    /// Nada aqui calcula: recebe o valor pronto do Avaliador.
    /// </summary>
    public sealed class ResultadoCalculo
    {
        public Valor Valor;
        public bool TemInteiro;
        public System.Numerics.BigInteger Inteiro;
        /// <summary>O resultado principal em texto de tela (vai na caixa grande).</summary>
        public string Principal = "";
        /// <summary>Versão para leitura em voz.</summary>
        public string FalaPrincipal = "";
        /// <summary>Linhas extras de tela: fração, número misto, decimal exato.</summary>
        public readonly List<Linha> Detalhes = new List<Linha>();
        /// <summary>Quantas das primeiras linhas de Detalhes vão para a fala junto com o resultado.</summary>
        public int DetalhesFalados = 2;

        /// <summary>Principal + detalhes, tudo em um texto só (para a caixa de resultado e para copiar).</summary>
        public string TextoCompleto()
        {
            // Principal comes first, then each detail on its own CRLF-separated line, in the order
            // they were added.
            var s = new System.Text.StringBuilder(Principal);
            foreach (var d in Detalhes) s.Append("\r\n").Append(d.Texto);
            return s.ToString();
        }

        /// <summary>O que o leitor de tela fala: o resultado e até DetalhesFalados detalhes principais.</summary>
        public string FalaCompleta(bool comDetalhes)
        {
            var s = new System.Text.StringBuilder(FalaPrincipal);
            if (comDetalhes)
                for (int i = 0; i < Detalhes.Count && i < DetalhesFalados; i++)
                {
                    // Trailing periods are trimmed before joining with ". ", so the spoken text
                    // never has a doubled period. Details with empty speech are skipped.
                    string d = Detalhes[i].Fala.TrimEnd('.');
                    if (d.Length > 0) s.Append(". ").Append(d);
                }
            return s.ToString();
        }
    }

    /// <summary>Como o número aparece na tela: separador de milhar, algarismos, exato ou aproximado.</summary>
    public static class Formatacao
    {
        /// <summary>Algarismos significativos mostrados (até 15); padrão 12.</summary>
        public static int Algarismos = 12;
        /// <summary>Separador de milhar a cada 3 dígitos (o padrão brasileiro).</summary>
        public static bool SeparadorMilhar = false;
        /// <summary>Acima disso, o inteiro aparece de forma aproximada na tela.</summary>
        public const int LimiteAlgarismosInteiro = 40;

        /// <summary>Inteiro exato, com separador de milhar se a opção estiver ligada.</summary>
        public static string Inteiro(System.Numerics.BigInteger n)
        {
            // Digits are grouped without the sign and the "-" is added after, so a separator never
            // lands next to the sign.
            string digitos = System.Numerics.BigInteger.Abs(n).ToString(System.Globalization.CultureInfo.InvariantCulture);
            if (SeparadorMilhar) digitos = Agrupar(digitos);
            return (n.Sign < 0 ? "-" : "") + digitos;
        }

        static string Agrupar(string digitos)
        {
            // The first group holds the leftover digits: "1234567" has 7 % 3 = 1 digit in front,
            // which gives "1.234.567". The separator is '.', because ',' marks the decimal part in
            // this output.
            if (digitos.Length <= 3) return digitos;
            var s = new System.Text.StringBuilder();
            int inicio = digitos.Length % 3;
            if (inicio == 0) inicio = 3;
            s.Append(digitos, 0, inicio);
            for (int i = inicio; i < digitos.Length; i += 3)
                s.Append('.').Append(digitos, i, 3);
            return s.ToString();
        }

        /// <summary>
        /// Conta decimal: mostra o valor arredondado com Formatacao.Algarismos algarismos
        /// significativos (no máximo 15); muito grande ou muito pequeno vira notação científica.
        /// </summary>
        public static string Real(double v)
        {
            if (double.IsNaN(v)) return "indefinido";
            // NaN and infinities become words, which Falavel passes through unchanged.
            if (double.IsInfinity(v)) return v > 0 ? "infinito" : "menos infinito";
            if (v == 0) return "0";

            // This is the exponent of the leading digit: 12345.678 has log10 of about 4.09, so 4.
            int expBase10 = (int)Math.Floor(Math.Log10(Math.Abs(v)));
            // Values of 1e15 or more, and values under 1e-9, go to scientific notation. This keeps
            // the decimal conversion and the place count below within range.
            if (expBase10 >= 15 || expBase10 < -9) return Cientifica(v);

            // This is the decimal places left after the integer digits use up the significant
            // ones. With 12 digits and exponent 4, that is 12 - 1 - 4 = 7 places. Values of 1e12
            // or more get 0 places.
            int casas = Math.Max(1, Math.Min(15, Algarismos)) - 1 - expBase10;
            if (casas < 0) casas = 0;
            if (casas > 24) casas = 24;

            // Rounding in decimal keeps binary noise out of the printed digits. AwayFromZero sends
            // halves up in size. The "0.###" format drops trailing zeros.
            decimal arredondado = Math.Round((decimal)v, casas, MidpointRounding.AwayFromZero);
            string texto = arredondado.ToString("0." + new string('#', Math.Max(1, casas)), System.Globalization.CultureInfo.InvariantCulture);

            string inteira = texto, frac = "";
            int virgula = texto.IndexOf('.');
            // The invariant format uses '.' for decimals. The parts are split so the integer part
            // can be grouped and ',' can be used as the decimal mark.
            if (virgula >= 0) { inteira = texto.Substring(0, virgula); frac = texto.Substring(virgula + 1); }
            bool negativo = inteira.StartsWith("-", StringComparison.Ordinal);
            if (negativo) inteira = inteira.Substring(1);
            if (SeparadorMilhar) inteira = Agrupar(inteira);

            string resultado = (negativo ? "-" : "") + inteira + (frac.Length > 0 ? "," + frac : "");
            // A negative value that rounds to zero is shown as "0".
            return resultado == "-0" ? "0" : resultado;
        }

        /// <summary>3,14159E+5: a forma do visor de calculadora para números muito grandes ou pequenos.</summary>
        public static string Cientifica(double v)
        {
            if (double.IsNaN(v) || double.IsInfinity(v)) return Real(v);
            if (v == 0) return "0";
            int exp = (int)Math.Floor(Math.Log10(Math.Abs(v)));
            // Below 1e-308, Math.Pow(10, exp) underflows to zero, so the value is scaled up by
            // 1e308 first. For 5e-320, exp is -320: 5e-320 × 1e308 = 5e-12, and dividing by 1e-12
            // gives a mantissa of 5.
            double mant = exp < -308 ? v * 1e308 / Math.Pow(10, exp + 308) : v / Math.Pow(10, exp);
            int n = Math.Max(1, Math.Min(15, Algarismos));
            decimal m;
            try
            {
                m = Math.Round((decimal)mant, n - 1, MidpointRounding.AwayFromZero);
            }
            catch (OverflowException)
            {
                // If the mantissa does not fit in decimal, it falls back to 0.
                m = 0m;
            }
            // Rounding can carry the mantissa to 10. For 9.99999999999999e20 with 12 digits, 10
            // becomes 1 and the exponent becomes 21, giving "1E+21".
            if (Math.Abs(m) >= 10) { m /= 10; exp++; }
            // The output has a comma decimal mark and an always-signed exponent: "3,14159E+5".
            return m.ToString("0." + new string('#', Math.Max(1, n - 1)), System.Globalization.CultureInfo.InvariantCulture).Replace('.', ',')
                   + "E" + (exp >= 0 ? "+" : "-") + Math.Abs(exp).ToString(System.Globalization.CultureInfo.InvariantCulture);
        }

        /// <summary>O valor do avaliador como número (se for exato: inteiro exato quando cabe na tela).</summary>
        public static string Numero(Valor v)
        {
            if (v.EhExato)
            {
                // An exact integer of up to 40 digits is written out exactly. Longer integers and
                // non-integer fractions go through v.D.
                if (v.Exato.EhInteiro && Numeros.Algarismos(v.Exato.Num) <= LimiteAlgarismosInteiro)
                    return Inteiro(v.Exato.Num);
                return Real(v.D);
            }
            return Real(v.Real);
        }

        /// <summary>Conta na tela → fala: símbolos trocados por palavras.</summary>
        public static string Falavel(string texto)
        {
            if (string.IsNullOrEmpty(texto)) return "";
            var s = new System.Text.StringBuilder();
            for (int i = 0; i < texto.Length; i++)
            {
                char c = texto[i];
                // A space stands in for a missing neighbour at either end of the text, so edges
                // act like whitespace in the rules below.
                char ant = i > 0 ? texto[i - 1] : ' ';
                char dep = i + 1 < texto.Length ? texto[i + 1] : ' ';
                switch (c)
                {
                    // A slash between digits reads as a fraction ("1/3" gives "1 sobre 3").
                    // Anywhere else it reads as division.
                    case '/': s.Append(char.IsDigit(ant) && char.IsDigit(dep) ? " sobre " : " dividido por "); break;
                    case '^': s.Append(" elevado a "); break;
                    case '*': case '×': s.Append(" vezes "); break;
                    case '÷': s.Append(" dividido por "); break;
                    case '√': s.Append(" raiz de "); break;
                    case '²': s.Append(" ao quadrado"); break;
                    case '³': s.Append(" ao cubo"); break;
                    case '≈': s.Append(" aproximadamente "); break;
                    case '≠': s.Append(" diferente de "); break;
                    case '≤': s.Append(" menor ou igual a "); break;
                    case '≥': s.Append(" maior ou igual a "); break;
                    case 'π': s.Append(" pi "); break;
                    case '°': s.Append(" graus"); break;
                    case 'E': // notação científica: 3,14159E+5 sai 3,14159 vezes 10 elevado a 5
                        // "3,14159E+5" reads as "3,14159 vezes 10 elevado a 5". The sign is
                        // skipped, and a '-' adds "menos". An E in any other place stays a letter.
                        if (char.IsDigit(ant) && (dep == '+' || dep == '-'))
                        {
                            s.Append(" vezes 10 elevado a ");
                            if (dep == '-') s.Append("menos ");
                            i++; // pula o sinal
                        }
                        else s.Append(c);
                        break;
                    case '-':
                        // "-3" gives "menos 3" and "5-3" gives "5 menos 3". A minus with a
                        // non-digit on its right is kept as written.
                        if (!char.IsDigit(ant) && char.IsDigit(dep)) s.Append("menos ");
                        else if (char.IsDigit(ant) && char.IsDigit(dep)) s.Append(" menos ");
                        else s.Append(c);
                        break;
                    case '+':
                        // A plus after a digit, a space or ")" is read aloud. Any other plus is
                        // kept as written.
                        if (char.IsDigit(ant) || ant == ' ' || ant == ')') s.Append(" mais "); else s.Append(c);
                        break;
                    default: s.Append(c); break;
                }
            }
            string r = s.ToString();
            while (r.Contains("  ")) r = r.Replace("  ", " ");
            return r.Trim();
        }

        /// <summary>
        /// Versão completa do resultado: principal + detalhes (fração, número misto, decimal exato)
        /// + a leitura que o leitor de tela faz. preferirFracao: se uma conta dá 1/3,
        /// o principal vira "1/3" e o decimal fica no detalhe.
        /// </summary>
        public static ResultadoCalculo Formatar(Valor v, bool preferirFracao)
        {
            var res = new ResultadoCalculo { Valor = v };
            // An inexact value gets only a decimal main line and no details.
            if (!v.EhExato)
            {
                res.Principal = Real(v.Real);
                res.FalaPrincipal = Falavel(res.Principal);
                return res;
            }
            var q = v.Exato;
            if (q.EhInteiro)
            {
                int digitos = Numeros.Algarismos(q.Num);
                // Up to 40 digits, the integer is shown exactly. Beyond that, the main line is an
                // approximation marked "≈" and read as "aproximadamente".
                if (digitos <= LimiteAlgarismosInteiro)
                {
                    res.Principal = Inteiro(q.Num);
                    res.FalaPrincipal = Falavel(res.Principal);
                }
                else
                {
                    res.Principal = "≈ " + Real(q.ParaDouble());
                    res.FalaPrincipal = "aproximadamente " + Falavel(Real(q.ParaDouble()));
                    res.Detalhes.Add(new Linha("Número inteiro com " + digitos + " algarismos."));
                    // The full digits are added only up to 20000 of them. Their spoken text is a
                    // short notice, so the screen reader does not read every digit.
                    if (digitos <= 20000)
                        res.Detalhes.Add(new Linha("Valor exato: " + q.Num.ToString(System.Globalization.CultureInfo.InvariantCulture), "O valor exato completo está na caixa de resultado."));
                }
                return res;
            }

            // When either part has more than 30 digits, the value counts as huge. Then the
            // fraction and mixed-number details are skipped, and the main line is decimal even if
            // a fraction was preferred.
            bool enorme = Numeros.Algarismos(q.Num) > 30 || Numeros.Algarismos(q.Den) > 30;
            string frac = Inteiro(q.Num) + "/" + Inteiro(q.Den);
            string fracFala = Falavel(Inteiro(q.Num)) + " sobre " + Falavel(Inteiro(q.Den));

            // número misto quando |num| > den
            string misto = null, mistoFala = null;
            // q is reduced and not an integer, so |num| never equals den and the remainder is
            // never zero. For -7/2 this gives "-3 e 1/2", read as "menos 3 inteiros e 1 sobre 2".
            if (System.Numerics.BigInteger.Abs(q.Num) > q.Den)
            {
                var inteiros = System.Numerics.BigInteger.DivRem(System.Numerics.BigInteger.Abs(q.Num), q.Den, out var resto);
                string pre = q.Sinal < 0 ? "-" : "";
                misto = pre + Inteiro(inteiros) + " e " + Inteiro(resto) + "/" + Inteiro(q.Den);
                mistoFala = (q.Sinal < 0 ? "menos " : "") + Falavel(Inteiro(inteiros)) + (inteiros.IsOne ? " inteiro e " : " inteiros e ") +
                            Falavel(Inteiro(resto)) + " sobre " + Falavel(Inteiro(q.Den));
            }

            // This is computed in every branch, even when it ends up unused.
            var dec = DecimalExato(q);

            // With DetalhesFalados at 2, the spoken result here includes the mixed number, if
            // there is one, and the decimal line.
            if (preferirFracao && !enorme)
            {
                res.Principal = frac;
                res.FalaPrincipal = fracFala;
                if (misto != null) res.Detalhes.Add(new Linha("Número misto: " + misto, "Número misto: " + mistoFala));
                res.Detalhes.Add(dec);
            }
            else
            {
                res.Principal = Real(q.ParaDouble());
                res.FalaPrincipal = Falavel(res.Principal);
                if (!enorme)
                {
                    res.Detalhes.Add(new Linha("Fração: " + frac, "Fração: " + fracFala));
                    if (misto != null) res.Detalhes.Add(new Linha("Número misto: " + misto, "Número misto: " + mistoFala));
                    // The decimal detail is added only when it is periodic, since a plain decimal
                    // would repeat the main line.
                    if (dec.Texto.IndexOf('(') >= 0) res.Detalhes.Add(dec);
                }
            }
            return res;
        }

        /// <summary>Decimal exato pela conta de papel: dízima periódica aparece com parênteses e lê quem é o período.</summary>
        public static Linha DecimalExato(Racional q)
        {
            // Long division runs on |num|, and the sign is added back as text. Each remainder is
            // mapped to the index of the digit it produces, so seeing a remainder again marks
            // where the period starts.
            var num = System.Numerics.BigInteger.Abs(q.Num);
            var den = q.Den;
            var parteInt = System.Numerics.BigInteger.Divide(num, den);
            var resto = num - parteInt * den;
            var dig = new System.Text.StringBuilder();
            var posicao = new Dictionary<System.Numerics.BigInteger, int>();
            int inicioPeriodo = -1;
            // At most 60 digits are produced. A period that has not closed by then is cut off and
            // shown with "…".
            while (!resto.IsZero && dig.Length < 60)
            {
                // For 1/6: remainder 1 gives digit 1 and leaves 4, remainder 4 gives digit 6 and
                // leaves 4 again. Remainder 4 was stored at index 1, so the period starts there,
                // giving "0,1(6)".
                if (posicao.TryGetValue(resto, out int ja)) { inicioPeriodo = ja; break; }
                posicao[resto] = dig.Length;
                resto *= 10;
                var d = System.Numerics.BigInteger.Divide(resto, den);
                // Before the ×10 the remainder is below den, so d is a single digit from 0 to 9.
                dig.Append((char)('0' + (int)d));
                resto -= d * den;
            }
            string sinal = q.Sinal < 0 ? "-" : "";
            string ip = Inteiro(parteInt);
            string digitos = dig.ToString();
            if (inicioPeriodo >= 0)
            {
                // dízima periódica
                string pre = digitos.Substring(0, inicioPeriodo);
                string per = digitos.Substring(inicioPeriodo);
                string texto = sinal + ip + "," + pre + "(" + per + ")";
                // The period is repeated until at least 6 digits are shown: for 1/6, "0,1666666…".
                string aprox = per; while (aprox.Length < 6) aprox += per;
                string aproxTexto = sinal + ip + "," + pre + aprox + "…";
                // The digits before the period and the period itself are spelled out one by one,
                // so "período 6" is read instead of a number.
                string fala = "Decimal: dízima periódica " + Falavel(sinal + ip) + " vírgula " + EspacarDigitos(pre) +
                              (pre.Length > 0 ? ", " : "") + "período " + EspacarDigitos(per);
                return new Linha("Decimal: " + texto + "  (dízima periódica: " + aproxTexto + ")", fala);
            }
            if (!resto.IsZero)
            {
                // estourou o limite de casas: corta e avisa
                string texto = sinal + ip + "," + digitos + "…";
                // A cut-off decimal is read as its rounded decimal value, not as the 60 digits.
                return new Linha("Decimal: " + texto, "Decimal: aproximadamente " + Falavel(Real(q.ParaDouble())));
            }
            // A terminating decimal has no comma when there are no digits: "1/8" gives "0,125".
            string exato = sinal + ip + (digitos.Length > 0 ? "," + digitos : "");
            return new Linha("Decimal: " + exato, "Decimal: " + Falavel(exato));
        }

        public static string EspacarDigitos(string s)
        {
            if (string.IsNullOrEmpty(s)) return "";
            var b = new System.Text.StringBuilder();
            // cada caractere sai separado por espaço; um espaço no texto vira pausa com vírgula
            foreach (char c in s)
            {
                // "142857" becomes "1 4 2 8 5 7". A space in the input becomes ", " so the reader
                // pauses there.
                if (c == ' ') b.Append(", ");
                else
                {
                    if (b.Length > 0 && b[b.Length - 1] != ' ') b.Append(' ');
                    b.Append(c);
                }
            }
            return b.ToString();
        }
    }
}
