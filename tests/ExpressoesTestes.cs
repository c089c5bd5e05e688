/*
 * Checks expressions typed into AreaExpressao: integer results must stay exact after trigonometry,
 * stored variables and percentages, and a leading minus must combine correctly with powers and
 * division, as shown in the basic panel's tool results.
 */
using CalculadoraAcessivel.Interface;
using Xunit;

namespace CalculadoraAcessivel.Testes
{
    public class ExpressoesTestes
    {
        [Fact]
        public void ResultadosInteirosNaoSaemUmaUnidadeErrados()
        {
            using (JanelaPrincipal janela = Janela.Nova())
            {
                AreaExpressao area = janela.Modo<PainelCientifica>().Area;
                // asen(0,5) is 30 in the default degree unit, so teto must give exactly 30; a
                // value just above 30 would round up to 31.
                Assert.Equal("30", area.Calcular("teto(asen(0,5))"));
                Assert.Equal("30", area.Calcular("trunc(graus(pi/6))"));
                area.Calcular("a = asen(0,5)");
                // a keeps asen(0,5), so a - 30 must print 0 and not a small leftover.
                Assert.Equal("0", area.Calcular("a - 30"));
                area.Calcular("b = 20% de 350");
                Assert.Equal("70", area.Calcular("b"));
                janela.Menu("Opções/Alternar a unidade de ângulo").PerformClick();
                // After the angle unit is toggled, pi/6 is read as radians: 2*sen(pi/6) = 1.
                Assert.Equal("1", area.Calcular("trunc(2*sen(pi/6))"));
            }
        }

        [Fact]
        public void MenosNaFrenteDaPotenciaNaoEntraNaBase()
        {
            using (JanelaPrincipal janela = Janela.Nova())
            {
                PainelBasica basica = janela.Modo<PainelBasica>();
                // -2^2 must give -4: the power binds before the minus.
                Assert.StartsWith("-4", basica.Area.Calcular("-2^2"));
                Assert.Equal("Expressão numérica", basica.Ferramentas.Ferramenta.Text);
                Assert.StartsWith("Resultado: -4\r\n", basica.Ferramentas.Resultados.Text);
                basica.Area.Calcular("12 / -(2 + 1)");
                Assert.StartsWith("Resultado: -4\r\n", basica.Ferramentas.Resultados.Text);
                basica.Area.Calcular("8 / -2^2");
                Assert.StartsWith("Resultado: -2\r\n", basica.Ferramentas.Resultados.Text);
                Assert.Equal("37", basica.Area.Calcular("mmc(12; 18) + 1"));
                Assert.Equal("Expressão numérica", basica.Ferramentas.Ferramenta.Text);
                PainelCientifica cientifica = janela.Modo<PainelCientifica>();
                cientifica.Area.Calcular("media(4; 8) * 2");
                // In the scientific mode, this expression leaves the tool results empty.
                Assert.Equal("", cientifica.Ferramentas.Resultados.Text);
            }
        }
    }
}
