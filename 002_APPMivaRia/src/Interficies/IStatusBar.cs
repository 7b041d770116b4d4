namespace APP_MivaRia.Interficies
{
    /*
    interficie que es llençada cuan obrim o tanquem la status bar que es la franja superior de orologi notificacions i bateria
    */
    public interface IStatusBar
    {
        /// <summary>
        /// HideStatusBar and ShowStatusBar form a pair; callers should restore the bar after hiding
        /// it.
        /// </summary>
        void HideStatusBar();
        void ShowStatusBar();
    }
}
