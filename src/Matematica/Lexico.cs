/*
 * Splits an expression string into a list of Token that always ends with a Fim token positioned at
 * the string length. In the real modes, NumeroReal reads numbers: an integer part, an optional
 * fraction after a comma or point, a repeating period in parentheses, and an optional power of
 * ten. In the programmer mode, NumeroInteiro reads base prefixes and digits of the current base.
 * Other characters become names, brackets, separators or operators, with several Unicode forms
 * folded into one spelling, and any unknown character throws ErroCalculo with its 1-based
 * position.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace CalculadoraAcessivel.Matematica
{
    /// <summary>Um pedaço da expressão digitada: número, nome, operador, parêntese, separador ou fim.</summary>
    public sealed class Token
    {
        public TipoToken Tipo;
        public string Texto = "";
        /// <summary>
        /// A zero-based index into the input string. Error messages show it plus one.
        /// </summary>
        public int Posicao;
        /// <summary>
        /// These hold digit strings from number reading: the integer part, the fraction and the
        /// repeating period. Expoente is the power of ten, and Base is the numeral base actually
        /// used.
        /// </summary>
        public string Inteira = "", Fracao = "", Periodo = "";
        public int Expoente;
        public int Base = 10;

        public override string ToString()
        {
            return Texto;
        }
    }

    public static class Lexico
    {
        /// <summary>
        /// Accepts only the ASCII digits 0 to 9.
        /// </summary>
        private static bool Digito(char c) { return c >= '0' && c <= '9'; }

        public static List<Token> Ler(string s, bool modoInteiro, int baseEntrada)
        {
            var tokens = new List<Token>();
            int i = 0, n = s.Length;
            while (i < n)
            {
                char c = s[i];
                // The no-break space is also skipped.
                if (char.IsWhiteSpace(c) || c == '\u00A0') { i++; continue; }
                int origem = i;

                // In real mode a number may begin with ",5" or ".5". In integer mode only a digit
                // starts a number, so "ff" is read as a name here.
                if (Digito(c) || (!modoInteiro && (c == ',' || c == '.') && i + 1 < n && Digito(s[i + 1])))
                {
                    tokens.Add(modoInteiro ? NumeroInteiro(s, ref i, baseEntrada) : NumeroReal(s, ref i));
                    continue;
                }
                // The ordinal sign "º" is taken as the degree operator "°".
                if (c == 'º')
                {
                    tokens.Add(new Token { Tipo = TipoToken.Operador, Texto = "°", Posicao = i });
                    i++; continue;
                }
                if (char.IsLetter(c) || c == '_')
                {
                    while (i < n && (char.IsLetterOrDigit(s[i]) || s[i] == '_'))
                        i++;
                    tokens.Add(new Token { Tipo = TipoToken.Nome, Texto = s.Substring(origem, i - origem), Posicao = origem });
                    continue;
                }

                switch (c)
                {
                    // All three kinds of bracket become "(" or ")", so the kinds are not told
                    // apart: "[1+2)" is accepted here.
                    case '(': case '[': case '{':
                        tokens.Add(new Token { Tipo = TipoToken.Abre, Texto = "(", Posicao = i }); i++; continue;
                    case ')': case ']': case '}':
                        tokens.Add(new Token { Tipo = TipoToken.Fecha, Texto = ")", Posicao = i }); i++; continue;
                    case ';':
                        tokens.Add(new Token { Tipo = TipoToken.Separador, Texto = ";", Posicao = i }); i++; continue;
                    // A comma reaches this point only when it was not taken as a decimal
                    // separator. It then becomes the same separator token as ";".
                    case ',':
                        tokens.Add(new Token { Tipo = TipoToken.Separador, Texto = ";", Posicao = i }); i++; continue;
                    case '.':
                        throw new ErroCalculo("Ponto solto na posição " + (i + 1) +
                            ". Para casas decimais, escreva o número junto, como 2,5 ou 2.5.", i);
                    case '=':
                    {
                        // Só é aceito no fim da conta:  5 + 5 =
                        int k = i + 1;
                        while (k < n && char.IsWhiteSpace(s[k])) k++;
                        // An "=" followed only by spaces ends the reading. An assignment such as
                        // "x = 5" has already been split off by Calculadora before the lexer runs.
                        if (k >= n) { i = n; continue; }
                        throw new ErroCalculo("O sinal de igual só pode ficar no fim da conta, " +
                            "ou para guardar um valor numa variável, como x = 5.", i);
                    }
                }

                string op = null;
                int tam = 1;
                switch (c)
                {
                    case '+': op = "+"; break;
                    case '-': case '–': case '—': case '−': op = "-"; break;
                    // "**" is read as the power operator "^" and uses two characters.
                    case '*': op = (i + 1 < n && s[i + 1] == '*') ? "^" : "*"; tam = (op == "^") ? 2 : 1; break;
                    case '·': case '×': case '∙': case '⋅': op = "*"; break;
                    case '/': case ':': case '÷': op = "/"; break;
                    case '^': op = "^"; break;
                    case '%': op = "%"; break;
                    case '!': op = "!"; break;
                    case '√': op = "√"; break;
                    // "²" and "³" each become "^" followed by a base-10 number token, both at the
                    // same position.
                    case '²': tokens.Add(new Token { Tipo = TipoToken.Operador, Texto = "^", Posicao = i });
                              tokens.Add(new Token { Tipo = TipoToken.Numero, Texto = "2", Inteira = "2", Posicao = i, Base = 10 }); i++; continue;
                    case '³': tokens.Add(new Token { Tipo = TipoToken.Operador, Texto = "^", Posicao = i });
                              tokens.Add(new Token { Tipo = TipoToken.Numero, Texto = "3", Inteira = "3", Posicao = i, Base = 10 }); i++; continue;
                    case '°': op = "°"; break;
                    case '&': op = "&"; break;
                    case '|': op = "|"; break;
                    case '~': op = "~"; break;
                    // A single "<" or ">" leaves op null and ends in the error below. Only "<<"
                    // and ">>" are accepted.
                    case '<': if (i + 1 < n && s[i + 1] == '<') { op = "<<"; tam = 2; } break;
                    case '>': if (i + 1 < n && s[i + 1] == '>') { op = ">>"; tam = 2; } break;
                }
                if (op == null)
                    throw new ErroCalculo("Símbolo não reconhecido: '" + c + "', na posição " + (i + 1) + ".", i);
                tokens.Add(new Token { Tipo = TipoToken.Operador, Texto = op, Posicao = i });
                i += tam;
            }
            tokens.Add(new Token { Tipo = TipoToken.Fim, Texto = "", Posicao = n });
            return tokens;
        }

        /// <summary>
        /// Returns true only for "(" followed by one or more digits and then ")". For example,
        /// "(6)" is accepted, but "(6" and "()" are not.
        /// </summary>
        private static bool PeriodoAdiante(string s, int pos)
        {
            if (pos >= s.Length || s[pos] != '(') return false;
            int k = pos + 1;
            if (k >= s.Length || !Digito(s[k])) return false;
            while (k < s.Length && Digito(s[k])) k++;
            return k < s.Length && s[k] == ')';
        }

        private static Token NumeroReal(string s, ref int i)
        {
            int n = s.Length, inicio = i;
            var inteira = new StringBuilder();
            var fracao = new StringBuilder();
            var periodo = new StringBuilder();

            while (i < n && Digito(s[i])) inteira.Append(s[i++]);

            // The separator is taken only when a digit or a period group follows, so "0,(3)" is
            // read as one number.
            if (i < n && (s[i] == ',' || s[i] == '.') &&
                ((i + 1 < n && Digito(s[i + 1])) || PeriodoAdiante(s, i + 1)))
            {
                i++;
                while (i < n && Digito(s[i])) fracao.Append(s[i++]);
                // PeriodoAdiante has already confirmed that a ")" follows the digits, so the inner
                // loop always stops.
                if (PeriodoAdiante(s, i))
                {
                    // Período da dízima entre parênteses, como em 0,1(6).
                    i++;
                    while (s[i] != ')') periodo.Append(s[i++]);
                    i++;
                }
                // A second separator followed by a digit, as in "1.000.000", is rejected instead
                // of being left for the next token.
                if (i + 1 < n && (s[i] == ',' || s[i] == '.') && Digito(s[i + 1]))
                    throw new ErroCalculo("Número com dois separadores decimais na posição " + (inicio + 1) +
                        ". Não use separador de milhar: escreva 1000000 e não 1.000.000.", inicio);
            }

            int expoente = 0;
            // The exponent is taken only when digits follow and no letter comes right after them.
            // For "1,5e-3", this gives inteira "1", fracao "5" and expoente -3. In "2e" or "2e3x",
            // the "e" is left to be read as a name.
            if (i < n && (s[i] == 'e' || s[i] == 'E'))
            {
                int k = i + 1;
                bool negativo = false;
                if (k < n && (s[k] == '+' || s[k] == '-')) { negativo = s[k] == '-'; k++; }
                if (k < n && Digito(s[k]))
                {
                    int m = k;
                    while (m < n && Digito(s[m])) m++;
                    if (m >= n || !char.IsLetter(s[m]))
                    {
                        string exp = s.Substring(k, m - k);
                        // Limiting the exponent to 6 digits keeps int.Parse within the int range.
                        if (exp.Length > 6) throw new ErroCalculo("Expoente de dez grande demais.", i);
                        expoente = int.Parse(exp, System.Globalization.CultureInfo.InvariantCulture);
                        if (negativo) expoente = -expoente;
                        i = m;
                    }
                }
            }

            return new Token
            {
                Tipo = TipoToken.Numero, Base = 10, Posicao = inicio,
                Texto = s.Substring(inicio, i - inicio),
                Inteira = inteira.ToString(), Fracao = fracao.ToString(), Periodo = periodo.ToString(),
                Expoente = expoente
            };
        }

        /// <summary>Aceita um prefixo de base (0x, 0b, 0o, 0d); depois, só dígitos dessa base.</summary>
        private static Token NumeroInteiro(string s, ref int i, int baseEntrada)
        {
            int n = s.Length, inicio = i;
            int baseUsada = baseEntrada;
            if (s[i] == '0' && i + 1 < n)
            {
                char pre = char.ToLowerInvariant(s[i + 1]);
                // "x" selects 16 and "o" selects 8. "b" selects 2 and "d" selects 10 unless the
                // input base is 16, where those letters are hex digits.
                int b = pre == 'x' ? 16 : pre == 'b' && baseEntrada != 16 ? 2 : pre == 'o' ? 8 :
                    pre == 'd' && baseEntrada != 16 ? 10 : 0;
                if (pre == 'b' && baseEntrada == 16) b = 0; // em hexadecimal, "0b1" é o número 0B1 (177), não 1 em binário
                // The prefix is used only when the next character is a valid digit in its base.
                // Otherwise the "0" is read as a plain digit: "0x1F" gives base 16 with digits
                // "1F".
                if (b > 0 && i + 2 < n && Numeros.ValorDigito(s[i + 2]) < b) { baseUsada = b; i += 2; }
            }
            int inicioDigitos = i;
            while (i < n && (s[i] == '_' || Numeros.ValorDigito(s[i]) < baseUsada)) i++;
            if (i < n && s[i] == '.' && i + 1 < n && Digito(s[i + 1]))
                throw new ErroCalculo("O modo programador trabalha só com números inteiros. " +
                    "Para casas decimais, use o modo básico ou o científico.", i);
            // A decimal digit that is not valid in the base, such as the "2" in "102" in base 2,
            // is reported at its own position.
            if (i < n && Digito(s[i]))
                throw new ErroCalculo("O dígito '" + s[i] + "' não existe na base " + Numeros.NomeBase(baseUsada) + ".", i);
            string digitos = s.Substring(inicioDigitos, i - inicioDigitos);
            return new Token { Tipo = TipoToken.Numero, Texto = s.Substring(inicio, i - inicio), Inteira = digitos, Base = baseUsada, Posicao = inicio };
        }
    }
}
