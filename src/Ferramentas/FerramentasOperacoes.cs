/*
 * Builds the tools in the "operations and numeric expressions" category, and computes the
 * step-by-step explanation for each one. Each tool pairs its input fields with a function that
 * turns the entries into a Saida of explanation lines. Addition, subtraction, multiplication and
 * division first convert the inputs to exact rationals and add a headline with the result. They
 * then turn each number into an integer scaled by a power of ten and narrate the column-by-column
 * or long-division work on its digit strings. ParaDecimal, Dec, Num, Digito and Casa are the
 * shared helpers for that conversion and for naming columns. The expression tool hands its raw
 * text to ExpressaoNumerica.Resolver and uses none of these helpers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Numerics;
using Cal = CalculadoraAcessivel.Matematica.Calculadora;
using Formatacao = CalculadoraAcessivel.Matematica.Formatacao;
using ContextoReal = CalculadoraAcessivel.Matematica.ContextoReal;
using Valor = CalculadoraAcessivel.Matematica.Valor;
using Racional = CalculadoraAcessivel.Matematica.Racional;
using ErroCalculo = CalculadoraAcessivel.Matematica.ErroCalculo;

namespace CalculadoraAcessivel.Ferramentas
{
    /// <summary>
    /// Operações e expressões do passo a passo: soma e subtração com a conta armada (coluna por coluna), multiplicação
    /// com cada resultado parcial e divisão pelo método da chave mostrando cada subtração parcial e os restos.
    /// </summary>
    static class FerramentasOperacoes
    {
        /// <summary>
        /// Nova stamps this category on every tool built here, and the five name constants below
        /// become the tools' display names.
        /// </summary>
        public const string Categoria = "Operações e expressões numéricas";
        public const string Soma = "Adição (soma)";
        public const string Subtracao = "Subtração";
        public const string Multiplicacao = "Multiplicação";
        public const string Divisao = "Divisão (método da chave)";
        public const string Expressao = "Expressão numérica";

        static Ferramenta Nova(string nome, string descricao, Func<Entradas, Saida> calcular, params Campo[] campos)
        {
            return new Ferramenta { Categoria = Categoria, Nome = nome, Descricao = descricao, Calcular = calcular, Campos = campos };
        }

        /// <summary>
        /// Builds a new list on every call, and the tools appear in the order they are added.
        /// Addition parses one free-text field, subtraction, multiplication and division each read
        /// two numeric entries, and the expression tool reads one text entry.
        /// </summary>
        public static List<Ferramenta> Lista()
        {
            var lista = new List<Ferramenta>();

            // Passing '+' as the extra separator lets "358 + 47" and "358; 47" split into the same
            // parcels.
            lista.Add(Nova(Soma, "Soma duas ou mais parcelas e mostra a conta armada, coluna por coluna, com o vai um. Funciona com inteiros e decimais.",
                e => Somar(Lista(e, 0, '+')),
                Campo.T("Parcelas", "Os números a somar, separados por ponto e vírgula, espaço ou sinal de mais. Exemplo: 358; 47; 1205.")));

            lista.Add(Nova(Subtracao, "Subtrai o subtraendo do minuendo e mostra a conta armada, coluna por coluna, com os empréstimos.",
                e => Subtrair(e.V(0), e.V(1)),
                Campo.N("Minuendo", "O número de cima, do qual se tira."),
                Campo.N("Subtraendo", "O número que será tirado.")));

            lista.Add(Nova(Multiplicacao, "Multiplica dois fatores e mostra cada resultado parcial, o deslocamento das casas e a soma final. Funciona com decimais.",
                e => Multiplicar(e.V(0), e.V(1)),
                Campo.N("Primeiro fator", "O número de cima."),
                Campo.N("Segundo fator", "O número de baixo; cada algarismo dele gera um resultado parcial.")));

            lista.Add(Nova(Divisao, "Divide pelo método da chave: pega os primeiros algarismos, divide, multiplica, subtrai e baixa o próximo. Mostra quociente, resto, casas decimais, dízima e prova real.",
                e => Dividir(e.V(0), e.V(1)),
                Campo.N("Dividendo", "O número que será dividido."),
                Campo.N("Divisor", "O número que divide.")));

            // The expression text goes straight to ExpressaoNumerica.Resolver, which does its own
            // parsing, so no exactness or length limits from this class apply to it.
            lista.Add(Nova(Expressao, "Resolve expressões numéricas passo a passo, como na escola: primeiro o que está dentro dos parênteses, depois dos colchetes e depois das chaves; " +
                "em cada parte, primeiro potências e raízes, depois multiplicações e divisões e por fim somas e subtrações, da esquerda para a direita.",
                e => ExpressaoNumerica.Resolver(e.T(0)),
                Campo.T("Expressão", "Use parênteses, colchetes e chaves. Exemplo: {2 + [3 × (4 + 1) − 5] ÷ 2}. Aceita + − × ÷ * / : ^ √ ² e ³.")));

            return lista;
        }

        /// <summary>
        /// Splits one text field into numbers. The chosen separator and ", " (comma followed by a
        /// space) both become ';', and the text is then split on ';' and whitespace. A decimal
        /// comma without a space survives, so "1,5, 2" gives the items "1,5" and "2". All items are
        /// evaluated with the same ContextoReal.
        /// </summary>
        static List<Valor> Lista(Entradas e, int campo, char separador)
        {
            string texto = e.T(campo).Replace(separador, ';').Replace(", ", ";");
            var partes = texto.Split(new[] { ';', ' ', '\t', '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
            var lista = new List<Valor>();
            var ctx = new ContextoReal();
            foreach (string parte in partes)
            {
                // Rethrows with the offending item in front of the message, so the user sees which
                // parcel failed.
                try { lista.Add(Cal.AvaliarCampo(parte, ctx)); }
                catch (ErroCalculo erro) { throw new ErroCalculo("O item '" + parte + "': " + erro.Message); }
            }
            // Input made only of separators or blanks leaves no parts, so an empty list is
            // rejected here instead of reaching Somar.
            if (lista.Count == 0) throw new ErroCalculo("Informe os números.");
            return lista;
        }

        /// <summary>
        /// The column methods need an exact rational, so a value without an exact form is rejected
        /// with a hint to use the Expressão field instead.
        /// </summary>
        static Racional Exato(Valor v)
        {
            if (!v.EhExato) throw new ErroCalculo("Use números exatos (inteiros, decimais ou frações). Para raízes e funções, use o campo Expressão.");
            return v.Exato;
        }

        /// <summary>
        /// Finds the smallest number of decimal places, from 0 to 20, at which q × 10^casas is an
        /// integer, and returns that integer in m. For example, 3/4 fails at 0 and 1 places and
        /// succeeds at 2 (75/1), giving m = 75 and casas = 2. For 1/3 every try fails, so the
        /// method returns false with m = 0 and casas = 0.
        /// </summary>
        static bool ParaDecimal(Racional q, out BigInteger m, out int casas)
        {
            casas = 0;
            while (casas <= 20)
            {
                Racional r = q * new Racional(BigInteger.Pow(10, casas));
                if (r.EhInteiro) { m = r.Num; return true; }
                casas++;
            }
            m = BigInteger.Zero;
            casas = 0;
            return false;
        }

        /// <summary>
        /// Writes m as a number with casas decimal places, using a comma as the separator. Padding
        /// to casas + 1 guarantees a digit before the comma, so m = 5 with casas = 2 gives "005"
        /// and then "0,05". The sign is taken off before padding and put back in front, so m = −5
        /// gives "-0,05".
        /// </summary>
        static string Dec(BigInteger m, int casas)
        {
            bool negativo = m.Sign < 0;
            string s = BigInteger.Abs(m).ToString(System.Globalization.CultureInfo.InvariantCulture);
            if (casas > 0)
            {
                s = s.PadLeft(casas + 1, '0');
                s = s.Substring(0, s.Length - casas) + "," + s.Substring(s.Length - casas);
            }
            return (negativo ? "-" : "") + s;
        }

        /// <summary>
        /// Shows q as a decimal when it ends within 20 places, and otherwise as a fraction through
        /// Fracoes.Texto.
        /// </summary>
        static string Num(Racional q)
        {
            BigInteger m;
            int casas;
            if (ParaDecimal(q, out m, out casas)) return Dec(m, casas);
            return Fracoes.Texto(q);
        }

        static string Fala(string texto)
        {
            return Formatacao.Falavel(texto);
        }

        /// <summary>
        /// Returns the k-th digit counted from the right, starting at 0. A k past the end returns
        /// 0, so a shorter number behaves as if it had zeros on the left. Callers pass only plain
        /// digit strings, without a sign or comma.
        /// </summary>
        static int Digito(string s, int k)
        {
            if (k >= s.Length) return 0;
            return s[s.Length - 1 - k] - '0';
        }

        /// <summary>
        /// Names column k, counted from the right, when the number has casas decimal places. With
        /// casas = 2, k = 0 is "centésimos", k = 1 is "décimos" and k = 2 is "unidades".
        /// </summary>
        static string Casa(int k, int casas)
        {
            if (k < casas)
            {
                switch (casas - k)
                {
                    case 1: return "décimos";
                    case 2: return "centésimos";
                    case 3: return "milésimos";
                    case 4: return "décimos de milésimo";
                    case 5: return "centésimos de milésimo";
                    case 6: return "milionésimos";
                    default: return (casas - k) + "ª casa decimal";
                }
            }
            // The whole-number order is split into a position within a group of three and a group
            // index. For example, ordem 4 gives nomes[1] plus grupos[1], that is "dezenas de
            // milhar".
            int ordem = k - casas;
            string[] nomes = { "unidades", "dezenas", "centenas" };
            string[] grupos = { "", " de milhar", " de milhão", " de bilhão", " de trilhão", " de quatrilhão" };
            // There are six groups, so orders 0 to 17 get a name, and beyond that the column is
            // called by its ordinal, such as "19ª ordem".
            if (ordem / 3 < grupos.Length) return nomes[ordem % 3] + grupos[ordem / 3];
            return (ordem + 1) + "ª ordem";
        }

        static string Maiuscula(string s)
        {
            if (s.Length == 0) return s;
            return char.ToUpperInvariant(s[0]) + s.Substring(1);
        }

        /// <summary>Mostra os números alinhados pela direita, como na conta armada da escola (com a parte decimal, alinhada pela vírgula).</summary>
        static void ArmarConta(Saida s, IList<string> numeros, string operador)
        {
            // The width adds two characters for the operator and a space. PadLeft(largura − 2)
            // right-aligns every number to the longest one. The commas line up only because Somar
            // and Subtrair pass numbers already padded to the same count of decimals.
            int largura = numeros.Max(x => x.Length) + 2;
            s.Add("Conta armada:", "Conta armada, alinhada pela direita" + (numeros.Any(x => x.Contains(",")) ? " e pela vírgula" : "") + ":");
            for (int i = 0; i < numeros.Count; i++)
            {
                // Only the last row gets the operator sign, as in a school layout, and a single
                // number gets none.
                string sinal = (i == numeros.Count - 1 && numeros.Count > 1) ? operador + " " : "  ";
                // The spoken text puts no word before the first number, and any operator other
                // than "+" and "−" is read as "vezes".
                string falado = (i == 0 ? "" : (operador == "+" ? "mais " : (operador == "−" ? "menos " : "vezes "))) + Fala(numeros[i]);
                s.Add("    " + sinal + numeros[i].PadLeft(largura - 2), falado);
            }
        }

        /// <summary>
        /// Accepts 2 to 20 parcels. After the headline it either explains the sign rule, or stops
        /// for a fraction that is not a terminating decimal, or narrates each column with its
        /// carry.
        /// </summary>
        static Saida Somar(List<Valor> valores)
        {
            if (valores.Count < 2) throw new ErroCalculo("Informe pelo menos duas parcelas.");
            if (valores.Count > 20) throw new ErroCalculo("Use no máximo 20 parcelas.");
            var q = valores.Select(Exato).ToList();
            Racional total = Racional.Zero;
            foreach (Racional x in q) total += x;
            var s = new Saida();
            string conta = string.Join(" + ", q.Select(x => x.Sinal < 0 ? "(" + Num(x) + ")" : Num(x)).ToArray());
            s.Add(conta + " = " + Num(total), "Soma: " + Fala(Num(total)));
            s.LinhasFaladas = 1;
            // The column method works only on non-negative digit strings, so with any negative
            // parcel only the sign rule is explained. A zero parcel falls into the negative sum
            // here but adds nothing.
            if (q.Any(x => x.Sinal < 0))
            {
                Racional pos = Racional.Zero, neg = Racional.Zero;
                foreach (Racional x in q) { if (x.Sinal > 0) pos += x; else neg += x.Abs(); }
                s.Add("Com números negativos: some os positivos (" + Num(pos) + "), some os negativos sem o sinal (" + Num(neg) + ") e subtraia o menor do maior. " +
                    "O resultado fica com o sinal do maior: " + Num(total) + ".");
                return s;
            }
            var partes = new List<BigInteger>();
            var casasPos = new List<int>();
            foreach (Racional x in q)
            {
                BigInteger m;
                int casas;
                // A single non-terminating parcel, such as 1/3, stops the explanation after the
                // headline.
                if (!ParaDecimal(x, out m, out casas)) { s.Add("Há frações que não são decimais exatos. Para somar frações com o MMC, use a ferramenta Operação com duas frações."); return s; }
                partes.Add(m);
                casasPos.Add(casas);
            }
            // Each parcel is scaled to the largest decimal count and padded to at least casasTotal
            // + 1 digits. For example, 1,5 (15, one place) and 0,25 (25, two places) become "150"
            // and "025", which ArmarConta shows as "1,50" and "0,25".
            int casasTotal = casasPos.Max();
            var alinhados = new List<string>();
            for (int i = 0; i < partes.Count; i++)
                alinhados.Add((partes[i] * BigInteger.Pow(10, casasTotal - casasPos[i])).ToString(System.Globalization.CultureInfo.InvariantCulture).PadLeft(casasTotal + 1, '0'));
            ArmarConta(s, alinhados.Select(x => Dec(BigInteger.Parse(x, System.Globalization.CultureInfo.InvariantCulture), casasTotal)).ToList(), "+");
            int l = alinhados.Max(x => x.Length);
            // l counts the padded digits, so the limit of 40 columns includes any leading zeros.
            if (l > 40) { s.Add("O número é longo demais para mostrar coluna por coluna."); return s; }
            int vai = 0;
            // Columns go from right to left. For 358 + 47: 8 + 7 = 15, so write 5 and carry 1.
            // Then 1 + 5 + 4 = 10, so write 0 and carry 1. Then 1 + 3 = 4, which gives 405. Only
            // parcels long enough to have a digit in column k are listed in that column.
            for (int k = 0; k < l; k++)
            {
                var algarismos = new List<int>();
                foreach (string t in alinhados) if (k < t.Length) algarismos.Add(Digito(t, k));
                // With many parcels the carry can be more than 1. Twenty nines in one column sum
                // to 180, so the code writes 0 and carries 18.
                int soma = vai + algarismos.Sum();
                string linha = Maiuscula(Casa(k, casasTotal)) + ": " + (vai > 0 ? vai + " que veio + " : "") +
                    string.Join(" + ", algarismos.Select(d => d.ToString(System.Globalization.CultureInfo.InvariantCulture)).ToArray()) + " = " + soma + ". ";
                linha += soma >= 10 ? "Escreve " + (soma % 10) + " e vai " + (soma / 10) + "." : "Escreve " + soma + ".";
                // Because columns run right to left, the comma falls right after the last decimal
                // column, k = casasTotal − 1.
                if (casasTotal > 0 && k == casasTotal - 1) linha += " Depois desta coluna vem a vírgula.";
                s.Add(linha);
                vai = soma / 10;
            }
            // A carry left after the leftmost column is written in front of the result.
            if (vai > 0) s.Add("Sobrou " + vai + " no fim: escreve " + vai + " na frente.");
            s.Add("Resultado: " + Num(total));
            return s;
        }

        /// <summary>
        /// Narrates a − b column by column with borrowing. If b is larger, it works out b − a and
        /// gives the result a minus sign.
        /// </summary>
        static Saida Subtrair(Valor va, Valor vb)
        {
            Racional a = Exato(va), b = Exato(vb);
            Racional dif = a - b;
            var s = new Saida();
            s.Add(Num(a) + " − " + (b.Sinal < 0 ? "(" + Num(b) + ")" : Num(b)) + " = " + Num(dif), "Diferença: " + Fala(Num(dif)));
            s.LinhasFaladas = 1;
            // With either operand negative, only "subtracting is adding the opposite" is shown,
            // and no columns are worked. A zero operand still goes on to the column work.
            if (a.Sinal < 0 || b.Sinal < 0)
            {
                s.Add("Com números negativos, subtrair é somar o oposto: " + Num(a) + " − (" + Num(b) + ") = " + Num(a) + " + (" + Num(-b) + ") = " + Num(dif) + ".");
                return s;
            }
            // The swap makes a ≥ b, so A has at least as many digits as B and the last column
            // never needs a borrow.
            bool trocado = a.Comparar(b) < 0;
            if (trocado)
            {
                s.Add("Como " + Num(b) + " é maior que " + Num(a) + ", calcula " + Num(b) + " − " + Num(a) + " e põe o sinal de menos no resultado.");
                Racional t = a; a = b; b = t;
            }
            BigInteger ma, mb;
            int ca, cb;
            if (!ParaDecimal(a, out ma, out ca) || !ParaDecimal(b, out mb, out cb)) { s.Add("Há frações que não são decimais exatos. Para subtrair frações com o MMC, use a ferramenta Operação com duas frações."); return s; }
            int casas = Math.Max(ca, cb);
            // Both numbers are scaled and padded in the same way as in Somar, so their columns and
            // commas match.
            string A = (ma * BigInteger.Pow(10, casas - ca)).ToString(System.Globalization.CultureInfo.InvariantCulture).PadLeft(casas + 1, '0');
            string B = (mb * BigInteger.Pow(10, casas - cb)).ToString(System.Globalization.CultureInfo.InvariantCulture).PadLeft(casas + 1, '0');
            ArmarConta(s, new List<string> { Dec(BigInteger.Parse(A, System.Globalization.CultureInfo.InvariantCulture), casas), Dec(BigInteger.Parse(B, System.Globalization.CultureInfo.InvariantCulture), casas) }, "−");
            // Only A is checked against the limit, because B can never be longer.
            if (A.Length > 40) { s.Add("O número é longo demais para mostrar coluna por coluna."); return s; }
            int emprestado = 0;
            // Trace for 302 − 47. First column: 2 < 7, so borrow, 12 − 7 = 5. Second column: the 0
            // has nothing to lend, so it becomes 9, and 9 − 4 = 5 while the borrow moves on. Third
            // column: 3 pays the borrow and leaves 2, and 2 − 0 = 2, which gives 255.
            for (int k = 0; k < A.Length; k++)
            {
                int d1 = Digito(A, k), d0 = k < B.Length ? Digito(B, k) : 0;
                string ordem = Maiuscula(Casa(k, casas)) + ": ";
                string linha;
                int emprestaPara = 0;
                // A column past the end of B with no pending borrow just brings A's digit down.
                if (k >= B.Length && emprestado == 0)
                    linha = ordem + "não há nada embaixo; desce o " + d1 + ".";
                else if (emprestado == 1 && d1 == 0)
                {
                    int d = 9 - d0;
                    linha = ordem + "o 0 não tem o que emprestar: pega 1 da casa da esquerda (vira 10) e, tirando o 1 que emprestou, fica 9. 9 − " + d0 + " = " + d + ".";
                    emprestaPara = 1;
                }
                else
                {
                    int disponivel = d1 - emprestado;
                    string antes = emprestado == 1 ? "o " + d1 + " emprestou 1 e ficou " + disponivel + ". " : "";
                    if (disponivel < d0)
                    {
                        linha = ordem + antes + disponivel + " − " + d0 + " não dá: pega 1 emprestado da casa da esquerda e o " + disponivel + " vira " + (disponivel + 10) + ". " + (disponivel + 10) + " − " + d0 + " = " + (disponivel + 10 - d0) + ".";
                        emprestaPara = 1;
                    }
                    else linha = ordem + antes + disponivel + " − " + d0 + " = " + (disponivel - d0) + ".";
                }
                if (casas > 0 && k == casas - 1) linha += " Depois desta coluna vem a vírgula.";
                s.Add(linha);
                // The borrow decided in this column applies only to the next one.
                emprestado = emprestaPara;
            }
            s.Add("Resultado: " + Num(dif) + (trocado ? " (com o sinal de menos, porque o subtraendo era maior)" : ""));
            // After a swap, a holds the original subtrahend, so in both cases the check adds the
            // difference to the subtrahend and gets the original minuend.
            s.Add("Prova real: " + Num(dif) + " + " + Num(trocado ? a : b) + " = " + Num(trocado ? dif + a : dif + b) + ".");
            return s;
        }

        /// <summary>
        /// Narrates the multiplication of the absolute values with partial products, then places
        /// the decimal point.
        /// </summary>
        static Saida Multiplicar(Valor va, Valor vb)
        {
            Racional a = Exato(va), b = Exato(vb);
            Racional p = a * b;
            var s = new Saida();
            s.Add(Num(a) + " × " + (b.Sinal < 0 ? "(" + Num(b) + ")" : Num(b)) + " = " + Num(p), "Produto: " + Fala(Num(p)));
            s.LinhasFaladas = 1;
            // Unlike addition and subtraction, a negative operand only adds the sign rule, and the
            // work goes on with absolute values.
            if (a.Sinal < 0 || b.Sinal < 0)
                s.Add("Regra de sinais: sinais iguais dão resultado positivo; sinais diferentes dão negativo. Abaixo, a conta sem os sinais.");
            BigInteger ma, mb;
            int ca, cb;
            if (!ParaDecimal(a.Abs(), out ma, out ca) || !ParaDecimal(b.Abs(), out mb, out cb)) { s.Add("Há frações que não são decimais exatos. Para multiplicar frações, use a ferramenta Operação com duas frações."); return s; }
            string multiplicador = mb.ToString(System.Globalization.CultureInfo.InvariantCulture);
            // The multiplier's length sets how many partial products are shown, so it is capped at
            // 15 digits, and the top factor at 30.
            if (multiplicador.Length > 15 || ma.ToString(System.Globalization.CultureInfo.InvariantCulture).Length > 30) { s.Add("Os números são longos demais para mostrar a conta armada."); return s; }
            // These two numbers are not padded to the same count of decimals, so their commas may
            // not line up.
            ArmarConta(s, new List<string> { Dec(ma, ca), Dec(mb, cb) }, "×");
            if (ca + cb > 0)
                s.Add("Primeiro, multiplica como se não houvesse vírgulas: " + ma + " × " + mb + ".");
            var parciais = new List<BigInteger>();
            // There is one partial product per digit of the multiplier, taken from the right and
            // shifted k places. For 123 × 45: 123 × 5 = 615, then 123 × 4 = 492 shifted one place
            // to 4920, and 615 + 4920 = 5535.
            for (int k = 0; k < multiplicador.Length; k++)
            {
                int d = Digito(multiplicador, k);
                BigInteger parcial = ma * d;
                BigInteger valor = parcial * BigInteger.Pow(10, k);
                parciais.Add(valor);
                s.Add("Multiplica " + ma + " pelo " + d + " das " + Casa(k, 0) + ": " + ma + " × " + d + " = " + parcial +
                    (k > 0 ? "; deslocado " + k + (k == 1 ? " casa" : " casas") + " para a esquerda, vale " + valor : "") + ".");
            }
            // The total is computed directly and equals the sum of the shifted partial products.
            BigInteger total = ma * mb;
            if (parciais.Count > 1) s.Add("Soma dos resultados parciais: " + string.Join(" + ", parciais.Select(x => x.ToString(System.Globalization.CultureInfo.InvariantCulture)).ToArray()) + " = " + total + ".");
            // The product has as many decimals as both factors together. For 1,2 × 0,3, 12 × 3 =
            // 36 and two places give 0,36.
            if (ca + cb > 0)
                s.Add("Os fatores têm juntos " + (ca + cb) + " casa" + (ca + cb == 1 ? "" : "s") + " decimais; então o resultado também tem: " + Dec(total, ca + cb) + ".");
            s.Add("Resultado: " + Num(p));
            return s;
        }

        /// <summary>
        /// Narrates the division by long division ("método da chave"). It moves any decimals into
        /// whole numbers, works through the digits, then continues into decimal places until the
        /// remainder is zero, a remainder repeats, or 12 decimals are reached.
        /// </summary>
        static Saida Dividir(Valor va, Valor vb)
        {
            Racional a = Exato(va), b = Exato(vb);
            if (b.EhZero) throw new ErroCalculo("Divisão por zero. Nenhum número pode ser dividido por zero.");
            Racional q = a / b;
            var s = new Saida();
            s.Add(Num(a) + " ÷ " + (b.Sinal < 0 ? "(" + Num(b) + ")" : Num(b)) + " = " + Saida.F(Valor.De(q)), "Quociente: " + Fala(Saida.F(Valor.De(q))));
            if (!q.EhInteiro) s.Linhas.Add(Formatacao.DecimalExato(q));
            if (!q.EhInteiro) s.Add("Em fração: " + Fracoes.Texto(q), "Em fração: " + Fracoes.Fala(q));
            // The integer quotient and remainder use absolute values, so −7 ÷ 2 reports quotient 3
            // and remainder 1. The line is inserted at index 1 so it comes right after the
            // headline.
            if (a.EhInteiro && b.EhInteiro)
            {
                BigInteger qi = BigInteger.Divide(BigInteger.Abs(a.Num), BigInteger.Abs(b.Num));
                BigInteger ri = BigInteger.Abs(a.Num) - qi * BigInteger.Abs(b.Num);
                s.Linhas.Insert(1, new Matematica.Linha("Divisão inteira: quociente " + qi + " e resto " + ri + (ri.IsZero ? " (divisão exata)" : "") + ".", "Quociente inteiro " + qi + ", resto " + ri));
            }
            // This is set after the Insert, so the first two lines are the headline and the line
            // placed second: the integer division when both operands are integers, otherwise the
            // exact-decimal line when the quotient is not whole.
            s.LinhasFaladas = 2;
            if (a.Sinal < 0 || b.Sinal < 0)
                s.Add("Regra de sinais: sinais iguais dão resultado positivo; sinais diferentes dão negativo. Abaixo, a conta sem os sinais.");
            BigInteger ma, mb;
            int ca, cb;
            if (!ParaDecimal(a.Abs(), out ma, out ca) || !ParaDecimal(b.Abs(), out mb, out cb)) { s.Add("Há frações que não são decimais exatos. Para dividir frações, use a ferramenta Operação com duas frações."); return s; }
            // Scaling both numbers by the same power of ten keeps the quotient. For 1,5 ÷ 0,25: 15
            // (one place) and 25 (two places) are scaled to two places, giving 150 ÷ 25.
            int casas = Math.Max(ca, cb);
            BigInteger N = ma * BigInteger.Pow(10, casas - ca);
            BigInteger D = mb * BigInteger.Pow(10, casas - cb);
            if (casas > 0) s.Add("Para tirar as vírgulas, multiplica o dividendo e o divisor por " + BigInteger.Pow(10, casas) + ": a conta fica " + N + " ÷ " + D + ", com o mesmo resultado.");
            string n = N.ToString(System.Globalization.CultureInfo.InvariantCulture);
            if (n.Length > 30 || D.ToString(System.Globalization.CultureInfo.InvariantCulture).Length > 15) { s.Add("Os números são longos demais para mostrar a conta armada."); return s; }
            s.Add("Método da chave: " + N + " ÷ " + D + ".");
            int i = 0;
            BigInteger resto = BigInteger.Zero;
            // Takes leading digits until the number is at least D. For 150 ÷ 25, 1 and 15 are too
            // small, so all three digits are taken. For 10 ÷ 3, "10" is taken.
            while (i < n.Length)
            {
                resto = resto * 10 + (n[i] - '0');
                i++;
                if (resto >= D) break;
            }
            // If all digits are used and the number is still smaller than D, then N < D, the
            // integer quotient is 0, and resto equals N.
            if (resto < D)
            {
                s.Add(resto + " é menor que " + D + ": o quociente inteiro é 0 e o resto é " + resto + ".");
            }
            else
            {
                BigInteger primeiroQuociente = resto / D;
                resto = resto - primeiroQuociente * D;
                // resto has already been replaced by the remainder, so resto + primeiroQuociente ×
                // D rebuilds the number that was taken, for the message.
                s.Add("Pega " + (resto + primeiroQuociente * D) + (i > 1 ? ", os " + i + " primeiros algarismos, porque é o primeiro número que dá para dividir por " + D : "") + ". " + (resto + primeiroQuociente * D).ToString()
                    + " ÷ " + D + " = " + primeiroQuociente + ", porque " + primeiroQuociente + " × " + D + " = " + (primeiroQuociente * D) + "; subtraindo, sobra " + resto + ".");
                // Each remaining digit is brought down onto the current remainder. A step whose
                // quotient is 0 is still narrated, because it puts a 0 in the quotient.
                while (i < n.Length)
                {
                    int y = n[i] - '0';
                    i++;
                    BigInteger baixado = resto * 10 + y;
                    BigInteger q2 = baixado / D;
                    s.Add("Baixa o " + y + ": fica " + baixado + ". " + baixado + " ÷ " + D + " = " + q2 + (q2.IsZero ? " (não dá: põe 0 no quociente)" : ", porque " + q2 + " × " + D + " = " + (q2 * D)) +
                        "; sobra " + (baixado - q2 * D) + ".");
                    resto = baixado - q2 * D;
                }
            }
            // The integer quotient is recomputed directly, and the remainder from the loop equals
            // N mod D. Since N / D equals |a| / |b|, the check holds for the scaled numbers.
            BigInteger qk = N / D;
            s.Add("Quociente inteiro: " + qk + "; resto: " + resto + ".");
            s.Add("Prova real: " + D + " × " + qk + " + " + resto + " = " + (D * qk + resto) + ".");
            if (!resto.IsZero)
            {
                s.Add("Como sobrou resto, coloca a vírgula no quociente e acrescenta um zero ao resto para continuar:");
                // Continues into decimals by appending a zero to the remainder, for at most 12
                // digits. A remainder seen before means the digits repeat from there. For 10 ÷ 3,
                // the remainder 1 gives 10 ÷ 3 = 3 with 1 left over, which repeats, so the output
                // is "3,3…".
                var vistos = new Dictionary<BigInteger, int>();
                var decimais = new System.Text.StringBuilder();
                BigInteger r = resto;
                while (!r.IsZero && decimais.Length < 12)
                {
                    if (vistos.ContainsKey(r)) { s.Add("O resto " + r + " já apareceu antes: os algarismos vão se repetir para sempre. É uma dízima periódica."); break; }
                    vistos[r] = decimais.Length;
                    BigInteger rr = r * 10;
                    BigInteger qq = rr / D;
                    decimais.Append(qq.ToString(System.Globalization.CultureInfo.InvariantCulture));
                    s.Add("  " + rr + " ÷ " + D + " = " + qq + "; sobra " + (rr - qq * D) + ".");
                    r = rr - qq * D;
                }
                // The ellipsis appears whenever the loop stops with a nonzero remainder, either
                // because a remainder repeated or because the 12-digit cap was reached.
                s.Add("Quociente com casas decimais: " + qk + "," + decimais.ToString() + (r.IsZero ? "" : "…"));
            }
            return s;
        }
    }
}
