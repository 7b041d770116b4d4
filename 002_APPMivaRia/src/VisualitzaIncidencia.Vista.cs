/*
 * Builds the incident view page in code: a header with title and temperature block, a scrolling
 * list of label pairs, a framed editor for final observations, and a bottom button bar. The
 * loading modal and image popup are layered over them in an AbsoluteLayout. Every tap recognizer
 * created here calls OnTapItem, which tells elements apart by ClassId.
 */
using Xamarin.Forms;

namespace APP_MivaRia
{
    public partial class VisualitzaIncidencia : ContentPage
    {
        private UserControls.MenuSuperior MenuSuperior;
        /// <summary>
        /// lblRangoRegistro, lblTempRegistro and their container stackTemperaturas start hidden.
        /// </summary>
        private Label lblPlan, lblCap, lblTituloRegistro, lblSubTituloRegistro, lblRangoRegistro, lblTempRegistro, lblTituloObservacionesFin;
        private Label lblFechaIncidencia, lblFechaIncidenciaDesc, lblTipoIncidencia, lblTipoIncidenciaDesc, lblAccCorrectora, lblAccCorrectoraDesc;
        private Label lblObservaciones, lblObservacionesDesc, lblObservacionesFinales, lblObservacionesFinalesDesc, lblFechaCierre, lblFechaCierreDesc;
        private StackLayout stackTemperaturas, stackTitulo, stackFechaIncidencia, stackTipoIncidencia, stackAccCorrectora, stackObservaciones;
        private StackLayout stackObservacionesFin, stackFechaCierre, stackCerradas, StackFoto, StackCerrar, StackGuardar;
        /// <summary>
        /// ImgIncidenciaCerrada and ImgIncidencia both carry the ClassId "ImgIncidencia".
        /// </summary>
        private Image ImgIncidenciaCerrada, ImgIncidencia, BtnImgFoto;
        private ScrollView scrDatos;
        private UserControls.CustomEditor txtObservaciones;
        private Frame frameObservaciones;
        private UserControls.ModalCargando modalCargando;
        private UserControls.ModalImagen modalImagen;
        /// <summary>
        /// popup_imagen is added to the AbsoluteLayout last, so when visible it covers both the
        /// page and the loading modal.
        /// </summary>
        private ContentView popup_imagen;

        /// <summary>
        /// Builds the page in code; every tappable element routes to OnTapItem, distinguished
        /// by ClassId.
        /// </summary>
        private void InitializeComponent()
        {
            var estiloBotones = new Style(typeof(Image));
            estiloBotones.Setters.Add(new Setter { Property = VisualElement.HeightRequestProperty, Value = 25d });
            estiloBotones.Setters.Add(new Setter { Property = VisualElement.WidthRequestProperty, Value = 25d });

            TapGestureRecognizer CrearPulsacion()
            {
                var pulsacion = new TapGestureRecognizer();
                pulsacion.Tapped += OnTapItem;
                return pulsacion;
            }

            StackLayout CrearFila(out Label titulo, out Label descripcion)
            {
                titulo = new Label
                {
                    TextColor = Color.Black,
                    HorizontalOptions = LayoutOptions.Start,
                    VerticalOptions = LayoutOptions.Start,
                    Margin = new Thickness(25, 5, 0, 0),
                    VerticalTextAlignment = TextAlignment.Center,
                    FontAttributes = FontAttributes.Bold,
                    FontSize = 15
                };
                descripcion = new Label
                {
                    TextColor = Color.Black,
                    HorizontalOptions = LayoutOptions.StartAndExpand,
                    VerticalOptions = LayoutOptions.Start,
                    VerticalTextAlignment = TextAlignment.Start,
                    Margin = new Thickness(2, 5, 0, 0),
                    FontSize = 15,
                    LineBreakMode = LineBreakMode.TailTruncation
                };
                return new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    VerticalOptions = LayoutOptions.Start,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    Children = { titulo, descripcion }
                };
            }

            Image CrearImagenBoton(string classId)
            {
                return new Image
                {
                    ClassId = classId,
                    Style = estiloBotones,
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                    Margin = new Thickness(10, 0, 12, 0),
                    VerticalOptions = LayoutOptions.Center,
                    IsVisible = true
                };
            }

            StackLayout CrearBoton(string classId, Image imagen)
            {
                return new StackLayout
                {
                    ClassId = classId,
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                    VerticalOptions = LayoutOptions.Center,
                    Padding = new Thickness(8),
                    GestureRecognizers = { CrearPulsacion() },
                    Children = { imagen }
                };
            }

            // Cabecera
            MenuSuperior = new UserControls.MenuSuperior();

