/*
 * Runs a stopwatch panel that is shown inside a ContentView parent. Inicialitza must run first,
 * since it sets the target label, the view to hide and the page name, and it starts the counters
 * from the target label's text. Play starts a one-second Device timer that counts up hores, minuts
 * and segons and redraws lblTiempo. Pause and stop set the shared stop flag, which ends that timer
 * on its next tick. Save copies the time to the target label, or clears it when the time is zero,
 * then hides the parent and lets the screen rotate again.
 */
using APP_MivaRia.Clases;
using APP_MivaRia.Interficies;
using System;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace APP_MivaRia.UserControls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ModalCronometro : StackLayout
    {
        /// <summary>
        /// These are the running counters: segons and minuts roll over at 60, while hores has no
        /// upper bound.
        /// </summary>
        private int hores;
        private int minuts;
        private int segons;
        private string sNomPagina;
        private Label lblDestino;
        private View vVistaEsconder;
        /// <summary>
        /// This is true while the stopwatch is not counting, so the first play starts a timer.
        /// OnTimerTick ends its timer as soon as it sees this set.
        /// </summary>
        bool stop = true;
        /// <summary>
        /// Each play adds one to this; only the timer that captured the current value keeps
        /// running.
        /// </summary>
        int iCrono = 0;

        public ModalCronometro()
        {
            InitializeComponent();
        }
        public void Inicialitza(string sNomPagina, Label lblDestino, View vVistaEsconder, string titol)
        {
            // The name is upper-cased so the check against "MENUREGISTRE" in OnSave ignores case.
            this.sNomPagina = sNomPagina.ToUpper();
            this.lblDestino = lblDestino;
            this.vVistaEsconder = vVistaEsconder;
            if (lblDestino.Text != null && lblDestino.Text != "")
            {
                this.lblTiempo.Text = lblDestino.Text;
            }
            else
            {
                this.lblTiempo.Text = "0:00:00";
            }
            // The counters go on from the time shown (h:mm:ss); any other text starts them at zero.
            string[] aTemps = (this.lblTiempo.Text + "::").Split(':');
            // For example, "1:05:30" plus "::" splits into 1, 05, 30, giving 1h 5m 30s; for "abc"
            // the failed parses leave all three at 0.
            int.TryParse(aTemps[0], out hores);
            int.TryParse(aTemps[1], out minuts);
            int.TryParse(aTemps[2], out segons);
            this.lblTitulo.Text = titol;
            this.lblTitulo.FontSize = Variables.FontSizeGrid;
            this.lblTiempo.FontSize = Variables.FontSizeGrid + 10;
        }
        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);
            // In landscape the parent gets an even 10 padding; in portrait the panel is pushed
            // down by 175 at the top.
            if (width > height)
            {
                ContentView cPadre = (ContentView)this.Parent;
                if (cPadre!=null)
                {
                    cPadre.Padding = new Thickness(10, 10, 10, 10);
                }
            }else
            {
                ContentView cPadre = (ContentView)this.Parent;
                if (cPadre != null)
                {
                    cPadre.Padding = new Thickness(10, 175, 10, 0);
                }
            }
        }
        private void ActualitzaText()
        {
            // Hours are not padded, but minutes and seconds take two digits, so 1, 5, 7 gives
            // "1:05:07"; OnSave compares against the "0:00:00" this produces.
            this.lblTiempo.Text = hores.ToString() + ":" + minuts.ToString("00") + ":" + segons.ToString("00");
        }
        private void OnCancel(object sender, EventArgs e)
        {
            ((ContentView)this.Parent).IsVisible = false;
            //Para poder volver a rotar de nuevo
            DependencyService.Get<IScreenOrientation>().EnableRotation();
        }
        private void OnSave(object sender, EventArgs e)
        {
            // A zero time counts as no value: the target label is emptied and hidden, and the
            // hidden view is shown again.
            if (lblTiempo.Text == "0:00:00")
            {
                lblDestino.IsVisible = false;
                lblDestino.Text = "";
                stop = true;
                vVistaEsconder.IsVisible = true;
                if (sNomPagina == "MENUREGISTRE")
                {
                    // The target label's ClassId holds the index into lRegistrosCapitulo;
                    // int.Parse throws if it is not a number.
                    Variables.lRegistrosCapitulo[int.Parse(lblDestino.ClassId)].ValorContingut = "";
                }
            }
            else
            {
                lblDestino.IsVisible = true;
                lblDestino.Text = lblTiempo.Text;
                vVistaEsconder.IsVisible = false;
                stop = true;
                if (sNomPagina == "MENUREGISTRE")
                {
                    Variables.lRegistrosCapitulo[int.Parse(lblDestino.ClassId)].ValorContingut = lblDestino.Text;
                }
            }
            ((ContentView)this.Parent).IsVisible = false; //Amagam el grid i posam el resultat

            //Para poder volver a rotar de nuevo
            DependencyService.Get<IScreenOrientation>().EnableRotation();
            DependencyService.Get<IKeyboardHelper>().HideKeyBoard();
        }
        private void OnPlay(object sender, EventArgs e)
        {
            // Pressing play while the stopwatch is already running does nothing.
            if (stop)
            {
                stop = false;
                // StartTimer keeps calling OnTimerTick every second while it returns true. Each
                // play starts a new timer and ends the one before, which after a pause may not
                // have ticked yet.
                int iEste = ++iCrono;
                Device.StartTimer(TimeSpan.FromSeconds(1), () => { return iEste == iCrono && OnTimerTick(); });
            }
        }

        private void OnPause(object sender, EventArgs args)
        {
            // The counters are kept, so the next play carries on from the same time.
            stop = true;
        }

        private void OnStop(object sender, EventArgs args)
        {
            // Stop zeroes and redraws only the panel; the target label changes only on save.
            stop = true;
            hores = 0;
            segons = 0;
            minuts = 0;
            ActualitzaText();
        }
        private bool OnTimerTick()
        {
            if (stop)
            {
                // Returning false ends the Device timer for good.
                return false;
            }

            segons++;

            // For example, 0:59:59 becomes 1:00:00 once both carries happen.
            if (segons == 60)
            {
                minuts++;
                segons = 0;

                if (minuts == 60)
                {
                    hores++;
                    minuts = 0;
                }
            }

            ActualitzaText();

            // run again
            return true;
        }
    }
}
