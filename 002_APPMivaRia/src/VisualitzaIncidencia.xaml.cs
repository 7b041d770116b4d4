/*
 * Shows one incidence record on a page and, while the record is still open, lets the user edit its
 * final notes, view its image, save it or close it. The constructor stores the plan, chapter,
 * chapter type and record. Inicialitzar then either uses the record as it is when offline, or asks
 * Utils.CargaIncidencia for it when online, before CargaDatos fills the labels. CargaDatos chooses
 * a read-only layout when sii_estat is "T" and an editable one otherwise. Evento_Pulsar routes
 * taps by StyleId, and its save and close actions copy the edited notes into Inc_Obs2 before
 * calling Utils.GuardaIncidencia. OnBackButtonPressed closes the image popup or leaves the page,
 * asking first when the record is still open.
 */
using System;
using System.IO;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using APP_MivaRia.Clases;
using Xamarin.Essentials;
using APP_MivaRia.UserControls;
using Rg.Plugins.Popup.Extensions;

namespace APP_MivaRia
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class VisualitzaIncidencia : ContentPage
    {
        /// <summary>
        /// The record shown and edited here. GUARDAR and CERRAR change it in place and pass it to
        /// Utils.GuardaIncidencia.
        /// </summary>
        private Clases.Cls_ConsultaIncidencia Incidencia;
        /// <summary>
        /// Plan and chapter codes identify the record when it is loaded online and when it is
        /// saved. Their descriptions fill the header labels.
        /// </summary>
        private Clases.Cls_StrCodigo_Descripcion oPlan;
        private Clases.Cls_StrCodigo_Descripcion oCapitulo;
        /// <summary>
        /// Passed unchanged to Utils.CargaIncidencia when loading online.
        /// </summary>
        private string sTipoCap;
        private string sImagen;
        /// <summary>
        /// Set by the first back press and cleared by a timer, so further back presses inside that
        /// window are ignored.
        /// </summary>
        private Boolean FlagSalir;

        public VisualitzaIncidencia(Clases.Cls_StrCodigo_Descripcion Plan, Clases.Cls_StrCodigo_Descripcion Capitulo, string sTipoCap, Clases.Cls_ConsultaIncidencia Incidencia)
        {
            InitializeComponent();
            this.Incidencia = Incidencia;
            this.oPlan = Plan;
            this.sTipoCap = sTipoCap;
            this.oCapitulo = Capitulo;
            // Inicialitzar is async void, so the constructor returns before any online load
            // finishes. The page appears with the loading modal shown and fills its labels later.
            Inicialitzar();
        }
        private async void Inicialitzar()
        {
            NavigationPage.SetHasNavigationBar(this, false);

            // The loading modal stays visible for the whole load and is hidden at the end whether
            // or not data was loaded.
            modalCargando.Text = Utils.Mensaje("T_AbrirIncidencia");
            modalCargando.IsVisible = true;
            if (Variables.Conexion == E_Conexion.OFFLINE)
            {
                // CargaDatos reads the reading and its range from Variables.oIncidencia, so the
                // offline path points it at this record first.
                Variables.oIncidencia = this.Incidencia;
                CargaDatos();
            }
            else
            {
                // When this returns false, CargaDatos is never called, the labels stay unfilled
                // and only the modal is hidden.
                if (await Utils.CargaIncidencia(oPlan.Codigo, oCapitulo.Codigo, Incidencia.sppi_cod.ToString(), Incidencia.Item_Cod.ToString(), sTipoCap, Incidencia.multiId.ToString(), Incidencia.Inc_Fecha))
                {
                    CargaDatos();
                }

            }
            modalCargando.IsVisible = false;
        }
        /// <summary>
        /// Fills the page from the record. The temperature reading and its range come from
        /// Variables.oIncidencia, while every other field comes from this.Incidencia. The layout
        /// then splits on sii_estat: "T" gives a read-only view with a closing date and no action
        /// buttons, and any other value gives an editable notes box and a photo button.
        /// </summary>
        private void CargaDatos()
        {
            this.modalCargando.IsVisible = true;
            this.lblPlan.Text = this.oPlan.Descripcion;
            this.lblPlan.FontSize = Variables.FontSizeGrid;
            this.lblCap.Text = this.oCapitulo.Descripcion;
            this.lblCap.FontSize = Variables.FontSizeGrid;
            this.lblTituloRegistro.Text = this.Incidencia.Inc_Procedencia;
            this.lblTituloRegistro.FontSize = Variables.FontSizeGrid;
            // stc_cod chooses whether the reading panel is shown. The sensory-inspection type
            // always shows it, the five types listed below show it only when the value parses as
            // an integer, and every other type hides it.
            switch (this.Incidencia.stc_cod)
            {
                case (int)E_TipoCapitulo.MASTERPLANNING_INSPECCIONSENSORIAL:
                    //Tipo de incidencia por temperaturas
                    this.stackTemperaturas.IsVisible = true;
                    this.lblTempRegistro.Text = Variables.oIncidencia.valor;
                    this.lblTempRegistro.FontSize = Variables.FontSizeGrid -2;
                    this.lblTempRegistro.IsVisible = true;
                    // With minRang 2 and maxRang 8, the range label reads "( 2 )  " followed by
                    // the localized separator and "  ( 8 )".
                    this.lblRangoRegistro.Text = "( " + Variables.oIncidencia.minRang.ToString() + " )  " + Utils.Mensaje("I_SepRango") + "  ( " + Variables.oIncidencia.maxRang.ToString() + " )"; 
                    this.lblRangoRegistro.FontSize = Variables.FontSizeGrid -2;
                    this.lblRangoRegistro.IsVisible = true;
                    break;
                case (int)E_TipoCapitulo.MASTERPLANNING_VIGILANCIAGENERALCONGELADOS:
                case (int)E_TipoCapitulo.MASTERPLANNING_CONTROLTEMPERATURAS2HORAS:
                case (int)E_TipoCapitulo.PERIODICOS:
                case (int)E_TipoCapitulo.PERIODICOS_MULTIVALOR:
                case (int)E_TipoCapitulo.PAUS_INCICENTS:
                    try
                    {
                        // The parsed number is not used. The parse only acts as a test: "4" shows
                        // the panel, while "4.5", an empty string or null throws, and the catch
                        // below hides it.
                        int valor = Int32.Parse(Variables.oIncidencia.valor);

                        this.stackTemperaturas.IsVisible = true;
                        this.lblTempRegistro.Text = Variables.oIncidencia.valor;
                        this.lblTempRegistro.FontSize = Variables.FontSizeGrid -2;
                        this.lblTempRegistro.IsVisible = true;
                        this.lblRangoRegistro.Text = "( " + Variables.oIncidencia.minRang.ToString() + " )  " + Utils.Mensaje("I_SepRango") + "  ( " + Variables.oIncidencia.maxRang.ToString() + " )";
                        this.lblRangoRegistro.FontSize = Variables.FontSizeGrid -2;
                        this.lblRangoRegistro.IsVisible = true;
                    }
                    catch (System.Exception)
                    {
                        this.stackTemperaturas.IsVisible = false;
                    }

                    break;
                default:
                    this.stackTemperaturas.IsVisible = false;
                    break;
            }

            this.lblFechaIncidencia.Text = Utils.Mensaje("T_fecha");
            this.lblFechaIncidenciaDesc.Text = this.Incidencia.Inc_Fecha;
            this.lblFechaIncidencia.FontSize = Variables.FontSizeGrid;
            this.lblFechaIncidenciaDesc.FontSize = Variables.FontSizeGrid;

            this.lblTipoIncidencia.Text = Utils.Mensaje("T_tipo_inci");
            this.lblTipoIncidenciaDesc.Text = this.Incidencia.TipoInc_Desc;
            this.lblTipoIncidencia.FontSize = Variables.FontSizeGrid;
            this.lblTipoIncidenciaDesc.FontSize = Variables.FontSizeGrid;

            this.lblAccCorrectora.Text = Utils.Mensaje("T_acc");
            this.lblAccCorrectoraDesc.Text = this.Incidencia.Ac_Desc;
            this.lblAccCorrectora.FontSize = Variables.FontSizeGrid;
            this.lblAccCorrectoraDesc.FontSize = Variables.FontSizeGrid;

            this.lblObservaciones.Text = Utils.Mensaje("T_observaciones");
            this.lblObservacionesDesc.Text = this.Incidencia.Inc_Obs;
            this.lblObservaciones.FontSize = Variables.FontSizeGrid;
            this.lblObservacionesDesc.FontSize = Variables.FontSizeGrid;

            this.lblTituloObservacionesFin.Text = Utils.Mensaje("T_obs_finales");
            this.lblTituloObservacionesFin.FontSize = Variables.FontSizeGrid - 2;

            // "T" selects the read-only layout, which is also the state CERRAR sets.
            if (this.Incidencia.sii_estat == "T")
            {
                this.frameObservaciones.IsVisible = false;
                // With the editable observations frame hidden, the scroll area expands to fill the
                // space it leaves.
                this.scrDatos.VerticalOptions = LayoutOptions.FillAndExpand;

                this.stackObservacionesFin.IsVisible = true;
                this.lblObservacionesFinales.Text = Utils.Mensaje("T_obs_finales");
                this.lblObservacionesFinalesDesc.Text = this.Incidencia.Inc_Obs2;
                this.lblObservacionesFinales.FontSize = Variables.FontSizeGrid;
                this.lblObservacionesFinalesDesc.FontSize = Variables.FontSizeGrid;

                // Inc_ImgPath holds the image as Base64 text, not a file path. It is decoded into
                // a stream each time the image source is read.
                if (this.Incidencia.Inc_ImgPath != "" && this.Incidencia.Inc_ImgPath != null)
                {
                    ImgIncidenciaCerrada.Source = ImageSource.FromStream(
                        () => new MemoryStream(Convert.FromBase64String(this.Incidencia.Inc_ImgPath))
                    );
                    ImgIncidenciaCerrada.IsVisible = true;
                }


                this.stackFechaCierre.IsVisible = true;
                this.lblFechaCierre.Text = Utils.Mensaje("T_fecha_cierre");
                this.lblFechaCierreDesc.Text = this.Incidencia.Inc_FechaCierre;
                this.lblFechaCierre.FontSize = Variables.FontSizeGrid;
                this.lblFechaCierreDesc.FontSize = Variables.FontSizeGrid;

                // Añadimos margenes a los paneles en caso de que sea Tablet
                if (Device.Idiom != TargetIdiom.Phone)
                {
                    // Only the bottom margin is set, giving 15 units of spacing under each panel
                    // on tablets and desktops.
                    this.stackFechaIncidencia.Margin = new Thickness(0, 0, 0, 15);
                    this.stackTipoIncidencia.Margin = new Thickness(0, 0, 0, 15);
                    this.stackAccCorrectora.Margin = new Thickness(0, 0, 0, 15);
                    this.stackObservaciones.Margin = new Thickness(0, 0, 0, 15);
                    this.stackObservacionesFin.Margin = new Thickness(0, 0, 0, 15);
                    this.stackFechaCierre.Margin = new Thickness(0, 0, 0, 15);
                }

                // A closed record offers no photo, close or save actions.
                this.StackFoto.IsVisible = false;
                this.StackCerrar.IsVisible = false;
                this.StackGuardar.IsVisible = false;
            }
            else
            {
                // An open record's final notes go into the editable box. GUARDAR and CERRAR copy
                // that box back into Inc_Obs2.
                this.txtObservaciones.Text = this.Incidencia.Inc_Obs2;
                if (this.Incidencia.Inc_ImgPath == "" || this.Incidencia.Inc_ImgPath == null)
                {
                    // The plain icon means no image is stored. The crossed icon set below is what
                    // the FOTO case checks to decide between showing the stored image and opening
                    // the popup.
                    BtnImgFoto.Source = "icono_imagen.png";
                    ImgIncidencia.IsVisible = false;
                }
                else
                {
                    // Carrega la imatge en el control
                    ImgIncidencia.Source = ImageSource.FromStream(
                        () => new MemoryStream(Convert.FromBase64String(this.Incidencia.Inc_ImgPath))
                    );
                    ImgIncidencia.IsVisible = true;
                    BtnImgFoto.Source = "icono_imagentachado.png";
                }
            }
            //Ocultem el modal
            this.modalCargando.IsVisible = false;

        }
        /// <summary>
        /// Handles taps from gesture recognizers, using the StyleId set on each recognizer as the
        /// action key. Each case returns as soon as its work is done.
        /// </summary>
        private async void Evento_Pulsar(object sender, EventArgs e)
        {
            if (sender != null)
            {
                // A direct cast, so the sender is expected to be a TapGestureRecognizer.
                TapGestureRecognizer MiTaped = (TapGestureRecognizer)sender;
                if (MiTaped != null)
                {
                    switch (MiTaped.StyleId)
                    {
                        case "GUARDAR":
                            /*Desa les dades de la incidencia*/
                            if (Variables.Conexion == E_Conexion.OFFLINE)
                            {
                                //Actualitzar Tabla Incidencias
                                Incidencia.Inc_Obs2 = this.txtObservaciones.Text;
                                // On this offline path, the confirmation and page pop run after
                                // the save whatever value it returns.
                                await Utils.GuardaIncidencia(Incidencia, "M");
                                await Utils.AbreModal(Utils.Mensaje("I_GuardatIncidencia"), Utils.Mensaje("T_OK"), "", false);
                                await Navigation.PopAsync();
                            }
                            else
                            {
                                this.modalCargando.IsVisible = true;
                                //Actualitzem la incidencia
                                Incidencia.Inc_Obs2 = this.txtObservaciones.Text;
                                // Online saves need the plan and chapter codes set on the record
                                // before the call.
                                Incidencia.Pla_Cod = oPlan.Codigo; Incidencia.Cap_Cod = oCapitulo.Codigo;
                                if (await Utils.GuardaIncidencia(Incidencia, "M"))
                                {
                                    this.modalCargando.IsVisible = false;
                                    await Utils.AbreModal(Utils.Mensaje("I_GuardatIncidencia"), Utils.Mensaje("T_OK"), "", false);
                                    // The pop is queued on the UI thread after the confirmation
                                    // modal has been awaited.
                                    Device.BeginInvokeOnMainThread(async () =>
                                    {
                                        await Navigation.PopAsync();
                                    });
                                }
                                else
                                {
                                    this.modalCargando.IsVisible = false;
                                    await Utils.AbreModal(Utils.Mensaje("I_NoGuardatIncidencia"), Utils.Mensaje("T_OK"), "", false);
                                }
                            }
                            return;
                        case "FOTO":
                            /*Obre el popup per agafar la foto*/
                            if (this.BtnImgFoto.Source.ToString().ToLower().Contains("icono_imagentachado"))
                            {
                                this.ImgIncidencia.IsVisible = true;
                                this.ImgIncidencia.Source = ImageSource.FromStream(
                                    () => new MemoryStream(Convert.FromBase64String(this.Incidencia.Inc_ImgPath))
                                );
                            }
                            else
                            {
                                // No image is stored yet, so the image popup opens instead.
                                this.popup_imagen.IsVisible = true;
                                this.modalImagen.IsVisible = true;
                            }

                            return;
                        case "CLOSE_POP_UPIMAGE":
                            this.popup_imagen.IsVisible = false;
                            return;
                            /*Tanca la incidencia*/
                        case "CERRAR":
                            this.modalCargando.IsVisible = true;
                            // Closing clears the stored image before either save path runs.
                            this.Incidencia.Inc_ImgPath = "";
                            this.Incidencia.Inc_Obs2 = this.txtObservaciones.Text;

                            if (Variables.Conexion == E_Conexion.OFFLINE)
                            {
                                // Guardamos la incidencia
                                Incidencia.Inc_Obs2 = this.txtObservaciones.Text;
                                await Utils.GuardaIncidencia(Incidencia, "M");
                                // The closing date is written as day/month/year with two-digit day
                                // and month, taken from the device clock.
                                Incidencia.Inc_FechaCierre = DateTime.Now.ToString("dd/MM/yyyy");
                                Incidencia.sii_estat = "T";
                                // The notes are saved with "M" first, and then the record is
                                // closed with "C" and the plan and chapter codes.
                                Incidencia.Pla_Cod = oPlan.Codigo; Incidencia.Cap_Cod = oCapitulo.Codigo; await Utils.GuardaIncidencia(Incidencia, "C");

                                this.modalCargando.IsVisible = false;
                                await Utils.AbreModal(Utils.Mensaje("I_CerrarOfflineIncidencia"), Utils.Mensaje("T_OK"), "", false);
                                await Navigation.PopAsync();
                            }
                            else
                            {
                                // The image is sent empty because of the clearing above.
                                Incidencia.Pla_Cod = oPlan.Codigo; Incidencia.Cap_Cod = oCapitulo.Codigo;
                                if (await Utils.GuardaIncidencia(Incidencia, "C"))
                                {
                                    // Marking the record closed here only affects this page
                                    // instance, which is popped right after the confirmation.
                                    this.Incidencia.sii_estat = "T";

                                    this.modalCargando.IsVisible = false;
                                    await Utils.AbreModal(Utils.Mensaje("I_CerrarIncidencia"), Utils.Mensaje("T_OK"), "", false);

                                    Device.BeginInvokeOnMainThread(async () =>
                                    {
                                        await Navigation.PopAsync();
                                    });
                                }
                                else
                                {
                                    this.modalCargando.IsVisible = false;
                                    await Utils.AbreModal(Utils.Mensaje("I_NoGuardatIncidencia"), Utils.Mensaje("T_OK"), "", false);
                                }
                            }

                            return;
                    }
                }
            }
        }
        /// <summary>
        /// Always returns true, so the platform never handles the back press itself and every exit
        /// goes through Navigation.PopAsync.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            if (FlagSalir == false)
            {
                FlagSalir = true;
                // The timer runs once after Variables.TiempoFlagBotonAtras milliseconds, then back
                // presses are handled again.
                Device.StartTimer(TimeSpan.FromMilliseconds(Variables.TiempoFlagBotonAtras), () =>
                {
                    FlagSalir = false;
                    return false; // return true to repeat counting, false to stop timer
                });

                /*Control Popups*/
                if (popup_imagen.IsVisible == true)
                {
                    popup_imagen.IsVisible = false;
                }
                else
                {
                    if (this.Incidencia.sii_estat == "T")
                    {
                        // A closed record has nothing to lose, so the page is left without asking.
                        Navigation.PopAsync();
                    }
                    else
                    {
                        // The question modal is async while this override must return at once, so
                        // it runs on the UI thread after true has been returned.
                        Device.BeginInvokeOnMainThread(async () =>
                        {
                            string sRespuesta = await Utils.ModalPregunta(this, "SORTIRSENSEGUARDAR");
                            // Only an answer equal to the localized "T_Si" text leaves the page. A
                            // null or any other answer keeps it open.
                            if (sRespuesta != null && sRespuesta.Equals(Utils.Mensaje("T_Si")))
                            {
                                await Navigation.PopAsync();
                            }
                        });
                    }
                }
            }
            return true;
        }

    }
}
