/*
 * Turns a typed numeric expression into a flat list of tokens, checks its structure, and then
 * rewrites that list one operation at a time, recording each change as display text and spoken
 * text. Ler builds the tokens. It folds unary signs into numbers or into a (−1) × factor, inserts
 * implicit multiplication, and wraps a negative term that follows ÷ or ^ in an added parenthesis.
 * Validar must run before solving, because the solving loop expects matching brackets and
 * operators with operands on both sides. Resolver then takes the group closed by the first closing
 * bracket, evaluates one root, power, product, quotient, sum or difference inside it, and splices
 * the result back. Mostrar, Num, Termo and Falar format the tokens and values for the step texts,
 * which end up in a Saida after the result.
 */
using System;
using System.Collections.Generic;
using System.Numerics;
using System.Text;
using CalculadoraAcessivel.Matematica;

namespace CalculadoraAcessivel.Ferramentas
{
    /// <summary>
    /// Expressões numéricas com números, parênteses, colchetes, chaves,
    /// + − × ÷ ^, ² ³ e raiz quadrada, resolvidas passo a passo: primeiro o
    /// grupo mais interno e, dentro dele, raízes, potências, multiplicações e
    /// divisões, e por fim somas e subtrações.
    /// </summary>
    internal static class ExpressaoNumerica
    {
        /// <summary>
        /// One token of the flat expression list; only the fields matching Tipo are meaningful:
        /// Valor for numbers, Op for operators, Par for brackets (the typed character, or '(' and
        /// ')' for parentheses added by Ler).
        /// </summary>
        private sealed class Item
        {
            public char Tipo; // 'n' número, 'o' operador, 'a' abre, 'f' fecha
            public Racional Valor;
            public char Op;
            public char Par;
            /// <summary>
            /// True when a preceding unary minus was folded into Valor; MenosAntesDaPotencia uses
            /// it to undo that fold before ^, so −2² becomes (−1) × 2^2 = −4 rather than 4.
            /// </summary>
            public bool Unario;
        }

        private static Item Numero(Racional v)
        {
            return new Item { Tipo = 'n', Valor = v };
        }

        private static Item Operador(char op)
        {
            return new Item { Tipo = 'o', Op = op };
        }

        private static bool Digito(char c) { return c >= '0' && c <= '9'; }

        // ---------------- Leitura ----------------

