/*
 * Parses IPv4 and IPv6 text into numbers and builds Saida reports for subnet analysis, equal
 * splits by count or by host need, VLSM allocation, route summarization and membership checks.
 * IPv4 addresses are held as big-endian uint values, so network, mask and broadcast come from
 * plain bitwise AND, OR and NOT. LerRede is the common entry point: it accepts "ip/prefix", "ip
 * mask" or a bare IP and fills in a classful default prefix when none is given. Faixa, Total and
 * Utilizaveis then give the range and the counts that every report uses. IPv6 work goes through
 * BigInteger, turning the 16 address bytes into a non-negative 128-bit number and back. Bad input
 * is reported by throwing ErroCalculo with a message meant for the user.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Numerics;
using System.Net;
using System.Net.Sockets;
using System.Text;
using CalculadoraAcessivel.Matematica;

namespace CalculadoraAcessivel.Ferramentas
{
    /// <summary>
    /// Holds no state besides the listing limit; every method works only on its arguments and
    /// returns a new value or Saida.
    /// </summary>
    public static class Redes
    {
        // Limite para não gerar respostas enormes (por exemplo, dividir um /8 em /30).
        private const int LimiteListagem = 512;

        // ---------------------------------------------------------------
        // Base: interpretar entradas de sub-rede
        // ---------------------------------------------------------------

        /// <summary>"192.168.1.0/24", "192.168.1.0 255.255.255.0" ou só o IP.</summary>
        public static bool TentarIPv4(string s, out uint ip)
        {
            // Starts at zero so the four octets can be shifted in one at a time.
            ip = 0;
            if (string.IsNullOrWhiteSpace(s)) return false;
            // Requires exactly four dot-separated parts after trimming outer whitespace, so
            // "1.2.3" and "1.2.3.4.5" both fail.
            string[] p = s.Trim().Split('.');
            if (p.Length != 4) return false;
            foreach (string q in p)
            {
                // Each octet must be one to three ASCII digits, so signs and inner spaces are
                // rejected and int.Parse below cannot fail or overflow; leading zeros such as
                // "010" are read as 10.
                if (q.Length == 0 || q.Length > 3) return false;
                foreach (char c in q) if (c < '0' || c > '9') return false;
                int v = int.Parse(q, CultureInfo.InvariantCulture);
                if (v > 255) return false;
                ip = (ip << 8) | (uint)v;
            }
            return true;
        }

        /// <summary>
        /// Throwing form of TentarIPv4; when campo is not null it names the input field in the
        /// message.
        /// </summary>
        public static uint LerIPv4(string s, string campo)
        {
            uint ip;
            if (!TentarIPv4(s, out ip))
                throw new ErroCalculo("Endereço IPv4 inválido" + (campo != null ? " no campo " + campo : "") + ": '" + s + "'. Use quatro números de 0 a 255 separados por pontos, como 192.168.0.1.");
            return ip;
        }

        /// <summary>
        /// Builds prefixo leading one bits, e.g. 24 gives 0xFFFFFF00. Zero is handled apart because
        /// C# uses only the low five bits of a 32-bit shift count, so shifting by 32 would leave
        /// all ones instead of none. Expects 0 to 32.
        /// </summary>
        public static uint Mascara(int prefixo)
        {
            return prefixo == 0 ? 0u : 0xFFFFFFFFu << (32 - prefixo);
        }

        /// <summary>Aceita prefixo (0 a 32) ou máscara em forma decimal ("/24" ou "24" ou "255.255.255.0").</summary>
        public static int LerPrefixo(string s)
        {
            // Null is treated as empty, which fails both parses and reaches the final error.
            string t = (s ?? "").Trim();
            if (t.StartsWith("/", StringComparison.Ordinal)) t = t.Substring(1).Trim();
            int prefixo;
            // NumberStyles.None allows digits only, so a dotted mask fails here and falls through
            // to the IPv4 path below; "0" is read as prefix 0.
            if (int.TryParse(t, NumberStyles.None, CultureInfo.InvariantCulture, out prefixo))
            {
                if (prefixo < 0 || prefixo > 32) throw new ErroCalculo("O prefixo IPv4 vai de 0 a 32.");
                return prefixo;
            }

            uint mask;
            if (TentarIPv4(t, out mask))
            {
                // máscara válida: uns contíguos à esquerda e o resto zero
                int bits = 0; uint v = mask;
                while ((v & 0x80000000u) != 0) { bits++; v <<= 1; }
                if (v != 0)
                {
                    uint inv = ~mask;
                    int bitsInv = 0; uint v2 = inv;
                    while ((v2 & 0x80000000u) != 0) { bitsInv++; v2 <<= 1; }
                    if (v2 == 0)
                        throw new ErroCalculo("'" + t + "' parece uma máscara curinga (wildcard). A máscara de sub-rede correspondente é " + Ip(inv) + " (/" + bitsInv + ").");
                    throw new ErroCalculo("Máscara inválida: '" + t + "'. Os bits 1 da máscara precisam ser contínuos, como em 255.255.255.0.");
                }
                return bits;
            }

            throw new ErroCalculo("Prefixo ou máscara inválido: '" + s + "'. Use /24 ou 255.255.255.0.");
        }

        /// <summary>Separa um texto no formato "ip/prefixo" (ou "ip mascara") em endereço e prefixo.</summary>
        public static void LerRede(string texto, string mascaraSeparada, out uint ip, out int prefixo, out bool prefixoPadrao)
        {
            // The slash form takes priority; without a slash, a space or tab may separate the IP
            // from a mask, and more than two words is an error.
            string t = (texto ?? "").Trim();
            if (t.Length == 0) throw new ErroCalculo("Informe o endereço IPv4.");
            string parteIp = t; string parteMask = null;
            int barra = t.IndexOf('/');
            if (barra >= 0) { parteIp = t.Substring(0, barra); parteMask = t.Substring(barra + 1); }
            else
            {
                string[] bits = t.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
                if (bits.Length == 2) { parteIp = bits[0]; parteMask = bits[1]; }
                else if (bits.Length > 2) throw new ErroCalculo("Não entendi o endereço. Use 192.168.0.10/24.");
            }
            if (!string.IsNullOrWhiteSpace(mascaraSeparada))
            {
                if (parteMask != null && parteMask.Trim().Length > 0 && LerPrefixo(parteMask) != LerPrefixo(mascaraSeparada))
                    throw new ErroCalculo("O prefixo do endereço e a máscara informada são diferentes. Deixe um deles vazio.");
                parteMask = mascaraSeparada;
            }

            ip = LerIPv4(parteIp.Trim(), null);
            if (parteMask == null || parteMask.Trim().Length == 0)
            {
                prefixoPadrao = true;
                int primeiro = (int)(ip >> 24);
                prefixo = primeiro < 128 ? 8 : (primeiro < 192 ? 16 : 24);
            }
            else
            {
                prefixoPadrao = false;
                prefixo = LerPrefixo(parteMask);
            }
        }

        /// <summary>
        /// Dotted-decimal text, most significant octet first.
        /// </summary>
        public static string Ip(uint ip)
        {
            return ((ip >> 24) & 0xFF) + "." + ((ip >> 16) & 0xFF) + "." + ((ip >> 8) & 0xFF) + "." + (ip & 0xFF);
        }

        private static string IpBinario(uint ip)
        {
            // Zero-padded to 32 binary digits, then cut into four octets joined by dots.
            string b = Convert.ToString(ip, 2).PadLeft(32, '0');
            return b.Substring(0, 8) + "." + b.Substring(8, 8) + "." + b.Substring(16, 8) + "." + b.Substring(24, 8);
        }

        /// <summary>
        /// Same octets as Ip but joined with the word "ponto", for the spoken summaries.
        /// </summary>
        private static string FalaIp(uint ip)
        {
            return ((ip >> 24) & 0xFF) + " ponto " + ((ip >> 16) & 0xFF) + " ponto " + ((ip >> 8) & 0xFF) + " ponto " + (ip & 0xFF);
        }

        /// <summary>
        /// Uses only the first octet; the A, B and C ranges match the default prefixes chosen in
        /// LerRede.
        /// </summary>
        private static string Classe(uint ip)
        {
            int primeiro = (int)(ip >> 24);
            if (primeiro < 128) return "A (primeiro octeto de 0 a 127; máscara padrão /8)";
            if (primeiro < 192) return "B (primeiro octeto de 128 a 191; máscara padrão /16)";
            if (primeiro < 224) return "C (primeiro octeto de 192 a 223; máscara padrão /24)";
            if (primeiro < 240) return "D (224 a 239; multicast, sem máscara de rede)";
            return "E (240 a 255; reservada para uso experimental)";
        }

        private static bool Na(uint ip, string rede, int prefixo)
        {
            // rede is always one of the fixed literals passed by Tipo; the test is true when both
            // sides agree in their first prefixo bits.
            uint redeIp; TentarIPv4(rede, out redeIp);
            uint m = Mascara(prefixo);
            return (ip & m) == (redeIp & m);
        }

        public static string Tipo(uint ip)
        {
            if (ip == 0xFFFFFFFFu) return "broadcast limitado (255.255.255.255)";
            if (Na(ip, "0.0.0.0", 8)) return "\"esta rede\" (0.0.0.0/8), não roteável";
            if (Na(ip, "10.0.0.0", 8)) return "privado (RFC 1918, faixa 10.0.0.0/8)";
            if (Na(ip, "172.16.0.0", 12)) return "privado (RFC 1918, faixa 172.16.0.0/12)";
            if (Na(ip, "192.168.0.0", 16)) return "privado (RFC 1918, faixa 192.168.0.0/16)";
            if (Na(ip, "127.0.0.0", 8)) return "loopback (127.0.0.0/8), o próprio computador";
            if (Na(ip, "169.254.0.0", 16)) return "link-local / APIPA (169.254.0.0/16), atribuído quando não há DHCP";
            if (Na(ip, "100.64.0.0", 10)) return "espaço compartilhado CGNAT (100.64.0.0/10), usado por provedores";
            if (Na(ip, "192.0.2.0", 24) || Na(ip, "198.51.100.0", 24) || Na(ip, "203.0.113.0", 24))
                return "reservado para documentação e exemplos";
            if (Na(ip, "198.18.0.0", 15)) return "reservado para testes de desempenho (198.18.0.0/15)";
            if (Na(ip, "224.0.0.0", 4)) return "multicast (224.0.0.0/4)";
            if (Na(ip, "240.0.0.0", 4)) return "reservado (240.0.0.0/4)";
            return "público (roteável na internet)";
        }

        private static ulong Total(int prefixo)
        {
            // Block size 2^(32 - prefixo), in ulong so /0 gives 4,294,967,296 without overflow.
            return 1UL << (32 - prefixo);
        }

        /// <summary>Hosts utilizáveis: /31 são dois endereços (RFC 3021), /32 é um único endereço.</summary>
        private static ulong Utilizaveis(int prefixo)
        {
            if (prefixo == 32) return 1;
            if (prefixo == 31) return 2; // roteadores ponto a ponto, RFC 3021
            // From /0 to /30, total minus the network and broadcast addresses, e.g. /24 gives 256
            // - 2 = 254 and /30 gives 2.
            return Total(prefixo) - 2;
        }

        private static void Faixa(uint rede, int prefixo, out uint primeiro, out uint ultimo, out uint broadcast)
        {
            broadcast = rede | ~Mascara(prefixo);
            if (prefixo >= 31) // /31 e /32 não têm "rede" nem "broadcast" reservados
            {
                primeiro = rede;
                ultimo = broadcast;
            }
            else
            {
                primeiro = rede + 1;
                ultimo = broadcast - 1;
            }
        }

        private static string N(ulong v)
        {
            return Formatacao.Inteiro(new BigInteger(v));
        }

        // ---------------------------------------------------------------
        // IPv4: análise da sub-rede
        // ---------------------------------------------------------------

        public static Saida AnalisarIPv4(string endereco, string mascara)
        {
            uint ip; int prefixo; bool padrao;
            // padrao tells whether the prefix came from the class default, so the report can say
            // so.
            LerRede(endereco, mascara, out ip, out prefixo, out padrao);
            uint mask = Mascara(prefixo);
            // The network is derived from the typed address, which may itself be a host address.
            uint rede = ip & mask;

            uint primeiro, ultimo, broadcast;
            Faixa(rede, prefixo, out primeiro, out ultimo, out broadcast);

            Saida s = new Saida();
            // The summary uses the spoken forms throughout, with "ponto" and "barra" in place of
            // symbols.
            s.Resumo = "Rede " + FalaIp(rede) + " barra " + prefixo + ". Broadcast " + FalaIp(broadcast) + ". Hosts de " + FalaIp(primeiro) + " até " + FalaIp(ultimo) + ", " + N(Utilizaveis(prefixo)) + " hosts utilizáveis.";

            if (padrao) s.Add("Sem prefixo informado: usada a máscara padrão da classe, /" + prefixo + ".");
            s.Add("Endereço IP: " + Ip(ip));
            s.Add("Endereço de rede: " + Ip(rede) + "/" + prefixo);
            s.Add("Máscara de sub-rede: " + Ip(mask) + " (/" + prefixo + ")");
            s.Add("Máscara curinga (wildcard): " + Ip(~mask));
            s.Add("Endereço de broadcast: " + Ip(broadcast));
            s.Add("Primeiro host utilizável: " + Ip(primeiro));
            s.Add("Último host utilizável: " + Ip(ultimo));
            s.Add("Total de endereços: " + N(Total(prefixo)));
            s.Add("Hosts utilizáveis: " + N(Utilizaveis(prefixo)) + (prefixo == 32 ? " (um único host)" : (prefixo == 31 ? " (enlace ponto a ponto, RFC 3021)" : " (total menos rede e broadcast)")));
            s.Add("Classe: " + Classe(ip));
            s.Add("Tipo de endereço: " + Tipo(ip));

            // Only below /31, where network and broadcast are reserved; in /31 and /32 these
            // addresses are usable.
            if (ip == rede && prefixo < 31) s.Add("Atenção: este é o próprio endereço de rede; ele não pode ser usado por um host.");
            else if (ip == broadcast && prefixo < 31) s.Add("Atenção: este é o endereço de broadcast; ele não pode ser usado por um host.");

            if (prefixo < 32)
            {
                int classePrefixo = (int)(ip >> 24) < 128 ? 8 : ((int)(ip >> 24) < 192 ? 16 : 24);
                if (prefixo > classePrefixo && (int)(ip >> 24) < 224)
                {
                    ulong qtdSub = 1UL << (prefixo - classePrefixo);
                    ulong numSub = (((ulong)(ip & mask) - (ulong)(ip & Mascara(classePrefixo))) / Total(prefixo)) + 1;
                    s.Add("Sub-redes de /" + prefixo + " dentro da rede classe original /" + classePrefixo + ": " + N(qtdSub) + "; esta é a de número " + N(numSub) + ".");
                }
            }

            // The second text of each Add is an alternative wording; here the dots become spaces
            // before Formatacao.EspacarDigitos formats the digits.
            s.Add("IP em binário: " + IpBinario(ip), "IP em binário: " + Formatacao.EspacarDigitos(IpBinario(ip).Replace(".", " ")));
            s.Add("Máscara em binário: " + IpBinario(mask), "Máscara em binário: " + prefixo + " bits um seguidos de " + (32 - prefixo) + " bits zero");
            s.Add("Rede em binário: " + IpBinario(rede), "Rede em binário: " + Formatacao.EspacarDigitos(IpBinario(rede).Replace(".", " ")));
            s.Add("IP em hexadecimal: 0x" + ip.ToString("X8", CultureInfo.InvariantCulture) + "; como inteiro de 32 bits: " + ip.ToString(CultureInfo.InvariantCulture));
            s.Add("Zona de DNS reverso: " + (ip & 0xFF) + "." + ((ip >> 8) & 0xFF) + "." + ((ip >> 16) & 0xFF) + "." + (ip >> 24) + ".in-addr.arpa");

            return s;
        }

        /// <summary>
        /// Lists consecutive blocks of 2^(32 - novoPrefixo) addresses starting at rede, stops at
        /// LimiteListagem, and then notes how many were left out. Callers pass at most the number
        /// of blocks in the parent network, so each start fits back into a uint.
        /// </summary>
        private static void ListarSubredes(Saida s, uint rede, int novoPrefixo, ulong quantidade)
        {
            ulong passo = Total(novoPrefixo);
            ulong mostrar = Math.Min(quantidade, LimiteListagem);
            for (ulong i = 0; i < mostrar; i++)
            {
                uint r = (uint)((ulong)rede + i * passo);
                uint primeiro, ultimo, broadcast;
                Faixa(r, novoPrefixo, out primeiro, out ultimo, out broadcast);
                s.Add("Sub-rede " + (i + 1) + ": " + Ip(r) + "/" + novoPrefixo + " — hosts " + Ip(primeiro) + " a " + Ip(ultimo) + ", broadcast " + Ip(broadcast),
                    "Sub-rede " + (i + 1) + ": " + FalaIp(r) + " barra " + novoPrefixo + ", hosts de " + FalaIp(primeiro) + " a " + FalaIp(ultimo) + ", broadcast " + FalaIp(broadcast));
            }
            if (quantidade > mostrar)
                s.Add("(Mostradas as primeiras " + mostrar + " de " + N(quantidade) + " sub-redes.)");
        }

        /// <summary>Cria o número pedido de sub-redes iguais, com a menor máscara que as comporte.</summary>
        public static Saida DividirPorQuantidade(string endereco, int quantidade)
        {
            uint ip; int prefixo; bool padrao;
            LerRede(endereco, null, out ip, out prefixo, out padrao);
            // The address is parsed before the count is checked, so a bad address is reported
            // first.
            if (quantidade < 1) throw new ErroCalculo("A quantidade de sub-redes precisa ser pelo menos 1.");

            // Smallest number of borrowed bits with 2^bits at least quantidade: 5 subnets need 3
            // bits (8 subnets), so a /24 becomes /27. The long shift lets int.MaxValue reach 31
            // bits without overflow.
            int emprestados = 0;
            while ((1L << emprestados) < quantidade) emprestados++;
            int novoPrefixo = prefixo + emprestados;
            // Past /32 the request cannot fit; /31 and /32 results are allowed but get a warning
            // below.
            if (novoPrefixo > 32)
                throw new ErroCalculo("Não cabem " + quantidade + " sub-redes em uma rede /" + prefixo + ". O máximo é " + N(Total(prefixo)) + " sub-redes de /32.");

            // The listing starts at the masked network, not at the typed address.
            uint rede = ip & Mascara(prefixo);
            Saida s = new Saida();
            // Every one of the 2^emprestados blocks is created and listed, which can be more than
            // requested.
            ulong criadas = 1UL << emprestados;
            s.Resumo = "Use o prefixo barra " + novoPrefixo + ", máscara " + FalaIp(Mascara(novoPrefixo)) + ". São " + N(criadas) + " sub-redes com " + N(Utilizaveis(novoPrefixo)) + " hosts utilizáveis cada.";

            s.Add("Rede original: " + Ip(rede) + "/" + prefixo + (padrao ? " (máscara padrão da classe)" : ""));
            s.Add("Bits emprestados para sub-rede: " + emprestados + " (2 elevado a " + emprestados + " = " + N(criadas) + " sub-redes, para as " + quantidade + " pedidas)");
            s.Add("Novo prefixo: /" + novoPrefixo + "; máscara " + Ip(Mascara(novoPrefixo)));
            s.Add("Endereços por sub-rede: " + N(Total(novoPrefixo)) + "; hosts utilizáveis por sub-rede: " + N(Utilizaveis(novoPrefixo)));
            if (novoPrefixo >= 31) s.Add("Atenção: sub-redes /31 e /32 só servem para enlaces ponto a ponto ou um único host.");
            ListarSubredes(s, rede, novoPrefixo, criadas);
            return s;
        }

        /// <summary>
        /// Smallest block whose total minus two reaches hosts, starting at 2 host bits so the
        /// result is never above /30. For 50 hosts, 2^6 - 2 = 62 is the first to reach it, giving
        /// /26; more than 2^32 - 2 hosts throws.
        /// </summary>
        private static int PrefixoParaHosts(long hosts)
        {
            if (hosts < 1) throw new ErroCalculo("A quantidade de hosts precisa ser pelo menos 1.");
            int bits = 2;
            while ((1L << bits) - 2 < hosts)
            {
                bits++;
                if (bits > 32) throw new ErroCalculo("Hosts demais para IPv4.");
            }
            return 32 - bits;
        }

        /// <summary>Cria sub-redes iguais, cada uma com a menor máscara que ofereça o número de hosts pedido.</summary>
        public static Saida DividirPorHosts(string endereco, long hosts)
        {
            uint ip; int prefixo; bool padrao;
            LerRede(endereco, null, out ip, out prefixo, out padrao);
            int novoPrefixo = PrefixoParaHosts(hosts);
            // A shorter required prefix means one requested subnet needs more addresses than the
            // whole parent network holds.
            if (novoPrefixo < prefixo)
                throw new ErroCalculo("Uma rede /" + prefixo + " tem no máximo " + N(Utilizaveis(prefixo)) + " hosts; não cabem " + hosts + " hosts em cada sub-rede.");

            uint rede = ip & Mascara(prefixo);
            // Number of equal blocks of the new size inside the parent, e.g. a /24 split into /26
            // gives 4.
            ulong criadas = 1UL << (novoPrefixo - prefixo);

            Saida s = new Saida();
            s.Resumo = "Use o prefixo barra " + novoPrefixo + ", máscara " + FalaIp(Mascara(novoPrefixo)) + ", com " + N(Utilizaveis(novoPrefixo)) + " hosts por sub-rede. Cabem " + N(criadas) + " sub-redes.";
            s.Add("Rede original: " + Ip(rede) + "/" + prefixo);
            s.Add("Hosts pedidos por sub-rede: " + hosts + "; bits de host necessários: " + (32 - novoPrefixo) + " (2 elevado a " + (32 - novoPrefixo) + ", menos 2 = " + N(Utilizaveis(novoPrefixo)) + ")");
            s.Add("Novo prefixo: /" + novoPrefixo + "; máscara " + Ip(Mascara(novoPrefixo)));
            // Cannot go negative, since PrefixoParaHosts guarantees at least hosts usable
            // addresses per block.
            s.Add("Quantidade de sub-redes: " + N(criadas) + "; sobram " + N(Utilizaveis(novoPrefixo) - (ulong)hosts) + " endereços livres em cada uma");
            ListarSubredes(s, rede, novoPrefixo, criadas);
            return s;
        }

        /// <summary>
        /// One VLSM request; Ordem keeps its input position for default names and tie-breaking.
        /// </summary>
        private sealed class PedidoVlsm
        {
            public string Nome;
            public long Hosts;
            public int Ordem;
        }

        /// <summary>VLSM: aloca vários tamanhos a partir da maior necessidade, sem desperdiçar endereços.</summary>
        public static Saida Vlsm(string endereco, string pedidos)
        {
            uint ip; int prefixoRede; bool padrao;
            LerRede(endereco, null, out ip, out prefixoRede, out padrao);

            List<PedidoVlsm> lista = new List<PedidoVlsm>();
            // Requests are separated by ';', ',' or line breaks, and each is either a count or
            // name=count / name:count.
            string[] partes = (pedidos ?? "").Split(new[] { ';', '\n', '\r', ',' }, StringSplitOptions.RemoveEmptyEntries);
            int n = 0;
            foreach (string bruto in partes)
            {
                string p = bruto.Trim();
                if (p.Length == 0) continue;
                string nome = null;
                string numero = p;
                int dp = p.IndexOfAny(new[] { '=', ':' });
                if (dp >= 0)
                {
                    nome = p.Substring(0, dp).Trim();
                    numero = p.Substring(dp + 1).Trim();
                }
                long hosts;
                if (!long.TryParse(numero, NumberStyles.None, CultureInfo.InvariantCulture, out hosts) || hosts < 1)
                    throw new ErroCalculo("Pedido inválido: '" + p + "'. Use a quantidade de hosts, opcionalmente com nome: Vendas=50; RH=20.");
                n++;
                // Unnamed requests get "Rede " followed by their position among the valid
                // requests.
                lista.Add(new PedidoVlsm { Nome = string.IsNullOrEmpty(nome) ? "Rede " + n : nome, Hosts = hosts, Ordem = n });
            }
            if (lista.Count == 0) throw new ErroCalculo("Informe as quantidades de hosts de cada sub-rede, separadas por ponto e vírgula.");

            uint rede = ip & Mascara(prefixoRede);
            // Kept in ulong because for /0 the end is 2^32.
            ulong fim = (ulong)rede + Total(prefixoRede); // um após o último endereço
            ulong cursor = rede;

            Saida s = new Saida();
            s.Add("Rede disponível: " + Ip(rede) + "/" + prefixoRede + " (" + N(Total(prefixoRede)) + " endereços)");
            s.Add("As sub-redes são alocadas da maior para a menor, para não desperdiçar endereços.");

            ulong usados = 0;
            List<string> resumo = new List<string>();
            // Largest first, ties in input order. Block sizes are powers of two, so placing them
            // in non-increasing size keeps each new block aligned right after the one before.
            foreach (PedidoVlsm p in lista.OrderByDescending(x => x.Hosts).ThenBy(x => x.Ordem))
            {
                int prefixo = PrefixoParaHosts(p.Hosts);
                ulong bloco = Total(prefixo);
                // Alinha ao tamanho do bloco.
                if (cursor % bloco != 0) cursor = (cursor / bloco + 1) * bloco;
                // The first request that does not fit throws, and the partly built Saida is never
                // returned.
                if (cursor + bloco > fim)
                    throw new ErroCalculo("Não há espaço para " + p.Nome + " (" + p.Hosts + " hosts) na rede /" + prefixoRede + ". Use uma rede maior ou diminua os pedidos.");

                // The cast is exact because the check above keeps cursor + bloco within fim.
                uint r = (uint)cursor;
                uint primeiro, ultimo, broadcast;
                Faixa(r, prefixo, out primeiro, out ultimo, out broadcast);
                s.Add(p.Nome + " (" + p.Hosts + " hosts): " + Ip(r) + "/" + prefixo + ", máscara " + Ip(Mascara(prefixo)) + ", hosts " + Ip(primeiro) + " a " + Ip(ultimo) + ", broadcast " + Ip(broadcast) + ", " + N(Utilizaveis(prefixo)) + " utilizáveis (sobram " + N(Utilizaveis(prefixo) - (ulong)p.Hosts) + ")",
                    p.Nome + ": " + FalaIp(r) + " barra " + prefixo + ", hosts de " + FalaIp(primeiro) + " a " + FalaIp(ultimo) + ", broadcast " + FalaIp(broadcast));
                resumo.Add(p.Nome + " barra " + prefixo);
                cursor += bloco;
                usados += bloco;
            }

            // Free addresses are counted from the total; the start point shown is cursor, just
            // past the last block.
            s.Add("Endereços alocados: " + N(usados) + " de " + N(Total(prefixoRede)) + "; livres: " + N(Total(prefixoRede) - usados) + (cursor < fim ? ", a partir de " + Ip((uint)cursor) : "") + ".");
            s.Resumo = "Alocação VLSM concluída: " + string.Join("; ", resumo.ToArray()) + ". Os detalhes estão nos resultados.";
            return s;
        }

        // ---------------------------------------------------------------
        // Sumarização e pertinência
        // ---------------------------------------------------------------

        /// <summary>Encontra a rota (super-rede) que cobre um conjunto de redes contíguas.</summary>
        public static Saida Sumarizar(string redes)
        {
            // Spaces also separate items, so each item must be ip/prefix or a bare IP that takes
            // its class default.
            string[] itens = (redes ?? "").Split(new[] { ';', '\n', '\r', ',', ' ' }, StringSplitOptions.RemoveEmptyEntries);
            if (itens.Length < 2) throw new ErroCalculo("Informe pelo menos duas redes, como 192.168.0.0/24; 192.168.1.0/24.");

            // menor and maior track the lowest start and the highest end of all ranges;
            // somaEndereços adds their sizes, so overlapping addresses are counted twice.
            ulong menor = ulong.MaxValue; ulong maior = 0; ulong somaEndereços = 0;
            List<ulong[]> faixas = new List<ulong[]>();
            foreach (string item in itens)
            {
                uint ip; int prefixo; bool padrao;
                LerRede(item, null, out ip, out prefixo, out padrao);
                uint rede = ip & Mascara(prefixo);
                ulong fim = (ulong)rede + Total(prefixo) - 1;
                if (rede < menor) menor = rede;
                if (fim > maior) maior = fim;
                somaEndereços += Total(prefixo);
                faixas.Add(new ulong[] { rede, fim });
            }

            // maior prefixo cuja máscara mantém a rede do menor endereço e cobre até o maior
            int p = 32;
            uint cand = (uint)menor & Mascara(p);
            // cand is uint and Total is ulong, so the sum is done in ulong and cannot wrap.
            while (p > 0 && cand + Total(p) - 1 < maior)
            {
                p--;
                cand = (uint)menor & Mascara(p);
            }

            Saida s = new Saida();
            s.Add("Rota sumarizada (super-rede): " + Ip(cand) + "/" + p + ", máscara " + Ip(Mascara(p)), "Rota sumarizada: " + FalaIp(cand) + " barra " + p);
            s.Add("Ela cobre de " + Ip(cand) + " até " + Ip((uint)(cand + Total(p) - 1)) + " (" + N(Total(p)) + " endereços).");
            // A block larger than the summed sizes must contain addresses outside the inputs.
            // Otherwise an overlap is found when some range starts inside more than one range,
            // itself included; with no overlap and equal sizes, the cover is exact.
            if (Total(p) > somaEndereços)
                s.Add("Atenção: a super-rede inclui " + N(Total(p) - somaEndereços) + " endereços que não estão nas redes informadas (ou as redes se sobrepõem).");
            else if (faixas.Any(a => faixas.Count(b => b[0] <= a[0] && a[0] <= b[1]) > 1))
                s.Add("Atenção: as redes informadas se sobrepõem; a super-rede pode incluir endereços que não estão nelas.");
            else
                s.Add("A sumarização é exata: cobre somente as redes informadas.");
            return s;
        }

        public static Saida Pertence(string ipTexto, string redeTexto)
        {
            // The quoted field name goes into the error message when the address is invalid.
            uint ip = LerIPv4(ipTexto.Trim(), "“Endereço IP”");
            uint redeIp; int prefixo; bool padrao;
            LerRede(redeTexto, null, out redeIp, out prefixo, out padrao);
            uint rede = redeIp & Mascara(prefixo);
            // Same test as Na: both addresses must agree under the network mask.
            bool dentro = (ip & Mascara(prefixo)) == rede;
            Saida s = new Saida();
            s.Add(dentro ? Ip(ip) + " pertence à rede " + Ip(rede) + "/" + prefixo + "." : Ip(ip) + " não pertence à rede " + Ip(rede) + "/" + prefixo + ".");
            uint primeiro, ultimo, broadcast;
            Faixa(rede, prefixo, out primeiro, out ultimo, out broadcast);
            s.Add("Faixa da rede: " + Ip(rede) + " a " + Ip(broadcast) + "; hosts de " + Ip(primeiro) + " a " + Ip(ultimo) + ".");
            if (dentro && (ip == rede || ip == broadcast) && prefixo < 31)
                s.Add("Mas atenção: é o endereço de " + (ip == rede ? "rede" : "broadcast") + ", que não pode ser usado por um host.");
            // When outside, shows the network that ip would belong to with the same prefix.
            if (!dentro) s.Add("A rede de " + Ip(ip) + " com o mesmo prefixo seria " + Ip(ip & Mascara(prefixo)) + "/" + prefixo + ".");
            return s;
        }

        // ---------------------------------------------------------------
        // IPv6
        // ---------------------------------------------------------------

        private static BigInteger ParaInteiro(byte[] b)
        {
            // BigInteger reads little-endian two's complement, so the big-endian bytes are
            // reversed and a zero byte is appended as the sign; without it an address with the top
            // bit set, such as ff02::1, would come out negative.
            byte[] p = new byte[b.Length + 1];
            for (int i = 0; i < b.Length; i++) p[i] = b[b.Length - 1 - i];
            return new BigInteger(p);
        }

        private static byte[] ParaBytes(BigInteger v)
        {
            // Inverse of ParaInteiro: copies up to the 16 low-order bytes back into big-endian
            // order, drops a sign byte beyond them, and leaves leading zeros when the array is
            // shorter.
            byte[] raw = v.ToByteArray();
            byte[] b = new byte[16];
            for (int i = 0; i < 16 && i < raw.Length; i++) b[15 - i] = raw[i];
            return b;
        }

        private static string Expandido(byte[] b)
        {
            StringBuilder sb = new StringBuilder();
            // Eight groups of four lowercase hex digits with no zero compression, always 39
            // characters, so callers can cut by position: Substring(20) skips the first four
            // groups and their colons.
            for (int i = 0; i < 16; i += 2)
            {
                if (i > 0) sb.Append(':');
                sb.Append(((b[i] << 8) | b[i + 1]).ToString("x4", CultureInfo.InvariantCulture));
            }
            return sb.ToString();
        }

        private static string Comprimido(byte[] b)
        {
            // IPAddress formats the 16 bytes in its usual compressed form.
            return new IPAddress(b).ToString();
        }

        private static string TipoIPv6(BigInteger v)
        {
            // True when v shares its first prefixo bits with the literal network; the mask is 128
            // ones with the low 128 - prefixo bits cleared.
            Func<string, int, bool> dentro = (rede, prefixo) =>
            {
                byte[] rb = IPAddress.Parse(rede).GetAddressBytes();
                BigInteger r = ParaInteiro(rb);
                BigInteger mask = ((BigInteger.One << 128) - 1) ^ ((BigInteger.One << (128 - prefixo)) - 1);
                return (v & mask) == (r & mask);
            };

            // First match wins: 2001:db8::/32 and 2002::/16 lie inside 2000::/3, so they must be
            // tested before it.
            if (v.IsZero) return "não especificado (::)";
            if (v.IsOne) return "loopback (::1), o próprio computador";
            if (dentro("::ffff:0:0", 96)) return "IPv4 mapeado em IPv6 (::ffff:0:0/96)";
            if (dentro("64:ff9b::", 96)) return "tradução NAT64 (64:ff9b::/96)";
            if (dentro("2001:db8::", 32)) return "reservado para documentação (2001:db8::/32)";
            if (dentro("2002::", 16)) return "6to4 (2002::/16)";
            if (dentro("fe80::", 10)) return "link-local (fe80::/10), válido só no enlace local";
            if (dentro("fc00::", 7)) return "local único, ULA (fc00::/7), equivalente aos endereços privados";
            if (dentro("ff00::", 8)) return "multicast (ff00::/8)";
            if (dentro("2000::", 3)) return "unicast global (2000::/3), roteável na internet";
            return "reservado ou não atribuído";
        }

        public static Saida AnalisarIPv6(string texto)
        {
            string t = (texto ?? "").Trim();
            if (t.Length == 0) throw new ErroCalculo("Informe o endereço IPv6.");

            // Without a slash the default /64 is used, and padrao records that.
            int prefixo = 64; bool padrao = true;
            int barra = t.IndexOf('/');
            if (barra >= 0)
            {
                string p = t.Substring(barra + 1).Trim();
                if (!int.TryParse(p, NumberStyles.None, CultureInfo.InvariantCulture, out prefixo) || prefixo < 0 || prefixo > 128)
                    throw new ErroCalculo("O prefixo IPv6 vai de 0 a 128.");
                padrao = false;
                t = t.Substring(0, barra).Trim();
            }

            // Tira o identificador de zona ("%eth0").
            int pct = t.IndexOf('%');
            if (pct >= 0) t = t.Substring(0, pct);

            IPAddress addr;
            // IPv4 text is rejected too, since only the InterNetworkV6 family is accepted.
            if (!IPAddress.TryParse(t, out addr) || addr.AddressFamily != AddressFamily.InterNetworkV6)
                throw new ErroCalculo("Endereço IPv6 inválido: '" + t + "'. Exemplo válido: 2001:db8::1/64.");

            byte[] bytes = addr.GetAddressBytes();
            BigInteger v = ParaInteiro(bytes);
            BigInteger todos = (BigInteger.One << 128) - 1;
            // 128 ones with the host bits cleared; /0 gives zero and /128 gives all ones.
            BigInteger mascara = todos ^ ((BigInteger.One << (128 - prefixo)) - 1);
            BigInteger rede = v & mascara;
            // Sets every host bit; IPv6 has no broadcast address, so the range runs from rede to
            // ultimo.
            BigInteger ultimo = rede | (((BigInteger.One << (128 - prefixo)) - 1));
            byte[] redeBytes = ParaBytes(rede);
            byte[] ultimoBytes = ParaBytes(ultimo);
            // Kept as BigInteger because /0 holds 2^128 addresses.
            BigInteger total = (BigInteger.One << (128 - prefixo));

            Saida s = new Saida();
            s.Resumo = "Rede " + Comprimido(redeBytes) + " barra " + prefixo + ". " + TipoIPv6(v) + ". Total de endereços: 2 elevado a " + (128 - prefixo) + ".";
            if (padrao) s.Add("Sem prefixo informado: usado /64, o tamanho padrão de uma sub-rede IPv6.");
            s.Add("Endereço comprimido: " + Comprimido(bytes));
            s.Add("Endereço completo: " + Expandido(bytes));
            s.Add("Prefixo: /" + prefixo);
            s.Add("Rede: " + Comprimido(redeBytes) + "/" + prefixo + " (completo: " + Expandido(redeBytes) + ")");
            s.Add("Primeiro endereço: " + Comprimido(redeBytes));
            s.Add("Último endereço: " + Comprimido(ultimoBytes) + " (completo: " + Expandido(ultimoBytes) + ")");
            s.Add("Total de endereços: 2^" + (128 - prefixo) + " = " + Formatacao.Inteiro(total), "Total de endereços: 2 elevado a " + (128 - prefixo));
            // /64 and /56 subnet counts are shown only for prefixes short enough to hold them, /56
            // from /48 down.
            if (prefixo <= 64) s.Add("Sub-redes /64 dentro deste prefixo: 2^" + (64 - prefixo) + " = " + Formatacao.Inteiro(BigInteger.One << (64 - prefixo)));
            if (prefixo <= 48) s.Add("Sub-redes /56 dentro deste prefixo: " + Formatacao.Inteiro(BigInteger.One << (56 - prefixo)));
            s.Add("Tipo de endereço: " + TipoIPv6(v));

            // DNS reverso do endereço completo: ip6.arpa
            StringBuilder rev = new StringBuilder();
            // The reverse name takes all 32 hex nibbles of the full address, last first, each
            // followed by a dot.
            string hex = Expandido(bytes).Replace(":", "");
            for (int i = hex.Length - 1; i >= 0; i--) rev.Append(hex[i]).Append('.');
            s.Add("DNS reverso: " + rev + "ip6.arpa");

            // identificador de interface (64 bits finais)
            s.Add("Identificador de interface (64 bits finais): " + Expandido(bytes).Substring(20));

            return s;
        }
    }
}
