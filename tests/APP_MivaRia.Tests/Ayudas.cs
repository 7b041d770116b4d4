using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using APP_MivaRia.Clases;
using APP_MivaRia.Droid;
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

        static IEnumerable<Element> EnPantalla() =>
            PopupNavigation.Instance.PopupStack.Reverse().Append(Pantalla.PaginaActual).SelectMany(Arbol);

        static IEnumerable<Element> Arbol(Element e) =>
            e is VisualElement v && !v.IsVisible ? Enumerable.Empty<Element>()
            : new[] { e }.Concat(((IElementController)e).LogicalChildren.SelectMany(Arbol));
    }
}
