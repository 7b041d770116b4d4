// Sustituto del paquete Rg.Plugins.Popup, que el registro de paquetes de aquí no sirve.
// Solo lo que la app llama: PopupPage, PopupNavigation.Instance (PushAsync / PopAsync) y las
// formas estáticas antiguas que usa CustomControlPicker. Guarda la pila de popups abiertos; un
// popup está en pantalla desde su PushAsync hasta su PopAsync, y recibe Appearing / Disappearing
// como en el dispositivo.
using System.Collections.Generic;
using System.Threading.Tasks;
using Rg.Plugins.Popup.Contracts;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;

namespace Rg.Plugins.Popup.Pages
{
    public class PopupPage : ContentPage
    {
    }
}

namespace Rg.Plugins.Popup.Contracts
{
    public interface IPopupNavigation
    {
        IReadOnlyList<PopupPage> PopupStack { get; }
        Task PushAsync(PopupPage page, bool animate = true);
        Task PopAsync(bool animate = true);
    }
}

namespace Rg.Plugins.Popup.Services
{
    public static class PopupNavigation
    {
        public static IPopupNavigation Instance { get; } = new PopupNavigationImpl();

        public static Task PushAsync(PopupPage page, bool animate = true) => Instance.PushAsync(page, animate);

        public static Task PopAsync(bool animate = true) => Instance.PopAsync(animate);

        private class PopupNavigationImpl : IPopupNavigation
        {
            private readonly List<PopupPage> pila = new List<PopupPage>();

            public IReadOnlyList<PopupPage> PopupStack => pila;

            public Task PushAsync(PopupPage page, bool animate = true)
            {
                page.Parent = Application.Current;
                pila.Add(page);
                page.SendAppearing();
                return Task.CompletedTask;
            }

            // Sin popups abiertos no hace nada.
            public Task PopAsync(bool animate = true)
            {
                if (pila.Count > 0)
                {
                    PopupPage page = pila[pila.Count - 1];
                    pila.RemoveAt(pila.Count - 1);
                    page.SendDisappearing();
                    page.Parent = null;
                }
                return Task.CompletedTask;
            }
        }
    }
}

namespace Rg.Plugins.Popup.Extensions
{
    // La app solo importa este espacio de nombres; no llama a ninguna de sus extensiones.
    public static class NavigationExtension
    {
    }
}
