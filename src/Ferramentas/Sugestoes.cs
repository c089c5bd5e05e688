/*
 * Maps raw calculator input to at most one suggested tool with pre-filled arguments, one public
 * method per calculator mode. Each method cleans the text, then tries anchored regular expressions
 * in a fixed order and returns a Sugestao for the first match, or null when none fits. Order
 * decides ties, so named functions and fractions are tried before generic arithmetic.
 */
using System;
using System.Linq;
using System.Numerics;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using System.Windows.Forms;

[assembly: AssemblyVersion("1.2.0.0")]

namespace CalculadoraAcessivel.Ferramentas
{
    // Cada método devolve no máximo uma sugestão relevante para o texto digitado.
    public static class Sugestoes
    {
        private const string N = @"[+\-]?\d+(?:[.,]\d+)?";
        private const string F = @"[+\-]?\d+(?:[.,]\d+)?/\d+";
        private const RegexOptions Op = RegexOptions.IgnoreCase | RegexOptions.CultureInvariant;

        private static string Normalizar(string texto)
        {
            // Null becomes empty, and trailing equals signs are stripped repeatedly. With the
            // typographic signs mapped to ASCII, "3 × 4 ==" becomes "3 * 4".
            string t = (texto ?? "").Trim();
            while (t.EndsWith("=", StringComparison.Ordinal))
                t = t.Substring(0, t.Length - 1).TrimEnd();
            return t.Replace('−', '-').Replace('–', '-').Replace('×', '*').Replace('·', '*').Replace('÷', '/');
        }
        private static Match M(string s, string padrao)
        {
            // The ^ and $ anchors make the pattern cover the whole input, apart from surrounding
            // spaces. IgnoreCase lets "MMC(4;6)" match.
            return Regex.Match(s, @"^\s*" + padrao + @"\s*$", Op);
        }
        private static string Lista(string s)
        {
            // "4;6" becomes "4; 6", and "4; 6" stays "4; 6" because the doubled space collapses.
            return s.Replace(";", "; ").Replace("  ", " ").Trim();
        }