            lblPlan = new Label
            {
                VerticalOptions = LayoutOptions.StartAndExpand,
                HorizontalOptions = LayoutOptions.StartAndExpand,
                FontSize = 15,
                HorizontalTextAlignment = TextAlignment.Start,
                TextColor = Color.Black,
                FontAttributes = FontAttributes.Bold,
                MaxLines = 2,
                LineBreakMode = LineBreakMode.TailTruncation,
                Margin = new Thickness(12, 1, 0, 0)
            };
            lblCap = new Label
            {
                HorizontalOptions = LayoutOptions.StartAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                FontSize = 14,
                HorizontalTextAlignment = TextAlignment.Start,
                TextColor = Color.Black,
                FontAttributes = FontAttributes.Bold,
                MaxLines = 2,
                LineBreakMode = LineBreakMode.TailTruncation,
                Padding = new Thickness(0, 0, 3, 0),
                Margin = new Thickness(20, 0, 0, 0)
            };
            lblTituloRegistro = new Label
            {
                VerticalOptions = LayoutOptions.StartAndExpand,
                HorizontalOptions = LayoutOptions.StartAndExpand,
                FontSize = 14,
                HorizontalTextAlignment = TextAlignment.Start,
                TextColor = Color.Black,
                MaxLines = 1,
                LineBreakMode = LineBreakMode.TailTruncation,
                Margin = new Thickness(25, 2, 0, 0)
            };
            lblSubTituloRegistro = new Label
            {
                VerticalOptions = LayoutOptions.End,
                HorizontalOptions = LayoutOptions.StartAndExpand,
                FontSize = 14,
                HorizontalTextAlignment = TextAlignment.Start,
                TextColor = Color.Black,
                MaxLines = 1,
                LineBreakMode = LineBreakMode.TailTruncation,
                Margin = new Thickness(25, 0, 0, -3),
                Padding = new Thickness(0, 0, 3, 0)
            };
            var stackTextosTitulo = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Children = { lblPlan, lblCap, lblTituloRegistro, lblSubTituloRegistro }
            };

