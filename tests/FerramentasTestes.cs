/*
 * Runs one tool from each group in each of the four modes through Janela.Usar, and checks the text
 * that the tool panel's Resultados box shows. A second test checks that a tool run with a required
 * field left empty returns an error message that names the field.
 */
using CalculadoraAcessivel.Interface;
using Xunit;

namespace CalculadoraAcessivel.Testes
{
    public class FerramentasTestes
    {
        // Uma ferramenta de cada grupo, em cada modo (0 Básica, 1 Científica, 2 Programador, 3 Geometria).
        // Campos separados por "|"; o resultado precisa conter cada linha esperada, também separadas por "|".
        [Theory]
        [InlineData(0, "Operações e expressões numéricas", "Adição (soma)", "Parcelas=358; 47", "358 + 47 = 405|Dezenas: 1 que veio + 5 + 4 = 10. Escreve 0 e vai 1.")]
        [InlineData(0, "Frações", "Simplificar fração", "Numerador=12|Denominador=18", "12/18 = 2/3|MDC(12; 18) = 6.")]
        [InlineData(0, "Divisibilidade, MMC e MDC", "MMC e MDC com fatoração", "Números=12; 18", "MMC(12; 18) = 36|MDC(12; 18) = 6")]
        [InlineData(0, "Porcentagem", "Quanto é X% de um valor", "Porcentagem=15|Valor=80", "15% de 80 = 12")]
        [InlineData(0, "Proporção e médias", "Regra de três simples", "A=2|B=10|C=4|Tipo=Inversa", "X = 5\r\n")]
        [InlineData(0, "Potências e raízes", "Raiz e simplificação de radicais", "Radicando=72|Índice=2", "Forma simplificada: 6√2")]
        [InlineData(1, "Equações", "Equação do 2º grau (ax² + bx + c = 0)", "a=1|b=-5|c=6", "x₁ = 2 e x₂ = 3|Delta = 1")]
        [InlineData(1, "Sistemas e matrizes", "Sistema linear 2×2", "a₁=1|b₁=1|c₁=3|a₂=1|b₂=-1|c₂=1", "x = 2; y = 1")]
        [InlineData(1, "Sistemas e matrizes", "Sistema linear 2×2", "a₁=raiz(2)|b₁=1|c₁=1|a₂=2|b₂=raiz(2)|c₂=3", "Sistema impossível|Determinante principal: 0")]
        [InlineData(1, "Estatística", "Estatística de uma lista", "Dados=2; 4; 4; 4; 5; 5; 7; 9", "Média: 5\r\n|Mediana: 4,5|Desvio padrão populacional: 2\r\n")]
        [InlineData(1, "Números complexos", "Operações com números complexos", "a (parte real de z₁)=1|b (parte imaginária de z₁)=2|c (parte real de z₂)=3|d (parte imaginária de z₂)=4", "Soma: 4 + 6i|Produto: -5 + 10i")]
        [InlineData(1, "Matemática financeira", "Juros simples", "Capital=1000|Taxa (% por período)=2|Tempo (períodos)=5", "Juros: 100\r\n|Montante: 1100")]
        [InlineData(1, "Conversões", "Temperatura", "Temperatura=100|Escala do valor=Celsius", "Fahrenheit: 212 °F|Kelvin (decimal aproximado): 373,15 K")]
        [InlineData(2, "Sub-redes IPv4", "Calcular sub-rede IPv4", "Endereço IP=192.168.0.10/24", "Endereço de rede: 192.168.0.0/24|Endereço de broadcast: 192.168.0.255|Hosts utilizáveis: 254 ")]
        [InlineData(2, "IPv6", "Calcular endereço IPv6", "Endereço IPv6=2001:db8::1/64", "Endereço completo: 2001:0db8:0000:0000:0000:0000:0000:0001")]
        [InlineData(2, "Bases e representação", "Conversão entre bases (2 a 36)", "Número=255|Base de origem=10 (decimal)|Base de destino=16 (hexadecimal)", "Na base 16: FF")]
        [InlineData(2, "Dados e transferência", "Unidades de armazenamento", "Valor=1|Unidade=GiB", "Bytes: 1073741824\r\n|MiB (mebibytes): 1024")]
        [InlineData(3, "Figuras planas", "Retângulo", "Base=3|Altura=4|Unidade de medida=centímetros (cm)", "Área (base × altura): 12 cm²|Perímetro (2 × (base + altura)): 14 cm|Diagonal (√(base² + altura²)): 5 cm")]
        [InlineData(3, "Triângulos", "Triângulo retângulo (Pitágoras)", "Cateto a=3|Cateto b=4", "Hipotenusa (√(a² + b²)): 5\r\n|Área (a × b ÷ 2): 6 unidades de área")]
        [InlineData(3, "Círculo e elipse", "Círculo", "Medida=4|A medida é=Diâmetro", "Área em função de pi: 4π|Comprimento da circunferência (2 × π × r): 12,5663706144")]
        [InlineData(3, "Sólidos (geometria espacial)", "Cubo", "Aresta=2|Unidade de medida=metros (m)", "Volume (aresta³): 8 m³|Área total (6 × aresta²): 24 m²")]
        [InlineData(3, "Geometria analítica", "Dois pontos: distância, ponto médio e reta", "x₁=0|y₁=0|x₂=3|y₂=4|Unidade de medida=centímetros (cm)", "Distância entre os pontos: 5 cm|Ponto médio: (1,5; 2)")]
        public void CadaGrupoDeFerramentasCalcula(int modo, string categoria, string ferramenta, string campos, string esperado)
        {
            // Nova clears stored settings, so each row starts from a newly opened window and
            // carries no state from earlier rows.
            using (JanelaPrincipal janela = Janela.Nova())
            {
                // The fields string splits into one Rótulo=valor entry per field. For example, the
                // rectangle row gives Base=3, Altura=4 and a unit entry, which Usar sends to the
                // unit box rather than to a tool field.
                string resultados = janela.Modo(modo).Ferramentas.Usar(categoria, ferramenta, campos.Split('|'));
                // Each expected line need only appear somewhere in the results, so extra lines do
                // not fail the test. A trailing \r\n pins the end of a value: Média: 5\r\n would
                // not match a mean of 5,5. In the second 2×2 system row a₁ = raiz(2), so a₁·b₂ −
                // b₁·a₂ = √2·√2 − 1·2 = 0, and that row expects the determinant to be exactly 0.
                foreach (string linha in esperado.Split('|')) Assert.Contains(linha, resultados);
            }
        }

        [Fact]
        public void CampoVazioPedeParaPreencherEmVezDeFalhar()
        {
            // Only Subtraendo is filled and Minuendo is left empty, so the whole results text must
            // be exactly the message that names Minuendo.
            using (JanelaPrincipal janela = Janela.Nova())
                Assert.Equal("Erro: Preencha o campo “Minuendo”.", janela.Modo(0).Ferramentas.Usar("Operações e expressões numéricas", "Subtração", "Subtraendo=5"));
        }
    }
}
