/*
 * Checks the window as it opens: its four tabs and five top menus, then one calculation each in
 * the basic, scientific and programmer modes. The results are read from the result text, the
 * history list and Voz.UltimoResultado.
 */
using System.Linq;
using System.Windows.Forms;
using CalculadoraAcessivel.Interface;
using Xunit;

namespace CalculadoraAcessivel.Testes
{
    public class InicioTestes
    {
        [Fact]
        public void AJanelaAbreComOsQuatroModosEOsMenus()
        {
            using (JanelaPrincipal janela = Janela.Nova())
            {
                TabControl guias = janela.Controls.OfType<TabControl>().Single();
                Assert.Equal(new[] { "Básica", "Científica", "Programador", "Geometria" }, guias.TabPages.Cast<TabPage>().Select(p => p.Text));
                // Menu texts are compared with '&' removed, so the access-key markers do not take
                // part in the match.
                Assert.Equal(new[] { "Arquivo", "Modo", "Memória", "Opções", "Ajuda" }, janela.MainMenuStrip.Items.Cast<ToolStripItem>().Select(i => i.Text.Replace("&", "")));
                Assert.NotNull(janela.Modo<PainelGeometria>().Ferramentas);
            }
        }

        [Fact]
        public void BasicaSomaFracoes()
        {
            using (JanelaPrincipal janela = Janela.Nova())
            {
                AreaExpressao area = janela.Modo<PainelBasica>().Area;
                Assert.StartsWith("5/4", area.Calcular("3/4 + 1/2"));
                // The first history item pairs the typed expression with its fraction result.
                Assert.Equal("3/4 + 1/2 = 5/4", area.Historico.Items[0].ToString());
            }
        }

        [Fact]
        public void CientificaSenoEmGraus()
        {
            // The scientific mode starts in degrees, so sen(30) gives 0,5, with a fraction line of
            // 1/2 below it.
            using (JanelaPrincipal janela = Janela.Nova())
                Assert.Equal("0,5\r\nFração: 1/2", janela.Modo<PainelCientifica>().Area.Calcular("sen(30)"));
        }

        [Fact]
        public void ProgramadorSomaEmHexadecimal()
        {
            using (JanelaPrincipal janela = Janela.Nova())
            {
                PainelProgramador programador = janela.Modo<PainelProgramador>();
                // With hexadecimal input, FF + 1 is read as 255 + 1, which is shown as 100 with
                // the decimal value 256.
                janela.Menu("Opções/Base de entrada do programador/Hexadecimal").PerformClick();
                string resultado = programador.Area.Calcular("FF + 1");
                Assert.StartsWith("100", resultado);
                Assert.Contains("Decimal: 256", resultado);
                // resp is rejected as a variable name here.
                Assert.StartsWith("Erro: 'resp' é o nome de uma função", programador.Area.Calcular("resp = 5"));
                programador.Area.Calcular("10^20");
                // 10^20 must report an overflow, and (-2)^3 = -8 must not.
                Assert.Contains("estouro", Voz.UltimoResultado);
                programador.Area.Calcular("(-2)^3");
                Assert.DoesNotContain("estouro", Voz.UltimoResultado);
            }
        }
    }
}