        private static List<Item> Ler(String s)
        {
            // Builds the list in one left-to-right pass; items are appended at the end, except
            // where abrirTermo or MenosAntesDaPotencia insert just before the current term.
            List<Item> l = new List<Item>();
            // Pending unary sign, flipped by each unary minus, so −−3 reads as 3; colocar applies
            // it to the next number, bracket or √, and it is an error if still set at a closing
            // bracket or at the end.
            Boolean negativo = false;
            int i = 0;
            Func<Item> ultimo = delegate { return l.Count > 0 ? l[l.Count - 1] : null; };
            // Um termo negativo depois de ÷ ou ^ vai entre parênteses: a ÷ ((−1) × b), não (a ÷ (−1)) × b.
            Stack<int> fechar = new Stack<int>();
            // Current bracket depth, counting typed brackets and added parentheses; fechar holds
            // the depth at which each added parenthesis was opened.
            int prof = 0;
            // Closes every added parenthesis opened at the current depth, so a wrapped term ends
            // at the next +, −, ×, ÷, implicit multiplication, closing bracket or end of input,
            // but not at ^.
            Action fecharTermo = delegate
            {
                while (fechar.Count > 0 && fechar.Peek() == prof) { fechar.Pop(); prof--; l.Add(new Item { Tipo = 'f', Par = ')' }); }
            };
            // Inserts an added '(' at position onde only when the item just before it is ÷ or ^;
            // after other operators or at the start the (−1) × factor already groups correctly, so
            // nothing is added.
            Action<int> abrirTermo = delegate (int onde)
            {
                Item op = onde > 0 ? l[onde - 1] : null;
                if (op == null || op.Tipo != 'o' || (op.Op != '÷' && op.Op != '^')) return;
                l.Insert(onde, new Item { Tipo = 'a', Par = '(' });
                fechar.Push(++prof);
            };
            // Appends a number, opening bracket or √, first rejecting two numbers in a row and
            // adding an implicit × after a number or closing bracket, so 2(3) reads as 2 × (3) and
            // 3√4 as 3 × √4.
            Action<Item> colocar = delegate (Item item)
            {
                Item ult = ultimo();
                if (ult != null && ult.Tipo == 'n' && item.Tipo == 'n')
                    throw new ErroCalculo("Falta um operador entre " +
                        Mostrar(new List<Item> { ult }) + " e o número seguinte.");
                if (ult != null && (ult.Tipo == 'n' || ult.Tipo == 'f'))
                {
                    fecharTermo();
                    l.Add(Operador('×'));
                }
                // A pending minus is folded into a number directly; before a bracket or √ it
                // becomes a (−1) × factor instead, wrapped by abrirTermo after ÷ or ^, e.g. 8 ÷
                // −(2) gives 8 ÷ ((−1) × (2)).
                if (negativo)
                {
                    negativo = false;
                    if (item.Tipo == 'n')
                    {
                        item.Valor = -item.Valor;
                        item.Unario = true;
                    }
                    else
                    {
                        abrirTermo(l.Count);
                        l.Add(Numero(new Racional(-1)));
                        l.Add(Operador('×'));
                    }
                }
                l.Add(item);
            };

            while (i < s.Length)
            {
                char c = s[i];
                if (Char.IsWhiteSpace(c)) { i++; continue; }

                // A number starts with a digit, or with a comma or point followed by a digit, so
                // ,5 and 0.5 are both read; a separator with no digit after it is left unread and
                // later rejected as an unknown symbol.
                if (Digito(c) || ((c == ',' || c == '.') && i + 1 < s.Length && Digito(s[i + 1])))
                {
                    StringBuilder inteira = new StringBuilder();
                    StringBuilder frac = new StringBuilder();
                    while (i < s.Length && Digito(s[i])) inteira.Append(s[i++]);
                    if (i < s.Length && (s[i] == ',' || s[i] == '.'))
                    {
                        if (i + 1 < s.Length && Digito(s[i + 1]))
                        {
                            i++;
                            while (i < s.Length && Digito(s[i])) frac.Append(s[i++]);
                        }
                    }
                    colocar(Numero(Racional.DeDecimal(inteira.ToString(), frac.ToString(), "", 0)));
                    continue;
                }

                char op = '\0';
                // Keyboard and typographic variants map to one symbol each, so later code only
                // compares against +, −, ×, ÷ and ^.
                switch (c)
                {
                    case '+': op = '+'; break;
                    case '-':
                    case '–':
                    case '−': op = '−'; break;
                    case '*':
                    case '·':
                    case '×': op = '×'; break;
                    case '/':
                    case ':':
                    case '÷': op = '÷'; break;
                    case '^': op = '^'; break;
                }
                if (op != '\0')
                {
                    Item ult = ultimo();
                    // A + or − at the start, after an opening bracket or after any operator (√
                    // included) is a sign, not an operation; a + sign is simply dropped.
                    Boolean sinalAntes = ult == null || ult.Tipo == 'a' || ult.Tipo == 'o';
                    if (sinalAntes && (op == '+' || op == '−'))
                    {
                        if (op == '−') negativo = !negativo;
                        i++;
                        continue;
                    }
                    if (sinalAntes)
                        throw new ErroCalculo("O operador " + op +
                            " precisa de um número antes dele.");
                    // ^ leaves an added parenthesis open so a ÷ −b^c stays a ÷ ((−1) × b^c); every
                    // other binary operator ends the wrapped term first.
                    if (op == '^') MenosAntesDaPotencia(l, abrirTermo);
                    else fecharTermo();
                    l.Add(Operador(op));
                    i++;
                    continue;
                }

                // ² and ³ expand to ^2 and ^3, so they follow the same sign handling and solving
                // rules as a typed power.
                if (c == '²' || c == '³')
                {
                    Item ult = ultimo();
                    if (ult == null || (ult.Tipo != 'n' && ult.Tipo != 'f'))
                        throw new ErroCalculo("O expoente " + c + " precisa de um número antes dele.");
                    MenosAntesDaPotencia(l, abrirTermo);
                    l.Add(Operador('^'));
                    l.Add(Numero(new Racional(c == '²' ? 2 : 3)));
                    i++;
                    continue;
                }

                if (c == '√')
                {
                    colocar(Operador('√'));
                    i++;
                    continue;
                }

                switch (c)
                {
                    // colocar runs before prof++, so an added parenthesis for a pending minus sits
                    // outside this bracket.
                    case '(': case '[': case '{':
                        colocar(new Item { Tipo = 'a', Par = c });
                        prof++;
                        i++;
                        continue;
                    case ')': case ']': case '}':
                        if (negativo)
                            throw new ErroCalculo("Há um sinal de menos sem número antes de " + c + ".");
                        // Added parentheses opened inside this bracket close before it; the
                        // bracket kind is not matched here but in Validar.
                        fecharTermo();
                        prof--;
                        l.Add(new Item { Tipo = 'f', Par = c });
                        i++;
                        continue;
                }

                throw new ErroCalculo("O símbolo '" + c + "' não faz parte das expressões numéricas " +
                    "desta ferramenta. Para funções como raiz(), mmc() ou sen(), use o campo Expressão.");
            }

            if (negativo) throw new ErroCalculo("A expressão termina com um sinal de menos.");
            // Closes added parentheses still open at the outer level, as in 6 ÷ −(2), whose
            // wrapper ends with the input.
            fecharTermo();
            if (l.Count == 0) throw new ErroCalculo("A expressão está vazia.");
            return l;
        }

