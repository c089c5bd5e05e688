using System;
using System.IO;

namespace CalculadoraAcessivel.Interface
{
    /// <summary>
    /// Onde ficam os arquivos do programa. Como pode estar num pendrive, não pode exigir que uma instalação
    /// tenha acontecido no computador onde ele for aberto.
    /// No modo portátil (um arquivo "portatil.ini" ao lado do programa) tudo fica nele;
    /// por padrão, a configuração vai para a pasta de dados do Windows do usuário. Se a pasta do
    /// programa não puder ser escrita (numa instalação comum em Arquivos de Programas, p.ex.),
    /// cai para os dados do usuário.
    /// </summary>
    internal static class Pastas
    {
        /// <summary>
        /// Resolved once and reused for the whole run; creating or removing portatil.ini afterwards
        /// doesn't move the folder until restart.
        /// </summary>
        private static string dados;

        /// <summary>Onde o programa está, com a barra no fim.</summary>
        public static string Programa { get { return AppDomain.CurrentDomain.BaseDirectory; } }

        /// <summary>
        /// Checked on the disk at every access, unlike Dados.
        /// </summary>
        public static bool Portatil { get { return File.Exists(Path.Combine(Programa, "portatil.ini")); } }

        /// <summary>Pasta para configurações e memórias; criada sob demanda.</summary>
        public static string Dados
        {
            get
            {
                if (dados != null) return dados;
                if (Portatil)
                {
                    try
                    {
                        string pasta = Path.Combine(Programa, "dados");
                        Directory.CreateDirectory(pasta);
                        // CreateDirectory não falha se o diretório já existir; escrever é que
                        // falha em pasta sem permissão.
                        // Escreve e apaga um arquivo de teste para validar a permissão.
                        string teste = Path.Combine(pasta, ".teste");
                        // Any failure here, including the delete, drops to the user folder below.
                        File.WriteAllText(teste, "");
                        File.Delete(teste);
                        dados = pasta;
                        return dados;
                    }
                    catch (Exception) { /* sem permissão: usa os dados do usuário */ }
                }
                // Reached when not portable or when the portable folder can't be written.
                string pastaUsuario = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "CalculadoraAcessivel");
                Directory.CreateDirectory(pastaUsuario);
                dados = pastaUsuario;
                return dados;
            }
        }

        /// <summary>
        /// Goes through Dados, so the first call creates the data folder.
        /// </summary>
        public static string Arquivo(string nome) { return Path.Combine(Dados, nome); }

        /// <summary>Para documentos que acompanham o programa: ficam ao lado dele.</summary>
        public static string Documento(string nome) { return Path.Combine(Programa, nome); }
    }
}
