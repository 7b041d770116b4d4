/*
 * A numeric keypad that builds a number as text in resultText from digit, comma and sign buttons,
 * then hands that text to the page held in PagRet. The bindable property setters copy title,
 * subtitle and range into their labels, and hide the sign button when sinSigno is true. OnSave
 * tidies the text, calls PosaNumCalculadora on a MenuRegistre or MenuRegistreStandBy return page,
 * then hides the parent ContentView and re-enables screen rotation. OnCancel only hides and
 * re-enables rotation. The parent must be a ContentView.
 */
using System;
using APP_MivaRia.Interficies;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace APP_MivaRia.UserControls
{
	/// <summary>
	/// Teclat numèric de la Calculadora
	/// </summary>
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class TecladoNumerico : StackLayout
    {
        #region Bindable Properties
        /// <summary>
        /// Títol del Capítol.
        /// </summary>
        public static readonly BindableProperty TituloProperty = BindableProperty.Create("Titulo", typeof(string), typeof(TecladoNumerico), null, BindingMode.TwoWay);
		public string Titulo
        {
            get
            {
                return (string)GetValue(TituloProperty);
            }
            set
            {
                SetValue(TituloProperty, value);
                lbltituloreg.Text = Titulo;
				// Assigning a title also clears the typed value, so each new title starts with an
				// empty entry.
				resultText.Text = "";
			}
        }

		/// <summary>
		/// Subtítul del Capítol.
		/// </summary>
		public static readonly BindableProperty SubTituloProperty = BindableProperty.Create("SubTitulo", typeof(string), typeof(TecladoNumerico), null, BindingMode.TwoWay);
		public string SubTitulo
		{
			get
			{
				return (string)GetValue(SubTituloProperty);
			}
			set
			{
				SetValue(SubTituloProperty, value);
				lblsubTituloReg.Text = SubTitulo;
				// A null or empty subtitle hides its label instead of showing a blank line.
				if (SubTitulo == "" || SubTitulo == null)
				{
					lblsubTituloReg.IsVisible = false;
				}
				else
				{
					lblsubTituloReg.IsVisible = true;
				}
			}
		}

		/// <summary>
		/// Número mínim del Rang.
		/// </summary>
		public static readonly BindableProperty RangoMinimoProperty = BindableProperty.Create("RangoMinimo", typeof(double), typeof(TecladoNumerico), null, BindingMode.TwoWay);
        public double RangoMinimo
        {
            get { return (double)GetValue(RangoMinimoProperty); }
            set
            {
                SetValue(RangoMinimoProperty, value);
                // The range label is filled only when the bounds differ. For example, 0 and 100
                // give "( 0 )  sep  ( 100 )", where sep is the text from
                // Utils.Mensaje("I_SepRango"). Both range setters rebuild the same text, so it is
                // correct whichever bound is set last.
                if (RangoMinimo != RangoMaximo)
                {
                    lblrangoreg.Text = "( " + RangoMinimo.ToString() + " )  " + APP_MivaRia.Clases.Utils.Mensaje("I_SepRango") + "  ( " + RangoMaximo.ToString() + " )";
                }
                else
                {
                    lblrangoreg.Text = "";
                }
            }
        }

        /// <summary>
        /// Número màxim del Rang.
        /// </summary>
        public static readonly BindableProperty RangoMaximoProperty = BindableProperty.Create("RangoMaximo", typeof(double), typeof(TecladoNumerico), null, BindingMode.TwoWay);
        public double RangoMaximo
        {
            get { return (double)GetValue(RangoMaximoProperty); }
            set
            {
                SetValue(RangoMaximoProperty, value);
                // Same rule as in RangoMinimo: equal bounds leave the label empty.
                if (RangoMinimo != RangoMaximo)
                {
                    lblrangoreg.Text = "( " + RangoMinimo.ToString() + " )  " + APP_MivaRia.Clases.Utils.Mensaje("I_SepRango") + "  ( " + RangoMaximo.ToString() + " )";
                }
                else
                {
                    lblrangoreg.Text = "";
                }
                }
        }

		/// <summary>
		/// Pàgina on ha de retornar el valor del teclat.
		/// </summary>
        public static readonly BindableProperty PagRetProperty = BindableProperty.Create("PagRet", typeof(Page), typeof(TecladoNumerico), null, BindingMode.TwoWay);
        public Page PagRet
        {
            get
            {
                return (Page)GetValue(PagRetProperty);
            }
            set
            {
                SetValue(PagRetProperty, value);
                // OnSave reads this cached copy. It is assigned only in this setter.
                pPaginaRetorno = PagRet;
            }
        }

		/// <summary>
		/// Indica si es mostra el boto del signe o no. 
		/// </summary>
		public static readonly BindableProperty sinSignoProperty = BindableProperty.Create("sinSigno", typeof(bool), typeof(TecladoNumerico), null, BindingMode.TwoWay);
		public bool sinSigno
		{
			get
			{
				return (bool)GetValue(sinSignoProperty);
			}
			set
			{
				SetValue(sinSignoProperty, value);
				// True hides the ± button, so only non-negative values can be typed.
				if (sinSigno)
				{
					btnSigno.IsVisible = false;
				}
				else
				{
					btnSigno.IsVisible = true;
				}
			}
		}
		#endregion

		#region Variables
		private Page pPaginaRetorno;
		#endregion

		#region Constructor
		public TecladoNumerico()
        {
            InitializeComponent();
            // Starts the control with an empty display.
            OnClear(this, null);
			lbltituloreg.FontSize = APP_MivaRia.Clases.Variables.FontSizeGrid;
			lblsubTituloReg.FontSize = APP_MivaRia.Clases.Variables.FontSizeGrid;
			lblrangoreg.FontSize = APP_MivaRia.Clases.Variables.FontSizeGrid - 1;
		}
		#endregion

		#region Events
		void OnSelectNumber(object sender, EventArgs e)
        {
            var button = (Button)sender;
            // A lone "0" is replaced rather than extended, so pressing 5 gives "5", not "05". "0,"
            // is kept because it is not exactly "0".
            if(resultText.Text == "0") { resultText.Text = ""; }
            resultText.Text += button.Text;
        }

        void OnClear(object sender, EventArgs e)
        {
			resultText.Text = ""; 
        }

        void OnSelectOperator(object sender, EventArgs e)
        {
            var op = ((Button)sender).Text;

            switch (op) {
				case ",":

					// Allows at most one comma. An empty entry becomes "0," and a lone minus
					// becomes "-0,", so the text never begins with a bare comma.
					if (!resultText.Text.Contains(","))
					{
						if (resultText.Text == "")
						{
							resultText.Text = "0";
						}
						else if (resultText.Text == "-")
						{
							resultText.Text = "-0";
						}

						resultText.Text += ",";
					}
					break;
				case "±":

					// Toggles the sign by dropping the first character, where the else branch
					// places the minus. For example, "-12" becomes "12" and "12" becomes "-12".
					if (resultText.Text.Contains("-"))
					{
						resultText.Text = resultText.Text.Substring(1, resultText.Text.Length - 1);
					}
					else
					{
						resultText.Text = "-" + resultText.Text;
					}

					break;
			}
        }

		private void OnSave(object sender, EventArgs e)
		{
			// The keypad is closed by hiding this parent container, not the keypad itself.
			ContentView pMaster = (ContentView)this.Parent;
            // Removes incomplete endings before the value is handed over. A lone "-" becomes
            // empty, and "12," becomes "12".
            if(resultText.Text == "-") { resultText.Text = ""; }
            if (resultText.Text.EndsWith(","))
			{
				resultText.Text = resultText.Text.Substring(0, resultText.Text.Length - 1);
			}
			// The check compares exact types, so subclasses are not matched. Any other page
			// receives nothing, but the keypad still closes below.
			if (pPaginaRetorno.GetType() == typeof(MenuRegistre))
			{
				((MenuRegistre)pPaginaRetorno).PosaNumCalculadora(resultText.Text);
			}
			else if (pPaginaRetorno.GetType() == typeof(MenuRegistreStandBy))
			{
				((MenuRegistreStandBy)pPaginaRetorno).PosaNumCalculadora(resultText.Text);
			}

			pMaster.IsVisible = false;
			// Rotation is re-enabled through the platform IScreenOrientation service on both save
			// and cancel.
			DependencyService.Get<IScreenOrientation>().EnableRotation();
		}

		private void OnCancel(object sender, EventArgs e)
		{
			ContentView pMaster = (ContentView)this.Parent;
			pMaster.IsVisible = false;
			DependencyService.Get<IScreenOrientation>().EnableRotation();
        }

		private void OnRemove(object sender, EventArgs e)
        {
			// Backspace removes the last character and does nothing on an empty display.
			if (resultText.Text.Length > 0){resultText.Text =resultText.Text.Substring(0, resultText.Text.Length - 1);}
        }

        private void OnNothing(object sender, EventArgs e)
        {
            
        }
		#endregion
	}
}
