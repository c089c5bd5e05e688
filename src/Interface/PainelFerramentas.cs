/*
 * Builds and runs one panel of the calculator. The category list filters the tool list, and the
 * chosen tool decides which of eight reusable field rows are visible and whether each shows a text
 * box or a list. Executar gathers those rows into Entradas, runs the tool's Calcular delegate and
 * shows the Saida text. A category change goes through PreencherFerramentas, which selects a tool
 * and so reaches MostrarFerramenta, and both raise Alterada. Preencher and the Selecao setter
 * reuse that path to jump to a named tool. MontarEm places the controls in a column, in tab order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using CalculadoraAcessivel.Ferramentas;
using CalculadoraAcessivel.Matematica;

namespace CalculadoraAcessivel.Interface
{
    /// <summary>Painel de uma função: escolha, campos digitáveis, cálculo e resultados.</summary>
    internal sealed class PainelFerramentas
    {
        /// <summary>
        /// Field rows are created once and reused for every tool, and a tool's fields map to them
        /// by position.
        /// </summary>
        private const int MaxCampos = 8;
        public readonly Label Titulo;

        private readonly List<Ferramenta> todas;
        /// <summary>
        /// Text of the first category entry; index 0 in Categoria means no filter, as
        /// TodasSelecionadas checks.
        /// </summary>
        private readonly string nomeTodas;
        /// <summary>
        /// Tool whose fields are shown; it is null when nothing is selected, and Executar,
        /// DicaCampo and LimparCampos check for that.
        /// </summary>
        private Ferramenta atual;

        public readonly Label RotuloCategoria = Ui.Rotulo("&Categoria:");
        public readonly ComboBox Categoria = Ui.Escolha("Categoria");
        public readonly Label RotuloFerramenta = Ui.Rotulo("&Ferramenta:");
        public readonly ComboBox Ferramenta = Ui.Escolha("Ferramenta");
        public readonly Label RotuloDescricao = Ui.Rotulo("Como funciona:");
        public readonly TextBox Descricao = Ui.CaixaLeitura("Como funciona", 3);

        /// <summary>
        /// Each row has both a text box and a list, and MostrarFerramenta makes at most one of them
        /// visible.
        /// </summary>
        private readonly Label[] rotulos = new Label[MaxCampos];
        private readonly TextBox[] textos = new TextBox[MaxCampos];
        private readonly ComboBox[] escolhas = new ComboBox[MaxCampos];

        public readonly Label RotuloUnidade = Ui.Rotulo("Unida&de de medida:");
        public readonly ComboBox Unidade = Ui.Escolha("Unidade de medida");

        public readonly Button Calcular = Ui.Botao("Calcular (Enter)", "Calcular");
        public readonly Button Limpar = Ui.Botao("Limpar campos", "Limpar campos");
        public readonly Button Copiar = Ui.Botao("Copiar resultados", "Copiar resultados");

        public readonly Label RotuloResultados = Ui.Rotulo("Re&sultados da ferramenta:");
        public readonly TextBox Resultados = Ui.CaixaLeitura("Resultados da ferramenta", 9);

        /// <summary>
        /// NomesUnidades and SufixosUnidades run in parallel: index 3, "metros (m)", gives the
        /// suffix "m", and index 0 gives an empty suffix.
        /// </summary>
        private static readonly string[] NomesUnidades = { "Sem unidade", "milímetros (mm)", "centímetros (cm)", "metros (m)", "quilômetros (km)", "polegadas (pol)", "pés" };
        private static readonly string[] SufixosUnidades = { "", "mm", "cm", "m", "km", "pol", "pés" };

        /// <summary>
        /// The same instance goes into every Entradas this panel builds, so calculations share it.
        /// </summary>
        private readonly ContextoReal contexto = new ContextoReal();
        public event Action Alterada;

        /// <summary>
        /// Set only after a calculation succeeds; a failed one leaves the previous output here.
        /// </summary>
        public Saida UltimaSaida { get; private set; }

        public PainelFerramentas(string titulo, List<Ferramenta> ferramentas)
        {
            todas = ferramentas;
            nomeTodas = "Todas as ferramentas (" + todas.Count + ")";
            Titulo = new Label { Text = titulo, AutoSize = true, Margin = new Padding(3, 6, 3, 2) };
            for (int i = 0; i < MaxCampos; i++)
            {
                // A copy of i, so each hint lambda keeps its own row; the for variable is shared
                // across iterations.
                var indice = i;
                rotulos[i] = Ui.Rotulo("Campo " + (i + 1) + ":");
                // These labels receive text from the tools, so an ampersand there must not become
                // an access key.
                rotulos[i].UseMnemonic = false;
                textos[i] = Ui.Campo("Campo " + (i + 1));
                escolhas[i] = Ui.Escolha("Campo " + (i + 1));
                textos[i].KeyDown += CampoTecla;
                escolhas[i].KeyDown += CampoTecla;
                // Hints are computed when requested, so they follow whichever tool is shown at
                // that moment.
                Voz.Dica(textos[i], a => DicaCampo(indice));
                Voz.Dica(escolhas[i], a => DicaCampo(indice));
            }

            Categoria.Items.Add(nomeTodas);
            // Categories are added in order of first appearance, with repeats removed.
            foreach (var c in todas.Select(f => f.Categoria).Distinct()) Categoria.Items.Add(c);
            foreach (var n in NomesUnidades) Unidade.Items.Add(n);
            Unidade.SelectedIndex = 0;
            Categoria.SelectedIndexChanged += (a, b) => PreencherFerramentas(null);
            Ferramenta.SelectedIndexChanged += (a, b) => MostrarFerramenta();
            Calcular.Click += (a, b) => Executar(true);
            Limpar.Click += (a, b) => LimparCampos();
            Copiar.Click += (a, b) => CopiarResultados();
            Unidade.KeyDown += CampoTecla;

            Voz.Dica(Categoria, "Escolha o grupo de ferramentas com as setas. A primeira opção, Todas as ferramentas, mostra a lista completa. Tab passa à lista de ferramentas do grupo.");
            Voz.Dica(Ferramenta, "Escolha a ferramenta com as setas. Os campos abaixo mudam conforme a ferramenta. Tab passa à explicação e depois aos campos.");
            Voz.Dica(Descricao, "Explicação da ferramenta escolhida e das fórmulas usadas. Use as setas para ler. Tab passa ao primeiro campo.");
            Voz.Dica(Unidade, "Unidade das medidas digitadas. Ela aparece nos resultados, com quadrado para áreas e cúbico para volumes. Enter calcula.");
            Voz.Dica(Calcular, "Calcula com os valores digitados. Enter em qualquer campo faz o mesmo.");
            Voz.Dica(Limpar, "Apaga todos os campos da ferramenta.");
            Voz.Dica(Copiar, "Copia todos os resultados para a área de transferência.");
            Voz.Dica(Resultados, "Todos os resultados da ferramenta, um por linha, com o passo a passo. Use as setas para cima e para baixo para ler linha a linha. Ctrl+A e Ctrl+C copiam.");
            // Setting the index raises SelectedIndexChanged, which fills the tool list; with no
            // tools only the first entry exists and index 0 is used.
            Categoria.SelectedIndex = Categoria.Items.Count > 1 ? 1 : 0;
        }

        private string DicaCampo(int i)
        {
            // Rows beyond the current tool's fields have no hint.
            if (atual == null || i >= atual.Campos.Length) return "";
            var c = atual.Campos[i];
            // A list field gets the arrow-key hint, a plain field gets the expression hint, and a
            // free field gets neither.
            string escolha = c.Opcoes != null ? " Use as setas para escolher." : (c.Livre ? "" : " Aceita contas, como 2*pi ou raiz(3).");
            return c.Dica + escolha + " Enter calcula.";
        }

        /// <summary>
        /// Every row is added, hidden ones included, so each tool can show its rows without
        /// rebuilding the layout. Ui.Adicionar numbers TabIndex by control count, so this order is
        /// also the tab order. The final MostrarFerramenta makes visibility match the selected
        /// tool.
        /// </summary>
        public void MontarEm(TableLayoutPanel coluna)
        {
            Ui.Adicionar(coluna, Titulo);
            Ui.Adicionar(coluna, RotuloCategoria);
            Ui.Adicionar(coluna, Categoria);
            Ui.Adicionar(coluna, RotuloFerramenta);
            Ui.Adicionar(coluna, Ferramenta);
            Ui.Adicionar(coluna, RotuloDescricao);
            Ui.Adicionar(coluna, Descricao);
            for (int i = 0; i < MaxCampos; i++)
            {
                Ui.Adicionar(coluna, rotulos[i]);
                Ui.Adicionar(coluna, textos[i]);
                Ui.Adicionar(coluna, escolhas[i]);
            }
            Ui.Adicionar(coluna, RotuloUnidade);
            Ui.Adicionar(coluna, Unidade);
            var botoes = Ui.Linha();
            botoes.Controls.Add(Calcular);
            botoes.Controls.Add(Limpar);
            botoes.Controls.Add(Copiar);
            Ui.Adicionar(coluna, botoes);
            Ui.Adicionar(coluna, RotuloResultados);
            Ui.Adicionar(coluna, Resultados);
            MostrarFerramenta();
        }

        private bool TodasSelecionadas { get { return Categoria.SelectedIndex == 0; } }

        /// <summary>
        /// For the first category entry, tools are sorted by name, ignoring case under the current
        /// culture; otherwise they keep list order and are filtered by exact category.
        /// nomePreferido picks the tool to select, and a null or unknown name falls back to the
        /// first entry.
        /// </summary>
        private void PreencherFerramentas(string nomePreferido)
        {
            var categoria = Categoria.SelectedItem as string;
            bool porNome = TodasSelecionadas;
            Ferramenta.BeginUpdate();
            Ferramenta.Items.Clear();
            var lista = porNome ? todas.OrderBy(x => x.Nome, StringComparer.CurrentCultureIgnoreCase) : todas.Where(x => x.Categoria == categoria);
            // ComCategoria is set only in the unfiltered list.
            foreach (var f in lista) Ferramenta.Items.Add(new ItemFerramenta { Ferramenta = f, ComCategoria = porNome });
            Ferramenta.EndUpdate();
            int escolhida = 0;
            // If several tools share the name, the last one found is selected.
            if (nomePreferido != null)
                for (int i = 0; i < Ferramenta.Items.Count; i++)
                    if (((ItemFerramenta)Ferramenta.Items[i]).Ferramenta.Nome == nomePreferido) escolhida = i;
            if (Ferramenta.Items.Count > 0)
            {
                // Assigning an unchanged index raises no SelectedIndexChanged, so the view is
                // refreshed directly in that case.
                if (Ferramenta.SelectedIndex == escolhida) MostrarFerramenta();
                else Ferramenta.SelectedIndex = escolhida;
            }
            // Raised even when the list is empty and MostrarFerramenta did not run, and it may
            // follow the one MostrarFerramenta raised.
            if (Alterada != null) Alterada();
        }

        /// <summary>
        /// Syncs the rows with the selected tool: a field with options shows its list, any other
        /// field shows its text box, and rows without a field are hidden. Values reset to the first
        /// option or to the field's default text, and previous results are erased.
        /// </summary>
        private void MostrarFerramenta()
        {
            var item = Ferramenta.SelectedItem as ItemFerramenta;
            atual = item == null ? null : item.Ferramenta;
            int n = atual == null ? 0 : atual.Campos.Length;
            Descricao.Text = atual == null ? "" : atual.Descricao + (n == 0 ? " Esta ferramenta não tem campos: pressione o botão Calcular." : "");
            for (int i = 0; i < MaxCampos; i++)
            {
                bool usa = i < n;
                var c = usa ? atual.Campos[i] : null;
                rotulos[i].Visible = usa;
                textos[i].Visible = usa && c.Opcoes == null;
                escolhas[i].Visible = usa && c.Opcoes != null;
                if (!usa) continue;
                rotulos[i].Text = c.Rotulo + ":";
                textos[i].AccessibleName = c.Rotulo; escolhas[i].AccessibleName = c.Rotulo;
                textos[i].AccessibleDescription = c.Dica; escolhas[i].AccessibleDescription = c.Dica;
                // The options are reloaded every time and start at the first one.
                if (c.Opcoes != null) { escolhas[i].Items.Clear(); escolhas[i].Items.AddRange(c.Opcoes); escolhas[i].SelectedIndex = 0; }
                else textos[i].Text = c.Padrao ?? "";
            }
            bool unidade = atual != null && atual.UsaUnidade;
            RotuloUnidade.Visible = unidade;
            Unidade.Visible = unidade;
            Resultados.Text = "";
            if (Alterada != null) Alterada();
        }

        /// <summary>
        /// Only a plain Enter calculates. Enter with modifiers is ignored, and Enter in an open
        /// list is left to close the list.
        /// </summary>
        private void CampoTecla(object sender, KeyEventArgs e)
        {
            if (e.KeyCode != Keys.Return || e.Modifiers != Keys.None) return;
            var box = sender as ComboBox;
            if (box != null && box.DroppedDown) return;
            // Marks the key as handled so it does not reach the control after the calculation.
            e.SuppressKeyPress = true; e.Handled = true;
            Executar(true);
        }

        /// <summary>
        /// Reads the fields by position: a text field gives its text and -1 as option, and a list
        /// field gives empty text and its selected index. Returns true only when Calcular finishes.
        /// An ErroCalculo is shown as a calculation error and any other exception as unexpected;
        /// with anunciar set, both are also spoken, and neither is rethrown.
        /// </summary>
        public bool Executar(bool anunciar)
        {
            if (atual == null) { if (anunciar) Voz.Anunciar("Escolha uma ferramenta."); return false; }
            int n = atual.Campos.Length;
            var valores = new string[n];
            var opcoes = new int[n];
            for (int i = 0; i < n; i++)
            {
                valores[i] = atual.Campos[i].Opcoes == null ? textos[i].Text : "";
                opcoes[i] = atual.Campos[i].Opcoes != null ? escolhas[i].SelectedIndex : -1;
            }
            // The unit suffix is passed only for tools that use units, and an empty suffix
            // otherwise.
            string unidade = atual.UsaUnidade && Unidade.SelectedIndex >= 0 ? SufixosUnidades[Unidade.SelectedIndex] : "";
            try
            {
                var saida = atual.Calcular(new Entradas(atual.Campos, valores, opcoes, unidade, contexto));
                UltimaSaida = saida;
                Resultados.Text = saida.TextoCompleto();
                if (anunciar)
                {
                    var fala = saida.Fala();
                    // Alt+S is the access key of RotuloResultados. The pointer is added when some
                    // lines were not spoken or a summary exists.
                    if (saida.Linhas.Count > saida.LinhasFaladas || !string.IsNullOrEmpty(saida.Resumo)) fala += ". Alt+S vai para todos os resultados.";
                    Voz.AnunciarResultado(fala);
                }
                return true;
            }
            catch (ErroCalculo ex) { Resultados.Text = "Erro: " + ex.Message; if (anunciar) Voz.AnunciarResultado("Erro: " + ex.Message); }
            catch (Exception ex) { Resultados.Text = "Erro inesperado: " + ex.Message; if (anunciar) Voz.AnunciarResultado("Não foi possível calcular: " + ex.Message); }
            return false;
        }

        /// <summary>
        /// Moves to the suggested tool, fills its fields and calculates. Returns false for a null
        /// suggestion, an unknown tool name, a category missing from the list, or a selection that
        /// did not end on that exact tool. With the first category entry selected, the list stays
        /// unfiltered; otherwise it switches to the tool's category.
        /// </summary>
        public bool Preencher(Sugestao sugestao, bool anunciar)
        {
            if (sugestao == null) return false;
            var f = todas.FirstOrDefault(x => x.Nome == sugestao.Ferramenta);
            if (f == null) return false;
            if (TodasSelecionadas) PreencherFerramentas(f.Nome);
            else
            {
                int idx = Categoria.Items.IndexOf(f.Categoria);
                if (idx < 0) return false;
                // Changing the category already refills the list through the event; the call below
                // then selects the tool by name.
                if (Categoria.SelectedIndex != idx) Categoria.SelectedIndex = idx;
                PreencherFerramentas(f.Nome);
            }
            // Compares references, so a different tool with the same name counts as a failure.
            if (atual != f) return false;
            // Only supplied values overwrite the defaults. Null entries or indexes past the array
            // keep the default text, and option indexes outside the list are skipped.
            for (int i = 0; i < f.Campos.Length && i < MaxCampos; i++)
            {
                if (f.Campos[i].Opcoes == null)
                { if (sugestao.Valores != null && i < sugestao.Valores.Length && sugestao.Valores[i] != null) textos[i].Text = sugestao.Valores[i]; }
                else if (sugestao.Opcoes != null && i < sugestao.Opcoes.Length && sugestao.Opcoes[i] >= 0 && sugestao.Opcoes[i] < escolhas[i].Items.Count)
                    escolhas[i].SelectedIndex = sugestao.Opcoes[i];
            }
            return Executar(anunciar);
        }

        /// <summary>
        /// Text fields go back to their defaults rather than to blank. Hidden rows are emptied, and
        /// lists keep their current choice.
        /// </summary>
        private void LimparCampos()
        {
            for (int i = 0; i < MaxCampos; i++) textos[i].Text = atual != null && i < atual.Campos.Length ? atual.Campos[i].Padrao ?? "" : "";
            Resultados.Text = "";
            Voz.Anunciar("Campos limpos.");
            var primeiro = PrimeiroCampo();
            if (primeiro != null) primeiro.Focus();
        }

        /// <summary>
        /// Returns the first visible input in row order, or null when the tool has no fields.
        /// </summary>
        public Control PrimeiroCampo()
        {
            for (int i = 0; i < MaxCampos; i++)
            {
                if (textos[i].Visible) return textos[i];
                if (escolhas[i].Visible) return escolhas[i];
            }
            return null;
        }

        public void CopiarResultados()
        {
            if (Resultados.TextLength == 0) { Voz.Anunciar("Ainda não há resultados para copiar."); return; }
            // Clipboard access can fail while another process holds it, so the failure is spoken
            // instead of thrown.
            try { Clipboard.SetText(Resultados.Text); Voz.Anunciar("Resultados copiados."); }
            catch (Exception) { Voz.Anunciar("Não foi possível copiar para a área de transferência."); }
        }

        /// <summary>
        /// Checks every control of the panel, hidden field rows included.
        /// </summary>
        public bool ContemFoco
        {
            get
            {
                if (Categoria.ContainsFocus || Ferramenta.ContainsFocus || Descricao.ContainsFocus || Unidade.ContainsFocus || Resultados.ContainsFocus || Calcular.ContainsFocus || Limpar.ContainsFocus || Copiar.ContainsFocus) return true;
                for (int i = 0; i < MaxCampos; i++) if (textos[i].ContainsFocus || escolhas[i].ContainsFocus) return true;
                return false;
            }
        }

        /// <summary>Grupo da ferramenta exibida ou, sem ferramenta, o item escolhido na lista de categorias.</summary>
        public string CategoriaAtual { get { return atual != null ? atual.Categoria : Categoria.SelectedItem as string ?? ""; } }

        /// <summary>Estado da tela para memorizar: "*|Nome" (todas) ou "Categoria|Nome" (filtrada).</summary>
        public string Selecao
        {
            // With the first category entry selected and no tool shown, this gives "*|".
            get { return (TodasSelecionadas ? "*" : Categoria.SelectedItem as string ?? "") + "|" + (atual != null ? atual.Nome : ""); }
            set
            {
                // Empty text and unknown categories are ignored, and text without a '|' only
                // restores the category.
                if (string.IsNullOrEmpty(value)) return;
                var partes = value.Split('|');
                int c = partes[0] == "*" ? 0 : Categoria.Items.IndexOf(partes[0]);
                if (c < 0) return;
                // The category change refills the list through the event, and PreencherFerramentas
                // then selects the saved tool name.
                if (Categoria.SelectedIndex != c) Categoria.SelectedIndex = c;
                if (partes.Length > 1) PreencherFerramentas(partes[1]);
            }
        }

        public void AjustarFonte(System.Drawing.Font fonteBase)
        {
            // The previous fonts are kept so they can be disposed once their replacements are set.
            System.Drawing.Font titulo = Titulo.Font, resultados = Resultados.Font;
            Titulo.Font = new System.Drawing.Font(fonteBase.FontFamily, fonteBase.Size + 2, System.Drawing.FontStyle.Bold);
            Resultados.Font = new System.Drawing.Font(fonteBase.FontFamily, fonteBase.Size + 1);
            // Na primeira vez as duas ainda herdam a fonte da janela, que não é deste painel.
            if (titulo != fonteBase) titulo.Dispose();
            if (resultados != fonteBase) resultados.Dispose();
        }
    }
}
