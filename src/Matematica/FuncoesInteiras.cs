/*
 * Evaluates expression trees as fixed-width integers for the programmer mode and formats the
 * result in several bases. ContextoInteiro holds the word size, signedness, input base, last
 * answer and variables, and its Ajustar wraps a value into the word, raising the Ajustado flag
 * when wrapping changed it. Avaliar walks the tree recursively, evaluating operands before handing
 * them to Operar or Chamar, and most results pass through Ajustar, so later steps see in-range
 * values. Formatar then renders the final value in the input base, with decimal, hex, octal,
 * binary, unsigned and character details.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Numerics;
using System.Text;

namespace CalculadoraAcessivel.Matematica
{
    public sealed class ContextoInteiro
    {
        /// <summary>
        /// Word width in bits; Modulo is 2 to this power, so 8 gives 256.
        /// </summary>
        public int Bits = 64;
        public bool ComSinal = true;
        public int Base = 10;                 // base de entrada
        public BigInteger Ans = BigInteger.Zero;
        public readonly Dictionary<string, BigInteger> Variaveis = new Dictionary<string, BigInteger>();
        /// <summary>
        /// Within this file it is only ever set to true, by Ajustar and by the power case in
        /// Operar.
        /// </summary>
        public bool Ajustado;                 // true se algum resultado estourou a palavra

        public BigInteger Modulo { get { return BigInteger.One << Bits; } }

        /// <summary>
        /// Wraps v into the word: take v modulo 2^Bits, lift a negative remainder into [0, 2^Bits),
        /// then for signed words move the upper half down to negatives. With 8 signed bits, 200
        /// becomes -56 and raises Ajustado, while -1 goes -1, 255, -1 and leaves the flag alone
        /// because the result equals the input.
        /// </summary>
        public BigInteger Ajustar(BigInteger v)
        {
            BigInteger m = Modulo;
            // BigInteger % keeps the sign of v, hence the correction on the next line.
            BigInteger r = v % m;
            if (r.Sign < 0) r += m;
            // m >> 1 is the first value that no longer fits as a positive, 128 for 8 bits.
            if (ComSinal && r >= m >> 1) r -= m;
            if (r != v) Ajustado = true;
            return r;
        }

        /// <summary>
        /// Gives the two's-complement bit pattern of v as a non-negative number without touching
        /// Ajustado; with 8 bits, -1 becomes 255.
        /// </summary>
        public BigInteger SemSinal(BigInteger v)
        {
            BigInteger m = Modulo;
            BigInteger r = v % m;
            if (r.Sign < 0) r += m;
            return r;
        }
    }

    public static class AvaliadorInteiro
    {
        /// <summary>
        /// Checks the normalized name against the function list, the ans/resp aliases and the
        /// stored variables.
        /// </summary>
        public static bool NomeConhecido(string nome, ContextoInteiro c)
        {
            string n = Texto.Normalizar(nome);
            return Funcoes.Contains(n) || n == "ans" || n == "resp" || c.Variaveis.ContainsKey(n);
        }

        public static BigInteger Avaliar(No no, ContextoInteiro c)
        {
            NoNumero nNum = no as NoNumero;
            // A literal is read in its own token base and then wrapped, so a literal wider than
            // the word is truncated and flags Ajustado.
            if (nNum != null) return c.Ajustar(Numeros.LerNaBase(nNum.Token.Inteira, nNum.Token.Base, nNum.Posicao));

            NoNome nNome = no as NoNome;
            if (nNome != null)
            {
                // Wrapping again keeps stored values in range if Bits or ComSinal changed after
                // they were stored.
                if (nNome.Nome == "ans" || nNome.Nome == "resp") return c.Ajustar(c.Ans);
                BigInteger v;
                if (c.Variaveis.TryGetValue(nNome.Nome, out v)) return c.Ajustar(v);
                if (Funcoes.Contains(nNome.Nome))
                    throw new ErroCalculo("A função " + nNome.Nome + " precisa de parênteses, por exemplo " + nNome.Nome + "(5; 3).", nNome.Posicao);
                // When the input base is not hexadecimal and Sintaxe.SoDigitosHex accepts the
                // name, the error suggests switching base or adding the 0x prefix instead of the
                // generic unknown-name message.
                if (c.Base != 16 && Sintaxe.SoDigitosHex(nNome.Nome))
                    throw new ErroCalculo("'" + nNome.Nome + "' parece um número hexadecimal. Escolha a base de entrada hexadecimal ou escreva 0x" + nNome.Nome.ToUpperInvariant() + ".", nNome.Posicao);
                throw new ErroCalculo("Nome desconhecido: '" + nNome.Nome + "'.", nNome.Posicao);
            }

            NoUnario nUn = no as NoUnario;
            if (nUn != null)
            {
                BigInteger v = Avaliar(nUn.Operando, c);
                switch (nUn.Operador)
                {
                    case "-": return c.Ajustar(-v);
                    case "~": return c.Ajustar(~v);
                    // The square root is returned as is, without passing through Ajustar.
                    case "√": return RaizInteira(v, nUn.Posicao);
                    default: throw new ErroCalculo("Operador desconhecido.", nUn.Posicao);
                }
            }

            NoPosfixo nPos = no as NoPosfixo;
            if (nPos != null)
            {
                BigInteger v = Avaliar(nPos.Operando, c);
                if (nPos.Operador == "!")
                {
                    if (v.Sign < 0) throw new ErroCalculo("Não existe fatorial de número negativo.", nPos.Posicao);
                    // Caps the operand so the int cast below cannot overflow and the product stays
                    // bounded.
                    if (v > 10000) throw new ErroCalculo("O fatorial é grande demais.", nPos.Posicao);
                    return c.Ajustar(Numeros.Fatorial((int)v));
                }
                throw new ErroCalculo("O operador " + nPos.Operador + " não existe no modo programador.", nPos.Posicao);
            }

            NoBinario nBin = no as NoBinario;
            if (nBin != null)
            {
                // Both sides are evaluated left to right before the operator is looked at, so an
                // error on the left is reported first.
                BigInteger x = Avaliar(nBin.Esquerda, c);
                BigInteger y = Avaliar(nBin.Direita, c);
                return Operar(nBin.Operador, x, y, c, nBin.Posicao);
            }

            NoChamada nChamada = no as NoChamada;
            if (nChamada != null) return Chamar(nChamada, c);

            throw new ErroCalculo("Expressão inválida.");
        }

        /// <summary>
        /// Applies a binary operator to already wrapped operands and wraps the result; Chamar
        /// reuses it for named forms such as mod, div, shl, shr and pot.
        /// </summary>
        private static BigInteger Operar(string op, BigInteger x, BigInteger y, ContextoInteiro c, int posicao)
        {
            switch (op)
            {
                case "+": return c.Ajustar(x + y);
                case "-": return c.Ajustar(x - y);
                case "*": return c.Ajustar(x * y);
                // BigInteger.Divide truncates toward zero and Remainder keeps the dividend's sign,
                // so -7 div 2 is -3 and -7 mod 2 is -1. In an 8-bit signed word, -128 / -1 gives
                // 128, which wraps to -128 and flags Ajustado.
                case "div":
                case "/":
                    if (y.IsZero) throw new ErroCalculo("Divisão por zero. Nenhum número pode ser dividido por zero.", posicao);
                    return c.Ajustar(BigInteger.Divide(x, y));
                case "mod":
                    if (y.IsZero) throw new ErroCalculo("Resto da divisão por zero não existe.", posicao);
                    return c.Ajustar(BigInteger.Remainder(x, y));
                case "^":
                    if (y.Sign < 0) throw new ErroCalculo("No modo programador o expoente não pode ser negativo.", posicao);
                    // a potência exata mostra o estouro; com expoente maior que a palavra, só 0, 1 e -1 cabem
                    if (y <= c.Bits) return c.Ajustar(BigInteger.Pow(x, (int)y));
                    // ModPow already returns a value inside the modulus, so Ajustar would not see
                    // the overflow; the flag is raised by hand unless the base is 0, 1 or -1. For
                    // 8 signed bits, 3^9 becomes 19683 mod 256 = 227, which Ajustar turns into
                    // -29.
                    if (BigInteger.Abs(x) > 1) c.Ajustado = true;
                    return c.Ajustar(BigInteger.ModPow(x, y, c.Modulo));
                case "and": return c.Ajustar(x & y);
                case "or": return c.Ajustar(x | y);
                case "xor": return c.Ajustar(x ^ y);
                // The NOT forms complement the unbounded result and rely on Ajustar to cut it back
                // to the word, so nand(12; 10) in 8 signed bits is ~8 = -9.
                case "nand": return c.Ajustar(~(x & y));
                case "nor": return c.Ajustar(~(x | y));
                case "xnor": return c.Ajustar(~(x ^ y));
                // Shift counts above Bits are clamped, so any larger left shift still wraps to 0.
                case "<<": return c.Ajustar(x << Deslocamento(y, c, posicao));
                // For unsigned words the bit pattern is shifted, so zeros come in from the left;
                // in a signed word -8 >> 1 is -4.
                case ">>":
                {
                    int k = Deslocamento(y, c, posicao);
                    // com sinal: aritmético, como em C e Rust
                    return c.Ajustar(c.ComSinal ? (x >> k) : (c.SemSinal(x) >> k));
                }
                default: throw new ErroCalculo("Operador desconhecido: " + op, posicao);
            }
        }

        /// <summary>
        /// Rejects negative counts and clamps the rest to Bits; shifting by the full width already
        /// reaches the limit result (0, or -1 for a negative signed right shift), so larger counts
        /// give the same answer.
        /// </summary>
        private static int Deslocamento(BigInteger y, ContextoInteiro c, int posicao)
        {
            if (y.Sign < 0) throw new ErroCalculo("O deslocamento de bits não pode ser negativo.", posicao);
            if (y > c.Bits) return c.Bits;
            return (int)y;
        }

        private static BigInteger RaizInteira(BigInteger v, int posicao)
        {
            if (v.Sign < 0) throw new ErroCalculo("Raiz quadrada de número negativo não é um número real.", posicao);
            return Numeros.RaizInteira(v, 2);
        }

        /// <summary>
        /// Throws with a usage example unless the call has exactly n arguments; the message says um
        /// valor for one and the number otherwise.
        /// </summary>
        private static void Exigir(NoChamada f, int n, string exemplo)
        {
            if (f.Argumentos.Count != n)
                throw new ErroCalculo("A função " + f.Nome + " precisa de " + (n == 1 ? "um valor" : n.ToString(CultureInfo.InvariantCulture) + " valores") + ". Exemplo: " + exemplo + ".", f.Posicao);
        }

        /// <summary>
        /// Every argument is evaluated before any arity check, so an error inside an argument
        /// surfaces first; then the name selects the operation.
        /// </summary>
        private static BigInteger Chamar(NoChamada f, ContextoInteiro c)
        {
            List<BigInteger> args = new List<BigInteger>();
            foreach (No a in f.Argumentos) args.Add(Avaliar(a, c));

            switch (f.Nome)
            {
                case "and": case "or": case "xor": case "nor": case "nand": case "xnor":
                case "mod": case "div":
                    Exigir(f, 2, f.Nome + "(12; 10)");
                    // These names reuse the infix operator code, so mod(12; 10) behaves exactly
                    // like 12 mod 10.
                    return Operar(f.Nome, args[0], args[1], c, f.Posicao);
                case "not":
                    Exigir(f, 1, "not(5)");
                    return c.Ajustar(~args[0]);
                case "shl": case "shr":
                    Exigir(f, 2, f.Nome == "shl" ? "shl(1; 4)" : "shr(16; 2)");
                    return Operar(f.Nome == "shl" ? "<<" : ">>", args[0], args[1], c, f.Posicao);
                case "rol": case "ror":
                {
                    Exigir(f, 2, f.Nome + "(1; 3)");
                    // rotação de bits: deslocamento circular dentro da palavra, bit a bit
                    BigInteger v = c.SemSinal(args[0]);
                    // The count is taken unsigned and reduced modulo Bits, so in 8 bits rol(x; -1)
                    // becomes a rotation by 7.
                    int k = (int)(BigInteger.Remainder(c.SemSinal(args[1]), c.Bits));
                    // A right rotation by k is a left rotation by Bits - k; the outer % turns k =
                    // 0 back into 0.
                    if (f.Nome == "ror") k = (c.Bits - k) % c.Bits;
                    BigInteger m = c.Modulo - 1;
                    // Bits leaving the top come back at the bottom through v >> (Bits - k); with k
                    // = 0 that shift is by the full width and yields 0. In 8 bits, rol(0x81; 1)
                    // gives (258 | 1) & 255 = 3.
                    BigInteger r = ((v << k) | (v >> (c.Bits - k))) & m;
                    return c.Ajustar(r);
                }
                case "abs":
                    Exigir(f, 1, "abs(-5)");
                    return c.Ajustar(BigInteger.Abs(args[0]));
                case "min":
                    // min and max compare the already wrapped arguments and return one of them, so
                    // they skip a further wrap.
                    if (args.Count == 0) throw new ErroCalculo("Informe pelo menos um valor.", f.Posicao);
                    { BigInteger m = args[0]; foreach (var a in args) if (a < m) m = a; return m; }
                case "max":
                    if (args.Count == 0) throw new ErroCalculo("Informe pelo menos um valor.", f.Posicao);
                    { BigInteger m = args[0]; foreach (var a in args) if (a > m) m = a; return m; }
                case "mdc": case "gcd":
                    // Folds pairwise over the list; GreatestCommonDivisor returns a non-negative
                    // value, which is then wrapped.
                    if (args.Count < 2) throw new ErroCalculo("O MDC precisa de pelo menos dois valores.", f.Posicao);
                    { BigInteger m = args[0]; for (int i = 1; i < args.Count; i++) m = BigInteger.GreatestCommonDivisor(m, args[i]); return c.Ajustar(m); }
                case "mmc": case "lcm":
                    if (args.Count < 2) throw new ErroCalculo("O MMC precisa de pelo menos dois valores.", f.Posicao);
                    { BigInteger m = args[0]; for (int i = 1; i < args.Count; i++) m = Numeros.Mmc(m, args[i]); return c.Ajustar(m); }
                case "raiz": case "sqrt":
                    Exigir(f, 1, "raiz(81)");
                    return RaizInteira(args[0], f.Posicao);
                case "pot": case "pow":
                    Exigir(f, 2, "pot(2; 10)");
                    return Operar("^", args[0], args[1], c, f.Posicao);
                case "bit":
                    Exigir(f, 2, "bit(5; 0)");
                    if (args[1].Sign < 0 || args[1] >= c.Bits) throw new ErroCalculo("A posição do bit vai de 0 a " + (c.Bits - 1) + ".", f.Posicao);
                    // Reads one bit of the unsigned pattern, so bit(-1; 7) is 1 in any word of at
                    // least 8 bits.
                    return (c.SemSinal(args[0]) >> (int)args[1]) & BigInteger.One;
                case "contarbits": case "popcount":
                {
                    Exigir(f, 1, "contarbits(255)");
                    // Counting the unsigned pattern makes negatives count their two's-complement
                    // ones: -1 in 8 bits gives 8.
                    BigInteger v = c.SemSinal(args[0]);
                    int k = 0;
                    // The loop stops once every set bit has been shifted out, at most Bits passes
                    // since v is below 2^Bits.
                    while (!v.IsZero) { if (!v.IsEven) k++; v >>= 1; }
                    return k;
                }
                case "fat": case "fatorial":
                    Exigir(f, 1, "fat(5)");
                    if (args[0].Sign < 0) throw new ErroCalculo("Não existe fatorial de número negativo.", f.Posicao);
                    if (args[0] > 10000) throw new ErroCalculo("O fatorial é grande demais.", f.Posicao);
                    return c.Ajustar(Numeros.Fatorial((int)args[0]));
                case "inverterbytes": case "bswap":
                {
                    Exigir(f, 1, "inverterbytes(0x1234)");
                    // Only whole bytes can be swapped, so widths such as 12 bits are rejected.
                    if (c.Bits % 8 != 0) throw new ErroCalculo("A inversão de bytes precisa de palavra múltipla de 8 bits.", f.Posicao);
                    BigInteger v = c.SemSinal(args[0]);
                    BigInteger r = BigInteger.Zero;
                    // Each pass moves the low byte of v onto the low end of r, reversing the byte
                    // order: with 16 bits, 0x1234 gives 0x34 and then 0x3412.
                    for (int i = 0; i < c.Bits / 8; i++) { r = (r << 8) | (v & 0xFF); v >>= 8; }
                    return c.Ajustar(r);
                }
                default:
                    throw new ErroCalculo("Função desconhecida no modo programador: '" + f.Nome + "'. Pressione F1 para ver a lista.", f.Posicao);
            }
        }

        /// <summary>
        /// Hex and Oct show the unsigned bit pattern, so -1 in 8 bits prints the digits of 255
        /// rather than a minus sign.
        /// </summary>
        public static string Hex(BigInteger v, ContextoInteiro c) { return Numeros.Digitos(c.SemSinal(v), 16); }
        public static string Oct(BigInteger v, ContextoInteiro c) { return Numeros.Digitos(c.SemSinal(v), 8); }
        public static string Bin(BigInteger v, ContextoInteiro c)
        {
            string b = Numeros.Digitos(c.SemSinal(v), 2);
            // agrupa de 4 em 4 a partir da direita
            int rem = b.Length % 4;
            if (rem != 0) b = new string('0', 4 - rem) + b;
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < b.Length; i += 4)
            {
                if (sb.Length > 0) sb.Append(' ');
                sb.Append(b, i, 4);
            }
            return sb.ToString();
        }
        public static string Dec(BigInteger v) { return v.ToString(CultureInfo.InvariantCulture); }

        /// <summary>
        /// Any base other than 16, 8 and 2 falls back to signed decimal.
        /// </summary>
        public static string NaBase(BigInteger v, int b, ContextoInteiro c)
        {
            switch (b)
            {
                case 16: return Hex(v, c);
                case 8: return Oct(v, c);
                case 2: return Bin(v, c);
                default: return Dec(v);
            }
        }

        public static string FalaBase(string texto, int b)
        {
            return b == 10 ? Formatacao.Falavel(texto) : Formatacao.EspacarDigitos(texto);
        }

        public static string NomeCurtoBase(int b)
        {
            switch (b)
            {
                case 16: return "hexadecimal";
                case 10: return "decimal";
                case 8: return "octal";
                case 2: return "binário";
                default: return "decimal";
            }
        }

        /// <summary>
        /// Builds the result: the main line in the input base, tagged with the base name unless
        /// decimal, then a detail line for each other base, the unsigned value of a negative signed
        /// result, a printable Unicode character when the pattern is one, and the word description.
        /// </summary>
        public static ResultadoCalculo Formatar(BigInteger v, ContextoInteiro c)
        {
            ResultadoCalculo r = new ResultadoCalculo { TemInteiro = true, Inteiro = v };
            string principal = NaBase(v, c.Base, c);
            r.Principal = principal + (c.Base != 10 ? " (" + NomeCurtoBase(c.Base) + ")" : "");
            r.FalaPrincipal = FalaBase(principal, c.Base) + (c.Base != 10 ? ", " + NomeCurtoBase(c.Base) : "");

            // The decimal detail uses the signed value v, while the hex, octal and binary details
            // use the unsigned pattern.
            if (c.Base != 10)
                r.Detalhes.Add(new Linha("Decimal: " + Dec(v), "Decimal: " + Formatacao.Falavel(Dec(v))));
            if (c.Base != 16) r.Detalhes.Add(new Linha("Hexadecimal: " + Hex(v, c), "Hexadecimal: " + FalaBase(Hex(v, c), 16)));
            if (c.Base != 8) r.Detalhes.Add(new Linha("Octal: " + Oct(v, c), "Octal: " + FalaBase(Oct(v, c), 8)));
            if (c.Base != 2) r.Detalhes.Add(new Linha("Binário: " + Bin(v, c), "Binário: " + FalaBase(Bin(v, c), 2)));

            BigInteger semSinal = c.SemSinal(v);
            if (c.ComSinal && v.Sign < 0)
                r.Detalhes.Add(new Linha("Sem sinal: " + Dec(semSinal)));

            // char.ConvertFromUtf32 accepts only code points up to 0x10FFFF outside the surrogate
            // range D800 to DFFF; values below 32, 0x7F and other control characters are skipped.
            if (semSinal >= 32 && semSinal <= 0x10FFFF && !(semSinal >= 0xD800 && semSinal <= 0xDFFF))
            {
                string caractere = char.ConvertFromUtf32((int)semSinal);
                if (semSinal != 0x7F && !char.IsControl(caractere, 0))
                    r.Detalhes.Add(new Linha("Caractere Unicode: " + caractere + " (U+" + ((int)semSinal).ToString("X4", CultureInfo.InvariantCulture) + ")",
                        "Caractere Unicode: " + caractere));
            }

            // The word line is added last, on every call.
            r.Detalhes.Add(new Linha("Palavra de " + c.Bits.ToString(CultureInfo.InvariantCulture) + " bits " + (c.ComSinal ? "com sinal" : "sem sinal") + "."));

            r.DetalhesFalados = 1;
            return r;
        }

        /// <summary>
        /// Names accepted as function calls; NomeConhecido and the bare-name error in Avaliar
        /// consult it, and each entry has a case in Chamar.
        /// </summary>
        public static readonly HashSet<string> Funcoes = new HashSet<string>(new[]{
            "and","or","xor","not","nand","nor","xnor","mod","div","shl","shr","rol","ror","abs",
            "min","max","mdc","gcd","mmc","lcm","raiz","sqrt","pot","pow","bit","contarbits","popcount",
            "fat","fatorial","inverterbytes","bswap"
        });
    }
}
