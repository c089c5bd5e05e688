/*
 * Evaluates a parsed expression tree to a Valor, keeping results as exact rationals where it can
 * and falling back to doubles otherwise. Avaliar recurses on the node type. Names resolve through
 * fixed constants and then through the ContextoReal, which also carries the last answer, the
 * memory, the angle unit and the random generator. Function calls go through Chamar, which checks
 * the argument count with Exigir before evaluating anything and then hands the values to
 * specialised helpers. The trigonometric helpers return exact values for notable angles when the
 * unit is degrees or grads, and snap rounding noise to zero otherwise. Failures surface as
 * ErroCalculo, usually tagged with the node's position.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Numerics;

namespace CalculadoraAcessivel.Matematica
{
    /// <summary>Avalia a árvore de uma expressão com números reais, exatos sempre que possível.</summary>
    public static class AvaliadorReal
    {
        /// <summary>
        /// Nome resolves these names before it looks at variables. The default branch of Chamar
        /// also uses this set to accept implicit multiplication such as pi(2).
        /// </summary>
        public static readonly HashSet<string> Constantes = new HashSet<string>
            { "pi", "π", "e", "phi", "φ", "fi", "tau", "τ", "ans", "resp", "mem" };

        /// <summary>
        /// Nome uses this set to tell a bare function name apart from an unknown one. Chamar
        /// dispatches on its own case labels, so a name listed only here still ends in "Função
        /// desconhecida".
        /// </summary>
        public static readonly HashSet<string> Funcoes = new HashSet<string>
        {
            "raiz", "sqrt", "rq", "cbrt", "raizc", "raizcubica", "pot", "potencia", "pow", "abs", "modulo",
            "mod", "resto", "div", "quociente", "mmc", "lcm", "mdc", "gcd", "fat", "fatorial", "factorial",
            "gama", "gamma", "sen", "sin", "cos", "tg", "tan", "cotg", "cot", "sec", "cossec", "csc", "cosec",
            "asen", "asin", "arcsen", "arcsin", "acos", "arccos", "atg", "atan", "arctg", "arctan", "atan2",
            "atg2", "senh", "sinh", "cosh", "tgh", "tanh", "asenh", "asinh", "arcsenh", "acosh", "arccosh",
            "atgh", "atanh", "arctgh", "log", "log10", "ln", "log2", "lb", "exp", "arred", "round", "trunc",
            "inteiro", "int", "piso", "floor", "chao", "teto", "ceil", "sinal", "sign", "sgn", "frac", "inv",
            "comb", "ncr", "combinacao", "arranjo", "npr", "perm", "permutacao", "media", "mean", "mediana",
            "median", "moda", "soma", "sum", "produto", "prod", "min", "max", "amplitude", "variancia", "varp",
            "vara", "desvio", "dp", "dpp", "dpa", "mediageo", "mediageometrica", "mediahar", "mediaharmonica",
            "hipot", "hypot", "aleatorio", "rand", "random", "graus", "rad", "radianos", "porcento"
        };

        public static bool NomeReservado(string nome)
        {
            // The name is normalised before lookup, so any spelling that Texto.Normalizar maps
            // onto a listed name counts as reserved. Nome and Chamar, by contrast, compare the raw
            // node name.
            string n = Texto.Normalizar(nome);
            return Constantes.Contains(n) || Funcoes.Contains(n);
        }

        public static Valor Avaliar(No no, ContextoReal c)
        {
            // Recursion depth equals tree depth; each branch evaluates its children before
            // applying its own operator.
            switch (no)
            {
                case NoNumero num:
                    Token t = num.Token;
                    // A numeric literal is rebuilt as a Racional from the four parts its token
                    // stores, so typed decimals stay exact.
                    return Valor.De(Racional.DeDecimal(t.Inteira, t.Fracao, t.Periodo, t.Expoente));

                case NoNome n:
                    return Nome(n, c);

                case NoUnario u:
                    // The operand is evaluated first, so errors inside it are reported before any
                    // check on the operator.
                    Valor v = Avaliar(u.Operando, c);
                    switch (u.Operador)
                    {
                        case "-": return Valor.Negar(v);
                        case "√":
                            // The sign test runs on the Valor, which covers both exact and double
                            // operands.
                            if (v.Sinal < 0)
                                throw new ErroCalculo("Raiz quadrada de número negativo não é um número real.", u.Posicao);
                            return Valor.Raiz(v, Valor.De(2));
                        // Any other prefix operator reaching here, such as "~", is reported as one
                        // that needs programmer mode.
                        default: throw SoProgramador(u.Operador, u.Posicao);
                    }

                case NoPosfixo p:
                    Valor x = Avaliar(p.Operando, c);
                    switch (p.Operador)
                    {
                        case "!": return Fatorial(x);
                        // A lone % divides by 100, so 20% is 0.2 and 50 * 10% is 5. Binario
                        // intercepts the "a ± b%" shape before this branch is reached.
                        case "%": return Valor.Dividir(x, Valor.De(100));
                        // The ° suffix converts a degree value into the current angle unit.
                        case "°": return GrausParaUnidade(x, c);
                        default: throw new ErroCalculo("Operador desconhecido: " + p.Operador, p.Posicao);
                    }

                case NoBinario b:
                    return Binario(b, c);

                case NoChamada f:
                    return Chamar(f, c);
            }

            // Reached by any node type not matched above, and by a null node, because type
            // patterns never match null.
            throw new ErroCalculo("Expressão inválida.");
        }

        private static ErroCalculo SoProgramador(string op, int posicao)
        {
            // "~" is shown to the user as "not"; every other operator is shown as typed.
            string nome = op == "~" ? "not" : op;
            return new ErroCalculo("O operador '" + nome + "' é lógico (bit a bit) e só funciona no modo programador.", posicao);
        }

        private static Valor Binario(NoBinario b, ContextoReal c)
        {
            // "200 - 20%" é "200 - 20% de 200", como na calculadora do Windows e no dia a dia.
            if (b.Operador == "+" || b.Operador == "-")
                if (b.Direita is NoPosfixo p && p.Operador == "%")
                {
                    // This applies only when the right operand node is itself a % postfix. For
                    // "200 - 20%" the base is 200 and the percentage is 200·20/100 = 40, giving
                    // 160. Shapes like "2 * 20%" still take the plain path.
                    Valor baseValor = Avaliar(b.Esquerda, c);
                    Valor percentual = Valor.Dividir(Valor.Multiplicar(baseValor, Avaliar(p.Operando, c)), Valor.De(100));
                    return b.Operador == "+" ? Valor.Somar(baseValor, percentual) : Valor.Subtrair(baseValor, percentual);
                }

            // Left is evaluated before right, so errors on the left win.
            Valor esq = Avaliar(b.Esquerda, c);
            Valor dir = Avaliar(b.Direita, c);

            switch (b.Operador)
            {
                case "+": return Valor.Somar(esq, dir);
                case "-": return Valor.Subtrair(esq, dir);
                case "*": return Valor.Multiplicar(esq, dir);
                case "/":
                    // The zero divisor is caught before Valor.Dividir, so the message carries this
                    // node's position.
                    if (dir.EhZero)
                        throw new ErroCalculo("Divisão por zero. Nenhum número pode ser dividido por zero.", b.Posicao);
                    return Valor.Dividir(esq, dir);
                case "^": return Valor.Potencia(esq, dir);
                // The infix mod and div share Resto and Quociente with the resto() and quociente()
                // functions.
                case "mod": return Resto(esq, dir);
                case "div": return Quociente(esq, dir);
                default: throw SoProgramador(b.Operador, b.Posicao);
            }
        }

        private static Valor Nome(NoNome n, ContextoReal c)
        {
            // Built-in constants are matched before the variable table, so a variable stored under
            // one of these names is never read here.
            switch (n.Nome)
            {
                // pi, tau, e and phi are doubles, not exact values.
                case "pi": case "π": return Valor.De(Math.PI);
                case "tau": case "τ": return Valor.De(Math.PI * 2.0);
                case "e": return Valor.De(Math.E);
                case "fi": case "phi": case "φ": return Valor.De((1.0 + Math.Sqrt(5)) / 2.0);
                // ans/resp and mem are read from the context, not computed.
                case "ans": case "resp": return c.Ans;
                case "mem": return c.Memoria;
            }
            if (c.Variaveis.TryGetValue(n.Nome, out var valor)) return valor;
            // This catches a function name written without parentheses, such as "sen 30" parsed as
            // the bare name sen.
            if (Funcoes.Contains(n.Nome))
                throw new ErroCalculo("A função " + n.Nome + " precisa de parênteses, por exemplo " + n.Nome + "(30).", n.Posicao);
            throw new ErroCalculo("Nome desconhecido: '" + n.Nome + "'. Para criar uma variável, digite por exemplo " + n.Nome + " = 5.", n.Posicao);
        }

        private static void Exigir(NoChamada f, int minimo, int maximo, string exemplo)
        {
            // A maximo of int.MaxValue means "no upper limit". Exigir(f, 2, int.MaxValue, …) with
            // one argument produces "precisa de pelo menos 2 valores"; a 1..2 range produces "de 1
            // a 2 valores".
            int total = f.Argumentos.Count;
            if (total >= minimo && total <= maximo) return;
            string quantos = minimo == maximo
                ? (minimo == 1 ? "um valor" : minimo + " valores")
                : maximo == int.MaxValue
                    ? "pelo menos " + minimo + (minimo == 1 ? " valor" : " valores")
                    : "de " + minimo + " a " + maximo + " valores";
            throw new ErroCalculo("A função " + f.Nome + " precisa de " + quantos + ". Exemplo: " + exemplo + ".", f.Posicao);
        }

        private static List<Valor> Argumentos(NoChamada f, ContextoReal c)
        {
            // Arguments are evaluated left to right, and the first error stops the rest.
            var valores = new List<Valor>();
            foreach (No a in f.Argumentos)
                valores.Add(Avaliar(a, c));
            return valores;
        }

        private static Valor Chamar(NoChamada f, ContextoReal c)
        {
            List<Valor> v;
            // Every case calls Exigir before evaluating, so a wrong count is reported before any
            // argument error. Single-argument cases can therefore index f.Argumentos[0] directly.
            switch (f.Nome)
            {
                // Raízes
                case "raiz": case "sqrt": case "rq":
                    Exigir(f, 1, 2, "raiz(16) ou raiz(27; 3)");
                    v = Argumentos(f, c);
                    // With one argument this is a square root, and negatives are rejected. With
                    // two, v[1] is the index, so raiz(27; 3) is the cube root of 27, with no sign
                    // check here.
                    if (v.Count == 1)
                    {
                        if (v[0].Sinal < 0)
                            throw new ErroCalculo("Raiz quadrada de número negativo não é um número real.", f.Posicao);
                        return Valor.Raiz(v[0], Valor.De(2));
                    }
                    return Valor.Raiz(v[0], v[1]);

                case "cbrt": case "raizc": case "raizcubica":
                    Exigir(f, 1, 1, "raizc(27)");
                    // The cube root passes negative inputs straight to Valor.Raiz; no sign check
                    // is made here.
                    return Valor.Raiz(Avaliar(f.Argumentos[0], c), Valor.De(3));

                case "pot": case "potencia": case "pow":
                    Exigir(f, 2, 2, "pot(2; 10)");
                    v = Argumentos(f, c);
                    return Valor.Potencia(v[0], v[1]);

                case "abs": case "modulo":
                    Exigir(f, 1, 1, "abs(-5)");
                    return Valor.Abs(Avaliar(f.Argumentos[0], c));

                case "mod": case "resto":
                    Exigir(f, 2, 2, "resto(17; 5)");
                    v = Argumentos(f, c);
                    return Resto(v[0], v[1]);

                case "div": case "quociente":
                    Exigir(f, 2, 2, "quociente(17; 5)");
                    v = Argumentos(f, c);
                    return Quociente(v[0], v[1]);

                case "mmc": case "lcm":
                    Exigir(f, 2, int.MaxValue, "mmc(4; 6; 10)");
                    // mmc and mdc need at least two values, which MmcMdc relies on when it starts
                    // from lista[0].
                    return MmcMdc(Argumentos(f, c), true);

                case "mdc": case "gcd":
                    Exigir(f, 2, int.MaxValue, "mdc(12; 18)");
                    return MmcMdc(Argumentos(f, c), false);

                // perm and permutacao are routed to the factorial: fat(5) and perm(5) both give
                // 120.
                case "fat": case "fatorial": case "factorial": case "perm": case "permutacao":
                    Exigir(f, 1, 1, "fat(5)");
                    return Fatorial(Avaliar(f.Argumentos[0], c));

                case "gama": case "gamma":
                    Exigir(f, 1, 1, "gama(5)");
                    Valor g = Avaliar(f.Argumentos[0], c);
                    // For a positive integer, gama(n) = (n−1)!, so gama(5) = 4! = 24, exactly.
                    // Zero and negative integers are poles and are rejected. Everything else goes
                    // to the Lanczos double.
                    if (g.EhInteiro && g.Sinal > 0) return Fatorial(Valor.Subtrair(g, Valor.Um));
                    if (g.EhInteiro)
                        throw new ErroCalculo("A função gama não é definida para zero e inteiros negativos.", f.Posicao);
                    return Valor.De(Gama(g.D));

                // Trigonometria
                case "sen": case "sin":
                    Exigir(f, 1, 1, "sen(30)");
                    return Seno(Avaliar(f.Argumentos[0], c), c);

                case "cos":
                    Exigir(f, 1, 1, "cos(60)");
                    return Cosseno(Avaliar(f.Argumentos[0], c), c);

                case "tg": case "tan":
                    Exigir(f, 1, 1, "tg(45)");
                    return Tangente(Avaliar(f.Argumentos[0], c), c);

                case "cotg": case "cot":
                    Exigir(f, 1, 1, "cotg(45)");
                    Valor angCot = Avaliar(f.Argumentos[0], c);
                    // The cotangent is cos/sin. The sine is computed first so a zero can be
                    // rejected. In degrees, cotg(180) hits an exact zero sine and errors, while
                    // cotg(90) gives 0 because the cosine is exact.
                    Valor seno = Seno(angCot, c);
                    if (seno.EhZero)
                        throw new ErroCalculo("A cotangente não é definida neste ângulo.", f.Posicao);
                    return Valor.Dividir(Cosseno(angCot, c), seno);

                case "sec":
                    Exigir(f, 1, 1, "sec(60)");
                    // In degree mode, Cosseno returns an exact 0 at 90 and 270, so sec(90) is
                    // caught here instead of dividing by zero.
                    Valor cosSec = Cosseno(Avaliar(f.Argumentos[0], c), c);
                    if (cosSec.EhZero)
                        throw new ErroCalculo("A secante não é definida neste ângulo.", f.Posicao);
                    return Valor.Dividir(Valor.Um, cosSec);

                case "cossec": case "csc": case "cosec":
                    Exigir(f, 1, 1, "cossec(30)");
                    // The cosecant is undefined wherever Seno returns zero, exactly (0 and 180
                    // degrees) or snapped by Trig in radians.
                    Valor senC = Seno(Avaliar(f.Argumentos[0], c), c);
                    if (senC.EhZero)
                        throw new ErroCalculo("A cossecante não é definida neste ângulo.", f.Posicao);
                    return Valor.Dividir(Valor.Um, senC);

                case "asen": case "asin": case "arcsen": case "arcsin":
                    Exigir(f, 1, 1, "asen(0,5)");
                    // Inverse functions work on the double value. Their radian result is converted
                    // to the current unit by AnguloResultado, so asen(0,5) gives 30 in degree
                    // mode.
                    double arg = Avaliar(f.Argumentos[0], c).D;
                    if (arg < -1 || arg > 1)
                        throw new ErroCalculo("O arco seno só existe para valores entre -1 e 1.", f.Posicao);
                    return AnguloResultado(Math.Asin(arg), c);

                case "acos": case "arccos":
                    Exigir(f, 1, 1, "acos(0,5)");
                    double argAcos = Avaliar(f.Argumentos[0], c).D;
                    if (argAcos < -1 || argAcos > 1)
                        throw new ErroCalculo("O arco cosseno só existe para valores entre -1 e 1.", f.Posicao);
                    return AnguloResultado(Math.Acos(argAcos), c);

                case "atg": case "atan": case "arctg": case "arctan":
                    Exigir(f, 1, 1, "atg(1)");
                    return AnguloResultado(Math.Atan(Avaliar(f.Argumentos[0], c).D), c);

                case "atan2": case "atg2":
                    Exigir(f, 2, 2, "atan2(1; 1)");
                    v = Argumentos(f, c);
                    // The first argument is y and the second is x, the same order as Math.Atan2.
                    // atan2(1; 1) is 45 in degree mode; (0; 0) is rejected.
                    if (v[0].EhZero && v[1].EhZero)
                        throw new ErroCalculo("atan2(0; 0) não é definido.", f.Posicao);
                    return AnguloResultado(Math.Atan2(v[0].D, v[1].D), c);

                // Hiperbólicas
                case "senh": case "sinh":
                    Exigir(f, 1, 1, "senh(1)");
                    // The hyperbolic functions are double only, and Real passes each result
                    // through Valor.Limpar.
                    return Real(Math.Sinh(Avaliar(f.Argumentos[0], c).D));
                case "cosh":
                    Exigir(f, 1, 1, "cosh(1)");
                    return Real(Math.Cosh(Avaliar(f.Argumentos[0], c).D));
                case "tgh": case "tanh":
                    Exigir(f, 1, 1, "tgh(1)");
                    return Real(Math.Tanh(Avaliar(f.Argumentos[0], c).D));
                case "asenh": case "asinh": case "arcsenh":
                    Exigir(f, 1, 1, "asenh(1)");
                    double xs = Avaliar(f.Argumentos[0], c).D;
                    // The symmetric form sign(x)·ln(|x| + √(x²+1)) avoids the cancellation that x
                    // + √(x²+1) suffers for large negative x. It also makes asenh(-1) exactly
                    // −asenh(1).
                    return Real(Math.Sign(xs) * Math.Log(Math.Abs(xs) + Math.Sqrt(xs * xs + 1)));
                case "acosh": case "arccosh":
                    Exigir(f, 1, 1, "acosh(2)");
                    double xa = Avaliar(f.Argumentos[0], c).D;
                    if (xa < 1)
                        throw new ErroCalculo("O arco cosseno hiperbólico só existe para valores maiores ou iguais a 1.", f.Posicao);
                    // ln(x + √(x²−1)) is defined only from 1 upward, hence the guard above.
                    return Real(Math.Log(xa + Math.Sqrt(xa * xa - 1)));
                case "atgh": case "atanh": case "arctgh":
                    Exigir(f, 1, 1, "atgh(0,5)");
                    double xt = Avaliar(f.Argumentos[0], c).D;
                    if (xt <= -1 || xt >= 1)
                        throw new ErroCalculo("A arco tangente hiperbólica só existe para valores entre -1 e 1, sem incluí-los.", f.Posicao);
                    // 0.5·ln((1+x)/(1−x)). The endpoints are excluded because they give a division
                    // by zero or the log of zero.
                    return Real(0.5 * Math.Log((1 + xt) / (1 - xt)));

                // Logaritmos
                case "log": case "log10":
                    Exigir(f, 1, 2, "log(100) ou log(8; 2)");
                    v = Argumentos(f, c);
                    // The argument's sign is checked before the base. With one argument the base
                    // is 10, via Logaritmo, which tries to return an exact integer.
                    if (v[0].Sinal <= 0) throw new ErroCalculo("O logaritmo só existe para números maiores que zero.", f.Posicao);
                    if (v.Count == 1) return Logaritmo(v[0], Valor.De(10));
                    // A base of 1 would make Math.Log(b) zero, so both non-positive bases and 1
                    // are rejected.
                    if (v[1].Sinal <= 0 || Valor.Comparar(v[1], Valor.Um) == 0)
                        throw new ErroCalculo("A base do logaritmo precisa ser positiva e diferente de 1.", f.Posicao);
                    return Logaritmo(v[0], v[1]);
                case "log2": case "lb":
                    Exigir(f, 1, 1, "log2(8)");
                    Valor x2 = Avaliar(f.Argumentos[0], c);
                    if (x2.Sinal <= 0) throw new ErroCalculo("O logaritmo só existe para números maiores que zero.", f.Posicao);
                    return Logaritmo(x2, Valor.De(2));
                case "ln":
                    Exigir(f, 1, 1, "ln(10)");
                    Valor ln = Avaliar(f.Argumentos[0], c);
                    if (ln.Sinal <= 0) throw new ErroCalculo("O logaritmo natural só existe para números maiores que zero.", f.Posicao);
                    // ln(1) returns an exact zero instead of a double 0.
                    if (ln.EhExato && ln.Exato.EhInteiro && ln.Exato.Num.IsOne) return Valor.Zero;
                    return Real(Math.Log(ln.D));
                case "exp":
                    Exigir(f, 1, 1, "exp(1)");
                    Valor exp = Avaliar(f.Argumentos[0], c);
                    // exp(0) returns an exact 1; any other exponent gives a double.
                    if (exp.EhZero) return Valor.Um;
                    return Valor.De(Math.Exp(exp.D));

                // Arredondamento
                case "arred": case "round":
                    Exigir(f, 1, 2, "arred(3,14159; 2)");
                    v = Argumentos(f, c);
                    // The second argument must be a whole number from -100 to 100. Negative values
                    // round to tens, hundreds and so on: arred(1234; -2) gives 1200.
                    int casas = v.Count == 2 ? v[1].InteiroPequeno("O número de casas", -100, 100) : 0;
                    return Arredondar(v[0], casas);

                case "trunc": case "inteiro": case "int":
                    Exigir(f, 1, 1, "trunc(3,7)");
                    Valor ti = Avaliar(f.Argumentos[0], c);
                    // The exact branch keeps the result rational. The double branch uses
                    // Math.Truncate, so -3.7 gives -3; Math.Floor and Math.Ceiling below give -4
                    // and -3.
                    return ti.EhExato ? Valor.De(ti.Exato.Truncar()) : Valor.De(Math.Truncate(ti.Real));

                case "piso": case "floor": case "chao":
                    Exigir(f, 1, 1, "piso(3,7)");
                    Valor piso = Avaliar(f.Argumentos[0], c);
                    return piso.EhExato ? Valor.De(piso.Exato.Piso()) : Valor.De(Math.Floor(piso.Real));

                case "teto": case "ceil":
                    Exigir(f, 1, 1, "teto(3,2)");
                    Valor te = Avaliar(f.Argumentos[0], c);
                    return te.EhExato ? Valor.De(te.Exato.Teto()) : Valor.De(Math.Ceiling(te.Real));

                case "sinal": case "sign": case "sgn":
                    Exigir(f, 1, 1, "sinal(-4)");
                    // Returns the Valor's Sinal as a plain number.
                    return Valor.De(Avaliar(f.Argumentos[0], c).Sinal);

                case "frac":
                    Exigir(f, 1, 1, "frac(3,75)");
                    Valor fr = Avaliar(f.Argumentos[0], c);
                    // frac is x − trunc(x), so it keeps the sign of x. In the double branch,
                    // frac(-3,75) gives -0.75.
                    return fr.EhExato
                        ? Valor.De(fr.Exato - new Racional(fr.Exato.Truncar()))
                        : Valor.De(fr.Real - Math.Truncate(fr.Real));

                case "inv":
                    Exigir(f, 1, 1, "inv(4)");
                    return Valor.Dividir(Valor.Um, Avaliar(f.Argumentos[0], c));

                // Combinatória
                case "comb": case "ncr": case "combinacao":
                    Exigir(f, 2, 2, "comb(10; 3)");
                    v = Argumentos(f, c);
                    // The boolean picks combination (true) or arrangement (false): comb(10; 3) is
                    // 120 and arranjo(10; 3) is 720.
                    return Valor.De(Combinacao(v[0], v[1], true));

                case "arranjo": case "npr":
                    Exigir(f, 2, 2, "arranjo(10; 3)");
                    v = Argumentos(f, c);
                    return Valor.De(Combinacao(v[0], v[1], false));

                // Estatística
                case "media": case "mean":
                    Exigir(f, 1, int.MaxValue, "media(4; 8; 15)");
                    return Estatistica.Media(Argumentos(f, c));
                case "mediana": case "median":
                    Exigir(f, 1, int.MaxValue, "mediana(3; 9; 4; 7)");
                    return Estatistica.Mediana(Argumentos(f, c));
                case "moda":
                    Exigir(f, 1, int.MaxValue, "moda(2; 3; 3; 5)");
                    return Estatistica.Moda(Argumentos(f, c));
                case "soma": case "sum":
                    Exigir(f, 1, int.MaxValue, "soma(1; 2; 3)");
                    return Estatistica.Soma(Argumentos(f, c));
                case "produto": case "prod":
                    Exigir(f, 1, int.MaxValue, "produto(2; 3; 4)");
                    // The product starts from the exact one, so it stays exact while every factor
                    // is exact.
                    Valor prod = Valor.Um;
                    foreach (Valor a in Argumentos(f, c)) prod = Valor.Multiplicar(prod, a);
                    return prod;
                case "min":
                    Exigir(f, 1, int.MaxValue, "min(4; 2; 9)");
                    // Aggregate without a seed keeps the earlier element on ties. It would throw
                    // on an empty list, but Exigir guarantees at least one value.
                    return Argumentos(f, c).Aggregate((a, b) => Valor.Comparar(b, a) < 0 ? b : a);
                case "max":
                    Exigir(f, 1, int.MaxValue, "max(4; 2; 9)");
                    return Argumentos(f, c).Aggregate((a, b) => Valor.Comparar(b, a) > 0 ? b : a);
                case "amplitude":
                    Exigir(f, 1, int.MaxValue, "amplitude(4; 2; 9)");
                    var amp = Argumentos(f, c);
                    // The range is max − min, so amplitude(4; 2; 9) is 9 − 2 = 7.
                    Valor maior = amp.Aggregate((a, b) => Valor.Comparar(b, a) > 0 ? b : a);
                    Valor menor = amp.Aggregate((a, b) => Valor.Comparar(b, a) < 0 ? b : a);
                    return Valor.Subtrair(maior, menor);
                case "variancia": case "varp":
                    Exigir(f, 1, int.MaxValue, "varp(2; 4; 4; 4; 5; 5; 7; 9)");
                    // The flag selects the variance variant. The two true cases, vara and dpa,
                    // demand at least two values in Exigir.
                    return Estatistica.Variancia(Argumentos(f, c), false);
                case "vara":
                    Exigir(f, 2, int.MaxValue, "vara(2; 4; 4; 4; 5; 5; 7; 9)");
                    return Estatistica.Variancia(Argumentos(f, c), true);
                case "desvio": case "dp": case "dpp":
                    Exigir(f, 1, int.MaxValue, "dp(2; 4; 4; 4; 5; 5; 7; 9)");
                    // The standard deviation is the square root of the same variance that varp or
                    // vara returns.
                    return Valor.Raiz(Estatistica.Variancia(Argumentos(f, c), false), Valor.De(2));
                case "dpa":
                    Exigir(f, 2, int.MaxValue, "dpa(2; 4; 4; 4; 5; 5; 7; 9)");
                    return Valor.Raiz(Estatistica.Variancia(Argumentos(f, c), true), Valor.De(2));
                case "mediageo": case "mediageometrica":
                    Exigir(f, 1, int.MaxValue, "mediageo(2; 8)");
                    var geo = Argumentos(f, c);
                    Valor produtoGeo = Valor.Um;
                    foreach (Valor a in geo)
                    {
                        // Every value must be positive. The product then takes the n-th root:
                        // mediageo(2; 8) = √16 = 4.
                        if (a.Sinal <= 0) throw new ErroCalculo("A média geométrica exige números positivos.", f.Posicao);
                        produtoGeo = Valor.Multiplicar(produtoGeo, a);
                    }
                    return Valor.Raiz(produtoGeo, Valor.De(geo.Count));
                case "mediahar": case "mediaharmonica":
                    Exigir(f, 1, int.MaxValue, "mediahar(2; 6)");
                    var har = Argumentos(f, c);
                    Valor somaInv = Valor.Zero;
                    foreach (Valor a in har)
                    {
                        // n / Σ(1/a): mediahar(2; 6) = 2 / (1/2 + 1/6) = 2 / (2/3) = 3.
                        if (a.EhZero) throw new ErroCalculo("A média harmônica não aceita zero.", f.Posicao);
                        somaInv = Valor.Somar(somaInv, Valor.Dividir(Valor.Um, a));
                    }
                    return Valor.Dividir(Valor.De(har.Count), somaInv);
                case "hipot": case "hypot":
                    // The square root of the sum of squares: hipot(3; 4) = √25 = 5. Extra
                    // arguments extend this to more dimensions.
                    Exigir(f, 2, int.MaxValue, "hipot(3; 4)");
                    Valor soma = Valor.Zero;
                    foreach (Valor a in Argumentos(f, c))
                        soma = Valor.Somar(soma, Valor.Multiplicar(a, a));
                    return Valor.Raiz(soma, Valor.De(2));

                // Outras
                case "aleatorio": case "rand": case "random":
                    Exigir(f, 0, 2, "aleatorio() ou aleatorio(1; 6)");
                    v = Argumentos(f, c);
                    // With no arguments, this returns c.Sorteio.NextDouble().
                    if (v.Count == 0) return Valor.De(c.Sorteio.NextDouble());
                    // With one argument, 1 is inserted as the lower bound, so aleatorio(6) draws
                    // from 1 to 6.
                    if (v.Count == 1) v.Insert(0, Valor.Um);
                    BigInteger minimo = v[0].Inteiro("O sorteio");
                    BigInteger maximo = v[1].Inteiro("O sorteio");
                    // Reversed limits are swapped, so aleatorio(6; 1) behaves like aleatorio(1;
                    // 6).
                    if (minimo > maximo) { BigInteger troca = minimo; minimo = maximo; maximo = troca; }
                    // This keeps both casts in int range and stops (int)maximo + 1 from
                    // overflowing.
                    if (minimo < int.MinValue || maximo >= int.MaxValue)
                        throw new ErroCalculo("Os limites do sorteio são grandes demais.", f.Posicao);
                    // The upper limit passed is maximo + 1. With an exclusive upper bound, as in
                    // System.Random.Next, maximo itself can be drawn.
                    return Valor.De(c.Sorteio.Next((int)minimo, (int)maximo + 1));

                case "graus":
                    Exigir(f, 1, 1, "graus(pi)");
                    // graus and rad always convert between radians and degrees in doubles,
                    // whatever the current angle unit is.
                    return Real(Avaliar(f.Argumentos[0], c).D * 180.0 / Math.PI);

                case "rad": case "radianos":
                    Exigir(f, 1, 1, "rad(180)");
                    return Real(Avaliar(f.Argumentos[0], c).D * Math.PI / 180.0);

                case "porcento":
                    // Conveniência: porcento(15; 200) é 15% de 200, sem escrever 200 × 15 / 100.
                    Exigir(f, 2, 2, "porcento(15; 200), que dá 15% de 200");
                    v = Argumentos(f, c);
                    // porcento(15; 200) = 15·200/100 = 30.
                    return Valor.Dividir(Valor.Multiplicar(v[0], v[1]), Valor.De(100));

                default:
                    // Multiplicação implícita entre variável e parênteses (A(x + 20), com A = 1000
                    // vale 1000 × (x + 20)). Restrita a variáveis e constantes, para não mascarar, por exemplo, cos(30) escrito errado.
                    if (c.Variaveis.ContainsKey(f.Nome) || Constantes.Contains(f.Nome))
                    {
                        // Nome supplies the variable or constant value. The argument count is
                        // checked only afterwards, so A() or A(1; 2) report "não é uma função".
                        // With A = 1000, A(5) gives 5000.
                        Valor multiplicador = Nome(new NoNome { Nome = f.Nome, Posicao = f.Posicao }, c);
                        if (f.Argumentos.Count != 1)
                            throw new ErroCalculo("'" + f.Nome + "' não é uma função.", f.Posicao);
                        return Valor.Multiplicar(multiplicador, Avaliar(f.Argumentos[0], c));
                    }
                    throw new ErroCalculo("Função desconhecida: '" + f.Nome + "'. Pressione F1 para ver a lista de funções.", f.Posicao);
            }
        }

        private static Valor Real(double d)
        {
            // Wraps a double result after passing it through Valor.Limpar; most double-only
            // functions return through here.
            return Valor.De(Valor.Limpar(d));
        }

        private static Valor Resto(Valor x, Valor y)
        {
            // This is a floored remainder, so it takes the sign of the divisor: -7 mod 3 = −7 −
            // 3·floor(−7/3) = −7 + 9 = 2. The error carries no position.
            if (y.EhZero) throw new ErroCalculo("Resto da divisão por zero não existe.");
            if (x.EhExato && y.EhExato)
            {
                // Com valores exatos o resto segue a divisão exata: 5,5 mod 2,2 dá 1,1, sem erro de arredondamento.
                Racional q = x.Exato / y.Exato;
                // The quotient is floored exactly, then subtracted: 5,5 mod 2,2 → q = 5/2, floor
                // 2, 5.5 − 4.4 = 1.1.
                return Valor.De(x.Exato - y.Exato * new Racional(q.Piso()));
            }
            double a = x.D, b = y.D;
            // The double path uses the same floored formula as the exact one.
            return Valor.De(a - b * Math.Floor(a / b));
        }

        private static Valor Quociente(Valor x, Valor y)
        {
            if (y.EhZero) throw new ErroCalculo("Divisão por zero. Nenhum número pode ser dividido por zero.");
            if (x.EhExato && y.EhExato)
                return Valor.De((x.Exato / y.Exato).Piso());
            return Valor.De(Math.Floor(x.D / y.D));
        }

        private static Valor MmcMdc(List<Valor> lista, bool mmc)
        {
            string nome = mmc ? "O MMC" : "O MDC";
            string exemplo = mmc ? "mmc(12; 18)" : "mdc(12; 18)";
            // Com inteiros exatos o cálculo é exato mesmo para números grandes.
            if (lista.All(v => v.EhExato && v.Exato.EhInteiro))
            {
                // The list is folded pairwise starting from lista[0]: mmc(4; 6; 10) goes 4 → 12 →
                // 60.
                BigInteger r = lista[0].Exato.Num;
                for (int i = 1; i < lista.Count; i++)
                    r = mmc ? Numeros.Mmc(r, lista[i].Exato.Num) : Numeros.Mdc(r, lista[i].Exato.Num);
                // O resultado é não negativo, como no caso fracionário mais abaixo (mdc(-12; 18) = 6).
                return Valor.De(BigInteger.Abs(r));
            }
            if (lista.All(v => v.EhExato))
            {
                // Frações: mmc de a/b e c/d é mmc(a,c) sobre mdc(b,d), e dualmente para o mdc.
                BigInteger num = BigInteger.Abs(lista[0].Exato.Num);
                // Only the numerator gets Abs. For example, mmc(1/2; 3/4) takes mmc(1, 3) = 3 over
                // mdc(2, 4) = 2, giving 3/2.
                BigInteger den = lista[0].Exato.Den;
                for (int i = 1; i < lista.Count; i++)
                {
                    Racional r = lista[i].Exato;
                    num = mmc ? Numeros.Mmc(num, r.Num) : Numeros.Mdc(num, r.Num);
                    den = mmc ? Numeros.Mdc(den, r.Den) : Numeros.Mmc(den, r.Den);
                }
                return Valor.Fracao(BigInteger.Abs(num), den);
            }
            // This is reached when any value is a double, including inexact results like pi.
            throw new ErroCalculo(nome + " precisa de números inteiros ou frações exatas. Separe os números com ponto e vírgula, como " + exemplo + ".");
        }

        /// <summary>v! exato quando v é inteiro; senão gama(v + 1).</summary>
        public static Valor Fatorial(Valor v)
        {
            // Whole values take the BigInteger path, even when stored as doubles. Other values go
            // through Gama(d + 1).
            if (v.EhInteiro)
            {
                BigInteger n = v.EhExato ? v.Exato.Num : new BigInteger(v.Real);
                if (n.Sign < 0) throw new ErroCalculo("Não existe fatorial de número negativo.");
                // 5000 is the cap on the exact factorial; larger n is rejected before any
                // multiplication.
                if (n > 5000) throw new ErroCalculo("O fatorial é grande demais. O limite é 5000!.");
                return Valor.De(Numeros.Fatorial((int)n));
            }
            double d = v.D;
            // Gama(d + 1) exceeds the double range a little above d = 170, so larger non-integers
            // are rejected.
            if (d > 170) throw new ErroCalculo("O resultado é grande demais para ser calculado.");
            if (d < 0 && d == Math.Floor(d))
                throw new ErroCalculo("Não existe fatorial de número negativo.");
            // 0,5! = Γ(1.5) ≈ 0.886.
            return Valor.De(Gama(d + 1));
        }

        /// <summary>Função gama (Lanczos), para o fatorial de números que não são inteiros.</summary>
        public static double Gama(double x)
        {
            // For x below 0.5 the reflection formula Γ(x) = π / (sin(πx)·Γ(1−x)) is used. Since
            // 1−x is then above 0.5, the recursion happens at most once.
            if (x < 0.5)
                return Math.PI / (Math.Sin(Math.PI * x) * Gama(1 - x));
            // After this shift the series below computes Γ(z+1) for z = x − 1, which is Γ of the
            // original x.
            x -= 1;
            double[] coeficientes =
            {
                0.99999999999980993, 676.5203681218851, -1259.1392167224028, 771.32342877765313,
                -176.61502916214059, 12.507343278686905, -0.13857109526572012, 9.9843695780195716e-6,
                1.5056327351493116e-7
            };
            double a = coeficientes[0], t = x + 7.5;
            for (int i = 1; i < coeficientes.Length; i++)
                a += coeficientes[i] / (x + i);
            return Math.Sqrt(2 * Math.PI) * Math.Pow(t, x + 0.5) * Math.Exp(-t) * a;
        }

        private static BigInteger Combinacao(Valor nv, Valor kv, bool combinacao)
        {
            // The label passed to Inteiro names the operation in the error shown for non-integer
            // input.
            BigInteger n = nv.Inteiro("A combinação e o arranjo");
            BigInteger k = kv.Inteiro("A combinação e o arranjo");
            if (n.Sign < 0 || k.Sign < 0)
                throw new ErroCalculo("Combinação e arranjo exigem números positivos.");
            if (k > n)
                throw new ErroCalculo("O número de elementos escolhidos não pode ser maior que o total.");
            // For combinations C(n,k) = C(n,n−k), so the loop runs over the smaller one: comb(100;
            // 98) takes only 2 steps.
            BigInteger k2 = combinacao && n - k < k ? n - k : k;
            // The cap bounds the loop length, not n itself.
            if (k2 > 100000) throw new ErroCalculo("Os números são grandes demais para este cálculo.");
            int kInt = (int)k2;
            BigInteger r = BigInteger.One;
            for (int i = 0; i < kInt; i++)
            {
                r *= (n - i);
                // Each division is exact, because the running product of i+1 consecutive integers
                // is divisible by (i+1)!. For comb(10; 3): 10/1 = 10, 10·9/2 = 45, 45·8/3 = 120.
                if (combinacao) r /= (i + 1);
            }
            return r;
        }

        private static Valor Arredondar(Valor x, int casas)
        {
            if (x.EhExato)
            {
                Racional mult = casas >= 0
                    ? new Racional(BigInteger.Pow(10, casas))
                    : new Racional(BigInteger.One, BigInteger.Pow(10, -casas));
                Racional vezes = x.Exato * mult;
                Racional meio = new Racional(1, 2);
                // This rounds half away from zero exactly. With casas = 2, 3.14159·100 = 314.159,
                // plus ½, floors to 314, giving 3.14. −2.5 gives −floor(3) = −3.
                BigInteger r = vezes.Sinal >= 0 ? (vezes + meio).Piso() : -((-vezes + meio).Piso());
                return Valor.De(new Racional(r) / mult);
            }
            // Math.Round(double, int) accepts only 0 to 15 digits. Other counts scale by 10^casas
            // instead.
            if (casas >= 0 && casas <= 15)
                return Valor.De(Math.Round(x.Real, casas, MidpointRounding.AwayFromZero));
            double p = Math.Pow(10, casas);
            return Valor.De(Math.Round(x.Real * p, MidpointRounding.AwayFromZero) / p);
        }

        private static Valor Logaritmo(Valor x, Valor b)
        {
            // This tries for an exact integer result. log(1000) may come out as a double slightly
            // off 3; it rounds to 3, and since 10³ equals 1000 exactly, the exact 3 is returned.
            if (x.EhExato && b.EhExato && b.Exato.EhInteiro && b.Exato.Num > 1)
            {
                double tentativa = Math.Log(x.D) / Math.Log(b.D);
                double r = Math.Round(tentativa);
                // |r| ≤ 100000 bounds the exact power computed for verification.
                if (Math.Abs(tentativa - r) < 1e-9 && Math.Abs(r) <= 100000)
                {
                    Valor potencia = Valor.Potencia(b, Valor.De((long)r));
                    if (potencia.EhExato && potencia.Exato.Comparar(x.Exato) == 0)
                        return Valor.De((long)r);
                }
            }
            // Used when no exact integer result is confirmed, including for non-integer or double
            // bases.
            return Real(Math.Log(x.D) / Math.Log(b.D));
        }

        /// <summary>Converte um valor em graus (operador °) para a unidade de ângulo em uso.</summary>
        private static Valor GrausParaUnidade(Valor v, ContextoReal c)
        {
            // In radians mode, 180° becomes π as a double. In grads mode, 90° × 10/9 = 100 grads,
            // exactly. In degrees the value is unchanged.
            switch (c.Angulo)
            {
                case UnidadeAngulo.Radianos: return Valor.De(v.D * Math.PI / 180.0);
                case UnidadeAngulo.Grados: return Valor.Multiplicar(v, Valor.Fracao(10, 9));
                default: return v;
            }
        }

        private static Racional GrausExatos(Valor v, ContextoReal c)
        {
            // Null means "use the double path": the value is inexact, or the unit is radians.
            if (!v.EhExato) return null;
            if (c.Angulo == UnidadeAngulo.Graus) return v.Exato;
            // Grads become degrees by 9/10, so 100 grads gives 90.
            if (c.Angulo == UnidadeAngulo.Grados) return v.Exato * new Racional(9, 10);
            return null;
        }

        private static Racional Mod360(Racional g)
        {
            Racional p = new Racional(360);
            // The result lies in [0, 360): −30 becomes 330, and 390 becomes 30.
            return g - p * new Racional((g / p).Piso());
        }

        private static double Radianos(Valor v, ContextoReal c)
        {
            // 180 degrees or 200 grads both become π.
            switch (c.Angulo)
            {
                case UnidadeAngulo.Graus: return v.D * Math.PI / 180.0;
                case UnidadeAngulo.Grados: return v.D * Math.PI / 200.0;
                default: return v.D;
            }
        }

        /// <summary>O erro do cálculo perto de um zero exato (Math.Sin(π) não é zero, é 1,2E-16). Um resultado pequeno
        /// de argumento também quase zero (sen(1E-20)) passa intacto.</summary>
        private static double Trig(double v, double argumento)
        {
            return Math.Abs(v) < 1e-15 && Math.Abs(argumento) > 1e-10 ? 0.0 : Valor.Limpar(v);
        }

        // Com a unidade em graus ou grados, os ângulos notáveis dão resultado exato: 0, 1, -1 e ±1/2 no seno e
        // no cosseno, e 0 e ±1 na tangente.
        private static Valor Seno(Valor v, ContextoReal c)
        {
            // In exact degree or grad mode the angle is reduced mod 360. For example, −30 → 330
            // gives −1/2 exactly.
            Racional g = GrausExatos(v, c);
            if (g != null)
            {
                Racional r = Mod360(g);
                if (r.EhInteiro)
                {
                    int gr = (int)r.Num;
                    // Since r is in [0, 360), gr / 90 is 0 to 3, indexing sin 0, 90, 180 and 270.
                    if (gr % 90 == 0) return Valor.De(new[] { 0, 1, 0, -1 }[gr / 90]);
                    if (gr == 30 || gr == 150) return Valor.Fracao(1, 2);
                    if (gr == 210 || gr == 330) return Valor.Fracao(-1, 2);
                }
                // Non-notable exact angles use the reduced angle. Passing 1 as the argument makes
                // Trig snap any result below 1e-15 to zero.
                return Valor.De(Trig(Math.Sin(r.ParaDouble() * Math.PI / 180.0), 1));
            }
            // Radians, or an inexact value in any unit: the raw radian value is passed, so a tiny
            // result from a tiny angle is kept.
            double radianos = Radianos(v, c);
            return Valor.De(Trig(Math.Sin(radianos), radianos));
        }

        private static Valor Cosseno(Valor v, ContextoReal c)
        {
            Racional g = GrausExatos(v, c);
            if (g != null)
            {
                Racional r = Mod360(g);
                if (r.EhInteiro)
                {
                    int gr = (int)r.Num;
                    // The table gives the cosine at 0, 90, 180 and 270; 60 and 300 give ½, and 120
                    // and 240 give −½.
                    if (gr % 90 == 0) return Valor.De(new[] { 1, 0, -1, 0 }[gr / 90]);
                    if (gr == 60 || gr == 300) return Valor.Fracao(1, 2);
                    if (gr == 120 || gr == 240) return Valor.Fracao(-1, 2);
                }
                // As in Seno, passing 1 always snaps a tiny cosine of an exact angle to zero.
                return Valor.De(Trig(Math.Cos(r.ParaDouble() * Math.PI / 180.0), 1));
            }
            double radianos = Radianos(v, c);
            return Valor.De(Trig(Math.Cos(radianos), radianos));
        }

        private static Valor Tangente(Valor v, ContextoReal c)
        {
            // Plain tangent: an undefined angle throws instead of returning the large value.
            return Tangente(v, c, false);
        }

        private static Valor Tangente(Valor v, ContextoReal c, bool paraCotangente)
        {
            Racional g = GrausExatos(v, c);
            if (g != null)
            {
                Racional r = Mod360(g);
                if (r.EhInteiro)
                {
                    // The tangent has period 180, so 225 folds to 45 and gives 1, and 315 folds to
                    // 135 and gives −1.
                    int gr = (int)r.Num % 180;
                    if (gr == 0) return Valor.Zero;
                    if (gr == 90)
                    {
                        // With paraCotangente set, 90 and 270 return 1e300 instead of throwing.
                        if (paraCotangente) return Valor.De(1e300);
                        throw new ErroCalculo("A tangente não é definida em 90 graus nem em 270 graus.");
                    }
                    if (gr == 45) return Valor.Um;
                    if (gr == 135) return Valor.De(-1);
                }
                return Valor.De(Trig(Math.Tan(r.ParaDouble() * Math.PI / 180.0), 1));
            }
            double radianos = Radianos(v, c);
            // An undefined angle in radians is detected through the snapped cosine: at π/2,
            // Math.Cos gives about 6e-17, which Trig turns into 0.
            if (Trig(Math.Cos(radianos), radianos) == 0)
            {
                if (paraCotangente) return Valor.De(1e300);
                throw new ErroCalculo("A tangente não é definida neste ângulo.");
            }
            return Valor.De(Trig(Math.Tan(radianos), radianos));
        }

        private static Valor AnguloResultado(double radianos, ContextoReal c)
        {
            // Radian results from the inverse functions are converted to the current unit and
            // passed through Real, so atg(1) gives 45 in degrees and 50 in grads.
            switch (c.Angulo)
            {
                case UnidadeAngulo.Graus: return Real(radianos * 180.0 / Math.PI);
                case UnidadeAngulo.Grados: return Real(radianos * 200.0 / Math.PI);
                default: return Real(radianos);
            }
        }
    }
}
