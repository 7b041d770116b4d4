/*
 * Shows the items of a CustomControlPicker in a modal page as tappable rows, iNumReg rows per
 * page, filtered by a case-insensitive substring typed into txtFiltro. The constructor copies the
 * picker's list, title and mode, and in LISTAMULTI mode it also copies the picker's earlier
 * selections; CargaStacks then builds the current page. Each arrow press or filter change moves
 * the iMin/iMax window and calls CargaStacks again. In single-choice modes a tap closes the page
 * and writes SelectedIndex back to the picker; in LISTAMULTI mode taps toggle descriptions in
 * lTMPSeleccionados until OnSave joins them into MultiSelectedString. Every exit path clears
 * picker.ModalAbierto, re-enables rotation and hides the keyboard.
 */
using System;
using System.Collections.Generic;
using APP_MivaRia.Clases;
using APP_MivaRia.Interficies;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Xamarin.Forms.Xaml;

namespace APP_MivaRia.UserControls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ModalSeleccionaPage : ContentPage
    {
        /// <summary>
        /// Window over the filtered matches: CargaStacks shows the match at zero-based position
        /// iMin through the one at iMax - 1.
        /// </summary>
        int iMin = 0;
        int iMax = 0;
        /// <summary>
        /// Row height passed to both MinimumHeightRequest and HeightRequest of every row.
        /// </summary>
        int iMinHeight = 40;
        int iNumReg = 10;
        string sTextoFiltro = "";
        /// <summary>
        /// Selections are kept by Descripcion, not Codigo, so items that share a description are
        /// selected and highlighted together.
        /// </summary>
        List<string> lTMPSeleccionados = new List<string>();
        CustomControlPicker picker;
        List<Cls_StrCodigo_Descripcion> ListaItems;

        public ModalSeleccionaPage(CustomControlPicker picker)
        {
            Xamarin.Forms.PlatformConfiguration.iOSSpecific.Page.SetModalPresentationStyle(On<iOS>(), UIModalPresentationStyle.OverFullScreen);

            InitializeComponent();

            if (Device.Idiom == TargetIdiom.Phone)
                iNumReg = 10;
            else
                iNumReg = 20;

            iMin = 0;
            iMax = iNumReg;
            this.picker = picker;
            // This is the same list object the picker holds, so CreaListaEjemplo's Clear and Add
            // also change the picker's list.
            ListaItems = picker.ListaItems;
            lblTitulo.Text = picker.tituloModal;

            lblTitulo.FontSize = Variables.FontSizeGrid;
            lblfiltro.FontSize = Variables.FontSizeGrid;

            if (Device.RuntimePlatform == "iOS")
                txtFiltro.Margin = new Thickness(5, 0, 0, 0);

            if (picker.tipoModal == Clases.E_TipoModal.LISTAMULTI)
            {
                // Rebuilds the selection from the comma-joined string that OnSave writes.
                string[] sTMP = picker.MultiSelectedString.Split(',');
                lTMPSeleccionados.Clear();
                foreach (string sitem in sTMP)
                    lTMPSeleccionados.Add(sitem);
            }

            CargaStacks();
        }

        /// <summary>
        /// Replaces the contents with max items, for example max 3 gives codes "0","1","2" with
        /// descriptions "Elemento 0" to "Elemento 2"; CargaStacks must be called afterwards to show
        /// them.
        /// </summary>
        public void CreaListaEjemplo(int max)
        {
            if (ListaItems == null)
                ListaItems = new List<Cls_StrCodigo_Descripcion>();

            ListaItems.Clear();

            for (int i = 0; i < max; i++)
                ListaItems.Add(new Cls_StrCodigo_Descripcion { Codigo = i.ToString(), Descripcion = "Elemento " + i.ToString() });
        }

        /// <summary>
        /// Rebuilds all rows from scratch on every call; nothing is drawn while ListaItems is null.
        /// </summary>
        public void CargaStacks()
        {
            if (ListaItems != null)
            {
                switch (picker.tipoModal)
                {
                    case Clases.E_TipoModal.LISTA:
                        stackInicio.IsVisible = false;
                        StackImgBack.HorizontalOptions = LayoutOptions.StartAndExpand;
                        break;
                    case Clases.E_TipoModal.LISTAMULTI:
                        stackInicio.IsVisible = false;
                        StackImgBack.HorizontalOptions = LayoutOptions.StartAndExpand;
                        StackImgGuardar.IsVisible = true;
                        break;
                    // COMBO widens the window to the whole list, so every item appears on one page
                    // and the filter stays hidden.
                    case Clases.E_TipoModal.COMBO:
                        stackFiltro.IsVisible = false;
                        iMax = ListaItems.Count;
                        break;
                }

                stackGeneral.Children.Clear();

                // The filter only appears when the list is longer than one page (iMax - iMin, the
                // whole list in COMBO), on every page. The right arrow is set after the rows.
                if (ListaItems.Count > iMax - iMin)
                {
                    stackFiltro.IsVisible = true;
                }
                else
                {
                    stackFiltro.IsVisible = false;
                }

                // One recognizer serves every row; OnSelect tells the rows apart by the sender's
                // ClassId.
                var tGR = new TapGestureRecognizer();
                tGR.Tapped += OnSelect;

                int j = 0;
                // i walks the whole of ListaItems and j counts matches, so a page shows matches
                // iMin to iMax - 1, also with a filter, and j ends as the number of matches.
                for (int i = 0; i < ListaItems.Count; i++)
                {
                    string descripcion = ListaItems[i].Descripcion;

                    // Short-circuit order matters: j is only incremented for matching
                    // descriptions, and the post-increment tests the old count against iMin and
                    // the new count against iMax. With iMin 10 and iMax 20, only matches 10
                    // through 19 pass.
                    if (descripcion.ToUpper().Contains(sTextoFiltro.ToUpper()) && j++ >= iMin && j <= iMax)
                    {
                        StackLayout stackOpcion = new StackLayout
                        {
                            Orientation = StackOrientation.Horizontal,
                            ClassId = i.ToString(),
                            Spacing = 0,
                            GestureRecognizers = { tGR },
                            MinimumHeightRequest = iMinHeight,
                            HeightRequest = iMinHeight
                        };


                        Label labelOpcion = new Label
                        {
                            TextColor = Color.Black,
                            Margin = new Thickness(15, 0, 0, 10),
                            HorizontalOptions = LayoutOptions.StartAndExpand,
                            VerticalOptions = LayoutOptions.CenterAndExpand,
                            VerticalTextAlignment = TextAlignment.Center,
                            Text = descripcion,
                            FontSize = Variables.FontSizeGrid,
                            MaxLines = 3,
                            LineBreakMode = LineBreakMode.TailTruncation,
                            MinimumHeightRequest = iMinHeight
                        };

                        // Shading shows rows already chosen, so selections made on other pages or
                        // before the modal opened stay visible.
                        if(lTMPSeleccionados.Contains(ListaItems[i].Descripcion))
                        {
                            stackOpcion.BackgroundColor = Color.LightGray;
                        }

                        stackOpcion.Children.Add(labelOpcion);
                        stackGeneral.Children.Add(stackOpcion);
                    }
                }

                // The right arrow shows while matches remain after this page.
                stackDerecha.IsVisible = j > iMax;

                // Height is the size from stackGeneral's last layout pass, taken before the rows
                // just added have been measured; before the first layout it is -1.
                scrInfo.HeightRequest = stackGeneral.Height;
            }
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);            
        }

        private async void OnSelect(object sender, EventArgs e)
        {
            string sClassId = ((StackLayout)sender).ClassId;

            // Reverses the i.ToString() stored as ClassId in CargaStacks.
            int iClassId = Int32.Parse(sClassId);

            if(picker.tipoModal == E_TipoModal.LISTAMULTI)
            {
                // Toggles the item and recolours the tapped row in place without rebuilding the
                // page; nothing reaches the picker until OnSave.
                if (lTMPSeleccionados.Contains(ListaItems[iClassId].Descripcion))
                {
                    lTMPSeleccionados.Remove(ListaItems[iClassId].Descripcion);
                    ((StackLayout)sender).BackgroundColor = Color.White;
                }
                else
                {
                    lTMPSeleccionados.Add(ListaItems[iClassId].Descripcion);
                    ((StackLayout)sender).BackgroundColor = Color.LightGray;
                }
            }
            else
            {
                // The modal is popped first, so the picker's SelectedIndex and ItemSeleccionado
                // run only after the page has been dismissed.
                await Navigation.PopModalAsync();

                picker.SelectedIndex = iClassId;
                picker.ItemSeleccionado();

                picker.ModalAbierto = false;

                DependencyService.Get<IScreenOrientation>().EnableRotation();

                DependencyService.Get<IKeyboardHelper>().HideKeyBoard();
            }
        }

        private void Evento_Derecha(object sender, EventArgs e)
        {
            // Moves the window one page forward. The right arrow stays hidden once the matches fit
            // within iMax.
            iMax += iNumReg;
            iMin += iNumReg;

            // After a forward move iMin is above zero, so a way back always exists.
            stackIzquierda.IsVisible = true;

            CargaStacks();
        }

        private void Evento_Izquierda(object sender, EventArgs e)
        {
            iMin -= iNumReg;
            iMax -= iNumReg;

            // Moving back from iMin 10 and iMax 20 on a phone gives 0 and 10, which hides the left
            // arrow again.
            if (iMin == 0)
                stackIzquierda.IsVisible = false;

            CargaStacks();
        }

        /// <summary>
        /// Closes without writing anything back, so toggles made in lTMPSeleccionados are discarded
        /// and the picker keeps its previous value.
        /// </summary>
        private async void OnCancel(object sender, EventArgs e)
        {
            picker.ModalAbierto = false;
            await Navigation.PopModalAsync();
            DependencyService.Get<IScreenOrientation>().EnableRotation();
            DependencyService.Get<IKeyboardHelper>().HideKeyBoard();
        }

        private async void OnSave(object sender, EventArgs e)
        {
            picker.ModalAbierto = false;
            await Navigation.PopModalAsync();

            string result = "";
            foreach(var item in lTMPSeleccionados)
            {
                // The separator is skipped while result is still empty, so ["A","B"] gives "A,B",
                // and empty entries at the front add no leading comma.
                if(result == "")
                {
                    result = item;
                    continue;
                }

                result = result + "," + item;
            }

            // This string is what the constructor splits on ',' when the modal is opened again in
            // LISTAMULTI mode.
            picker.MultiSelectedString = result;

            picker.ItemSeleccionado();

            DependencyService.Get<IScreenOrientation>().EnableRotation();
            DependencyService.Get<IKeyboardHelper>().HideKeyBoard();
        }

        private void Abre_Filtro(object sender, EventArgs e)
        {
            txtFiltro.Focus();
        }

        private void Focus_Filtro(object sender, FocusEventArgs e)
        {
            // The top margin shrinks from 150 to 10 while the filter has focus; UnFocus_Filtro
            // restores 150.
            AbsLayout.Margin = new Thickness(10, 10, 10, 10);
        }

        private void UnFocus_Filtro(object sender, FocusEventArgs e)
        {
            AbsLayout.Margin = new Thickness(10, 150, 10, 10);
        }

        private void txtFiltro_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Any change to the filter restarts paging at the first page, because the old window
            // may lie beyond the new number of matches.
            sTextoFiltro = ((CustomEntry)sender).Text;

            iMin = 0;
            iMax = iNumReg;

            stackIzquierda.IsVisible = false;

            CargaStacks();
        }
    }
}
