/*
 * Fills a help panel from the shared list Variables.lElementosAyudaItem, with one block per entry:
 * a bold code label followed by the description shown as text, as an image fetched from a URL, or
 * as an embedded base64 image. CargaStacks rebuilds stackInfo from that list, and tapped images go
 * through EventoPulsar to Utils.AbreImagen. CargaGrid lays the same data out as a two-column grid,
 * using CreaTituloGrid and CreaDescripcionGrid for the cells. OnSizeAllocated sets the padding of
 * the host ContentView for the current orientation, and OnCancel hides that host and re-enables
 * rotation.
 */
using System;
using System.IO;
using System.Net;
using APP_MivaRia.Clases;
using APP_MivaRia.Interficies;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace APP_MivaRia.UserControls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ModalInfo : StackLayout
    {
        /// <summary>
        /// Fixed height for each row that CargaGrid adds; rows use an Absolute unit, so they are
        /// not sized to their text.
        /// </summary>
        int iMinHeight = 40;
        public ModalInfo()
        {
            InitializeComponent();
            // Runs after InitializeComponent, because it sets properties on XAML-named elements
            // that exist only once that call has run.
            Inicialitza();
        }

        void Inicialitza() 
        {
            // The title text is looked up through Utils.Mensaje by key, and the font size comes
            // from a shared setting.
            lblTituloAyuda.Text = Utils.Mensaje("T_ayuda");
            lblTituloAyuda.FontSize = Variables.FontSizeGrid;
        }

        public void CargaStacks()
        {
            // A null list leaves the current content untouched, while an empty list clears it and
            // adds nothing.
            if (Variables.lElementosAyudaItem != null)
            {
                stackInfo.Children.Clear();

                foreach (Cls_StrCodigo_Descripcion tar in Variables.lElementosAyudaItem)
                {
                    StackLayout st = new StackLayout() { Orientation = StackOrientation.Vertical, Spacing = 0 };

                    // Null fields are replaced with "" on the shared list item itself, so the list
                    // is changed as a side effect.
                    if (tar.Codigo == null)
                    {
                        tar.Codigo = "";
                    }

                    Label lbl = new Label
                    {
                        Margin = new Thickness(5, 5, 5, 10),
                        TextColor = Color.Black,
                        Text = tar.Codigo,
                        HorizontalOptions = LayoutOptions.StartAndExpand,
                        VerticalOptions = LayoutOptions.CenterAndExpand,
                        FontAttributes = FontAttributes.Bold,
                        FontSize = Variables.FontSizeGrid + 1,
                    };

                    st.Children.Add(lbl);
                    if (tar.Descripcion == null)
                    {
                        tar.Descripcion = "";
                    }
                    // The "<p><img" test runs first, so a description that has both markers takes
                    // the URL path and not the "IMG:" path.
                    if (tar.Descripcion.Contains("<p><img"))
                    {
                        string url = tar.Descripcion;

                        try
                        {
                            // IndexOf returns -1 when "src=" is missing, and Substring(-1) then throws
                            // inside the try block, so such an entry keeps just its bold code.
                            url = url.Substring(url.IndexOf("src="));
                            // Splitting on the double quote puts the attribute value at index 1,
                            // e.g. src="PATH" /> gives ["src=", "PATH", " />"]. If no quote
                            // follows, index 1 throws and the catch below swallows it.
                            url = url.Split('\"')[1];

                            // Backslashes become forward slashes, and then a doubled slash right
                            // after ".com" is collapsed, so ".com/\img" ends up as ".com/img".
                            url = url.Replace("\\", "/");
                            url = url.Replace(".com//", ".com/");

                            // The request is synchronous and blocks this thread until a response
                            // arrives. GetResponse throws a WebException on error statuses, which
                            // lands in the empty catch, so the entry keeps only its code label.
                            HttpWebRequest webRequest = (HttpWebRequest)WebRequest.Create(url);

                            using (HttpWebResponse resp = (HttpWebResponse)webRequest.GetResponse())
                            {
                                if (resp != null && resp.StatusCode == HttpStatusCode.OK)
                                {
                                    TapGestureRecognizer TapCoordenada = new TapGestureRecognizer();
                                    TapCoordenada.Tapped += EventoPulsar;
                                    Uri uri = new Uri(url);

                                    // EventoPulsar checks ClassId "AbreImagen" before it opens the
                                    // image.
                                    Image imgAux = new Image { ClassId = "AbreImagen", Margin = new Thickness(15, 0, 5, 10), HorizontalOptions = LayoutOptions.StartAndExpand, VerticalOptions = LayoutOptions.CenterAndExpand, HeightRequest = 200 };
                                    imgAux.GestureRecognizers.Add(TapCoordenada);

                                    // The earlier request only confirms that the URL answers with
                                    // OK; FromUri fetches the image again for display.
                                    imgAux.Source = ImageSource.FromUri(uri);

                                    st.Children.Add(imgAux);
                                }
                            }
                        }
                        catch (Exception)
                        {

                        }
                        
                    }
                    else
                    {
                        // Replace removes every "IMG:" in the text, not only a leading one, before
                        // the rest is read as base64.
                        if(tar.Descripcion.Contains("IMG:"))
                        {
                            TapGestureRecognizer TapCoordenada = new TapGestureRecognizer();
                            TapCoordenada.Tapped += EventoPulsar;

                            Image imgAux = new Image { ClassId = "AbreImagen", Margin = new Thickness(15, 0, 5, 10), HorizontalOptions = LayoutOptions.StartAndExpand, VerticalOptions = LayoutOptions.CenterAndExpand, HeightRequest = 200 };
                            imgAux.GestureRecognizers.Add(TapCoordenada);

                            // The lambda captures tar and runs whenever the image source opens its
                            // stream, so decoding happens then and not while this loop runs.
                            imgAux.Source = ImageSource.FromStream(() => new MemoryStream(Convert.FromBase64String(tar.Descripcion.Replace("IMG:", ""))));

                            st.Children.Add(imgAux);
                        }
                        else
                        {
                            Label lblInfo = new Label
                            {
                                TextColor = Color.Black,
                                Margin = new Thickness(15, 0, 5, 10),
                                Text = tar.Descripcion,
                                HorizontalOptions = LayoutOptions.StartAndExpand,
                                VerticalOptions = LayoutOptions.CenterAndExpand,
                                FontSize = Variables.FontSizeGrid - 1
                            };

                            st.Children.Add(lblInfo);
                        }
                    }

                    stackInfo.Children.Add(st);
                }
        
                // Height is the value from the last completed layout, and it is -1 before the
                // first layout, so the new children are not counted yet.
                scrInfo.HeightRequest = stackInfo.Height;
            }
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);

            // Width greater than height is treated as landscape and gets even padding; portrait
            // and square sizes get a 175-unit top padding. The cast needs the parent to be a
            // ContentView, and the null check covers the case where there is no parent yet.
            if (width > height)
            {
                ContentView ctrl = (ContentView)this.Parent;

                if (ctrl != null)
                {
                    ctrl.Padding = new Thickness(10, 10, 10, 10);
                }
            }
            else
            {
                ContentView ctrl = (ContentView)this.Parent;

                if (ctrl != null)
                {
                    ctrl.Padding = new Thickness(10, 175, 10, 0);
                }
            }

        }

        void CargaGrid()
        {
            if (Variables.lElementosAyudaItem != null)
            {
                stackInfo.Children.Clear();

                int iRow = 0;
                // The black background shows through the 1-unit padding and spacing, so those gaps
                // appear as 1-unit lines around each cell.
                Grid grdInfo = new Grid
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    RowSpacing = 1, //Spacing.
                    ColumnSpacing = 1,
                    BackgroundColor = Color.Black,
                    Padding = new Thickness(1, 1, 1, 1), // border thickness.  
                    ColumnDefinitions = 
                    {
                        new ColumnDefinition { Width =  100 }, //Codigo.  
                        new ColumnDefinition { Width = GridLength.Auto }, //Descripcion.  
                    }
                };

                foreach (Cls_StrCodigo_Descripcion tar in Variables.lElementosAyudaItem)
                {
                    // One fixed-height row is added per item, and iRow keeps the row index in step
                    // with the cells placed in column 0 and column 1.
                    grdInfo.RowDefinitions.Add(new RowDefinition { Height = new GridLength(iMinHeight, GridUnitType.Absolute) });

                    grdInfo.Children.Add(CreaTituloGrid(tar.Codigo), 0, iRow);
                    grdInfo.Children.Add(CreaDescripcionGrid(tar.Descripcion), 1, iRow);
                    iRow++;

                }
                scrInfo.HeightRequest = grdInfo.Height;

                stackInfo.Children.Add(grdInfo);
            }
        }

        /// <summary>
        /// Code cell: bold text centred both ways on light gray, filling its cell, with 10 units of
        /// padding above and below.
        /// </summary>
        public Label CreaTituloGrid(string titulo)
        {
            Label lbl = new Label()
            {
                Text = titulo,
                FontAttributes = FontAttributes.Bold
            };

            lbl.TextColor = Color.Black;
            lbl.VerticalTextAlignment = TextAlignment.Center;
            lbl.HorizontalTextAlignment = TextAlignment.Center;
            lbl.VerticalOptions = LayoutOptions.FillAndExpand;
            lbl.HorizontalOptions = LayoutOptions.FillAndExpand;
            lbl.BackgroundColor = Color.LightGray;
            lbl.Margin = new Thickness(0, 0, 0, 0);
            lbl.Padding = new Thickness(0, 10, 0, 10);


            return lbl;
        }

        /// <summary>
        /// Description cell: text on white, centred vertically and left-aligned, with a 5-unit left
        /// inset.
        /// </summary>
        public Label CreaDescripcionGrid(string descripcion)
        {
            Label lbl = new Label()
            {
                Text = descripcion
            };

            lbl.TextColor = Color.Black;
            lbl.BackgroundColor = Color.White;
            lbl.VerticalTextAlignment = TextAlignment.Center;
            lbl.VerticalOptions = LayoutOptions.FillAndExpand;
            lbl.HorizontalOptions = LayoutOptions.FillAndExpand;
            lbl.Margin = new Thickness(0, 0, 0, 0);
            lbl.Padding = new Thickness(5, 10, 0, 10);

            return lbl;
        }

        private void OnCancel(object sender, EventArgs e)
        {
            // The parent must be a ContentView; hiding it closes the whole modal, not just this
            // layout.
            var contentControl = (ContentView)Parent;
            contentControl.IsVisible = false;

            // Rotation is re-enabled through the platform implementation of IScreenOrientation
            // resolved by DependencyService.
            DependencyService.Get<IScreenOrientation>().EnableRotation();
        }

        private void EventoPulsar(object sender, EventArgs e)
        {
            // This is an exact type match, so a subclass of Image would not open.
            if (sender.GetType() == typeof(Image))
            {
                Image img = (Image)sender;

                if (img.ClassId == "AbreImagen")
                {
                    Utils.AbreImagen(img);
                }
            }
        }
    }
}
