/*
 * Holds the result of one operation: a message, a status and child results, and renders it as a
 * Xamarin.Forms view. DevuelveVista builds a 60-unit-high row with a status icon and the message.
 * Under that row it adds each child, rendered by DevuelveVistaSecun, but only when this entry's
 * status is INCORRECTE. A tap on the view calls Click, which shows MissatgeSecundari in an alert
 * when it is not empty. ConteErrors checks a list for any INCORRECTE entry.
 */
using APP_MivaRia.Clases;
using System;
using System.Collections.Generic;
using Xamarin.Forms;

namespace APP_MivaRia.Objetos
{
    public class Cls_ResultatsOFFON
    {
        public string Missatge { get; set; }
        public string MissatgeSecundari { get; set; } = "";
        public E_CodiEstat Estat { get; set; }
        /// <summary>
        /// Created in the constructor and never null. Callers can add children but cannot replace
        /// the list.
        /// </summary>
        public List<Cls_ResultatsOFFON> llistaMissatgesSecundaris { get; private set; }
        public Cls_ResultatsOFFON()
        {
            llistaMissatgesSecundaris = new List<Cls_ResultatsOFFON>();
        }
        /// <summary>
        /// Builds a new view on each call, so repeated calls do not share controls.
        /// </summary>
        public View DevuelveVista()
        {
            StackLayout sklLayOut = new StackLayout()
            {
                VerticalOptions = LayoutOptions.Fill,
                Orientation = StackOrientation.Vertical,
                HorizontalOptions = LayoutOptions.Fill,
                Spacing = 0,
            };

            StackLayout stcTitol = new StackLayout()
            {
                HorizontalOptions = LayoutOptions.Fill,
                Orientation = StackOrientation.Horizontal,
                HeightRequest = 60
            };

            Label lblTitol = new Label
            {
                Text = Missatge,
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                VerticalTextAlignment = TextAlignment.Center,
                Padding = new Thickness(0, 0, 0, 0),
                FontSize = Variables.FontSizeGrid - 1,
                HorizontalTextAlignment = TextAlignment.Start,
                TextColor = Color.Black,
                LineBreakMode = LineBreakMode.TailTruncation,
                MaxLines = 3
            };

            // A 36-unit icon with 12-unit side margins takes 60 units of width before the label.
            Image imgEstado = new Image()
            {
                WidthRequest = 36,
                HeightRequest = 36,
                Margin = new Thickness(12, 17, 12, 17)
            };

            // A status outside these three cases leaves Source unset, so no icon appears.
            switch (Estat)
            {
                case E_CodiEstat.CORRECTE:
                    imgEstado.Source = "img_tickVerde.png";
                    break;
                case E_CodiEstat.AVIS:
                    imgEstado.Source = "icono_alerta.png";
                    break;
                case E_CodiEstat.INCORRECTE:
                    imgEstado.Source = "img_RedCross.png";
                    break;
            }

            stcTitol.Children.Add(imgEstado);
            stcTitol.Children.Add(lblTitol);

            sklLayOut.Children.Add(stcTitol);

            // The parent's Estat is tested, not the child's. Each child's own Estat only picks its
            // icon inside DevuelveVistaSecun.
            foreach (var secundari in llistaMissatgesSecundaris)
            {
                if (Estat == E_CodiEstat.INCORRECTE)
                {
                    View llinea = secundari.DevuelveVistaSecun();
                    sklLayOut.Children.Add(llinea);
                }
            }
            // The handler is attached to the whole block, child rows included, so tapping anywhere
            // shows this parent's MissatgeSecundari.
            var GestureRecognizer = new TapGestureRecognizer();
            GestureRecognizer.Tapped += Click;
            sklLayOut.GestureRecognizers.Add(GestureRecognizer);
            return sklLayOut;
        }

        /// <summary>
        /// A compact row for a child: indented 20 units, 34 high, with a 20-unit icon and at most
        /// two text lines. It adds no tap handler and does not render its own children, so nesting
        /// shows only one level.
        /// </summary>
        public View DevuelveVistaSecun()
        {
            StackLayout sklLayOut = new StackLayout()
            {
                VerticalOptions = LayoutOptions.Fill,
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.Fill,
                Margin = new Thickness(20, 0, 0, 0)
            };

            StackLayout stcTitol = new StackLayout()
            {
                HorizontalOptions = LayoutOptions.Fill,
                Orientation = StackOrientation.Horizontal,
                HeightRequest = 34
            };

            Label lblTitol = new Label
            {
                Text = Missatge,
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                VerticalTextAlignment = TextAlignment.Center,
                Padding = new Thickness(0, 0, 0, 0),
                FontSize = Variables.FontSizeGrid - 1,
                HorizontalTextAlignment = TextAlignment.Start,
                TextColor = Color.Black,
                LineBreakMode = LineBreakMode.TailTruncation,
                MaxLines = 2
            };

            Image imgEstado = new Image()
            {
                WidthRequest = 20,
                HeightRequest = 20,
                Margin = new Thickness(7, 7, 7, 7)
            };

            switch (Estat)
            {
                case E_CodiEstat.CORRECTE:
                    imgEstado.Source = "img_tickVerde.png";
                    break;
                case E_CodiEstat.AVIS:
                    imgEstado.Source = "icono_alerta.png";
                    break;
                case E_CodiEstat.INCORRECTE:
                    imgEstado.Source = "img_RedCross.png";
                    break;
            }

            stcTitol.Children.Add(imgEstado);
            stcTitol.Children.Add(lblTitol);

            sklLayOut.Children.Add(stcTitol);
            return sklLayOut;
        }

        /// <summary>
        /// async void, as an event handler must be. The catch swallows any alert failure, so no
        /// exception escapes to the UI thread.
        /// </summary>
        public async void Click(object sender, EventArgs e)
        {
            try
            {
                if (MissatgeSecundari != "" && MissatgeSecundari != null)
                {
                    // The title and button texts are looked up with Utils.Mensaje keys.
                    await Application.Current.MainPage.DisplayAlert(Utils.Mensaje("E_ErrorDatosWs"), MissatgeSecundari, Utils.Mensaje("T_OK"));
                }
            }
            catch (Exception) { }
        }
        /// <summary>
        /// Returns true at the first INCORRECTE entry and false for an empty list. Only top-level
        /// entries are checked, not their children.
        /// </summary>
        public static bool ConteErrors(IList<Cls_ResultatsOFFON> llista)
        {
            foreach (Cls_ResultatsOFFON res in llista)
            {
                if (res.Estat == E_CodiEstat.INCORRECTE)
                {
                    return true;
                }
            }
            return false;
        }
    }
}
