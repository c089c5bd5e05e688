/*
 * Provides the calculator's arithmetic core. Numeros holds BigInteger helpers for parsing, integer
 * roots, primality, factoring and base conversion. Valor wraps a number as either an exact
 * Racional or an approximate double. Its operations stay exact while both operands are exact and
 * fall back to doubles otherwise, using Numeros for exact roots and bit sizes. Texto strips
 * accents and case from strings. Errors the code detects are thrown as ErroCalculo with a
 * user-facing message.
 */
namespace CalculadoraAcessivel.Matematica
{
    using global::System;
    using global::System.Collections.Generic;
    using global::System.Globalization;
    using global::System.Numerics;
    using global::System.Text;
    public static class Numeros
    {
        /// <summary>
        /// NumberStyles.None accepts only digits, so signs, spaces and separators fail; null or
        /// empty reads as zero.
        /// </summary>
        public static BigInteger LerInteiro(string digitos)
        {
            if (string.IsNullOrEmpty(digitos))
            {
                return BigInteger.Zero;
            }

            return BigInteger.Parse(digitos, NumberStyles.None, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Divides the two values converted to double; when that overflows or underflows, it works
        /// through logarithms so huge operands still give a finite quotient.
        /// </summary>
        public static double ParaDouble(BigInteger n, BigInteger d)
        {
            if (n.IsZero)
            {
                return 0.0;
            }

            double x = (double)n;
            double y = (double)d;
            if (!double.IsInfinity(x) && !double.IsInfinity(y) && y != 0.0)
            {
                double r = x / y;
                if (r != 0.0 && !double.IsInfinity(r) && !double.IsNaN(r))
                {
                    return r;
                }
            }

            // Example: 10^400 and 10^399 both convert to infinity, so the result is exp(ln n − ln
            // d) = 10; the sign comes from the signs of n and d.
            double viaLog = Math.Exp(BigInteger.Log(BigInteger.Abs(n)) - BigInteger.Log(BigInteger.Abs(d)));
            return (n.Sign < 0) == (d.Sign < 0) ? viaLog : -viaLog;
        }

        public static int Bits(BigInteger n)
        {
            n = BigInteger.Abs(n);
            if (n.IsZero)
            {
                return 0;
            }

            // ToByteArray is little-endian two's complement, so every byte but the last counts 8
            // bits and the last adds its own bit length: 128 gives bytes 80 00, so 8 + 0 = 8, and
            // 1 gives 0 + 1 = 1.
            byte[] bytes = n.ToByteArray();
            int bits = (bytes.Length - 1) * 8;
            int ultimo = bytes[bytes.Length - 1];
            while (ultimo != 0)
            {
                bits++;
                ultimo >>= 1;
            }

            return bits;
        }

        public static int Algarismos(BigInteger n)
        {
            return BigInteger.Abs(n).ToString(CultureInfo.InvariantCulture).Length;
        }

        /// <summary>
        /// Floor of the k-th root by integer Newton iteration; throws for negative n or k below 1.
        /// </summary>
        public static BigInteger RaizInteira(BigInteger n, int k)
        {
            if (n.Sign < 0)
            {
                throw new ErroCalculo("Raiz inteira de número negativo.");
            }

            if (k < 1)
            {
                throw new ErroCalculo("Índice de raiz inválido.");
            }

            if (n.IsZero || n.IsOne || k == 1)
            {
                return n;
            }

            int bits = Bits(n);
            // Starting at 2^ceil(bits/k), which is at least the root, x only decreases and is
            // returned once it stops shrinking. Example n = 10, k = 2: x = 4, then (4 + 2)/2 = 3,
            // then (3 + 3)/2 = 3 is not below x, so 3.
            BigInteger x = BigInteger.One << ((bits + k - 1) / k);
            for (; ; )
            {
                BigInteger y = (((k - 1) * x) + (n / BigInteger.Pow(x, k - 1))) / k;
                if (y >= x)
                {
                    return x;
                }

                x = y;
            }
        }

        /// <summary>
        /// Returns null unless numerator and denominator are both perfect k-th powers: 9/4 with k =
        /// 2 gives 3/2, and −8/27 with k = 3 gives −2/3.
        /// </summary>
        public static Racional RaizExata(Racional r, int k)
        {
            bool negativo = r.Sinal < 0;
            if (negativo && k % 2 == 0)
            {
                return null;
            }

            BigInteger absNum = BigInteger.Abs(r.Num);
            // Operands above 200000 bits count as having no exact root, so callers approximate
            // instead.
            if (Bits(absNum) > 200000 || Bits(r.Den) > 200000)
            {
                return null;
            }

            BigInteger n = RaizInteira(absNum, k);
            if (BigInteger.Pow(n, k) != absNum)
            {
                return null;
            }

            BigInteger d = RaizInteira(r.Den, k);
            if (BigInteger.Pow(d, k) != r.Den)
            {
                return null;
            }

            return new Racional(negativo ? -n : n, d);
        }

        public static BigInteger Mdc(BigInteger a, BigInteger b)
        {
            return BigInteger.GreatestCommonDivisor(a, b);
        }

        /// <summary>
        /// Dividing before multiplying keeps the intermediate small: 4 and 6 give 4/2·6 = 12.
        /// </summary>
        public static BigInteger Mmc(BigInteger a, BigInteger b)
        {
            if (a.IsZero || b.IsZero)
            {
                return BigInteger.Zero;
            }

            return BigInteger.Abs(a / BigInteger.GreatestCommonDivisor(a, b) * b);
        }

        public static BigInteger Fatorial(int n)
        {
            BigInteger resultado = BigInteger.One;
            for (int i = 2; i <= n; i++)
            {
                resultado *= i;
            }

            return resultado;
        }

        private static readonly int[] PrimosPequenos = { 2, 3, 5, 7, 11, 13, 17, 19, 23, 29, 31, 37, 41, 43, 47 };

        /// <summary>
        /// Numbers below 2 are not prime, and a match or divisor among PrimosPequenos settles the
        /// small cases.
        /// </summary>
        public static bool EhPrimo(BigInteger n)
        {
            if (n < 2)
            {
                return false;
            }

            foreach (int p in PrimosPequenos)
            {
                if (n == p)
                {
                    return true;
                }

                if ((n % p).IsZero)
                {
                    return false;
                }
            }

            // Teste de Miller-Rabin usando os primos pequenos como bases.
            BigInteger d = n - 1;
            // Past the trial loop n is odd and above 47, so n − 1 = d·2^s with s ≥ 1.
            int s = 0;
            while (d.IsEven)
            {
                d >>= 1;
                s++;
            }

            foreach (int a in PrimosPequenos)
            {
                // A base passes if a^d mod n is 1 or n − 1, or if up to s − 1 squarings reach n −
                // 1; a base that never does proves n composite.
                BigInteger x = BigInteger.ModPow(a, d, n);
                if (x.IsOne || x == n - 1)
                {
                    continue;
                }

                bool composto = true;
                for (int i = 1; i < s; i++)
                {
                    x = BigInteger.ModPow(x, 2, n);
                    if (x == n - 1)
                    {
                        composto = false;
                        break;
                    }
                }

                if (composto)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Returns the factorization of |n| as ascending (prime, exponent) pairs, e.g. 360 gives
        /// (2,3), (3,2), (5,1); throws below 2 or above 40 digits.
        /// </summary>
        public static List<KeyValuePair<BigInteger, int>> Fatorar(BigInteger n)
        {
            n = BigInteger.Abs(n);
            if (n < 2)
            {
                throw new ErroCalculo("Só números inteiros maiores que 1 podem ser fatorados.");
            }

            if (Algarismos(n) > 40)
            {
                throw new ErroCalculo("O número é grande demais para ser fatorado aqui (limite de 40 algarismos).");
            }

            SortedDictionary<BigInteger, int> fatores = new SortedDictionary<BigInteger, int>();
            BigInteger restante = n;
            // Tries 2 and then odd numbers; composite candidates never divide, since their prime
            // factors are already removed. If the loop ends because p² exceeds the remainder, that
            // remainder is 1 or prime; ending at 100000 can leave a composite.
            for (int p = 2; p < 100000 && (long)p * p <= restante; p += p == 2 ? 1 : 2)
            {
                while ((restante % p).IsZero)
                {
                    Acrescentar(fatores, p);
                    restante /= p;
                }
            }

            if (restante > 1)
            {
                FatorarGrande(restante, fatores);
            }

            List<KeyValuePair<BigInteger, int>> lista = new List<KeyValuePair<BigInteger, int>>();
            foreach (var par in fatores)
            {
                lista.Add(par);
            }

            return lista;
        }

        /// <summary>
        /// TryGetValue leaves atual at 0 for a new prime, so its first occurrence stores 1.
        /// </summary>
        private static void Acrescentar(SortedDictionary<BigInteger, int> fatores, BigInteger p)
        {
            int atual;
            fatores.TryGetValue(p, out atual);
            fatores[p] = atual + 1;
        }

        /// <summary>
        /// Primes are recorded directly; composites are split at a found divisor and both parts
        /// recursed, since that divisor may itself be composite.
        /// </summary>
        private static void FatorarGrande(BigInteger n, SortedDictionary<BigInteger, int> fatores)
        {
            if (n.IsOne)
            {
                return;
            }

            if (EhPrimo(n))
            {
                Acrescentar(fatores, n);
                return;
            }

            // Pollard-rho: encontra um divisor do composto restante.
            BigInteger divisor = PollardRho(n);
            FatorarGrande(divisor, fatores);
            FatorarGrande(n / divisor, fatores);
        }

        /// <summary>
        /// Floyd cycle search on x² + c mod n: x moves one step, y two, and gcd(|x − y|, n) exposes
        /// a factor. A gcd equal to n means this c failed and the next one is tried; 199 constants
        /// of up to 2000000 steps each are allowed.
        /// </summary>
        private static BigInteger PollardRho(BigInteger n)
        {
            if (n.IsEven)
            {
                return 2;
            }

            for (int c = 1; c < 200; c++)
            {
                BigInteger x = 2;
                BigInteger y = 2;
                BigInteger d = BigInteger.One;
                for (int i = 0; d.IsOne && i < 2000000; i++)
                {
                    x = ((x * x) + c) % n;
                    y = ((y * y) + c) % n;
                    y = ((y * y) + c) % n;
                    d = BigInteger.GreatestCommonDivisor(BigInteger.Abs(x - y), n);
                }

                if (d != n && !d.IsOne)
                {
                    return d;
                }
            }

            throw new ErroCalculo("Não foi possível fatorar este número em tempo razoável.");
        }

        /// <summary>
        /// Repeated DivRem yields digits least significant first, so each is inserted at the front:
        /// 255 in base 16 gives "FF". The digit string allows bases up to 36.
        /// </summary>
        public static string Digitos(BigInteger n, int b)
        {
            if (n.IsZero)
            {
                return "0";
            }

            bool negativo = n.Sign < 0;
            n = BigInteger.Abs(n);
            StringBuilder sb = new StringBuilder();
            while (!n.IsZero)
            {
                BigInteger resto;
                n = BigInteger.DivRem(n, b, out resto);
                sb.Insert(0, "0123456789ABCDEFGHIJKLMNOPQRSTUVWXYZ"[(int)resto]);
            }

            if (negativo)
            {
                sb.Insert(0, '-');
            }

            return sb.ToString();
        }

        /// <summary>
        /// Letters in either case map to 10–35; any other character gets 99, which no base up to 36
        /// accepts.
        /// </summary>
        public static int ValorDigito(char c)
        {
            if (c >= '0' && c <= '9')
            {
                return c - '0';
            }

            if (c >= 'a' && c <= 'z')
            {
                return c - 'a' + 10;
            }

            if (c >= 'A' && c <= 'Z')
            {
                return c - 'A' + 10;
            }

            return 99;
        }

        /// <summary>
        /// Skips '_' separators, so "1_0" in base 2 reads as 2; a string with only separators or
        /// nothing throws, and posicao is passed into each error.
        /// </summary>
        public static BigInteger LerNaBase(string digitos, int b, int posicao = -1)
        {
            BigInteger resultado = BigInteger.Zero;
            bool algum = false;
            foreach (char ch in digitos)
            {
                if (ch == '_')
                {
                    continue;
                }

                int v = ValorDigito(ch);
                if (v >= b)
                {
                    throw new ErroCalculo("O dígito '" + ch + "' não existe na base " + NomeBase(b) + ".", posicao);
                }

                resultado = (resultado * b) + v;
                algum = true;
            }

            if (!algum)
            {
                throw new ErroCalculo("Número sem dígitos.", posicao);
            }

            return resultado;
        }

        public static string NomeBase(int b)
        {
            switch (b)
            {
                case 2:
                    return "binária (2)";
                case 8:
                    return "octal (8)";
                case 10:
                    return "decimal (10)";
                case 16:
                    return "hexadecimal (16)";
                default:
                    return b.ToString(CultureInfo.InvariantCulture);
            }
        }
    }

    /// <summary>
    /// Exact when Exato holds a Racional; otherwise only Real is meaningful. Values never change
    /// after construction.
    /// </summary>
    public sealed class Valor
    {
        public static readonly Valor Zero = new Valor(Racional.Zero, 0.0);
        public static readonly Valor Um = new Valor(Racional.Um, 0.0);
        public Racional Exato { get; private set; }
        public double Real { get; private set; }

        private Valor(Racional exato, double real)
        {
            Exato = exato;
            Real = real;
        }

        public static Valor De(Racional r)
        {
            return new Valor(r, 0.0);
        }

        public static Valor De(BigInteger n)
        {
            return new Valor(new Racional(n), 0.0);
        }

        public static Valor De(long n)
        {
            return new Valor(new Racional(n), 0.0);
        }

        public static Valor Fracao(BigInteger num, BigInteger den)
        {
            return new Valor(new Racional(num, den), 0.0);
        }

        /// <summary>
        /// Rejects NaN and infinities, so an approximate Real is always finite.
        /// </summary>
        public static Valor De(double d)
        {
            if (double.IsNaN(d))
            {
                throw new ErroCalculo("O resultado é indefinido: não é um número real.");
            }

            if (double.IsInfinity(d))
            {
                throw new ErroCalculo("O resultado é grande demais para ser calculado.");
            }

            // Replaces negative zero, which compares equal to 0.0, with positive zero.
            if (d == 0.0)
            {
                d = 0.0;
            }

            return new Valor(null, d);
        }
        public bool EhExato => Exato != null;

        public double D => Exato != null ? Exato.ParaDouble() : Real;

        public int Sinal => Exato != null ? Exato.Sinal : Math.Sign(Real);

        public bool EhZero => Sinal == 0;

        public bool EhInteiro
        {
            get
            {
                if (Exato != null)
                {
                    return Exato.EhInteiro;
                }

                // Counts as integral only if whole and below 2^53 in magnitude, where doubles hold
                // every integer exactly.
                return Real == Math.Floor(Real) && Math.Abs(Real) < 9007199254740992.0;
            }
        }

        public BigInteger Inteiro(string contexto)
        {
            if (Exato != null && Exato.EhInteiro)
            {
                return Exato.Num;
            }

            if (Exato == null && EhInteiro)
            {
                return new BigInteger(Real);
            }

            throw new ErroCalculo(contexto + " precisa de número inteiro.");
        }

        /// <summary>
        /// The range check keeps the final int cast within bounds; contexto names the operand in
        /// messages.
        /// </summary>
        public int InteiroPequeno(string contexto, int minimo, int maximo)
        {
            BigInteger v = Inteiro(contexto);
            if (v < minimo || v > maximo)
            {
                throw new ErroCalculo(contexto + " precisa de um inteiro entre " + minimo.ToString(CultureInfo.InvariantCulture) + " e " + maximo.ToString(CultureInfo.InvariantCulture) + ".");
            }

            return (int)v;
        }

        /// <summary>
        /// Exact only when both operands are exact; otherwise the sum is done in doubles and may
        /// throw on overflow.
        /// </summary>
        public static Valor Somar(Valor a, Valor b)
        {
            return a.EhExato && b.EhExato ? De(a.Exato + b.Exato) : De(a.D + b.D);
        }

        public static Valor Subtrair(Valor a, Valor b)
        {
            return a.EhExato && b.EhExato ? De(a.Exato - b.Exato) : De(a.D - b.D);
        }

        public static Valor Multiplicar(Valor a, Valor b)
        {
            if (a.EhExato && b.EhExato)
            {
                return De(a.Exato * b.Exato);
            }

            // A zero factor gives exact Zero even against an approximate value.
            if (a.EhZero || b.EhZero)
            {
                return Zero;
            }

            return De(a.D * b.D);
        }

        public static Valor Dividir(Valor a, Valor b)
        {
            if (b.EhZero)
            {
                throw new ErroCalculo("Divisão por zero. Nenhum número pode ser dividido por zero.");
            }

            return a.EhExato && b.EhExato ? De(a.Exato / b.Exato) : De(a.D / b.D);
        }
        public static Valor Negar(Valor a)
        {
            return a.EhExato ? De(-a.Exato) : De(-a.Real);
        }

        public static Valor Abs(Valor a)
        {
            return a.Sinal < 0 ? Negar(a) : a;
        }

        /// <summary>
        /// Mixed pairs compare as doubles, so the exact side is rounded first.
        /// </summary>
        public static int Comparar(Valor a, Valor b)
        {
            return a.EhExato && b.EhExato ? a.Exato.Comparar(b.Exato) : a.D.CompareTo(b.D);
        }

        /// <summary>
        /// Integer exponents use exact BigInteger powers, fractional exponents with denominator up
        /// to 1000 try an exact root first, and everything else goes to PotenciaReal.
        /// </summary>
        public static Valor Potencia(Valor a, Valor b)
        {
            if (a.EhExato && b.EhExato)
            {
                Racional baseR = a.Exato;
                Racional exp = b.Exato;
                if (exp.EhInteiro)
                {
                    BigInteger e = exp.Num;
                    if (baseR.EhZero)
                    {
                        if (e.Sign < 0)
                        {
                            throw new ErroCalculo("Zero elevado a expoente negativo não existe, pois seria uma divisão por zero.");
                        }

                        // 0^0 is taken as 1.
                        return e.IsZero ? Um : Zero;
                    }

                    // Bases 1 and −1 are settled by parity, so huge exponents stay exact.
                    if (baseR.EhInteiro && baseR.Num.IsOne)
                    {
                        return Um;
                    }

                    if (baseR.EhInteiro && baseR.Num == BigInteger.MinusOne)
                    {
                        return e.IsEven ? Um : De(BigInteger.MinusOne);
                    }

                    BigInteger absE = BigInteger.Abs(e);
                    // Trava contra expoentes gigantes: em vez de travar horas, recorre à aproximação.
                    double estimativaBits = (Numeros.Bits(baseR.Num) > Numeros.Bits(baseR.Den)
                        ? Numeros.Bits(baseR.Num)
                        : Numeros.Bits(baseR.Den)) * (double)absE;
                    // Exact powering runs only if |e| ≤ 1000000 and the size estimate, max bits ×
                    // |e|, stays within 400000.
                    if (absE <= 1000000 && estimativaBits <= 400000)
                    {
                        int e32 = (int)absE;
                        // Example: (2/3)^−2 becomes 4/9 and is then inverted to 9/4.
                        Racional r = new Racional(BigInteger.Pow(baseR.Num, e32), BigInteger.Pow(baseR.Den, e32));
                        if (e.Sign < 0)
                        {
                            r = r.Inverso();
                        }

                        return De(r);
                    }

                    return PotenciaReal(a.D, b.D);
                }

                // x^(p/n) is taken as (n-th root of x)^p: 8^(2/3) finds root 2, then 2² = 4
                // through the integer branch.
                if (exp.Den <= 1000)
                {
                    int n = (int)exp.Den;
                    if (baseR.Sinal < 0 && n % 2 == 0)
                    {
                        throw new ErroCalculo("Raiz de índice par de número negativo não é um número real.");
                    }

                    Racional raiz = Numeros.RaizExata(baseR, n);
                    if (raiz != null)
                    {
                        return Potencia(De(raiz), De(new Racional(exp.Num)));
                    }

                    // A negative base reaches here only with odd n, so the result is negative
                    // exactly when p is odd: (−2)^(1/3) ≈ −1.26.
                    double v = Math.Pow(Math.Abs(baseR.ParaDouble()), exp.ParaDouble());
                    if (baseR.Sinal < 0 && !exp.Num.IsEven)
                    {
                        v = -v;
                    }

                    return De(v);
                }
            }

            return PotenciaReal(a.D, b.D);
        }

        /// <summary>
        /// Reports the two cases where Math.Pow would return infinity or NaN with clear messages.
        /// </summary>
        private static Valor PotenciaReal(double x, double y)
        {
            if (x == 0.0 && y < 0.0)
            {
                throw new ErroCalculo("Zero elevado a expoente negativo não existe, pois seria uma divisão por zero.");
            }

            if (x < 0.0 && y != Math.Floor(y))
            {
                throw new ErroCalculo("Base negativa com expoente fracionário não dá um número real. Para raiz de índice ímpar, use raiz(x; n).");
            }

            return De(Math.Pow(x, y));
        }
        /// <summary>
        /// The index must be an integer. Up to 1000 in magnitude it becomes an exact 1/n, so
        /// Potencia can find exact roots. Larger indices use a double 1/n, taking odd roots of
        /// negatives as −(|x|^(1/n)), while even ones are rejected by PotenciaReal.
        /// </summary>
        public static Valor Raiz(Valor x, Valor indice)
        {
            BigInteger n = indice.Inteiro("O índice da raiz");
            if (n.IsZero)
            {
                throw new ErroCalculo("Não existe raiz de índice zero.");
            }

            if (BigInteger.Abs(n) > 1000)
            {
                if (x.Sinal < 0 && !n.IsEven)
                {
                    return Negar(Potencia(Negar(x), De(1.0 / (double)n)));
                }

                return Potencia(x, De(1.0 / (double)n));
            }

            if (x.Sinal < 0 && n.IsEven)
            {
                throw new ErroCalculo("Raiz de índice par de número negativo não é um número real.");
            }

            return Potencia(x, Fracao(BigInteger.One, n));
        }
        /// <summary>
        /// Rounds to 15 significant digits by formatting and reparsing, so 0.30000000000000004
        /// becomes 0.3; NaN and infinities pass unchanged.
        /// </summary>
        public static double Limpar(double v)
        {
            if (double.IsNaN(v) || double.IsInfinity(v))
            {
                return v;
            }

            return double.Parse(v.ToString("G15", CultureInfo.InvariantCulture), CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// The invariant "R" format round-trips the double and always uses '.' as the decimal
        /// point.
        /// </summary>
        public override string ToString()
        {
            return Exato != null ? Exato.ToString() : Real.ToString("R", CultureInfo.InvariantCulture);
        }
    }
    public static class Texto
    {
        /// <summary>
        /// Decomposes to FormD, drops combining marks and recomposes, so "ação" becomes "acao";
        /// null yields "".
        /// </summary>
        public static string SemAcentos(string s)
        {
            if (string.IsNullOrEmpty(s))
            {
                return s ?? "";
            }

            string normalizada = s.Normalize(NormalizationForm.FormD);
            StringBuilder sb = new StringBuilder(normalizada.Length);
            foreach (char c in normalizada)
            {
                if (CharUnicodeInfo.GetUnicodeCategory(c) != UnicodeCategory.NonSpacingMark)
                {
                    sb.Append(c);
                }
            }

            return sb.ToString().Normalize(NormalizationForm.FormC);
        }

        /// <summary>
        /// "Raíz" and "RAIZ" both give "raiz".
        /// </summary>
        public static string Normalizar(string nome)
        {
            return SemAcentos(nome ?? "").ToLowerInvariant();
        }
    }
}
