/*
 * Checks the help window and the help documents: in programmer mode, the help command must open
 * JanelaAjuda on that mode's topic, and termos-de-uso.txt must sit in the program's documents
 * folder.
 */
using System.IO;
using System.Linq;
using System.Windows.Forms;
using CalculadoraAcessivel.Interface;
using Xunit;

namespace CalculadoraAcessivel.Testes
{
    public class AjudaTestes
    {
        [Fact]
        public void F1NoProgramadorAbreOTopicoDoModoEntreOs16()
        {
            using (JanelaPrincipal janela = Janela.Nova())
            {
                janela.Menu("Modo/Programador").PerformClick();
                Janela.Dialogo<JanelaAjuda>(() => janela.Menu("Ajuda/Ajuda deste modo").PerformClick(), ajuda =>
                {
                    ListBox lista = ajuda.Todos().OfType<ListBox>().Single();
                    // Items numbered 0 or less are dropped, and the numbered topics must be
                    // exactly 1 to 16, in that order.
                    Assert.Equal(Enumerable.Range(1, 16), lista.Items.Cast<TopicoAjuda>().Select(t => t.Numero).Where(n => n > 0));
                    Assert.Equal("9. Modo programador", lista.SelectedItem.ToString());
                    string texto = ajuda.Todos().OfType<TextBox>().Single().Text;
                    Assert.StartsWith("9. Modo programador\r\n\r\nNúmeros inteiros em binário", texto);
                });
            }
        }

        [Fact]
        public void OsTermosDeUsoFicamAoLadoDoPrograma()
        {
            Assert.True(File.Exists(Pastas.Documento("termos-de-uso.txt")));
        }
    }
}
