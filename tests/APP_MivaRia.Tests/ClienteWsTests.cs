/*
 * Tests parts of the Utils web-service client and of InputAlertDialog that need no host. It covers
 * tag extraction from the response envelope, and the status codes returned for a valid reply, an
 * HTTP error and a missing server. It also covers the Base64 GZip JSON round trip and the dialog's
 * closing task. The assembly attribute below runs the assembly's tests one at a time, so no two
 * overlap on the shared screen state or on the port in Servidor.Puerto.
 */
using System;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using APP_MivaRia.Clases;
using APP_MivaRia.UserControls.PopUpDialog;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace APP_MivaRia.Tests
{
    // Reglas del cliente del web service y de los popups que no necesitan ningún anfitrión.
    public class ClienteWsTests
    {
        [Fact]
        public void DevuelveValorXML_LeeLaEtiquetaYDevuelveElErrorSiFalta()
        {
            string sXml = "<Cls_Retorno_CAMPO_STRING><RESP_Status>-5</RESP_Status><RESP_Desc>No</RESP_Desc><Valor>abc</Valor></Cls_Retorno_CAMPO_STRING>";
            Assert.Equal("-5", Utils.DevuelveValorXML(sXml, "RESP_Status"));
            Assert.Equal("abc", Utils.DevuelveValorXML(sXml, "Valor"));
            // Sin etiqueta de cierre (<Valor />) o sin etiqueta, vuelve el texto de la excepción.
            string sSinValor = Utils.DevuelveValorXML("<RESP_Status>0</RESP_Status><Valor />", "Valor");
            // With <Valor /> there is no closing tag, so the result is an exception message that
            // is not empty and has no markup.
            Assert.DoesNotContain("<", sSinValor);
            Assert.NotEqual("", sSinValor);
            Assert.NotEqual("", Utils.DevuelveValorXML(sXml, "Token"));
        }

        [Fact]
        public async Task LlamarWS_ValorVacioErrorHttpYSinConexion()
        {
            using (var listener = new HttpListener())
            {
                // Listens on loopback at Servidor.Puerto, where the client under test sends its
                // calls.
                listener.Prefixes.Add("http://127.0.0.1:" + Servidor.Puerto + "/");
                listener.Start();
                Task respuestas = Task.Run(async () =>
                {
                    // Exactly two requests are answered, the first with 200 and the second with
                    // 500, both with the same valid body, so the -998 below comes from the HTTP
                    // status alone.
                    foreach (int iHttp in new[] { 200, 500 })
                    {
                        var ctx = await listener.GetContextAsync();
                        ctx.Response.StatusCode = iHttp;
                        byte[] b = Encoding.UTF8.GetBytes("<Cls_Retorno_CAMPO_STRING><RESP_Status>0</RESP_Status><RESP_Desc>OK</RESP_Desc><Valor /></Cls_Retorno_CAMPO_STRING>");
                        await ctx.Response.OutputStream.WriteAsync(b, 0, b.Length);
                        ctx.Response.Close();
                    }
                });
                Cls_Retorno_CAMPO_STRING cRet = await Utils.LlamarWS_Cls_Retorno_CAMPO_STRING("CARGA_LISTA", "Token=x&SgcCod=1");
                Assert.Equal(0, cRet.RESP_Status);
                Assert.Equal("OK", cRet.RESP_Desc);
                // An empty <Valor /> comes back as an empty string, not as an error text.
                Assert.Equal("", cRet.Valor);
                Assert.Equal(-998, (await Utils.LlamarWS_Cls_Retorno_CAMPO_STRING("CARGA_LISTA", "")).RESP_Status);
                await respuestas;
            }
            // The listener is disposed by now, so nothing answers and the client reports -999.
            Assert.Equal(-999, (await Utils.LlamarWS_Cls_Retorno_CAMPO_STRING("CARGA_LISTA", "")).RESP_Status);
        }

        [Fact]
        public void Comprime_Descomprime_JSON_IdaYVuelta()
        {
            string sJson = "[{\"Codigo\":\"T_Si\",\"Descripcion\":\"Sí, contraseña ç\"}]";
            string sComprimido = Utils.Comprime_JSON(sJson);
            Assert.Equal(sJson, Utils.Descomprime_JSON(sComprimido));
            // 0x1f is the first byte of the GZip header, so the Base64 text holds raw GZip data.
            Assert.Equal(0x1f, Convert.FromBase64String(sComprimido)[0]);
            Assert.ThrowsAny<Exception>(() => Utils.Descomprime_JSON("no es base64!"));
        }

        [Fact]
        public async Task InputAlertDialog_DevuelveLaRespuestaODefaultAlCerrarse()
        {
            var popup = new InputAlertDialog<string>(new ContentView());
            await PopupNavigation.Instance.PushAsync(popup, true);
            // The answer is set before popping, and PageClosedTask yields it once the popup is
            // gone.
            popup.PageClosedTaskCompletionSource.SetResult("Sí");
            await PopupNavigation.Instance.PopAsync(true);
            Assert.Equal("Sí", await popup.PageClosedTask);

            var sinRespuesta = new InputAlertDialog<Cls_Documento_Adjunto>(new ContentView());
            await PopupNavigation.Instance.PushAsync(sinRespuesta, true);
            // With no answer the task stays pending while the popup is open, and popping completes
            // it with null, the default for a class type.
            Assert.False(sinRespuesta.PageClosedTask.IsCompleted);
            await PopupNavigation.Instance.PopAsync(true);
            Assert.Null(await sinRespuesta.PageClosedTask);
            Assert.Empty(PopupNavigation.Instance.PopupStack);
            await PopupNavigation.Instance.PopAsync(true);
        }
    }
}
