using CalculadoraAcessivel.Ferramentas;

namespace CalculadoraAcessivel.Interface
{
    internal sealed class ItemFerramenta
    {
        public Ferramenta F;
        public bool ComCategoria;
        public override string ToString() { return ComCategoria ? F.Nome + " (" + F.Categoria + ")" : F.Nome; }
    }
}
