/*
 * Runs a Xamarin.Forms page that records an incident (type, corrective action, comment and
 * optional photo) against one checklist record, or against a queue of records one after another.
 * Each constructor ends in Inicialitzar, which fills the header, picks a temperature or checks
 * layout from the chapter type and the record's Tipo, loads both pickers through
 * Utils.CargaDatosIncidencia and then preloads any values already stored on the record.
 * Evento_Pulsar dispatches every tap by the sender's ClassId. Saving validates the pickers and
 * writes the choices into the matching item of the shared Variables.lRegistrosCapitulo list, then
 * loads the next queued record or leaves the page. The pickers and lPickerTipoInc/lPickerTipoAcc
 * are filled in the same order, and sImagen carries the photo as base64 between loading, the photo
 * button and saving.
 */
using APP_MivaRia.Clases;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Plugin.Media;
using Plugin.Media.Abstractions;
using System.IO;
using APP_MivaRia.UserControls;
using Newtonsoft.Json;

namespace APP_MivaRia
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Incidencias : ContentPage
    {
        /// <summary>
        /// Chooses the header layout: Temperatura shows the min/max range and the measured value,
        /// Checks shows only the title.
        /// </summary>
        enum TipoReg
        {
            Temperatura, Checks
        }
        /// <summary>
        /// Parameters of the incident on screen; replaced on every Inicialitzar call, including
        /// when the next queued record is loaded.
        /// </summary>
        Clases.Cls_Param_Incidencia cParametresInc;
        /// <summary>
        /// Filled in the same loop and order as cmbTipoIncidencia, so GuardaIncidencia can read the
        /// code with the picker's SelectedIndex; lPickerTipoAcc does the same for
        /// cmbAccionCorrectora.
        /// </summary>
        List<Cls_IntCodigo_Descripcion> lPickerTipoInc;
        List<Cls_IntCodigo_Descripcion> lPickerTipoAcc;
        /// <summary>
        /// Set by the first back press and cleared by a one-shot timer after
        /// Variables.TiempoFlagBotonAtras milliseconds; presses inside that window are consumed and
        /// do nothing.
        /// </summary>
        bool FlagSalir = false; // ussat per no "fer rebotar" el flag de volver atras
        /// <summary>
        /// While true, the hardware back button asks for confirmation instead of falling through to
        /// the default back navigation.
        /// </summary>
        bool bCanvis = true;
        /// <summary>
        /// Queue of pending incidents, consumed from the front; it stays null with the
        /// single-incident constructors, so a save then simply leaves the page.
        /// </summary>
        List<Cls_Param_Incidencia> SiguientesInci;
        /// <summary>
        /// Base64 of the photo to be stored with the incident; an empty string means no photo.
        /// </summary>
        string sImagen = "";
        public Incidencias(Clases.Cls_Param_Incidencia cParametresIncidencia)
        {
            InitializeComponent();
            Inicialitzar(cParametresIncidencia);
        }
        /// <summary>
        /// Same as the first constructor, but tieneInfo decides whether the information stack is
        /// shown before the page is filled.
        /// </summary>
        public Incidencias(Clases.Cls_Param_Incidencia cParametresIncidencia, bool tieneInfo)
        {
            InitializeComponent();
            if (!tieneInfo)
            {
                stackVerticalInfo.IsVisible = false;
            }
            else
            {
                stackVerticalInfo.IsVisible = true;
            }
            Inicialitzar(cParametresIncidencia);

        }
        /// <summary>
        /// The list is stored by reference, so the RemoveAt calls in CargaSiguienteIncidencia
        /// shrink the caller's list too.
        /// </summary>
        public Incidencias(List<Cls_Param_Incidencia> SiguientesInci)
        {
            this.SiguientesInci = SiguientesInci;
            InitializeComponent();
            CargaSiguienteIncidencia();
        }
        /// <summary>
        /// Takes the head of the queue and shows it; with a null or empty queue it pops the page.
        /// With two queued records, the first save shows the second one and the second save closes
        /// the page.
        /// </summary>
        private async void CargaSiguienteIncidencia()
        {
            if (SiguientesInci != null)
            {
                if (SiguientesInci.Count > 0)
                {
                    Cls_Param_Incidencia cParametresInciTMP = SiguientesInci[0];
                    SiguientesInci.RemoveAt(0);
                    Inicialitzar(cParametresInciTMP);
                }
                else
                {
                    await Navigation.PopAsync();
                }
            }
            else
            {
                await Navigation.PopAsync();
            }

        }

        /// <summary>
        /// async void and not awaited by its callers, so the constructor returns while the pickers
        /// are still loading; the loading overlay covers the page until the end of this method.
        /// </summary>
        private async void Inicialitzar(Clases.Cls_Param_Incidencia cParametresIncidencia)
        {
            Variables.bPuedoPasarONOFF = false;
            NavigationPage.SetHasNavigationBar(this, false);
            modalCargando.Text = Utils.Mensaje("T_AbrirIncidencia");
            modalCargando.IsVisible = true;
            cParametresInc = cParametresIncidencia;

            lblPlan.Text = cParametresInc.Plan.Descripcion;
            lblPlan.FontSize = Variables.FontSizeGrid + 1;
            lblCap.Text = cParametresInc.Capitulo.Descripcion;
            lblCap.FontSize = Variables.FontSizeGrid;
            lblTituloRegistro.Text = cParametresInc.Registre.Valor;
            lblTituloRegistro.FontSize = Variables.FontSizeGrid;
            // The subtitle label is shown only for a non-empty subtitle; otherwise it keeps the
            // visibility it already has.
            if (cParametresInc.SubTitulo != null && cParametresInc.SubTitulo != "")
            {
                lblSubTituloRegistro.Text = cParametresInc.SubTitulo;
                lblSubTituloRegistro.IsVisible = true;
            }
            lblSubTituloRegistro.FontSize = Variables.FontSizeGrid;

            cmbTipoIncidencia.tituloModal = Utils.Mensaje("T_tipo_inci");
            cmbAccionCorrectora.tituloModal = Utils.Mensaje("T_acc");
            lblTituloObservaciones.Text = Utils.Mensaje("T_observaciones");
            lblTituloObservaciones.FontSize = Variables.FontSizeGrid - 2;

            // Chapter types not named in the switch keep this default and get the temperature
            // layout.
            TipoReg _TipoReg = TipoReg.Temperatura;
            switch (cParametresInc.TipoCap)//Switch del Tipo de Capitulo
            {
                case (int)E_TipoCapitulo.MASTERPLANNING_VIGILANCIAGENERALREFRIGERADOS:
                    _TipoReg = TipoReg.Checks;
                    break;
                case (int)E_TipoCapitulo.MASTERPLANNING_INSPECCIONSENSORIAL:
                    _TipoReg = TipoReg.Temperatura;
                    break;
                // For these chapter types the record's Tipo decides: "Y", "I" and "B" give Checks,
                // "N" and "E" give Temperatura, and any other code keeps the Temperatura default.
                case (int)E_TipoCapitulo.MASTERPLANNING_VIGILANCIAGENERALCONGELADOS: case (int)E_TipoCapitulo.MASTERPLANNING_CONTROLTEMPERATURAS2HORAS: case (int)E_TipoCapitulo.PERIODICOS_MULTIVALOR: case (int)E_TipoCapitulo.PAUS_INCICENTS:
                    if (cParametresInc.Registre.Tipo == "Y" || cParametresInc.Registre.Tipo == "I")
                        _TipoReg = TipoReg.Checks;
                    else
                        if (cParametresInc.Registre.Tipo == "N" || cParametresInc.Registre.Tipo == "E")
                        _TipoReg = TipoReg.Temperatura;
                    else
                        if (cParametresInc.Registre.Tipo == "B")
                        _TipoReg = TipoReg.Checks;
                    break;
            }
            //Codi Text Lateral Superior
            switch (_TipoReg)
            {
                case TipoReg.Temperatura:
                    // Builds the range text; with MinValue 0 and MaxValue 4 it reads "( 0 )  " +
                    // the I_SepRango text + "  ( 4 )".
                    lblRangoRegistro.Text = "( " +
                        cParametresInc.Registre.MinValue.ToString()
                        + " )  "
                        + Utils.Mensaje("I_SepRango")
                        + "  ( " + cParametresInc.Registre.MaxValue + " )";
                    lblRangoRegistro.FontSize = Variables.FontSizeGrid;
                    lblTempRegistro.IsVisible = true;
                    lblTempRegistro.FontSize = Variables.FontSizeGrid;
                    lblRangoRegistro.IsVisible = true;
                    lblTituloRegistro.MaxLines = 2;
                    lblTempRegistro.Text = cParametresInc.Valor;
                    break;
                case TipoReg.Checks:
                    lblTituloRegistro.MaxLines = 2;
                    break;
            }
            cmbAccionCorrectora.rePintaPicker();
            cmbTipoIncidencia.rePintaPicker();
            // Stored values are applied only after the pickers have been filled; if loading fails,
            // the error is reported and the fields stay empty. The overlay is hidden in both
            // cases.
            if (await CargaPickers())
            {
                PrecargaIncidencia();
            }

            modalCargando.IsVisible = false;
        }

        private void PrecargaIncidencia()
        {
            // -1 is the "nothing stored" value for type and action, the same value the delete
            // branch writes back.
            if (cParametresInc.Registre.Incidencia_Tipo != -1)
                cmbTipoIncidencia.setItemSeleccionadoCod(cParametresInc.Registre.Incidencia_Tipo.ToString());
            if (cParametresInc.Registre.Incidencia_Accion != -1)
                cmbAccionCorrectora.setItemSeleccionadoCod(cParametresInc.Registre.Incidencia_Accion.ToString());
            if (cParametresInc.Registre.Incidencia_Comentario != null)
                txtObservaciones.Text = cParametresInc.Registre.Incidencia_Comentario;
            if (cParametresInc.Registre.sImagen != null && cParametresInc.Registre.sImagen != "")
            {
                // The base64 text is decoded each time the image asks for a stream. Copying it
                // into sImagen means a save without touching the photo keeps it.
                ImgIncidencia.Source = ImageSource.FromStream(() => { return new MemoryStream(System.Convert.FromBase64String(cParametresInc.Registre.sImagen)); });
                ImgIncidencia.IsVisible = true;
                sImagen = cParametresInc.Registre.sImagen;
            }
            else
            {
                ImgIncidencia.IsVisible = false;
                sImagen = "";
            }
        }

        /// <summary>
        /// Tornem true quan ja s'ha cargat, false si no s'han pogut obtenir les dades de la incidència.
        /// </summary>
        /// <returns></returns>
        private async Task<bool> CargaPickers()
        {
            bool bCont = true;
            // A true result means Variables.cDatosInciencia now holds the incident type and
            // corrective action lists read below; false shows the E_ErrorDatosWs error and returns
            // false.
            if (await Utils.CargaDatosIncidencia(cParametresInc.Plan.Codigo, cParametresInc.Capitulo.Codigo, cParametresInc.Registre, cParametresInc.TipoCap))
            {
                // The list and the picker are rebuilt together, so entry i of the picker matches
                // lPickerTipoInc[i]; picker values are the codes as strings.
                lPickerTipoInc = new List<Cls_IntCodigo_Descripcion>();
                cmbTipoIncidencia.ClearList();
                foreach (var x in Variables.cDatosInciencia.TipoIncidencia)
                {
                    lPickerTipoInc.Add(new Cls_IntCodigo_Descripcion()
                    {
                        Codigo = x.Codigo,
                        Descripcion = x.Descripcion
                    });
                    cmbTipoIncidencia.Add(x.Descripcion, x.Codigo.ToString());
                }
                lPickerTipoAcc = new List<Cls_IntCodigo_Descripcion>();
                cmbAccionCorrectora.ClearList();
                foreach (var x in Variables.cDatosInciencia.AccionCorrectora)
                {
                    lPickerTipoAcc.Add(new Cls_IntCodigo_Descripcion()
                    {
                        Codigo = x.Codigo,
                        Descripcion = x.Descripcion
                    });
                    cmbAccionCorrectora.Add(x.Descripcion, x.Codigo.ToString());
                }
            }
            else
            {
                bCont = false;
                Utils.GestionaError(Utils.Mensaje("E_ErrorDatosWs"));
            }
            return bCont;
        }


        /// <summary>
        /// Single tap handler for the page. StackLayout and Image senders are identified by
        /// ClassId; any other sender leaves s empty, and of those only a ContentView has an effect
        /// (it closes the image popup).
        /// </summary>
        private async void Evento_Pulsar(object sender, EventArgs e)
        {
            int posItemList = 0;
            string s = "";
            if (sender.GetType() == typeof(StackLayout))
                s = ((Xamarin.Forms.StackLayout)sender).ClassId;
            else if (sender.GetType() == typeof(Image))
                s = ((Image)sender).ClassId;

            if (s != "")
            {
                switch (s)
                {
                    case "stackTitulo":
                        {
                            // The answer is compared with the localized "T_Si" text, so null
                            // (dialog dismissed) or any other answer keeps the page open.
                            string resultado = await Utils.ModalPregunta(this, "SORTIRSENSEGUARDAR");
                            if (resultado != null && resultado.Equals(Utils.Mensaje("T_Si")))
                            {
                                await Navigation.PopAsync();
                            }
                        }
                        break;
                    case "stackObservaciones":
                        txtObservaciones.Focus();
                        break;
                    case "ImgInformacion":
                    case "StackInformacion":
                        modalCargando.Text = Utils.Mensaje("I_Cargando");
                        modalCargando.IsVisible = true;
                        // Capitulo.Codigo is converted with int.Parse here, so a non-numeric code
                        // throws. On failure only the overlay is hidden.
                        if (await Utils.CargaAyudaItem(cParametresInc.Plan.Codigo, int.Parse(cParametresInc.Capitulo.Codigo), cParametresInc.Registre.Linea, cParametresInc.Registre.Item_Cod, cParametresInc.TipoCap))
                        {
                            modalInfo.CargaStacks();
                            modalCargando.IsVisible = false;
                            popup_info.IsVisible = true;
                        }
                        else
                            modalCargando.IsVisible = false;
                        break;
                    case "ImgGuardar":
                    case "StackGuardar":
                        {
                            string resultado = await Utils.ModalPregunta(this, "GUARDARINCIDENCIA");
                            if (resultado != null && resultado.Equals(Utils.Mensaje("T_Si")))
                            {
                                // The global state moves from ABIERTA to CREADA before
                                // GuardaIncidencia runs, so it changes even when validation then
                                // fails.
                                if (Variables.estadoIncidencia == E_EstGuardInciObli.ABIERTA)
                                    Variables.estadoIncidencia = E_EstGuardInciObli.CREADA;
                                if (await GuardaIncidencia())
                                {
                                    // After a successful save, the caller's result label shows the
                                    // value in red, then the next queued record is loaded or the
                                    // page closes.
                                    if (cParametresInc.lblResultat != null) { cParametresInc.lblResultat.Text = cParametresInc.Valor; cParametresInc.lblResultat.TextColor = Color.Red; }
                                    CargaSiguienteIncidencia();
                                }
                            }
                        }
                        break;
                    case "StackFoto":
                    case "BtnImgFoto":
                        // The same button toggles: with a photo showing it drops the photo, hides the
                        // preview and restores the icon, otherwise it asks for camera or gallery.
                        if (ImgIncidencia.IsVisible)
                        {
                            ImgIncidencia.IsVisible = false;
                            BtnImgFoto.Source = "icono_imagen.png";
                            sImagen = "";
                        }
                        else
                        {
                            string resultado = await Utils.ModalPregunta(this, "CAMERAGALERIA");
                            if (resultado != null)
                            {
                                if (resultado.Equals(Utils.Mensaje("T_Camara")))
                                    try
                                    {
                                        // Takes a photo resized with PhotoSize.Custom to 20
                                        // percent of full size. Any exception, for example from a
                                        // denied permission, is swallowed and the page stays as it
                                        // was; a cancelled capture returns null and also changes
                                        // nothing.
                                        MediaFile mediaFile = await CrossMedia.Current.TakePhotoAsync(new StoreCameraMediaOptions() { SaveMetaData = false, PhotoSize = PhotoSize.Custom, CustomPhotoSize = 20 });
                                        if (mediaFile != null)
                                        {
                                            BtnImgFoto.Source = "icono_imagentachado.png";

                                            // The file at the media path is read into bytes for
                                            // the base64 kept in sImagen, while the preview reads
                                            // the media stream directly.
                                            byte[] imageAsBytes = File.ReadAllBytes(mediaFile.Path);
                                            sImagen = System.Convert.ToBase64String(imageAsBytes);
                                            ImgIncidencia.Source = ImageSource.FromStream(() => { return mediaFile.GetStream(); }); // convert image to stream
                                            ImgIncidencia.IsVisible = true;
                                        }
                                    } catch (Exception) { }
                                else
                                    try
                                    {
                                        // Any non-null answer other than the camera text opens the
                                        // gallery, with the same size and the same handling as the
                                        // camera branch.
                                        MediaFile mediaFile = await CrossMedia.Current.PickPhotoAsync(new PickMediaOptions() { SaveMetaData = false, PhotoSize = PhotoSize.Custom, CustomPhotoSize = 20 });
                                        if (mediaFile != null)
                                        {
                                            BtnImgFoto.Source = "icono_imagentachado.png";

                                            byte[] imageAsBytes = File.ReadAllBytes(mediaFile.Path);
                                            sImagen = System.Convert.ToBase64String(imageAsBytes);
                                            ImgIncidencia.Source = ImageSource.FromStream(() => { return mediaFile.GetStream(); }); // convert image to stream
                                            ImgIncidencia.IsVisible = true;
                                        }
                                    } catch (Exception) { }
                            }
                        }
                        break;
                    case "StackEliminar":
                    case "ImgEliminar":
                        {
                            string resultado = await Utils.ModalPregunta(this, "eliminarIncidencia");
                            if (resultado != null && resultado.Equals(Utils.Mensaje("T_Si")))
                            {
                                // Finds the record in the shared list with IndexOf, so it assumes
                                // Registre is present there. It clears type, action, comment,
                                // photo and value, then pops without loading the next queued
                                // record.
                                posItemList = Variables.lRegistrosCapitulo.IndexOf(cParametresInc.Registre);
                                Cls_Item itxItem = Variables.lRegistrosCapitulo[posItemList];
                                itxItem.Incidencia_Tipo = -1;
                                itxItem.Incidencia_Accion = -1;
                                itxItem.Incidencia_Comentario = null;
                                itxItem.sImagen = null;
                                itxItem.ValorContingut = "";

                                await Navigation.PopAsync();
                            }
                        }
                        break;
                    case "ImgVolver":
                    case "StackVolver":
                        {
                            string resultado = await Utils.ModalPregunta(this, "SORTIRSENSEGUARDAR");
                            if (resultado != null && resultado.Equals(Utils.Mensaje("T_Si")))
                            {
                                // Leaving without saving does not modify the record; only the page
                                // is popped.
                                posItemList = Variables.lRegistrosCapitulo.IndexOf(cParametresInc.Registre);
                                Cls_Item itxItem = Variables.lRegistrosCapitulo[posItemList];
                                await Navigation.PopAsync();
                            }
                        }
                        break;
                    case "ImgIncidencia":
                        // Shows the tapped photo enlarged in the image popup; tapping its
                        // ContentView closes it again.
                        popup_imagen.IsVisible = true;
                        modalImagen.Source = ((Image)sender).Source;
                        break;
                }
            }
            else
                if (sender.GetType() == typeof(ContentView))
            {
                popup_imagen.IsVisible = false;
            }
        }
        /// <summary>
        /// Guardo la incidència a l'itx i retorno si s'ha pogut guardar
        /// </summary>
        /// <returns></returns>
        private async Task<bool> GuardaIncidencia()
        {
            Cls_Item itx = new Cls_Item();
            int posItemList = 0;
            bool bHaymateria = false;
            bool bRet = true;
            string strFaltan = "";
            if (cmbAccionCorrectora.SelectedIndex == -1)
            {
                bRet = false;
                strFaltan += Utils.Mensaje("E_FaltaAccioCor") + "\n";
            }
            if (cmbTipoIncidencia.SelectedIndex == -1)
            {
                bRet = false;
                strFaltan += Utils.Mensaje("E_FaltaTipusInci") + "\n";
            }
            if (bRet)
            {
                if (Variables.lRegistrosCapitulo == null)
                {
                    bRet = false;
                    strFaltan += Utils.Mensaje("E_NoHayRegistros");
                }
                else
                {
                    // Writes directly into the shared item, so the caller sees the changes without
                    // any copy being returned.
                    posItemList = Variables.lRegistrosCapitulo.IndexOf(cParametresInc.Registre);
                    itx = Variables.lRegistrosCapitulo[posItemList];
                    itx.Incidencia_Tipo = lPickerTipoInc[cmbTipoIncidencia.SelectedIndex].Codigo;
                    itx.Incidencia_Accion = lPickerTipoAcc[cmbAccionCorrectora.SelectedIndex].Codigo;
                    itx.Incidencia_Comentario = txtObservaciones.Text;
                    // Only for sensorial inspection, or for these chapter types with Tipo "N" or
                    // "E", does the displayed value also become the stored content. PERIODICOS is
                    // listed here but not in Inicialitzar's switch.
                    switch (cParametresInc.TipoCap)//Switch del Tipo de Capitulo
                    {
                        case (int)E_TipoCapitulo.MASTERPLANNING_INSPECCIONSENSORIAL: bHaymateria = true; break;
                        case (int)E_TipoCapitulo.MASTERPLANNING_VIGILANCIAGENERALCONGELADOS: case (int)E_TipoCapitulo.MASTERPLANNING_CONTROLTEMPERATURAS2HORAS: case (int)E_TipoCapitulo.PERIODICOS: case (int)E_TipoCapitulo.PERIODICOS_MULTIVALOR: case (int)E_TipoCapitulo.PAUS_INCICENTS:// 32(No lo dejo aquí) tenía la posibilidad de guardarse temp pq cogía el valor de la temp
                            if (itx.Tipo == "N" || itx.Tipo == "E") bHaymateria = true;
                            break;
                    }
                    // Takes the value text shown in lblTempRegistro, which Inicialitzar set from
                    // cParametresInc.Valor in the temperature layout.
                    if (bHaymateria) itx.ValorContingut = lblTempRegistro.Text;
                    // sImagen holds the preloaded photo or one taken on this page, and is empty
                    // when there is none or it was removed.
                    itx.sImagen = sImagen;
                }
            }

            // One alert lists every missing item; with a null record list it also reports that
            // there are no records.
            if(!bRet) await DisplayAlert(Utils.Mensaje("E_RealizarInci"), strFaltan, Utils.Mensaje("T_OK"));
            return bRet;
        }
        /// <summary>
        /// Tecla física para volver hacia atras. Cierra el popup abierto o pregunta si salir sin guardar.
        /// </summary>
        /// <returns></returns>
        protected override bool OnBackButtonPressed()
        {
            if (!FlagSalir)
            {
                FlagSalir = true;
                // The callback returns false, so the timer fires once and only clears the debounce
                // flag.
                Device.StartTimer(TimeSpan.FromMilliseconds(Variables.TiempoFlagBotonAtras), () =>
                {
                    FlagSalir = false;
                    return false;
                });
                if(popup_imagen.IsVisible)
                    popup_imagen.IsVisible = false;
                else if(popup_info.IsVisible)
                    popup_info.IsVisible = false;
                else if (bCanvis)
                {
                    // The override must return a bool at once, so the confirmation dialog is
                    // queued on the main thread and the press is reported as handled.
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        string resultado = await Utils.ModalPregunta(this, "SORTIRSENSEGUARDAR");
                        if (resultado != null && resultado.Equals(Utils.Mensaje("T_Si")))
                        {
                            await Navigation.PopAsync();
                        }
                    });

                }
                else
                    return base.OnBackButtonPressed();
            }
            // Returning true consumes the press, including presses ignored during the debounce
            // window.
            return true;
        }
    }
}
