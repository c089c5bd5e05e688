/*
 * Wraps a Ferramenta for display in a list, showing its name alone or followed by its category in
 * parentheses.
 */
using CalculadoraAcessivel.Ferramentas;

namespace CalculadoraAcessivel.Interface
{
    internal sealed class ItemFerramenta
    {
        public Ferramenta Ferramenta;
        public bool ComCategoria;
        public override string ToString() { return ComCategoria ? Ferramenta.Nome + " (" + Ferramenta.Categoria + ")" : Ferramenta.Nome; }
    }
}
