/*
 * Provides a selectable field that shows either a framed label or a compact row with a label and
 * an icon, and lets the user choose from ListaItems in a modal page or a popup dialog. The
 * selection is kept in the bindable properties SelectedIndex and MultiSelectedString, and
 * SeleccionaItem turns them into label text, colour and visibility. Opening goes through
 * Abre_Modal, which sets ModalAbierto so that repeated taps are ignored. ItemSeleccionado is the
 * closing step: it clears ModalAbierto, re-enables rotation, repaints and raises OnIndexChanged.
 * The set… methods select items by description or code from outside.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using APP_MivaRia.Clases;
using APP_MivaRia.Interficies;
using APP_MivaRia.UserControls.PopUpDialog;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace APP_MivaRia.UserControls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CustomControlPicker : StackLayout
    {
        /// <summary>
        /// Raised only from ItemSeleccionado. Setting SelectedIndex in code repaints the labels but
        /// does not raise this event.
        /// </summary>
        public delegate void PickerChangedIndex(object sender, EventArgs e);
        public event PickerChangedIndex OnIndexChanged;

        /// <summary>
        /// When this event has a subscriber, tapping does not open the dialog. The subscriber must
        /// call Abre_Modal() itself.
        /// </summary>
        public delegate void PickerOnFocus(object sender, EventArgs e);
        public event PickerOnFocus OnFocus;

        public CustomControlPicker()
        {
            // The labels exist only after InitializeComponent. rePintaPicker then applies the
            // layout for the default tipoControl before any property is set.
            InitializeComponent();
            lblFrame.FontSize = Variables.FontSizeGrid;
            lblstack.FontSize = Variables.FontSizeGrid;

            rePintaPicker();
        }
        public static readonly BindableProperty tituloModalProperty = BindableProperty.Create("tituloModal", typeof(string), typeof(CustomControlPicker));
        public string tituloModal
        {
            set { SetValue(tituloModalProperty, value); }
            get { return ((string)GetValue(tituloModalProperty)); }
        }

        /// <summary>
        /// Only the CLR setter pushes the size to the two labels. Until it is called, they keep
        /// Variables.FontSizeGrid from the constructor.
        /// </summary>
        public static readonly BindableProperty FontSizeProperty = BindableProperty.Create("FontSize", typeof(int), typeof(CustomControlPicker));
        public int FontSize
        {
            set
            {
                SetValue(FontSizeProperty, value);
                lblFrame.FontSize = value;
                lblstack.FontSize = value;
            }
            get { return ((int)GetValue(FontSizeProperty)); }
        }

        public static readonly BindableProperty customClassIdProperty = BindableProperty.Create("customClassId", typeof(string), typeof(CustomControlPicker));
        public string customClassId
        {
            set { SetValue(customClassIdProperty, value); }
            get { return ((string)GetValue(customClassIdProperty)); }
        }

        /// <summary>
        /// True from the moment opening starts. Abre_Modal(object, EventArgs) ignores taps while it
        /// is set.
        /// </summary>
        public static readonly BindableProperty ModalAbiertoProperty = BindableProperty.Create("ModalAbierto", typeof(bool), typeof(CustomControlPicker));
        public bool ModalAbierto
        {
            set { SetValue(ModalAbiertoProperty, value); }
            get { return ((bool)GetValue(ModalAbiertoProperty)); }
        }

        public static readonly BindableProperty tipoControlProperty = BindableProperty.Create("tipoControl", typeof(E_TipoPicker), typeof(CustomControlPicker));
        /// <summary>
        /// Each assignment repaints through rePintaPicker, which resets both labels to tituloModal
        /// and then reapplies a single selection.
        /// </summary>
        public E_TipoPicker tipoControl
        {
            set
            {
                SetValue(tipoControlProperty, value);
                rePintaPicker();
            }
            get { return ((E_TipoPicker)GetValue(tipoControlProperty)); }
        }

        public static readonly BindableProperty tipoModalProperty = BindableProperty.Create("tipoModal", typeof(E_TipoModal), typeof(CustomControlPicker));
        public E_TipoModal tipoModal
        {
            set
            {
                SetValue(tipoModalProperty, value);
            }
            get { return ((E_TipoModal)GetValue(tipoModalProperty)); }
        }
        /// <summary>
        /// -1 means no single item is selected, and it is also the default.
        /// </summary>
        public static readonly BindableProperty SelectedIndexProperty = BindableProperty.Create("SelectedIndex", typeof(int), typeof(CustomControlPicker), -1);
        public int SelectedIndex
        {
            set
            {
                SetValue(SelectedIndexProperty, value);
                SeleccionaItem();
            }
            get { return ((int)GetValue(SelectedIndexProperty)); }
        }

        /// <summary>
        /// Holds a comma-joined list of descriptions. An empty string means there is no multi
        /// selection.
        /// </summary>
        public static readonly BindableProperty MultiSelectedStringProperty = BindableProperty.Create("MultiSelectedString", typeof(string), typeof(CustomControlPicker), "");
        public string MultiSelectedString
        {
            set
            {
                SetValue(MultiSelectedStringProperty, value);
            }
            get { return ((string)GetValue(MultiSelectedStringProperty)); }
        }

        public void Add(string sDescripcion, string sCodigo = "")
        {
            // The list is created on the first Add. Until then it stays null, which the set…
            // methods and SeleccionaItem treat as "items not loaded".
            if (ListaItems == null)
            {
                ListaItems = new List<Cls_StrCodigo_Descripcion>();
            }

            ListaItems.Add(new Cls_StrCodigo_Descripcion { Descripcion = sDescripcion, Codigo = sCodigo });
        }
        public void ClearList()
        {
            // Only empties the list. SelectedIndex and the label text stay as they were, so a
            // later getter call can index past the end.
            if (ListaItems != null)
            {
                ListaItems.Clear();
            }

        }

        public List<Cls_StrCodigo_Descripcion> ListaItems;
        /// <summary>
        /// Requires a non-null list and a SelectedIndex inside it. At -1 the list indexer throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        public string getCodigoSeleccionado()
        {
            return ListaItems[SelectedIndex].Codigo;
        }
        public string getDescSeleccionado()
        {
            return ListaItems[SelectedIndex].Descripcion;
        }
        public Cls_StrCodigo_Descripcion getItemSeleccionado()
        {
            return ListaItems[SelectedIndex];
        }

        private void Abre_Modal(object sender, EventArgs e)
        {
            // Stops a second tap from opening another page or raising OnFocus again while one is
            // open.
            if (ModalAbierto == false)
            {
                ModalAbierto = true;
                if (OnFocus != null)
                {
                    OnFocus(this, new EventArgs());
                }
                else
                {
                    Abre_Modal();
                }


            }
        }
        public async void Abre_Modal()
        {
            // The popup branch passes this control to PopUpSelecciona. Saving completes the task
            // with cDocAdj and cancelling completes it with null. Either one ends the await below.
            if (tipoModal == E_TipoModal.POPUPDIALOG)
            {
                var page = new UserControls.PopUpDialog.PopUpSelecciona(this);
                var popup = new InputAlertDialog<Cls_Documento_Adjunto>(page);

                page.GuardarEventHandler += (sender, obj) =>
                {
                    popup.PageClosedTaskCompletionSource.SetResult(((PopUpSelecciona)sender).cDocAdj);
                };

                page.CancelarEventHandler += (sender, obj) =>
                {

                    popup.PageClosedTaskCompletionSource.SetResult(null);
                };

                // This order matters: the popup is shown, the code waits until a button completes
                // the task, and only then is the popup removed.
                await PopupNavigation.PushAsync(popup);
                await popup.PageClosedTask;
                await PopupNavigation.PopAsync(true);
            }
            else
            {
                // The page branch blocks rotation after the push completes. ItemSeleccionado
                // re-enables it.
                ModalAbierto = true;
                await Navigation.PushModalAsync(new ModalSeleccionaPage(this));
                DependencyService.Get<IScreenOrientation>().BlockRotation();
            }
        }

        public void ItemSeleccionado()
        {
            // Clearing the flag first lets the next tap open the dialog again.
            ModalAbierto = false;
            DependencyService.Get<IScreenOrientation>().EnableRotation();
            SeleccionaItem();
            if (OnIndexChanged != null)
            {
                OnIndexChanged(this, new EventArgs());
            }
        }

        /// <summary>
        /// A single index takes precedence over MultiSelectedString. When neither is set, the
        /// labels go back to the title and the list icon, as painted at first, once the list is
        /// loaded; before that they are left as they are. Outside FRAME the list icon is hidden,
        /// and the label is shown only for CORTO.
        /// </summary>
        public void SeleccionaItem()
        {
            // For example, with items A, B and C and SelectedIndex 1, FRAME shows "B" in black.
            // Other types show "B" and hide the icon. The list must be loaded and the index must
            // be inside it.
            if (SelectedIndex != -1)
            {
                if (tipoControl == E_TipoPicker.FRAME)
                {
                    lblFrame.Text = ListaItems[SelectedIndex].Descripcion;
                    lblFrame.TextColor = Color.Black;
                }
                else
                {
                    lblstack.Text = ListaItems[SelectedIndex].Descripcion;
                    imgStack.IsVisible = false;
                    if (tipoControl == E_TipoPicker.CORTO)
                    {
                        lblstack.IsVisible = true;
                    }
                }
            }
            else if (MultiSelectedString != "")
            {
                if (tipoControl == E_TipoPicker.FRAME)
                {
                    lblFrame.Text = MultiSelectedString;
                    lblFrame.TextColor = Color.Black;
                }
                else
                {
                    lblstack.Text = MultiSelectedString;
                    imgStack.IsVisible = false;
                    if (tipoControl == E_TipoPicker.CORTO)
                    {
                        lblstack.IsVisible = true;
                    }

                }
            }
            else if (ListaItems != null)
            {
                // The title is shown in grey and the icon is restored. lblstack is hidden even for
                // CORTO until something is selected.
                lblFrame.Text = tituloModal;
                lblFrame.TextColor = Color.Gray;
                lblstack.Text = tituloModal;
                lblstack.IsVisible = false;
                imgStack.IsVisible = true;
            }
        }
        public void setItemSeleccionadoDesc(string sDesc)
        {
            if (ListaItems != null)
            {
                // The first item with a matching description wins. The SelectedIndex setter
                // already calls SeleccionaItem, so it runs twice. If nothing matches, the
                // selection is unchanged.
                for (int i = 0; i < ListaItems.Count(); i++)
                {
                    if (ListaItems[i].Descripcion == sDesc)
                    {
                        SelectedIndex = i;
                        SeleccionaItem();
                        break;
                    }
                }
            }
            else
            {
                // When no list is loaded, the text goes straight into the label so that a value
                // can be displayed. SelectedIndex and TextColor are not changed.
                if (tipoControl == E_TipoPicker.FRAME)
                {
                    lblFrame.Text = sDesc;
                }
                else
                {
                    lblstack.Text = sDesc;
                    imgStack.IsVisible = false;
                    if (tipoControl == E_TipoPicker.CORTO)
                    {
                        lblstack.IsVisible = true;
                    }
                }
            }

        }
        public void setItemSeleccionadoDescMulti(string sDescMulti)
        {
            if (ListaItems != null)
            {
                // For example, with items A, B and C and the input "C,X,A", the result is "C,A".
                // Input order is kept and unknown names are dropped. Parts are not trimmed, so "
                // B" does not match. The inner loop does not stop at a match, so a description
                // that appears twice is appended twice.
                string[] aDescripciones = sDescMulti.Split(',');
                MultiSelectedString = "";
                foreach (string strDesc in aDescripciones)
                {
                    for (int i = 0; i < ListaItems.Count(); i++)
                    {
                        if (ListaItems[i].Descripcion == strDesc)
                        {
                            if (MultiSelectedString == "")
                            {
                                MultiSelectedString = strDesc;
                            }
                            else
                            {
                                MultiSelectedString = MultiSelectedString + "," + strDesc;
                            }
                        }
                    }
                }
            }
            else
            {
                // Without a list, the raw string is displayed as given and MultiSelectedString
                // keeps its previous value.
                if (tipoControl == E_TipoPicker.FRAME)
                {
                    lblFrame.Text = sDescMulti;
                }
                else
                {
                    lblstack.Text = sDescMulti;
                    imgStack.IsVisible = false;
                    if (tipoControl == E_TipoPicker.CORTO)
                    {
                        lblstack.IsVisible = true;
                    }
                }
            }
            // SeleccionaItem gives SelectedIndex priority, so the multi text is displayed only
            // while SelectedIndex is -1.
            SeleccionaItem();
        }
        public void setItemSeleccionadoCod(string sCod)
        {
            // Does nothing when no list is loaded or no code matches. Otherwise the first matching
            // Codigo is selected.
            if (ListaItems != null)
            {
                for (int i = 0; i < ListaItems.Count(); i++)
                {
                    if (ListaItems[i].Codigo == sCod)
                    {
                        SelectedIndex = i;
                        SeleccionaItem();
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// FRAME shows the framed field. CORTO shows the compact row with its label. Any other
        /// value shows the compact row with only the icon.
        /// </summary>
        public void rePintaPicker()
        {
            // The two containers are mutually exclusive. Only the compact row hides its label
            // outside CORTO.
            if (tipoControl == E_TipoPicker.FRAME)
            {
                frmPicker.IsVisible = true;
                stackPeqeno.IsVisible = false;
            }
            else if (tipoControl == E_TipoPicker.CORTO)
            {
                frmPicker.IsVisible = false;
                stackPeqeno.IsVisible = true;
            }
            else
            {
                frmPicker.IsVisible = false;
                stackPeqeno.IsVisible = true;
                lblstack.IsVisible = false;
            }

            // Both labels fall back to the title, which is null until tituloModal is set. A single
            // selection is then painted over them.
            lblFrame.Text = tituloModal;
            lblstack.Text = tituloModal;
            if (SelectedIndex != -1)
            {
                SeleccionaItem();
            }
        }
    }
}
