/*
 * Handles taps on the incident-view page, routing each one by the sender's exact control type and
 * ClassId. Stack layouts attach or remove a photo, go back, close or save the incident. The
 * incident image opens an enlarged popup, and a ContentView hides that popup again. A chosen photo
 * is stored as a Base64 string in both sImagen and Incidencia.Inc_ImgPath, so the save and close
 * paths send it to GuardaIncidencia. Those paths also send the plan and chapter codes and the
 * observations copied from the page.
 */
using APP_MivaRia.Clases;
using Plugin.Media;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace APP_MivaRia
{

    public partial class VisualitzaIncidencia : ContentPage
    {

        /// <summary>
        /// Being async void, the handler gives control back to the event source at its first await,
        /// so later steps run after the tap event has already returned.
        /// </summary>
        async void OnTapItem(object sender, EventArgs e)
        {
            // The comparison is on the exact type, so a subclass of StackLayout, Image or
            // ContentView matches no branch and its tap is ignored.
            if (sender.GetType() == typeof(StackLayout))
            {
                String sClassId = "";
                sClassId = ((StackLayout)sender).ClassId;
                switch (sClassId)
                {
                    case "StackFoto":
                        // A visible image makes this tap a removal. The preview is hidden, the
                        // icon is reset and Inc_ImgPath is emptied, so a later save sends no
                        // picture.
                        if (ImgIncidencia.IsVisible == true)
                        {
                            ImgIncidencia.IsVisible = false;
                            BtnImgFoto.Source = "icono_imagen.png";
                            this.Incidencia.Inc_ImgPath = "";
                        }
                        else
                        {
                            // A null answer means the question was dismissed. Only the localized
                            // camera label chooses the camera, and any other non-null answer falls
                            // through to the gallery.
                            string result = await Clases.Utils.ModalPregunta(this, "CAMERAGALERIA");
                            if (result == null)
                            { return; }

                            if (result.Equals(Clases.Utils.Mensaje("T_Camara")))
                            {
                                // Any exception, such as a denied permission, is swallowed. UI
                                // changes already made before the failure stay applied.
                                try
                                {
                                    // With PhotoSize.Custom, CustomPhotoSize 20 makes the plugin
                                    // scale the photo to 20 percent of its size, and no metadata
                                    // is kept.
                                    var file = await CrossMedia.Current.TakePhotoAsync(new Plugin.Media.Abstractions.StoreCameraMediaOptions
                                    {
                                        SaveMetaData = false,
                                        PhotoSize = Plugin.Media.Abstractions.PhotoSize.Custom,
                                        CustomPhotoSize = 20
                                    });

                                    // A null file means the user cancelled, and the page is left
                                    // unchanged.
                                    if (file != null)
                                    {
                                        BtnImgFoto.Source = "icono_imagentachado.png";
                                        // The whole file is read into memory and then
                                        // Base64-encoded, which grows it by about a third. For
                                        // example, 300 KB of bytes becomes a string of about 400
                                        // KB.
                                        var imageArray = System.IO.File.ReadAllBytes(file.Path);
                                        this.sImagen = Convert.ToBase64String(imageArray);
                                        this.Incidencia.Inc_ImgPath = this.sImagen;
                                        // The factory reopens the file's stream each time the
                                        // image source asks for data, instead of holding one
                                        // stream open.
                                        ImgIncidencia.Source = ImageSource.FromStream(() => file.GetStream());
                                        ImgIncidencia.IsVisible = true;

                                    }
                                }
                                catch (Exception)
                                {
                                }
                            }
                            else
                            {
                                try
                                {
                                    // The gallery path mirrors the camera path, with the same size
                                    // and metadata options and the same updates to the page and
                                    // incident.
                                    var file = await CrossMedia.Current.PickPhotoAsync(new Plugin.Media.Abstractions.PickMediaOptions
                                    {
                                        SaveMetaData = false,
                                        PhotoSize = Plugin.Media.Abstractions.PhotoSize.Custom,
                                        CustomPhotoSize = 20
                                    });
                                    if (file != null)
                                    {
                                        BtnImgFoto.Source = "icono_imagentachado.png";
                                        var imageArray = System.IO.File.ReadAllBytes(file.Path);
                                        this.sImagen = Convert.ToBase64String(imageArray);
                                        this.Incidencia.Inc_ImgPath = this.sImagen;
                                        ImgIncidencia.Source = ImageSource.FromStream(() => file.GetStream());
                                        ImgIncidencia.IsVisible = true;
                                    }

                                }
                                catch (Exception)
                                {
                                }
                            }
                        }
                        break;
                    case "StackVolver":
                        // An incident whose sii_estat is "T" leaves the page with no question. Any
                        // other state first asks whether to leave without saving.
                        if(this.Incidencia.sii_estat == "T")
                        {
                            await Navigation.PopAsync();
                        }
                        else
                        { 
                            string result = await Clases.Utils.ModalPregunta(this, "SORTIRSENSEGUARDAR");
                        if (result == null) return;
                            // The page is popped only when the answer equals the localized yes
                            // text.
                            if (result.Equals(Clases.Utils.Mensaje("T_Si")))
                                await Navigation.PopAsync();  
                        }
                        
                        break;
                    case "StackCerrar":
                        // The codes and observations are written onto the in-memory incident
                        // before the question, so they stay set even when the user declines.
                        this.Incidencia.Pla_Cod = this.oPlan.Codigo;
                        this.Incidencia.Cap_Cod = this.oCapitulo.Codigo;
                        this.Incidencia.Inc_Obs2 = txtObservaciones.Text ?? "";

                        string result_CERRAR = await Clases.Utils.ModalPregunta(this, "TANCARINCIDENCIA");
                        if (result_CERRAR == Clases.Utils.Mensaje("T_Si"))
                        {
                           // The page closes only when the save with mode "C" returns true.
                           // Otherwise the user stays on the page and an error is reported.
                           if (await Clases.Utils.GuardaIncidencia(this.Incidencia,"C"))
                            {
                                await Navigation.PopAsync();
                            }
                            else
                            {
                                Clases.Utils.GestionaError(Clases.Utils.Mensaje("E_ErrorGuardaItem"));
                            }
                        }
                        break;
                    case "StackGuardar":
                        this.Incidencia.Pla_Cod = this.oPlan.Codigo;
                        this.Incidencia.Cap_Cod = this.oCapitulo.Codigo;
                        this.Incidencia.Inc_Obs2 = txtObservaciones.Text ?? "";

                        string result_GUARDAR = await Clases.Utils.ModalPregunta(this, "GUARDARINCIDENCIA");
                        if (result_GUARDAR == Clases.Utils.Mensaje("T_Si"))
                        {
                            // This path is the same as closing, but it passes mode "M" to
                            // GuardaIncidencia.
                            if (await Clases.Utils.GuardaIncidencia(this.Incidencia, "M"))
                            {
                                await Navigation.PopAsync();
                            }
                            else
                            {
                                Clases.Utils.GestionaError(Clases.Utils.Mensaje("E_ErrorGuardaItem"));
                            }
                        }
                        break;
                    // ClassId matching is case-sensitive, so this lowercase name must match the
                    // layout exactly.
                    case "stackObservaciones":
                        txtObservaciones.Focus();
                        break;

                    default:
                        break;

                }
            }
            else
                if (sender.GetType() == typeof(Image))
            {
                String sClassId = "";
                sClassId = ((Image)sender).ClassId;
                if (sClassId == "ImgIncidencia")
                {
                    // The popup reuses the tapped image's source, so the picture is not loaded
                    // again.
                    this.modalImagen.Source = ((Image)sender).Source;
                    popup_imagen.IsVisible = true;
                }
            }
            else 
                if (sender.GetType() == typeof(ContentView))
            {
                // Tapping any ContentView hides the popup, whatever its ClassId.
                popup_imagen.IsVisible = false;
            }
        }
    }
}
