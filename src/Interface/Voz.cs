/*
 * A static hub that sends messages to speech when it is active, otherwise to the notification
 * control, and copies them to Situacao when that is set. It keeps the last result for Repetir and
 * forwards control hints to the guided-help controller. Nothing happens until the static fields
 * are assigned.
 */
using System;
using System.Windows.Forms;
using FalaNativa;
using AjudaGuiada;

namespace CalculadoraAcessivel.Interface
{
    /// <summary>Ponte entre os componentes de fala/ajuda e o restante da interface.</summary>
    internal static class Voz
    {
        public static WinFormsSpeechController Fala;
        public static GuidedHelpController Ajuda;
        public static HelpNotificationControl Notificador;
        public static Action<string> Situacao;
        public static bool FalaAtiva { get { return Fala != null && Fala.SpeechActive; } }
        public static string UltimoResultado = "";

        public static void Anunciar(string texto) { Anunciar(texto, true); }

        public static void Anunciar(string texto, bool interromper)
        {
            // Blank text is dropped entirely, so Situacao does not receive it either.
            if (string.IsNullOrWhiteSpace(texto)) return;
            if (FalaAtiva) Fala.Say(texto, interromper);
            else if (Notificador != null && !Notificador.IsDisposed) { try { Notificador.Notify(texto, interromper, "CalculadoraAcessivel.Avisos"); } catch (Exception) { } }
            if (Situacao != null) Situacao(texto);
        }

        /// <summary>
        /// A null result is stored as empty, so Repetir then reports that there is nothing to
        /// repeat.
        /// </summary>
        public static void AnunciarResultado(string texto) { UltimoResultado = texto ?? ""; Anunciar(texto, true); }

        public static void Repetir()
        {
            if (string.IsNullOrEmpty(UltimoResultado)) { Anunciar("Ainda não há resultado para repetir."); return; }
            Anunciar(UltimoResultado);
        }

        public static void Dica(Control controle, string texto) { if (Ajuda != null && controle != null) Ajuda.SetHint(controle, texto); }
        /// <summary>
        /// The provider is handed to the help controller, so hint text can change with the state.
        /// </summary>
        public static void Dica(Control controle, Func<Control, string> fornecedor) { if (Ajuda != null && controle != null) Ajuda.SetHint(controle, fornecedor); }
    }
}
