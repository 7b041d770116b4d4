using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using APP_MivaRia.Clases;
using APP_MivaRia.Droid;
using APP_MivaRia.UserControls;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

namespace APP_MivaRia.Tests
{
    // Arranque de la app como lo hace el anfitrión Android, y lo que hace un usuario con lo que ve
    // (siempre en el hilo UI de la pantalla sustituta, Pantalla).
    public static class Ayudas
    {
        // Arranque como en el dispositivo: MainActivity creada y OnCreate; vuelve cuando se ve la primera
        // página. Cada arranque es un proceso nuevo (los estáticos de la app vuelven a su valor
        // inicial); con 'instalacionNueva' el SQLite de la app empieza vacío. 'antes' prepara la actividad.
        public static async Task<MainActivity> ArrancaApp(Action<MainActivity> antes = null, bool instalacionNueva = true)
        {
            Pantalla.Reinicia();
            ReiniciaEstaticos();
            if (instalacionNueva) await new ConexionSQLite().DropALLTables();
            var actividad = new MainActivity();
            antes?.Invoke(actividad);
            await Pantalla.Arranca(actividad);
            await Pantalla.Espera(() => Pantalla.PaginaActual);
            return actividad;
        }

        // Valor inicial de cada campo estático no readonly de la app, tomado antes del primer arranque.
        // La conexión SQLite (readonly) se abre una vez por proceso, así que HOME es uno por proceso.
        static Dictionary<FieldInfo, object> inicial;

