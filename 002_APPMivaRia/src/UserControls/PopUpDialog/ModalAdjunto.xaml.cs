/*
 * Shows a popup where the user attaches one photo to a document record, chooses or types its ambit
 * and names it. The constructor copies the non-empty fields of the passed record into cDocAdj,
 * splitting the stored name into name and extension, then builds the labels and fills the ambit
 * picker. Taking or picking a photo stores it as Base64 and shows a preview, and the long text box
 * renames it. Saving writes the ambit and the name with its extension back into cDocAdj and raises
 * BTN_GuardarEventHandler, and leaving raises BTN_SalirEventHandler, so the owner reads cDocAdj
 * and handles the popup.
 */
using APP_MivaRia.Clases;
using Plugin.Media;
using Plugin.Media.Abstractions;
using Rg.Plugins.Popup.Extensions;
using System;
using System.IO;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace APP_MivaRia.UserControls.PopUpDialog
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ModalAdjunto : ContentView
    {
        #region Variables Globales

        /// <summary>
        /// Plan and chapter are kept only to look up the ambits already used, which fill the
        /// picker.
        /// </summary>
        String sPlan;
        String sCapitulo;
        /// <summary>
        /// File name without extension, either from the photo taken or picked here or from the name
        /// passed in; it is null until one of those sets it.
        /// </summary>
        String sNombreRealArchivo;
        /// <summary>
        /// Extension without its leading dot, for example "jpg"; save puts the dot back when it
        /// joins it to the name.
        /// </summary>
        String sExtension;

        #endregion Variables Globales

        #region Propiedades

        /// <summary>
        /// Set by the owner and raised with this view as sender; the view does not close itself.
        /// </summary>
        public EventHandler BTN_SalirEventHandler { get; set; }
        public EventHandler BTN_GuardarEventHandler { get; set; }
        /// <summary>
        /// Starts as a new record so the constructor can copy fields onto it; the owner reads this
        /// same instance after the save event.
        /// </summary>
        public Clases.Cls_Documento_Adjunto cDocAdj { get; set; } = new Cls_Documento_Adjunto();
        #endregion Propiedades
        #region Constructores

        public ModalAdjunto(String Plan, string Capitulo, int Linea, int ItemCod, Clases.Cls_Documento_Adjunto cDocAdjunto)
        {
            sPlan = Plan;
            sCapitulo = Capitulo;


            // Each field is copied only when it is non-empty, so empty inputs leave the new
            // record's defaults.
            if (cDocAdjunto.Base64Doc != null && cDocAdjunto.Base64Doc != "")
            {
                this.cDocAdj.Base64Doc = cDocAdjunto.Base64Doc;
            }
            if (cDocAdjunto.NomDoc != null && cDocAdjunto.NomDoc != "")
            {
                // The stored name carries its extension: it is split as a picked photo's is, so
                // saving adds the extension back once.
                this.sNombreRealArchivo = Path.ChangeExtension(cDocAdjunto.NomDoc, null);
                // For "foto.jpg" this gives "jpg", and the name above becomes "foto".
                this.sExtension = Path.GetExtension(cDocAdjunto.NomDoc).TrimStart('.');
                this.cDocAdj.NomDoc = this.sNombreRealArchivo;
            }
            if (cDocAdjunto.Ambito != null && cDocAdjunto.Ambito != "")
            {
                this.cDocAdj.Ambito = cDocAdjunto.Ambito;
            }

            // The fields are set before the controls are built, so Inicialitza can show the passed
            // name.
            InitializeComponent();
            Inicialitza();
            
        }
        #endregion Constructores


        void Inicialitza()
        {
            this.lblTitulo.Text = Utils.Mensaje("T_Documento_Adjunto");
            this.lblTitulo.FontSize = Variables.FontSizeGrid + 2;

            this.lblAmbito.Text = Utils.Mensaje("T_ambit");
            this.lblAmbito.FontSize = Variables.FontSizeGrid;
            // CargaPicker is async void and is not awaited, so the rest of this method can run
            // before the picker is filled.
            CargaPicker();

            this.lblDocumento.Text = Utils.Mensaje("T_Documento");
            this.lblDocumento.FontSize = Variables.FontSizeGrid;
            // With no name the button asks the user to choose an image; otherwise both the button
            // and the long text box show the name.
            if (cDocAdj.NomDoc==null || cDocAdj.NomDoc=="")
            {
                this.BTN_SeleccionaArchivo.Text = Utils.Mensaje("T_SeleccionaImagen");
            }
            else
            {
                this.BTN_SeleccionaArchivo.Text = cDocAdj.NomDoc;
                this.ceEntradaTextoLargo.Text = cDocAdj.NomDoc;
                
            }
            this.BTN_SeleccionaArchivo.FontSize = Variables.FontSizeGrid;
        }

        private async void CargaPicker()
        {
            // The lookup returns whether it found ambits, and the found ambits are read from the
            // shared Variables.lListaSel.
            if (await Utils.Devuelve_Distinct_Ambitos(sPlan, sCapitulo))
            {
                foreach (String i in Variables.lListaSel)
                {
                    this.ccpAmbito.Add(i, "");
                }
            }
            // The "new ambit" option always goes last, so with no ambits found it is the only item
            // and index 0 selects it.
            this.ccpAmbito.Add(Utils.Mensaje("D_Nuevo_Ambito"), "");
            // A passed ambit is selected by its description; otherwise the first item is selected.
            if (this.cDocAdj.Ambito != null && this.cDocAdj.Ambito != "")
            {
                this.ccpAmbito.setItemSeleccionadoDesc(this.cDocAdj.Ambito);
            }
            else
            {
                this.ccpAmbito.SelectedIndex = 0;
            }

            // Called once by hand so the entry frame's visibility and cDocAdj.Ambito match the
            // starting selection; the handler is attached only after that.
            OnControlPickerChanged(this.ccpAmbito, new EventArgs());
            this.ccpAmbito.tituloModal = Utils.Mensaje("T_ambit");
            this.ccpAmbito.tipoModal = E_TipoModal.POPUPDIALOG;
            this.ccpAmbito.tipoControl = E_TipoPicker.FRAME;
            this.ccpAmbito.OnIndexChanged += new CustomControlPicker.PickerChangedIndex(OnControlPickerChanged);
        }

        private void OnControlPickerChanged(object sender, EventArgs e)
        {
            // Choosing the "new ambit" option shows the text entry frame, and any other option
            // hides it and takes the option's text as the ambit.
            if (this.ccpAmbito.getDescSeleccionado() == Utils.Mensaje("D_Nuevo_Ambito"))
            {
                this.frameEntradaTexto.IsVisible = true;
                // The ambit holds the label's text for now; save replaces it with what was typed
                // in ceEntradaTexto.
                this.cDocAdj.Ambito = this.lblAmbito.Text;
            }
            else
            {
                this.cDocAdj.Ambito = this.ccpAmbito.getDescSeleccionado();
                this.frameEntradaTexto.IsVisible = false;
            }
        }

        private void BTN_Salir_Clicked(object sender, EventArgs e)
        {
            
            // Only forwards the click; what happens on leaving is up to the owner.
            BTN_SalirEventHandler?.Invoke(this, e);
        }

        private void BTN_Guardar_Clicked(object sender, EventArgs e)
        {

            // Without a photo the save does nothing and raises no event.
            if (this.cDocAdj.Base64Doc != null && this.cDocAdj.Base64Doc != "")
            {                
                if (this.ccpAmbito.getDescSeleccionado() == Utils.Mensaje("D_Nuevo_Ambito"))
                {
                    this.cDocAdj.Ambito = this.ceEntradaTexto.Text;
                }
                else
                {
                    this.cDocAdj.Ambito = this.ccpAmbito.getDescSeleccionado();
                }

                // Appends the extension on every save, so a second save on the same instance gives
                // "name.jpg.jpg". sExtension comes from the photo picked here, else from the name
                // passed in.
                this.cDocAdj.NomDoc = this.cDocAdj.NomDoc + "." + sExtension;

                // Raised after cDocAdj is complete, so the owner can read the ambit, name and
                // Base64 data from it.
                BTN_GuardarEventHandler?.Invoke(this, e);

            }
            
        }

        private void Evento_Pulsar(Object sender, EventArgs e)
        {
            String s = "";
            Image imgVisor = null;

            // The type must be exactly Image, and the viewer opens only for the control whose
            // ClassId is "ImgAdjunta".
            if (sender.GetType() == typeof(Image))
            {
                imgVisor = (Image)sender;
                s = imgVisor.ClassId;
            }


            if (s == "ImgAdjunta")
            {
                Utils.AbreImagen(imgVisor);
            }

        }

        async private void BTN_SeleccionaArchivo_Clicked(object sender, EventArgs e)
        {
            // A null answer means the question was dismissed, and then nothing changes.
            String sOpcion = await Utils.ModalPregunta(null, "CAMERAGALERIA");
            if (sOpcion != null)
            {
                // Only the camera option takes a photo; any other non-null answer opens the
                // gallery.
                if (sOpcion.Equals(Utils.Mensaje("T_Camara")))
                {
                    try
                    {
                        var file = await CrossMedia.Current.TakePhotoAsync(new Plugin.Media.Abstractions.StoreCameraMediaOptions
                        {
                            SaveMetaData = false,
                            PhotoSize = PhotoSize.Large,
                            CustomPhotoSize = 20,
                        });

                        if (file != null)
                        {

                            // The whole file is read into memory and kept as Base64, and this
                            // string is what save requires.
                            string imgBase64 = System.Convert.ToBase64String(File.ReadAllBytes(file.Path));
                            this.cDocAdj.Base64Doc = imgBase64;

                            // The preview asks the media file for a new stream each time it loads.
                            this.ImgAdjunta.Source = ImageSource.FromStream(() =>
                            {
                                return file.GetStream();
                            });

                            this.ImgAdjunta.IsVisible = true;

                            String[] d = file.Path.Split('/');

                            // Takes the last path segment split at its last '.': "IMG_1.jpg" gives
                            // name "IMG_1" and extension "jpg", and "a.b.jpg" gives "a.b" and "jpg".
                            this.sNombreRealArchivo = Path.GetFileNameWithoutExtension(d[d.Length - 1]);
                            this.sExtension = Path.GetExtension(d[d.Length - 1]).TrimStart('.');
                            // A name already set, whether passed in or typed, is kept and shown,
                            // and the file name is used only when there is none.
                            if (this.cDocAdj.NomDoc != "" && this.cDocAdj.NomDoc != null)
                            {
                                this.BTN_SeleccionaArchivo.Text = this.cDocAdj.NomDoc;
                            }
                            else
                            {
                                this.BTN_SeleccionaArchivo.Text = this.sNombreRealArchivo;
                                this.cDocAdj.NomDoc = this.sNombreRealArchivo;
                            }

                        }
                    }
                    catch (Exception)
                    {
                    }
                }
                else
                {
                    // A failure while picking or reading ends the handler with no message, and any
                    // fields set before the failure keep their values.
                    try
                    {
                        var file = await CrossMedia.Current.PickPhotoAsync(new Plugin.Media.Abstractions.PickMediaOptions
                        {
                            SaveMetaData = false,
                            PhotoSize = PhotoSize.Large,
                            CustomPhotoSize = 20,
                        });
                        if (file != null)
                        {
                            string imgBase64 = System.Convert.ToBase64String(File.ReadAllBytes(file.Path));
                            this.cDocAdj.Base64Doc = imgBase64;

                            // Same steps as the camera branch: Base64 data, preview, then name and
                            // extension from the last '/' segment.
                            this.ImgAdjunta.Source = ImageSource.FromStream(() => file.GetStream());
                            this.ImgAdjunta.IsVisible = true;

                            String[] d = file.Path.Split('/');
                            this.sNombreRealArchivo = Path.GetFileNameWithoutExtension(d[d.Length - 1]);
                            this.sExtension = Path.GetExtension(d[d.Length - 1]).TrimStart('.');
                            if (this.cDocAdj.NomDoc != "" && this.cDocAdj.NomDoc != null)
                            {
                                this.BTN_SeleccionaArchivo.Text = this.cDocAdj.NomDoc;
                            }
                            else
                            {
                                this.BTN_SeleccionaArchivo.Text = this.sNombreRealArchivo;
                                this.cDocAdj.NomDoc = this.sNombreRealArchivo;
                            }
                        }
                    }
                    catch (Exception)
                    {
                    }
                }
            }
        }


        private void ceEntradaTextoLargo_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Only an exact CustomEditor sender is handled.
            if (sender.GetType() == typeof(CustomEditor))
            {
                CustomEditor c = (CustomEditor)sender;

                // The button shows the typed name only when a photo is attached; clearing the text
                // shows the file name again, and with no photo the button goes back to the prompt.
                if (this.cDocAdj.Base64Doc != null && this.cDocAdj.Base64Doc != "")
                {
                    if (c.Text == null || c.Text == "") { this.BTN_SeleccionaArchivo.Text = this.sNombreRealArchivo; }
                    else { this.BTN_SeleccionaArchivo.Text = c.Text; }
                }else{ this.BTN_SeleccionaArchivo.Text = Utils.Mensaje("T_SeleccionaImagen"); }


                // The name follows the text box even with no photo, and empty text falls back to
                // the file name, which stays null if nothing set it.
                if (c.Text == null || c.Text == "") { this.cDocAdj.NomDoc = this.sNombreRealArchivo; }
                else { this.cDocAdj.NomDoc = c.Text; }
            }
        }
    }
}
