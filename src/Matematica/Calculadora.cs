/*
 * Turns one typed line into a ResultadoCalculo, either as a real-number calculation (CalcularReal)
 * or as an integer one for the programmer mode (CalcularInteiro). Both paths clean the text with
 * Limpar, may split off a leading "name =" assignment, parse and evaluate the rest, and then set
 * the context's Ans and, for an assignment, its Variaveis entry. The real path first rewrites "p%
 * de x" into a product and sends the five command words to ComandoEspecial. ComandoEspecial
 * evaluates its arguments through AvaliarCampo, so it leaves Ans alone. Fatoracao and Divisores
 * turn a list of (base, exponent) pairs into text and into the sorted list of divisors.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Numerics;
using System.Text;
using System.Text.RegularExpressions;
using CalculadoraAcessivel.Ferramentas;

namespace CalculadoraAcessivel.Matematica
{
    /// <summary>Fachada que junta as peças: lê uma expressão, calcula e devolve a explicação falada e desenhada.</summary>
    public static class Calculadora
    {
        /// <summary>
        /// Group 1 is a name that starts with a letter or underscore and goes on with letters,
        /// decimal digits or underscores; group 2 is everything after the "=". Because the name
        /// must sit right before the "=", "2 + x = 5" does not match.
        /// </summary>
        private static readonly Regex Atribuicao = new Regex(
            @"^\s*([\p{L}_][\p{L}\p{Nd}_]*)\s*=\s*(.+)$", RegexOptions.CultureInvariant);
        /// <summary>
        /// Group 1 keeps an optional "name = " prefix, and group 2 is everything before the first
        /// "%" that is followed by "de" or "of". With IgnoreCase, "20% DE 350" also matches.
        /// </summary>
        private static readonly Regex PorcentagemDe = new Regex(
            @"^\s*((?:[\p{L}_][\p{L}\p{Nd}_]*\s*=\s*)?)(.+?)\s*%\s*(?:de|of)\s+(.+)$", RegexOptions.CultureInvariant | RegexOptions.IgnoreCase);
        /// <summary>
        /// The greedy (.*) normally swallows the closing parenthesis as well, so the optional "\)?"
        /// matches nothing and RemoverFechoComando strips it later. The names carry no accents
        /// because matching is done on the output of Texto.SemAcentos.
        /// </summary>
        private static readonly Regex Comando = new Regex(
            @"^\s*(fatorar|fatorizar|primo|divisores|simplificar)\s*\((.*)\)?\s*$",
            RegexOptions.CultureInvariant | RegexOptions.IgnoreCase);

        /// <summary>
        /// Null becomes "". Each trailing "=" is removed together with the spaces before it, so "5
        /// + 5 = =" becomes "5 + 5".
        /// </summary>
        public static string Limpar(string expressao)
        {
            var s = (expressao ?? "").Trim();
            while (s.EndsWith("=", StringComparison.Ordinal))
                s = s.Substring(0, s.Length - 1).TrimEnd();
            return s;
        }

        /// <summary>
        /// The steps run in a fixed order: the percentage rewrite, then the command check, then the
        /// assignment split. This lets "x = 20% de 350" keep its prefix so that the assignment
        /// split can still see it.
        /// </summary>
        public static ResultadoCalculo CalcularReal(string expressao, ContextoReal c, bool preferirFracao)
        {
            var s = Limpar(expressao);
            if (s.Length == 0)
                throw new ErroCalculo("A expressão está vazia.");

            // "20% de 350" → "(20)*(350)/100" (também vale "20% of 350"); "x = 20% de 350" → "x = (20)*(350)/100".
            var pct = PorcentagemDe.Match(s);
            // Everything before the "%" becomes the percentage, so "5+20% de 100" becomes
            // "(5+20)*(100)/100", which is 25.
            if (pct.Success)
                s = pct.Groups[1].Value + "(" + pct.Groups[2].Value + ")*(" + pct.Groups[3].Value + ")/100";

            // The command argument also comes from the accent-stripped text. The name is
            // lowercased so that it matches the switch labels in ComandoEspecial.
            var cmd = Comando.Match(Texto.SemAcentos(s));
            if (cmd.Success)
                return ComandoEspecial(cmd.Groups[1].Value.ToLowerInvariant(),
                    RemoverFechoComando(cmd.Groups[2].Value), c);

            string nomeGuardar = null;
            var m = Atribuicao.Match(s);
            if (m.Success)
            {
                // The name is normalised before the reserved-name check and before it is stored.
                // The error message still shows the name as it was typed.
                nomeGuardar = Texto.Normalizar(m.Groups[1].Value);
                if (AvaliadorReal.NomeReservado(nomeGuardar))
                    throw new ErroCalculo("'" + m.Groups[1].Value + "' é o nome de uma função ou constante da calculadora. " +
                        "Escolha outro nome para a variável.");
                s = m.Groups[2].Value;
            }

            var arvore = Sintaxe.Analisar(s, false, 10, null);
            var valor = AvaliadorReal.Avaliar(arvore, c);
            var r = Formatacao.Formatar(valor, preferirFracao);
            // Ans and the variable change only after parsing, evaluation and formatting have all
            // succeeded. If any step throws, the earlier Ans and variables stay as they were.
            c.Ans = valor;
            if (nomeGuardar != null)
            {
                c.Variaveis[nomeGuardar] = valor;
                // Inserted at index 0, so this note comes before the details from Formatar.
                r.Detalhes.Insert(0, new Linha("Guardado na variável " + nomeGuardar + ".",
                    "Guardado na variável " + nomeGuardar));
            }
            return r;
        }

        /// <summary>Avalia uma expressão isolada, como valor de um campo (modo científico). Não mexe no Ans.</summary>
        public static Valor AvaliarCampo(string expressao, ContextoReal c)
        {
            // Uses the same parse call as CalcularReal but skips the percentage, command and
            // assignment handling.
            var s = Limpar(expressao);
            if (s.Length == 0)
                throw new ErroCalculo("Campo vazio.");
            return AvaliadorReal.Avaliar(Sintaxe.Analisar(s, false, 10, null), c);
        }

        /// <summary>
        /// Has the same shape as CalcularReal but without the percentage rewrite or commands.
        /// Parsing depends on c.Base.
        /// </summary>
        public static ResultadoCalculo CalcularInteiro(string expressao, ContextoInteiro c)
        {
            var s = Limpar(expressao);
            if (s.Length == 0)
                throw new ErroCalculo("A expressão está vazia.");

            string nomeGuardar = null;
            var m = Atribuicao.Match(s);
            if (m.Success)
            {
                nomeGuardar = Texto.Normalizar(m.Groups[1].Value);
                // Besides the function names, "ans" and "resp" are reserved in this mode.
                if (AvaliadorInteiro.Funcoes.Contains(nomeGuardar) || nomeGuardar == "ans" || nomeGuardar == "resp")
                    throw new ErroCalculo("'" + m.Groups[1].Value + "' é o nome de uma função. Escolha outro nome para a variável.");
                // In base 16, a name such as "abc" made only of hex digits is rejected, because,
                // as the message says, it would be read as a number.
                if (c.Base == 16 && Sintaxe.SoDigitosHex(nomeGuardar))
                    throw new ErroCalculo("Na base hexadecimal, '" + nomeGuardar +
                        "' seria um número. Escolha um nome com outras letras.");
                s = m.Groups[2].Value;
            }

            // Ajustado is reset before evaluation so that the check below reports an overflow from
            // this expression only. The flag is set during the Avaliar or Formatar steps.
            c.Ajustado = false;
            // The callback lets the parser ask whether a name is known in this context, meaning
            // its variables or functions.
            var arvore = Sintaxe.AnalisarInteiro(s, c.Base, nome => AvaliadorInteiro.NomeConhecido(nome, c));
            var valor = AvaliadorInteiro.Avaliar(arvore, c);
            var r = AvaliadorInteiro.Formatar(valor, c);
            if (c.Ajustado)
                r.Detalhes.Insert(0, new Linha(
                    "Atenção: o valor não coube em " + c.Bits + " bits e foi ajustado (estouro).",
                    "Atenção: houve estouro; o valor foi ajustado para " + c.Bits + " bits"));
            c.Ans = valor;
            if (nomeGuardar != null)
            {
                c.Variaveis[nomeGuardar] = valor;
                // This is inserted at index 0 after the overflow warning, so the storage note ends
                // up first and the warning second.
                r.Detalhes.Insert(0, new Linha("Guardado na variável " + nomeGuardar + "."));
            }
            return r;
        }

        /// <summary>Os comandos aceitam argumento com ou sem o fecho: "divisores(12" e "divisores(12)".</summary>
        private static string RemoverFechoComando(string argumento)
        {
            // Only one ")" is removed: "12) " becomes "12", "12" stays the same, and "(12))"
            // becomes "(12)".
            var a = argumento.Trim();
            if (a.EndsWith(")", StringComparison.Ordinal))
                a = a.Substring(0, a.Length - 1).TrimEnd();
            return a;
        }

        private static BigInteger InteiroDoTexto(string texto, ContextoReal c, string contexto)
        {
            // The argument is a full expression evaluated without touching Ans, so "fatorar(2^10)"
            // works. The contexto text is passed on to Valor.Inteiro.
            return AvaliarCampo(texto, c).Inteiro(contexto);
        }

        /// <summary>"2 × 3^2" (desenho) ou "2 × 3 ao quadrado" (fala).</summary>
        public static string Fatoracao(List<KeyValuePair<BigInteger, int>> fatores, bool falado)
        {
            // For example, [(2,3),(5,1)] gives "2^3 × 5" when drawn and "2 ao cubo, vezes 5" when
            // spoken; an exponent of 4 reads "elevado a 4".
            var partes = new List<string>();
            foreach (var f in fatores)
            {
                string texto = Formatacao.Inteiro(f.Key);
                if (falado)
                    partes.Add(f.Value == 1 ? texto : texto + (f.Value == 2 ? " ao quadrado" :
                        f.Value == 3 ? " ao cubo" : " elevado a " + f.Value));
                else
                    partes.Add(f.Value == 1 ? texto : texto + "^" + f.Value.ToString(CultureInfo.InvariantCulture));
            }
            return string.Join(falado ? ", vezes " : " × ", partes.ToArray());
        }

        /// <summary>Todos os divisores positivos a partir dos fatores, ou null se ultrapassarem o limite.</summary>
        public static List<BigInteger> Divisores(List<KeyValuePair<BigInteger, int>> fatores, int limite)
        {
            // The list starts as [1]. For each pair (p, e), every divisor built so far is
            // multiplied by p, p², …, p^e and the products are appended. For 12 = [(2,2),(3,1)]:
            // [1] → [1,2,4] → [1,2,4,3,6,12], which sorts to [1,2,3,4,6,12]. An empty factor list
            // gives [1].
            var lista = new List<BigInteger> { BigInteger.One };
            foreach (var f in fatores)
            {
                // antes is fixed before the inner loops so that products just appended are not
                // multiplied again by the same base.
                int antes = lista.Count;
                var potencia = BigInteger.One;
                for (int k = 1; k <= f.Value; k++)
                {
                    potencia *= f.Key;
                    for (int i = 0; i < antes; i++)
                    {
                        lista.Add(lista[i] * potencia);
                        // The size is checked after every append, so a list that is too large is
                        // abandoned early and null is returned.
                        if (lista.Count > limite)
                            return null;
                    }
                }
            }
            lista.Sort();
            return lista;
        }

        private static ResultadoCalculo ComandoEspecial(string comando, string argumento, ContextoReal c)
        {
            var r = new ResultadoCalculo();
            switch (comando)
            {
                case "fatorar":
                case "fatorizar":
                {
                    var n = InteiroDoTexto(argumento, c, "A fatoração");
                    // The check rejects -1, 0 and 1. Negative numbers are accepted and get a "-1
                    // ×" prefix.
                    if (BigInteger.Abs(n) < 2)
                        throw new ErroCalculo("Só números inteiros maiores que 1 podem ser fatorados.");
                    var fatores = Numeros.Fatorar(n);
                    string sinal = n.Sign < 0 ? "-1 × " : "";
                    r.Principal = Formatacao.Inteiro(n) + " = " + sinal + Fatoracao(fatores, false);
                    string sinalFala = n.Sign < 0 ? "menos 1 vezes " : "";
                    r.FalaPrincipal = Formatacao.Falavel(Formatacao.Inteiro(n)) + " é igual a " + sinalFala +
                        Fatoracao(fatores, true);
                    // A single pair with exponent 1 means |n| is its own only factor.
                    if (fatores.Count == 1 && fatores[0].Value == 1)
                        r.Detalhes.Add(new Linha(Formatacao.Inteiro(BigInteger.Abs(n)) + " é um número primo."));
                    // The trace starts at |n| and divides by each base as many times as its
                    // exponent. For 12 it gives "12 ÷ 2 = 6; 6 ÷ 2 = 3; 3 ÷ 3 = 1". It stops after
                    // 40 divisions in total.
                    var atual = BigInteger.Abs(n);
                    int passos = 0;
                    var sb = new StringBuilder("Divisões sucessivas: ");
                    foreach (var f in fatores)
                        for (int e = 0; e < f.Value && passos < 40; e++, passos++)
                        {
                            var prox = atual / f.Key;
                            sb.Append(Formatacao.Inteiro(atual)).Append(" ÷ ").Append(Formatacao.Inteiro(f.Key))
                              .Append(" = ").Append(Formatacao.Inteiro(prox)).Append("; ");
                            atual = prox;
                        }
                    // The line is added only if the trace reached 1, so a trace cut short by the
                    // 40-step limit is left out. TrimEnd drops the last "; " before the period.
                    if (atual.IsOne)
                        r.Detalhes.Add(new Linha(sb.ToString().TrimEnd(' ', ';') + "."));
                    r.DetalhesFalados = 0;
                    break;
                }
                case "primo":
                {
                    var n = InteiroDoTexto(argumento, c, "O teste de número primo");
                    // Zero, one and negative numbers get an answer instead of an error.
                    if (n < 2)
                        r.Principal = Formatacao.Inteiro(n) + " não é primo: os números primos são inteiros maiores que 1.";
                    else if (Numeros.EhPrimo(n))
                        r.Principal = Formatacao.Inteiro(n) + " é primo: só é divisível por 1 e por ele mesmo.";
                    else
                    {
                        r.Principal = Formatacao.Inteiro(n) + " não é primo.";
                        // Factoring is tried only when Numeros.Algarismos(n) is at most 40. The
                        // smallest divisor reported is the first pair's base, so it depends on the
                        // order in which Numeros.Fatorar returns factors.
                        if (Numeros.Algarismos(n) <= 40)
                        {
                            var fatores = Numeros.Fatorar(n);
                            r.Detalhes.Add(new Linha("Fatoração: " + Formatacao.Inteiro(n) + " = " + Fatoracao(fatores, false),
                                "Fatoração: " + Fatoracao(fatores, true)));
                            r.Detalhes.Add(new Linha("Menor divisor maior que 1: " + Formatacao.Inteiro(fatores[0].Key) + "."));
                        }
                    }
                    r.FalaPrincipal = Formatacao.Falavel(r.Principal);
                    r.DetalhesFalados = 1;
                    break;
                }
                case "divisores":
                {
                    // The sign is dropped, so divisores(-12) lists the divisors of 12. The value 1
                    // is handled apart, without calling Numeros.Fatorar.
                    var n = BigInteger.Abs(InteiroDoTexto(argumento, c, "A lista de divisores"));
                    if (n.IsZero)
                        throw new ErroCalculo("Zero tem infinitos divisores.");
                    var lista = n.IsOne
                        ? new List<BigInteger> { BigInteger.One }
                        : Divisores(Numeros.Fatorar(n), 5000);
                    if (lista == null)
                        throw new ErroCalculo("Este número tem mais de 5000 divisores; a lista seria longa demais.");
                    var textos = new List<string>();
                    var soma = BigInteger.Zero;
                    foreach (var d in lista)
                    {
                        textos.Add(Formatacao.Inteiro(d));
                        soma += d;
                    }
                    r.Principal = "Divisores de " + Formatacao.Inteiro(n) + ": " + string.Join("; ", textos.ToArray());
                    r.FalaPrincipal = "Divisores de " + Formatacao.Falavel(Formatacao.Inteiro(n)) + ": " +
                        string.Join(", ", textos.ToArray());
                    r.Detalhes.Add(new Linha("Quantidade de divisores: " + lista.Count.ToString(CultureInfo.InvariantCulture) + "."));
                    r.Detalhes.Add(new Linha("Soma dos divisores: " + Formatacao.Inteiro(soma) + "."));
                    // semProprio is the sum of the proper divisors. For 6, 12 - 6 = 6, so 6 is
                    // perfect. For 12, 28 - 12 = 16 > 12, so 12 is abundant. For 8 and for 1, the
                    // value falls below n, so they are deficient.
                    var semProprio = soma - n;
                    string classe = semProprio == n ? "perfeito (a soma dos divisores próprios é igual a ele)"
                        : semProprio > n ? "abundante" : "deficiente";
                    r.Detalhes.Add(new Linha("Número " + classe + "."));
                    r.DetalhesFalados = 1;
                    break;
                }
                case "simplificar":
                {
                    // Exactly two parts are required, so "12" and "12/18/3" are both rejected.
                    // Each part is evaluated as its own expression: "12/18" gives 12 and 18.
                    var partes = argumento.Split(new[] { '/', '÷', ':' });
                    if (partes.Length != 2)
                        throw new ErroCalculo("Escreva a fração com uma barra, por exemplo simplificar(12/18).");
                    var num = InteiroDoTexto(partes[0], c, "O numerador");
                    var den = InteiroDoTexto(partes[1], c, "O denominador");
                    if (den.IsZero)
                        throw new ErroCalculo("O denominador não pode ser zero.");
                    // This case returns the result of Fracoes.Simplificar directly instead of
                    // filling r.
                    return Fracoes.Simplificar(num, den);
                }
                default:
                    throw new ErroCalculo("Comando desconhecido.");
            }
            return r;
        }
    }
}
