/*
 * Holds one calculator history entry, pairing an expression with its result and showing them as
 * text in the form "expression = result".
 */
namespace CalculadoraAcessivel.Interface
{
    using global::System;
    using global::System.Collections.Generic;
    using global::System.Drawing;
    using global::System.Drawing.Drawing2D;
    using global::System.Runtime.InteropServices;
    using global::System.Windows.Forms;
    internal sealed class ItemHistorico
    {
        public string Expressao = "";
        public string Resultado = "";

        public override string ToString()
        {
            return Expressao + " = " + Resultado;
        }
    }
}
