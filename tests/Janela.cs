/*
 * Test helpers that open the main window as the program does, with settings kept in a per-run
 * temporary folder, and then drive it as a user would: switching modes, clicking menus by text
 * path, filling and running tools, pressing keys, answering message boxes and reading modal
 * dialogs. Nova clears stored settings before Abrir, so each test starts as a first opening.
 * Mostrar, Esperar and Dialogo pump the Windows Forms message loop themselves, so timers and
 * queued events can fire.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using CalculadoraAcessivel.Ferramentas;
using CalculadoraAcessivel.Interface;
using Xunit;

namespace CalculadoraAcessivel.Testes
{
    /// <summary>Abre a janela como Programa.Main a abre, com as configurações numa pasta temporária.</summary>
    internal static class Janela
    {
        /// <summary>
        /// Gets a fresh GUID name for each run, so separate test runs do not share a settings
        /// folder.
        /// </summary>
        public static readonly string PastaConfiguracoes = Path.Combine(Path.GetTempPath(), "calculadora-acessivel-testes-" + Guid.NewGuid().ToString("N"));

        static Janela()
        {
            // Runs once, after the field above is set and before any other member of this class
            // runs, so the variable already points at the temporary folder when those members
            // first run.
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", PastaConfiguracoes);
        }

        /// <summary>Sem arquivo de configurações guardado: como na primeira abertura.</summary>
        public static void ApagarConfiguracoes()
        {
            foreach (string arquivo in Directory.GetFiles(Pastas.Dados)) File.Delete(arquivo);
        }

        public static JanelaPrincipal Abrir()
        {
            // The pt-BR culture reads and prints numbers with a decimal comma, as the tests expect
            // in values such as 0,5 and 4,5.
            Thread.CurrentThread.CurrentCulture = Thread.CurrentThread.CurrentUICulture = new CultureInfo("pt-BR");
            Armazenamento logo = new Armazenamento();
            logo.Carregar();
            return new JanelaPrincipal(logo);
        }

        public static JanelaPrincipal Nova()
        {
            ApagarConfiguracoes();
            return Abrir();
        }

        public static T Modo<T>(this JanelaPrincipal janela) where T : PainelModo
        {
            TabControl guias = janela.Controls.OfType<TabControl>().Single();
            // Each mode panel is the first control of its tab page; Single throws unless exactly
            // one page holds a panel of type T.
            return guias.TabPages.Cast<TabPage>().Select(p => p.Controls[0]).OfType<T>().Single();
        }

        public static PainelModo Modo(this JanelaPrincipal janela, int indice)
        {
            return (PainelModo)janela.Controls.OfType<TabControl>().Single().TabPages[indice].Controls[0];
        }

        /// <summary>
        /// Usa uma ferramenta como no painel: escolhe a categoria e a ferramenta, preenche os campos
        /// ("Rótulo=valor"; nas listas, o texto da opção), calcula e devolve os Resultados.
        /// </summary>
        public static string Usar(this PainelFerramentas painel, string categoria, string ferramenta, params string[] campos)
        {
            // The category is chosen first, and the tool is then looked up by Nome in the
            // Ferramenta list as it stands after that choice.
            painel.Categoria.SelectedItem = categoria;
            painel.Ferramenta.SelectedItem = painel.Ferramenta.Items.Cast<ItemFerramenta>().Single(i => i.Ferramenta.Nome == ferramenta);
            Campo[] definidos = ((ItemFerramenta)painel.Ferramenta.SelectedItem).Ferramenta.Campos;
            List<Control> controles = painel.Categoria.Parent.Todos().ToList();
            foreach (string campo in campos)
            {
                string[] par = campo.Split(new[] { '=' }, 2);
                // A label that matches the unit box's AccessibleName sets the unit, as in Unidade
                // de medida=centímetros (cm), and is not looked up among the tool's fields.
                if (par[0] == painel.Unidade.AccessibleName) { painel.Unidade.SelectedItem = par[1]; continue; }
                // A field with Opcoes is filled by option text through its ComboBox, and any other
                // field through its TextBox; an unknown label makes Single throw.
                bool lista = definidos.Single(c => c.Rotulo == par[0]).Opcoes != null;
                Control alvo = controles.First(c => c.AccessibleName == par[0] && (lista ? c is ComboBox : c is TextBox));
                if (lista) ((ComboBox)alvo).SelectedItem = par[1];
                else alvo.Text = par[1];
            }
            painel.Executar(true);
            return painel.Resultados.Text;
        }

        /// <summary>Clica no item do menu pelo caminho dos textos sem o "&amp;", como "Memória/Guardar".</summary>
        public static ToolStripMenuItem Menu(this JanelaPrincipal janela, string caminho)
        {
            ToolStripItemCollection itens = janela.MainMenuStrip.Items;
            ToolStripMenuItem item = null;
            foreach (string parte in caminho.Split('/'))
            {
                // Each level takes the first item whose text, with '&' removed, starts with the
                // given part, so a prefix of a longer text is enough.
                item = itens.OfType<ToolStripMenuItem>().First(i => i.Text.Replace("&", "").StartsWith(parte, StringComparison.Ordinal));
                itens = item.DropDownItems;
            }
            return item;
        }

        /// <summary>Mostra a janela; a pergunta da fala nativa da primeira abertura recebe "Não".</summary>
        public static void Mostrar(this JanelaPrincipal janela)
        {
            // The timer ticks while Esperar pumps messages, so the speech question box shown at
            // first opening is answered during the 300 ms wait.
            System.Windows.Forms.Timer relogio = new System.Windows.Forms.Timer { Interval = 50 };
            relogio.Tick += delegate { ResponderMensagens(); };
            relogio.Start();
            janela.Show();
            Esperar(300);
            relogio.Dispose();
        }

        /// <summary>Fecha as caixas de mensagem abertas, respondendo "Não" às perguntas; devolve se havia alguma.</summary>
        public static bool ResponderMensagens()
        {
            // Message boxes are found by their runtime form type name; setting DialogResult on a
            // modal form closes it, so each box returns No.
            List<Form> caixas = Application.OpenForms.Cast<Form>().Where(f => f.GetType().Name == "MessageBoxForm").ToList();
            foreach (Form caixa in caixas) caixa.DialogResult = DialogResult.No;
            return caixas.Count > 0;
        }

        public static void Esperar(int milissegundos)
        {
            int fim = Environment.TickCount + milissegundos;
            while (Environment.TickCount < fim) { Application.DoEvents(); Thread.Sleep(10); }
        }

        /// <summary>Pressiona e solta uma tecla no controle, como o teclado faria.</summary>
        public static void Tecla(this Control controle, Keys tecla)
        {
            // Calls the protected OnKeyDown and then OnKeyUp through reflection, which raises the
            // control's KeyDown and KeyUp events but no KeyPress.
            foreach (string evento in new[] { "OnKeyDown", "OnKeyUp" })
                typeof(Control).GetMethod(evento, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(controle, new object[] { new KeyEventArgs(tecla) });
        }

        public static string Situacao(this JanelaPrincipal janela) { return janela.Controls.OfType<StatusStrip>().Single().Items[0].Text; }

        public static string RotuloMemoria(this JanelaPrincipal janela) { return janela.Controls.OfType<StatusStrip>().Single().Items[1].Text; }

        /// <summary>Faz o que abre uma janela modal e, com ela aberta, lê o que ela mostra e a fecha.</summary>
        public static void Dialogo<T>(Action abrir, Action<T> ler) where T : Form
        {
            Exception falha = null;
            bool lida = false;
            // The timer starts before abrir because showing a modal dialog blocks until the dialog
            // closes; its ticks keep firing inside the dialog's own message loop.
            System.Windows.Forms.Timer relogio = new System.Windows.Forms.Timer { Interval = 50 };
            relogio.Tick += delegate
            {
                T dialogo = Application.OpenForms.OfType<T>().FirstOrDefault();
                if (dialogo == null || !dialogo.Visible) return;
                relogio.Stop();
                // A failure inside ler is kept instead of thrown, so the dialog still closes and
                // abrir can return; it is rethrown below with the dialog's type name.
                try { ler(dialogo); } catch (Exception e) { falha = e; }
                lida = true;
                dialogo.Close();
            };
            relogio.Start();
            try { abrir(); }
            finally { relogio.Dispose(); }
            if (falha != null) throw new Exception("Ao ler " + typeof(T).Name + ": " + falha.Message, falha);
            // Fails when no visible T appeared while abrir ran, for example when abrir opened no
            // modal dialog.
            Assert.True(lida, typeof(T).Name + " não abriu.");
        }

        public static IEnumerable<Control> Todos(this Control raiz)
        {
            // Walks depth first, yielding each control before its descendants, across the whole
            // tree below raiz but not raiz itself.
            foreach (Control c in raiz.Controls)
            {
                yield return c;
                foreach (Control d in c.Todos()) yield return d;
            }
        }

        public static string Calcular(this AreaExpressao area, string conta)
        {
            area.Entrada.Text = conta;
            area.Calcular();
            return area.Resultado.Text;
        }
    }
}
