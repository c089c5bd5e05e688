/*
 * Builds the scientific tool catalogue: equations, linear systems and matrices, statistics,
 * complex numbers, financial maths and unit conversions. Each tool is a Ferramenta with a
 * category, name, description, ordered input fields and a calculation delegate. Each delegate
 * reads its inputs from Entradas by field position, in the same order as the Campo list, and
 * returns a Saida of result lines, some with a spoken variant. Equations up to degree two,
 * systems, matrices and conversions work in Valor so fractions stay exact; the cubic, regression,
 * complex and finance tools work in double. Invalid input is reported by throwing ErroCalculo.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using CalculadoraAcessivel.Matematica;

namespace CalculadoraAcessivel.Ferramentas
{
    internal static class FerramentasCientificas
    {
        /// <summary>
        /// Packs the parts into a Ferramenta. The position of each Campo in campos is the index the
        /// delegate later passes to e.V, e.N, e.T, e.Op or e.Lista, so reordering fields means
        /// renumbering the reads.
        /// </summary>
        private static Ferramenta Nova(string categoria, string nome, string descricao,
                                       Func<Entradas, Saida> calcular, params Campo[] campos)
        {
            return new Ferramenta { Categoria = categoria, Nome = nome, Descricao = descricao, Calcular = calcular, Campos = campos };
        }

        /// <summary>
        /// Both overloads forward to Saida.F, so every tool here formats numbers the same way
        /// whether it holds a Valor or a double.
        /// </summary>
        private static string F(Valor v) { return Saida.F(v); }
        private static string F(double v) { return Saida.F(v); }

        /// <summary>
        /// Creates a new list on every call; the order of the Add calls is the order the tools
        /// appear in, grouped by category.
        /// </summary>
        public static List<Ferramenta> Lista()
        {
            var lista = new List<Ferramenta>();

            // ================= EQUAÇÕES =================
            lista.Add(Nova("Equações", "Equação do 1º grau (ax + b = 0)",
                "Resolve a equação ax + b = 0. A solução é x = -b/a.",
                e =>
                {
                    // Coefficients are kept as Valor so the division stays exact: 2x + 3 = 0 gives
                    // x = -3/2, not a rounded decimal.
                    Valor a = e.V(0), b = e.V(1);
                    var s = new Saida();
                    // With a zero there is no division. If b is also zero every x satisfies 0 = 0,
                    // otherwise b = 0 is a contradiction. Either way the method returns before
                    // Valor.Dividir could divide by zero.
                    if (a.EhZero)
                    {
                        s.Add(b.EhZero
                            ? "Qualquer número é solução (equação indeterminada: 0 = 0)."
                            : "Não há solução (equação impossível: " + F(b) + " = 0).");
                        return s;
                    }
                    Valor x = Valor.Dividir(Valor.Negar(b), a);
                    s.Add("x = " + F(x));
                    // The fraction line is added only for an exact, non-integer result. x = -3/2
                    // gets "Em fração"; x = 4 does not.
                    if (x.EhExato && !x.Exato.EhInteiro)
                        s.Add("Em fração: x = " + Fracoes.Texto(x.Exato), "Em fração: " + Fracoes.Fala(x.Exato));
                    s.Add("Conta: x = -(" + F(b) + ") ÷ " + F(a));
                    s.LinhasFaladas = 2;
                    return s;
                },
                Campo.N("a", "Coeficiente de x."),
                Campo.N("b", "Termo independente.")));

            // Segundo is passed as a method group and reads fields a, b, c by positions 0 to 2.
            lista.Add(Nova("Equações", "Equação do 2º grau (ax² + bx + c = 0)",
                "Resolve pela fórmula de Bhaskara: delta = b² - 4ac e x = (-b ± raiz de delta) / 2a. Mostra raízes reais ou complexas, vértice, soma e produto.",
                Segundo,
                Campo.N("a", "Coeficiente de x², diferente de zero."),
                Campo.N("b", "Coeficiente de x."),
                Campo.N("c", "Termo independente.")));

            lista.Add(Nova("Equações", "Equação do 3º grau (ax³ + bx² + cx + d = 0)",
                "Resolve a equação cúbica pelo método de Cardano e pelo método trigonométrico, mostrando as raízes reais e complexas.",
                Terceiro,
                Campo.N("a", "Coeficiente de x³, diferente de zero."),
                Campo.N("b", "Coeficiente de x²."),
                Campo.N("c", "Coeficiente de x."),
                Campo.N("d", "Termo independente.")));

            // ================= SISTEMAS =================
            lista.Add(Nova("Sistemas e matrizes", "Sistema linear 2×2",
                "Resolve a₁x + b₁y = c₁ e a₂x + b₂y = c₂ pela regra de Cramer, com resultado exato em frações.",
                e => Sistema(new[] { new[] { e.V(0), e.V(1), e.V(2) }, new[] { e.V(3), e.V(4), e.V(5) } }),
                Campo.N("a₁", "Coeficiente de x na primeira equação."),
                Campo.N("b₁", "Coeficiente de y na primeira equação."),
                Campo.N("c₁", "Resultado da primeira equação."),
                Campo.N("a₂", "Coeficiente de x na segunda equação."),
                Campo.N("b₂", "Coeficiente de y na segunda equação."),
                Campo.N("c₂", "Resultado da segunda equação.")));

            // Each of the three text fields holds one whole equation, so the augmented matrix is
            // built row by row from the field lists.
            lista.Add(Nova("Sistemas e matrizes", "Sistema linear 3×3",
                "Resolve um sistema de três equações com x, y e z. Em cada campo, digite os quatro números da equação: coeficientes de x, y, z e o resultado.",
                e =>
                {
                    var aum = new Valor[3][];
                    for (int i = 0; i < 3; i++)
                    {
                        var n = e.Lista(i);
                        // A row must have exactly four entries, three coefficients and the
                        // constant. "2 1 -1" is rejected with the equation number i + 1.
                        if (n.Count != 4)
                            throw new ErroCalculo("A equação " + (i + 1) + " precisa de 4 números: coeficientes de x, y, z e o resultado.");
                        // The list is copied into a new array, so Sistema can clone and rearrange
                        // rows without touching what Entradas returned.
                        aum[i] = n.ToArray();
                    }
                    return Sistema(aum);
                },
                Campo.T("Equação 1", "Quatro números: a, b, c e d de ax + by + cz = d. Exemplo: 2 1 -1 8."),
                Campo.T("Equação 2", "Quatro números, separados por espaço ou ponto e vírgula."),
                Campo.T("Equação 3", "Quatro números, separados por espaço ou ponto e vírgula.")));

            // Matrizes reads field 1 as the option index: 0 is analysis of A, and 1, 2, 3 are sum,
            // difference and product.
            lista.Add(Nova("Sistemas e matrizes", "Matrizes",
                "Determinante, inversa, transposta, traço e posto de uma matriz, ou soma, subtração e produto de duas matrizes. Separe as linhas com ponto e vírgula e os números com espaço: 1 2; 3 4.",
                Matrizes,
                Campo.T("Matriz A", "Linhas separadas por ponto e vírgula; números da linha separados por espaço. Exemplo: 1 2; 3 4."),
                Campo.O("Operação", "O que fazer com as matrizes.",
                        "Analisar A (determinante, inversa...)", "A + B", "A − B", "A × B"),
                Campo.T("Matriz B (se precisar)", "Só para soma, subtração e produto.")));

            // ================= ESTATÍSTICA =================
            lista.Add(Nova("Estatística", "Estatística de uma lista",
                "Média, mediana, moda, mínimo, máximo, amplitude, variância, desvio padrão, coeficiente de variação e quartis de uma lista de números.",
                Estatisticas,
                Campo.T("Dados", "Números separados por ponto e vírgula ou espaço. Exemplo: 4; 8; 15; 16; 23; 42.")));

            lista.Add(Nova("Estatística", "Regressão linear e correlação",
                "Encontra a reta y = ax + b que melhor se ajusta aos pontos e o coeficiente de correlação de Pearson.",
                Regressao,
                Campo.T("Valores de x", "Números separados por ponto e vírgula."),
                Campo.T("Valores de y", "Um valor de y para cada x, na mesma ordem.")));

            // ================= COMPLEXOS =================
            lista.Add(Nova("Números complexos", "Operações com números complexos",
                "Com z₁ = a + bi e z₂ = c + di, calcula soma, diferença, produto, quociente, módulo, argumento, conjugado e forma polar.",
                Complexos,
                Campo.N("a (parte real de z₁)", "Parte real do primeiro número."),
                Campo.N("b (parte imaginária de z₁)", "Parte imaginária do primeiro número."),
                Campo.N("c (parte real de z₂)", "Parte real do segundo número.", "0"),
                Campo.N("d (parte imaginária de z₂)", "Parte imaginária do segundo número.", "0")));

            // ================= FINANCEIRA =================
            lista.Add(Nova("Matemática financeira", "Juros simples",
                "Juros = capital × taxa × tempo. Montante = capital + juros. A taxa e o tempo devem usar o mesmo período (mês com mês, ano com ano).",
                e =>
                {
                    // The rate is typed as a percentage and divided by 100. Capital 1000, rate 2
                    // and time 3 give i = 0.02, juros = 1000 × 0.02 × 3 = 60 and montante 1060.
                    double c = e.N(0), i = e.N(1) / 100.0, t = e.NaoNeg(2);
                    double juros = c * i * t;
                    var s = new Saida();
                    s.Add("Juros", juros);
                    s.Add("Montante", c + juros);
                    // The explanation line shows the rate already converted, so 2% appears as 0.02
                    // in the product.
                    s.Add("Conta: " + F(c) + " × " + F(i) + " × " + F(t));
                    s.LinhasFaladas = 2;
                    return s;
                },
                Campo.N("Capital", "Valor inicial."),
                Campo.N("Taxa (% por período)", "Só o número. Exemplo: 2 para 2% ao mês."),
                Campo.N("Tempo (períodos)", "Quantidade de meses, anos etc.")));

            lista.Add(Nova("Matemática financeira", "Juros compostos",
                "Montante = capital × (1 + taxa) elevado ao tempo. Opcionalmente, soma um depósito fixo em cada período.",
                e =>
                {
                    double c = e.N(0), i = e.N(1) / 100.0, t = e.NaoNeg(2);
                    // The deposit field is optional: an empty field counts as no deposit and skips
                    // the annuity term below.
                    double dep = e.Vazio(3) ? 0 : e.N(3);
                    double fator = Math.Pow(1 + i, t);
                    // Deposits grow as an annuity, dep × ((1 + i)^t − 1) / i. With a zero rate
                    // that formula would divide by zero, so the sum is simply dep × t. Example:
                    // capital 1000, 10%, 2 periods, deposit 100 gives fator 1.21 and montante 1210
                    // + 210 = 1420.
                    double montante = c * fator + (dep != 0 ? (i == 0 ? dep * t : dep * (fator - 1) / i) : 0);
                    // Total invested counts capital plus every deposit. In the example it is 1000
                    // + 200 = 1200, so juros is 220.
                    double investido = c + dep * t;
                    var s = new Saida();
                    s.Add("Montante", montante);
                    s.Add("Juros", montante - investido);
                    s.Add("Total investido", investido);
                    s.Add("Fator de correção", fator);
                    // The growth over all periods together is (fator − 1) × 100; the example gives
                    // 21%.
                    s.Add("Taxa equivalente no total do período: " + F((fator - 1) * 100) + "%");
                    s.LinhasFaladas = 2;
                    return s;
                },
                Campo.N("Capital", "Valor inicial."),
                Campo.N("Taxa (% por período)", "Só o número."),
                Campo.N("Tempo (períodos)", "Quantidade de períodos."),
                Campo.N("Depósito por período (opcional)", "Valor depositado ao fim de cada período. Deixe vazio se não houver.")));

            lista.Add(Nova("Matemática financeira", "Financiamento (tabela Price)",
                "Calcula a parcela fixa de um financiamento: parcela = valor × taxa ÷ (1 - (1 + taxa) elevado a menos n).",
                e =>
                {
                    // Value and rate are read with different Entradas methods, e.Pos for the first
                    // and e.NaoNeg for the second. The rate percentage is divided by 100.
                    double v = e.Pos(0), i = e.NaoNeg(1) / 100.0;
                    // The instalment count is read as an integer within the bounds 1 and 1200 that
                    // are passed in, so n is at least 1 and v / n below is defined.
                    int n = e.IntPequeno(2, 1, 1200);
                    // Price formula v × i / (1 − (1 + i)^−n). A zero rate would make the
                    // denominator zero, so the loan is split evenly. Example: 1000 at 1% over 12
                    // gives about 88.85 per instalment.
                    double prestacao = i == 0 ? v / n : v * i / (1 - Math.Pow(1 + i, -n));
                    var s = new Saida();
                    s.Add("Parcela", prestacao);
                    s.Add("Total pago", prestacao * n);
                    s.Add("Total de juros", prestacao * n - v);
                    // The amortisation schedule is shown only for up to 360 instalments and a
                    // positive rate, and it lists at most the first 12 rows.
                    if (n <= 360 && i > 0)
                    {
                        double saldo = v;
                        for (int k = 1; k <= Math.Min(n, 12); k++)
                        {
                            // Each period's interest is charged on the current balance; the rest
                            // of the fixed instalment repays principal, so interest falls and
                            // amortisation rises period by period.
                            double jurosP = saldo * i, amort = prestacao - jurosP;
                            saldo -= amort;
                            // Math.Max(0, saldo) keeps a tiny negative balance left by
                            // floating-point rounding from being displayed.
                            s.Add("Parcela " + k + ": juros " + F(jurosP) + ", amortização " + F(amort) + ", saldo devedor " + F(Math.Max(0, saldo)) + ".");
                        }
                        if (n > 12) s.Add("(Mostradas as 12 primeiras parcelas.)");
                    }
                    s.LinhasFaladas = 2;
                    return s;
                },
                Campo.N("Valor financiado", "Valor emprestado."),
                Campo.N("Taxa (% por período)", "Taxa de juros de cada parcela, normalmente ao mês."),
                Campo.N("Número de parcelas", "Quantidade de pagamentos.")));

            // ================= CONVERSÕES =================
            lista.Add(Nova("Conversões", "Conversão de ângulos",
                "Converte entre graus, radianos, grados e voltas.",
                e =>
                {
                    // Every unit is first turned into degrees, and all outputs are derived from
                    // that one value. Option order is 0 graus, 1 radianos, 2 grados, 3 voltas.
                    Valor v = e.V(0);
                    Valor graus;
                    switch (e.Op(1))
                    {
                        // Radians go through doubles and π, so exactness is lost. Grados (× 9/10)
                        // and voltas (× 360) stay exact Valor products.
                        case 1: graus = Valor.De(v.D / Math.PI * 180); break;
                        case 2: graus = Valor.Multiplicar(v, Valor.Fracao(9, 10)); break;
                        case 3: graus = Valor.Multiplicar(v, Valor.De(360)); break;
                        default: graus = v; break;
                    }
                    var s = new Saida();
                    ConversaoExata(s, "Graus", graus, "°");
                    s.Add("Radianos (aproximado)", graus.D / 180 * Math.PI);
                    // Degrees over 180 give the radian value as a multiple of π. 45° becomes 1/4,
                    // shown as "(1/4)π"; an inexact value is shown with "≈".
                    Valor radEmPi = Valor.Dividir(graus, Valor.De(180));
                    string pi = radEmPi.EhExato ? radEmPi.Exato.ToString() : "≈ " + F(radEmPi);
                    s.Add("Radianos em função de pi: (" + pi + ")π", "Radianos: " + Formatacao.Falavel(pi) + " vezes pi");
                    ConversaoExata(s, "Grados", Valor.Multiplicar(graus, Valor.Fracao(10, 9)), "");
                    ConversaoExata(s, "Voltas", Valor.Dividir(graus, Valor.De(360)), "");
                    // Dms throws ErroCalculo when the magnitude exceeds 10^12 degrees, and that
                    // error ends the whole conversion.
                    s.Add("Graus, minutos e segundos (segundos arredondados): " + Dms(graus.D));
                    s.LinhasFaladas = 2;
                    return s;
                },
                Campo.N("Valor", "O ângulo. Aceita expressões, como pi/4."),
                Campo.O("Unidade do valor", "A unidade em que o valor foi digitado.", "Graus", "Radianos", "Grados", "Voltas")));

            lista.Add(Nova("Conversões", "Graus, minutos e segundos",
                "Converte entre graus decimais e graus, minutos e segundos. Digite 30,2555 ou 30 15 20 (graus, minutos, segundos) ou 30°15'20\".",
                e =>
                {
                    string txt = e.T(0);
                    var s = new Saida();
                    // The regex takes degrees (group 1, optionally negative) and optional minutes
                    // (group 2) and seconds (group 3). Parts are separated by °, º, ′, ″, quotes
                    // or whitespace, and decimals may use a comma or a dot.
                    var partes = Regex.Match(txt, @"^\s*(-?\d+(?:[.,]\d+)?)\s*[°º\s]\s*(\d+(?:[.,]\d+)?)?\s*['′\s]?\s*(\d+(?:[.,]\d+)?)?\s*[""″]?\s*$");
                    // The text is read as degrees-minutes-seconds only when minutes are present or
                    // a degree sign appears. A bare "30,2555" matches only group 1 without a sign,
                    // so it takes the else branch and is split into DMS instead.
                    if (partes.Success && (partes.Groups[2].Success || txt.IndexOf('°') >= 0 || txt.IndexOf('º') >= 0))
                    {
                        double graus = Ler(partes.Groups[1].Value);
                        double minutos = partes.Groups[2].Success ? Ler(partes.Groups[2].Value) : 0;
                        double segundos = partes.Groups[3].Success ? Ler(partes.Groups[3].Value) : 0;
                        // Minutes and seconds of 60 or more are rejected rather than carried into
                        // the next unit.
                        if (minutos >= 60 || segundos >= 60) throw new ErroCalculo("Minutos e segundos devem ser menores que 60.");
                        // Fractions are allowed only in the last unit given. "30,5 15" is refused,
                        // and with seconds present the minutes must be whole.
                        if ((minutos != 0 || segundos != 0) && graus != Math.Truncate(graus)) throw new ErroCalculo("Use graus inteiros quando informar minutos ou segundos.");
                        if (segundos != 0 && minutos != Math.Truncate(minutos)) throw new ErroCalculo("Use minutos inteiros quando informar segundos.");
                        // "30 15 20" gives 30 + 15/60 + 20/3600 = 30.2555… degrees. The absolute
                        // value of degrees is used so the sign can be applied once to the whole
                        // sum.
                        double decimal_ = Math.Abs(graus) + minutos / 60 + segundos / 3600;
                        // The text is checked for a leading minus as well, because "-0 30" parses
                        // degrees as 0, which is not below zero, and would otherwise lose its
                        // sign.
                        if (graus < 0 || txt.TrimStart().StartsWith("-", StringComparison.Ordinal)) decimal_ = -decimal_;
                        s.Add("Graus decimais", decimal_, "°");
                        s.Add("Radianos", decimal_ * Math.PI / 180);
                    }
                    else
                    {
                        // Input that is not DMS is read again through e.N as one decimal number
                        // and converted the other way.
                        double g = e.N(0);
                        s.Add("Graus, minutos e segundos: " + Dms(g));
                        s.Add("Radianos", g * Math.PI / 180);
                    }
                    return s;
                },
                Campo.T("Ângulo", "Graus decimais, ou graus minutos segundos separados por espaço.")));

            lista.Add(Nova("Conversões", "Notação científica e de engenharia",
                "Escreve o número em notação científica (mantissa entre 1 e 10) e de engenharia (expoente múltiplo de 3, com prefixo do Sistema Internacional).",
                e =>
                {
                    double v = e.N(0);
                    var s = new Saida();
                    // Zero has no logarithm, so it is answered here before Math.Log10 would return
                    // negative infinity.
                    if (v == 0) { s.Add("Zero não tem notação científica: é simplesmente 0."); return s; }
                    // The exponent is the floor of log10 of the magnitude: 1500 gives 3 and
                    // 0.00015 gives −4.
                    int exp = (int)Math.Floor(Math.Log10(Math.Abs(v)));
                    double mant = Escalar(v, exp);
                    // Math.Log10 can round so that the mantissa comes out as 10 instead of 1.
                    // After Valor.Limpar such a case is shifted one power to keep the mantissa
                    // below 10.
                    if (Math.Abs(Valor.Limpar(mant)) >= 10) { mant /= 10; exp++; }
                    s.Add("Notação científica: " + F(mant) + " × 10^" + exp, "Notação científica: " + Formatacao.Falavel(F(mant)) + " vezes 10 elevado a " + exp);
                    // The engineering exponent is rounded down to a multiple of 3, including for
                    // negatives. Exponent −4 gives floor(−1.33) × 3 = −6, so 0.00015 becomes 150 ×
                    // 10^−6 with prefix µ.
                    int d = (int)Math.Floor(exp / 3.0) * 3;
                    double eng = Escalar(v, d);
                    s.Add("Notação de engenharia: " + F(eng) + " × 10^" + d, "Notação de engenharia: " + Formatacao.Falavel(F(eng)) + " vezes 10 elevado a " + d);
                    string pref = Prefixo(d);
                    // Prefixo returns null outside −24..24, and then the prefixed line is left
                    // out.
                    if (pref != null) s.Add("Com prefixo SI: " + F(eng) + " " + pref);
                    // The order of magnitude rounds up once the mantissa reaches √10 ≈ 3.162. So
                    // 5000 (mantissa 5) is order 10^4, while 2000 stays 10^3.
                    s.Add("Ordem de grandeza: 10^" + (Math.Abs(mant) >= Math.Sqrt(10) ? exp + 1 : exp));
                    s.Add("Formato da calculadora: " + Formatacao.Cientifica(v));
                    return s;
                },
                Campo.N("Número", "Qualquer número. Aceita 1,5E20 e expressões.")));

            lista.Add(Nova("Conversões", "Temperatura",
                "Converte entre Celsius, Fahrenheit e Kelvin.",
                e =>
                {
                    // Every scale is first converted to Celsius. The offset 27315/100 is held as
                    // an exact fraction so conversions between whole numbers stay exact.
                    Valor t = e.V(0), c;
                    Valor zeroAbs = Valor.Fracao(27315, 100);
                    switch (e.Op(1))
                    {
                        // Option 1 is Fahrenheit, (t − 32) × 5/9; option 2 is Kelvin, t − 273.15;
                        // anything else is taken as Celsius.
                        case 1: c = Valor.Multiplicar(Valor.Subtrair(t, Valor.De(32)), Valor.Fracao(5, 9)); break;
                        case 2: c = Valor.Subtrair(t, zeroAbs); break;
                        default: c = t; break;
                    }
                    // The check runs after conversion to Celsius, so it rejects input below
                    // absolute zero in any of the three scales.
                    if (Valor.Comparar(c, Valor.Negar(zeroAbs)) < 0)
                        throw new ErroCalculo("Temperatura abaixo do zero absoluto (-273,15 °C) não existe.");
                    var s = new Saida();
                    ConversaoExata(s, "Celsius", c, " °C");
                    // Fahrenheit is c × 9/5 + 32. Example: 100 °C gives exactly 212 °F and 373.15
                    // K, which ConversaoExata shows with its fraction.
                    ConversaoExata(s, "Fahrenheit", Valor.Somar(Valor.Multiplicar(c, Valor.Fracao(9, 5)), Valor.De(32)), " °F");
                    ConversaoExata(s, "Kelvin", Valor.Somar(c, zeroAbs), " K");
                    return s;
                },
                Campo.N("Temperatura", "O valor a converter."),
                Campo.O("Escala do valor", "A escala em que o valor foi digitado.", "Celsius", "Fahrenheit", "Kelvin")));

            // Each unit name is paired by index with a factor string giving that unit in terms of
            // the base unit written as "1". Factors are exact fractions, so both arrays must keep
            // the same length and order.
            lista.Add(Conversor("Comprimento",
                new[] { "Milímetro", "Centímetro", "Metro", "Quilômetro", "Polegada", "Pé", "Jarda", "Milha", "Milha náutica" },
                new[] { "1/1000", "1/100", "1", "1000", "254/10000", "3048/10000", "9144/10000", "1609344/1000", "1852" }));
            lista.Add(Conversor("Massa",
                new[] { "Miligrama", "Grama", "Quilograma", "Tonelada", "Libra", "Onça" },
                new[] { "1/1000000", "1/1000", "1", "1000", "45359237/100000000", "28349523125/1000000000000" }));
            lista.Add(Conversor("Volume",
                new[] { "Mililitro", "Litro", "Metro cúbico", "Galão americano", "Galão imperial", "Centímetro cúbico", "Quarto de galão americano", "Quarto de galão imperial" },
                new[] { "1/1000", "1", "1000", "3785411784/1000000000", "454609/100000", "1/1000", "473176473/500000000", "454609/400000" }));
            lista.Add(Conversor("Velocidade",
                new[] { "Metro por segundo", "Quilômetro por hora", "Milha por hora", "Nó", "Metro por minuto", "Centímetro por segundo", "Pé por segundo", "Pé por minuto" },
                new[] { "1", "5/18", "1397/3125", "463/900", "1/60", "1/100", "381/1250", "127/25000" }));
            lista.Add(Conversor("Área",
                new[] { "Metro quadrado", "Centímetro quadrado", "Quilômetro quadrado", "Hectare", "Are", "Pé quadrado", "Jarda quadrada", "Milha quadrada",
                        "Alqueire do Norte (27.225 m²)", "Alqueire mineiro (48.400 m²)", "Alqueire paulista (24.200 m²)" },
                new[] { "1", "1/10000", "1000000", "10000", "100", "145161/1562500", "1306449/1562500", "40468564224/15625", "27225", "48400", "24200" }));
            lista.Add(Conversor("Tempo",
                new[] { "Milissegundo", "Segundo", "Minuto", "Hora", "Dia", "Semana" },
                new[] { "1/1000", "1", "60", "3600", "86400", "604800" }));

            return lista;
        }

        /// <summary>
        /// Builds one generic conversion tool. Field 0 is the measure, and fields 1 and 2 pick the
        /// source and target units from the same unit list.
        /// </summary>
        private static Ferramenta Conversor(string nome, string[] unidades, string[] fatores)
        {
            return Nova("Conversões", nome,
                "Converte " + nome.ToLowerInvariant() + " entre duas unidades. Mostra frações exatas e dízimas quando necessário.",
                e =>
                {
                    Valor v = e.V(0);
                    // Negative measures are refused for every physical quantity built here.
                    if (v.Sinal < 0) throw new ErroCalculo("Informe uma medida maior ou igual a zero.");
                    var ctx = new ContextoReal();
                    // The factor strings are evaluated through Calculadora.AvaliarCampo on each
                    // calculation, using a fresh ContextoReal.
                    Valor deOriginal = Calculadora.AvaliarCampo(fatores[e.Op(1)], ctx);
                    Valor paraNova = Calculadora.AvaliarCampo(fatores[e.Op(2)], ctx);
                    // The value is taken to the base unit and then divided into the target. One
                    // polegada to centímetro is 1 × (254/10000) ÷ (1/100) = 254/100, which is
                    // 2.54.
                    Valor conv = Valor.Dividir(Valor.Multiplicar(v, deOriginal), paraNova);
                    var s = new Saida();
                    ConversaoExata(s, unidades[e.Op(2)], conv, "");
                    s.Add("De " + unidades[e.Op(1)] + " para " + unidades[e.Op(2)] + ".");
                    return s;
                },
                Campo.N("Valor", "Medida maior ou igual a zero. Aceita expressões e frações."),
                Campo.O("De", "Unidade original.", unidades),
                Campo.O("Para", "Unidade desejada.", unidades));
        }

        /// <summary>
        /// Writes one converted value. An exact integer gets a plain labelled line. An exact
        /// non-integer is labelled approximate and also gets its fraction and its exact decimal
        /// expansion. An inexact value gets only the approximate line.
        /// </summary>
        private static void ConversaoExata(Saida s, string nome, Valor v, string unidade)
        {
            s.Add(nome + (v.EhExato && v.Exato.EhInteiro ? "" : " (decimal aproximado)"), v.D, unidade);
            if (v.EhExato && !v.Exato.EhInteiro)
            {
                s.Add(nome + " — fração exata: " + v.Exato + unidade);
                s.Add(nome + " — " + Formatacao.DecimalExato(v.Exato).Texto);
            }
        }

        /// <summary>
        /// Math.Pow(10, exp) loses precision or underflows below 10^−308. In that case the value is
        /// first multiplied by 1e308 and the remaining power is divided out. For exp = −320 this
        /// gives v × 1e308 / 10^−12.
        /// </summary>
        private static double Escalar(double v, int exp)
        {
            if (exp >= -308) return v / Math.Pow(10, exp);
            return v * 1e308 / Math.Pow(10, exp + 308);
        }

        /// <summary>
        /// Accepts either a comma or a dot as decimal separator, parsing with the invariant culture
        /// so the machine's locale does not matter.
        /// </summary>
        private static double Ler(string s) { return double.Parse(s.Replace(',', '.'), CultureInfo.InvariantCulture); }

        /// <summary>
        /// Splits the magnitude into whole degrees, whole minutes and seconds rounded to two
        /// decimals, then puts the sign back in front. 30.2555 gives 30° 15' 19.8".
        /// </summary>
        public static string Dms(double graus)
        {
            string sinal = graus < 0 ? "-" : "";
            double a = Math.Abs(graus);
            // NaN, infinity and values above 10^12 are refused before the whole-degree part is
            // cast to long.
            if (double.IsNaN(a) || double.IsInfinity(a) || a > 1e12)
                throw new ErroCalculo("Ângulo grande demais para separar em graus, minutos e segundos (limite: 10^12 graus).");
            long d = (long)Math.Floor(a);
            double minutos = (a - d) * 60;
            int m = (int)Math.Floor(minutos);
            double segundos = Math.Round((minutos - m) * 60, 2);
            // Rounding seconds can give 60 (59.999 becomes 60.00), so it carries into the minutes,
            // and 60 minutes carry into the degrees.
            if (segundos >= 60) { segundos -= 60; m++; }
            if (m >= 60) { m -= 60; d++; }
            return sinal + d + "° " + m + "' " + F(segundos) + "\"";
        }

        /// <summary>
        /// Maps only multiples of 3 from −24 to 24 to SI prefix text; any other exponent returns
        /// null.
        /// </summary>
        private static string Prefixo(int exp)
        {
            switch (exp)
            {
                case -24: return "y (yocto)";
                case -21: return "z (zepto)";
                case -18: return "a (atto)";
                case -15: return "f (femto)";
                case -12: return "p (pico)";
                case -9: return "n (nano)";
                case -6: return "µ (micro)";
                case -3: return "m (mili)";
                case 0: return "(sem prefixo)";
                case 3: return "k (quilo)";
                case 6: return "M (mega)";
                case 9: return "G (giga)";
                case 12: return "T (tera)";
                case 15: return "P (peta)";
                case 18: return "E (exa)";
                case 21: return "Z (zetta)";
                case 24: return "Y (yotta)";
                default: return null;
            }
        }

        // ---------- Equações ----------

        private static Saida Segundo(Entradas e)
        {
            // Exact Valor coefficients let rational roots come out as fractions. A zero a is sent
            // back to the first-degree tool instead of dividing by zero.
            Valor a = e.V(0), b = e.V(1), c = e.V(2);
            if (a.EhZero) throw new ErroCalculo("Com a igual a zero a equação é do 1º grau. Use a ferramenta da equação do 1º grau.");
            var s = new Saida();
            // Delta is b² − 4ac. For x² − 5x + 6 it is 25 − 24 = 1, giving roots 2 and 3.
            Valor delta = Valor.Subtrair(Valor.Multiplicar(b, b), Valor.Multiplicar(Valor.De(4), Valor.Multiplicar(a, c)));
            Valor dois = Valor.Multiplicar(Valor.De(2), a);
            Valor menosB = Valor.Negar(b);
            string linhaDelta = "Delta: " + Formatacao.Falavel(F(delta));
            if (delta.Sinal > 0)
            {
                // When delta is not a perfect square, the root is inexact. The roots are then
                // recomputed as q = −(b + sign(b)√Δ)/2, x₁ = q/a and x₂ = c/q, which avoids
                // subtracting two nearly equal numbers when b² is much larger than 4ac.
                Valor raiz = Valor.Raiz(delta, Valor.De(2));
                Valor x1 = Valor.Dividir(Valor.Somar(menosB, raiz), dois);
                Valor x2 = Valor.Dividir(Valor.Subtrair(menosB, raiz), dois);
                if (!raiz.EhExato)
                {
                    var q = Valor.Dividir(Valor.Subtrair(menosB, b.Sinal >= 0 ? raiz : Valor.Negar(raiz)), Valor.De(2));
                    x1 = Valor.Dividir(q, a);
                    x2 = Valor.Dividir(c, q);
                }
                // The roots are swapped if needed so that x₁ is always the smaller one, whichever
                // branch produced them.
                if (Valor.Comparar(x1, x2) > 0) { Valor t = x1; x1 = x2; x2 = t; }
                s.Add("Duas raízes reais diferentes: x₁ = " + F(x1) + " e x₂ = " + F(x2),
                      "Duas raízes reais: x 1 igual a " + Formatacao.Falavel(F(x1)) + ", e x 2 igual a " + Formatacao.Falavel(F(x2)));
                s.Add("Delta = " + F(delta), linhaDelta);
                // The fraction line appears when both roots are exact and at least one is not an
                // integer, such as 1/2 and 3.
                if (x1.EhExato && x2.EhExato && (!x1.Exato.EhInteiro || !x2.Exato.EhInteiro))
                    s.Add("Em frações: x₁ = " + Fracoes.Texto(x1.Exato) + " e x₂ = " + Fracoes.Texto(x2.Exato));
                if (!raiz.EhExato)
                    s.Add("Forma exata: x = (" + F(menosB) + " ± √" + F(delta) + ") / " + F(dois),
                          "Forma exata: x igual a " + Formatacao.Falavel(F(menosB)) + " mais ou menos raiz de " + Formatacao.Falavel(F(delta)) + ", sobre " + Formatacao.Falavel(F(dois)));
                // Gives a(x − x₁)(x − x₂) from the already ordered roots.
                s.Add("Forma fatorada: " + F(a) + "(x − " + F(x1) + ")(x − " + F(x2) + ")");
            }
            else if (delta.Sinal == 0)
            {
                // With delta zero both roots coincide at −b/2a.
                Valor x = Valor.Dividir(menosB, dois);
                s.Add("Uma raiz real dupla: x = " + F(x), "Uma raiz real dupla: x igual a " + Formatacao.Falavel(F(x)));
                s.Add("Delta = 0", "Delta igual a zero");
                if (x.EhExato && !x.Exato.EhInteiro) s.Add("Em fração: x = " + Fracoes.Texto(x.Exato));
            }
            else
            {
                Valor real = Valor.Dividir(menosB, dois);
                // The imaginary part is √(−Δ)/2a. Abs makes it positive even when a is negative,
                // since the ± already covers both signs.
                Valor imag = Valor.Abs(Valor.Dividir(Valor.Raiz(Valor.Negar(delta), Valor.De(2)), dois));
                s.Add("Não há raízes reais. Raízes complexas: x = " + F(real) + " ± " + F(imag) + "i",
                      "Não há raízes reais. Raízes complexas: " + Formatacao.Falavel(F(real)) + " mais ou menos " + Formatacao.Falavel(F(imag)) + " i");
                s.Add("Delta = " + F(delta) + " (negativo)", linhaDelta + ", negativo");
            }
            // The vertex (−b/2a, −Δ/4a) is reported for every sign of delta. For x² − 5x + 6 it is
            // (2.5; −0.25), a minimum because a > 0.
            Valor vx = Valor.Dividir(menosB, dois);
            Valor vy = Valor.Dividir(Valor.Negar(delta), Valor.Multiplicar(Valor.De(4), a));
            s.Add("Vértice da parábola: (" + F(vx) + "; " + F(vy) + "), que é ponto de " + (a.Sinal > 0 ? "mínimo" : "máximo") + ". A concavidade é voltada para " + (a.Sinal > 0 ? "cima." : "baixo."));
            s.Add("Soma das raízes: -b/a = " + F(Valor.Dividir(menosB, a)) + ". Produto das raízes: c/a = " + F(Valor.Dividir(c, a)) + ".");
            s.Add("A parábola corta o eixo y em " + F(c) + ".");
            s.LinhasFaladas = 2;
            return s;
        }

        /// <summary>
        /// Math.Pow returns NaN for a negative base with a fractional exponent, so the cube root is
        /// taken of the magnitude and the sign is put back. Cbrt(−8) is −2.
        /// </summary>
        private static double Cbrt(double x) { return Math.Sign(x) * Math.Pow(Math.Abs(x), 1.0 / 3.0); }

        private static Saida Terceiro(Entradas e)
        {
            // Works in doubles. Dividing by a makes the cubic monic, so p and q below come from
            // the normalised b, c, d.
            double a = e.N(0), b = e.N(1), c = e.N(2), d = e.N(3);
            if (a == 0) throw new ErroCalculo("Com a igual a zero a equação não é do 3º grau. Use a equação do 2º grau.");
            b /= a; c /= a; d /= a;
            // Substituting x = t − b/3 gives the depressed cubic t³ + pt + q; shift adds −b/3 back
            // to every root.
            double p = c - b * b / 3;
            double q = 2 * b * b * b / 27 - b * c / 3 + d;
            double shift = -b / 3;
            // The discriminant q²/4 + p³/27 picks the case: zero for repeated roots, positive for
            // one real root, negative for three real roots.
            double delta = q * q / 4 + p * p * p / 27;
            // The zero test is relative to the size of the terms, with a floor of 1, so large
            // coefficients do not miss a repeated root through rounding.
            double escala = Math.Max(1, Math.Max(Math.Abs(p * p * p / 27), q * q / 4));
            var s = new Saida();
            var raizes = new List<double>();
            // Near-zero discriminant: with p also near zero there is one triple root; otherwise t
            // = 2u and −u with u = ∛(−q/2). For x³ − 3x + 2, p = −3 and q = 2, so u = −1 and the
            // roots are −2 and 1 (double).
            if (Math.Abs(delta) < 1e-12 * escala)
            {
                if (Math.Abs(p) < 1e-12) raizes.Add(shift);
                else { double ur = Cbrt(-q / 2); raizes.Add(2 * ur + shift); raizes.Add(-ur + shift); }
                s.Add("Raízes reais: " + Lista(raizes) + (raizes.Count == 1 ? " (raiz tripla)" : " (uma delas é dupla)"));
            }
            else if (delta > 0)
            {
                // Cardano's formula: u = ∛(−q/2 + √Δ) and v = ∛(−q/2 − √Δ). The real root is u + v
                // and the complex pair is −(u + v)/2 ± i(u − v)√3/2.
                double sq = Math.Sqrt(delta);
                double u = Cbrt(-q / 2 + sq), v = Cbrt(-q / 2 - sq);
                double x1 = u + v + shift;
                double re = -(u + v) / 2 + shift;
                double im = Math.Abs((u - v) * Math.Sqrt(3) / 2);
                s.Add("Uma raiz real: x₁ = " + F(x1), "Uma raiz real: " + Formatacao.Falavel(F(x1)));
                s.Add("Duas raízes complexas: " + F(re) + " ± " + F(im) + "i", "Duas raízes complexas: " + Formatacao.Falavel(F(re)) + " mais ou menos " + Formatacao.Falavel(F(im)) + " i");
            }
            else
            {
                // Trigonometric method for three real roots: r = √(−p³/27), φ = arccos(−q/2r) and
                // t_k = 2√(−p/3) cos((φ + 2πk)/3) for k = 0, 1, 2. The arccos argument is clamped
                // to [−1, 1] because rounding can push it slightly outside.
                double r = Math.Sqrt(-p * p * p / 27);
                double phi = Math.Acos(Math.Max(-1, Math.Min(1, -q / (2 * r))));
                double rr = 2 * Math.Sqrt(-p / 3);
                for (int k = 0; k < 3; k++) raizes.Add(rr * Math.Cos((phi + 2 * Math.PI * k) / 3) + shift);
                // The three roots are sorted ascending so x1 < x2 < x3 in the listing.
                raizes.Sort();
                s.Add("Três raízes reais diferentes: " + Lista(raizes));
            }
            s.Add("Discriminante: " + F(delta) + (delta > 0 ? " (positivo: uma raiz real)" : delta < 0 ? " (negativo: três raízes reais)" : ""));
            s.LinhasFaladas = 2;
            return s;
        }

        /// <summary>
        /// Numbers the roots x1, x2, … in list order and joins them with semicolons.
        /// </summary>
        private static string Lista(List<double> v)
        {
            var l = new List<string>();
            for (int i = 0; i < v.Count; i++) l.Add("x" + (i + 1) + " = " + F(v[i]));
            return string.Join("; ", l.ToArray());
        }

        // ---------- Sistemas e matrizes ----------

        private static Saida Sistema(Valor[][] aumentada)
        {
            // Solves by Cramer's rule for n equations and n unknowns. The augmented rows are
            // cloned and the left n columns form the coefficient matrix A, so nothing the caller
            // passed in is changed.
            int n = aumentada.Length;
            var matriz = new Valor[n][];
            for (int i = 0; i < n; i++) matriz[i] = (Valor[])aumentada[i].Clone();
            var A = new Valor[n][];
            for (int i = 0; i < n; i++) A[i] = matriz[i].Take(n).ToArray();

            Valor det = Determinante(A);
            var s = new Saida();
            string[] nomes = { "x", "y", "z" };
            // For each variable j, column j of A is replaced by the constants and that determinant
            // is divided by det. For x + y = 3, x − y = 1: det = −2 and the x determinant is −4,
            // so x = 2 and y = 1.
            if (!det.EhZero)
            {
                var partes = new List<string>();
                var faladas = new List<string>();
                for (int j = 0; j < n; j++)
                {
                    var C = new Valor[n][];
                    for (int i = 0; i < n; i++) { C[i] = (Valor[])A[i].Clone(); C[i][j] = matriz[i][n]; }
                    Valor val = Valor.Dividir(Determinante(C), det);
                    partes.Add(nomes[j] + " = " + F(val));
                    // The spoken answer adds the fraction reading only for exact, non-integer
                    // values.
                    faladas.Add(nomes[j] + " igual a " + Formatacao.Falavel(F(val)) + (val.EhExato && !val.Exato.EhInteiro ? ", ou " + Fracoes.Fala(val.Exato) : ""));
                }
                s.Add("Sistema possível e determinado: " + string.Join("; ", partes.ToArray()), "Solução: " + string.Join("; ", faladas.ToArray()));
                s.Add("Determinante principal: " + F(det));
                s.LinhasFaladas = 1;
            }
            else
            {
                // With a zero determinant the ranks are compared. If the augmented matrix has a
                // higher rank the equations contradict each other; if the ranks are equal there
                // are n − rank free variables.
                int posto = Posto(A);
                int postoAum = Posto(matriz);
                if (posto != postoAum)
                    s.Add("Sistema impossível: não há solução. As equações se contradizem.");
                else
                    s.Add("Sistema possível e indeterminado: há infinitas soluções. " + (n - posto) + " variável(is) livre(s).");
                s.Add("Determinante principal: 0");
            }
            return s;
        }

        /// <summary>
        /// Clones each row array, so elimination can swap and overwrite rows without changing the
        /// caller's matrix.
        /// </summary>
        private static Valor[][] Copiar(Valor[][] m)
        {
            var r = new Valor[m.Length][];
            for (int i = 0; i < m.Length; i++) r[i] = (Valor[])m[i].Clone();
            return r;
        }

        /// <summary>
        /// Gaussian elimination to upper-triangular form. The determinant is the product of the
        /// pivots, with a sign flip for each row swap. An exact matrix such as [[0,1],[2,3]] swaps
        /// once, multiplies pivots 2 and 1, and returns −2.
        /// </summary>
        public static Valor Determinante(Valor[][] original)
        {
            int n = original.Length;
            var m = Copiar(original);
            Valor sinal = Valor.Um;
            for (int col = 0; col < n; col++)
            {
                int piv = -1;
                for (int l = col; l < n; l++)
                    if (!m[l][col].EhZero)
                        if (piv < 0 || (!m[piv][col].EhExato && Math.Abs(m[l][col].D) > Math.Abs(m[piv][col].D))) piv = l;
                // A column with no nonzero entry at or below the diagonal makes the matrix
                // singular, so elimination stops with zero.
                if (piv < 0) return Valor.Zero;
                if (piv != col) { var t = m[piv]; m[piv] = m[col]; m[col] = t; sinal = Valor.Negar(sinal); }
                sinal = Valor.Multiplicar(sinal, m[col][col]);
                for (int l = col + 1; l < n; l++)
                {
                    if (m[l][col].EhZero) continue;
                    Valor f = Valor.Dividir(m[l][col], m[col][col]);
                    // Only columns from col onward are updated, because the entries to the left
                    // are already zero in the rows below.
                    for (int c = col; c < n; c++) m[l][c] = Valor.Subtrair(m[l][c], Valor.Multiplicar(f, m[col][c]));
                }
            }
            // An inexact result below 1e-12 is treated as zero, so a singular matrix of decimals
            // is still detected by callers testing EhZero.
            if (!sinal.EhExato) return QuaseZero(sinal) ? Valor.Zero : Valor.De(Valor.Limpar(sinal.D));
            return sinal;
        }

        /// <summary>
        /// Exact values must be exactly zero; approximate ones count as zero when their magnitude
        /// is below 1e-12.
        /// </summary>
        private static bool QuaseZero(Valor v) { return v.EhExato ? v.EhZero : Math.Abs(v.D) < 1e-12; }

        /// <summary>
        /// Reduces to row echelon form and counts the pivot rows. Columns with no usable pivot are
        /// skipped without raising the rank. Row 0 is read to get the column count, so at least one
        /// row is expected.
        /// </summary>
        public static int Posto(Valor[][] original)
        {
            var m = Copiar(original);
            int linhas = m.Length, colunas = m[0].Length, postoAtual = 0;
            for (int col = 0; col < colunas && postoAtual < linhas; col++)
            {
                int piv = -1;
                // The first row that is not near zero becomes the pivot, using the same tolerance
                // as QuaseZero so rounding noise does not add rank.
                for (int l = postoAtual; l < linhas; l++) if (!QuaseZero(m[l][col])) { piv = l; break; }
                if (piv < 0) continue;
                var t = m[piv]; m[piv] = m[postoAtual]; m[postoAtual] = t;
                for (int l = postoAtual + 1; l < linhas; l++)
                {
                    if (QuaseZero(m[l][col])) continue;
                    Valor f = Valor.Dividir(m[l][col], m[postoAtual][col]);
                    for (int c = col; c < colunas; c++) m[l][c] = Valor.Subtrair(m[l][c], Valor.Multiplicar(f, m[postoAtual][c]));
                }
                postoAtual++;
            }
            return postoAtual;
        }

        private static Valor[][] LerMatriz(Entradas e, int campo, string nome)
        {
            var linhas = new List<Valor[]>();
            // Rows may be separated by semicolons, line breaks or "|". Empty pieces are dropped,
            // so a trailing semicolon does not create a row.
            string[] partes = e.T(campo).Replace("\r\n", ";").Replace("\n", ";").Replace("|", ";").Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
            var ctx = new ContextoReal();
            foreach (var parte in partes)
            {
                // ", " becomes a space so "1, 2" splits into two items, while a comma inside a
                // number such as 1,5 is left for the evaluator.
                string[] nums = parte.Replace(", ", " ").Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
                if (nums.Length == 0) continue;
                var linha = new List<Valor>();
                foreach (var n in nums)
                    try { linha.Add(Calculadora.AvaliarCampo(n, ctx)); }
                    catch (ErroCalculo z) { throw new ErroCalculo("Na matriz " + nome + ", o item '" + n + "': " + z.Message); }
                linhas.Add(linha.ToArray());
            }
            // After parsing, the matrix must have at least one row, all rows must be the same
            // width, and there may be at most 10 rows and 10 columns.
            if (linhas.Count == 0) throw new ErroCalculo("A matriz " + nome + " está vazia.");
            int cols = linhas[0].Length;
            if (linhas.Any(x => x.Length != cols)) throw new ErroCalculo("Todas as linhas da matriz " + nome + " precisam ter a mesma quantidade de números.");
            if (linhas.Count > 10 || cols > 10) throw new ErroCalculo("A matriz pode ter no máximo 10 linhas e 10 colunas.");
            return linhas.ToArray();
        }

        private static void AdicionarMatriz(Saida s, string titulo, Valor[][] m)
        {
            // One header line gives the dimensions, then one line per row. Exact non-integers are
            // shown as fractions and everything else through F.
            s.Add(titulo + " (" + m.Length + " × " + m[0].Length + "):");
            for (int i = 0; i < m.Length; i++)
                s.Add("  Linha " + (i + 1) + ": " + string.Join("   ", m[i].Select(v => v.EhExato && !v.Exato.EhInteiro ? Fracoes.Texto(v.Exato) : F(v)).ToArray()));
        }

        private static Saida Matrizes(Entradas e)
        {
            // A is always read. B is read only after the analysis option has returned, so its
            // field can stay empty for option 0.
            Valor[][] A = LerMatriz(e, 0, "A");
            int op = e.Op(1);
            var s = new Saida();
            int m = A.Length, n = A[0].Length;
            if (op == 0)
            {
                // Determinant and trace are computed only for square matrices; rank and transpose
                // are given for any shape.
                if (m == n)
                {
                    Valor det = Determinante(A);
                    s.Add("Determinante: " + F(det) + (det.EhExato && !det.Exato.EhInteiro ? " (" + Fracoes.Texto(det.Exato) + ")" : ""));
                    Valor traco = Valor.Zero;
                    for (int i = 0; i < m; i++) traco = Valor.Somar(traco, A[i][i]);
                    s.Add("Traço (soma da diagonal principal): " + F(traco));
                }
                s.Add("Posto: " + Posto(A));
                var T = new Valor[n][];
                // The transpose is n × m: T[j][i] = A[i][j].
                for (int j = 0; j < n; j++) { T[j] = new Valor[m]; for (int i = 0; i < m; i++) T[j][i] = A[i][j]; }
                // Inversa returns null when no pivot is found, which is reported as having no
                // inverse.
                if (m == n) { var inv = Inversa(A); if (inv == null) s.Add("A matriz não tem inversa (determinante zero)."); else AdicionarMatriz(s, "Inversa", inv); }
                else s.Add("Determinante e inversa só existem para matrizes quadradas.");
                AdicionarMatriz(s, "Transposta", T);
                s.LinhasFaladas = 2;
                return s;
            }
            Valor[][] B = LerMatriz(e, 2, "B");
            if (op == 1 || op == 2)
            {
                // Sum and difference need equal dimensions; each entry is added or subtracted in
                // exact Valor arithmetic.
                if (B.Length != m || B[0].Length != n) throw new ErroCalculo("Para somar ou subtrair, A e B precisam ter o mesmo tamanho.");
                var R = new Valor[m][];
                for (int i = 0; i < m; i++) { R[i] = new Valor[n]; for (int j = 0; j < n; j++) R[i][j] = op == 1 ? Valor.Somar(A[i][j], B[i][j]) : Valor.Subtrair(A[i][j], B[i][j]); }
                AdicionarMatriz(s, op == 1 ? "A + B" : "A − B", R);
            }
            else
            {
                // The product needs A's column count to match B's row count. A 2 × 3 times a 3 × 2
                // gives a 2 × 2 result, each entry a sum of n products.
                if (n != B.Length) throw new ErroCalculo("Para multiplicar, o número de colunas de A (" + n + ") precisa ser igual ao número de linhas de B (" + B.Length + ").");
                int p = B[0].Length;
                var R = new Valor[m][];
                for (int i = 0; i < m; i++)
                {
                    R[i] = new Valor[p];
                    for (int j = 0; j < p; j++)
                    {
                        Valor soma = Valor.Zero;
                        for (int k = 0; k < n; k++) soma = Valor.Somar(soma, Valor.Multiplicar(A[i][k], B[k][j]));
                        R[i][j] = soma;
                    }
                }
                AdicionarMatriz(s, "A × B", R);
            }
            // The spoken line count covers the header plus at most four result rows.
            s.LinhasFaladas = 1 + Math.Min(m, 4);
            return s;
        }

        /// <summary>
        /// Gauss-Jordan elimination on [A | I]. Each pivot row is scaled to 1 and its column
        /// cleared in every other row, and the right half then holds the inverse. [[2,0],[0,4]]
        /// gives [[1/2,0],[0,1/4]].
        /// </summary>
        private static Valor[][] Inversa(Valor[][] a)
        {
            int n = a.Length;
            var aum = new Valor[n][];
            for (int i = 0; i < n; i++)
            {
                aum[i] = new Valor[2 * n];
                for (int j = 0; j < n; j++) { aum[i][j] = a[i][j]; aum[i][j + n] = (i == j ? Valor.Um : Valor.Zero); }
            }
            for (int col = 0; col < n; col++)
            {
                int piv = -1;
                // The first entry in the column that is not near zero is the pivot; if there is
                // none the matrix is singular and null is returned.
                for (int l = col; l < n; l++) if (!QuaseZero(aum[l][col])) { piv = l; break; }
                if (piv < 0) return null;
                var t = aum[piv]; aum[piv] = aum[col]; aum[col] = t;
                Valor p = aum[col][col];
                for (int c = 0; c < 2 * n; c++) aum[col][c] = Valor.Dividir(aum[col][c], p);
                for (int l = 0; l < n; l++)
                {
                    if (l == col || aum[l][col].EhZero) continue;
                    Valor f = aum[l][col];
                    for (int c = 0; c < 2 * n; c++) aum[l][c] = Valor.Subtrair(aum[l][c], Valor.Multiplicar(f, aum[col][c]));
                }
            }
            var inv = new Valor[n][];
            // Skip(n) drops the left half, which has become the identity.
            for (int i = 0; i < n; i++) inv[i] = aum[i].Skip(n).ToArray();
            return inv;
        }

        // ---------- Estatística ----------

        private static Saida Estatisticas(Entradas e)
        {
            // The figures come from Estatistica helpers over the list of Valor. The minimum and
            // maximum are the first and last entries of the sorted copy.
            var dados = e.Lista(0);
            var s = new Saida();
            int n = dados.Count;
            Valor media = Estatistica.Media(dados);
            s.Add("Média: " + F(media));
            s.Add("Mediana: " + F(Estatistica.Mediana(dados)));
            var modas = Estatistica.Modas(dados);
            s.Add(modas.Count == 0 ? "Moda: não há (nenhum valor se repete)." : (modas.Count == 1 ? "Moda: " : "Modas: ") + string.Join("; ", modas.Select(v => F(v)).ToArray()));
            s.Add("Quantidade de valores: " + n);
            s.Add("Soma: " + F(Estatistica.Soma(dados)));
            var ordenados = Estatistica.Ordenar(dados);
            s.Add("Mínimo: " + F(ordenados[0]) + "; máximo: " + F(ordenados[n - 1]) + "; amplitude: " + F(Valor.Subtrair(ordenados[n - 1], ordenados[0])));
            Valor varPop = Estatistica.Variancia(dados, false);
            s.Add("Variância populacional: " + F(varPop));
            // The standard deviation is the square root of the variance, computed as a Valor so
            // exact perfect squares can stay exact.
            Valor dpPop = Valor.Raiz(varPop, Valor.De(2));
            s.Add("Desvio padrão populacional: " + F(dpPop));
            // The sample figures and the quartiles are added only with at least two values.
            if (n >= 2)
            {
                Valor varAm = Estatistica.Variancia(dados, true);
                s.Add("Variância amostral: " + F(varAm));
                s.Add("Desvio padrão amostral: " + F(Valor.Raiz(varAm, Valor.De(2))));
            }
            // The coefficient of variation is the population standard deviation over the absolute
            // mean, as a percentage in doubles; a mean of 10 with deviation 2 gives 20%. It is
            // skipped when the mean is zero.
            if (!media.EhZero) s.Add("Coeficiente de variação (populacional): " + F(dpPop.D / Math.Abs(media.D) * 100) + "%");
            if (n >= 2)
            {
                Valor q1 = Estatistica.Quartil(dados, 1), q3 = Estatistica.Quartil(dados, 3);
                s.Add("Primeiro quartil (Q1): " + F(q1) + "; terceiro quartil (Q3): " + F(q3) + "; amplitude interquartil: " + F(Valor.Subtrair(q3, q1)));
            }
            // The sorted listing is limited to 200 values so the output stays short.
            if (n <= 200) s.Add("Dados em ordem crescente: " + string.Join("; ", ordenados.Select(v => F(v)).ToArray()));
            s.LinhasFaladas = 3;
            return s;
        }

        /// <summary>
        /// Least-squares line from running sums in doubles: a = (nΣxy − ΣxΣy)/(nΣx² − (Σx)²) and b
        /// = (Σy − aΣx)/n. Points x 1, 2, 3 with y 2, 4, 6 give divisor 6, a = 2 and b = 0.
        /// </summary>
        private static Saida Regressao(Entradas e)
        {
            var xs = e.Lista(0);
            var ys = e.Lista(1);
            if (xs.Count != ys.Count)
                throw new ErroCalculo("Informe a mesma quantidade de valores de x e de y. Há " + xs.Count + " de x e " + ys.Count + " de y.");
            int n = xs.Count;
            if (n < 2) throw new ErroCalculo("A regressão precisa de pelo menos dois pontos.");
            double sx = 0, sy = 0, sxx = 0, syy = 0, sxy = 0;
            for (int i = 0; i < n; i++)
            {
                double x = xs[i].D, y = ys[i].D;
                sx += x; sy += y; sxx += x * x; syy += y * y; sxy += x * y;
            }
            double divisor = n * sxx - sx * sx;
            // A near-zero divisor means every x is the same, so no line exists.
            if (Math.Abs(divisor) < 1e-15)
                throw new ErroCalculo("Todos os valores de x são iguais; não existe reta de regressão.");
            double a = (n * sxy - sx * sy) / divisor;
            double b = (sy - a * sx) / n;
            // Pearson's r shares its numerator with a. Its denominator is the square root of the x
            // spread times the y spread; in the example √(6 × 24) = 12, so r = 1.
            double dr = Math.Sqrt(divisor * (n * syy - sy * sy));
            var s = new Saida();
            string sinal = b < 0 ? " − " : " + ";
            s.Add("Reta: y = " + F(a) + "x" + sinal + F(Math.Abs(b)),
                  "Reta: y igual a " + Formatacao.Falavel(F(a)) + " x " + (b < 0 ? "menos " : "mais ") + Formatacao.Falavel(F(Math.Abs(b))));
            // A zero denominator means every y is equal; r is then undefined and the correlation
            // lines are left out.
            if (dr > 0)
            {
                double r = (n * sxy - sx * sy) / dr;
                // Strength bands on |r|: 0.9 very strong, 0.7 strong, 0.5 moderate, 0.3 weak,
                // below that negligible.
                string forca = Math.Abs(r) >= 0.9 ? "muito forte" : Math.Abs(r) >= 0.7 ? "forte" : Math.Abs(r) >= 0.5 ? "moderada" : Math.Abs(r) >= 0.3 ? "fraca" : "desprezível";
                s.Add("Coeficiente de correlação r = " + F(r) + " (correlação " + forca + (r >= 0 ? ", positiva)" : ", negativa)"));
                s.Add("Coeficiente de determinação r² = " + F(r * r));
            }
            s.Add("Coeficiente angular a = " + F(a) + "; coeficiente linear b = " + F(b));
            s.LinhasFaladas = 2;
            return s;
        }

        // ---------- Complexos ----------

        private static string Complexo(double re, double im)
        {
            // Writes a + bi compactly. A zero imaginary part gives only the real part, ±1 drops
            // the coefficient and a zero real part leaves only the imaginary term. (3, −1) becomes
            // "3 − i".
            re = Valor.Limpar(re); im = Valor.Limpar(im);
            if (im == 0) return F(re);
            string p = (Math.Abs(im) == 1 ? "" : F(Math.Abs(im))) + "i";
            if (re == 0) return (im < 0 ? "-" : "") + p;
            return F(re) + (im < 0 ? " − " : " + ") + p;
        }

        private static string FalaComplexo(double re, double im)
        {
            // Spoken counterpart of Complexo with the same cases, using words for the signs
            // ("mais", "menos").
            re = Valor.Limpar(re); im = Valor.Limpar(im);
            if (im == 0) return Formatacao.Falavel(F(re));
            string p = (Math.Abs(im) == 1 ? "" : Formatacao.Falavel(F(Math.Abs(im))) + " ") + "i";
            if (re == 0) return (im < 0 ? "menos " : "") + p;
            return Formatacao.Falavel(F(re)) + (im < 0 ? " menos " : " mais ") + p;
        }

        private static Saida Complexos(Entradas e)
        {
            double a = e.N(0), b = e.N(1), c = e.N(2), d = e.N(3);
            var s = new Saida();
            s.Add("z₁ = " + Complexo(a, b) + "; z₂ = " + Complexo(c, d), "z 1 igual a " + FalaComplexo(a, b) + "; z 2 igual a " + FalaComplexo(c, d));
            s.Add("Soma: " + Complexo(a + c, b + d), "Soma: " + FalaComplexo(a + c, b + d));
            s.Add("Diferença: " + Complexo(a - c, b - d), "Diferença: " + FalaComplexo(a - c, b - d));
            // Product (a + bi)(c + di) = (ac − bd) + (ad + bc)i.
            s.Add("Produto: " + Complexo(a * c - b * d, a * d + b * c), "Produto: " + FalaComplexo(a * c - b * d, a * d + b * c));
            // The quotient multiplies by the conjugate of z₂ and divides by |z₂|² = c² + d². For
            // z₁ = 1 + 2i and z₂ = 3 + 4i: den = 25, giving 0.44 + 0.08i. It is skipped when z₂ is
            // zero.
            double den = c * c + d * d;
            if (den != 0)
                s.Add("Quociente z₁ ÷ z₂: " + Complexo((a * c + b * d) / den, (b * c - a * d) / den), "Quociente: " + FalaComplexo((a * c + b * d) / den, (b * c - a * d) / den));
            else
                s.Add("Quociente: não existe, pois z₂ é zero.");
            // Atan2 gives the argument in radians from −π to π, shown in degrees and radians. The
            // argument and polar form are left out for a zero modulus.
            double m1 = Math.Sqrt(a * a + b * b), arg = Math.Atan2(b, a);
            s.Add("Módulo de z₁: " + F(m1));
            if (m1 != 0) s.Add("Argumento de z₁: " + F(arg * 180 / Math.PI) + "° (" + F(arg) + " rad)");
            s.Add("Conjugado de z₁: " + Complexo(a, -b));
            if (m1 != 0) s.Add("Forma polar de z₁: " + F(m1) + " (cos " + F(arg * 180 / Math.PI) + "° + i sen " + F(arg * 180 / Math.PI) + "°)");
            double m2 = Math.Sqrt(c * c + d * d);
            if (m2 != 0) s.Add("Módulo de z₂: " + F(m2) + "; argumento de z₂: " + F(Math.Atan2(d, c) * 180 / Math.PI) + "°");
            s.LinhasFaladas = 5;
            return s;
        }
    }
}
