/*
 * Builds the catalogue of programmer tools (IPv4 subnets, IPv6, number bases and character codes,
 * two's complement, IEEE 754, storage units and transfer time), each tool pairing input fields
 * with a lambda or method that turns the entries into a result. Lista assembles a new list on
 * every call, grouping the tools under four category strings, and most IPv4 and IPv6 work is
 * handed off to Redes. ConverterBases and EmBase do exact base conversion on rationals, and
 * Agrupar and Duracao format bit strings and durations for the tools that need them.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Numerics;
using System.Text;
using CalculadoraAcessivel.Matematica;

namespace CalculadoraAcessivel.Ferramentas
{
    /// <summary>Ferramentas para quem estuda ou trabalha com computação.</summary>
    internal static class FerramentasProgramador
    {
        /// <summary>
        /// Display labels for the base options; the position of each label must match the value at
        /// the same index in ValoresBases, because ConverterBases looks up the chosen option index
        /// in that array.
        /// </summary>
        private static readonly string[] Bases = { "2 (binário)", "8 (octal)", "10 (decimal)", "16 (hexadecimal)",
                                                    "3", "4", "5", "6", "7", "9", "11", "12", "20", "32", "36" };
        /// <summary>
        /// Numeric bases parallel to Bases, 15 entries in the same order, so option 0 means 2 and
        /// option 3 means 16.
        /// </summary>
        private static readonly int[] ValoresBases = { 2, 8, 10, 16, 3, 4, 5, 6, 7, 9, 11, 12, 20, 32, 36 };

        /// <summary>
        /// Wraps the object initializer so each Lista entry reads as category, name, description,
        /// calculator, then fields in display order.
        /// </summary>
        private static Ferramenta Nova(string categoria, string nome, string descricao,
            Func<Entradas, Saida> calcular, params Campo[] campos)
        {
            return new Ferramenta { Categoria = categoria, Nome = nome, Descricao = descricao, Calcular = calcular, Campos = campos };
        }

        /// <summary>
        /// Each call returns a new list, so callers may modify it; the order of the Add calls is
        /// the order the tools are listed, with each category's tools kept together.
        /// </summary>
        public static List<Ferramenta> Lista()
        {
            List<Ferramenta> lista = new List<Ferramenta>();
            const string SR = "Sub-redes IPv4";
            const string IP = "IPv6";
            const string BASES = "Bases e representação";
            const string DADOS = "Dados e transferência";

            // ----- Sub-redes IPv4 -----
            lista.Add(Nova(SR, "Calcular sub-rede IPv4", "Calcula endereço de rede, broadcast, primeiro e último host, " +
                "quantidade de hosts, máscara, curinga, classe e tipo do endereço. Digite o IP com o prefixo, como 192.168.0.10/24, " +
                "ou informe a máscara no segundo campo.",
                e => Redes.AnalisarIPv4(e.T(0), e.TOpcional(1)),
                Campo.T("Endereço IP", "Exemplo: 192.168.0.10/24 ou 10.0.0.1 255.0.0.0."),
                Campo.T("Máscara ou prefixo (opcional)", "Exemplo: 255.255.255.0 ou /24. Deixe vazio se já pôs o prefixo no endereço.")));

            // The requested count is read with 1 and 1 << 30 (1,073,741,824) as the extra
            // arguments to IntPequeno before the network text and count are passed on to Redes.
            lista.Add(Nova(SR, "Dividir rede em sub-redes", "Divide uma rede em uma quantidade de sub-redes do mesmo tamanho e lista cada uma.",
                e => Redes.DividirPorQuantidade(e.T(0), e.IntPequeno(1, 1, 1 << 30)),
                Campo.T("Rede", "Exemplo: 192.168.0.0/24."),
                Campo.N("Quantidade de sub-redes", "Quantas sub-redes você precisa.")));

            // The host count is cast to long before being handed to Redes.DividirPorHosts.
            lista.Add(Nova(SR, "Sub-redes por quantidade de hosts", "Encontra a menor máscara que comporta a quantidade de hosts pedida e lista as sub-redes resultantes.",
                e => Redes.DividirPorHosts(e.T(0), (long)e.Int(1)),
                Campo.T("Rede", "Exemplo: 172.16.0.0/16."),
                Campo.N("Hosts por sub-rede", "Quantidade de computadores e dispositivos em cada sub-rede.")));

            // Both the network and the name=hosts request list are passed on as raw text for
            // Redes.Vlsm to parse.
            lista.Add(Nova(SR, "VLSM (máscaras de tamanho variável)", "Distribui uma rede em sub-redes de tamanhos diferentes, da maior para a menor. " +
                "Informe os pedidos com nome e quantidade de hosts.",
                e => Redes.Vlsm(e.T(0), e.T(1)),
                Campo.T("Rede", "Exemplo: 192.168.10.0/24."),
                Campo.T("Pedidos", "Nome e hosts, separados por ponto e vírgula. Exemplo: Vendas=60; RH=25; Diretoria=10; Link=2.")));

            lista.Add(Nova(SR, "Sumarizar redes (super-rede)", "Encontra a menor rota que agrupa todas as redes informadas.",
                e => Redes.Sumarizar(e.T(0)),
                Campo.T("Redes", "Redes separadas por ponto e vírgula. Exemplo: 10.1.0.0/24; 10.1.1.0/24; 10.1.2.0/24.")));

            lista.Add(Nova(SR, "Verificar se um IP pertence a uma rede", "Diz se o endereço está dentro da rede informada.",
                e => Redes.Pertence(e.T(0), e.T(1)),
                Campo.T("Endereço IP", "Exemplo: 192.168.1.130."),
                Campo.T("Rede", "Exemplo: 192.168.1.128/26.")));

            // Unlike the other subnet tools, this one ignores its entries and builds the whole
            // table itself.
            lista.Add(Nova(SR, "Tabela de prefixos e máscaras IPv4", "Lista todos os prefixos de /8 a /32 com máscara, curinga, total de endereços e hosts utilizáveis.",
                e =>
                {
                    Saida s = new Saida();
                    for (int p = 8; p <= 32; p++)
                    {
                        // Address count for a prefix is 2 to the power of the host bits; for /24
                        // that is 1UL << 8 = 256.
                        ulong total = 1UL << (32 - p);
                        // Usable hosts normally exclude the network and broadcast addresses (256 -
                        // 2 = 254 for /24), but /32 counts as a single host and /31 as two.
                        ulong hosts = p == 32 ? 1 : (p == 31 ? 2 : total - 2);
                        s.Add("/" + p + ": máscara " + Redes.Ip(Redes.Mascara(p)) + ", curinga " + Redes.Ip(~Redes.Mascara(p)) + ", " + total + " endereços, " + hosts + " hosts");
                    }
                    s.Resumo = "Tabela de prefixos de barra 8 a barra 32 na caixa de resultados.";
                    return s;
                }));

            // ----- IPv6 -----
            lista.Add(Nova(IP, "Calcular endereço IPv6", "Mostra o endereço completo e comprimido, a rede, o primeiro e o último endereço, a quantidade de endereços, o tipo e o DNS reverso.",
                e => Redes.AnalisarIPv6(e.T(0)),
                Campo.T("Endereço IPv6", "Exemplo: 2001:db8:abcd:12::1/64.")));

            // ----- Bases e representação -----
            lista.Add(Nova(BASES, "Conversão entre bases (2 a 36)", "Converte um número de qualquer base de 2 a 36 para outra, inclusive com parte fracionária, e mostra as divisões sucessivas.",
                ConverterBases,
                Campo.T("Número", "Dígitos da base de origem. Use vírgula para a parte fracionária. Exemplo: 101,11 em binário."),
                Campo.O("Base de origem", "Base em que o número foi escrito.", Bases),
                Campo.O("Base de destino", "Base para a qual converter.", Bases)));

            lista.Add(Nova(BASES, "Texto para códigos (ASCII e Unicode)", "Mostra o código de cada caractere em decimal, hexadecimal e binário, além da codificação UTF-8.",
                e =>
                {
                    string texto = e.T(0);
                    Saida s = new Saida();
                    List<string> decimais = new List<string>();
                    List<string> hex = new List<string>();
                    int i = 0, conta = 0;
                    // Walks the text by code point and stops after 200 characters; a character
                    // outside the Basic Multilingual Plane occupies two UTF-16 units and is
                    // counted once.
                    while (i < texto.Length && conta < 200)
                    {
                        // ConvertToUtf32 merges a surrogate pair into one code point, and
                        // advancing by the length of the rebuilt string moves i past one or both
                        // units.
                        int c = Char.ConvertToUtf32(texto, i);
                        string simbolo = Char.ConvertFromUtf32(c);
                        i += simbolo.Length;
                        conta++;
                        byte[] utf8 = Encoding.UTF8.GetBytes(simbolo);
                        // A space is spelled out so it stays visible in the result line.
                        string apresentar = simbolo == " " ? "espaço" : simbolo;
                        // "X2" pads to at least two hex digits and the binary form to at least
                        // eight bits; for 'á' this gives decimal 225, hexadecimal E1, binary
                        // 11100001 and UTF-8 bytes C3 A1.
                        s.Add("'" + apresentar + "': decimal " + c + ", hexadecimal " + c.ToString("X2", CultureInfo.InvariantCulture)
                            + ", binário " + Convert.ToString(c, 2).PadLeft(8, '0') + ", UTF-8 "
                            + String.Join(" ", System.Linq.Enumerable.ToArray(System.Linq.Enumerable.Select(utf8, b => b.ToString("X2", CultureInfo.InvariantCulture)))),
                            apresentar + ": " + c);
                        decimais.Add(c.ToString(CultureInfo.InvariantCulture));
                        hex.Add(c.ToString("X2", CultureInfo.InvariantCulture));
                    }
                    // The decimal and hexadecimal summaries can only be built after the loop, so
                    // they are inserted at positions 0 and 1 above the per-character lines.
                    s.Linhas.Insert(0, new Linha("Em decimal: " + String.Join(" ", decimais.ToArray())));
                    s.Linhas.Insert(1, new Linha("Em hexadecimal: " + String.Join(" ", hex.ToArray()), "Em hexadecimal: " + Formatacao.EspacarDigitos(String.Join(" ", hex.ToArray()))));
                    s.LinhasFaladas = 1;
                    return s;
                },
                Campo.T("Texto", "Qualquer texto. Exemplo: Olá.")));

            lista.Add(Nova(BASES, "Códigos para texto", "Monta o texto a partir de códigos de caracteres separados por espaço.",
                e =>
                {
                    // Maps the option index to a base in the same order as the option labels: 1 is
                    // hexadecimal, 2 binary, anything else decimal.
                    int baseCodigos = e.Op(1) == 1 ? 16 : (e.Op(1) == 2 ? 2 : 10);
                    StringBuilder sb = new StringBuilder();
                    // Spaces, semicolons, commas and tabs all separate codes, and empty entries
                    // are dropped, so "79,  108" yields two codes.
                    string[] partes = e.T(0).Split(new char[] { ' ', ';', ',', '\t' }, StringSplitOptions.RemoveEmptyEntries);
                    foreach (string parte in partes)
                    {
                        string codigo = parte.Trim();
                        // The 0x and U+ prefixes are stripped only in hexadecimal mode, where they
                        // are unambiguous.
                        if (baseCodigos == 16 && codigo.StartsWith("0x", StringComparison.OrdinalIgnoreCase)) codigo = codigo.Substring(2);
                        if (baseCodigos == 16 && codigo.StartsWith("U+", StringComparison.OrdinalIgnoreCase)) codigo = codigo.Substring(2);
                        BigInteger c = Numeros.LerNaBase(codigo, baseCodigos);
                        // Rejects values above 0x10FFFF and the surrogate range D800 to DFFF,
                        // which Char.ConvertFromUtf32 cannot turn into a character; the check also
                        // keeps the int cast below in range.
                        if (c < 0 || c > 0x10FFFF || (c >= 0xD800 && c <= 0xDFFF)) throw new ErroCalculo("O código " + parte + " não é um caractere Unicode válido.");
                        sb.Append(Char.ConvertFromUtf32((int)c));
                    }
                    Saida s = new Saida();
                    s.Add("Texto: " + sb);
                    return s;
                },
                Campo.T("Códigos", "Exemplo: 79 108 225 ou, em hexadecimal, 4F 6C E1."),
                Campo.O("Base dos códigos", "Base em que os códigos foram escritos.", new string[] { "Decimal", "Hexadecimal", "Binário" })));

            lista.Add(Nova(BASES, "Complemento de um e de dois", "Mostra a representação de um inteiro com sinal: sinal e magnitude, complemento de um e complemento de dois, no tamanho escolhido.",
                e =>
                {
                    // The option index selects 8, 16, 32 or 64 bits, matching the order of the
                    // size labels.
                    BigInteger n = e.Int(0);
                    int[] bitsOpcao = { 8, 16, 32, 64 };
                    int bits = bitsOpcao[e.Op(1)];
                    // The signed range is -2^(bits-1) to 2^(bits-1) - 1, so 8 bits allows -128 to
                    // 127; values outside it stop the tool with an error.
                    BigInteger minimo = -(BigInteger.One << (bits - 1));
                    BigInteger maximo = (BigInteger.One << (bits - 1)) - 1;
                    if (n < minimo || n > maximo) throw new ErroCalculo("Com " + bits + " bits, o inteiro com sinal vai de " + minimo + " a " + maximo + ".");
                    // 2^bits, the modulus of the unsigned representation, used to map negative
                    // values into unsigned bit patterns.
                    BigInteger total = BigInteger.One << bits;
                    // Pads to the full width before grouping, so every pattern shows exactly bits
                    // digits in groups of four.
                    Func<BigInteger, string> bin = x => Agrupar(Numeros.Digitos(x, 2).PadLeft(bits, '0'));
                    BigInteger magnitude = BigInteger.Abs(n);
                    Saida s = new Saida();
                    // A negative value is stored as 2^bits + n: with 8 bits, -5 becomes 256 - 5 =
                    // 251, written 1111 1011.
                    BigInteger comDois = n.Sign < 0 ? total + n : n;
                    s.Add("Complemento de dois: " + bin(comDois), "Complemento de dois: " + Formatacao.EspacarDigitos(bin(comDois)));
                    // bits / 4 hex digits cover the whole width, for example two digits (FB) for
                    // -5 in 8 bits.
                    s.Add("Em hexadecimal: " + Numeros.Digitos(comDois, 16).PadLeft(bits / 4, '0'));
                    // The minimum value (-128 in 8 bits) has magnitude maximo + 1, which does not
                    // fit in one's complement or sign and magnitude, so those lines are skipped
                    // for it.
                    if (n.Sign < 0 && magnitude < maximo + 1)
                    {
                        // One's complement inverts every bit of the magnitude: (2^bits - 1) -
                        // magnitude, so -5 in 8 bits is 255 - 5 = 250, 1111 1010.
                        s.Add("Complemento de um: " + bin((total - 1) - magnitude));
                        // Adding maximo + 1 sets only the top bit as the sign: -5 becomes 128 + 5
                        // = 133, 1000 0101.
                        s.Add("Sinal e magnitude: " + bin(maximo + 1 + magnitude));
                        s.Add("Como obter o complemento de dois: escreva " + magnitude + " em binário (" + bin(magnitude) + "), inverta todos os bits (" + bin((total - 1) - magnitude) + ") e some 1.");
                    }
                    else if (n.Sign >= 0) s.Add("Números positivos têm a mesma representação nos três sistemas: " + bin(n) + ".");
                    // Printed for every valid input, including the minimum that skipped the lines
                    // above.
                    s.Add("Faixa com " + bits + " bits: de " + minimo + " a " + maximo + " com sinal; de 0 a " + (total - 1) + " sem sinal.");
                    s.LinhasFaladas = 1;
                    return s;
                },
                Campo.N("Número inteiro", "Pode ser negativo. Exemplo: -5."),
                Campo.O("Tamanho", "Quantidade de bits.", new string[] { "8 bits", "16 bits", "32 bits", "64 bits" })));

            lista.Add(Nova(BASES, "Ponto flutuante IEEE 754", "Mostra como o número é guardado em ponto flutuante: sinal, expoente e mantissa, em precisão simples (32 bits) ou dupla (64 bits).",
                e =>
                {
                    // Option 0 is single precision; the value is read as a double in both cases.
                    double v = e.N(0);
                    bool simples = e.Op(1) == 0;
                    Saida s = new Saida();
                    string bits;
                    int nExp, nMant, vies;
                    if (simples)
                    {
                        // The cast rounds to the nearest float, so "Valor guardado" shows what
                        // single precision actually stores, for example 0.100000001490116 for 0.1.
                        float f = (float)v;
                        // GetBytes and ToInt32 use the same byte order, so the int holds the raw
                        // IEEE bit pattern of the float.
                        int bruto = BitConverter.ToInt32(BitConverter.GetBytes(f), 0);
                        // Convert.ToString gives all 32 digits for negative numbers; the padding
                        // restores leading zeros for positive ones.
                        bits = Convert.ToString(bruto, 2).PadLeft(32, '0');
                        nExp = 8; nMant = 23; vies = 127;
                        // The "R" format round-trips the stored value, and the dot is replaced by
                        // a comma as the decimal separator for display.
                        s.Add("Valor guardado: " + ((double)f).ToString("R", CultureInfo.InvariantCulture).Replace('.', ','));
                        s.Add("Hexadecimal: " + ((uint)bruto).ToString("X8", CultureInfo.InvariantCulture), "Hexadecimal: " + Formatacao.EspacarDigitos(((uint)bruto).ToString("X8", CultureInfo.InvariantCulture)));
                    }
                    else
                    {
                        // DoubleToInt64Bits gives the 64-bit pattern directly, laid out as sign,
                        // 11 exponent bits and 52 mantissa bits.
                        long bruto = BitConverter.DoubleToInt64Bits(v);
                        bits = Convert.ToString(bruto, 2).PadLeft(64, '0');
                        nExp = 11; nMant = 52; vies = 1023;
                        s.Add("Valor guardado: " + v.ToString("R", CultureInfo.InvariantCulture).Replace('.', ','));
                        s.Add("Hexadecimal: " + ((ulong)bruto).ToString("X16", CultureInfo.InvariantCulture), "Hexadecimal: " + Formatacao.EspacarDigitos(((ulong)bruto).ToString("X16", CultureInfo.InvariantCulture)));
                    }
                    // The fields are sliced from the left: 1 + 8 + 23 = 32 bits in single
                    // precision and 1 + 11 + 52 = 64 in double.
                    string sinal = bits.Substring(0, 1);
                    string expoente = bits.Substring(1, nExp);
                    string mantissa = bits.Substring(1 + nExp, nMant);
                    int nExpoente = Convert.ToInt32(expoente, 2);
                    s.Add("Sinal: " + sinal + (sinal == "0" ? " (positivo)" : " (negativo)"));
                    // An all-zero exponent marks zero or a subnormal and an all-ones exponent (255
                    // or 2047) marks infinity or NaN; otherwise the real exponent is the stored
                    // one minus the bias, so 0.1 in single precision stores 123 and means 123 -
                    // 127 = -4.
                    s.Add("Expoente: " + expoente + " = " + nExpoente + (nExpoente == 0 ? " (número subnormal ou zero)" : (nExpoente == (1 << nExp) - 1 ? " (infinito ou NaN)" : ", expoente real " + (nExpoente - vies) + " (viés " + vies + ")")), "Expoente: " + nExpoente);
                    s.Add("Mantissa: " + mantissa, "Mantissa com " + nMant + " bits");
                    s.Add("Todos os bits: " + bits);
                    s.LinhasFaladas = 2;
                    return s;
                },
                Campo.N("Número", "Qualquer número real. Exemplo: 0,1."),
                Campo.O("Precisão", "Tamanho do formato.", new string[] { "Simples (32 bits)", "Dupla (64 bits)" })));

            // ----- Dados e transferência -----
            lista.Add(Nova(DADOS, "Unidades de armazenamento", "Converte entre bits, bytes e múltiplos decimais (KB, MB, GB, TB, de 1000 em 1000) e binários (KiB, MiB, GiB, TiB, de 1024 em 1024).",
                e =>
                {
                    // Index i of paraBytes is the number of bytes in one unit of option i, with
                    // bits as 1/8; the order must stay aligned with the unit labels.
                    double valor = e.NaoNeg(0);
                    // fatores para converter a unidade escolhida em bytes
                    double[] paraBytes = { 1.0 / 8, 1, 1e3, 1e6, 1e9, 1e12, 1024, 1048576, 1073741824, 1099511627776.0 };
                    // Everything is converted through bytes, so 5 MB becomes 5,000,000 bytes and
                    // then about 4.77 MiB once divided by 1,048,576.
                    double emBytes = valor * paraBytes[e.Op(1)];
                    Saida s = new Saida();
                    s.Add("Bits", emBytes * 8);
                    s.Add("Bytes", emBytes);
                    s.Add("KB (quilobytes)", emBytes / 1e3);
                    s.Add("MB (megabytes)", emBytes / 1e6);
                    s.Add("GB (gigabytes)", emBytes / 1e9);
                    s.Add("TB (terabytes)", emBytes / 1e12);
                    s.Add("KiB (kibibytes)", emBytes / 1024);
                    s.Add("MiB (mebibytes)", emBytes / 1048576);
                    s.Add("GiB (gibibytes)", emBytes / 1073741824);
                    s.Add("TiB (tebibytes)", emBytes / 1099511627776.0);
                    s.LinhasFaladas = 0;
                    s.Resumo = "Conversões na caixa de resultados.";
                    return s;
                },
                Campo.N("Valor", "A quantidade."),
                Campo.O("Unidade", "A unidade do valor.", new string[] { "bits", "bytes", "KB", "MB", "GB", "TB", "KiB", "MiB", "GiB", "TiB" })));

            lista.Add(Nova(DADOS, "Tempo de transferência", "Estima quanto tempo leva para transferir um arquivo numa conexão. Velocidades de internet são em megabits por segundo (Mbps).",
                e =>
                {
                    double tamanho = e.Pos(0);
                    // Bytes per unit for MB, GB, TB, MiB and GiB, in the same order as the size
                    // options.
                    double[] paraBytes = { 1e6, 1e9, 1e12, 1048576, 1073741824.0 };
                    double bytes = tamanho * paraBytes[e.Op(1)];
                    double mbps = e.Pos(2);
                    // Bytes become bits and Mbps becomes bits per second: 1 GB at 100 Mbps is 8e9
                    // / 1e8 = 80 seconds, shown as 1 minuto, 20 segundos.
                    double segundos = (bytes * 8) / (mbps * 1e6);
                    Saida s = new Saida();
                    s.Add("Tempo estimado: " + Duracao(segundos));
                    s.Add("Em segundos: " + Saida.F(segundos));
                    // Eight bits per byte, so 100 Mbps is 12.5 MB/s.
                    s.Add("Velocidade em megabytes por segundo: " + Saida.F(mbps / 8) + " MB/s");
                    s.Add("Na prática, a transferência costuma levar um pouco mais por causa dos protocolos de rede.");
                    s.LinhasFaladas = 1;
                    return s;
                },
                Campo.N("Tamanho", "Tamanho do arquivo."),
                Campo.O("Unidade do tamanho", "Unidade do arquivo.", new string[] { "MB", "GB", "TB", "MiB", "GiB" }),
                Campo.N("Velocidade (Mbps)", "Velocidade da conexão em megabits por segundo.")));

            return lista;
        }

        // ----- utilitários -----

        private static string Agrupar(string bits)
        {
            // Groups bits in fours counted from the right; when the length is not a multiple of
            // four the leftover leading digits form a shorter first group, so "1011011" becomes
            // "101 1011".
            StringBuilder s = new StringBuilder();
            int prefixo = bits.Length % 4;
            if (prefixo > 0) s.Append(bits.Substring(0, prefixo));
            for (int i = prefixo; i < bits.Length; i += 4)
            {
                // A space goes before every group except the first, whether or not a short leading
                // group exists.
                if (s.Length > 0) s.Append(' ');
                s.Append(bits, i, 4);
            }
            return s.ToString();
        }

        /// <summary>
        /// Durations under one second are shown unrounded; longer ones are rounded to whole seconds
        /// and split into days, hours, minutes and seconds, leaving out zero parts.
        /// </summary>
        private static string Duracao(double segundos)
        {
            if (segundos < 1) return Saida.F(segundos) + " segundo";
            long total = (long)Math.Round(segundos);
            long dias = total / 86400;
            long h = (total % 86400) / 3600;
            // Taking the remainder by 3600 discards whole hours before counting minutes, so 3725
            // seconds gives 1 hora, 2 minutos, 5 segundos.
            long m = (total % 3600) / 60;
            long s = total % 60;
            List<string> partes = new List<string>();
            if (dias > 0) partes.Add(dias + (dias == 1 ? " dia" : " dias"));
            if (h > 0) partes.Add(h + (h == 1 ? " hora" : " horas"));
            if (m > 0) partes.Add(m + (m == 1 ? " minuto" : " minutos"));
            // Seconds are also written when every other part is zero, so the result is never
            // empty.
            if (s > 0 || partes.Count == 0) partes.Add(s + (s == 1 ? " segundo" : " segundos"));
            return String.Join(", ", partes.ToArray());
        }

        private static Saida ConverterBases(Entradas e)
        {
            // Maps the option indexes to real bases through ValoresBases, since the option labels
            // are not in numeric order.
            int baseOrigem = ValoresBases[e.Op(1)];
            int baseDestino = ValoresBases[e.Op(2)];
            // Spaces and underscores are removed so they can be used as digit separators, as in
            // 1010_0101.
            string texto = e.T(0).Replace(" ", "").Replace("_", "");
            bool negativo = texto.StartsWith("-", StringComparison.Ordinal);
            if (negativo) texto = texto.Substring(1);
            // prefixos comuns são aceitos
            if (baseOrigem == 16 && texto.StartsWith("0x", StringComparison.OrdinalIgnoreCase)) texto = texto.Substring(2);
            if (baseOrigem == 2 && texto.StartsWith("0b", StringComparison.OrdinalIgnoreCase)) texto = texto.Substring(2);
            // Both comma and dot mark the fraction; three or more parts mean more than one
            // separator and are rejected.
            string[] partes = texto.Split(new char[] { ',', '.' });
            if (partes.Length > 2) throw new ErroCalculo("Use no máximo uma vírgula para separar a parte fracionária.");
            // An empty integer part, as in ",5", is read as zero.
            BigInteger inteiro = Numeros.LerNaBase(partes[0].Length == 0 ? "0" : partes[0], baseOrigem);
            // parte fracionária: dígitos divididos pela base elevada ao número de dígitos
            Racional frac = Racional.Zero;
            if (partes.Length == 2 && partes[1].Length > 0)
            {
                if (partes[1].Length > 60) throw new ErroCalculo("A parte fracionária é longa demais.");
                BigInteger dig = Numeros.LerNaBase(partes[1], baseOrigem);
                // The fraction is its digits over the base raised to their count: "101,11" in base
                // 2 gives integer 5 and fraction 3/2^2 = 3/4, so the value is 5.75 exactly.
                frac = new Racional(dig, BigInteger.Pow(baseOrigem, partes[1].Length));
            }
            Racional valor = new Racional(inteiro) + frac;
            if (negativo) valor = -valor;
            Saida s = new Saida();
            string convertido = EmBase(valor, baseDestino);
            // The spoken version differs by destination: base 10 goes through Formatacao.Falavel
            // and other bases have their digits spaced out.
            s.Add("Na base " + baseDestino + ": " + convertido, "Na base " + baseDestino + ": " + (baseDestino == 10 ? Formatacao.Falavel(convertido) : Formatacao.EspacarDigitos(convertido)));
            // mostra nas outras bases para conferência
            int[] outras = { 10, 2, 8, 16 };
            foreach (int b in outras)
            {
                // The destination base is skipped so it is not listed twice.
                if (b != baseDestino) s.Add("Na base " + b + ": " + EmBase(valor, b));
            }
            // divisões sucessivas quando a parte inteira é pequena o bastante
            if (frac.EhZero && inteiro > 0 && inteiro < 4294967296L && baseDestino != 10)
            {
                s.Add("Divisões sucessivas por " + baseDestino + " (o resultado é a leitura dos restos de baixo para cima):");
                BigInteger n = inteiro;
                while (n > 0)
                {
                    BigInteger resto;
                    // Each step divides by the destination base; 13 to base 2 gives remainders 1,
                    // 0, 1, 1, which read from the bottom up give 1101.
                    BigInteger quociente = BigInteger.DivRem(n, baseDestino, out resto);
                    // The remainder is below the base, at most 36, so it always indexes a valid
                    // character of the digit alphabet.
                    s.Add("  " + n + " ÷ " + baseDestino + " = " + quociente + ", resto " + "0123456789ABCDEFGHIJKLMNOPQRSTUVWXYZ"[(int)resto]);
                    n = quociente;
                }
            }
            // de base arbitrária para a base 10 mostrando a soma
            if (baseOrigem != 10 && frac.EhZero && Numeros.Digitos(inteiro, baseOrigem).Length <= 16)
            {
                string digitos = Numeros.Digitos(inteiro, baseOrigem);
                List<string> termos = new List<string>();
                for (int i = 0; i < digitos.Length; i++)
                {
                    // Each digit is multiplied by the base raised to its position from the right,
                    // so 1101 in base 2 becomes 1×2^3 + 1×2^2 + 0×2^1 + 1×2^0 = 13.
                    termos.Add(Numeros.ValorDigito(digitos[i]) + "×" + baseOrigem + "^" + (digitos.Length - 1 - i));
                }
                s.Add("Para a base 10, some cada dígito vezes a potência da base: " + String.Join(" + ", termos.ToArray()) + " = " + inteiro + ".");
            }
            s.LinhasFaladas = 1;
            return s;
        }

        /// <summary>Escreve um número racional na base informada com até 40 dígitos fracionários.</summary>
        private static string EmBase(Racional v, int b)
        {
            // The sign is handled separately and the digits are generated from the absolute value,
            // so the fraction loop always works with a non-negative remainder below the
            // denominator.
            bool negativo = v.Sinal < 0;
            Racional a = v.Abs();
            BigInteger inteiro = a.Truncar();
            Racional frac = a - new Racional(inteiro);
            StringBuilder sb = new StringBuilder(Numeros.Digitos(inteiro, b));
            if (!frac.EhZero)
            {
                sb.Append(',');
                // Divisões repetidas: quando o numerador se repete, a parte fracionária é periódica e o ciclo fica entre parênteses.
                Dictionary<BigInteger, int> vistos = new Dictionary<BigInteger, int>();
                // Long division: each step multiplies the remainder by the base, takes the
                // quotient as the next digit and keeps the new remainder, which stays below den,
                // so the digit is always smaller than b.
                BigInteger num = frac.Num, den = frac.Den;
                StringBuilder digitos = new StringBuilder();
                int inicioCiclo = -1;
                while (!num.IsZero && digitos.Length < 40)
                {
                    int ant;
                    // vistos records the position at which each remainder started producing
                    // digits; seeing a remainder again means the digits from that position repeat
                    // forever.
                    if (vistos.TryGetValue(num, out ant)) { inicioCiclo = ant; break; }
                    vistos[num] = digitos.Length;
                    num *= b;
                    BigInteger d = BigInteger.Divide(num, den);
                    // The digit alphabet covers values 0 to 35, enough for every base up to 36.
                    digitos.Append("0123456789ABCDEFGHIJKLMNOPQRSTUVWXYZ"[(int)d]);
                    num -= d * den;
                }
                string todos = digitos.ToString();
                // 1/10 in base 2 produces remainders 1, 2, 4, 8, 6 and then 2 again, first seen at
                // position 1, so the result is 0,0(0011).
                if (inicioCiclo >= 0)
                {
                    sb.Append(todos.Substring(0, inicioCiclo)).Append('(').Append(todos.Substring(inicioCiclo)).Append(')');
                }
                else
                {
                    sb.Append(todos);
                    // Reaching the 40-digit limit with a nonzero remainder and no repeat found
                    // means the expansion continues, which the ellipsis marks.
                    if (!num.IsZero) sb.Append('…');
                }
            }
            return (negativo ? "-" : "") + sb;
        }
    }
}