        /// <summary>
        /// Called just before ^ is added: if the base is a number that absorbed a unary minus,
        /// restores its sign and puts (−1) × in front, wrapped after ÷ or ^, so the minus applies
        /// after the power; −3² becomes (−1) × 3^2 and solves to −9.
        /// </summary>
        private static void MenosAntesDaPotencia(List<Item> l, Action<int> abrirTermo)
        {
            Item ult = l.Count > 0 ? l[l.Count - 1] : null;
            if (ult == null || ult.Tipo != 'n' || !ult.Unario) return;
            ult.Valor = -ult.Valor;
            ult.Unario = false;
            abrirTermo(l.Count - 1);
            // The number stays last, so each Insert at Count − 1 lands just before it, giving −1,
            // ×, number in that order.
            l.Insert(l.Count - 1, Numero(new Racional(-1)));
            l.Insert(l.Count - 1, Operador('×'));
        }

        private static char Fechamento(char abre)
        {
            switch (abre) { case '(': return ')'; case '[': return ']'; default: return '}'; }
        }

        private static String NomePar(char abre, Boolean plural)
        {
            switch (abre)
            {
                case '(': return plural ? "parênteses" : "parêntese";
                case '[': return plural ? "colchetes" : "colchete";
                default: return plural ? "chaves" : "chave";
            }
        }

        // ---------------- Validação ----------------

        private static void Validar(List<Item> l)
        {
            // One pass with a stack of opening brackets: each closing bracket must match the
            // latest open one, no group may be empty, and every operator needs valid neighbours;
            // Resolver's search for the next operation depends on these checks.
            Stack<char> pilha = new Stack<char>();
            for (int i = 0; i < l.Count; i++)
            {
                Item it = l[i];
                Item esq = i > 0 ? l[i - 1] : null;
                Item dir = i + 1 < l.Count ? l[i + 1] : null;

                if (it.Tipo == 'a') { pilha.Push(it.Par); continue; }

                if (it.Tipo == 'f')
                {
                    if (pilha.Count == 0)
                        throw new ErroCalculo("Há um " + NomePar(it.Par == ')' ? '(' :
                            it.Par == ']' ? '[' : '{', false) + " fechado sem ter sido aberto.");
                    char abre = pilha.Pop();
                    if (Fechamento(abre) != it.Par)
                        throw new ErroCalculo("Você abriu " + (abre == '{' ? "uma " : "um ") +
                            NomePar(abre, false) + " e fechou com " +
                            (it.Par == '}' ? "uma " : "um ") +
                            NomePar(it.Par == ')' ? '(' : it.Par == ']' ? '[' : '{', false) + ".");
                    if (esq != null && esq.Tipo == 'a')
                        throw new ErroCalculo("Há " + NomePar(abre, true) + " vazios.");
                    continue;
                }

                if (it.Tipo == 'o' && it.Op != '√')
                {
                    // A binary operator needs a number or closing bracket on its left and a
                    // number, opening bracket or √ on its right; sign minuses never reach here
                    // because Ler folds them away.
                    Boolean okEsq = esq != null && (esq.Tipo == 'n' || esq.Tipo == 'f');
                    Boolean okDir = dir != null && (dir.Tipo == 'n' || dir.Tipo == 'a' ||
                                                   (dir.Tipo == 'o' && dir.Op == '√'));
                    if (!okEsq || !okDir)
                        throw new ErroCalculo("O operador " + it.Op + " precisa de números dos dois lados.");
                }
                else if (it.Tipo == 'o' && it.Op == '√')
                {
                    if (dir == null || !(dir.Tipo == 'n' ||
                        dir.Tipo == 'a' || (dir.Tipo == 'o' && dir.Op == '√')))
                        throw new ErroCalculo("A raiz √ precisa de um número ou de parênteses depois dela.");
                }
            }
            // Any bracket left on the stack was never closed; the message names the innermost one.
            if (pilha.Count > 0)
                throw new ErroCalculo("Falta fechar " + (pilha.Peek() == '{' ? "uma " : "um ") +
                    NomePar(pilha.Peek(), false) + ".");
        }

