// Janelas de ajuda: o manual dividido em tópicos, uma janela genérica para arquivos .txt
// da pasta do programa e a janela "Sobre".
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;

namespace CalculadoraAcessivel.Interface
{
    /// <summary>
    /// Holds one manual topic. Numero is the number parsed from its title line, or 0 for the
    /// opening text. ToString returns Titulo so the list box shows titles directly.
    /// </summary>
    sealed class TopicoAjuda { public int Numero; public string Titulo=""; public string Conteudo=""; public override string ToString() { return Titulo; } }

    /// <summary>
    /// Reads the plain-text manual into topics for the help window, and opens the HTML manual,
    /// files or web addresses through the shell.
    /// </summary>
    static class Manual
    {
        /// <summary>
        /// Matches a title such as "7. Modo básico": group 1 is the topic number and group 2 the
        /// rest, with at least one whitespace after the dot.
        /// </summary>
        static readonly Regex Titulo = new Regex(@"^(\d+)\.\s+(.+)$");

        /// <summary>
        /// Splits manual.txt into topics in file order. When the file is missing, it returns a
        /// single topic 0 saying where the file was expected, so the window still has something to
        /// show.
        /// </summary>
        public static List<TopicoAjuda> Carregar()
        {
            var topicos = new List<TopicoAjuda>();
            string arq = Pastas.Documento("manual.txt");
            if (!File.Exists(arq))
            {
                topicos.Add(new TopicoAjuda { Numero = 0, Titulo = "Manual não encontrado", Conteudo = "O arquivo manual.txt não foi encontrado na pasta do programa (" + Pastas.Programa + "). Reinstale a Calculadora Acessível." });
                return topicos;
            }
            string[] linhas = File.ReadAllLines(arq, Encoding.UTF8);
            // Um título de tópico fica entre duas linhas de '=' e começa pelo número do tópico.
            var atual = new TopicoAjuda { Numero = 0, Titulo = "Início do manual e sumário" };
            // Collects the lines of the current topic; every line that isn't part of a title block
            // is appended followed by CRLF.
            var buffer = new StringBuilder();
            for (int i = 0; i < linhas.Length; i++)
            {
                string l = linhas[i];
                bool sep = Separador(l);
                // A title block is three lines: separator, title, separator. The check i + 2 <
                // Length keeps the look-ahead inside the array, so a separator in the last two
                // lines stays ordinary text.
                if (sep && i + 2 < linhas.Length && Separador(linhas[i + 2]))
                {
                    Match m = Titulo.Match(linhas[i + 1].Trim());
                    // If the middle line doesn't start with a number, a dot and whitespace, the
                    // separator is not a title marker and falls through to be appended as text.
                    if (m.Success)
                    {
                        // Closes the previous topic before starting the new one. The first topic
                        // (number 0) is always added, even when nothing precedes the first title;
                        // in that case its content is empty.
                        atual.Conteudo = buffer.ToString().Trim(); topicos.Add(atual); buffer.Clear();
                        // Example: the lines "==========", "7. Modo básico", "==========" start a
                        // topic with Numero 7 and Titulo "7. Modo básico". The separators never
                        // become part of any content.
                        atual = new TopicoAjuda { Numero = int.Parse(m.Groups[1].Value, CultureInfo.InvariantCulture), Titulo = linhas[i + 1].Trim() };
                        // Together with the loop's i++, this skips the title line and the closing
                        // separator.
                        i += 2;
                        continue;
                    }
                }
                buffer.Append(l).Append("\r\n");
            }
            // Adds the last topic, which has no following title to close it.
            atual.Conteudo = buffer.ToString().Trim(); topicos.Add(atual);
            return topicos;
        }

        /// <summary>
        /// A separator is a line of at least ten characters after trimming, all of them '='.
        /// Shorter runs of '=' and null lines count as text.
        /// </summary>
        static bool Separador(string l)
        {
            string t = (l ?? "").Trim();
            if (t.Length < 10) return false;
            foreach (char c in t) if (c != '=') return false;
            return true;
        }

        /// <summary>
        /// Maps the topic number to Topicos.Arquivos, whose index n holds the page of topic n.
        /// Negative or too large numbers fall back to index 0, the manual's index page.
        /// </summary>
        public static void AbrirNoNavegador(int topico)
        {
            string arquivo = topico >= 0 && topico < Topicos.Arquivos.Length ? Topicos.Arquivos[topico] : Topicos.Arquivos[0];
            Abrir(Path.Combine(Pastas.Programa, "manual", arquivo), "o manual em HTML");
        }

