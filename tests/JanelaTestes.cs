/*
 * Drives the calculator's main window through the same menus, keys, buttons and dialogs a user
 * would, then asserts on the text it shows, speaks or writes to disk. Each test builds a window
 * with Janela.Nova or Janela.Abrir inside a using block, so the window is disposed when the block
 * ends. Persistence tests use two blocks: the first changes settings or history, and the second
 * reopens with Janela.Abrir and reads them back. Falado captures what is written to Console.Out
 * during an action, and speech is checked through its "fala:" and "aviso:" prefixes. The tests
 * share the clipboard and files under Pastas, which is process-wide state.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using CalculadoraAcessivel.Interface;
using CalculadoraAcessivel.Matematica;
using Xunit;

namespace CalculadoraAcessivel.Testes
{
    /// <summary>Os trabalhos da janela, pelos menus, teclas e botões que o usuário usa.</summary>
    public class JanelaTestes
    {
        /// <summary>
        /// Swaps Console.Out for a StringWriter while the action runs and returns everything
        /// written to it. The finally restores the previous writer even when the action throws, so
        /// a failing assertion inside does not leave later output going into this discarded buffer.
        /// </summary>
        private static string Falado(Action acao)
        {
            TextWriter antes = Console.Out;
            StringWriter saida = new StringWriter();
            Console.SetOut(saida);
            try { acao(); }
            finally { Console.SetOut(antes); }
            return saida.ToString();
        }

        [Fact]
        public void MemoriaGuardaSomaSubtraiInsereLeELimpa()
        {
            using (JanelaPrincipal janela = Janela.Nova())
            {
                AreaExpressao area = janela.Modo<PainelBasica>().Area;
                // Nothing has been calculated yet, so Guardar has no value to store and the status
                // line asks for a calculation first.
                janela.Menu("Memória/Guardar").PerformClick();
                Assert.StartsWith("Faça uma conta primeiro", janela.Situacao());
                // The memory gets 7, then adds 5, then subtracts 2, so the label must read 10 (7 +
                // 5 − 2).
                area.Calcular("7");
                janela.Menu("Memória/Guardar").PerformClick();
                area.Calcular("5");
                janela.Menu("Memória/Somar").PerformClick();
                area.Calcular("2");
                janela.Menu("Memória/Subtrair").PerformClick();
                Assert.Equal("Memória: 10", janela.RotuloMemoria());
                // Inserir writes the name mem into the entry, not the number, and calculating that
                // entry gives back the stored 10.
                janela.Menu("Memória/Inserir").PerformClick();
                Assert.Equal("mem", area.Entrada.Text);
                area.Calcular();
                Assert.Equal("10", area.Resultado.Text);

                // After the programmer input base is switched to hexadecimal, inserting memory
                // writes 10 as A in the programmer panel, so the inserted text follows that
                // panel's base.
                janela.Menu("Opções/Base de entrada do programador/Hexadecimal").PerformClick();
                janela.Menu("Memória/Inserir").PerformClick();
                Assert.Equal("A", janela.Modo<PainelProgramador>().Area.Entrada.Text);
                // FF is 255 in hexadecimal. After it is stored, reading memory announces it in
                // decimal.
                janela.Modo<PainelProgramador>().Area.Calcular("FF");
                janela.Menu("Memória/Guardar").PerformClick();
                janela.Menu("Memória/Ler").PerformClick();
                Assert.Equal("Memória: 255.", janela.Situacao());
                janela.Menu("Memória/Limpar").PerformClick();
                Assert.Equal("Memória vazia", janela.RotuloMemoria());
            }
        }

        [Fact]
        public void CopiaOResultadoALinhaDoHistoricoEOsResultadosDasFerramentas()
        {
            using (JanelaPrincipal janela = Janela.Nova())
            {
                janela.Mostrar();
                PainelBasica basica = janela.Modo<PainelBasica>();
                // The sum stays an exact fraction: 3/4 + 1/2 = 6/8 + 4/8 = 10/8, which reduces to
                // 5/4.
                basica.Area.Calcular("3/4 + 1/2");
                janela.Menu("Arquivo/Copiar o resultado").PerformClick();
                Assert.Equal("5/4", Clipboard.GetText());
                basica.Area.Historico.SelectedIndex = 0;
                // Ctrl+C on a selected history line copies the whole line, expression and result.
                // The context menu item below copies only the result.
                basica.Area.Historico.Tecla(Keys.Control | Keys.C);
                Assert.Equal("3/4 + 1/2 = 5/4", Clipboard.GetText());
                basica.Area.Historico.ContextMenuStrip.Items.Cast<ToolStripItem>().Single(i => i.Text == "Copiar só o resultado").PerformClick();
                Assert.Equal("5/4", Clipboard.GetText());
                // With focus in the tools results box, the same menu command copies that box's
                // text, which begins with the history line.
                basica.Ferramentas.Resultados.Focus();
                janela.Menu("Arquivo/Copiar o resultado").PerformClick();
                Assert.StartsWith("3/4 + 1/2 = 5/4", Clipboard.GetText());
                // The clipboard is set to a dash first, so the next assertion proves the Copiar
                // button wrote the results text and that the text is not left over from earlier.
                Clipboard.SetText("-");
                basica.Ferramentas.Copiar.PerformClick();
                Assert.Equal(basica.Ferramentas.Resultados.Text, Clipboard.GetText());
            }
        }

        [Fact]
        public void HistoricoReutilizaPercorreApagaLimpaEVoltaAoAbrir()
        {
            using (JanelaPrincipal janela = Janela.Nova())
            {
                janela.Mostrar();
                AreaExpressao area = janela.Modo<PainelBasica>().Area;
                // Adds 55 lines, from 1 + 1 to 55 + 1, to the basic history. The newest is at
                // index 0, so index 2 holds 53 + 1.
                for (int i = 1; i <= 55; i++) area.Calcular(i + " + 1");
                // A programmer-mode calculation goes into that mode's own history. 0xF0 and 0x3C
                // is 11110000 & 00111100 = 00110000, which is 48.
                janela.Modo<PainelProgramador>().Area.Calcular("0xF0 and 0x3C");
                area.Historico.SelectedIndex = 2;
                // Enter on a history line copies its expression into the entry.
                area.Historico.Tecla(Keys.Return);
                // OnKeyPress is protected, so it is called through reflection to simulate typing a
                // minus. The assertion expects the entry to still read 53 + 1 afterwards.
                typeof(Control).GetMethod("OnKeyPress", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(area.Entrada, new object[] { new KeyPressEventArgs('-') });
                Assert.Equal("53 + 1", area.Entrada.Text);
                // Delete removes the selected line, taking the count from 55 to 54.
                area.Historico.Tecla(Keys.Delete);
                Assert.Equal(54, area.Historico.Items.Count);
                area.Entrada.Clear();
                // Up steps back from the newest expression. 53 + 1 was deleted, so two presses
                // give 55 + 1 and then 54 + 1, and Down returns to 55 + 1.
                area.Entrada.Tecla(Keys.Up);
                area.Entrada.Tecla(Keys.Up);
                Assert.Equal("54 + 1", area.Entrada.Text);
                area.Entrada.Tecla(Keys.Down);
                Assert.Equal("55 + 1", area.Entrada.Text);
                // The window is closed before its block ends. The reopened basic history holds 50
                // of the 54 lines, with 55 + 1 = 56 still first, and the programmer history is
                // kept separately.
                janela.Close();
            }
            using (JanelaPrincipal janela = Janela.Abrir())
            {
                AreaExpressao area = janela.Modo<PainelBasica>().Area;
                Assert.Equal(50, area.Historico.Items.Count);
                Assert.Equal("55 + 1 = 56", area.Historico.Items[0].ToString());
                Assert.Equal("0xF0 and 0x3C = 48", janela.Modo<PainelProgramador>().Area.Historico.Items[0].ToString());
                // Clearing the history empties the basic list of the reopened window.
                janela.Menu("Arquivo/Limpar o histórico").PerformClick();
                Assert.Empty(area.Historico.Items);
            }
        }

        [Fact]
        public void ModosRegioesERepeticao()
        {
            using (JanelaPrincipal janela = Janela.Nova())
            {
                janela.Mostrar();
                PainelCientifica cientifica = janela.Modo<PainelCientifica>();
                // Switching to the scientific mode moves focus to its expression entry. The
                // assertion runs after Janela.Esperar.
                janela.Menu("Modo/Científica").PerformClick();
                Janela.Esperar(100);
                Assert.True(cientifica.Area.Entrada.Focused);
                janela.Menu("Modo/Ir para as ferramentas").PerformClick();
                Assert.True(cientifica.Ferramentas.Categoria.Focused);
                cientifica.Ferramentas.Ferramenta.Focus();
                // When focus is inside the tools, Próxima região keeps it inside that region, so
                // the check only requires the tools to contain the focus.
                janela.Menu("Modo/Próxima região").PerformClick();
                Assert.True(cientifica.Ferramentas.ContemFoco);
                janela.Menu("Modo/Ir para a expressão").PerformClick();
                // From the expression entry, the next region is the result box, and the previous
                // region leads back to the entry.
                janela.Menu("Modo/Próxima região").PerformClick();
                Assert.True(cientifica.Area.Resultado.Focused);
                janela.Menu("Modo/Região anterior").PerformClick();
                Assert.True(cientifica.Area.Entrada.Focused);
                cientifica.Area.Calcular("2 + 3");
                // Repeating the last result announces the 2 + 3 answer as "Igual a 5".
                janela.Menu("Modo/Repetir o último resultado").PerformClick();
                Assert.Equal("Igual a 5", janela.Situacao());
                janela.Menu("Modo/Ler o modo").PerformClick();
                // Ler o modo reads the panel's Apresentacao followed by the memory value, which is
                // 0 because nothing was stored.
                Assert.Equal(cientifica.Apresentacao + " Memória: 0.", janela.Situacao());
                janela.Menu("Modo/Geometria").PerformClick();
                janela.Menu("Modo/Ir para a expressão").PerformClick();
                // In Geometria, going to the expression puts focus on the tools category list.
                Assert.True(janela.Modo<PainelGeometria>().Ferramentas.Categoria.Focused);
            }
        }

        [Fact]
        public void OpcoesValemNaHoraEContinuamDepoisDeReabrir()
        {
            using (JanelaPrincipal janela = Janela.Nova())
            {
                janela.Mostrar();
                AreaExpressao area = janela.Modo<PainelBasica>().Area;
                // Six significant digits turn pi into 3,14159, with a comma as the decimal
                // separator.
                janela.Menu("Opções/Algarismos significativos/6 algarismos").PerformClick();
                Assert.Equal("3,14159", area.Calcular("pi"));
                janela.Menu("Opções/Separador de milhar").PerformClick();
                Assert.Equal("1.000.000", area.Calcular("1000000"));
                // With details spoken, 5/4 is read as "5 sobre 4".
                janela.Menu("Opções/Falar os detalhes").PerformClick();
                area.Calcular("3/4 + 1/2");
                Assert.Equal("Igual a 5 sobre 4", Voz.UltimoResultado);
                // An entry that starts with + uses the previous result: 5/4 + 1000000 = (5 +
                // 4000000)/4 = 4000005/4, shown with separators. With details on, more lines
                // follow a carriage return, so only the first line is compared.
                Assert.Equal("4.000.005/4", area.Calcular("+ 1000000").Split('\r')[0]);
                // This click unchecks the option, as the check after reopening shows. After it, "+
                // 5" no longer builds on the previous result and gives 5.
                janela.Menu("Opções/Continuar a partir do resultado").PerformClick();
                Assert.Equal("5", area.Calcular("+ 5"));
                // The click turns off automatic tool choice, so calculating a sum does not select
                // the addition tool.
                janela.Menu("Opções/Escolher a ferramenta").PerformClick();
                area.Calcular("358 + 47");
                Assert.NotEqual("Adição (soma)", janela.Modo<PainelBasica>().Ferramentas.Ferramenta.Text);
                janela.Menu("Opções/Teclado virtual na tecla Tab").PerformClick();
                janela.Menu("Opções/Guardar o histórico").PerformClick();
                janela.Menu("Opções/Dicas genéricas").PerformClick();
                janela.Menu("Modo/Científica").PerformClick();
                janela.Menu("Opções/Alternar a unidade de ângulo").PerformClick();
                // Status item 2 shows the mode and, in scientific mode, the angle unit.
                Assert.Equal("Modo Científica · radianos", janela.Controls.OfType<StatusStrip>().Single().Items[2].Text);
                // Choosing a programmer base is the last mode-related action here. After
                // reopening, the programmer tab (index 2) and its status text are what come back.
                janela.Menu("Opções/Base de entrada do programador/Octal").PerformClick();
            }
            using (JanelaPrincipal janela = Janela.Abrir())
            {
                // Every option starts checked except the thousands separator and the Tab virtual
                // keyboard, so one click each leaves exactly those two checked. The flipped state
                // survives reopening.
                foreach (string item in new[] { "Separador de milhar", "Falar os detalhes", "Continuar a partir do resultado", "Escolher a ferramenta",
                    "Teclado virtual na tecla Tab", "Guardar o histórico", "Dicas genéricas" })
                    Assert.Equal(item == "Separador de milhar" || item == "Teclado virtual na tecla Tab", janela.Menu("Opções/" + item).Checked);
                Assert.True(janela.Menu("Opções/Algarismos significativos/6 algarismos").Checked);
                Assert.Equal("3,14159", janela.Modo<PainelBasica>().Area.Calcular("pi"));
                // Turning off "Dicas genéricas" is saved as UseDefaultHints being false.
                Assert.False(Voz.Ajuda.UseDefaultHints);
                Assert.Equal("Octal (8)", janela.Modo<PainelProgramador>().Base.Text);
                Assert.Equal("Radianos", janela.Modo<PainelCientifica>().Angulo.Text);
                Assert.Equal(2, janela.Controls.OfType<TabControl>().Single().SelectedIndex);
                Assert.Equal("Modo Programador", janela.Controls.OfType<StatusStrip>().Single().Items[2].Text);
            }
        }

        [Fact]
        public void FonteAumentaDiminuiEVoltaAoPadrao()
        {
            using (JanelaPrincipal janela = Janela.Nova())
            {
                TextBox resultado = janela.Modo<PainelBasica>().Area.Resultado;
                int altura = resultado.Height;
                janela.Menu("Opções/Aumentar a fonte").PerformClick();
                // One step up gives 13, and after Fonte padrão one step down gives 11. So the
                // default is 12 and each step is 1. Twenty more steps stop at the maximum of 28,
                // and the status line says so.
                Assert.Equal(13F, janela.Font.Size);
                // The result box grows and shrinks with the font, so layout follows the font size.
                Assert.True(resultado.Height > altura);
                for (int i = 0; i < 20; i++) janela.Menu("Opções/Aumentar a fonte").PerformClick();
                Assert.Equal(28F, janela.Font.Size);
                Assert.Equal("A fonte já está no tamanho máximo.", janela.Situacao());
                janela.Menu("Opções/Fonte padrão").PerformClick();
                janela.Menu("Opções/Diminuir a fonte").PerformClick();
                Assert.Equal(11F, janela.Font.Size);
                Assert.True(resultado.Height < altura);
            }
        }

        [Fact]
        public void ConfiguracoesOkEAplicarValemEFicamGuardadasCancelarNao()
        {
            using (JanelaPrincipal janela = Janela.Nova())
            {
                string voz = null;
                // The first lambda opens the settings dialog from the menu, and the second works
                // on the JanelaConfiguracoes that opens.
                Janela.Dialogo<JanelaConfiguracoes>(() => janela.Menu("Opções/Configurações").PerformClick(), dialogo =>
                {
                    Control[] c = dialogo.Todos().ToArray();
                    c.OfType<NumericUpDown>().Single(n => n.AccessibleName == "Algarismos significativos").Value = 6;
                    c.OfType<NumericUpDown>().Single(n => n.AccessibleName == "Velocidade, de -10 a 10").Value = 3;
                    c.OfType<NumericUpDown>().Single(n => n.AccessibleName == "Tamanho da fonte").Value = 14;
                    // Unchecking "Modo básico" is what leaves the basic panel's Fracao box
                    // unchecked after OK.
                    c.OfType<CheckBox>().Single(n => n.Text.StartsWith("Modo básico")).Checked = false;
                    // Angle index 1 and base index 3 come back after reopening as Radianos and
                    // Hexadecimal (16).
                    c.OfType<ComboBox>().Single(n => n.AccessibleName == "Unidade de ângulo").SelectedIndex = 1;
                    c.OfType<ComboBox>().Single(n => n.AccessibleName == "Base de entrada").SelectedIndex = 3;
                    // Testar a voz is clicked inside Falado, so the spoken test phrase is captured
                    // for the assertion after the dialog.
                    voz = Falado(() => c.OfType<Button>().Single(b => b.AccessibleName == "Testar a voz").PerformClick());
                    c.OfType<Button>().Single(b => b.Text == "OK").PerformClick();
                });
                Assert.StartsWith("fala: Esta é a voz da Calculadora Acessível.", voz);
                Assert.Equal("3,14159", janela.Modo<PainelBasica>().Area.Calcular("pi"));
                Assert.False(janela.Modo<PainelBasica>().Fracao.Checked);
                Assert.Equal(14F, janela.Font.Size);

                Janela.Dialogo<JanelaConfiguracoes>(() => janela.Menu("Opções/Configurações").PerformClick(), dialogo =>
                {
                    dialogo.Todos().OfType<NumericUpDown>().Single(n => n.AccessibleName == "Algarismos significativos").Value = 8;
                    // Cancel discards the change to 8 digits, so pi still shows 6 significant
                    // digits.
                    dialogo.Todos().OfType<Button>().Single(b => b.Text == "Cancelar").PerformClick();
                });
                Assert.Equal("3,14159", janela.Modo<PainelBasica>().Area.Calcular("pi"));

                Janela.Dialogo<JanelaConfiguracoes>(() => janela.Menu("Opções/Configurações").PerformClick(), dialogo =>
                {
                    dialogo.Todos().OfType<ComboBox>().Single(n => n.AccessibleName == "Tamanho da palavra").SelectedIndex = 0;
                    // Aplicar takes effect while the dialog stays open: the programmer word size
                    // is already 8 bits before the dialog closes.
                    dialogo.Todos().OfType<Button>().Single(b => b.AccessibleName == "Aplicar sem fechar").PerformClick();
                    Assert.Equal("8 bits (byte)", janela.Modo<PainelProgramador>().Bits.Text);
                });
            }
            // Every value accepted with OK or Aplicar, including a speech speed of 3, is still
            // there after reopening.
            using (JanelaPrincipal janela = Janela.Abrir())
            {
                Assert.Equal("3,14159", janela.Modo<PainelBasica>().Area.Calcular("pi"));
                Assert.Equal("Radianos", janela.Modo<PainelCientifica>().Angulo.Text);
                Assert.Equal("Hexadecimal (16)", janela.Modo<PainelProgramador>().Base.Text);
                Assert.Equal("8 bits (byte)", janela.Modo<PainelProgramador>().Bits.Text);
                Assert.Equal(14F, janela.Font.Size);
                Janela.Dialogo<JanelaConfiguracoes>(() => janela.Menu("Opções/Configurações").PerformClick(), dialogo =>
                    Assert.Equal(3, dialogo.Todos().OfType<NumericUpDown>().Single(n => n.AccessibleName == "Velocidade, de -10 a 10").Value));
            }
        }

        [Fact]
        public void F2LigaAFalaEF4AAjudaGuiadaQueFalaADica()
        {
            using (JanelaPrincipal janela = Janela.Nova())
            {
                janela.Mostrar();
                AreaExpressao area = janela.Modo<PainelBasica>().Area;
                // F2 switches native speech on, so both the notice and the result go out with the
                // "fala:" prefix. A second press switches it off, and the next result goes out as
                // "aviso:".
                string falado = Falado(() => { janela.Tecla(Keys.F2); area.Calcular("2 + 3"); });
                Assert.Contains("fala: Fala nativa ligada. F2 desliga.", falado);
                Assert.Contains("fala: Igual a 5", falado);
                falado = Falado(() => { janela.Tecla(Keys.F2); area.Calcular("2 + 4"); });
                Assert.Contains("fala: Fala nativa desligada.", falado);
                Assert.Contains("aviso: Igual a 6", falado);

                // The first F4 press switches guided help off, so it starts on. The second press
                // switches it back on.
                janela.Tecla(Keys.F4);
                Assert.StartsWith("Ajuda guiada desligada.", janela.Situacao());
                janela.Tecla(Keys.F4);
                Assert.StartsWith("Ajuda guiada ligada.", janela.Situacao());
                // With guided help on, focusing the history list puts that list's hint in the
                // status line after the wait.
                area.Historico.Focus();
                Janela.Esperar(1000);
                Assert.StartsWith("Contas anteriores, da mais recente para a mais antiga.", janela.Situacao());
            }
        }

        [Fact]
        public void PrimeiraAberturaArquivoEstragadoEErrosLog()
        {
            // With no settings file, opening greets the user and writes configuracoes.xml.
            Janela.ApagarConfiguracoes();
            string falado = Falado(() => { using (JanelaPrincipal janela = Janela.Abrir()) janela.Mostrar(); });
            Assert.Contains("aviso: Bem-vindo à Calculadora Acessível.", falado);
            Assert.True(File.Exists(Pastas.Arquivo("configuracoes.xml")));

            // Writes a truncated XML file. On opening, its raw text is copied to
            // configuracoes-nao-lidas.xml and the setting in it is not used: pi shows with 12
            // significant digits, as in 3,14159265359.
            File.WriteAllText(Pastas.Arquivo("configuracoes.xml"), "<Configuracoes><Algarismos>6");
            using (JanelaPrincipal janela = Janela.Abrir())
            {
                Assert.Equal("<Configuracoes><Algarismos>6", File.ReadAllText(Pastas.Arquivo("configuracoes-nao-lidas.xml")));
                Assert.Equal("3,14159265359", janela.Modo<PainelBasica>().Area.Calcular("pi"));
            }

            // Um erro dentro de um evento da janela aberta por Programa.Main, que a janela redesenha.
            bool falhou = false;
            // The timer runs while Programa.Main is invoked. Once a JanelaPrincipal is open, the
            // first tick adds a Paint handler that throws and invalidates the window to force a
            // repaint. A later tick closes the window so the call to Main can finish.
            System.Windows.Forms.Timer relogio = new System.Windows.Forms.Timer { Interval = 100 };
            relogio.Tick += delegate
            {
                JanelaPrincipal janela = Application.OpenForms.OfType<JanelaPrincipal>().FirstOrDefault();
                if (Janela.ResponderMensagens() || janela == null) return;
                if (falhou) { janela.Close(); return; }
                falhou = true;
                PaintEventHandler falha = null;
                // The handler removes itself before throwing, so the simulated error is raised
                // only once.
                falha = delegate { janela.Paint -= falha; throw new InvalidOperationException("Falha simulada no teste"); };
                janela.Paint += falha;
                janela.Invalidate();
            };
            relogio.Start();
            typeof(Programa).GetMethod("Main", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, null);
            relogio.Dispose();
            // The exception raised during painting must end up in erros.log.
            Assert.Contains("Falha simulada no teste", File.ReadAllText(Pastas.Arquivo("erros.log")));
        }

        [Fact]
        public void ComPortatilIniAsConfiguracoesFicamNaPastaDados()
        {
            // Copies the program and its two libraries into a folder that also holds an empty
            // portatil.ini.
            string pasta = Path.Combine(Janela.PastaConfiguracoes, "portatil");
            Directory.CreateDirectory(pasta);
            foreach (string arquivo in new[] { "CalculadoraAcessivel.exe", "FalaNativa.dll", "AjudaGuiada.dll" })
                File.Copy(Pastas.Documento(arquivo), Path.Combine(pasta, arquivo), true);
            File.WriteAllText(Path.Combine(pasta, "portatil.ini"), "");
            // Starts a new instance of the current process's executable, passing the copied
            // program's path as the argument. Standard output is redirected.
            ProcessStartInfo inicio = new ProcessStartInfo(Process.GetCurrentProcess().MainModule.FileName, "\"" + Path.Combine(pasta, "CalculadoraAcessivel.exe") + "\"")
            { UseShellExecute = false, RedirectStandardOutput = true };
            using (Process programa = Process.Start(inicio))
            {
                string arquivo = Path.Combine(pasta, "dados", "configuracoes.xml");
                // Polls up to 300 times, 100 ms apart, so about 30 seconds, for configuracoes.xml
                // in the dados folder next to portatil.ini. The process is then killed, whether or
                // not the file appeared.
                for (int i = 0; i < 300 && !File.Exists(arquivo); i++) System.Threading.Thread.Sleep(100);
                programa.Kill();
                Assert.True(File.Exists(arquivo));
            }
        }

        [Fact]
        public void TecladoVirtualInsereCalculaApagaELimpa()
        {
            using (JanelaPrincipal janela = Janela.Nova())
            {
                janela.Mostrar();
                PainelBasica basica = janela.Modo<PainelBasica>();
                // The virtual keys are found by their accessible names. Pressing 7, plus, 2 and
                // equals gives 9.
                foreach (string tecla in new[] { "7", "mais", "2", "Igual, calcular" })
                    basica.Todos().OfType<Button>().First(b => b.AccessibleName == tecla).PerformClick();
                Assert.Equal("9", basica.Area.Resultado.Text);
                // The entry still holds 7+2 after calculating, so removing the last character
                // leaves 7+.
                basica.Todos().OfType<Button>().First(b => b.AccessibleName == "Apagar o último caractere").PerformClick();
                Assert.Equal("7+", basica.Area.Entrada.Text);
                basica.Todos().OfType<Button>().First(b => b.AccessibleName == "Apagar tudo").PerformClick();
                Assert.Equal("", basica.Area.Entrada.Text);
                foreach (Button tecla in new[] { "1", "2" }.Select(n => basica.Todos().OfType<Button>().First(b => b.AccessibleName == n)))
                {
                    tecla.Focus();  // o clique leva o foco à tecla, que o devolve à expressão
                    tecla.PerformClick();
                }
                Assert.Equal("12", basica.Area.Entrada.Text);
            }
        }

        [Fact]
        public void SobreMostraAVersaoAPastaEOsBotoes()
        {
            using (JanelaPrincipal janela = Janela.Nova())
                Janela.Dialogo<JanelaSobre>(() => janela.Menu("Ajuda/Sobre").PerformClick(), sobre =>
                {
                    string texto = sobre.Todos().OfType<TextBox>().Single().Text;
                    // The about text starts with the program name and version and shows the folder
                    // where settings are saved.
                    Assert.StartsWith("Calculadora Acessível 1.2", texto);
                    Assert.Contains("Configurações gravadas em: " + Pastas.Dados, texto);
                    Button[] botoes = sobre.Todos().OfType<Button>().ToArray();
                    Assert.Contains(botoes, b => b.Text.StartsWith("Visitar o &site"));
                    Assert.Contains(botoes, b => b.Text.StartsWith("Visitar o &blog"));
                    // Termos de uso opens a JanelaTexto on top of the about dialog, and the test
                    // checks the heading of its text.
                    Janela.Dialogo<JanelaTexto>(() => botoes.Single(b => b.Text == "&Termos de uso").PerformClick(),
                        termos => Assert.StartsWith("CALCULADORA ACESSÍVEL - TERMOS DE USO", termos.Todos().OfType<TextBox>().Single().Text));
                });
        }
    }
}
