/*
 * Nodes of the expression tree: each one keeps its Posicao. Numbers keep their Token, names and
 * calls keep the name (calls also keep their arguments), and unary, postfix and binary nodes keep
 * the operator text and their operands.
 */
using System.Collections.Generic;
using System.Numerics;

namespace CalculadoraAcessivel.Matematica
{
    /// <summary>Nó da árvore da expressão; guarda a posição do trecho no texto digitado.</summary>
    public abstract class No
    {
        public int Posicao;
    }
    public sealed class NoNumero : No { public Token Token; }
    public sealed class NoNome : No { public string Nome; }
    public sealed class NoChamada : No { public string Nome; public List<No> Argumentos = new List<No>(); }
    public sealed class NoUnario : No { public string Operador; public No Operando; }
    public sealed class NoPosfixo : No { public string Operador; public No Operando; }
    public sealed class NoBinario : No { public string Operador; public No Esquerda, Direita; }
}
