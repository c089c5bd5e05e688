using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using AjudaGuiada;
using FalaNativa;

namespace CalculadoraAcessivel.Interface
{
    /// <summary>
    /// As preferências que valem para o programa inteiro. Cada calculadora guarda as suas
    /// ferramentas dentro de Ferramentas, na posição em que fica a calculadora correspondente.
    /// </summary>
    public sealed class Configuracoes
    {
        public FalaNativa.SpeechOptions Fala { get; set; }
        public AjudaGuiada.GuidedHelpOptions Ajuda { get; set; }

        public int Modo { get; set; }
        public int Angulo { get; set; }

        /// <summary>Na calculadora Básica, mostrar as frações como resultado. Vem ligado de fábrica.</summary>
        public bool FracaoBasica { get; set; }

        /// <summary>Na Científica é o contrário: vem desligado.</summary>
        public bool FracaoCientifica { get; set; }
        public int Algarismos { get; set; }
        public bool SeparadorMilhar { get; set; }
        public bool TecladoNaTabulacao { get; set; }
        public float TamanhoFonte { get; set; }

        public int Bits { get; set; }
        public bool ComSinal { get; set; }
        public int BaseEntrada { get; set; }

        public bool ContinuarDoResultado { get; set; }
        public bool FalarDetalhes { get; set; }
        public bool DicasGenericas { get; set; }
        public bool GuardarHistorico { get; set; }
        public bool FerramentaAutomatica { get; set; }
        public bool AvisarPassoAPasso { get; set; }

        public int Largura { get; set; }
        public int Altura { get; set; }
        public bool Maximizada { get; set; }

        public List<string> Ferramentas { get; set; }
        public List<string> HistoricoBasica { get; set; }
        public List<string> HistoricoCientifica { get; set; }
        public List<string> HistoricoProgramador { get; set; }

        /// <summary>
        /// XmlSerializer builds the object through this constructor and overwrites only the
        /// elements present in the file, so absent ones keep these defaults.
        /// </summary>
        public Configuracoes()
        {
            Fala = new FalaNativa.SpeechOptions();
            Ajuda = new AjudaGuiada.GuidedHelpOptions();

            // De fábrica a Básica mostra frações, a Científica não.
            FracaoBasica = true;
            FracaoCientifica = false;
            Algarismos = 12;
            TamanhoFonte = 12f;
            Bits = 64;
            ComSinal = true;
            BaseEntrada = 10;
            ContinuarDoResultado = true;
            FalarDetalhes = true;
            DicasGenericas = true;
            GuardarHistorico = true;
            FerramentaAutomatica = true;
            AvisarPassoAPasso = true;
            Largura = 1100;
            Altura = 760;
            Ferramentas = new List<string>();
            HistoricoBasica = new List<string>();
            HistoricoCientifica = new List<string>();
            HistoricoProgramador = new List<string>();
        }

        /// <summary>XmlSerializer deixa objetos aninhados nulos se o XML tiver lacunas; recompõe e limita os valores.</summary>
        public void Normalizar()
        {
            if (Fala == null) Fala = new FalaNativa.SpeechOptions();
            if (Ajuda == null) Ajuda = new AjudaGuiada.GuidedHelpOptions();
            Fala.Normalize();
            Ajuda.Normalize();
            Modo = Math.Max(0, Math.Min(3, Modo));
            Angulo = Math.Max(0, Math.Min(2, Angulo));
            // Example: 20 becomes 15 and 2 becomes 4.
            Algarismos = Math.Max(4, Math.Min(15, Algarismos));
            TamanhoFonte = Math.Max(9f, Math.Min(28f, TamanhoFonte));
            // Any other width, e.g. 24, becomes 64, the factory value.
            if (Bits != 8 && Bits != 16 && Bits != 32 && Bits != 64 && Bits != 128) Bits = 64;
            if (BaseEntrada != 2 && BaseEntrada != 8 && BaseEntrada != 10 && BaseEntrada != 16) BaseEntrada = 10;
            // Only a minimum: 500 becomes 640, and any larger size is kept.
            Largura = Math.Max(640, Largura);
            Altura = Math.Max(480, Altura);
            // Keeps at least four tool slots, one for each Modo value 0 to 3, padding with empty
            // strings; a longer saved list is kept whole.
            if (Ferramentas == null) Ferramentas = new List<string>();
            while (Ferramentas.Count < 4) Ferramentas.Add("");
            if (HistoricoBasica == null) HistoricoBasica = new List<string>();
            if (HistoricoCientifica == null) HistoricoCientifica = new List<string>();
            if (HistoricoProgramador == null) HistoricoProgramador = new List<string>();
        }
    }

    /// <summary>
    /// Lê e grava o arquivo que guarda as configurações.
    /// Um arquivo ausente ou estragado não pode impedir o programa de abrir: nesses
    /// casos valem as configurações de fábrica, e o arquivo estragado é copiado à parte.
    /// </summary>
    internal sealed class Armazenamento
    {
        private readonly string caminho = Pastas.Arquivo("configuracoes.xml");

        public Configuracoes Atual { get; private set; }
        public bool ArquivoExistia { get; private set; }

        public void Carregar()
        {
            ArquivoExistia = File.Exists(caminho);
            Configuracoes carregada = null;
            if (ArquivoExistia)
            {
                try
                {
                    using (FileStream arquivo = File.OpenRead(caminho))
                        carregada = (Configuracoes)new XmlSerializer(typeof(Configuracoes)).Deserialize(arquivo);
                }
                catch (Exception)
                {
                    // Guarda uma cópia do que não pôde ser lido, para ainda poder ser consultada.
                    carregada = null;
                    // Overwrites the previous copy; a failed copy is ignored so loading still
                    // falls back to the defaults.
                    try { File.Copy(caminho, Pastas.Arquivo("configuracoes-nao-lidas.xml"), true); }
                    catch (Exception) { }
                }
            }
            // Both paths go through Normalizar, since a file that was read can still hold nulls
            // and out-of-range values.
            Atual = carregada ?? new Configuracoes();
            Atual.Normalizar();
            // Passes true only when an existing file was read; a missing file or one that failed
            // to deserialize passes false.
            Atual.Ajuda.Initialize(ArquivoExistia && carregada != null);
        }

        public void Salvar()
        {
            Atual.Normalizar();
            Directory.CreateDirectory(Path.GetDirectoryName(caminho));
            // Grava num arquivo temporário e só então troca, para não deixar o arquivo pela metade.
            string temporario = caminho + "." + Guid.NewGuid().ToString("N") + ".tmp";
            try
            {
                using (FileStream arquivo = File.Create(temporario))
                    new XmlSerializer(typeof(Configuracoes)).Serialize(arquivo, Atual);
                // File.Replace needs the destination to exist, so the first save moves the
                // temporary file into place instead.
                if (File.Exists(caminho)) File.Replace(temporario, caminho, null);
                else File.Move(temporario, caminho);
            }
            finally
            {
                // The temporary file is only still here if writing or swapping threw; after a
                // successful Replace or Move it is gone.
                if (File.Exists(temporario)) File.Delete(temporario);
            }
        }
    }
}
