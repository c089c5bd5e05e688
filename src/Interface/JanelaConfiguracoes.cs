/*
 * Shows a settings dialog with six tabs. It copies values from a shared Configuracoes object into
 * the controls, and writes them back when OK or Apply is pressed. The constructor builds each tab
 * by calling NovaGuia and then Ui.Adicionar, fills the combo boxes, and then calls CarregarVozes
 * before Carregar, so that the saved voice can be matched against the listed voices. Aplicar
 * writes every control into cfg, asks the speech and guided-help controllers to persist, runs the
 * caller's aplicar callback, and then rebuilds this window's font. Testing a voice uses the chosen
 * voice, rate and pitch without storing them.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;
using AjudaGuiada;
using FalaNativa;
namespace CalculadoraAcessivel.Interface
{
/// <summary>
/// cfg is edited in place, so anything written by Aplicar stays in effect even if the window is
/// later closed with Cancel.
/// </summary>
internal sealed class JanelaConfiguracoes:Form
{
private readonly Configuracoes cfg;
/// <summary>
/// fala and ajuda may be null. Every use checks for null, and with fala null the voice list holds
/// only the default entry and testing does nothing.
/// </summary>
private readonly WinFormsSpeechController fala;
private readonly GuidedHelpController ajuda;
/// <summary>
/// Caller's callback, invoked by Aplicar only after every cfg field has been written.
/// </summary>
private readonly Action aplicar;
private readonly TabControl guias=new TabControl{Dock=DockStyle.Fill,AccessibleName="Grupos de configurações"};
private readonly CheckBox falaLigada=Caixa("Usar a fala nativa quando não houver leitor de telas (F2)");
private readonly ComboBox voz=Ui.Escolha("Voz");
/// <summary>
/// The limits given to Numero must match the clamps in Carregar, or out-of-range saved values would
/// reach Value.
/// </summary>
private readonly NumericUpDown velocidade=Numero("Velocidade, de -10 a 10",-10,10,1);
private readonly NumericUpDown tonalidade=Numero("Tonalidade, de -5 a 5",-5,5,1);
private readonly CheckBox palavras=Caixa("Falar a palavra inteira ao digitar espaço");
private readonly Button testar=Ui.Botao("Te&star a voz","Testar a voz");
private readonly CheckBox ajudaLigada=Caixa("Ligar a ajuda guiada (F4)");
/// <summary>
/// Increment of 50 means each arrow press moves the wait by 50 milliseconds within 100 to 5000.
/// </summary>
private readonly NumericUpDown espera=Numero("Espera antes de cada orientação, em milissegundos",100,5000,50);
private readonly CheckBox genericas=Caixa("Usar dicas genéricas nos controles que não têm dica própria");
private readonly NumericUpDown algarismos=Numero("Algarismos significativos",4,15,1);
private readonly CheckBox milhar=Caixa("Separador de milhar nos resultados (1.000.000)");
private readonly CheckBox fracaoBasica=Caixa("Modo básico: mostrar o resultado em fração quando for exato");
private readonly CheckBox fracaoCientifica=Caixa("Modo científico: mostrar o resultado em fração quando for exato");
private readonly ComboBox angulo=Ui.Escolha("Unidade de ângulo");
private readonly CheckBox continuar=Caixa("Conta que começa com operador continua a partir do último resultado");
private readonly CheckBox detalhes=Caixa("Falar os detalhes do resultado (fração, número misto, dízima)");
private readonly CheckBox automatica=Caixa("A conta digitada escolhe a ferramenta e mostra o passo a passo");
private readonly CheckBox avisar=Caixa("Avisar quando houver passo a passo na ferramenta");
private readonly CheckBox historico=Caixa("Guardar o histórico de contas ao fechar");
private readonly ComboBox baseEntrada=Ui.Escolha("Base de entrada");
private readonly ComboBox bits=Ui.Escolha("Tamanho da palavra");
private readonly CheckBox comSinal=Caixa("Com sinal (complemento de dois)");
private readonly NumericUpDown fonte=Numero("Tamanho da fonte",9,28,1);
private readonly CheckBox teclado=Caixa("Botões do teclado virtual recebem o foco com Tab");
private readonly Button pasta=Ui.Botao("Abrir a pasta das configurações","Abrir a pasta das configurações");
/// <summary>
/// Position in this table must match the item order added to baseEntrada, so combo index 3 maps to
/// base 16.
/// </summary>
private static readonly int[] Bases=new int[]{2,8,10,16};
/// <summary>
/// Same pairing with the bits combo: index 2 is 32, index 4 is 128.
/// </summary>
private static readonly int[] Tamanhos=new int[]{8,16,32,64,128};
public JanelaConfiguracoes(Configuracoes cfg,WinFormsSpeechController fala,GuidedHelpController ajuda,Font fonteBase,Action aplicar)
{
this.cfg=cfg;
this.fala=fala;
this.ajuda=ajuda;
this.aplicar=aplicar;
Text="Configurações da Calculadora Acessível";
AutoScaleMode=AutoScaleMode.Dpi;
Font=fonteBase;
Size=new Size(860,640);
MinimumSize=new Size(560,420);
StartPosition=FormStartPosition.CenterParent;
ShowInTaskbar=false;
MinimizeBox=false;
// Checked once while the window is built; it only decides whether the notice below is shown.
bool leitor=WinFormsSpeechController.ScreenReaderActive();
TableLayoutPanel pagina=NovaGuia("Fala nativa");
Ui.Adicionar(pagina,falaLigada);
if(leitor)Ui.Adicionar(pagina,Aviso("Um leitor de telas está ativo agora. Enquanto ele estiver aberto, a fala nativa fica suspensa e os resultados vão para o leitor. Os ajustes abaixo valem para quando não houver leitor."));
Ui.Adicionar(pagina,Ui.Rotulo("&Voz:"));
Ui.Adicionar(pagina,voz);
Ui.Adicionar(pagina,Ui.Rotulo("Ve&locidade, de -10 (mais lenta) a 10 (mais rápida):"));
Ui.Adicionar(pagina,velocidade);
Ui.Adicionar(pagina,Ui.Rotulo("&Tonalidade, de -5 (mais grave) a 5 (mais aguda):"));
Ui.Adicionar(pagina,tonalidade);
Ui.Adicionar(pagina,palavras);
Ui.Adicionar(pagina,testar);
Ui.Adicionar(pagina,Aviso("Com a fala ligada, também dá para ajustar sem abrir esta janela: Insert+Ctrl+setas para os lados escolhem voz, velocidade ou tonalidade, e Insert+Ctrl+setas para cima e para baixo mudam o valor."));

pagina=NovaGuia("Ajuda guiada");
Ui.Adicionar(pagina,ajudaLigada);
Ui.Adicionar(pagina,Ui.Rotulo("&Espera antes de cada orientação, em milissegundos (100 a 5000; padrão 650):"));
Ui.Adicionar(pagina,espera);
Ui.Adicionar(pagina,genericas);
Ui.Adicionar(pagina,Aviso("A espera evita que as orientações atrapalhem quem navega rápido: a dica só é falada se o foco ficar parado nesse tempo. Ctrl cancela uma orientação."));

pagina=NovaGuia("Cálculo");
Ui.Adicionar(pagina,Ui.Rotulo("&Algarismos significativos nos resultados aproximados (4 a 15; padrão 12):"));
Ui.Adicionar(pagina,algarismos);
Ui.Adicionar(pagina,milhar);
Ui.Adicionar(pagina,fracaoBasica);
Ui.Adicionar(pagina,fracaoCientifica);
Ui.Adicionar(pagina,Ui.Rotulo("&Unidade de ângulo (modo científico):"));
Ui.Adicionar(pagina,angulo);
Ui.Adicionar(pagina,continuar);

pagina=NovaGuia("Leitura e ferramentas");
Ui.Adicionar(pagina,detalhes);
Ui.Adicionar(pagina,automatica);
Ui.Adicionar(pagina,avisar);
Ui.Adicionar(pagina,historico);

pagina=NovaGuia("Programador");
Ui.Adicionar(pagina,Ui.Rotulo("&Base de entrada:"));
Ui.Adicionar(pagina,baseEntrada);
Ui.Adicionar(pagina,Ui.Rotulo("Ta&manho da palavra:"));
Ui.Adicionar(pagina,bits);
Ui.Adicionar(pagina,comSinal);

pagina=NovaGuia("Aparência e arquivos");
Ui.Adicionar(pagina,Ui.Rotulo("Tamanho da &fonte (9 a 28; padrão 12):"));
Ui.Adicionar(pagina,fonte);
Ui.Adicionar(pagina,teclado);
Ui.Adicionar(pagina,Aviso("Configurações gravadas em: "+Pastas.Dados+(Pastas.Portatil?" (versão portátil).":".")));
Ui.Adicionar(pagina,pasta);

Button ok=Ui.Botao("OK","OK, aplicar e fechar");
Button cancelar=Ui.Botao("Cancelar","Cancelar");
Button aplicarB=Ui.Botao("A&plicar","Aplicar sem fechar");
cancelar.DialogResult=DialogResult.Cancel;
// OK writes cfg before closing. Cancel closes only through its DialogResult and never calls
// Aplicar.
ok.Click+=delegate{Aplicar();DialogResult=DialogResult.OK;Close();};
aplicarB.Click+=delegate{Aplicar();};
FlowLayoutPanel barra=new FlowLayoutPanel{Dock=DockStyle.Bottom,AutoSize=true,Padding=new Padding(6),FlowDirection=FlowDirection.RightToLeft};
barra.Controls.Add(cancelar);barra.Controls.Add(aplicarB);barra.Controls.Add(ok);
// barra is added after guias, so it claims the bottom edge before guias fills the space that is
// left.
Controls.Add(guias);Controls.Add(barra);
// Explicit tab indexes put the tab strip before the button bar in keyboard order.
guias.TabIndex=0;
barra.TabIndex=1;
AcceptButton=ok;CancelButton=cancelar;

// Items must exist before Carregar sets SelectedIndex, which throws for an index past the item
// count. The order here is the index stored in cfg.Angulo and the index into Bases and Tamanhos.
angulo.Items.AddRange(new object[]{"Graus","Radianos","Grados"});
baseEntrada.Items.AddRange(new object[]{"Binário (2)","Octal (8)","Decimal (10)","Hexadecimal (16)"});
bits.Items.AddRange(new object[]{"8 bits","16 bits","32 bits","64 bits","128 bits"});
// Voices are listed first so Carregar can search them for the saved voice id.
CarregarVozes();Carregar();
testar.Click+=delegate{TestarVoz();};
pasta.Click+=delegate
{
// UseShellExecute lets the folder path open in the shell; a failure is announced instead of
// escaping the click handler.
try{Process.Start(new ProcessStartInfo(Pastas.Dados){UseShellExecute=true});}
catch(Exception e){Voz.Anunciar("Não foi possível abrir a pasta: "+e.Message);}
};
Dicas();
// The accessible name carries the current tab title; it is also set right away because the event
// fires only on a change.
guias.SelectedIndexChanged+=delegate{guias.AccessibleName="Grupos de configurações, "+guias.SelectedTab.Text;};
guias.AccessibleName="Grupos de configurações, "+guias.SelectedTab.Text;
}
/// <summary>
/// Each call appends one tab and returns its column, so tabs appear in the order NovaGuia is
/// called.
/// </summary>
private TableLayoutPanel NovaGuia(string titulo)
{
TabPage pagina=new TabPage(titulo){AccessibleName=titulo,UseVisualStyleBackColor=true,AutoScroll=true};
TableLayoutPanel col=Ui.Coluna();
pagina.Controls.Add(col);guias.TabPages.Add(pagina);
return col;
}
private static Label Aviso(string texto)
{
// A height of 0 in MaximumSize lets the text wrap at 760 pixels with no height limit. UseMnemonic
// false shows any & literally.
return new Label{Text=texto,AutoSize=true,MaximumSize=new Size(760,0),Margin=new Padding(3,8,3,8),UseMnemonic=false};
}
private static CheckBox Caixa(string texto)
{
// With UseMnemonic false, an & in the text is shown as is instead of marking an access key.
return new CheckBox{Text=texto,AutoSize=true,Margin=new Padding(3,6,3,4),UseMnemonic=false};
}
private static NumericUpDown Numero(string nome,int minimo,int maximo,int passo)
{
return new NumericUpDown{AccessibleName=nome,Minimum=minimo,Maximum=maximo,Increment=passo,Width=120,Margin=new Padding(3,2,3,6)};
}
private void CarregarVozes()
{
// The first entry always has an empty Id, which matches a saved voice that is null or empty.
voz.Items.Add(new ItemVoz{Id="",Nome="Voz padrão do Windows"});
if(fala==null)return;
try
{
// Any exception while listing voices is swallowed, leaving whatever entries were added before it.
// A name falls back to the Id, then to an empty string.
foreach(FalaNativa.SpeechVoice item in fala.Output.Voices())
voz.Items.Add(new ItemVoz{Id=item.Id??"",Nome=item.Name??item.Id??""});
}
catch(Exception){}
}
private void Carregar()
{
falaLigada.Checked=cfg.Fala.Enabled;
// Starts at the default entry; the loop selects the last case-insensitive match. If the saved
// voice is no longer listed, the default stays selected and Aplicar would then store an empty id.
voz.SelectedIndex=0;
for(int i=0;i<voz.Items.Count;i++)
if(string.Equals(((ItemVoz)voz.Items[i]).Id,cfg.Fala.Voice??"",StringComparison.OrdinalIgnoreCase))voz.SelectedIndex=i;
// Clamping keeps NumericUpDown.Value from throwing on a saved value out of range: a Rate of 15
// shows as 10.
velocidade.Value=Math.Max(-10,Math.Min(10,cfg.Fala.Rate));
tonalidade.Value=Math.Max(-5,Math.Min(5,cfg.Fala.Pitch));
palavras.Checked=cfg.Fala.EchoWords;
ajudaLigada.Checked=cfg.Ajuda.Enabled;
espera.Value=Math.Max(100,Math.Min(5000,cfg.Ajuda.DelayMilliseconds));
genericas.Checked=cfg.DicasGenericas;
algarismos.Value=Math.Max(4,Math.Min(15,cfg.Algarismos));
milhar.Checked=cfg.SeparadorMilhar;
fracaoBasica.Checked=cfg.FracaoBasica;
fracaoCientifica.Checked=cfg.FracaoCientifica;
// An Angulo of -1 or 7 becomes 0 or 2.
angulo.SelectedIndex=Math.Max(0,Math.Min(2,cfg.Angulo));
continuar.Checked=cfg.ContinuarDoResultado;
detalhes.Checked=cfg.FalarDetalhes;
automatica.Checked=cfg.FerramentaAutomatica;
avisar.Checked=cfg.AvisarPassoAPasso;
historico.Checked=cfg.GuardarHistorico;
// Array.IndexOf gives -1 for a value not in the table, which Math.Max turns into 0. A saved base
// of 12 therefore shows as binary, and Aplicar would save 2.
baseEntrada.SelectedIndex=Math.Max(0,Array.IndexOf(Bases,cfg.BaseEntrada));
bits.SelectedIndex=Math.Max(0,Array.IndexOf(Tamanhos,cfg.Bits));
comSinal.Checked=cfg.ComSinal;
// Clamped as a float, then converted, because Value is decimal.
fonte.Value=(decimal)Math.Max(9f,Math.Min(28f,cfg.TamanhoFonte));
teclado.Checked=cfg.TecladoNaTabulacao;
}
private string VozEscolhida
{
get
{
// Empty when nothing is selected or the item is not an ItemVoz.
ItemVoz item=voz.SelectedItem as ItemVoz;
return item==null?"":item.Id;
}
}
/// <summary>
/// Speaks with the unsaved control values. A false return or an exception resets the output and
/// tells the user to pick another voice.
/// </summary>
private void TestarVoz()
{
if(fala==null)return;
string frase="Esta é a voz da Calculadora Acessível. Três quartos mais um meio é igual a cinco quartos.";
bool falou;
try{falou=fala.Output.Speak(frase,VozEscolhida,(int)velocidade.Value,(int)tonalidade.Value,true);}
catch(Exception){falou=false;}
if(!falou)
{
try{fala.Output.Reset();}catch(Exception){}
Voz.Anunciar("Não foi possível usar esta voz. Escolha outra voz e teste de novo.");
}
}
private void Aplicar()
{
// Captured before cfg.Fala.Voice is overwritten, so a voice change can be detected below.
string antiga=cfg.Fala.Voice??"";
cfg.Fala.Enabled=falaLigada.Checked;
cfg.Fala.ActivationAsked=true;
cfg.Fala.Voice=VozEscolhida;
cfg.Fala.Rate=(int)velocidade.Value;
cfg.Fala.Pitch=(int)tonalidade.Value;
cfg.Fala.EchoWords=palavras.Checked;
if(fala!=null)
{
// Output is reset only when the voice id changed, compared ignoring case.
if(!string.Equals(antiga,cfg.Fala.Voice,StringComparison.OrdinalIgnoreCase))
try{fala.Output.Reset();}catch(Exception){}
fala.Save();
}
// Delay and hint settings are written before the help controller is called below.
cfg.Ajuda.DelayMilliseconds=(int)espera.Value;
cfg.DicasGenericas=genericas.Checked;
if(ajuda!=null)
{
ajuda.UseDefaultHints=genericas.Checked;
// The stored Enabled value is the current state. When it differs from the checkbox, SetEnabled
// gets the new value; otherwise Save is called.
if(cfg.Ajuda.Enabled!=ajudaLigada.Checked)ajuda.SetEnabled(ajudaLigada.Checked);
else ajuda.Save();
}
cfg.Algarismos=(int)algarismos.Value;
cfg.SeparadorMilhar=milhar.Checked;
cfg.FracaoBasica=fracaoBasica.Checked;
cfg.FracaoCientifica=fracaoCientifica.Checked;
// Math.Max turns a missing selection, -1, into 0.
cfg.Angulo=Math.Max(0,angulo.SelectedIndex);
cfg.ContinuarDoResultado=continuar.Checked;
cfg.FalarDetalhes=detalhes.Checked;
cfg.FerramentaAutomatica=automatica.Checked;
cfg.AvisarPassoAPasso=avisar.Checked;
cfg.GuardarHistorico=historico.Checked;
// Combo index becomes the stored number: index 3 stores 16, and -1 stores 2.
cfg.BaseEntrada=Bases[Math.Max(0,baseEntrada.SelectedIndex)];
cfg.Bits=Tamanhos[Math.Max(0,bits.SelectedIndex)];
cfg.ComSinal=comSinal.Checked;
cfg.TamanhoFonte=(float)fonte.Value;
cfg.TecladoNaTabulacao=teclado.Checked;
if(aplicar!=null)aplicar();
Font anterior=Font;
// Keeps the family but takes the size from cfg, using the constructor that takes only family and
// size.
Font=new Font(Font.FontFamily,cfg.TamanhoFonte);
//A anterior é desta janela ou é a da janela principal, que aplicar acabou de trocar e liberar.
anterior.Dispose();
Voz.Anunciar("Configurações aplicadas.",false);
}
/// <summary>
/// Registers a spoken hint for each control through Voz.Dica, covering every tab and the folder
/// button.
/// </summary>
private void Dicas()
{
Voz.Dica(guias,"Grupos de configurações. Setas para os lados ou Ctrl+Tab trocam de grupo; Tab entra nas opções do grupo.");
Voz.Dica(falaLigada,"Liga ou desliga a voz da calculadora. Com NVDA, JAWS ou Narrador aberto, ela fica suspensa para não falar junto. Espaço marca ou desmarca.");
Voz.Dica(voz,"Voz SAPI usada pela fala nativa. Setas escolhem. Use o botão Testar a voz para ouvir.");
Voz.Dica(velocidade,"Velocidade da fala, de -10 a 10. Setas para cima e para baixo ajustam; também dá para digitar o número.");
Voz.Dica(tonalidade,"Tonalidade da voz, de -5, mais grave, a 5, mais aguda. Algumas vozes não mudam a tonalidade.");
Voz.Dica(palavras,"Marcado, ao digitar espaço a fala repete a palavra que acabou de ser escrita, além das letras.");
Voz.Dica(testar,"Fala uma frase de teste com a voz, a velocidade e a tonalidade escolhidas, antes de aplicar.");
Voz.Dica(ajudaLigada,"Liga ou desliga as orientações que explicam cada controle quando ele recebe o foco. F4 faz o mesmo de qualquer lugar.");
Voz.Dica(espera,"Tempo, em milissegundos, que o foco precisa ficar parado antes de a orientação ser falada. Mil milissegundos são um segundo. Setas ajustam de 50 em 50.");
Voz.Dica(genericas,"Orientações gerais para controles que não têm uma explicação própria.");
Voz.Dica(algarismos,"Quantidade máxima de algarismos significativos nos resultados aproximados, como raízes e logaritmos. Resultados exatos não são afetados.");
Voz.Dica(milhar,"Mostra os resultados com ponto a cada três algarismos. Ao copiar um resultado para uma conta, apague os pontos.");
Voz.Dica(angulo,"Unidade usada por seno, cosseno, tangente e pelas funções inversas no modo científico.");
Voz.Dica(continuar,"Marcado, digitar mais 5 logo depois de um resultado soma 5 a ele.");
Voz.Dica(detalhes,"Marcado, além do resultado principal, a fala inclui a fração, o número misto ou a dízima.");
Voz.Dica(automatica,"Marcado, uma conta como 358 + 47 escolhe a ferramenta Adição e mostra a conta armada nos Resultados da ferramenta, sem tirar o foco do campo Expressão.");
Voz.Dica(avisar,"Marcado, depois do resultado a calculadora avisa que há passo a passo e que Alt+S vai até ele.");
Voz.Dica(historico,"Marcado, as últimas 50 contas de cada modo voltam na próxima vez que a calculadora abrir.");
Voz.Dica(baseEntrada,"Base em que os números são digitados no modo programador.");
Voz.Dica(bits,"Tamanho dos números inteiros do modo programador.");
Voz.Dica(comSinal,"Marcado, os números do programador podem ser negativos, em complemento de dois.");
Voz.Dica(fonte,"Tamanho da letra da calculadora. Ctrl+tecla de mais e Ctrl+tecla de menos mudam de qualquer lugar.");
Voz.Dica(teclado,"Marcado, os botões do teclado virtual entram na ordem do Tab. Desmarcado, eles ficam só para o mouse.");
Voz.Dica(pasta,"Abre no Explorador a pasta onde ficam as configurações e o registro de erros.");
}
/// <summary>
/// ToString returns Nome, so the combo shows the readable name while Id is what gets saved.
/// </summary>
private sealed class ItemVoz
{
public string Id="";
public string Nome="";
public override string ToString(){return Nome;}
}
}
}