            lblRangoRegistro = new Label
            {
                VerticalOptions = LayoutOptions.End,
                HorizontalOptions = LayoutOptions.Center,
                FontSize = 13,
                HorizontalTextAlignment = TextAlignment.Center,
                TextColor = Color.Black,
                Margin = new Thickness(0, 2, 0, 0),
                IsVisible = false
            };
            lblTempRegistro = new Label
            {
                VerticalOptions = LayoutOptions.End,
                HorizontalOptions = LayoutOptions.Center,
                Margin = new Thickness(0, 0, 5, 0),
                FontSize = 13,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center,
                TextColor = Color.Red,
                IsVisible = false
            };
            stackTemperaturas = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Margin = new Thickness(0, 0, 5, 0),
                IsVisible = false,
                WidthRequest = 100,
                MinimumWidthRequest = 100,
                Children =
                {
                    new StackLayout { VerticalOptions = LayoutOptions.StartAndExpand },
                    lblRangoRegistro,
                    lblTempRegistro
                }
            };

            stackTitulo = new StackLayout
            {
                ClassId = "stackTitulo",
                Margin = new Thickness(10, 15, 10, 5),
                Padding = new Thickness(0, 0, 0, 5),
                Orientation = StackOrientation.Horizontal,
                BackgroundColor = Color.FromRgb(227, 227, 227),
                HeightRequest = 100,
                VerticalOptions = LayoutOptions.Start,
                MinimumHeightRequest = 100,
                IsVisible = true,
                Spacing = 0,
                GestureRecognizers = { CrearPulsacion() },
                Children = { stackTextosTitulo, stackTemperaturas }
            };

            var separador = new Label
            {
                HeightRequest = 1,
                BackgroundColor = Color.LightGray,
                Margin = new Thickness(12, 2, 12, 0)
            };

            // Datos de la incidencia
            stackFechaIncidencia = CrearFila(out lblFechaIncidencia, out lblFechaIncidenciaDesc);
            stackTipoIncidencia = CrearFila(out lblTipoIncidencia, out lblTipoIncidenciaDesc);
            stackAccCorrectora = CrearFila(out lblAccCorrectora, out lblAccCorrectoraDesc);
            stackObservaciones = CrearFila(out lblObservaciones, out lblObservacionesDesc);
            stackObservacionesFin = CrearFila(out lblObservacionesFinales, out lblObservacionesFinalesDesc);
            stackFechaCierre = CrearFila(out lblFechaCierre, out lblFechaCierreDesc);
            stackCerradas = new StackLayout { VerticalOptions = LayoutOptions.StartAndExpand };

            ImgIncidenciaCerrada = new Image
            {
                ClassId = "ImgIncidencia",
                HeightRequest = 60,
                WidthRequest = 100,
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.End,
                Margin = new Thickness(0, 0, 15, 15),
                IsVisible = false,
                GestureRecognizers = { CrearPulsacion() }
            };

            scrDatos = new ScrollView
            {
                Orientation = ScrollOrientation.Vertical,
                Content = new StackLayout
                {
                    Orientation = StackOrientation.Vertical,
                    Margin = new Thickness(10, 0, 10, 10),
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    Spacing = 0,
                    Children =
                    {
                        stackFechaIncidencia,
                        stackTipoIncidencia,
                        stackAccCorrectora,
                        stackObservaciones,
                        stackObservacionesFin,
                        stackFechaCierre,
                        stackCerradas,
                        ImgIncidenciaCerrada
                    }
                }
            };

            // Observaciones finales
            lblTituloObservacionesFin = new Label
            {
                Text = "Observaciones Finales",
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Start,
                Margin = new Thickness(0, 7, 0, 0)
            };
            txtObservaciones = new UserControls.CustomEditor
            {
                BackgroundColor = Color.White,
                Margin = new Thickness(12, 15, 12, 5),
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            txtObservaciones.SetValue(UserControls.CustomEditor.TipoProperty, "incidencia");
            ImgIncidencia = new Image
            {
                ClassId = "ImgIncidencia",
                HeightRequest = 60,
                WidthRequest = 100,
                HorizontalOptions = LayoutOptions.End,
                Margin = new Thickness(0, 0, 15, 15),
                VerticalOptions = LayoutOptions.End,
                IsVisible = false,
                GestureRecognizers = { CrearPulsacion() }
            };

            frameObservaciones = new Frame
            {
                BorderColor = Color.LightGray,
                MinimumHeightRequest = 150,
                Margin = new Thickness(17, 0, 17, 0),
                VerticalOptions = LayoutOptions.FillAndExpand,
                Padding = new Thickness(0),
                Content = new StackLayout
                {
                    Orientation = StackOrientation.Vertical,
                    Spacing = 0,
                    ClassId = "stackObservaciones",
                    GestureRecognizers = { CrearPulsacion() },
                    Children = { lblTituloObservacionesFin, txtObservaciones, ImgIncidencia }
                }
            };

            var stackCuerpo = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Spacing = 0,
                Children = { scrDatos, frameObservaciones }
            };

            // Botonera inferior
            var imgVolver = CrearImagenBoton("ImgVolver");
            imgVolver.Source = "volver_atras.png";
            var stackVolver = CrearBoton("StackVolver", imgVolver);

            BtnImgFoto = CrearImagenBoton("BtnImgFoto");
            BtnImgFoto.Source = "icono_imagen.png";
            StackFoto = CrearBoton("StackFoto", BtnImgFoto);

            var imgCerrar = CrearImagenBoton("ImgCerrar");
            imgCerrar.Source = "icono_candado.png";
            StackCerrar = CrearBoton("StackCerrar", imgCerrar);

            var imgGuardar = CrearImagenBoton("ImgGuardar");
            imgGuardar.Source = "Check.png";
            StackGuardar = CrearBoton("StackGuardar", imgGuardar);

            var stackBotones = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                BackgroundColor = Color.White,
                HeightRequest = 50,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.End,
                Children = { stackVolver, StackFoto, StackCerrar, StackGuardar }
            };

            var stackPrincipal = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                BackgroundColor = Color.White,
                Children = { MenuSuperior, stackTitulo, separador, stackCuerpo, stackBotones }
            };
            stackPrincipal.Resources.Add("Img_botones", estiloBotones);
            AbsoluteLayout.SetLayoutFlags(stackPrincipal, AbsoluteLayoutFlags.All);
            AbsoluteLayout.SetLayoutBounds(stackPrincipal, new Rectangle(0, 0, 1, 1));

            // Capas superpuestas
            modalCargando = new UserControls.ModalCargando();

            modalImagen = new UserControls.ModalImagen();
            popup_imagen = new ContentView
            {
                BackgroundColor = Color.FromRgba(128, 128, 128, 192),
                Padding = new Thickness(10, 0),
                IsVisible = false,
                GestureRecognizers = { CrearPulsacion() },
                Content = modalImagen
            };
            AbsoluteLayout.SetLayoutBounds(popup_imagen, new Rectangle(0, 0, 1, 1));
            AbsoluteLayout.SetLayoutFlags(popup_imagen, AbsoluteLayoutFlags.All);

            var contenedor = new AbsoluteLayout
            {
                VerticalOptions = LayoutOptions.Fill
            };
            contenedor.Children.Add(stackPrincipal);
            contenedor.Children.Add(modalCargando);
            contenedor.Children.Add(popup_imagen);

            Content = contenedor;
        }
    }
}
