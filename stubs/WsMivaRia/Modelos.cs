// Stand-in del servicio web de la app (ws_service.asmx), según shared/ws-contract.md.
// Modelos: los nombres de campo son los de las clases Cls_* de la app (que lee con Newtonsoft),
// y los datos de partida (datos.json). Json empaqueta el "C-JSON": Base64 de GZip de JSON UTF-8.
using System.IO.Compression;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace WsMivaRia;

/// <summary>Cls_Item. Valores por defecto seguros para la app: sin incidencia (-1), textos "" y no null.</summary>
public class Item
{
    public string Pla_Cod, Cap_Cod, FechaAlta = "";
    public int Apartat_Cod = 1, Linea, Item_Cod;
    public string Valor = "";
    public int Ordre;
    public string ValorContingut = "", ProximaFecha = "", IO = "", Tipo = "T";
    public double MinValue, MaxValue;
    public string UserValue = "";
    public int Key, Sgc_Cod;
    public string AcCorrectoras;
    public int Cap_Consulta, Lin_Consulta, Multi_Id = -1;
    public string sOperacion = "";
    public int iNumPaso;
    public string TituloItem = "";
    public int Incidencia_Tipo = -1, Incidencia_Accion = -1;
    public string Incidencia_Comentario = "", Incidencia_ObsFinales = "", Incidencia_FechaCierre = "", Incidencia_Estado = "", sImagen = "", Colaborador = "";
    public Item Copia() => (Item)MemberwiseClone();
}

/// <summary>Cls_ItemStandBy: una fila de valor de una tarea tipo 37 en espera.</summary>
public class ItemStandBy
{
    public string Pla_Cod, Cap_Cod, FechaAlta;
    public int Apartat_Cod, Linea, Item_Cod, iMultiId, iNumPaso;
    public string Data, Valor, UserValue, OK;
    public int Key;
    public string ValorContingut, Tipo, TituloItem, DataReal;
    public int Incidencia_Tipo = -1, Incidencia_Accion = -1;
    public string Incidencia_Comentario, sImagen, TipoModificacion, Colaborador = "";
}

/// <summary>Cls_ConsultaIncidencia: una incidencia abierta ("O") o cerrada ("T").</summary>
public class Incidencia
{
    public string Pla_Cod, Cap_Cod;
    public int Item_Cod;
    public string Inc_Fecha, Inc_FechaCierre = "", Inc_Procedencia, Usu_Cod, Usu_Desc;
    public int TipoInc_Cod;
    public string TipoInc_Desc;
    public int Ac_Cod;
    public string Ac_Desc, Inc_Obs = "", Inc_ImgPath = "", Inc_Obs2 = "";
    public int sppi_cod, stc_cod, multiId;
    public string TCS_Desc, Pla_Desc, Cap_Desc, sii_estat = "O";
    public double maxRang, minRang;
    public string valor = "";
}

// ---- Datos de partida (datos.json) ----
public class Datos
{
    public Dictionary<string, string> Centro;                     // UCS, TCS, TCSDesc
    public List<Usuario> Usuarios;
    public List<Plan> Planes;
    public List<Ayuda> Ayudas;
    public List<Lista> Listas;
    public List<CodInt> TiposIncidencia, Acciones;
    public List<Infogen> Infogen;
    public List<CodTexto> AyudaGeneral;
    public Dictionary<string, string> ParametrosUCS;
    public List<string> DocCabeceras;                             // las 3 cabeceras de documentación
    public List<DocPlan> Documentacion;
    public List<IncSemilla> Incidencias;
    public Dictionary<string, Dictionary<string, string>> Mensajes; // ES / CA -> código -> texto
}
public class Usuario { public string Codigo, Clave, Desc; }
public class Plan { public string Pla_Cod, Pla_Desc, Pla_Ordre; public List<Capitulo> Capitulos; }
public class Capitulo
{
    public string Cap_Cod, Cap_Desc, Cap_Ordre, AcCorrectoras;
    public int Stc_Cod;
    public Dictionary<string, string> Parametros = new();
    public List<string> Ambitos = new();
    public List<Item> Items = new();
    [JsonIgnore] public Plan Plan;
    [JsonIgnore] public string Pla_Cod => Plan.Pla_Cod;
}
public class Ayuda { public string Pla_Cod, Cap_Cod; public int Apartat_Cod, Linea, Item_Cod; public string Titulo, Valor; }
public class Lista { public string sgc_cod, Valor, Valor2; }
public class CodInt { public int Codigo; public string Descripcion; }
public class CodTexto { public string Codigo, Descripcion; }
public class Infogen { public string Codigo, Descripcion, Valor; }
public class DocPlan { public string Codigo, Descripcion; public List<DocCapitulo> Capitulos; }
public class DocCapitulo { public string Cap_Cod, Cap_Desc; public List<List<string>> Documentos; } // [ámbito, nombre, URL]
/// <summary>Incidencia sembrada: Dias = días antes de hoy (sin salir del mes en curso).</summary>
public class IncSemilla
{
    public string Cap_Cod, Hora, Usuario, Obs, Obs2, valor;
    public int Linea, Item_Cod, multiId = -1, Dias, TipoInc, Accion;
    public bool Cerrada;
}

public static class Json
{
    static readonly JsonSerializerOptions Opc = new()
    {
        IncludeFields = true, PropertyNameCaseInsensitive = true,
        DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull,
    };
    public static string Texto(object o) => JsonSerializer.Serialize(o, Opc);
    public static T Lee<T>(string s) => JsonSerializer.Deserialize<T>(s, Opc);

    public static string Comprime(object o)
    {
        var ms = new MemoryStream();
        using (var gz = new GZipStream(ms, CompressionMode.Compress)) gz.Write(Encoding.UTF8.GetBytes(Texto(o)));
        return Convert.ToBase64String(ms.ToArray());
    }

    public static T Descomprime<T>(string b64)
    {
        using var gz = new GZipStream(new MemoryStream(Convert.FromBase64String(b64.Trim())), CompressionMode.Decompress);
        using var sr = new StreamReader(gz, Encoding.UTF8);
        return Lee<T>(sr.ReadToEnd());
    }
}
