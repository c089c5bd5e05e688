/*
 * Defines the tools the calculator offers. Each Ferramenta holds a category, a name, a
 * description, an ordered array of Campo entries and a Calcular delegate that turns Entradas into
 * a Saida. Each Campo is built as a plain field (N), a free-text field (T) or a list of options
 * (O), and the panel uses that to choose a text box or a list for it.
 */
using System;

namespace CalculadoraAcessivel.Ferramentas
{
    /// <summary>Descrição de um campo digitável de uma ferramenta.</summary>
    public sealed class Campo
    {
        public string Rotulo = "", Dica = "", Padrao = "";
        /// <summary>
        /// When not null, the field is shown as a list and its selected index is used instead of
        /// typed text.
        /// </summary>
        public string[] Opcoes;
        /// <summary>
        /// Only changes the spoken hint: free fields are not told that they accept expressions.
        /// </summary>
        public bool Livre;

        public static Campo N(string rotulo, string dica) { return new Campo { Rotulo = rotulo, Dica = dica }; }
        public static Campo N(string rotulo, string dica, string padrao) { return new Campo { Rotulo = rotulo, Dica = dica, Padrao = padrao }; }
        public static Campo T(string rotulo, string dica) { return new Campo { Rotulo = rotulo, Dica = dica, Livre = true }; }
        public static Campo T(string rotulo, string dica, string padrao) { return new Campo { Rotulo = rotulo, Dica = dica, Livre = true, Padrao = padrao }; }
        public static Campo O(string rotulo, string dica, params string[] opcoes) { return new Campo { Rotulo = rotulo, Dica = dica, Opcoes = opcoes }; }
    }

    /// <summary>Uma ferramenta disponível na calculadora.</summary>
    public sealed class Ferramenta
    {
        public string Categoria = "", Nome = "", Descricao = "";
        public Campo[] Campos = new Campo[0];
        public bool UsaUnidade;
        public Func<Entradas, Saida> Calcular;

        public override string ToString() { return Nome; }
    }
}