        public static Sugestao Basica(string texto)
        {
            string t = Normalizar(texto);
            if (t.Length == 0) return null;
            Match m;
            // The closing parenthesis is optional, so "primo(17" already matches while it is being
            // typed.
            if ((m = M(t, @"(?:fatorar|fatorizar|primo|divisores)\s*\(\s*(\d+)\s*\)?")).Success)
                return new Sugestao("Fatoração, divisores e número primo", new string[] { m.Groups[1].Value });
            if ((m = M(t, @"simplificar\s*\(\s*([+\-]?\d+(?:[.,]\d+)?)\s*/\s*([+\-]?\d+(?:[.,]\d+)?)\s*\)?")).Success)
                return new Sugestao("Simplificar fração", new string[] { m.Groups[1].Value, m.Groups[2].Value });
            if ((m = M(t, @"(?:mmc|mdc|lcm|gcd)\s*\(([^)]+)\)?")).Success)
                return new Sugestao("MMC e MDC com fatoração", new string[] { Lista(m.Groups[1].Value) });
            // "raiz(8;3)" yields 8 and 3. Without the index part, the degree defaults to 2.
            if ((m = M(t, @"(?:raiz|sqrt|rq)\s*\(\s*([+\-]?\d+(?:[.,]\d+)?)\s*(?:;\s*(\d+)\s*)?\)?")).Success)
                return new Sugestao("Raiz e simplificação de radicais", new string[] { m.Groups[1].Value, m.Groups[2].Success ? m.Groups[2].Value : "2" });
            if ((m = M(t, @"√\s*(\d+(?:[.,]\d+)?)")).Success)
                return new Sugestao("Raiz e simplificação de radicais", new string[] { m.Groups[1].Value, "2" });
            if ((m = M(t, @"(\d+(?:[.,]\d+)?)\s*(?:\^|\*\*)\s*([+\-]?\d+(?:[.,]\d+)?)")).Success)
                return new Sugestao("Potência passo a passo", new string[] { m.Groups[1].Value, m.Groups[2].Value });
            if ((m = M(t, @"([+\-]?\d+(?:[.,]\d+)?)\s*%\s*(?:de|of)\s*([+\-]?\d+(?:[.,]\d+)?)")).Success)
                return new Sugestao("Quanto é X% de um valor", new string[] { m.Groups[1].Value, m.Groups[2].Value });
            if ((m = M(t, @"([+\-]?\d+(?:[.,]\d+)?)\s*([+\-])\s*([+\-]?\d+(?:[.,]\d+)?)\s*%")).Success)
                return new Sugestao("Aumento e desconto percentual", new string[] { m.Groups[1].Value, m.Groups[3].Value });
            if ((m = M(t, @"(\d+[.,]\d*\(\d+\))")).Success)
                return new Sugestao("Decimal ou dízima para fração", new string[] { m.Groups[1].Value });

            string numOuFrac = @"([+\-]?\d+(?:[.,]\d+)?/\d+|[+\-]?\d+(?:[.,]\d+)?)";
            // The '÷' test reads the raw text because Normalizar turns '÷' into '/', so a division
            // typed with '÷' skips this case. At least one operand must be a fraction; otherwise
            // the plain arithmetic cases below apply.
            if ((texto ?? "").IndexOf('÷') < 0 && (m = M(t, numOuFrac + @"\s*([+\-*/:])\s*" + numOuFrac)).Success
                && (m.Groups[1].Value.Contains("/") || m.Groups[3].Value.Contains("/")))
            {
                string oper = m.Groups[2].Value;
                // '/' and ':' both map to 3. "1/2 - 3/4" gives option 1 with the operands "1/2"
                // and "3/4".
                int opcao = oper == "+" ? 0 : oper == "-" ? 1 : oper == "*" ? 2 : 3;
                var s = new Sugestao("Operação com duas frações", new string[] { m.Groups[1].Value.Replace(" ", ""), null,
                    m.Groups[3].Value.Replace(" ", "") });
                s.Opcoes = new int[] { -1, opcao, -1 };
                return s;
            }
            if ((m = M(t, @"([+\-]?\d+(?:[.,]\d+)?)(?:\s*\+\s*([+\-]?\d+(?:[.,]\d+)?))+")).Success)
            {
                // Splitting on plus signs that are followed by a number turns "1 + -2 + 3" into
                // "1; -2; 3".
                string[] partes = Regex.Split(t.Trim(), @"\s*\+\s*(?=[+\-]?\d)");
                return new Sugestao("Adição (soma)", new string[] { string.Join("; ", partes) });
            }
            if ((m = M(t, @"([+\-]?\d+(?:[.,]\d+)?)\s*-\s*([+\-]?\d+(?:[.,]\d+)?)")).Success)
                return new Sugestao("Subtração", new string[] { m.Groups[1].Value, m.Groups[2].Value });
            if ((m = M(t, @"([+\-]?\d+(?:[.,]\d+)?)\s*\*\s*([+\-]?\d+(?:[.,]\d+)?)")).Success)
                return new Sugestao("Multiplicação", new string[] { m.Groups[1].Value, m.Groups[2].Value });
            if ((m = M(t, @"([+\-]?\d+(?:[.,]\d+)?)\s*[/:]\s*([+\-]?\d+(?:[.,]\d+)?)")).Success)
                return new Sugestao("Divisão (método da chave)", new string[] { m.Groups[1].Value, m.Groups[2].Value });
            // This is the fallback for any other mix of digits with operator or bracket symbols.
            // It needs at least one digit and one symbol, so a bare number returns null. The
            // argument is the raw text with the trailing '=' removed, not the normalized text.
            if (Regex.IsMatch(t, @"^[\d\s.,+\-*/:^√²³()\[\]{}]+$") && Regex.IsMatch(t, @"\d") && Regex.IsMatch(t, @"[+\-*/:^√²³()\[\]{}]"))
                return new Sugestao("Expressão numérica", new string[] { (texto ?? "").Trim().TrimEnd('=').Trim() });
            return null;
        }

        public static Sugestao Cientifica(string texto)
        {
            Match m;
            // All of these statistics names lead to the same tool, which receives the
            // parenthesized list as spaced by Lista.
            if ((m = M(Normalizar(texto), @"(?:media|média|mean|mediana|median|moda|dp|dpp|dpa|desvio|varp|vara|variancia|variância|amplitude)\s*\(([^)]+)\)?")).Success)
                return new Sugestao("Estatística de uma lista", new string[] { Lista(m.Groups[1].Value) });
            return null;
        }

        public static Sugestao Programador(string texto)
        {
            string t = (texto ?? "").Trim();
            // Accepts a dotted quad alone, or followed by "/24", by a second dotted quad, or by a
            // prefix after a space.
            if (Regex.IsMatch(t, @"^\d{1,3}(\.\d{1,3}){3}(\s*/\s*\d{1,2}|\s+\d{1,3}(\.\d{1,3}){3}|\s+/?\d{1,2})?$"))
                return new Sugestao("Calcular sub-rede IPv4", new string[] { t, "" });
            // Requires at least two colons and only hex digits, colons and dots, with an optional
            // prefix such as "/64".
            if (t.IndexOf(':') >= 0 && t.Split(':').Length >= 3 && Regex.IsMatch(t, @"^[0-9a-fA-F:.]+(/\d{1,3})?$"))
                return new Sugestao("Calcular endereço IPv6", new string[] { t });
            return null;
        }
    }
}
