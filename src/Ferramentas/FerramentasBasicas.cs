/*
 * Builds the catalogue of basic calculator tools for fractions, divisibility, percentages,
 * proportions and averages, and powers and roots, appending them to the list from
 * FerramentasOperacoes.Lista. Each tool pairs a list of input fields (Campo) with a Calcular
 * delegate that reads an Entradas by field position and returns a Saida of text lines, some with a
 * separate spoken wording. Because delegates read inputs by index, the order of the Campo
 * arguments in each Nova call must match the indices used inside its delegate. Invalid input is
 * rejected by throwing ErroCalculo with a Portuguese message meant for the user.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Numerics;
using CalculadoraAcessivel.Matematica;

namespace CalculadoraAcessivel.Ferramentas
{
    /// <summary>
    /// Stateless holder of tool definitions; Lista is its only public entry point, and the private
    /// methods below are the larger Calcular delegates.
    /// </summary>
    internal static class FerramentasBasicas
    {
        /// <summary>
        /// The order of the params campos array fixes each field's index, which is the number later
        /// passed to e.Int, e.V, e.T, e.Op or e.Lista.
        /// </summary>
        private static Ferramenta Nova(string categoria, string nome, string descricao, Func<Entradas, Saida> calcular, params Campo[] campos)
        {
            return new Ferramenta { Categoria = categoria, Nome = nome, Descricao = descricao, Calcular = calcular, Campos = campos };
        }

        /// <summary>
        /// Tools are appended group by group, so their order here is the order they follow the
        /// tools from FerramentasOperacoes.Lista; that returned list is extended in place and
        /// handed back.
        /// </summary>
        public static List<Ferramenta> Lista()
        {
            List<Ferramenta> f = FerramentasOperacoes.Lista();

            // ------------------------------------------------------------------ Frações
            f.Add(Nova("Frações", "Simplificar fração",
                "Simplifica uma fração dividindo numerador e denominador pelo MDC. Mostra também o número misto e o decimal, inclusive dízimas periódicas.",
                e => { ResultadoCalculo r = Fracoes.Simplificar(e.Int(0), e.Int(1)); return Fracoes.ParaSaida(r); },
                Campo.N("Numerador", "Número de cima da fração, um inteiro."),
                Campo.N("Denominador", "Número de baixo da fração, um inteiro diferente de zero.")));

            // The operation picker is field 1, between the two fractions, so OperarFracoes reads
            // the fractions from indices 0 and 2.
            f.Add(Nova("Frações", "Operação com duas frações",
                "Soma, subtrai, multiplica ou divide duas frações e mostra o passo a passo, com o MMC dos denominadores na soma e na subtração.",
                OperarFracoes,
                Campo.N("Primeira fração", "Escreva com barra, por exemplo 3/4. Também aceita inteiros e decimais."),
                Campo.O("Operação", "Escolha a operação com as setas.", "Somar (+)", "Subtrair (−)", "Multiplicar (×)", "Dividir (÷)"),
                Campo.N("Segunda fração", "Escreva com barra, por exemplo 5/6.")));

            f.Add(Nova("Frações", "Comparar duas frações",
                "Diz qual fração é maior, reduzindo as duas ao mesmo denominador.",
                CompararFracoes,
                Campo.N("Primeira fração", "Por exemplo 2/3."),
                Campo.N("Segunda fração", "Por exemplo 3/5.")));

            // Fracoes.Exato turns the parsed value into an exact Racional, using the quoted label
            // in its error messages; the first line from ParaSaida is then replaced so it starts
            // with the text exactly as typed (e.T(0)), for example 0,(3), instead of a reformatted
            // number.
            f.Add(Nova("Frações", "Decimal ou dízima para fração",
                "Converte um número decimal em fração. Para dízima periódica, coloque o período entre parênteses: 0,(3) é 0,333... e 1,2(45) é 1,24545...",
                e => { Racional r = Fracoes.Exato(e.V(0), "“Número decimal”"); Saida s = Fracoes.ParaSaida(Fracoes.Simplificar(r.Num, r.Den)); s.Linhas[0] = new Linha(e.T(0) + " = " + Fracoes.Texto(r), e.T(0) + " é igual a " + Fracoes.Fala(r)); return s; },
                Campo.N("Número decimal", "Exemplos: 0,75; 0,(6); 2,1(3).")));

            f.Add(Nova("Frações", "Número misto para fração",
                "Transforma um número misto, como 2 e 3/4, em fração imprópria: inteiro vezes denominador, mais o numerador.",
                e => {
                    // Reads the three fields as integers: whole part, numerator, denominator.
                    BigInteger inteiro = e.Int(0), num = e.Int(1), den = e.Int(2);
                    if (den.IsZero) throw new ErroCalculo("O denominador não pode ser zero.");
                    // The sign may only sit on the whole part; a negative numerator or denominator
                    // is rejected rather than combined with it.
                    if (num.Sign < 0 || den.Sign < 0) throw new ErroCalculo("Use numerador e denominador positivos; o sinal fica no inteiro.");
                    // Builds the improper numerator from the magnitude and restores the sign
                    // afterwards, so -2 and 3/4 gives |−2|×4+3 = 11, then −11, i.e. −11/4 (−2.75)
                    // and not −5/4.
                    BigInteger n = BigInteger.Abs(inteiro) * den + num;
                    if (inteiro.Sign < 0) n = -n;
                    Saida s = Fracoes.ParaSaida(Fracoes.Simplificar(n, den));
                    // Inserted at position 0 so the worked conversion appears before the lines
                    // produced by ParaSaida.
                    s.Linhas.Insert(0, new Linha(Formatacao.Inteiro(inteiro) + " e " + Formatacao.Inteiro(num) + "/" + Formatacao.Inteiro(den)
                        + " = " + (inteiro.Sign < 0 ? "-(" : "(") + Formatacao.Inteiro(BigInteger.Abs(inteiro)) + " × " + Formatacao.Inteiro(den) + " + " + Formatacao.Inteiro(num)
                        + ")/" + Formatacao.Inteiro(den) + " = " + Formatacao.Inteiro(n) + "/" + Formatacao.Inteiro(den),
                        "Fração imprópria: " + Formatacao.Falavel(Formatacao.Inteiro(n)) + " sobre " + Formatacao.Falavel(Formatacao.Inteiro(den))));
                    s.LinhasFaladas = 2;
                    return s;
                },
                Campo.N("Parte inteira", "O número inteiro do número misto."),
                Campo.N("Numerador", "Numerador da parte fracionária."),
                Campo.N("Denominador", "Denominador da parte fracionária.")));

            // ------------------------------------------------------------------ Divisibilidade
            f.Add(Nova("Divisibilidade, MMC e MDC", "MMC e MDC com fatoração",
                "Calcula o mínimo múltiplo comum e o máximo divisor comum de dois ou mais números, mostrando a fatoração de cada um.",
                MmcMdc, Campo.T("Números", "Dois ou mais inteiros separados por ponto e vírgula ou espaço. Exemplo: 12; 18; 30.")));

            f.Add(Nova("Divisibilidade, MMC e MDC", "Fatoração, divisores e número primo",
                "Fatora um número em primos, diz se é primo e lista seus divisores.",
                e => {
                    // Works on the absolute value, so −12 is treated as 12; values below 2 in
                    // magnitude (0, ±1) are rejected because they have no prime factorisation.
                    BigInteger n = e.Int(0);
                    Saida s = new Saida();
                    ContextoReal ctx = new ContextoReal();
                    BigInteger v = BigInteger.Abs(n);
                    if (v < 2) throw new ErroCalculo("Informe um inteiro maior que 1.");
                    // Delegates to the expression evaluator with the text fatorar(n); the
                    // invariant culture keeps the number as plain digits so the expression parses
                    // the same in any locale. The same ctx is reused for the divisors call.
                    ResultadoCalculo rf = Calculadora.CalcularReal("fatorar(" + v.ToString(CultureInfo.InvariantCulture) + ")", ctx, true);
                    s.Add(rf.Principal, rf.FalaPrincipal);
                    s.Add(Numeros.EhPrimo(v) ? Formatacao.Inteiro(v) + " é primo." : Formatacao.Inteiro(v) + " não é primo.");
                    // Divisors are listed only for numbers of up to 18 digits; larger inputs get
                    // just the factorisation and primality lines. Output order is: factorisation,
                    // prime verdict, divisor list, divisor details, then factorisation details.
                    if (Numeros.Algarismos(v) <= 18)
                    {
                        ResultadoCalculo rd = Calculadora.CalcularReal("divisores(" + v.ToString(CultureInfo.InvariantCulture) + ")", ctx, true);
                        s.Add(rd.Principal, rd.FalaPrincipal);
                        foreach (Linha l in rd.Detalhes) s.Linhas.Add(l);
                    }
                    foreach (Linha l in rf.Detalhes) s.Linhas.Add(l);
                    s.LinhasFaladas = 2;
                    return s;
                },
                Campo.N("Número", "Um inteiro maior que 1.")));

            f.Add(Nova("Divisibilidade, MMC e MDC", "Divisão com resto",
                "Faz a divisão inteira, mostrando quociente, resto e a prova real: divisor vezes quociente mais resto.",
                e => {
                    BigInteger a = e.Int(0), b = e.Int(1);
                    if (b.IsZero) throw new ErroCalculo("O divisor não pode ser zero.");
                    // BigInteger.Divide truncates toward zero, so a negative dividend can leave a
                    // negative remainder.
                    BigInteger q = BigInteger.Divide(a, b), r = a - q * b;
                    // Adjusts to a remainder in the range 0 to |b|−1. Example a = −7, b = 2:
                    // truncation gives q = −3, r = −1; since b > 0, q becomes −4 and r becomes 1,
                    // and 2 × (−4) + 1 = −7. With b = −2: q = 3, r = −1, then q = 4, r = 1.
                    if (r.Sign < 0) { if (b.Sign > 0) { q -= 1; r += b; } else { q += 1; r -= b; } }
                    Saida s = new Saida();
                    s.Add("Quociente: " + Formatacao.Inteiro(q));
                    s.Add("Resto: " + Formatacao.Inteiro(r));
                    s.Add("Prova real: " + Formatacao.Inteiro(b) + " × " + Formatacao.Inteiro(q) + " + " + Formatacao.Inteiro(r) + " = " + Formatacao.Inteiro(a));
                    s.Add(r.IsZero ? Formatacao.Inteiro(a) + " é divisível por " + Formatacao.Inteiro(b) + " (divisão exata)." : "A divisão não é exata.");
                    // Valor.Fracao builds the exact quotient a/b; b was already checked for zero
                    // above.
                    s.Add("Resultado decimal: " + Saida.F(Valor.Fracao(a, b)));
                    s.LinhasFaladas = 2;
                    return s;
                },
                Campo.N("Dividendo", "O número a ser dividido."),
                Campo.N("Divisor", "O número que divide.")));

            // ------------------------------------------------------------------ Porcentagem
            f.Add(Nova("Porcentagem", "Quanto é X% de um valor",
                "Calcula a porcentagem de um valor. Exemplo: 15% de 80 é 12.",
                e => {
                    Valor p = e.V(0), v = e.V(1);
                    // Multiplies before dividing by 100: 15% of 80 is 15 × 80 = 1200, then 1200 ÷
                    // 100 = 12.
                    Valor r = Valor.Dividir(Valor.Multiplicar(p, v), Valor.De(100));
                    Saida s = new Saida();
                    s.Add(Saida.F(p) + "% de " + Saida.F(v) + " = " + Saida.F(r));
                    s.Add("Conta: " + Saida.F(v) + " × " + Saida.F(p) + " ÷ 100");
                    s.LinhasFaladas = 1;
                    return s;
                },
                Campo.N("Porcentagem", "Só o número, sem o símbolo %."),
                Campo.N("Valor", "O valor total.")));

            f.Add(Nova("Porcentagem", "Um valor é quantos % de outro",
                "Diz quantos por cento a parte representa do total. Exemplo: 12 é 15% de 80.",
                e => {
                    Valor parte = e.V(0), total = e.V(1);
                    if (total.EhZero) throw new ErroCalculo("O total não pode ser zero.");
                    // Part times 100 over total: 12 of 80 gives 1200 ÷ 80 = 15.
                    Valor r = Valor.Dividir(Valor.Multiplicar(parte, Valor.De(100)), total);
                    Saida s = new Saida();
                    s.Add(Saida.F(parte) + " é " + Saida.F(r) + "% de " + Saida.F(total));
                    s.Add("Conta: " + Saida.F(parte) + " ÷ " + Saida.F(total) + " × 100");
                    s.LinhasFaladas = 1;
                    return s;
                },
                Campo.N("Parte", "O valor parcial."),
                Campo.N("Total", "O valor total.")));

            f.Add(Nova("Porcentagem", "Aumento e desconto percentual",
                "Aplica um percentual de aumento e de desconto sobre um valor e mostra os dois resultados.",
                e => {
                    Valor v = e.V(0), p = e.V(1);
                    // One delta serves both directions: value 200 at 10% gives delta 20, so 220
                    // with the increase and 180 with the discount.
                    Valor delta = Valor.Dividir(Valor.Multiplicar(v, p), Valor.De(100));
                    Saida s = new Saida();
                    s.Add("Com aumento de " + Saida.F(p) + "%: " + Saida.F(Valor.Somar(v, delta)));
                    s.Add("Com desconto de " + Saida.F(p) + "%: " + Saida.F(Valor.Subtrair(v, delta)));
                    s.Add("Valor do aumento ou do desconto: " + Saida.F(delta));
                    return s;
                },
                Campo.N("Valor", "O valor original."),
                Campo.N("Percentual", "Só o número, sem o símbolo %.")));

            f.Add(Nova("Porcentagem", "Variação percentual entre dois valores",
                "Calcula quantos por cento um valor aumentou ou diminuiu em relação ao valor inicial.",
                e => {
                    Valor inicial = e.V(0), final_ = e.V(1);
                    if (inicial.EhZero) throw new ErroCalculo("O valor inicial não pode ser zero.");
                    Valor variacao = Valor.Subtrair(final_, inicial);
                    // Dividing by |inicial| makes the sign of the percentage follow the direction
                    // of the change even for a negative start: −50 to −25 gives a difference of
                    // 25, 25 × 100 ÷ 50 = 50, reported as an increase of 50%. The multiplier on
                    // the line below uses the signed initial value, giving 0.5.
                    Valor porcento = Valor.Dividir(Valor.Multiplicar(variacao, Valor.De(100)), Valor.Abs(inicial));
                    Saida s = new Saida();
                    // A zero percentage gets only the label, with no number appended.
                    string tipo = porcento.Sinal > 0 ? "Aumento" : porcento.Sinal < 0 ? "Redução" : "Sem variação";
                    s.Add(tipo + (porcento.Sinal != 0 ? " de " + Saida.F(Valor.Abs(porcento)) + "%" : ""));
                    s.Add("Diferença: " + Saida.F(variacao));
                    s.Add("Fator multiplicador: " + Saida.F(Valor.Dividir(final_, inicial)));
                    return s;
                },
                Campo.N("Valor inicial", "O valor antes da mudança."),
                Campo.N("Valor final", "O valor depois da mudança.")));

            // ------------------------------------------------------------------ Proporção e médias
            f.Add(Nova("Proporção e médias", "Regra de três simples",
                "Se A corresponde a B, quanto corresponde a C? Na direta, as grandezas crescem juntas; na inversa, uma cresce enquanto a outra diminui.",
                e => {
                    Valor A = e.V(0), B = e.V(1), C = e.V(2);
                    // Op returns the index of the chosen option; 1 is "Inversa" and 0 is "Direta".
                    bool inversa = e.Op(3) == 1;
                    Saida s = new Saida();
                    if (!inversa)
                    {
                        if (A.EhZero) throw new ErroCalculo("A não pode ser zero.");
                        // Direct proportion X = B·C ÷ A: A = 2, B = 10, C = 3 gives 30 ÷ 2 = 15.
                        Valor x = Valor.Dividir(Valor.Multiplicar(B, C), A);
                        s.Add("X = " + Saida.F(x));
                        s.Add("Direta: " + Saida.F(A) + " está para " + Saida.F(B) + " assim como " + Saida.F(C) + " está para X. X = " + Saida.F(B) + " × " + Saida.F(C) + " ÷ " + Saida.F(A) + ".");
                    }
                    else
                    {
                        if (C.EhZero) throw new ErroCalculo("C não pode ser zero.");
                        // Inverse proportion X = A·B ÷ C: 4 workers taking 6 days, with 8 workers,
                        // gives 24 ÷ 8 = 3.
                        Valor x = Valor.Dividir(Valor.Multiplicar(A, B), C);
                        s.Add("X = " + Saida.F(x));
                        s.Add("Inversa: X = " + Saida.F(A) + " × " + Saida.F(B) + " ÷ " + Saida.F(C) + ".");
                    }
                    s.LinhasFaladas = 1;
                    return s;
                },
                Campo.N("A", "Primeiro valor da grandeza 1."),
                Campo.N("B", "Valor da grandeza 2 que corresponde a A."),
                Campo.N("C", "Novo valor da grandeza 1. O resultado X corresponde a ele."),
                Campo.O("Tipo", "Direta ou inversa.", "Direta", "Inversa")));

            f.Add(Nova("Proporção e médias", "Média simples e ponderada",
                "Calcula a média dos valores. Se os pesos forem informados, calcula também a média ponderada.",
                e => {
                    List<Valor> v = e.Lista(0);
                    Saida s = new Saida();
                    s.Add("Média simples: " + Saida.F(Estatistica.Media(v)));
                    // Weights are optional; when the field is filled, there must be exactly one
                    // weight per value.
                    if (!e.Vazio(1))
                    {
                        List<Valor> w = e.Lista(1);
                        if (w.Count != v.Count) throw new ErroCalculo("Informe um peso para cada valor: são " + v.Count + " valores e " + w.Count + " pesos.");
                        // Values 7 and 9 with weights 1 and 3 give 7 + 27 = 34 over 4, so 8.5. The
                        // zero-sum check comes after the loop because weights of mixed sign can
                        // cancel out.
                        Valor somaPonderada = Valor.Zero, somaPesos = Valor.Zero;
                        for (int i = 0; i < v.Count; i++)
                        {
                            somaPonderada = Valor.Somar(somaPonderada, Valor.Multiplicar(v[i], w[i]));
                            somaPesos = Valor.Somar(somaPesos, w[i]);
                        }
                        if (somaPesos.EhZero) throw new ErroCalculo("A soma dos pesos não pode ser zero.");
                        s.Add("Média ponderada: " + Saida.F(Valor.Dividir(somaPonderada, somaPesos)));
                        s.Add("Soma dos produtos: " + Saida.F(somaPonderada) + "; soma dos pesos: " + Saida.F(somaPesos));
                    }
                    s.Add("Quantidade de valores: " + v.Count + "; soma: " + Saida.F(Estatistica.Soma(v)));
                    s.LinhasFaladas = 2;
                    return s;
                },
                Campo.T("Valores", "Números separados por ponto e vírgula. Exemplo: 7; 8,5; 6."),
                Campo.T("Pesos (opcional)", "Um peso para cada valor, na mesma ordem. Deixe vazio para só a média simples.")));

            // ------------------------------------------------------------------ Potências e raízes
            f.Add(Nova("Potências e raízes", "Potência passo a passo",
                "Calcula a potência e, para expoentes pequenos, mostra a multiplicação repetida. Também explica expoente zero e negativo.",
                e => {
                    Valor b = e.V(0), x = e.V(1);
                    Valor r = Valor.Potencia(b, x);
                    Saida s = new Saida();
                    s.Add(Saida.F(b) + " elevado a " + Saida.F(x) + " = " + Saida.F(r));
                    // Only an exact result that is not an integer gets the fraction line, e.g. 2
                    // to the −2 gives 1/4.
                    if (r.EhExato && !r.Exato.EhInteiro) s.Add("Em fração: " + Fracoes.Texto(r.Exato), "Em fração: " + Fracoes.Fala(r.Exato));
                    // The extra explanation depends on the exponent: an exact integer gets a zero,
                    // repeated-product or negative-exponent note; an exact non-integer gets the
                    // p/q note; an inexact exponent gets none.
                    if (x.EhExato && x.Exato.EhInteiro)
                    {
                        BigInteger n = x.Exato.Num;
                        // Repeated multiplication is spelled out only for exponents 1 to 12, e.g.
                        // 3 to the 4 shows 3 × 3 × 3 × 3; integer exponents above 12 add no line.
                        if (n.IsZero) s.Add("Todo número diferente de zero elevado a zero é 1.");
                        else if (n > 0 && n <= 12)
                            s.Add("Multiplicação repetida: " + string.Join(" × ", Enumerable.Repeat(b, (int)n).Select(Saida.F)));
                        else if (n < 0)
                            s.Add("Expoente negativo: inverte a base. " + Saida.F(b) + " elevado a " + Formatacao.Inteiro(n) + " = 1 ÷ " + Saida.F(b) + " elevado a " + Formatacao.Inteiro(-n) + ".");
                    }
                    else if (x.EhExato) s.Add("Expoente fracionário p/q: é a raiz de índice q da base elevada a p.");
                    s.LinhasFaladas = 1;
                    return s;
                },
                Campo.N("Base", "O número que será multiplicado."),
                Campo.N("Expoente", "Quantas vezes a base é multiplicada. Aceita negativos e frações.")));

            f.Add(Nova("Potências e raízes", "Raiz e simplificação de radicais",
                "Calcula a raiz de qualquer índice e, para inteiros, simplifica o radical. Exemplo: raiz quadrada de 72 é 6 vezes raiz de 2.",
                SimplificarRadical,
                Campo.N("Radicando", "O número dentro da raiz."),
                Campo.N("Índice", "2 para raiz quadrada, 3 para cúbica e assim por diante.", "2")));

            return f;
        }

        private static Saida OperarFracoes(Entradas e)
        {
            // Both operands become exact Racional values; field 1 holds the operation: 0 add, 1
            // subtract, 2 multiply, anything else divide.
            Racional a = Fracoes.Exato(e.V(0), "“Primeira fração”");
            Racional b = Fracoes.Exato(e.V(2), "“Segunda fração”");
            int op = e.Op(1);
            Saida s = new Saida();
            string ta = Fracoes.Texto(a), tb = Fracoes.Texto(b);
            switch (op)
            {
                case 0: case 1:
                    {
                        // Scales each numerator to the LCM of the denominators. For 3/4 + 5/6: LCM
                        // 12, ea = 3 × 3 = 9, eb = 5 × 2 = 10, giving 19/12.
                        BigInteger mmc = Numeros.Mmc(a.Den, b.Den);
                        BigInteger ea = a.Num * (mmc / a.Den), eb = b.Num * (mmc / b.Den);
                        Racional r = op == 0 ? a + b : a - b;
                        string sinal = op == 0 ? " + " : " − ";
                        s.Add(ta + sinal + tb + " = " + Fracoes.Texto(r), ta + (op == 0 ? " mais " : " menos ") + tb + " é igual a " + Fracoes.Fala(r));
                        // The common-denominator steps are skipped when both operands are whole
                        // numbers.
                        if (!(a.Den.IsOne && b.Den.IsOne))
                        {
                            s.Add("MMC dos denominadores " + Formatacao.Inteiro(a.Den) + " e " + Formatacao.Inteiro(b.Den) + ": " + Formatacao.Inteiro(mmc) + ".");
                            s.Add("Frações equivalentes: " + ta + " = " + Formatacao.Inteiro(ea) + "/" + Formatacao.Inteiro(mmc) + " e " + tb + " = " + Formatacao.Inteiro(eb) + "/" + Formatacao.Inteiro(mmc) + ".");
                            BigInteger np = op == 0 ? ea + eb : ea - eb;
                            // The "simplified" clause appears only when reducing np/mmc changes
                            // the denominator: 1/6 + 1/3 has LCM 6 and gives 1 + 2 = 3, so 3/6,
                            // which reduces to 1/2.
                            s.Add("Operando os numeradores: " + Formatacao.Inteiro(ea) + sinal + Formatacao.Inteiro(eb) + " = " + Formatacao.Inteiro(np) + ", resultado " + Formatacao.Inteiro(np) + "/" + Formatacao.Inteiro(mmc)
                                + (new Racional(np, mmc).Den != mmc ? ", que simplificado dá " + Fracoes.Texto(r) : "") + ".");
                        }
                        break;
                    }
                case 2:
                    {
                        Racional r = a * b;
                        s.Add(ta + " × " + tb + " = " + Fracoes.Texto(r), ta + " vezes " + tb + " é igual a " + Fracoes.Fala(r));
                        s.Add("Multiplica numerador por numerador e denominador por denominador: (" + Formatacao.Inteiro(a.Num) + " × " + Formatacao.Inteiro(b.Num) + ")/(" + Formatacao.Inteiro(a.Den) + " × " + Formatacao.Inteiro(b.Den) + ") = " + Formatacao.Inteiro(a.Num * b.Num) + "/" + Formatacao.Inteiro(a.Den * b.Den) + ", simplificado " + Fracoes.Texto(r) + ".");
                        break;
                    }
                default:
                    {
                        // The zero check is needed only in this branch, and it runs before a / b.
                        if (b.EhZero) throw new ErroCalculo("Divisão por zero. A segunda fração não pode ser zero.");
                        Racional r = a / b;
                        s.Add(ta + " ÷ " + tb + " = " + Fracoes.Texto(r), ta + " dividido por " + tb + " é igual a " + Fracoes.Fala(r));
                        s.Add("Multiplica a primeira pelo inverso da segunda: " + ta + " × " + Fracoes.Texto(b.Inverso()) + " = " + Fracoes.Texto(r) + ".");
                        break;
                    }
            }
            {
                // Each case's r is scoped to its own block, so the result is recomputed here. The
                // divide branch has already rejected a zero b, so a / b is reached only with a
                // nonzero divisor. Non-integer results get an exact decimal line, periodic
                // decimals included.
                Racional r = (op == 0 ? a + b : op == 1 ? a - b : op == 2 ? a * b : a / b);
                if (!r.EhInteiro) s.Linhas.Add(Formatacao.DecimalExato(r));
            }
            s.LinhasFaladas = 1;
            return s;
        }

        private static Saida CompararFracoes(Entradas e)
        {
            // The verdict comes from Comparar; the common-denominator line is only an
            // illustration. Example: 2/3 and 3/5 have LCM 15, giving 10/15 and 9/15, so 2/3 is
            // larger by 1/15.
            Racional a = Fracoes.Exato(e.V(0), "“Primeira fração”"), b = Fracoes.Exato(e.V(1), "“Segunda fração”");
            BigInteger mmc = Numeros.Mmc(a.Den, b.Den);
            BigInteger ea = a.Num * (mmc / a.Den), eb = b.Num * (mmc / b.Den);
            int c = a.Comparar(b);
            string ta = Fracoes.Texto(a), tb = Fracoes.Texto(b);
            Saida s = new Saida();
            if (c == 0) s.Add(ta + " é igual a " + tb + ".");
            else s.Add((c > 0 ? ta : tb) + " é maior que " + (c > 0 ? tb : ta) + ".",
                      Formatacao.Falavel(c > 0 ? ta : tb) + " é maior que " + Formatacao.Falavel(c > 0 ? tb : ta));
            s.Add("Com denominador comum " + Formatacao.Inteiro(mmc) + ": " + Formatacao.Inteiro(ea) + "/" + Formatacao.Inteiro(mmc) + " e " + Formatacao.Inteiro(eb) + "/" + Formatacao.Inteiro(mmc) + ".");
            s.Add("Diferença: " + Fracoes.Texto((a - b).Abs()) + ".");
            s.LinhasFaladas = 1;
            return s;
        }

        private static Saida MmcMdc(Entradas e)
        {
            List<Valor> lista = e.Lista(0);
            // Needs at least two nonzero exact integers; signs are dropped, so only magnitudes are
            // used.
            if (lista.Count < 2) throw new ErroCalculo("Informe pelo menos dois números.");
            List<BigInteger> nums = new List<BigInteger>();
            foreach (Valor v in lista)
            {
                if (!v.EhExato || !v.Exato.EhInteiro) throw new ErroCalculo("O MMC e o MDC desta ferramenta usam números inteiros.");
                if (v.Exato.Num.IsZero) throw new ErroCalculo("Não use zero no MMC e no MDC.");
                nums.Add(BigInteger.Abs(v.Exato.Num));
            }
            BigInteger mmc = nums[0], mdc = nums[0];
            // Folds pairwise across the list: for 12; 18; 30, the LCM goes 36, then 180, and the
            // GCD goes 6, then 6.
            for (int i = 1; i < nums.Count; i++) { mmc = Numeros.Mmc(mmc, nums[i]); mdc = Numeros.Mdc(mdc, nums[i]); }
            string lista2 = string.Join("; ", nums.Select(x => Formatacao.Inteiro(x)).ToArray());
            Saida s = new Saida();
            s.Add("MMC(" + lista2 + ") = " + Formatacao.Inteiro(mmc), "MMC: " + Formatacao.Falavel(Formatacao.Inteiro(mmc)));
            s.Add("MDC(" + lista2 + ") = " + Formatacao.Inteiro(mdc), "MDC: " + Formatacao.Falavel(Formatacao.Inteiro(mdc)));

            // Fatoração e a mistura de maiores expoentes (MMC) e menores expoentes (MDC).
            SortedDictionary<BigInteger, int> maiores = new SortedDictionary<BigInteger, int>();
            // One exponent map per number, in input order. maiores keeps the highest exponent seen
            // for each prime and is sorted by prime, so its factorisation prints in ascending
            // order. A 1 contributes an empty map, which pushes every prime's minimum to 0, so the
            // GCD line then reports that there are no common factors.
            List<Dictionary<BigInteger, int>> porNumero = new List<Dictionary<BigInteger, int>>();
            foreach (BigInteger n in nums)
            {
                Dictionary<BigInteger, int> mapa = new Dictionary<BigInteger, int>();
                if (n > 1)
                {
                    List<KeyValuePair<BigInteger, int>> fat = Numeros.Fatorar(n);
                    s.Add("Fatoração de " + Formatacao.Inteiro(n) + ": " + Calculadora.Fatoracao(fat, false), "Fatoração de " + Formatacao.Falavel(Formatacao.Inteiro(n)) + ": " + Calculadora.Fatoracao(fat, true));
                    foreach (var kv in fat)
                    {
                        mapa[kv.Key] = kv.Value;
                        int atual;
                        if (!maiores.TryGetValue(kv.Key, out atual) || atual < kv.Value) maiores[kv.Key] = kv.Value;
                    }
                }
                else s.Add("1 não tem fatores primos.");
                porNumero.Add(mapa);
            }
            List<KeyValuePair<BigInteger, int>> comuns = new List<KeyValuePair<BigInteger, int>>();
            foreach (KeyValuePair<BigInteger, int> kv in maiores)
            {
                // Takes each prime's smallest exponent across all numbers, counting an absent
                // prime as 0. For 12 = 2²·3, 18 = 2·3² and 30 = 2·3·5: maiores is {2:2, 3:2, 5:1},
                // giving 180; the minima are {2:1, 3:1, 5:0}, so the common factors are 2·3 = 6.
                int menor = int.MaxValue;
                foreach (Dictionary<BigInteger, int> mapa in porNumero)
                {
                    int exp; menor = Math.Min(menor, mapa.TryGetValue(kv.Key, out exp) ? exp : 0);
                }
                if (menor > 0) comuns.Add(new KeyValuePair<BigInteger, int>(kv.Key, menor));
            }
            // maiores is empty only when every input is 1, and then the LCM factor line is
            // omitted.
            if (maiores.Count > 0) s.Add("MMC: produto de todos os fatores primos com o maior expoente: " + Calculadora.Fatoracao(maiores.ToList(), false) + ".");
            s.Add(comuns.Count > 0 ? "MDC: produto dos fatores primos comuns com o menor expoente: " + Calculadora.Fatoracao(comuns, false) + "." : "MDC: não há fatores primos comuns, então o MDC é 1 (os números são primos entre si).");
            s.LinhasFaladas = 2;
            return s;
        }

        private static Saida SimplificarRadical(Entradas e)
        {
            Valor x = e.V(0);
            // The index comes from field 1 through IntPequeno with the limits 2 and 100; its
            // default text is "2".
            int indice = e.IntPequeno(1, 2, 100);
            Valor r = Valor.Raiz(x, Valor.De(indice));
            Saida s = new Saida();
            string tipo = indice == 2 ? "Raiz quadrada" : indice == 3 ? "Raiz cúbica" : "Raiz de índice " + indice;
            s.Add(tipo + " de " + Saida.F(x) + " = " + Saida.F(r));
            // Radical simplification needs an exact integer of magnitude above 1 with at most 30
            // digits, since it relies on full prime factorisation; other radicands get only the
            // numeric root.
            if (x.EhExato && x.Exato.EhInteiro && BigInteger.Abs(x.Exato.Num) > 1 && Numeros.Algarismos(x.Exato.Num) <= 30)
            {
                // said collects what leaves the root and fica what stays: each prime p^e
                // contributes p^(e ÷ index) outside and p^(e mod index) inside. For 72 = 2³·3²
                // with index 2: said = 2·3 = 6 and fica = 2, giving 6√2.
                BigInteger a = BigInteger.Abs(x.Exato.Num); BigInteger said = BigInteger.One, fica = BigInteger.One;
                foreach (KeyValuePair<BigInteger, int> kv in Numeros.Fatorar(a))
                {
                    said *= BigInteger.Pow(kv.Key, kv.Value / indice);
                    fica *= BigInteger.Pow(kv.Key, kv.Value % indice);
                }
                string sinal = x.Exato.Sinal < 0 ? "-" : "";
                // fica of 1 means the root is exact; said of 1 means nothing can be taken out.
                if (fica.IsOne) s.Add("Raiz exata: " + sinal + Formatacao.Inteiro(said) + ".");
                else if (said.IsOne) s.Add("O radical já está simplificado.");
                else
                {
                    // Square roots use the √ sign; other indices use the text form raiz(radicand;
                    // index).
                    string forma = sinal + Formatacao.Inteiro(said) + (indice == 2 ? "√" + Formatacao.Inteiro(fica) : "·raiz(" + Formatacao.Inteiro(fica) + "; " + indice + ")");
                    s.Add("Forma simplificada: " + forma, "Forma simplificada: " + (sinal.Length > 0 ? "menos " : "") + Formatacao.Inteiro(said) + " vezes " + (indice == 3 ? "raiz cúbica" : indice == 2 ? "raiz quadrada" : "raiz de índice " + indice) + " de " + Formatacao.Inteiro(fica));
                    s.Add("Os fatores que aparecem " + indice + " vezes saem da raiz.");
                }
            }
            s.LinhasFaladas = 2;
            return s;
        }
    }
}
