/*
 * Builds the calculator's main window. It has one tab per calculation mode, a menu bar and a
 * status bar. The Básica and Científica panels share a real-number context, and the Programador
 * panel uses an integer context. The constructor connects the speech and guided-help controllers
 * to the static Voz hub before it builds the panels. It then restores saved history, tool
 * selections and settings from cfg. Every option handler changes cfg and then calls Salvar, which
 * persists the settings through armazenamento and reports a failure in the status bar instead of
 * throwing. On Shown the startup flag clears so later mode changes are announced; on closing,
 * window and panel state are copied back into cfg, saved, and the controllers are disposed.
 */
using CalculadoraAcessivel.Matematica;
using FalaNativa;
using AjudaGuiada;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace CalculadoraAcessivel.Interface
{
    /// <summary>
    /// Owns the mode panels, the menus and the persisted settings, and relays speech and status
    /// messages through Voz.
    /// </summary>
    internal sealed class JanelaPrincipal : Form
    {
        /// <summary>
        /// Persistence object; cfg is read from its Atual property, and Salvar asks it to write the
        /// settings.
        /// </summary>
        private readonly Armazenamento armazenamento;
        private readonly Configuracoes cfg;
        /// <summary>
        /// Real-number context shared by the Básica and Científica panels; it also holds the
        /// calculator memory used in every mode.
        /// </summary>
        private readonly ContextoReal real;
        /// <summary>
        /// Integer context for the Programador panel; Sincronizar reads its bits, sign and base
        /// into cfg.
        /// </summary>
        private readonly ContextoInteiro inteiro;
        /// <summary>
        /// Zero-size, non-tabbable control handed to Voz as its notifier, so it never takes focus
        /// or space.
        /// </summary>
        private readonly HelpNotificationControl notificador;
        private readonly MenuStrip menu;
        private readonly TabControl guias;
        private readonly StatusStrip barra;
        private readonly ToolStripStatusLabel situacao, rotuloMemoria, rotuloModo;
        private readonly PainelBasica basica;
        private readonly PainelCientifica cientifica;
        private readonly PainelProgramador programador;
        private readonly PainelGeometria geometria;
        /// <summary>
        /// Order matters: an index here matches the tab index, itensModo, cfg.Modo and
        /// cfg.Ferramentas, and index 2 is the Programador panel that EscolherBase switches to.
        /// </summary>
        private readonly PainelModo[] modos;
        private readonly ToolStripMenuItem[] itensModo;
        /// <summary>
        /// Assigned in MontarMenu; AtualizarMenus tests itemFala for null to know whether the menu
        /// exists yet.
        /// </summary>
        private ToolStripMenuItem itemFala, itemAjuda, itemTeclado, itemDetalhes, itemContinuar, itemHistorico, itemDicas, itemMilhar, itemAutomatica;
        private readonly List<ToolStripMenuItem> itensAlgarismos = new List<ToolStripMenuItem>();
        /// <summary>
        /// Disposed and set to null in AoFechar, which is why several methods check it for null.
        /// </summary>
        private WinFormsSpeechController fala;
        private GuidedHelpController ajuda;
        /// <summary>
        /// True until AoMostrar runs, so ModoAlterado neither speaks nor moves focus while the
        /// window is being built.
        /// </summary>
        private bool iniciando = true;
        /// <summary>
        /// Set only for the duration of TrocarModo's SelectedIndex change, so ModoAlterado can tell
        /// a menu switch from keyboard navigation on the tabs.
        /// </summary>
        private bool trocaPeloMenu;

        public JanelaPrincipal(Armazenamento armazenamento)
        {
            this.armazenamento = armazenamento;
            // All option handlers below change this object and then call Salvar.
            cfg = armazenamento.Atual;
            Text = "Calculadora Acessível";
            AutoScaleMode = AutoScaleMode.Dpi;
            Size = new Size(cfg.Largura, cfg.Altura);
            MinimumSize = new Size(640, 480);
            StartPosition = FormStartPosition.CenterScreen;
            if (cfg.Maximizada) WindowState = FormWindowState.Maximized;

            // A fala e a ajuda vêm antes dos painéis, que registram as dicas ao serem montados.
            notificador = new HelpNotificationControl { Size = Size.Empty, TabStop = false, AccessibleName = "Avisos" };
            // The controllers are given cfg.Fala and cfg.Ajuda, and their option-change events
            // only trigger Salvar.
            fala = new WinFormsSpeechController(this, cfg.Fala);
            ajuda = new GuidedHelpController(this, cfg.Ajuda, Voz.Anunciar);
            // Gives guided help the first chance to claim a key before the speech controller
            // handles it.
            fala.ReservedKey = TeclaReservada;
            fala.OptionsChanged += AoMudarOpcoesFala;
            fala.StatusMessage += AoSituacaoFala;
            ajuda.OptionsChanged += AoMudarOpcoesAjuda;
            ajuda.Announcement += AoAvisoAjuda;
            ajuda.StatusMessage += AoSituacaoAjuda;
            // Static hub that code outside this class uses to speak, show hints and write status
            // text; AoFechar clears Fala and Ajuda again.
            Voz.Fala = fala;
            Voz.Ajuda = ajuda;
            Voz.Notificador = notificador;
            Voz.Situacao = MostrarSituacao;

            real = new ContextoReal();
            inteiro = new ContextoInteiro();
            basica = new PainelBasica(real);
            cientifica = new PainelCientifica(real);
            programador = new PainelProgramador(inteiro);
            geometria = new PainelGeometria();
            modos = new PainelModo[] { basica, cientifica, programador, geometria };
            guias = new TabControl { Dock = DockStyle.Fill, AccessibleName = "Modos da calculadora" };
            foreach (PainelModo m in modos)
            {
                TabPage pagina = new TabPage(m.Titulo) { AccessibleName = m.Titulo, UseVisualStyleBackColor = true };
                pagina.Controls.Add(m);
                guias.TabPages.Add(pagina);
                // Area is null for a panel without an expression field. The delegates read cfg on
                // every call, so menu toggles take effect without rewiring the panels.
                if (m.Area != null) { m.Area.FalarDetalhes = DetalhesFalados; m.Area.ContinuarDoResultado = ContinuarAtivo; }
                m.FerramentaAutomatica = FerramentaAutomaticaAtiva;
                m.AvisarPassoAPasso = AvisarPassoAPasso;
            }
            // The restored tab is selected before the handler is attached, so startup does not run
            // ModoAlterado.
            guias.SelectedIndex = cfg.Modo;
            guias.SelectedIndexChanged += AoTrocarGuia;

            // Must exist before MontarMenu fills it, one entry per mode.
            itensModo = new ToolStripMenuItem[4];
            menu = new MenuStrip { AccessibleName = "Menu principal" };
            MontarMenu();
            MainMenuStrip = menu;
            situacao = new ToolStripStatusLabel { Spring = true, TextAlign = ContentAlignment.MiddleLeft };
            rotuloMemoria = new ToolStripStatusLabel();
            rotuloModo = new ToolStripStatusLabel();
            barra = new StatusStrip { AccessibleName = "Barra de status" };
            barra.Items.AddRange(new ToolStripItem[] { situacao, rotuloMemoria, rotuloModo });
            // Keeps the status bar's mode label in sync when the Científica angle unit changes.
            cientifica.Angulo.SelectedIndexChanged += delegate { AtualizarNomeGuias(); };
            // guias is added first so its Fill dock takes only the space left after the menu and
            // status strip dock to the edges.
            Controls.Add(guias);
            Controls.Add(notificador);
            Controls.Add(menu);
            Controls.Add(barra);

            // O que AoFechar e Sincronizar guardaram volta.
            basica.Area.ImportarHistorico(cfg.HistoricoBasica);
            cientifica.Area.ImportarHistorico(cfg.HistoricoCientifica);
            programador.Area.ImportarHistorico(cfg.HistoricoProgramador);
            // cfg.Ferramentas is indexed in the same order as modos, as written by AoFechar.
            for (int i = 0; i < modos.Length; i++)
                if (modos[i].Ferramentas != null) modos[i].Ferramentas.Selecao = cfg.Ferramentas[i];
            AtualizarMemoria();
            // Pushes the restored settings into the panels and the formatter, and saves them once.
            AplicarConfiguracoes();

            Shown += AoMostrar;
            FormClosing += AoFechar;
        }

        /// <summary>
        /// Adds a child item; a real shortcut is bound only when atalho is not Keys.None.
        /// </summary>
        private ToolStripMenuItem Item(ToolStripMenuItem pai, string texto, Keys atalho, EventHandler acao)
        {
            ToolStripMenuItem item = new ToolStripMenuItem(texto, null, acao);
            if (atalho != Keys.None) item.ShortcutKeys = atalho;
            pai.DropDownItems.Add(item);
            return item;
        }

        /// <summary>
        /// Only shows the key text next to the item without binding it, for keys that are handled
        /// elsewhere, such as F2, F4 and Alt+F4.
        /// </summary>
        private ToolStripMenuItem Item(ToolStripMenuItem pai, string texto, string atalhoMostrado, EventHandler acao)
        {
            ToolStripMenuItem item = new ToolStripMenuItem(texto, null, acao) { ShortcutKeyDisplayString = atalhoMostrado };
            pai.DropDownItems.Add(item);
            return item;
        }

        private void MontarMenu()
        {
            ToolStripMenuItem arquivo = new ToolStripMenuItem("&Arquivo");
            Item(arquivo, "&Copiar o resultado", Keys.Control | Keys.Shift | Keys.C, delegate { CopiarResultado(); });
            // A mode whose Area is null has no history, so the user hears a message instead.
            Item(arquivo, "&Limpar o histórico deste modo", Keys.Control | Keys.Shift | Keys.Delete, delegate
            {
                if (ModoAtual.Area != null) ModoAtual.Area.LimparHistorico();
                else Voz.Anunciar("Este modo não tem histórico.");
            });
            arquivo.DropDownItems.Add(new ToolStripSeparator());
            Item(arquivo, "&Sair", "Alt+F4", delegate { Close(); });

            ToolStripMenuItem modo = new ToolStripMenuItem("&Modo");
            string[] nomes = { "&Básica", "&Científica", "&Programador", "&Geometria" };
            Keys[] atalhos = { Keys.Control | Keys.D1, Keys.Control | Keys.D2, Keys.Control | Keys.D3, Keys.Control | Keys.D4 };
            // The loop index is copied to indice because every lambda would otherwise capture the
            // same for-loop variable and switch to mode 4.
            for (int i = 0; i < 4; i++)
            {
                int indice = i;
                itensModo[i] = Item(modo, nomes[i], atalhos[i], delegate { TrocarModo(indice); });
            }
            modo.DropDownItems.Add(new ToolStripSeparator());
            Item(modo, "Ir para a &expressão", Keys.Control | Keys.E, delegate { IrParaExpressao(); });
            Item(modo, "Ir para as &ferramentas", Keys.Control | Keys.T, delegate { IrParaFerramentas(); });
            Item(modo, "Próxima &região", Keys.F6, delegate { MudarRegiao(1); });
            Item(modo, "Região &anterior", Keys.Shift | Keys.F6, delegate { MudarRegiao(-1); });
            Item(modo, "Repetir o último resultado", Keys.F3, delegate { Voz.Repetir(); });
            Item(modo, "Ler o modo e as opções atuais", Keys.Shift | Keys.F3, delegate { Voz.Anunciar(ModoAtual.Apresentacao + " " + TextoMemoria() + "."); });

            ToolStripMenuItem memoria = new ToolStripMenuItem("Memór&ia");
            // Action codes for Memoria: 0 stores, 1 adds, 2 subtracts, 3 inserts into the
            // expression, 4 clears.
            Item(memoria, "&Guardar o resultado na memória (MS)", Keys.Control | Keys.M, delegate { Memoria(0); });
            Item(memoria, "&Somar o resultado à memória (M+)", Keys.Control | Keys.K, delegate { Memoria(1); });
            Item(memoria, "S&ubtrair o resultado da memória (M−)", Keys.Control | Keys.Shift | Keys.K, delegate { Memoria(2); });
            Item(memoria, "&Inserir a memória na expressão (MR)", Keys.Control | Keys.R, delegate { Memoria(3); });
            Item(memoria, "&Ler o valor da memória", Keys.Control | Keys.Shift | Keys.R, delegate { Voz.Anunciar(TextoMemoria() + "."); });
            Item(memoria, "&Limpar a memória (MC)", Keys.Control | Keys.Shift | Keys.M, delegate { Memoria(4); });

            ToolStripMenuItem opcoes = new ToolStripMenuItem("&Opções");
            // The default display text for Oemcomma is not readable, so the shortcut text is
            // replaced.
            Item(opcoes, "&Configurações...", Keys.Control | Keys.Oemcomma, delegate { AbrirConfiguracoes(); }).ShortcutKeyDisplayString = "Ctrl+Vírgula";
            opcoes.DropDownItems.Add(new ToolStripSeparator());
            itemFala = Item(opcoes, "&Fala nativa", "F2", delegate { AlternarFala(); });
            // AtualizarMenus runs afterwards so the check mark follows cfg.Ajuda.Enabled.
            itemAjuda = Item(opcoes, "&Ajuda guiada", "F4", delegate { if (ajuda != null) ajuda.Toggle(); AtualizarMenus(); });
            itemDicas = Item(opcoes, "Dicas &genéricas na ajuda guiada", Keys.None, delegate
            {
                cfg.DicasGenericas = !cfg.DicasGenericas;
                ajuda.UseDefaultHints = cfg.DicasGenericas;
                Salvar();
                AtualizarMenus();
                Voz.Anunciar(cfg.DicasGenericas ? "Dicas genéricas ligadas." : "Dicas genéricas desligadas.");
            });
            opcoes.DropDownItems.Add(new ToolStripSeparator());
            Item(opcoes, "Alternar a unidade de â&ngulo", Keys.Control | Keys.G, delegate
            {
                cientifica.AlternarAngulo();
                // The new unit is read back from the shared context after the toggle, so cfg
                // always matches what the panel now uses.
                cfg.Angulo = (int)real.Angulo;
                Salvar();
            });
            ToolStripMenuItem base_ = new ToolStripMenuItem("&Base de entrada do programador");
            opcoes.DropDownItems.Add(base_);
            Item(base_, "&Hexadecimal", Keys.Control | Keys.Shift | Keys.H, delegate { EscolherBase(16); });
            Item(base_, "&Decimal", Keys.Control | Keys.Shift | Keys.D, delegate { EscolherBase(10); });
            Item(base_, "&Octal", Keys.Control | Keys.Shift | Keys.O, delegate { EscolherBase(8); });
            Item(base_, "&Binário", Keys.Control | Keys.Shift | Keys.B, delegate { EscolherBase(2); });
            ToolStripMenuItem sig = new ToolStripMenuItem("Algarismos &significativos");
            opcoes.DropDownItems.Add(sig);
            // Each foreach iteration captures its own digitos. The value is also stored in Tag so
            // AtualizarMenus can check only the matching entry, for example 10 when cfg.Algarismos
            // is 10.
            foreach (int digitos in new[] { 6, 8, 10, 12, 15 })
            {
                ToolStripMenuItem it = Item(sig, digitos + " algarismos", Keys.None, delegate
                {
                    cfg.Algarismos = digitos;
                    Formatacao.Algarismos = digitos;
                    Salvar();
                    AtualizarMenus();
                    Voz.Anunciar("Resultados com até " + digitos + " algarismos significativos.");
                });
                it.Tag = digitos;
                itensAlgarismos.Add(it);
            }
            itemMilhar = Item(opcoes, "Separador de &milhar nos resultados", Keys.None, delegate
            {
                cfg.SeparadorMilhar = !cfg.SeparadorMilhar;
                Formatacao.SeparadorMilhar = cfg.SeparadorMilhar;
                Salvar();
                AtualizarMenus();
                Voz.Anunciar(cfg.SeparadorMilhar
                    ? "Separador de milhar ligado. Atenção: ao copiar um resultado com pontos para uma conta, apague os pontos."
                    : "Separador de milhar desligado.");
            });
            itemDetalhes = Item(opcoes, "Falar os &detalhes do resultado", Keys.None, delegate
            {
                cfg.FalarDetalhes = !cfg.FalarDetalhes;
                Salvar();
                AtualizarMenus();
                Voz.Anunciar(cfg.FalarDetalhes ? "Detalhes falados." : "Só o resultado principal será falado.");
            });
            itemContinuar = Item(opcoes, "&Continuar a partir do resultado ao começar com operador", Keys.None, delegate
            {
                cfg.ContinuarDoResultado = !cfg.ContinuarDoResultado;
                Salvar();
                AtualizarMenus();
                Voz.Anunciar(cfg.ContinuarDoResultado ? "Ligado: digitar + 5 soma ao último resultado." : "Desligado.");
            });
            itemAutomatica = Item(opcoes, "&Escolher a ferramenta pela conta digitada (passo a passo)", Keys.None, delegate
            {
                cfg.FerramentaAutomatica = !cfg.FerramentaAutomatica;
                Salvar();
                AtualizarMenus();
                Voz.Anunciar(cfg.FerramentaAutomatica ? "Ligado: a conta digitada escolhe a ferramenta e mostra o passo a passo." : "Desligado: as ferramentas só mudam quando você escolher.");
            });
            itemTeclado = Item(opcoes, "&Teclado virtual na tecla Tab", Keys.None, delegate
            {
                // The setting is applied to every panel, not only the visible one.
                cfg.TecladoNaTabulacao = !cfg.TecladoNaTabulacao;
                foreach (PainelModo m in modos) m.TecladoNaTabulacao(cfg.TecladoNaTabulacao);
                Salvar();
                AtualizarMenus();
                Voz.Anunciar(cfg.TecladoNaTabulacao ? "Os botões do teclado virtual agora recebem o foco com Tab." : "Os botões do teclado virtual não recebem mais o foco com Tab.");
            });
            itemHistorico = Item(opcoes, "Guardar o &histórico ao fechar", Keys.None, delegate
            {
                cfg.GuardarHistorico = !cfg.GuardarHistorico;
                Salvar();
                AtualizarMenus();
                Voz.Anunciar(cfg.GuardarHistorico ? "O histórico será guardado." : "O histórico não será guardado.");
            });
            opcoes.DropDownItems.Add(new ToolStripSeparator());
            Item(opcoes, "A&umentar a fonte", Keys.Control | Keys.Oemplus, delegate { MudarFonte(1); });
            Item(opcoes, "D&iminuir a fonte", Keys.Control | Keys.OemMinus, delegate { MudarFonte(-1); });
            Item(opcoes, "Fonte &padrão", Keys.Control | Keys.D0, delegate
            {
                // Same default size that AplicarFonte builds the Segoe UI font from.
                cfg.TamanhoFonte = 12F;
                AplicarFonte();
                Salvar();
                Voz.Anunciar("Fonte no tamanho padrão.");
            });

            ToolStripMenuItem ajudaMenu = new ToolStripMenuItem("Aj&uda");
            Item(ajudaMenu, "&Ajuda deste modo", Keys.F1, delegate { MostrarAjuda(ModoAtual.Topico); });
            Item(ajudaMenu, "&Lista de teclas de atalho", Keys.Shift | Keys.F1, delegate { MostrarAjuda(Topicos.Atalhos); });
            Item(ajudaMenu, "Lista de &funções", Keys.None, delegate { MostrarAjuda(Topicos.Funcoes); });
            Item(ajudaMenu, "&Manual completo no navegador", Keys.Control | Keys.F1, delegate { Manual.AbrirNoNavegador(0); });
            Item(ajudaMenu, "Manual em &texto", Keys.None, delegate { Manual.Abrir(Pastas.Documento("manual.txt"), "o manual em texto"); });
            Item(ajudaMenu, "Termos de &uso", Keys.None, delegate { JanelaTexto.MostrarArquivo(this, "Termos de uso", "termos-de-uso.txt", Font); });
            ajudaMenu.DropDownItems.Add(new ToolStripSeparator());
            Item(ajudaMenu, "&Site do autor (www.site-do-autor.example)", Keys.None, delegate { Manual.Abrir(JanelaSobre.EnderecoSite, "o site do autor no navegador"); });
            Item(ajudaMenu, "&Blog do autor (blog.site-do-autor.example)", Keys.None, delegate { Manual.Abrir(JanelaSobre.EnderecoBlog, "o blog do autor no navegador"); });
            ajudaMenu.DropDownItems.Add(new ToolStripSeparator());
            Item(ajudaMenu, "S&obre a Calculadora Acessível", Keys.None, delegate { using (JanelaSobre janela = new JanelaSobre(Font)) janela.ShowDialog(this); });

            menu.Items.AddRange(new ToolStripItem[] { arquivo, modo, memoria, opcoes, ajudaMenu });
            // Check marks are refreshed whenever the menu opens, because speech and help can be
            // toggled by keys outside these handlers.
            opcoes.DropDownOpening += delegate { AtualizarMenus(); };
        }

        private void AtualizarMenus()
        {
            // Returns early when called before MontarMenu has created the items.
            if (itemFala == null) return;
            itemFala.Checked = fala != null && fala.SpeechActive;
            itemAjuda.Checked = cfg.Ajuda.Enabled;
            itemDicas.Checked = cfg.DicasGenericas;
            itemTeclado.Checked = cfg.TecladoNaTabulacao;
            itemDetalhes.Checked = cfg.FalarDetalhes;
            itemContinuar.Checked = cfg.ContinuarDoResultado;
            itemHistorico.Checked = cfg.GuardarHistorico;
            itemMilhar.Checked = cfg.SeparadorMilhar;
            itemAutomatica.Checked = cfg.FerramentaAutomatica;
            foreach (ToolStripMenuItem it in itensAlgarismos) it.Checked = (int)it.Tag == cfg.Algarismos;
            // Acts as a radio group: only the selected tab's item is checked.
            for (int i = 0; i < 4; i++) itensModo[i].Checked = guias.SelectedIndex == i;
        }

        /// <summary>
        /// Math.Max maps a SelectedIndex of -1 (no tab selected) to the first mode.
        /// </summary>
        private PainelModo ModoAtual { get { return modos[Math.Max(0, guias.SelectedIndex)]; } }

        private void AtualizarNomeGuias()
        {
            guias.AccessibleName = "Modos da calculadora, " + ModoAtual.Titulo;
            // The angle unit is added only for the Científica mode, giving for example "Modo
            // Científica · " followed by the unit name.
            rotuloModo.Text = "Modo " + ModoAtual.Titulo + (ModoAtual == cientifica ? " · " + ContextoReal.NomeAngulo(real.Angulo) : "");
        }

        /// <summary>
        /// Runs on every tab change. It saves the mode into cfg and updates labels, then decides
        /// whether to speak and whether to move focus.
        /// </summary>
        private void ModoAlterado()
        {
            cfg.Modo = guias.SelectedIndex;
            AtualizarNomeGuias();
            AtualizarMenus();
            if (iniciando) return;
            // A change made while the tab strip itself has focus counts as keyboard navigation. In
            // that case the presentation is spoken only when native speech is on, and focus stays
            // on the tabs.
            bool viaTeclado = guias.Focused && !trocaPeloMenu;
            if (!viaTeclado || Voz.FalaAtiva) Voz.Anunciar(ModoAtual.Apresentacao, interromper: true);
            // Deferred with BeginInvoke so the focus move runs after the tab control has finished
            // its own selection handling.
            if (!viaTeclado) BeginInvoke((Action)delegate { ModoAtual.FocarInicio(); });
        }

        private void TrocarModo(int indice)
        {
            // Selecting the current tab raises no SelectedIndexChanged, so the refocus and
            // announcement are done here directly.
            if (guias.SelectedIndex == indice) { ModoAtual.FocarInicio(); Voz.Anunciar(ModoAtual.Apresentacao, interromper: true); return; }
            // No Mono, o TabControl toma o foco ao trocar de guia: a troca pelo menu não é a do teclado nas guias.
            trocaPeloMenu = true;
            guias.SelectedIndex = indice;
            trocaPeloMenu = false;
        }

        private void IrParaExpressao()
        {
            // A panel without an Area has no expression box, so focus goes to its tools instead.
            if (ModoAtual.Area == null)
            {
                Voz.Anunciar("O modo geometria não tem campo de expressão. Use as ferramentas.");
                IrParaFerramentas();
                return;
            }
            ModoAtual.Area.Entrada.Focus();
        }

        private void IrParaFerramentas()
        {
            if (ModoAtual.Ferramentas != null) ModoAtual.Ferramentas.Categoria.Focus();
        }

        /// <summary>
        /// Cycles focus through the tab strip and the current panel's visible regions, in either
        /// direction.
        /// </summary>
        private void MudarRegiao(int direcao)
        {
            List<Control> regioes = new List<Control> { guias }; regioes.AddRange(ModoAtual.Regioes().Where(c => c != null && c.Visible));
            int atual = -1;
            // Scans from the end because guias contains every panel control, so index 0 also
            // reports ContainsFocus; the later, more specific region must win.
            for (int i = regioes.Count - 1; i >= 0; i--) if (regioes[i].ContainsFocus) { atual = i; break; }
            // When only the tab strip matched but focus is inside the tools, the tools' category
            // control is used as the current region. If it is not in the list, IndexOf gives -1
            // and focus goes to index 0.
            if (atual <= 0 && ModoAtual.Ferramentas != null && ModoAtual.Ferramentas.ContemFoco) atual = regioes.IndexOf(ModoAtual.Ferramentas.Categoria);
            // Wraps in both directions: with 3 regions, (2 + 1 + 3) % 3 = 0 going forward from the
            // last one, and (0 − 1 + 3) % 3 = 2 going back from the first.
            int destino = atual < 0 ? 0 : (atual + direcao + regioes.Count) % regioes.Count;
            regioes[destino].Focus();
        }

        private void EscolherBase(int b)
        {
            // Switches to the Programador tab first, so the change is visible and announced.
            if (ModoAtual != programador) TrocarModo(2);
            programador.EscolherBase(b);
            cfg.BaseEntrada = b;
            Salvar();
        }

        private string TextoMemoria() { return "Memória: " + Formatacao.Numero(real.Memoria); }

        private void AtualizarMemoria()
        {
            // A zero memory is shown as empty instead of as the number.
            rotuloMemoria.Text = real.Memoria.EhZero ? "Memória vazia" : TextoMemoria();
        }

        /// <summary>
        /// Returns the last result of the current mode, or null when there is none. For Programador
        /// it wraps the panel's last integer value; for the other modes it reads the last history
        /// entry of Area.
        /// </summary>
        private Valor ValorDoResultado()
        {
            if (ModoAtual == programador) return programador.UltimoValor.HasValue ? Valor.De(programador.UltimoValor.Value) : null;
            return ModoAtual.Area?.Ultimo?.Valor;
        }

        private void Memoria(int acao)
        {
            // Clearing and inserting do not need a result, so they are handled before
            // ValorDoResultado is called.
            if (acao == 4) { real.Memoria = Valor.Zero; AtualizarMemoria(); Voz.Anunciar("Memória limpa."); return; }
            if (acao == 3)
            {
                PainelModo m = ModoAtual;
                if (m.Area == null) { Voz.Anunciar("Este modo não tem campo de expressão. " + TextoMemoria() + "."); return; }
                if (m == programador)
                {
                    // The Programador panel takes only integers, so a memory value with decimals
                    // is refused. An integer is converted to text in the panel's current base.
                    if (!real.Memoria.EhInteiro) { Voz.Anunciar("A memória tem um número com casas decimais, que o modo programador não usa."); return; }
                    m.Area.Inserir(programador.NaBaseAtual(real.Memoria.Inteiro("A memória")));
                }
                else m.Area.Inserir("mem");
                m.Area.Entrada.Focus();
                Voz.Anunciar("Memória inserida na expressão. " + TextoMemoria() + ".");
                return;
            }
            Valor v = ValorDoResultado();
            if (v == null) { Voz.Anunciar("Faça uma conta primeiro: a memória guarda o último resultado do modo atual."); return; }
            // Any code other than 0 or 1 that reaches this point subtracts.
            if (acao == 0) real.Memoria = v;
            else if (acao == 1) real.Memoria = Valor.Somar(real.Memoria, v);
            else real.Memoria = Valor.Subtrair(real.Memoria, v);
            AtualizarMemoria();
            Voz.Anunciar((acao == 1 ? "Somado. " : acao == 0 ? "Guardado. " : "Subtraído. ") + TextoMemoria() + ".");
        }

        private void CopiarResultado()
        {
            string texto = ModoAtual.ResultadoParaCopiar();
            if (string.IsNullOrWhiteSpace(texto)) { Voz.Anunciar("Ainda não há resultado para copiar."); return; }
            // The clipboard receives the full text; only the spoken confirmation is cut to 200
            // characters. Clipboard failures are reported by voice instead of being thrown.
            try { Clipboard.SetText(texto); Voz.Anunciar("Copiado: " + Formatacao.Falavel(texto.Length > 200 ? texto.Substring(0, 200) + "…" : texto)); }
            catch (Exception) { Voz.Anunciar("Não foi possível copiar para a área de transferência."); }
        }

        private void AlternarFala()
        {
            if (fala == null) return;
            // Native speech is refused while a screen reader runs, so the two voices never
            // overlap.
            if (WinFormsSpeechController.ScreenReaderActive())
            {
                Voz.Anunciar("Um leitor de telas está ativo; a fala nativa fica suspensa para não sobrepor a voz dele. Os resultados vão para o leitor de telas.");
                return;
            }
            // Toggles native speech by passing F2 to the controller, as if the key had been
            // pressed.
            fala.HandleSpeechKey(Keys.F2, Keys.None, false, false);
            AtualizarMenus();
        }

        private void AbrirConfiguracoes()
        {
            // Copies the live panel state into cfg first, so the dialog starts from current
            // values; AplicarConfiguracoes is the callback the dialog receives.
            Sincronizar();
            using (JanelaConfiguracoes janela = new JanelaConfiguracoes(cfg, fala, ajuda, Font, AplicarConfiguracoes))
                janela.ShowDialog(this);
            AtualizarMenus();
        }

        /// <summary>
        /// Pushes every setting in cfg into the static formatter, the panels and guided help, then
        /// refreshes labels and menus and saves.
        /// </summary>
        private void AplicarConfiguracoes()
        {
            Formatacao.Algarismos = cfg.Algarismos;
            Formatacao.SeparadorMilhar = cfg.SeparadorMilhar;
            basica.Fracao.Checked = cfg.FracaoBasica;
            cientifica.Fracao.Checked = cfg.FracaoCientifica;
            cientifica.DefinirAngulo((UnidadeAngulo)cfg.Angulo);
            programador.Definir(cfg.BaseEntrada, cfg.Bits, cfg.ComSinal);
            foreach (PainelModo m in modos) m.TecladoNaTabulacao(cfg.TecladoNaTabulacao);
            if (ajuda != null) ajuda.UseDefaultHints = cfg.DicasGenericas;
            AplicarFonte();
            AtualizarNomeGuias();
            AtualizarMenus();
            Salvar();
        }

        private void MostrarAjuda(int topico)
        {
            using (JanelaAjuda janela = new JanelaAjuda(topico, Font)) janela.ShowDialog(this);
        }

        private void MudarFonte(int passo)
        {
            // Clamped to the range 9 to 28 points. From 28 with a step of +1 the size stays 28, so
            // the code says the font is already at its maximum and changes nothing.
            float novo = Math.Max(9F, Math.Min(28F, cfg.TamanhoFonte + passo));
            if (novo == cfg.TamanhoFonte) { Voz.Anunciar(passo > 0 ? "A fonte já está no tamanho máximo." : "A fonte já está no tamanho mínimo."); return; }
            cfg.TamanhoFonte = novo;
            AplicarFonte();
            Salvar();
            Voz.Anunciar("Fonte tamanho " + novo + ".");
        }

        /// <summary>
        /// The previous font is disposed after the panels have switched to the new one, unless it
        /// is the shared DefaultFont.
        /// </summary>
        private void AplicarFonte()
        {
            Font anterior = Font;
            Font = new Font("Segoe UI", cfg.TamanhoFonte);
            foreach (PainelModo m in modos) m.AjustarFonte(Font);
            if (anterior != DefaultFont) anterior.Dispose();
        }

        /// <summary>
        /// Speech and help events may arrive off the UI thread, so the update is marshalled with
        /// BeginInvoke. Line breaks become spaces and the text is cut to 200 characters to fit the
        /// single status label.
        /// </summary>
        private void MostrarSituacao(string texto)
        {
            if (IsDisposed) return;
            if (InvokeRequired) { BeginInvoke((Action)delegate { MostrarSituacao(texto); }); return; }
            string unica = (texto ?? "").Replace("\r", " ").Replace("\n", " ");
            situacao.Text = unica.Length > 200 ? unica.Substring(0, 200) + "…" : unica;
        }

        private void AoMostrar(object sender, EventArgs e)
        {
            // Cleared before focusing so later tab changes are announced normally.
            iniciando = false;
            fala.PromptForActivation();
            ajuda.Startup();
            AtualizarMenus();
            ModoAtual.FocarInicio();
            // On a first run without a settings file, a welcome message is spoken and the settings
            // are saved, so the file exists next time.
            if (!armazenamento.ArquivoExistia)
            {
                Voz.Anunciar("Bem-vindo à Calculadora Acessível. Digite uma conta e pressione Enter para ouvir o resultado. Ctrl+1 a Ctrl+4 trocam de modo. F1 abre a ajuda.", interromper: false);
                Salvar();
            }
        }

        private void AoFechar(object sender, FormClosingEventArgs e)
        {
            cfg.Maximizada = WindowState == FormWindowState.Maximized;
            // The size is stored only in the Normal state, so a maximized or minimized size never
            // replaces the restore size.
            if (WindowState == FormWindowState.Normal) { cfg.Largura = Width; cfg.Altura = Height; }
            Sincronizar();
            // Modes without tools store an empty string, keeping one entry per mode so indexes
            // line up on restore.
            cfg.Ferramentas = modos.Select(delegate (PainelModo m) { return m.Ferramentas != null ? m.Ferramentas.Selecao : ""; }).ToList();
            // With GuardarHistorico off, empty lists are saved, which also removes history saved
            // earlier.
            cfg.HistoricoBasica = cfg.GuardarHistorico ? basica.Area.ExportarHistorico() : new List<string>();
            cfg.HistoricoCientifica = cfg.GuardarHistorico ? cientifica.Area.ExportarHistorico() : new List<string>();
            cfg.HistoricoProgramador = cfg.GuardarHistorico ? programador.Area.ExportarHistorico() : new List<string>();
            Salvar();
            // Voz is cleared before the controllers are disposed, so nothing speaks through them
            // afterwards.
            Voz.Fala = null;
            Voz.Ajuda = null;
            if (ajuda != null) { ajuda.Dispose(); ajuda = null; }
            if (fala != null) { fala.Dispose(); fala = null; }
        }

        /// <summary>
        /// Copies panel and context state into cfg without saving; callers call Salvar themselves.
        /// </summary>
        private void Sincronizar()
        {
            cfg.FracaoBasica = basica.Fracao.Checked;
            cfg.FracaoCientifica = cientifica.Fracao.Checked;
            cfg.Angulo = (int)real.Angulo;
            cfg.Bits = inteiro.Bits;
            cfg.ComSinal = inteiro.ComSinal;
            cfg.BaseEntrada = inteiro.Base;
        }

        /// <summary>
        /// Any error while writing is caught and shown in the status bar; the settings still apply
        /// for the current session.
        /// </summary>
        private void Salvar()
        {
            try { armazenamento.Salvar(); }
            catch (Exception) { MostrarSituacao("As configurações valem nesta sessão, mas não puderam ser guardadas."); }
        }

        private void AoMudarOpcoesFala(SpeechOptions opcoes) { Salvar(); }

        private void AoSituacaoFala(string mensagem) { MostrarSituacao(mensagem); }

        private void AoMudarOpcoesAjuda(GuidedHelpOptions opcoes) { Salvar(); }

        /// <summary>
        /// Registered as the speech controller's ReservedKey callback, so guided help decides first
        /// whether it takes the key.
        /// </summary>
        private bool TeclaReservada(Keys tecla)
        {
            return ajuda.HandleKey(tecla, false);
        }

        /// <summary>
        /// A help mode change also updates the Ajuda guiada check mark.
        /// </summary>
        private void AoAvisoAjuda(HelpAnnouncement aviso) { MostrarSituacao(aviso.Text); if (aviso.ModeChange) AtualizarMenus(); }

        private void AoSituacaoAjuda(string mensagem) { MostrarSituacao(mensagem); }

        /// <summary>
        /// These four callbacks read cfg on every call, so the panels always see the current menu
        /// setting.
        /// </summary>
        private bool DetalhesFalados() { return cfg.FalarDetalhes; }

        private bool ContinuarAtivo() { return cfg.ContinuarDoResultado; }

        private bool FerramentaAutomaticaAtiva() { return cfg.FerramentaAutomatica; }

        private bool AvisarPassoAPasso() { return cfg.AvisarPassoAPasso; }

        /// <summary>
        /// Every tab change, from the menu or from the keyboard, goes through ModoAlterado.
        /// </summary>
        private void AoTrocarGuia(object sender, EventArgs e) { ModoAlterado(); }
    }
}