        static void ReiniciaEstaticos()
        {
            if (inicial == null)
            {
                string home = Path.Combine(Path.GetTempPath(), "mivaria-" + Guid.NewGuid().ToString("N"));
                Directory.CreateDirectory(Path.Combine(home, "Documents"));
                Environment.SetEnvironmentVariable("HOME", home);
                inicial = new[] { typeof(App).Assembly, typeof(MainActivity).Assembly }.SelectMany(a => a.GetTypes())
                    .Where(t => !t.ContainsGenericParameters)
                    .SelectMany(t => t.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    .Where(f => !f.IsLiteral && !f.IsInitOnly).ToDictionary(f => f, f => f.GetValue(null));
            }
            foreach (var campo in inicial) campo.Key.SetValue(null, campo.Value);
        }

        // Inicia sesión en el login con el centro 1-1 y espera la página de tareas de hoy.
        public static async Task Entra(string usuario = "usuario1", string clave = "clave1")
        {
            await Escribe(await Vista<Entry>("txtCentro"), "1-1");
            await Escribe(await Vista<Entry>("txtUsuario"), usuario);
            await Escribe(await Vista<Entry>("txtContrasenya"), clave);
            await Pulsa(await Vista<Button>("btnLogin"));
            await EsperaPagina<PlanesHoy>();
        }

        // La vista con ese x:Name en la página actual.
        public static Task<T> Vista<T>(string xName) where T : Element =>
            Pantalla.EnUI(() => Pantalla.PaginaActual.FindByName<T>(xName) ?? throw new InvalidOperationException($"No hay {typeof(T).Name} '{xName}' en {Pantalla.PaginaActual}."));

        // El Label o Button visible con ese texto: primero en los popups abiertos, luego en la página actual.
        public static Task<T> ConTexto<T>(string texto) where T : View =>
            Pantalla.Espera(() => EnPantalla().OfType<T>().FirstOrDefault(v => (v as Label)?.Text == texto || (v as Button)?.Text == texto));

        // El toque llega a la vista o, si no tiene gesto, al primer contenedor que lo tenga.
        public static Task Toca(View vista) => Pantalla.EnUI(() =>
        {
            while (!vista.GestureRecognizers.OfType<TapGestureRecognizer>().Any()) vista = (View)vista.Parent;
            foreach (TapGestureRecognizer t in vista.GestureRecognizers.OfType<TapGestureRecognizer>().ToList()) t.SendTapped(vista);
        });

        // Pulsa lo que se ve con ese texto: el botón, o la fila o etiqueta que recibe el toque.
        public static async Task PulsaTexto(string texto)
        {
            View vista = await ConTexto<View>(texto);
            if (vista is Button boton) await Pulsa(boton); else await Toca(vista);
        }

        public static Task<T> PorClassId<T>(string classId) where T : View =>
            Pantalla.Espera(() => EnPantalla().OfType<T>().FirstOrDefault(v => v.ClassId == classId));

        public static Task<Page> EsperaPagina<T>() where T : Page =>
            Pantalla.Espera(() => Pantalla.PaginaActual is T ? Pantalla.PaginaActual : null);

        public static Task<Alerta> EsperaAlerta(string titulo) =>
            Pantalla.Espera(() => Pantalla.Alertas.FirstOrDefault(a => a.Titulo == titulo));

        public static Task Pulsa(Button boton) => Pantalla.EnUI(() => boton.SendClicked());

        public static Task Escribe(Entry entry, string texto) => Pantalla.EnUI(() => entry.Text = texto);

        // ---------- páginas de registros ----------
        // Todo el árbol bajo el elemento, visible o no.
        public static IEnumerable<Element> Bajo(Element e) =>
            new[] { e }.Concat(((IElementController)e).LogicalChildren.SelectMany(Bajo));

        // El control del ítem con esa etiqueta, que comparte su ClassId (el índice del registro), o el
        // del registro siguiente (la pareja del tipo 35).
        public static Task<T> Celda<T>(string item, int siguiente = 0) where T : View => Pantalla.Espera(() =>
        {
            var vs = Bajo(Pantalla.PaginaActual).ToList();
            string id = vs.OfType<Label>().FirstOrDefault(l => l.Text == item && int.TryParse(l.ClassId, out _))?.ClassId;
            return id == null ? null : vs.OfType<T>().FirstOrDefault(v => !(v is Label) && v.ClassId == (int.Parse(id) + siguiente).ToString());
        });

        // La lista del ítem con esa etiqueta, o el selector de línea que muestra ese texto.
        public static Task<CustomControlPicker> Lista(string texto) => Pantalla.Espera(() =>
        {
            var vs = Bajo(Pantalla.PaginaActual).ToList();
            string id = vs.OfType<Label>().FirstOrDefault(l => l.Text == texto && l.ClassId != null)?.ClassId;
            return vs.OfType<CustomControlPicker>().FirstOrDefault(p => p.customClassId == id || Bajo(p).OfType<Label>().Any(l => l.IsVisible && l.Text == texto));
        });

        // Cuando la página ha acabado de cargar, abre la lista y elige la opción en ModalSeleccionaPage.
        public static async Task Elige(CustomControlPicker lista, string opcion)
        {
            await Pantalla.Espera(() => Pantalla.PaginaActual.FindByName<View>("modalCargando")?.IsVisible != true);
            await Toca(lista);
            await EsperaPagina<ModalSeleccionaPage>();
            await PulsaTexto(opcion);
            await Pantalla.Espera(() => !(Pantalla.PaginaActual is ModalSeleccionaPage));
        }

        // Toca la celda numérica del ítem, teclea el número ('-' es la tecla ±) y lo acepta.
        public static async Task Teclea(string item, string numero)
        {
            await Toca(await Celda<StackLayout>(item));
            var teclado = await Vista<TecladoNumerico>("cTecladoNum");
            await Pantalla.Espera(() => ((View)teclado.Parent).IsVisible);
            foreach (char c in numero)
                await Pulsa(await Pantalla.EnUI(() => Bajo(teclado).OfType<Button>().First(b => b.Text == (c == '-' ? "±" : c.ToString()))));
            await Toca(await Pantalla.EnUI(() => Bajo(teclado).OfType<Image>().First(i => i.ClassId == "img_guardar")));
            await Pantalla.Espera(() => !((View)teclado.Parent).IsVisible);
        }

        // Línea 1 del capítulo 301: la fecha y la hora (sin disposición no se abren sus diálogos, se fija
        // lo que eligen), el cronómetro hasta 0:00:01 y el producto, que rellena su proveedor.
        public static async Task RellenaFechaHoraCronoYProducto(DateTime caducidad, TimeSpan llegada)
        {
            var fecha = await Celda<DatePicker>("Fecha de caducidad");
            await Pantalla.EnUI(() => fecha.Date = caducidad);
            var hora = await Celda<TimePicker>("Hora de llegada");
            await Pantalla.EnUI(() => hora.Time = llegada);
            await Toca(await Celda<StackLayout>("Tiempo de descarga"));
            var crono = await Vista<ModalCronometro>("modalcrono");
            await Toca(Bajo(crono).OfType<Image>().First());
            await Pantalla.Espera(() => Bajo(crono).OfType<Label>().Any(l => l.Text == "0:00:01"));
            await Toca(Bajo(crono).OfType<Image>().First(i => i.ClassId == "img_guardar"));
            await Elige(await Lista("Producto"), "Pollo entero");
            await Pantalla.Espera(() => Bajo(Pantalla.PaginaActual).OfType<Entry>().Any(e => e.Text == "Avícola del Vallès"));
        }

        public static async Task Guarda()
        {
            await Toca(await PorClassId<StackLayout>("img_guardar"));
            await PulsaTexto(Utils.Mensaje("T_Si"));
        }

        // En el formulario de la incidencia: elige el tipo y la acción correctora y la guarda.
        public static async Task RegistraIncidencia(string tipo, string accion)
        {
            await EsperaPagina<Incidencias>();
            await Elige(await Vista<CustomControlPicker>("cmbTipoIncidencia"), tipo);
            await Elige(await Vista<CustomControlPicker>("cmbAccionCorrectora"), accion);
            await Toca(await PorClassId<StackLayout>("StackGuardar"));
            await PulsaTexto(Utils.Mensaje("T_Si"));
        }

        // La etiqueta de la columna del capítulo cuando muestra ese valor, acabada la carga de la lista
        // (CapitulosHoy: 1 = pendientes, 2 = incidencias; CapitulosEspor: 2 = registros, 3 = incidencias; " " = cero).
        public static Task<Label> Contador(string capitulo, int columna, string valor) => Pantalla.Espera(() =>
        {
            if (Pantalla.PaginaActual.FindByName<View>("modalCargando")?.IsVisible != false) return null;
            var ls = Bajo(Pantalla.PaginaActual).OfType<Label>().ToList();
            string fila = ls.FirstOrDefault(l => l.Text == capitulo)?.ClassId.Split(';')[0];
            return ls.FirstOrDefault(l => l.ClassId == fila + ";" + columna && l.Text == valor);
        });

        // La cámara y la galería sustitutas devuelven desde ahora una foto PNG de 1x1 con ese nombre.
        public static void Foto(string nombre = "foto")
        {
            string f = Path.Combine(Path.GetTempPath(), "mivaria-" + Guid.NewGuid().ToString("N"), nombre + ".png");
            Directory.CreateDirectory(Path.GetDirectoryName(f));
            File.WriteAllBytes(f, Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAIAAACQd1PeAAAADElEQVR42mP4//8/AAX+Av4zEpUUAAAAAElFTkSuQmCC"));
            Environment.SetEnvironmentVariable("MIVARIA_FOTO", f);
        }

        static IEnumerable<Element> EnPantalla() =>
            PopupNavigation.Instance.PopupStack.Reverse().Append(Pantalla.PaginaActual).SelectMany(Arbol);

        static IEnumerable<Element> Arbol(Element e) =>
            e is VisualElement v && !v.IsVisible ? Enumerable.Empty<Element>()
            : new[] { e }.Concat(((IElementController)e).LogicalChildren.SelectMany(Arbol));
    }
}
