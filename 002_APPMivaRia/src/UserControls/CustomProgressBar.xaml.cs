/*
 * Shows a titled, two-level progress display: a principal bar and a secondary bar, each with a
 * percentage label. Callers assign NumeroCargasPrincipales and NumeroCargasSecundarias, which
 * reset the private step counters, then call CargaPrincipalRealizada or CargaSecundariaRealizada
 * as each load finishes. Each call raises its counter, caps it at the total and turns it into a
 * fraction for the bar and label. A secondary step also moves the principal bar forward by its
 * share of the current principal slice. Label font sizes are derived from Variables.FontSizeGrid
 * when the control is built.
 */
using APP_MivaRia.Clases;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace APP_MivaRia.UserControls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CustomProgressBar : StackLayout
    {

        /// <summary>
        /// Its change callback is what keeps lblTitulo in step with the property;
        /// subtituloProperty's callback does the same for lblSubTitulo.
        /// </summary>
        public static readonly BindableProperty tituloProperty = BindableProperty.Create(propertyName: "titulo",
         returnType: typeof(string),
         declaringType: typeof(CustomProgressBar),
         propertyChanged: (b, o, n) => ((CustomProgressBar)b).lblTitulo.Text = (string)n);

        public static readonly BindableProperty subtituloProperty = BindableProperty.Create(propertyName: "subtitulo",
                  returnType: typeof(string),
                  declaringType: typeof(CustomProgressBar),
                  propertyChanged: (b, o, n) => ((CustomProgressBar)b).lblSubTitulo.Text = (string)n);

        public static readonly BindableProperty ProgresoPrincipalProperty = BindableProperty.Create(propertyName: "ProgresoPrincipal",
                  returnType: typeof(float),
                  declaringType: typeof(CustomProgressBar));

        public static readonly BindableProperty ProgresoSecundarioProperty = BindableProperty.Create(propertyName: "ProgresoSecundario",
                  returnType: typeof(float),
                  declaringType: typeof(CustomProgressBar));

        /// <summary>
        /// These have no change callback either, so the counter resets in the CLR setters below run
        /// only when code assigns through them, not through a binding or a direct SetValue call.
        /// </summary>
        public static readonly BindableProperty NumeroCargasPrincipalesProperty = BindableProperty.Create(propertyName: "NumeroCargasPrincipales",
                  returnType: typeof(int),
                  declaringType: typeof(CustomProgressBar));

        public static readonly BindableProperty NumeroCargasSecundariasProperty = BindableProperty.Create(propertyName: "NumeroCargasSecundarias",
                  returnType: typeof(int),
                  declaringType: typeof(CustomProgressBar));

        /// <summary>
        /// Completed-load counts; each is raised by its Carga...Realizada method, capped at its
        /// total, and set back to 0 when that total is assigned.
        /// </summary>
        int iNumeroCargaPrincipal = 0;
        int iNumeroCargaSecundaria = 0;

        public CustomProgressBar()
        {
            InitializeComponent();

            // All sizes come from one shared value: with FontSizeGrid 18, the title gets 18, the
            // percentages 15 and the subtitle 12.
            lblTitulo.FontSize = Variables.FontSizeGrid;
            lblPorcentajePrincipal.FontSize = Variables.FontSizeGrid - 3;
            lblPorcentajeSecundario.FontSize = Variables.FontSizeGrid - 3;
            lblSubTitulo.FontSize = Variables.FontSizeGrid - 6; ;
        }

        /// <summary>
        /// Example: with NumeroCargasPrincipales 4, the third call shows 3/4 = 0.75 on the
        /// principal bar; the cap keeps a fifth or later call at 1.0. The secondary counter is left
        /// unchanged.
        /// </summary>
        public void CargaPrincipalRealizada()
        {

            iNumeroCargaPrincipal++;

            if (iNumeroCargaPrincipal > NumeroCargasPrincipales)
            {

                iNumeroCargaPrincipal = NumeroCargasPrincipales;
            }

            float fResult = (float)iNumeroCargaPrincipal / (float)NumeroCargasPrincipales;

            PonProgresoPrincipal(fResult);

        }


        public void CargaSecundariaRealizada()
        {

            iNumeroCargaSecundaria++;

            if (iNumeroCargaSecundaria > NumeroCargasSecundarias)
            {

                iNumeroCargaSecundaria = NumeroCargasSecundarias;
            }

            float fPorcentaje = (float)iNumeroCargaSecundaria / (float)NumeroCargasSecundarias;

            PonProgresoSecundario(fPorcentaje);


            // Each principal load is a slice of 1/NumeroCargasPrincipales, and the secondary
            // fraction fills part of the next slice. Example: 4 principal and 5 secondary loads,
            // one principal and two secondary done gives 0.25 + 0.4 × 0.25 = 0.35. The next
            // principal call drops that share and shows 2/4 = 0.5.
            float fTrozo = 1.0f / NumeroCargasPrincipales;

            float fResult = (float)iNumeroCargaPrincipal / (float)NumeroCargasPrincipales + (fPorcentaje * fTrozo);

            PonProgresoPrincipal(fResult);

        }


        /// <summary>
        /// ProgressTo is not awaited, so the label shows the new percentage at once while the bar
        /// animates linearly over 200 ms.
        /// </summary>
        void PonProgresoPrincipal(float fResult)
        {
            // Progreso Principal 
            pbBarraProgresoPrincipal.ProgressTo(fResult, 200, Easing.Linear);
            lblPorcentajePrincipal.Text = fResult.ToString("P");

        }


        void PonProgresoSecundario(float fResult)
        {
            // Progreso Secundario 
            pbBarraProgresoSecundario.ProgressTo(fResult, 200, Easing.Linear);
            lblPorcentajeSecundario.Text = fResult.ToString("P");
        }



        /// <summary>
        /// The label follows the property however it is set, by this setter, markup or binding.
        /// </summary>
        public string titulo
        {

            set
            {
                this.SetValue(tituloProperty, value);

                lblTitulo.Text = titulo; //set

            }
            get
            {
                return (string)GetValue(tituloProperty);
            }
        }


        public string subtitulo
        {

            set
            {
                this.SetValue(subtituloProperty, value);

                lblSubTitulo.Text = subtitulo; //set

            }
            get
            {
                return (string)GetValue(subtituloProperty);
            }
        }

        /// <summary>
        /// Unlike titulo, the bar and label follow this only when the setter runs.
        /// </summary>
        public float ProgresoPrincipal
        {

            // Setting this leaves iNumeroCargaPrincipal alone, so the next completed load
            // recomputes the bar from the counter and replaces this value.
            set
            {
                this.SetValue(ProgresoPrincipalProperty, value);

                pbBarraProgresoPrincipal.ProgressTo(ProgresoPrincipal, 200, Easing.Linear);
                lblPorcentajePrincipal.Text = ProgresoPrincipal.ToString("P"); ;


            }
            get
            {
                return (float)GetValue(ProgresoPrincipalProperty);
            }
        }


        public float ProgresoSecundario
        {

            set
            {
                this.SetValue(ProgresoSecundarioProperty, value);

                pbBarraProgresoSecundario.ProgressTo(ProgresoSecundario, 200, Easing.Linear);
                lblPorcentajeSecundario.Text = ProgresoSecundario.ToString("P");



            }
            get
            {
                return (float)GetValue(ProgresoSecundarioProperty);
            }
        }


        public int NumeroCargasPrincipales
        {

            set
            {
                // Only the counter restarts; the principal bar and label keep their old value
                // until the next completed load.
                this.SetValue(NumeroCargasPrincipalesProperty, value);

                iNumeroCargaPrincipal = 0;


            }
            get
            {
                return (int)GetValue(NumeroCargasPrincipalesProperty);
            }
        }



        public int NumeroCargasSecundarias
        {

            set
            {
                // The secondary bar jumps to 0 without animation, while its percentage label keeps
                // the old text until the next secondary load.
                this.SetValue(NumeroCargasSecundariasProperty, value);

                pbBarraProgresoSecundario.Progress = 0;
                iNumeroCargaSecundaria = 0;

            }
            get
            {
                return (int)GetValue(NumeroCargasSecundariasProperty);
            }
        }




    }




}
