// Stand-in del servicio web de la app (ws_service.asmx), según shared/ws-contract.md.
// Arranque: dotnet run --project stubs/WsMivaRia -- --urls http://127.0.0.1:5080 (sólo direcciones loopback).
// POST /ws_service.asmx/{METODO} con el cuerpo form-encoded que envía la app; responde el sobre XML
// Cls_Retorno_CAMPO_STRING. GET /instalaciones_logo/{UCS}.png da un logo en blanco.
using System.Net;
using System.Text;
using System.Text.RegularExpressions;

namespace WsMivaRia;

public static class Programa
{
    /// <summary>PNG de 1x1 píxel blanco (logo de relleno).</summary>
    static readonly byte[] Logo = Convert.FromBase64String(
        "iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAIAAACQd1PeAAAADElEQVR42mP4//8/AAX+Av4zEpUUAAAAAElFTkSuQmCC");

    /// <summary>Crea la aplicación con un estado nuevo sembrado desde datos.json (uno por llamada).</summary>
    public static WebApplication Crea(string[] args)
    {
        var b = WebApplication.CreateBuilder(new WebApplicationOptions { Args = args, ContentRootPath = AppContext.BaseDirectory });
        b.Logging.SetMinimumLevel(LogLevel.Warning);
        var urls = b.Configuration["urls"];
        if (string.IsNullOrWhiteSpace(urls)) urls = "http://127.0.0.1:5080";
        foreach (var u in urls.Split(';', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)) CompruebaLoopback(u);
        foreach (var e in b.Configuration.GetSection("Kestrel:Endpoints").GetChildren()) CompruebaLoopback(e["Url"] ?? "");
        b.WebHost.UseUrls(urls);

        var estado = new Estado(Json.Lee<Datos>(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "datos.json"))));
        var app = b.Build();
        app.MapPost("/ws_service.asmx/{metodo}", async (string metodo, HttpRequest req) =>
        {
            using var sr = new StreamReader(req.Body, Encoding.UTF8);
            var r = estado.Ejecuta(metodo, Formulario.Lee(await sr.ReadToEndAsync()));
            return Results.Content(Sobre(r ?? new Resp(-1, $"Método desconocido: {metodo}")), "text/xml", Encoding.UTF8, r == null ? 404 : 200);
        });
        app.MapGet("/instalaciones_logo/{ucs}.png", (string ucs) => ucs == estado.Ucs ? Results.Bytes(Logo, "image/png") : Results.NotFound());
        return app;
    }

    public static void Main(string[] args) => Crea(args).Run();

    /// <summary>Rechaza cualquier dirección que no sea loopback (127.0.0.0/8, ::1 o localhost).</summary>
    static void CompruebaLoopback(string url)
    {
        var m = Regex.Match(url, @"^\w+://(\[[^\]]*\]|[^:/]*)");
        var host = m.Success ? m.Groups[1].Value.Trim('[', ']') : "";
        if (!host.Equals("localhost", StringComparison.OrdinalIgnoreCase) && !(IPAddress.TryParse(host, out var ip) && IPAddress.IsLoopback(ip)))
            throw new InvalidOperationException($"WsMivaRia sólo escucha en direcciones loopback; se rechaza '{url}'.");
    }

    /// <summary>Sobre de respuesta; la app lo lee buscando las etiquetas, sin parser XML.</summary>
    static string Sobre(Resp r) =>
        "<?xml version=\"1.0\" encoding=\"utf-8\"?><Cls_Retorno_CAMPO_STRING xmlns=\"http://tempuri.org/\">" +
        $"<RESP_Status>{r.St}</RESP_Status><RESP_Desc>{Limpia(r.Desc)}</RESP_Desc>" +
        (string.IsNullOrEmpty(r.Valor) ? "<Valor />" : $"<Valor>{Limpia(r.Valor)}</Valor>") + "</Cls_Retorno_CAMPO_STRING>";

    /// <summary>La app no deshace entidades XML: se evitan &amp;, &lt; y &gt; en lugar de escaparlos.</summary>
    static string Limpia(string s) => (s ?? "").Replace("&", "y").Replace("<", "«").Replace(">", "»").ReplaceLineEndings(" ");
}

/// <summary>Campos del cuerpo: se parte por '&amp;' y el primer '=', y se decodifica cada valor ('+' = espacio).</summary>
public class Formulario : Dictionary<string, string>
{
    public Formulario() : base(StringComparer.OrdinalIgnoreCase) { }

    public static Formulario Lee(string cuerpo)
    {
        var f = new Formulario();
        foreach (var par in cuerpo.Split('&', StringSplitOptions.RemoveEmptyEntries))
        {
            var k = par.IndexOf('=');
            f.TryAdd(WebUtility.UrlDecode(k < 0 ? par : par[..k]).Trim(), k < 0 ? "" : WebUtility.UrlDecode(par[(k + 1)..]));
        }
        return f;
    }

    public new string this[string k] => TryGetValue(k, out var v) ? v : "";
    public int Int(string k) => int.TryParse(this[k].Trim(), out var i) ? i : throw new ArgumentException($"Parámetro {k} no válido: '{this[k]}'");
}
