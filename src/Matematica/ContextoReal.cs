/*
 * Holds the mutable state of real-number evaluation (angle unit, last answer, memory, variables,
 * random source) and names an angle unit in Portuguese.
 */
using System;
using System.Collections.Generic;

namespace CalculadoraAcessivel.Matematica
{
    public sealed class ContextoReal
    {
        public UnidadeAngulo Angulo;
        public Valor Ans = Valor.Zero;
        public Valor Memoria = Valor.Zero;
        public readonly Dictionary<string, Valor> Variaveis = new Dictionary<string, Valor>();
        public Random Sorteio = new Random();

        public static string NomeAngulo(UnidadeAngulo u)
        {
            switch (u)
            {
                case UnidadeAngulo.Radianos: return "radianos";
                case UnidadeAngulo.Graus: return "graus";
                // Every unit other than radians and degrees maps to grados.
                default: return "grados";
            }
        }
    }
}