        /// <summary>
        /// Opens a file or address with its associated program and speaks the outcome. Anything
        /// beginning with "http" (any case) skips the file check, while local paths must exist.
        /// Failures, including exceptions from Process.Start, are only spoken and never thrown.
        /// </summary>
        public static void Abrir(string alvo, string descricao)
        {
            try
            {
                if (!alvo.StartsWith("http", StringComparison.OrdinalIgnoreCase) && !File.Exists(alvo))
                {
                    Voz.Anunciar("Não encontrei " + descricao + " em " + alvo + ".");
                    return;
                }
                // UseShellExecute lets the system choose the program for the file type or URL
                // instead of running the target as an executable.
                Process.Start(new ProcessStartInfo(alvo) { UseShellExecute = true });
                Voz.Anunciar("Abrindo " + descricao + ".");
            }
            catch (Exception ex) { Voz.Anunciar("Não foi possível abrir " + descricao + ": " + ex.Message); }
        }
    }

    // Janela do manual: lista de tópicos + texto do tópico em caixa somente leitura.
    sealed class JanelaAjuda : Form
    {
        /// <summary>
        /// Topics in file order; the list box items are these same objects.
        /// </summary>
        readonly List<TopicoAjuda> topicos;
        readonly ListBox lista = new ListBox { AccessibleName = "Tópicos da ajuda", Dock = DockStyle.Fill, IntegralHeight = false };
        readonly TextBox texto = new TextBox { ReadOnly = true, Multiline = true, ScrollBars = ScrollBars.Vertical, Dock = DockStyle.Fill, BackColor = SystemColors.Window, AccessibleName = "Texto da ajuda" };

