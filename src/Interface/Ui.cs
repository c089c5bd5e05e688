/*
 * Factory helpers give each control an accessible name, anchoring and margins, and they place
 * controls in a single-column table in tab order. Read-only boxes store their desired line count
 * in Tag, and AjustarAlturas later turns it into a pixel height from the current font.
 */
using System.Drawing;
using System.Windows.Forms;

namespace CalculadoraAcessivel.Interface
{
    /// <summary>Auxiliares para montar controles acessíveis via código.</summary>
    internal static class Ui
    {
        public static Label Rotulo(string texto)
        {
            // With mnemonics on, an ampersand in the text marks the Alt access key.
            return new Label { Text = texto, AutoSize = true, Margin = new Padding(3, 10, 3, 2), UseMnemonic = true };
        }

        public static TextBox Campo(string nomeAcessivel)
        {
            return new TextBox { AccessibleName = nomeAcessivel, Anchor = AnchorStyles.Left | AnchorStyles.Right, Margin = new Padding(3, 2, 3, 4) };
        }

        public static TextBox CaixaLeitura(string nomeAcessivel, int linhas)
        {
            // Tag holds the number of visible lines, which AjustarAlturas turns into a height.
            return new TextBox
            {
                AccessibleName = nomeAcessivel,
                ReadOnly = true,
                Multiline = true,
                ScrollBars = ScrollBars.Vertical,
                Anchor = AnchorStyles.Left | AnchorStyles.Right,
                WordWrap = true,
                Margin = new Padding(3, 2, 3, 4),
                BackColor = SystemColors.Window,
                ForeColor = SystemColors.WindowText,
                Tag = linhas
            };
        }

        /// <summary>
        /// DropDownList lets the user only pick existing items, never type text.
        /// </summary>
        public static ComboBox Escolha(string nomeAcessivel)
        {
            return new ComboBox
            {
                AccessibleName = nomeAcessivel,
                DropDownStyle = ComboBoxStyle.DropDownList,
                Anchor = AnchorStyles.Left | AnchorStyles.Right,
                Margin = new Padding(3, 2, 3, 4)
            };
        }

        public static Button Botao(string texto, string nomeAcessivel)
        {
            return new Button
            {
                Text = texto,
                AccessibleName = nomeAcessivel,
                AutoSize = true,
                AutoSizeMode = AutoSizeMode.GrowAndShrink,
                Padding = new Padding(8, 3, 8, 3),
                Margin = new Padding(3, 4, 3, 4),
                UseMnemonic = true
            };
        }

        public static TableLayoutPanel Coluna()
        {
            return new TableLayoutPanel
            {
                ColumnCount = 1,
                Dock = DockStyle.Top,
                AutoSize = true,
                AutoSizeMode = AutoSizeMode.GrowAndShrink,
                Padding = new Padding(6),
                ColumnStyles = { new ColumnStyle(SizeType.Percent, 100) }
            };
        }

        /// <summary>
        /// Adds the control in a new auto-sized row at the bottom. TabIndex becomes the control
        /// count after adding, so the third control added gets 3 and tab order follows insertion
        /// order.
        /// </summary>
        public static void Adicionar(TableLayoutPanel coluna, Control c)
        {
            coluna.RowCount++;
            coluna.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            coluna.Controls.Add(c, 0, coluna.RowCount - 1);
            c.TabIndex = coluna.Controls.Count;
        }

        public static FlowLayoutPanel Linha()
        {
            return new FlowLayoutPanel
            {
                AutoSize = true,
                AutoSizeMode = AutoSizeMode.GrowAndShrink,
                WrapContents = true,
                FlowDirection = FlowDirection.LeftToRight,
                Margin = new Padding(0),
                Anchor = AnchorStyles.Left | AnchorStyles.Right
            };
        }

        /// <summary>
        /// Walks the control tree recursively. Each multiline box with an int Tag gets line height
        /// × lines + 10, so 9 lines at 16 px give 154. The height is fixed from the font at call
        /// time and must be recomputed after a font change.
        /// </summary>
        public static void AjustarAlturas(Control raiz)
        {
            foreach (Control c in raiz.Controls)
            {
                var tb = c as TextBox;
                if (tb != null && tb.Multiline && tb.Tag is int)
                    tb.Height = (int)(tb.Font.GetHeight() * (int)tb.Tag) + 10;
                if (c.HasChildren) AjustarAlturas(c);
            }
        }
    }
}
