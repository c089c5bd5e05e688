using System;
using System.Numerics;

namespace CalculadoraAcessivel.Matematica
{
    /// <summary>
    /// Erro que a calculadora mostra na tela como aviso, em vez de deixar o programa fechar.
    /// Posicao: índice do caractere que errou na conta, quando o analisador sabe onde foi
    /// (-1 quando o erro vem do cálculo, sem posição).
    /// </summary>
    public sealed class ErroCalculo : Exception
    {
        public int Posicao { get; private set; }
        public ErroCalculo(string mensagem) : this(mensagem, -1) { }
        public ErroCalculo(string mensagem, int posicao) : base(mensagem) { Posicao = posicao; }
    }

    /// <summary>Número racional exato (numerador e denominador inteiros arbitrarios). Sempre irredutível, denominador positivo.</summary>
    public sealed class Racional
    {
        public BigInteger Num { get; private set; }
        public BigInteger Den { get; private set; }

        public Racional(BigInteger num) : this(num, BigInteger.One) { }

        public Racional(BigInteger num, BigInteger den)
        {
            if (den.IsZero) throw new ErroCalculo("Divisão por zero. Nenhum número pode ser dividido por zero.");
            // Moving the sign to the numerator keeps Den positive. Comparar and Piso rely on this.
            if (den.Sign < 0) { num = -num; den = -den; }
            BigInteger g = BigInteger.GreatestCommonDivisor(num, den);
            // Since gcd(0, d) = d, a zero numerator always reduces to 0/1.
            if (!g.IsZero && !g.IsOne) { num /= g; den /= g; }
            Num = num; Den = den;
        }

        /// <summary>
        /// This is only valid because the value is always stored reduced.
        /// </summary>
        public bool EhInteiro { get { return Den.IsOne; } }
        public bool EhZero { get { return Num.IsZero; } }
        public int Sinal { get { return Num.Sign; } }

        public static Racional operator +(Racional a, Racional b) { return new Racional(a.Num * b.Den + b.Num * a.Den, a.Den * b.Den); }
        public static Racional operator -(Racional a, Racional b) { return new Racional(a.Num * b.Den - b.Num * a.Den, a.Den * b.Den); }
        public static Racional operator *(Racional a, Racional b) { return new Racional(a.Num * b.Num, a.Den * b.Den); }
        public static Racional operator /(Racional a, Racional b)
        {
            if (b.Num.IsZero) throw new ErroCalculo("Divisão por zero. Nenhum número pode ser dividido por zero.");
            return new Racional(a.Num * b.Den, a.Den * b.Num);
        }
        public static Racional operator -(Racional a) { return new Racional(-a.Num, a.Den); }

        public Racional Abs() { return new Racional(BigInteger.Abs(Num), Den); }
        /// <summary>
        /// On zero this throws the division-by-zero error, because the new denominator is 0.
        /// </summary>
        public Racional Inverso() { return new Racional(Den, Num); }

        /// <summary>Piso: o inteiro menor ou igual.</summary>
        public BigInteger Piso()
        {
            BigInteger resto;
            BigInteger q = BigInteger.DivRem(Num, Den, out resto);
            // DivRem rounds toward zero, so a negative remainder means the quotient is one above
            // the floor. For -7/2, q is -3 and resto is -1, giving -4.
            if (resto.Sign < 0) q -= BigInteger.One;
            return q;
        }

        /// <summary>Teto: o inteiro maior ou igual.</summary>
        public BigInteger Teto()
        {
            // Ceiling is minus the floor of the negated value. For 7/2, the floor of -7/2 is -4,
            // so the result is 4.
            return -(new Racional(-Num, Den)).Piso();
        }

        /// <summary>Arredondado em direção a zero.</summary>
        public BigInteger Truncar()
        {
            return BigInteger.Divide(Num, Den);
        }

        /// <summary>Compara dois exatos sem perda: -1 se a menor, 0 igual, 1 maior.</summary>
        public int Comparar(Racional outro)
        {
            // Cross-multiplying keeps the order only because both denominators are positive, which
            // the constructor guarantees.
            return (Num * outro.Den).CompareTo(outro.Num * Den);
        }

        public double ParaDouble()
        {
            return Numeros.ParaDouble(Num, Den);
        }

        public override string ToString()
        {
            if (EhInteiro) return Num.ToString(System.Globalization.CultureInfo.InvariantCulture);
            return Num.ToString(System.Globalization.CultureInfo.InvariantCulture) + "/" + Den.ToString(System.Globalization.CultureInfo.InvariantCulture);
        }

        /// <summary>Monta um decimal exato: parteInteira.fração × 10^expoente, com período (para dízimas periódicas).</summary>
        public static Racional DeDecimal(string inteira, string fracao, string periodo, int expoente)
        {
            inteira = inteira ?? ""; fracao = fracao ?? ""; periodo = periodo ?? "";
            BigInteger valor = Numeros.LerInteiro(inteira + fracao);
            BigInteger num, den;
            if (periodo.Length == 0)
            {
                num = valor;
                den = BigInteger.Pow(10, fracao.Length);
            }
            else
            {
                // x = (tudo − parte que não repete) / (10^casas × (10^per − 1)), com tudo = inteiro + fração + período
                BigInteger tudo = Numeros.LerInteiro(inteira + fracao + periodo);
                // Worked example for 0.1(6): tudo is 16 and valor is 1, so num is 15 and den is 10
                // × 9 = 90, which reduces to 1/6.
                num = tudo - valor;
                den = BigInteger.Pow(10, fracao.Length) * (BigInteger.Pow(10, periodo.Length) - BigInteger.One);
            }
            // The exponent is capped before 10^|expoente| is built.
            if (Math.Abs(expoente) > 100000)
                throw new ErroCalculo("Expoente de dez grande demais.");
            if (expoente > 0) num *= BigInteger.Pow(10, expoente);
            else if (expoente < 0) den *= BigInteger.Pow(10, -expoente);
            return new Racional(num, den);
        }

        public static readonly Racional Zero = new Racional(BigInteger.Zero, BigInteger.One);
        public static readonly Racional Um = new Racional(BigInteger.One, BigInteger.One);
    }
}
