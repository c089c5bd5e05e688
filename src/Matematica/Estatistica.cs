/*
 * Computes the sum, mean, median, modes, variance and Tukey quartiles of a list of Valor, using
 * Valor arithmetic throughout. The measures based on order work on a sorted copy made by Ordenar,
 * so the caller's list keeps its order. Mean and variance divide by counts turned into Valor with
 * Valor.De. Soma returns zero for an empty list, while every other measure throws ErroCalculo on
 * an empty list.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace CalculadoraAcessivel.Matematica
{
    /// <summary>Estatística básica de um conjunto de valores, com aritmética exata.</summary>
    public static class Estatistica
    {
        public static Valor Soma(List<Valor> dados)
        {
            var soma = Valor.Zero;
            foreach (var v in dados)
                soma = Valor.Somar(soma, v);
            return soma;
        }

        public static Valor Media(List<Valor> dados)
        {
            if (dados.Count == 0)
                throw new ErroCalculo("Informe pelo menos um valor.");
            return Valor.Dividir(Soma(dados), Valor.De(dados.Count));
        }

        public static List<Valor> Ordenar(List<Valor> dados)
        {
            // A copy is sorted with Valor.Comparar, so the input list is not reordered.
            var copia = new List<Valor>(dados);
            copia.Sort(Valor.Comparar);
            return copia;
        }

        public static Valor Mediana(List<Valor> dados)
        {
            if (dados.Count == 0)
                throw new ErroCalculo("Informe pelo menos um valor.");
            var ord = Ordenar(dados);
            int n = ord.Count;
            // With 5 values the median is index 2. With 4 values it is the average of indexes 1
            // and 2.
            if (n % 2 == 1)
                return ord[n / 2];
            return Valor.Dividir(Valor.Somar(ord[n / 2 - 1], ord[n / 2]), Valor.De(2));
        }

        /// <summary>Valores mais repetidos (pode haver mais de um). Vazio se nada se repete.</summary>
        public static List<Valor> Modas(List<Valor> dados)
        {
            if (dados.Count == 0)
                throw new ErroCalculo("Informe pelo menos um valor.");
            // Sorting places equal values next to each other, so each run of values that compare
            // as 0 becomes one (value, count) group. For example, [3,1,3,2,1] sorts to [1,1,2,3,3]
            // and gives (1,2),(2,1),(3,2), so the modes are [1,3].
            var ord = Ordenar(dados);
            var grupos = new List<KeyValuePair<Valor, int>>();
            foreach (var v in ord)
            {
                if (grupos.Count > 0 && Valor.Comparar(grupos[grupos.Count - 1].Key, v) == 0)
                    grupos[grupos.Count - 1] = new KeyValuePair<Valor, int>(
                        grupos[grupos.Count - 1].Key, grupos[grupos.Count - 1].Value + 1);
                else
                    grupos.Add(new KeyValuePair<Valor, int>(v, 1));
            }
            int maxRep = grupos.Max(p => p.Value);
            var modas = new List<Valor>();
            // When the highest count is 1, nothing repeats and the list of modes stays empty.
            if (maxRep > 1)
                foreach (var par in grupos)
                    if (par.Value == maxRep)
                        modas.Add(par.Key);
            return modas;
        }

        public static Valor Moda(List<Valor> dados)
        {
            var modas = Modas(dados);
            if (modas.Count == 0)
                throw new ErroCalculo("Nenhum valor se repete: a lista não tem moda.");
            if (modas.Count > 1)
                throw new ErroCalculo("A lista tem mais de uma moda (" +
                    string.Join("; ", modas.Select(m => Formatacao.Numero(m)).ToArray()) +
                    "). Use a ferramenta Estatística do modo científico para ver todas.");
            return modas[0];
        }

        public static Valor Variancia(List<Valor> dados, bool amostral)
        {
            int n = dados.Count;
            if (n == 0)
                throw new ErroCalculo("Informe pelo menos um valor.");
            if (amostral && n < 2)
                throw new ErroCalculo("A variância amostral precisa de pelo menos dois valores.");
            var media = Media(dados);
            var soma = Valor.Zero;
            foreach (var v in dados)
            {
                var desvio = Valor.Subtrair(v, media);
                soma = Valor.Somar(soma, Valor.Multiplicar(desvio, desvio));
            }
            // For [2,4] the mean is 3 and the sum of squared deviations is 2. The population
            // variance is 2/2 = 1, and the sample variance is 2/1 = 2.
            return Valor.Dividir(soma, Valor.De(amostral ? n - 1 : n));
        }

        /// <summary>Quartil 1 (qual = 1) ou 3 (qual = 3), pela regra de Tukey.</summary>
        public static Valor Quartil(List<Valor> dados, int qual)
        {
            var ord = Ordenar(dados);
            int n = ord.Count;
            if (n == 0)
                throw new ErroCalculo("Informe pelo menos um valor.");
            // A single value is returned as both Q1 and Q3.
            if (n < 2)
                return ord[0];
            // Q1 takes the first n/2 values and Q3 the last n/2, so the middle value is left out
            // when n is odd. For [1,2,3,4,5], Q1 is the median of [1,2], which is 3/2, and Q3 is
            // the median of [4,5], which is 9/2. Any value of qual other than 1 is treated as 3.
            var metade = qual == 1 ? ord.GetRange(0, n / 2) : ord.GetRange((n + 1) / 2, n / 2);
            return Mediana(metade);
        }
    }
}
