/*
 * Declares the token categories, ending with an end marker, and three angle units.
 */
namespace CalculadoraAcessivel.Matematica
{
    public enum TipoToken
    {
        Numero,
        Nome,
        Operador,
        Abre,
        Fecha,
        Separador,
        Fim
    }

    public enum UnidadeAngulo
    {
        Graus,
        Radianos,
        Grados
    }
}
