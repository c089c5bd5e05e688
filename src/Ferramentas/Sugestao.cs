/*
 * Carries the name of a suggested tool and the values to offer with it after a result; Opcoes
 * starts empty and the constructor does not set it.
 */
using System.Numerics;
using System.Windows.Forms;
using CalculadoraAcessivel.Matematica;

namespace CalculadoraAcessivel.Ferramentas
{
    /// <summary>Uma sugestão de outra ferramenta, oferecida depois do resultado.</summary>
    public sealed class Sugestao
    {
        public string Ferramenta = "";
        public string[] Valores = new string[0];
        public int[] Opcoes = new int[0];

        /// <summary>
        /// Because of params, callers can list values inline; passing none gives an empty array.
        /// </summary>
        public Sugestao(string ferramenta, params string[] valores)
        {
            Ferramenta = ferramenta; Valores = valores;
        }
    }
}