        // ---------------- Mostrar e resolver ----------------

        private static String Mostrar(List<Item> l)
        {
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < l.Count; i++)
            {
                Item it = l[i];
                Item esq = i > 0 ? l[i - 1] : null;
                Item dir = i + 1 < l.Count ? l[i + 1] : null;
                switch (it.Tipo)
                {
                    case 'n':
                        {
                            String texto = Num(it.Valor);
                            Boolean antesDePotencia = dir != null && dir.Tipo == 'o' && dir.Op == '^';
                            // A number gets parentheses when it is negative and follows anything
                            // but the start or an opening bracket, when it is a negative base of
                            // ^, or when it has no finite decimal form; 2 × −3 shows as 2 × (−3),
                            // while (−3 + 1) keeps −3 bare.
                            if ((it.Valor.Sinal < 0 && ((esq != null && esq.Tipo != 'a') || antesDePotencia)) ||
                                !EhDecimal(it.Valor))
                                texto = "(" + texto + ")";
                            sb.Append(texto);
                            break;
                        }
                    case 'o':
                        if (it.Op == '^') sb.Append('^');
                        else if (it.Op == '√') sb.Append('√');
                        else sb.Append(' ').Append(it.Op).Append(' ');
                        break;
                    default: sb.Append(it.Par); break;
                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// Strips every factor 2 and 5 from the denominator and checks that 1 is left, so 3/40
        /// counts as decimal and 1/6 (left with 3) does not.
        /// </summary>
        private static Boolean EhDecimal(Racional q)
        {
            BigInteger den = q.Den;
            while ((den % 2).IsZero) den /= 2;
            while ((den % 5).IsZero) den /= 5;
            return den.IsOne;
        }

        private static String Num(Racional q)
        {
            // Integers print as integers; the decimal branch converts through double and is taken
            // only when EhDecimal holds, other values print as fractions.
            if (q.EhInteiro) return Formatacao.Inteiro(q.Num);
            if (EhDecimal(q)) return Formatacao.Real(q.ParaDouble());
            return Fracoes.Texto(q);
        }

        private static String Falar(String texto)
        {
            // Only a spaced " − " becomes a word, so a minus attached to a number, and ^ or √, are
            // left for Formatacao.Falavel.
            return Formatacao.Falavel(texto.Replace("(", " abre parênteses ").Replace(")", " fecha parênteses ")
                .Replace("[", " abre colchetes ").Replace("]", " fecha colchetes ")
                .Replace("{", " abre chaves ").Replace("}", " fecha chaves ")
                .Replace(" − ", " menos ").Replace(" ÷ ", " dividido por ")
                .Replace(" × ", " vezes "));
        }

        /// <summary>
        /// Unlike Mostrar, wraps every negative value, because in a step text each operand stands
        /// next to an operator.
        /// </summary>
        private static String Termo(Racional q)
        {
            String t = Num(q);
            return q.Sinal < 0 || !EhDecimal(q) ? "(" + t + ")" : t;
        }

        /// <summary>
        /// After an operation leaves its result at p, drops the brackets around it if they now hold
        /// only that number and returns the text to append to the step; otherwise returns an empty
        /// string.
        /// </summary>
        private static String EliminarSeSozinho(List<Item> l, int p)
        {
            if (p <= 0 || p + 1 >= l.Count || l[p - 1].Tipo != 'a' || l[p + 1].Tipo != 'f') return "";
            char par = l[p - 1].Par;
            // The closing bracket goes first so index p − 1 still points at the opening one.
            l.RemoveAt(p + 1);
            l.RemoveAt(p - 1);
            return ", e elimina " + (par == '{' ? "as chaves" : par == '[' ? "os colchetes" : "os parênteses");
        }

        private static Racional Operar(Racional a, char op, Racional b)
        {
            switch (op)
            {
                case '+': return a + b;
                case '−': return a - b;
                case '×': return a * b;
                case '÷':
                    if (b.EhZero)
                        throw new ErroCalculo("Divisão por zero. Nenhum número pode ser dividido por zero.");
                    return a / b;
                // Only integer exponents are accepted, and the power from Valor.Potencia is
                // rejected unless it comes back exact.
                case '^':
                    if (!b.EhInteiro)
                        throw new ErroCalculo("Nesta ferramenta o expoente precisa ser inteiro. " +
                            "Para expoentes fracionários, use o campo Expressão.");
                    Valor p = Valor.Potencia(Valor.De(a), Valor.De(b));
                    if (!p.EhExato) throw new ErroCalculo("A potência é grande demais para mostrar exata.");
                    return p.Exato;
                default:
                    throw new ErroCalculo("Operador desconhecido.");
            }
        }

        private static String NomeOperacao(char op)
        {
            switch (op)
            {
                case '+': return "soma";
                case '−': return "subtração";
                case '×': return "multiplicação";
                case '÷': return "divisão";
                case '^': return "potência";
                default: return "operação";
            }
        }

        /// <summary>
        /// Each loop pass performs one operation and records one step until a single number
        /// remains; for 2 + 3 × (4 − 1) the steps give 2 + 3 × 3 with the parentheses dropped, then
        /// 2 + 9, then 11.
        /// </summary>
        public static Saida Resolver(String texto)
        {
            List<Item> itens = Ler(Calculadora.Limpar(texto));
            Validar(itens);
            List<String> passos = new List<string>();
            String original = Mostrar(itens);
            // Counts passes so that more than 300 steps ends in an error rather than an
            // ever-growing step list.
            int limite = 0;

            while (!(itens.Count == 1 && itens[0].Tipo == 'n'))
            {
                if (++limite > 300) throw new ErroCalculo("A expressão é longa demais para mostrar passo a passo.");
                // The first closing bracket ends an innermost group, and after Validar its opening
                // bracket is the nearest one to its left; with no brackets left, the whole list is
                // the working range.
                int posf = itens.FindIndex(delegate (Item x) { return x.Tipo == 'f'; });
                int esq = -1;
                int ini = 0, fim = itens.Count - 1;
                String local = "";
                if (posf >= 0)
                {
                    for (int i = posf - 1; i >= 0; i--)
                        if (itens[i].Tipo == 'a') { esq = i; break; }
                    ini = esq + 1;
                    fim = posf - 1;
                    char par = itens[esq].Par;
                    local = par == '(' ? "Dentro dos parênteses, " :
                        par == '[' ? "Dentro dos colchetes, " : "Dentro das chaves, ";
                }
                String descricao;
                // A group holding a single number loses its brackets as a step of its own, without
                // the "Dentro dos ..." prefix.
                if (posf >= 0 && fim == ini && itens[ini].Tipo == 'n')
                {
                    char par = itens[esq].Par;
                    descricao = (par == '(' ? "os parênteses" : par == '[' ? "os colchetes" : "as chaves") +
                            " só têm um número: elimina " +
                            (par == '(' ? "os parênteses" : par == '[' ? "os colchetes" : "as chaves");
                    itens.RemoveAt(posf);
                    itens.RemoveAt(esq);
                    local = "";
                    descricao = Char.ToUpperInvariant(descricao[0]) + descricao.Substring(1);
                }
                else
                {
                    int i = -1;
                    // Roots are searched from the right, so in √√16 the inner root is taken first:
                    // √16 = 4, then √4 = 2.
                    for (int k = fim - 1; k >= ini; k--)
                        if (itens[k].Tipo == 'o' && itens[k].Op == '√' && itens[k + 1].Tipo == 'n') { i = k; break; }
                    if (i >= 0)
                    {
                        Racional q = itens[i + 1].Valor;
                        if (q.Sinal < 0)
                            throw new ErroCalculo("Não existe raiz quadrada de número negativo entre os números reais.");
                        Racional raiz = Numeros.RaizExata(q, 2);
                        if (raiz == null)
                            throw new ErroCalculo("A raiz quadrada de " + Num(q) +
                                " não é exata. Para o valor aproximado, use o campo Expressão.");
                        descricao = "raiz quadrada: √" + Num(q) + " = " + Num(raiz);
                        itens.RemoveRange(i, 2);
                        itens.Insert(i, Numero(raiz));
                        descricao += EliminarSeSozinho(itens, i);
                    }
                    else
                    {
                        // Powers are also taken from the right, making ^ right-associative: 2^3^2
                        // first gives 3^2 = 9, then 2^9 = 512.
                        for (int k = fim - 1; k > ini; k--)
                            if (itens[k].Tipo == 'o' && itens[k].Op == '^' && itens[k - 1].Tipo == 'n' && itens[k + 1].Tipo == 'n')
                            { i = k; break; }
                        // Products and quotients, then sums and differences, are taken leftmost
                        // first, so 8 ÷ 4 × 2 gives 2 × 2 = 4.
                        if (i < 0)
                            for (int k = ini + 1; k < fim; k++)
                                if (itens[k].Tipo == 'o' && (itens[k].Op == '×' || itens[k].Op == '÷') &&
                                    itens[k - 1].Tipo == 'n' && itens[k + 1].Tipo == 'n') { i = k; break; }
                        if (i < 0)
                            for (int k = ini + 1; k < fim; k++)
                                if (itens[k].Tipo == 'o' && (itens[k].Op == '+' || itens[k].Op == '−') &&
                                    itens[k - 1].Tipo == 'n' && itens[k + 1].Tipo == 'n') { i = k; break; }
                        if (i < 0) throw new ErroCalculo("Não foi possível continuar a expressão. Confira os operadores e os parênteses.");
                        Racional a = itens[i - 1].Valor;
                        Racional b = itens[i + 1].Valor;
                        char op = itens[i].Op;
                        Racional res = Operar(a, op, b);
                        descricao = NomeOperacao(op) + ": " + Termo(a) + (op == '^' ? "^" : " " + op + " ") +
                                Termo(b) + " = " + Num(res);
                        // The three items a, op, b become one number at i − 1, which is then
                        // checked for brackets that hold it alone.
                        itens.RemoveRange(i - 1, 3);
                        itens.Insert(i - 1, Numero(res));
                        descricao += EliminarSeSozinho(itens, i - 1);
                    }
                    if (local.Length == 0)
                        descricao = Char.ToUpperInvariant(descricao[0]) + descricao.Substring(1);
                }
                passos.Add(local + descricao + ". Fica: " + Mostrar(itens));
            }

            Racional valor = itens[0].Valor;
            Saida s = new Saida();
            String num = Num(valor);
            // The spoken result line also gives the step count, with "passo" for exactly one step.
            s.Add("Resultado: " + num, "Resultado: " + Formatacao.Falavel(num) +
                  (passos.Count > 0 ? ", em " + passos.Count + (passos.Count == 1 ? " passo" : " passos") : ""));
            // Non-integer results with a finite decimal form also get a fraction line; values
            // without one get a line from Formatacao.DecimalExato instead.
            if (!valor.EhInteiro && EhDecimal(valor))
                s.Add("Em fração: " + Fracoes.Texto(valor), "Em fração: " + Fracoes.Fala(valor));
            if (!EhDecimal(valor))
                s.Linhas.Add(Formatacao.DecimalExato(valor));
            s.Add("Expressão: " + original, "Expressão: " + Falar(original));
            s.Add("Ordem: parênteses, depois colchetes, depois chaves; em cada um, " +
                  "potências e raízes, depois multiplicações e divisões, e por fim somas e subtrações, " +
                  "da esquerda para a direita.");
            for (int i = 0; i < passos.Count; i++)
                s.Add("Passo " + (i + 1) + ": " + passos[i], "Passo " + (i + 1) + ": " + Falar(passos[i]));
            s.LinhasFaladas = 1;
            return s;
        }
    }
}