        public JanelaAjuda(int topico, Font fonte)
        {
            Text = "Ajuda da Calculadora Acessível";
            AutoScaleMode = AutoScaleMode.Dpi;
            Font = fonte;
            Size = new System.Drawing.Size(1000, 700);
            MinimumSize = new System.Drawing.Size(600, 400);
            StartPosition = FormStartPosition.CenterParent;
            ShowInTaskbar = false;
            // KeyPreview lets the form's KeyDown handler see F1 before the focused control does.
            KeyPreview = true;
            topicos = Manual.Carregar();

            var painel = new TableLayoutPanel { Dock = DockStyle.Fill, ColumnCount = 2, RowCount = 3, Padding = new Padding(8) };
            painel.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 30));
            painel.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 70));
            painel.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            painel.RowStyles.Add(new RowStyle(SizeType.Percent, 100));
            painel.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            Label rotTexto = Ui.Rotulo("&Texto do tópico (setas leem linha a linha):");
            Label rotLista = Ui.Rotulo("Tópi&cos:");
            painel.Controls.Add(rotTexto, 1, 0);
            painel.Controls.Add(texto, 1, 1);
            painel.Controls.Add(rotLista, 0, 0);
            painel.Controls.Add(lista, 0, 1);
            // The tab order puts the text first and the list second, with the footer (TabIndex 4)
            // after them.
            rotTexto.TabIndex = 0; texto.TabIndex = 1; rotLista.TabIndex = 2; lista.TabIndex = 3;

            var rodape = new FlowLayoutPanel { AutoSize = true, Dock = DockStyle.Fill, TabIndex = 4 };
            Button abrirNav = Ui.Botao("Abrir este tópico no &navegador", "Abrir este tópico no navegador");
            Button abrirTxt = Ui.Botao("Abrir o manual em te&xto", "Abrir o manual em texto");
            Button fechar = Ui.Botao("Fechar (Esc)", "Fechar"); fechar.DialogResult = DialogResult.Cancel;
            rodape.Controls.Add(abrirNav); rodape.Controls.Add(abrirTxt); rodape.Controls.Add(fechar);
            // The footer sits in the third row and spans both columns.
            painel.Controls.Add(rodape, 0, 2); painel.SetColumnSpan(rodape, 2);
            Controls.Add(painel);
            // CancelButton makes Esc close the window through the Fechar button.
            CancelButton = fechar;

            foreach (TopicoAjuda t in topicos) lista.Items.Add(t);
            // The text is refreshed whenever the selection changes, including the programmatic
            // selection made below.
            lista.SelectedIndexChanged += delegate { Mostrar(); };
            // Enter in the list moves focus to the text; SuppressKeyPress stops the key from being
            // processed further.
            lista.KeyDown += (s, e) => { if (e.KeyCode == Keys.Return) { e.SuppressKeyPress = true; texto.Focus(); } };
            abrirNav.Click += delegate
            {
                TopicoAjuda t = lista.SelectedItem as TopicoAjuda;
                // With no selection, topic 0 is passed, which opens the index page.
                Manual.AbrirNoNavegador(t == null ? 0 : t.Numero);
            };
            abrirTxt.Click += delegate { Manual.Abrir(Pastas.Documento("manual.txt"), "o manual em texto"); };

            // Picks the list index of the requested topic number. If no topic matches, the first
            // one is used; with duplicate numbers, the last match wins.
            int inicio = 0;
            for (int i = 0; i < topicos.Count; i++) if (topicos[i].Numero == topico) inicio = i;
            // Setting SelectedIndex raises SelectedIndexChanged, so Mostrar fills the text before
            // the window appears.
            if (lista.Items.Count > 0) lista.SelectedIndex = inicio;
            // Focus goes to the text with the caret at the start, so reading begins at the title.
            Shown += delegate { texto.Focus(); texto.SelectionStart = 0; texto.SelectionLength = 0; };
            KeyDown += (s, e) => { if (e.KeyCode == Keys.F1 && e.Modifiers == Keys.None) { e.Handled = true; Voz.Anunciar("Você está na ajuda. Tab alterna entre o texto e a lista de tópicos; Esc fecha."); } };
        }

        /// <summary>
        /// Shows the selected topic as its title, a blank line, then its content. It does nothing
        /// when no item is selected.
        /// </summary>
        void Mostrar()
        {
            TopicoAjuda t = lista.SelectedItem as TopicoAjuda;
            if (t == null) return;
            // Converting to LF and then back to CRLF turns lone LF into CRLF without doubling
            // existing CRLF pairs, because a multiline TextBox breaks lines on CRLF.
            texto.Text = t.Titulo + "\r\n\r\n" + t.Conteudo.Replace("\r\n", "\n").Replace("\n", "\r\n");
            // The accessible name changes with the topic so screen readers announce which topic is
            // shown.
            texto.AccessibleName = "Ajuda: " + t.Titulo;
            texto.SelectionStart = 0;
        }
    }

    // Janela genérica de texto corrido (por exemplo, os termos de uso).
    sealed class JanelaTexto : Form
    {
        /// <summary>
        /// Read-only text window with the same line-ending normalization as the help text. Esc
        /// closes it, and when shown the text gets focus with the caret at the start.
        /// </summary>
        public JanelaTexto(string titulo, string conteudo, Font fonte)
        {
            Text = titulo;
            AutoScaleMode = AutoScaleMode.Dpi;
            Font = fonte;
            Size = new System.Drawing.Size(860, 640);
            MinimumSize = new System.Drawing.Size(480, 320);
            StartPosition = FormStartPosition.CenterParent;
            ShowInTaskbar = false;
            var caixa = new TextBox
            {
                ReadOnly = true, Multiline = true, ScrollBars = ScrollBars.Vertical, Dock = DockStyle.Fill,
                BackColor = SystemColors.Window, Text = conteudo.Replace("\r\n", "\n").Replace("\n", "\r\n"),
                AccessibleName = titulo, TabIndex = 0
            };
            var fechar = Ui.Botao("Fechar (Esc)", "Fechar"); fechar.DialogResult = DialogResult.Cancel;
            var rodape = new FlowLayoutPanel { Dock = DockStyle.Bottom, AutoSize = true, Padding = new Padding(6), TabIndex = 1 };
            rodape.Controls.Add(fechar);
            // The fill box is added before the bottom footer, so docking lays out the footer first
            // and the box takes the remaining space.
            Controls.Add(caixa); Controls.Add(rodape); CancelButton = fechar;
            Shown += delegate { caixa.Focus(); caixa.SelectionStart = 0; caixa.SelectionLength = 0; };
        }

        /// <summary>
        /// Shows a text file from the program folder as a modal dialog owned by dono. A missing
        /// file shows a message in place of the content instead of failing, and the window is
        /// disposed once the dialog closes.
        /// </summary>
        public static void MostrarArquivo(IWin32Window dono, string titulo, string arquivo, Font fonte)
        {
            string caminho = Pastas.Documento(arquivo);
            string conteudo = File.Exists(caminho) ? File.ReadAllText(caminho, Encoding.UTF8) : "O arquivo " + arquivo + " não foi encontrado na pasta do programa.";
            using (var janela = new JanelaTexto(titulo, conteudo, fonte)) janela.ShowDialog(dono);
        }
    }

    // Janela "Sobre": versão, autor, modo de uso, pasta das configurações e botões
    // para o site, o blog e os termos de uso.
    sealed class JanelaSobre : Form
    {
        public const string EnderecoSite = "https://www.site-do-autor.example";
        public const string EnderecoBlog = "https://www.blog.site-do-autor.example";

        public JanelaSobre(Font fonte)
        {
            Text = "Sobre a Calculadora Acessível";
            AutoScaleMode = AutoScaleMode.Dpi;
            Font = fonte;
            Size = new System.Drawing.Size(760, 560);
            MinimumSize = new System.Drawing.Size(480, 360);
            StartPosition = FormStartPosition.CenterParent;
            ShowInTaskbar = false;
            MaximizeBox = false;
            MinimizeBox = false;

            // ProductVersion can carry build metadata after '+'. Only the part before it is shown,
            // so "2.1.0+abc" becomes "2.1.0".
            string versao = Application.ProductVersion;
            int mais = versao.IndexOf('+');
            if (mais >= 0) versao = versao.Substring(0, mais);
            string conteudo =
                "Calculadora Acessível " + versao + "\r\nPor Carlos Modelo.\r\nCopyright © 2026 Carlos Modelo. Todos os direitos reservados.\r\n\r\n" +
                "Calculadora completa e 100% acessível, com modos básico, científico, programador (com sub-redes IPv4 e IPv6) e geometria. Os resultados são devolvidos em texto para o leitor de telas (NVDA, JAWS, Narrador) ou falados pela fala nativa.\r\n\r\n" +
                "Fala nativa (F2): biblioteca Fala Nativa para Windows Forms 1.0.1.\r\nAjuda guiada (F4): biblioteca Ajuda Guiada para Windows Forms 1.1.0.\r\n\r\n" +
                "Modo de uso: " + (Pastas.Portatil ? "versão portátil" : "versão instalada") + ".\r\nConfigurações gravadas em: " + Pastas.Dados + "\r\n\r\n" +
                "Site: www.site-do-autor.example\r\nBlog: blog.site-do-autor.example";
            var caixa = new TextBox { ReadOnly = true, Multiline = true, ScrollBars = ScrollBars.Vertical, Dock = DockStyle.Fill,
                BackColor = SystemColors.Window, Text = conteudo, AccessibleName = "Sobre a Calculadora Acessível", TabIndex = 0 };

            Button visitarSite = Ui.Botao("Visitar o &site: www.site-do-autor.example", "Visitar o site www.site-do-autor.example");
            Button visitarBlog = Ui.Botao("Visitar o &blog: blog.site-do-autor.example", "Visitar o blog blog.site-do-autor.example");
            Button termos = Ui.Botao("&Termos de uso", "Termos de uso");
            Button fechar = Ui.Botao("Fechar (Esc)", "Fechar"); fechar.DialogResult = DialogResult.Cancel;
            visitarSite.Click += delegate { Manual.Abrir(EnderecoSite, "o site do autor no navegador"); };
            visitarBlog.Click += delegate { Manual.Abrir(EnderecoBlog, "o blog do autor no navegador"); };
            // Opens the terms modally over this window, using this window's current font.
            termos.Click += delegate { JanelaTexto.MostrarArquivo(this, "Termos de uso", "termos-de-uso.txt", Font); };

            var rodape = new FlowLayoutPanel { Dock = DockStyle.Bottom, AutoSize = true, Padding = new Padding(6), TabIndex = 1 };
            rodape.Controls.Add(visitarSite); rodape.Controls.Add(visitarBlog); rodape.Controls.Add(termos); rodape.Controls.Add(fechar);
            // Same docking order as in JanelaTexto: the footer is placed at the bottom first and
            // the box fills the rest.
            Controls.Add(caixa); Controls.Add(rodape); CancelButton = fechar;
            Shown += delegate { caixa.Focus(); caixa.SelectionStart = 0; caixa.SelectionLength = 0; };

            // Spoken hints are registered only when Voz.Ajuda is set.
            if (Voz.Ajuda != null)
            {
                Voz.Dica(visitarSite, "Abre o site de Carlos Modelo no navegador padrão.");
                Voz.Dica(visitarBlog, "Abre o blog de Carlos Modelo no navegador padrão.");
                Voz.Dica(termos, "Mostra os termos de uso da Calculadora Acessível.");
                Voz.Dica(caixa, "Informações sobre a versão, o autor e a pasta das configurações. Use as setas para ler.");
            }
        }
    }
}
