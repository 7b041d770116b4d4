// Stand-in del servicio web de la app (ws_service.asmx), según shared/ws-contract.md.
// Estado en memoria sembrado desde datos.json; cada Programa.Crea construye uno nuevo. Los contadores
// (NumItems, NumIncidencias) se calculan siempre a partir del estado, así reflejan cada cambio.
//
// GUARDA_ITEMS_OFFLINE responde siempre -9999 con un Cls_Item_OFFON por ítem recibido. Un ítem se rechaza
// (CodError != 0, con DescError legible) cuando:
//   1 = su plan/capítulo (Pla_Cod, Cap_Cod) no existe;
//   2 = el capítulo no es del TipoCapitulo enviado;
//   3 = (Linea, Item_Cod) no es un ítem del capítulo (p. ej. Item_Cod 999);
//   4 = un ítem de Tipo "N" o "Z" trae un valor que no es un número (p. ej. "abc").
// El resto se guarda (CodError 0) igual que el guardado en línea correspondiente.
using System.Globalization;

namespace WsMivaRia;

public record Resp(int St, string Desc, string Valor = "");

public class Sesion { public string Usuario, UsuarioDesc, UCS; }

/// <summary>Tarea tipo 37: pendiente ("P"), finalizada ("F") o eliminada ("B").</summary>
public class Tarea
{
    public string Pla_Cod, Cap_Cod, Fecha, DescLin, Usuario, Colab, Estado, Clave;
    public int Linea, MultiId, Paso;
    public List<Item> Valores = new();
}

public class Estado
{
    static readonly CultureInfo Inv = CultureInfo.InvariantCulture;
    const string FmtFechaHora = "dd/MM/yyyy HH:mm:ss", FmtFecha = "dd/MM/yyyy";
    readonly Datos d;
    readonly List<Capitulo> caps;
    readonly Dictionary<string, Sesion> sesiones = new();
    readonly List<Item> valores = new();          // 31/32/35/36 con Multi_Id -1; 33/34 con el Multi_Id de la instancia
    readonly List<Tarea> tareas = new();
    readonly List<Incidencia> incidencias = new();
    readonly object cerrojo = new();
    int sigTarea = 1;

    public string Ucs => d.Centro["UCS"];

    public Estado(Datos datos)
    {
        d = datos;
        caps = d.Planes.SelectMany(p => p.Capitulos.Select(c =>
        {
            c.Plan = p;
            foreach (var i in c.Items) { i.Pla_Cod = p.Pla_Cod; i.Cap_Cod = c.Cap_Cod; i.AcCorrectoras ??= c.AcCorrectoras; }
            return c;
        })).ToList();
        var hoy = DateTime.Today;
        foreach (var x in d.Incidencias)
        {
            var c = caps.First(k => k.Cap_Cod == x.Cap_Cod);
            var dia = hoy.AddDays(-x.Dias);
            if (dia.Month != hoy.Month) dia = new DateTime(hoy.Year, hoy.Month, 1);
            var r = c.Items.First(i => i.Linea == x.Linea && i.Item_Cod == x.Item_Cod).Copia();
            (r.ValorContingut, r.FechaAlta, r.UserValue, r.Multi_Id) = (x.valor, dia.ToString(FmtFecha, Inv) + " " + x.Hora, x.Usuario, x.multiId);
            (r.Incidencia_Tipo, r.Incidencia_Accion, r.Incidencia_Comentario) = (x.TipoInc, x.Accion, x.Obs);
            var inc = Incid(c, r);
            if (x.Cerrada) (inc.sii_estat, inc.Inc_Obs2, inc.Inc_FechaCierre) = ("T", x.Obs2, dia.ToString(FmtFecha, Inv) + " 18:00:00");
        }
    }

    /// <summary>Atiende un método; null si el nombre no es uno de los 53 del contrato.</summary>
    public Resp Ejecuta(string m, Formulario f)
    {
        Sesion s = null;
        Func<Resp> h = m switch
        {
            "WS_LOGIN" => () => Login(f),
            "DEVUELVE_MENSAJES_IDIOMA" => () => d.Mensajes.TryGetValue(f["Idioma"].Trim().ToUpperInvariant(), out var t)
                ? C(t.Select(x => new { Codigo = x.Key, Descripcion = x.Value })) : new(1, $"Idioma no soportado: {f["Idioma"]}"),
            // planes y capítulos
            "CARGA_TAREAS_DIARIAS_PLANES" => () => C(Planes("HOY")),
            "CARGA_TAREAS_ESPORADICAS_PLANES" => () => C(Planes("ESPORADICAS")),
            "CARGA_TAREAS_DIARIAS_CAPITULOS" => () => C(Caps("HOY", f["Plan"]).Where(c => NumItems(c) + NumInc(c) > 0).Select(Fila)),
            "CARGA_TAREAS_ESPORADICAS_CAPITULOS" => () => C(Caps("ESPORADICAS", f["Plan"]).Select(Fila)),
            "OFFLINE_CARGA_TAREAS_DIARIAS_CAPITULOS" => () => C(Caps("HOY", f["Planes"].Split(',')).Select(Fila)),
            "OFFLINE_CARGA_TAREAS_ESPORADICAS_CAPITULOS" => () => C(Caps("ESPORADICAS", f["Planes"].Split(',')).Select(Fila)),
            // ítems
            "CARGA_ITEMS_ENTRADA_VALORES" => () => C(Pendientes(CapO(f, 31, 32))),
            "CARGA_ITEMS_35" => () => C(Pendientes(CapO(f, 35))),
            "CARGA_ITEMS_PERIODICOS_MULTI_VALOR" => () => C(Lineas(CapO(f, 36, 37))),
            "CARGA_ITEMS_ESPORADICAS" => () => C(Lineas(CapO(f, 33, 34))),
            "CARGA_ITEMS_VALOR_PERIODICOS_MULTI_VALOR" => () => C(Plantillas(CapO(f, 36), f.Int("Linea"))),
            "CARGA_ITEMS_VALOR_ESPORADICAS" => () => C(Plantillas(CapO(f, 33, 34), f.Int("Linea"))),
            "CARGA_ITEMS_VALOR_STANDBY" => () => C(ValoresStandBy(CapO(f, 37), f.Int("MultiId"), f.Int("Linea"), f.Int("Fase"))),
            // guardado en línea
            "GUARDA_VALORES_ITEMS" => () => Guarda(f, s, 31, 32),
            "GUARDA_VALORES_ITEMS_35" => () => Guarda(f, s, 35),
            "GUARDA_VALORES_ITEMS_ESPORADICOS" => () => Guarda(f, s, 33, 34),
            "GUARDA_VALORES_ITEMS_PERIODICO_MULTI_VALOR" => () => Guarda(f, s, 36),
            "GUARDA_VALORES_ITEMS_2_PASOS" => () => DosPasos(f, s),
            // tareas en espera (37)
            "CARGA_TAREAS_PENDIENTES" => () => TareasPendientes(f),
            "DEVUELVE_ULTIMO_PASO_STANDBY" => () => Ok(UltPaso(CapO(f, 37)).ToString()),
            "PASAR_STANDBY_A_VALORES_MULTI" => () => CambiaTarea(f, "F"),
            "ELIMINAR_TAREA_PENDIENTE" => () => CambiaTarea(f, "B"),
            // ayudas, listas, parámetros
            "CARGA_AYUDA" => () => C(AyudaItem(f)),
            "CARGA_LISTA" => () => C(d.Listas.Where(l => l.sgc_cod == f["SgcCod"].Trim()).Select(l => l.Valor)),
            "CARGA_PROVEEDOR" => () => Ok(d.Listas.FirstOrDefault(l => l.Valor == f["Producto"])?.Valor2),
            "DEVUELVE_VALOR_CAPITULO_PARAMETRO_TCS" => () => Ok(Cap(f["Plan"], f["Capitulo"])?.Parametros.GetValueOrDefault(f["Parametro"])),
            "DEVUELVE_VALOR_INFOGEN_UCS" => () => Ok(d.Infogen.FirstOrDefault(i => i.Codigo == f["Codigo"])?.Valor),
            "DEVUELVE_VALOR_PARAMETRO_UCS" => () => Ok(d.ParametrosUCS.GetValueOrDefault(f["Parametro"])),
            "DEVUELVE_DISTINCT_AMBITOS" => () => C(Ambitos(CapO(f))),
            "CARGA_AYUDA_GENERAL" => () => Ok(Json.Texto(d.AyudaGeneral)),
            // incidencias
            "CARGA_DATOS_INCIDENCIA" => () => C(new { TipoIncidencia = d.TiposIncidencia, AccionCorrectora = Acciones(CapO(f), f.Int("SppiLin"), f.Int("SgaCod")) }),
            "OFFLINE_CARGA_DATOS_INCIDENCIA" => () => C(new { TipoIncidencia = d.TiposIncidencia, AccionCorrectora = d.Acciones }),
            "CARGA_INCIDENCIAS_PLA_CAP" => () => C(IncidenciasPlaCap(f)),
            "CARGA_INCIDENCIAS_PERIODO" => () => C(IncidenciasPeriodo(f)),
            "CARGA_RANGOS_TEMP_INCI" => () => C(BuscaInc(CapO(f), f.Int("Linea"), f.Int("CodItem"), f.Int("MultiId"), f["Fecha"])),
            "MODIFICA_VALOR_INCIDENCIA" => () => ModificaIncidencia(f),
            // documentación
            "CARGA_DOCUMENTACION_PLANES" => () => C(d.Documentacion.Select(p => new { p.Codigo, p.Descripcion })),
            "CARGA_DOCUMENTACION_CAPITULOS" => () => C(DocCaps(f["Plan"])),
            "OFFLINE_CARGA_DOCUMENTACION_CAPITULOS" => () => C(DocCaps(f["Planes"].Split(','))),
            "CARGA_ITEMS_CONSULTA" => () => C(DocItems(f["Plan"] + "." + f["Capitulo"])),
            "OFFLINE_CARGA_ITEMS_CONSULTA" => () => C(DocItems(f["PlanesCaps"].Split(','))),
            // descarga para trabajar sin conexión
            "OFFLINE_CARGA_TAREAS_ITEMS" => () => C(CapsDeLista(f["PlanesCapsTipoCap"]).SelectMany(ItemsOffline)),
            "OFFLINE_CARGA_TAREAS_PENDIENTES" => () => C(CapsDeLista(f["PlanesCaps"]).Where(c => c.Stc_Cod == 37).SelectMany(FilasStandBy)),
            "OFFLINE_CARGA_AYUDA" => () => C(AyudaOffline(Json.Descomprime<List<Item>>(f["ListaItems"]) ?? new())),
            "DEVUELVE_TABLA_INFOGEN" => () => C(d.Infogen),
            "DEVUELVE_TODOS_CAPITULO_PARAMETRO_TCS" => () => C(caps.SelectMany(c => c.Parametros.Select(p => new { c.Pla_Cod, c.Cap_Cod, Param_Cod = p.Key, Param_Valor = p.Value }))),
            "OFFLINE_CARGA_LISTA" => () => C(d.Listas),
            "OFFLINE_DEVUELVE_ULTIMO_PASO_STANDBY" => () => C(caps.Where(c => c.Stc_Cod == 37).Select(c => new { c.Pla_Cod, c.Cap_Cod, Ult_Fase = UltPaso(c) })),
            // vuelta a línea
            "GUARDA_ITEMS_OFFLINE" => () => GuardaOffline(f, s),
            "GUARDA_STANDBY_OFFON" => () => StandByOffOn(f, s),
            "RENUEVA_TOKEN_OFFLINE" => () => Ok(),
            _ => null,
        };
        if (h == null) return null;
        lock (cerrojo)
        {
            try
            {
                if (m is not ("WS_LOGIN" or "DEVUELVE_MENSAJES_IDIOMA") && !sesiones.TryGetValue(f["Token"], out s))
                    return new(-203, "Sesión caducada o token desconocido: vuelva a iniciar sesión");
                return h();
            }
            catch (Exception e) { return new(1, "Petición no válida: " + e.Message); }
        }
    }

    // ---------- utilidades ----------
    static Resp Ok(string valor = "") => new(0, "OK", valor ?? "");
    static Resp C(object o) => Ok(Json.Comprime(o));
    static string Ahora => DateTime.Now.ToString(FmtFechaHora, Inv);
    static bool EsHoy(string f) => f?.StartsWith(DateTime.Today.ToString(FmtFecha, Inv)) == true;
    static DateTime FechaInc(string f) => DateTime.ParseExact(f, FmtFechaHora, Inv);
    static bool EsTipo(string tarea, int stc) => tarea == "HOY" ? stc is 31 or 32 or 35 or 36 : stc is 33 or 34 or 37;
    static bool De(string pla, string cap, Capitulo c) => pla == c.Pla_Cod && cap == c.Cap_Cod;
    string Msg(string idioma, string cod) =>
        (d.Mensajes.GetValueOrDefault((idioma ?? "").Trim().ToUpperInvariant()) ?? d.Mensajes["ES"]).GetValueOrDefault(cod) ?? cod;

    Capitulo Cap(string pla, string cap) => caps.FirstOrDefault(c => De(pla, cap, c));
    /// <summary>Capítulo de los campos Plan/Capitulo; con tipos, debe ser de uno de ellos.</summary>
    Capitulo CapO(Formulario f, params int[] tipos)
    {
        var c = Cap(f["Plan"], f["Capitulo"]) ?? throw new ArgumentException($"capítulo {f["Plan"]}/{f["Capitulo"]} desconocido");
        return tipos.Length == 0 || tipos.Contains(c.Stc_Cod) ? c : throw new ArgumentException($"el capítulo {c.Cap_Cod} es de tipo {c.Stc_Cod}");
    }
    /// <summary>Capítulos de una lista "P.C.T,P.C.T" (o "P.C").</summary>
    IEnumerable<Capitulo> CapsDeLista(string lista) =>
        lista.Split(',', StringSplitOptions.RemoveEmptyEntries).Select(x => x.Split('.')).Where(p => p.Length > 1).Select(p => Cap(p[0], p[1])).Where(c => c != null);
    IEnumerable<Capitulo> Caps(string tarea, params string[] planes) =>
        caps.Where(c => planes.Contains(c.Pla_Cod) && EsTipo(tarea, c.Stc_Cod)).OrderBy(c => int.Parse(c.Cap_Ordre));

    static IEnumerable<Item> Plantillas(Capitulo c, int? linea = null) =>
        c.Items.Where(i => i.Item_Cod != -1 && (linea == null || i.Linea == linea)).OrderBy(i => i.Linea).ThenBy(i => i.Item_Cod);
    static IEnumerable<Item> Selectores(Capitulo c) => c.Items.Where(i => i.Item_Cod == -1).OrderBy(i => i.Linea);
    static Item Plantilla(Capitulo c, Item v) => c.Items.FirstOrDefault(t => t.Item_Cod != -1 && t.Item_Cod == v.Item_Cod && t.Linea == v.Linea);
    static int UltPaso(Capitulo c) => Math.Max(1, c.Items.Max(i => i.iNumPaso));

    /// <summary>Hecho hoy: el ítem (31/32) o la línea/pareja (35/36) ya tiene valores de hoy.</summary>
    bool Hecho(Capitulo c, Item t) => valores.Any(v => De(v.Pla_Cod, v.Cap_Cod, c) && v.Multi_Id == -1 && v.Linea == t.Linea
        && (c.Stc_Cod >= 35 || v.Item_Cod == t.Item_Cod) && EsHoy(v.FechaAlta));
    /// <summary>Pendientes de hoy: ítems (31/32), ítems de parejas (35) o selectores de línea (36).</summary>
    List<Item> Pendientes(Capitulo c) => (c.Stc_Cod == 36 ? Selectores(c) : Plantillas(c)).Where(t => !Hecho(c, t)).ToList();
    /// <summary>Selectores de línea (nunca vacío): en 36 sólo las líneas pendientes, si queda alguna.</summary>
    List<Item> Lineas(Capitulo c)
    {
        var l = c.Stc_Cod == 36 ? Pendientes(c) : new List<Item>();
        if (l.Count == 0) l = Selectores(c).ToList();
        return l.Count > 0 ? l : throw new ArgumentException($"el capítulo {c.Cap_Cod} no tiene líneas");
    }
    IEnumerable<Tarea> TareasP(Capitulo c) => tareas.Where(t => t.Estado == "P" && De(t.Pla_Cod, t.Cap_Cod, c)).OrderBy(t => t.Fecha);

    int NumItems(Capitulo c) => c.Stc_Cod switch
    {
        31 or 32 or 36 => Pendientes(c).Count,
        35 => Pendientes(c).Count / 2,
        37 => TareasP(c).Count(),
        _ => 0,
    };
    int NumInc(Capitulo c) => incidencias.Count(i => i.sii_estat == "O" && De(i.Pla_Cod, i.Cap_Cod, c));

    object Fila(Capitulo c) => new { c.Pla_Cod, c.Cap_Cod, c.Cap_Desc, c.Cap_Ordre, c.Stc_Cod, NumItems = NumItems(c).ToString(), NumIncidencias = NumInc(c).ToString() };

    object Planes(string tarea) => d.Planes.OrderBy(p => int.Parse(p.Pla_Ordre))
        .Select(p => (p, cs: p.Capitulos.Where(c => EsTipo(tarea, c.Stc_Cod)).ToList())).Where(x => x.cs.Count > 0)
        .Select(x => (x.p, n: x.cs.Sum(NumItems), i: x.cs.Sum(NumInc))).Where(x => tarea != "HOY" || x.n + x.i > 0)
        .Select(x => new { x.p.Pla_Cod, x.p.Pla_Desc, x.p.Pla_Ordre, NumItems = x.n.ToString(), NumIncidencias = x.i.ToString(), TipoTarea = tarea }).ToList();

    // ---------- sesión ----------
    Resp Login(Formulario f)
    {
        if (f["UserWS"] != "WS_USER_PLACEHOLDER" || f["PassWS"] != "WS_PASSWORD_PLACEHOLDER") return new(1, "Credenciales del servicio web incorrectas");
        var tcs = f["UcsTcsAPP"].Trim();
        if (tcs != d.Centro["TCS"]) return new(2, $"Centro (TCS) desconocido: {tcs}");
        var u = d.Usuarios.FirstOrDefault(u => u.Codigo.Equals(f["UserAPP"].Trim(), StringComparison.OrdinalIgnoreCase) && u.Clave == f["PassAPP"]);
        if (u == null) return new(3, "Usuario o contraseña incorrectos");
        var token = System.Security.Cryptography.RandomNumberGenerator.GetString("ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789", 32);
        var ucs = tcs.Split('-')[0];
        sesiones[token] = new Sesion { Usuario = u.Codigo, UsuarioDesc = u.Desc, UCS = ucs };
        return Ok(Json.Texto(new { Token = token, UsuarioCod = u.Codigo, UsuarioDesc = u.Desc, UCS = ucs, TCSDesc = d.Centro["TCSDesc"], EstadoConexion = 0, UCSTCS = tcs }));
    }

    // ---------- guardado ----------
    /// <summary>Valor guardado: la plantilla con los datos que trae el ítem de la app.</summary>
    static Item Con(Item t, Item v, Sesion s, string colab, int multi, string fecha)
    {
        var r = t.Copia();
        (r.ValorContingut, r.FechaAlta, r.Multi_Id) = (v.ValorContingut ?? "", fecha, multi);
        r.UserValue = string.IsNullOrEmpty(v.UserValue) ? s.Usuario : v.UserValue;
        r.Colaborador = string.IsNullOrEmpty(colab) ? v.Colaborador ?? "" : colab;
        (r.Incidencia_Tipo, r.Incidencia_Accion, r.Incidencia_Comentario, r.sImagen) = (v.Incidencia_Tipo, v.Incidencia_Accion, v.Incidencia_Comentario ?? "", v.sImagen ?? "");
        r.Incidencia_Estado = v.Incidencia_Tipo != -1 ? "O" : "";
        return r;
    }

    /// <summary>Abre una incidencia ("O") si el valor la trae (Incidencia_Tipo != -1).</summary>
    Incidencia Incid(Capitulo c, Item r)
    {
        if (r.Incidencia_Tipo == -1) return null;
        var i = new Incidencia
        {
            Pla_Cod = c.Pla_Cod, Cap_Cod = c.Cap_Cod, Item_Cod = r.Item_Cod, Inc_Fecha = r.FechaAlta, Inc_Procedencia = $"{c.Cap_Desc} ({c.Plan.Pla_Desc})",
            Usu_Cod = r.UserValue, Usu_Desc = d.Usuarios.FirstOrDefault(u => u.Codigo == r.UserValue)?.Desc ?? r.UserValue,
            TipoInc_Cod = r.Incidencia_Tipo, TipoInc_Desc = d.TiposIncidencia.FirstOrDefault(x => x.Codigo == r.Incidencia_Tipo)?.Descripcion ?? "",
            Ac_Cod = r.Incidencia_Accion, Ac_Desc = d.Acciones.FirstOrDefault(x => x.Codigo == r.Incidencia_Accion)?.Descripcion ?? "",
            Inc_Obs = r.Incidencia_Comentario ?? "", Inc_ImgPath = r.sImagen ?? "", sppi_cod = r.Linea, stc_cod = c.Stc_Cod, multiId = r.Multi_Id,
            TCS_Desc = d.Centro["TCSDesc"], Pla_Desc = c.Plan.Pla_Desc, Cap_Desc = c.Cap_Desc, maxRang = r.MaxValue, minRang = r.MinValue, valor = r.ValorContingut,
        };
        incidencias.Add(i);
        return i;
    }

    List<(Item t, Item v)> ListaItems(Formulario f, Capitulo c) => (Json.Descomprime<List<Item>>(f["ListaItems"]) ?? new())
        .Select(v => (Plantilla(c, v) ?? throw new ArgumentException($"ítem {v.Linea}/{v.Item_Cod} desconocido en el capítulo {c.Cap_Cod}"), v)).ToList();

    /// <summary>
    /// Guarda valores validados: 31/32/35/36 como hechos de hoy (Multi_Id -1); 33/34 una instancia nueva por
    /// (Linea, Multi_Id de origen); 37 (tareas cerradas sin conexión) una tarea finalizada por grupo.
    /// </summary>
    void Almacena(Capitulo c, IEnumerable<(Item t, Item v)> lista, Sesion s, string colab, Func<Item, string> fecha)
    {
        foreach (var g in lista.GroupBy(x => (x.v.Linea, c.Stc_Cod is 33 or 34 or 37 ? x.v.Multi_Id : -1)))
        {
            int multi = -1;
            Tarea ta = null;
            if (c.Stc_Cod == 37) multi = (ta = NuevaTarea(c, g.Key.Linea, g.First().v.TituloItem, s, colab ?? g.First().v.Colaborador, "F")).MultiId;
            else if (c.Stc_Cod is 33 or 34)
                multi = valores.Where(v => De(v.Pla_Cod, v.Cap_Cod, c) && v.Linea == g.Key.Linea).Select(v => v.Multi_Id)
                    .Concat(incidencias.Where(i => De(i.Pla_Cod, i.Cap_Cod, c) && i.sppi_cod == g.Key.Linea).Select(i => i.multiId)).DefaultIfEmpty(0).Max() + 1;
            foreach (var (t, v) in g)
            {
                var r = Con(t, v, s, colab, multi, fecha(v));
                if (ta != null) { Pone(ta, r); } else valores.Add(r);
                Incid(c, r);
            }
        }
    }

    Resp Guarda(Formulario f, Sesion s, params int[] tipos)
    {
        var c = CapO(f, tipos);
        var lista = ListaItems(f, c);
        if (lista.Count == 0) return new(1, "No se ha recibido ningún ítem que guardar");
        var ahora = Ahora;
        Almacena(c, lista, s, f["Colab"], _ => ahora);
        return Ok();
    }

    // ---------- tareas en espera (37) ----------
    Tarea NuevaTarea(Capitulo c, int linea, string desc, Sesion s, string colab, string estado)
    {
        if (string.IsNullOrEmpty(desc)) desc = Selectores(c).FirstOrDefault(x => x.Linea == linea)?.Valor ?? "";
        var t = new Tarea { Pla_Cod = c.Pla_Cod, Cap_Cod = c.Cap_Cod, Linea = linea, MultiId = sigTarea++, Fecha = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss", Inv), DescLin = desc, Usuario = s.Usuario, Colab = colab ?? "", Estado = estado };
        tareas.Add(t);
        return t;
    }

    /// <summary>Pone (o sustituye) el valor de un ítem y fase; devuelve true si es nuevo.</summary>
    static bool Pone(Tarea ta, Item r)
    {
        var nuevo = ta.Valores.RemoveAll(x => x.Item_Cod == r.Item_Cod && x.iNumPaso == r.iNumPaso) == 0;
        ta.Valores.Add(r);
        ta.Paso = Math.Max(ta.Paso, r.iNumPaso);
        return nuevo;
    }

    Resp DosPasos(Formulario f, Sesion s)
    {
        var c = CapO(f, 37);
        var lista = ListaItems(f, c);
        if (lista.Count == 0) return new(1, "No se ha recibido ningún ítem que guardar");
        int paso = f.Int("NumPaso"), multi = lista.Max(x => x.v.Multi_Id);
        var ta = multi <= 0 ? NuevaTarea(c, lista[0].v.Linea, f["DescLin"], s, f["Colab"], "P")
            : tareas.FirstOrDefault(t => t.MultiId == multi && t.Estado == "P" && De(t.Pla_Cod, t.Cap_Cod, c)) ?? throw new ArgumentException($"tarea pendiente {multi} no encontrada");
        var ahora = Ahora;
        foreach (var (t, v) in lista) { var r = Con(t, v, s, f["Colab"], ta.MultiId, ahora); Pone(ta, r); Incid(c, r); }
        ta.Paso = Math.Max(ta.Paso, paso);
        return Ok();
    }

    /// <summary>Ítems de una línea de 37: nueva tarea = sólo fase 1; tarea existente = todas las fases, las anteriores con valor.</summary>
    IEnumerable<Item> ValoresStandBy(Capitulo c, int multi, int linea, int fase)
    {
        if (multi <= 0) return Plantillas(c, linea).Where(i => i.iNumPaso == 1);
        var ta = tareas.FirstOrDefault(t => t.MultiId == multi && De(t.Pla_Cod, t.Cap_Cod, c)) ?? throw new ArgumentException($"tarea {multi} desconocida");
        return Plantillas(c, linea).Select(i =>
        {
            var r = (i.iNumPaso < fase ? ta.Valores.FirstOrDefault(v => v.Item_Cod == i.Item_Cod && v.iNumPaso == i.iNumPaso) : null) ?? i;
            r = r.Copia();
            r.Multi_Id = multi;
            return r;
        }).ToList();
    }

    Resp TareasPendientes(Formulario f)
    {
        var c = CapO(f, 37);
        var ts = TareasP(c).ToList();
        if (ts.Count == 0) return C(null);
        var idioma = f["Idioma"];
        var cab = new List<string> { Msg(idioma, "T_fecha"), Selectores(c).First().TituloItem, Plantillas(c).First().Valor, "multiid", "num_paso", "sppi_lin" };
        var val = ts.SelectMany(t => new[] { t.Fecha, t.DescLin, t.Valores.FirstOrDefault(v => v.Item_Cod == 1)?.ValorContingut ?? "", t.MultiId.ToString(), t.Paso.ToString(), t.Linea.ToString() });
        return C(new { ListaCabeceras = cab, ListaValores = val });
    }

    Resp CambiaTarea(Formulario f, string estado)
    {
        var c = CapO(f, 37);
        int multi = f.Int("Multi_Id"), linea = f.Int("Sppi_lin");
        var ta = TareasP(c).FirstOrDefault(t => t.MultiId == multi && t.Linea == linea);
        if (ta == null) return new(1, $"No hay ninguna tarea pendiente {multi} en la línea {linea}");
        ta.Estado = estado;
        return Ok();
    }

    // ---------- ayudas, ámbitos, acciones ----------
    IEnumerable<object> AyudaItem(Formulario f)
    {
        var c = CapO(f);
        int a = f.Int("sppi_linEnt"), b = f.Int("Item_CodEnt"), tipo = f.Int("tipo");
        bool multi = tipo is 33 or 34 or 36 or 37 or 38;
        int linea = multi ? a : b, item = multi ? b : a;
        return d.Ayudas.Where(x => De(x.Pla_Cod, x.Cap_Cod, c) && x.Linea == linea && x.Item_Cod == item).OrderBy(x => x.Apartat_Cod)
            .Select(x => new { Codigo = x.Titulo, Descripcion = x.Valor });
    }

    /// <summary>Ayudas de los ítems descargados: Linea natural, o Lin_Consulta en los de tipo 35.</summary>
    IEnumerable<Ayuda> AyudaOffline(List<Item> items) => d.Ayudas.Where(a => items.Any(i => i.Pla_Cod == a.Pla_Cod && i.Cap_Cod == a.Cap_Cod
        && i.Item_Cod == a.Item_Cod && (Cap(i.Pla_Cod, i.Cap_Cod)?.Stc_Cod == 35 ? i.Lin_Consulta : i.Linea) == a.Linea)).ToList();

    IEnumerable<string> Ambitos(Capitulo c) => c.Ambitos
        .Concat(valores.Concat(tareas.SelectMany(t => t.Valores)).Where(v => De(v.Pla_Cod, v.Cap_Cod, c) && v.Tipo == "A")
            .Select(v => v.ValorContingut.Split('^')).Where(p => p.Length > 2).Select(p => p[2].Trim()))
        .Where(x => x != "").Distinct().OrderBy(x => x).ToList();

    /// <summary>Acciones correctoras permitidas a los ítems de esa línea y apartado (todas si no hay ninguno).</summary>
    IEnumerable<CodInt> Acciones(Capitulo c, int linea, int apartat)
    {
        var cods = c.Items.Where(i => i.Linea == linea && i.Apartat_Cod == apartat)
            .SelectMany(i => i.AcCorrectoras.Split(',', StringSplitOptions.TrimEntries)).ToHashSet();
        return d.Acciones.Where(a => cods.Count == 0 || cods.Contains(a.Codigo.ToString())).ToList();
    }

    // ---------- incidencias ----------
    IEnumerable<object> IncidenciasPlaCap(Formulario f) => f["CargaPlanes"].Trim().Equals("True", StringComparison.OrdinalIgnoreCase)
        ? d.Planes.OrderBy(p => int.Parse(p.Pla_Ordre)).Select(p => new { PlaCap_Cod = p.Pla_Cod, PlaCap_Desc = p.Pla_Desc, NumIncidencias = p.Capitulos.Sum(NumInc).ToString(), Tipo_Cap = "" }).ToList()
        : caps.Where(c => c.Pla_Cod == f["Plan"]).OrderBy(c => int.Parse(c.Cap_Ordre))
            .Select(c => new { PlaCap_Cod = c.Cap_Cod, PlaCap_Desc = c.Cap_Desc, NumIncidencias = NumInc(c).ToString(), Tipo_Cap = c.Stc_Cod.ToString() }).ToList();

    object IncidenciasPeriodo(Formulario f)
    {
        var c = CapO(f);
        DateTime? Dia(string k) => string.IsNullOrWhiteSpace(f[k]) ? null
            : DateTime.TryParseExact(f[k].Trim(), new[] { FmtFecha, "d/M/yyyy" }, Inv, DateTimeStyles.None, out var x) ? x : throw new ArgumentException($"fecha {k} no válida: '{f[k]}'");
        DateTime? ini = Dia("fechaIni"), fin = Dia("fechaFin");
        var l = incidencias.Where(i => De(i.Pla_Cod, i.Cap_Cod, c) && (ini == null || FechaInc(i.Inc_Fecha) >= ini) && (fin == null || FechaInc(i.Inc_Fecha) < fin.Value.AddDays(1)))
            .OrderByDescending(i => FechaInc(i.Inc_Fecha)).ToList();
        var idioma = f["idioma"];
        return new { ListaCabeceras = new[] { "T_fecha", "T_tipo_inci", "T_acc", "T_observaciones" }.Select(x => Msg(idioma, x)), ListaIncidencias = l };
    }

    Incidencia BuscaInc(Capitulo c, int linea, int item, int multi, string fecha) =>
        incidencias.FirstOrDefault(i => De(i.Pla_Cod, i.Cap_Cod, c) && i.sppi_cod == linea && i.Item_Cod == item && i.multiId == multi && i.Inc_Fecha == fecha.Trim())
        ?? throw new ArgumentException("incidencia no encontrada");

    Resp ModificaIncidencia(Formulario f)
    {
        var x = Json.Descomprime<Incidencia>(f["Incidencia"]) ?? throw new ArgumentException("falta la incidencia");
        var accion = f["Accion"].Trim().ToUpperInvariant();
        if (accion is not ("M" or "C")) return new(1, $"Acción no válida: '{f["Accion"]}' (M o C)");
        var i = BuscaInc(Cap(x.Pla_Cod, x.Cap_Cod) ?? throw new ArgumentException($"capítulo {x.Pla_Cod}/{x.Cap_Cod} desconocido"), x.sppi_cod, x.Item_Cod, x.multiId, x.Inc_Fecha ?? "");
        (i.Inc_Obs2, i.Inc_ImgPath) = (x.Inc_Obs2 ?? "", x.Inc_ImgPath ?? "");
        if (accion == "C" && i.sii_estat == "O") (i.sii_estat, i.Inc_FechaCierre) = ("T", Ahora);
        return Ok();
    }

    // ---------- documentación ----------
    IEnumerable<object> DocCaps(params string[] planes) => d.Documentacion.Where(p => planes.Contains(p.Codigo))
        .SelectMany(p => p.Capitulos.Select(c => new { Pla_Cod = p.Codigo, c.Cap_Cod, c.Cap_Desc })).ToList();

    object DocItems(params string[] planesCaps)
    {
        var cab = new List<object>();
        var val = new List<object>();
        static object F(string p, string c, string v, int k) => new { Pla_Cod = p, Cap_Cod = c, Valor = v, Apartat_Cod = (k + 1).ToString() };
        foreach (var p in d.Documentacion)
            foreach (var c in p.Capitulos.Where(c => planesCaps.Contains(p.Codigo + "." + c.Cap_Cod)))
            {
                cab.AddRange(d.DocCabeceras.Select((h, k) => F(p.Codigo, c.Cap_Cod, h, k)));
                val.AddRange(c.Documentos.SelectMany(doc => doc.Select((v, k) => F(p.Codigo, c.Cap_Cod, v, k))));
            }
        return new { ListaCabeceras = cab, ListaValores = val };
    }

    // ---------- trabajo sin conexión ----------
    /// <summary>Plantillas vacías: pendientes de hoy (31/32/35), líneas pendientes con sus ítems (36), todo (33/34/37).</summary>
    IEnumerable<Item> ItemsOffline(Capitulo c) => c.Stc_Cod switch
    {
        31 or 32 or 35 => Pendientes(c),
        36 => c.Items.Where(i => Pendientes(c).Any(p => p.Linea == i.Linea)).OrderBy(i => i.Linea).ThenBy(i => i.Item_Cod).ToList(),
        _ => c.Items.OrderBy(i => i.Linea).ThenBy(i => i.Item_Cod).ToList(),
    };

    IEnumerable<ItemStandBy> FilasStandBy(Capitulo c) => TareasP(c).SelectMany(t => t.Valores.Select(v => new ItemStandBy
    {
        Pla_Cod = c.Pla_Cod, Cap_Cod = c.Cap_Cod, FechaAlta = v.FechaAlta, Apartat_Cod = v.Apartat_Cod, Linea = t.Linea, Item_Cod = v.Item_Cod,
        iMultiId = t.MultiId, iNumPaso = v.iNumPaso, Data = t.Fecha, Valor = v.ValorContingut, ValorContingut = v.ValorContingut, UserValue = v.UserValue,
        OK = "S", Tipo = v.Tipo, TituloItem = t.DescLin, DataReal = v.FechaAlta, Incidencia_Tipo = v.Incidencia_Tipo, Incidencia_Accion = v.Incidencia_Accion,
        Incidencia_Comentario = v.Incidencia_Comentario, sImagen = v.sImagen, TipoModificacion = "N", Colaborador = v.Colaborador,
    })).ToList();

    Resp GuardaOffline(Formulario f, Sesion s)
    {
        var items = Json.Descomprime<List<Item>>(f["ListaItems"]) ?? new();
        int tipo = f.Int("TipoCapitulo");
        var res = new List<object>();
        var ok = new List<(Capitulo c, Item t, Item v)>();
        foreach (var v in items)
        {
            var c = Cap(v.Pla_Cod, v.Cap_Cod);
            var t = c == null ? null : Plantilla(c, v);
            var (cod, desc) = c == null ? (1, $"Capítulo {v.Pla_Cod}/{v.Cap_Cod} desconocido")
                : c.Stc_Cod != tipo ? (2, $"El capítulo {v.Cap_Cod} no es de tipo {tipo}")
                : t == null ? (3, $"Ítem {v.Linea}/{v.Item_Cod} desconocido en el capítulo {v.Cap_Cod}")
                : t.Tipo is "N" or "Z" && !double.TryParse((v.ValorContingut ?? "").Replace(',', '.'), NumberStyles.Float, Inv, out _)
                    ? (4, $"Valor no numérico en '{t.Valor}': '{v.ValorContingut}'") : (0, "");
            if (cod == 0) ok.Add((c, t, v));
            res.Add(new { v.Pla_Cod, v.Cap_Cod, v.Apartat_Cod, v.Linea, v.Multi_Id, v.Item_Cod, CodError = cod, DescError = desc });
        }
        // Fecha de entrada del cliente si es válida (así "hecho hoy" respeta el día real del registro).
        static string Fecha(Item v) => DateTime.TryParseExact(v.FechaAlta ?? "", FmtFechaHora, Inv, DateTimeStyles.None, out var x) ? x.ToString(FmtFechaHora, Inv) : Ahora;
        foreach (var g in ok.GroupBy(x => x.c)) Almacena(g.Key, g.Select(x => (x.t, x.v)), s, null, Fecha);
        return new(-9999, "Resultado por ítem en Valor", Json.Comprime(res));
    }

    /// <summary>
    /// Filas de espera subidas al volver a línea, agrupadas por (plan, capítulo, línea, iMultiId). Una tarea del servidor
    /// se reconoce por su id, su línea y su fecha (Data, que la descarga envía tal cual); si no, el id es local del cliente
    /// y se crea (una sola vez: la clave usuario+id+fecha de creación la hace idempotente). 'A' añade/actualiza valores;
    /// 'B' elimina la tarea pendiente; el resto se ignora.
    /// </summary>
    Resp StandByOffOn(Formulario f, Sesion s)
    {
        var filas = Json.Descomprime<List<ItemStandBy>>(f["ListaItems"]) ?? new();
        var avisos = new List<string>();
        foreach (var g in filas.GroupBy(r => (r.Pla_Cod, r.Cap_Cod, r.Linea, r.iMultiId)))
        {
            var nuevas = g.Where(r => r.TipoModificacion == "A").ToList();
            bool baja = g.Any(r => r.TipoModificacion == "B");
            if (!baja && nuevas.Count == 0) continue;
            var c = Cap(g.Key.Pla_Cod, g.Key.Cap_Cod);
            if (c?.Stc_Cod != 37) { avisos.Add($"tarea {g.Key.iMultiId}: capítulo {g.Key.Cap_Cod} desconocido o no es de tipo 37"); continue; }
            var clave = $"{s.Usuario}|{c.Pla_Cod}|{c.Cap_Cod}|{g.Key.Linea}|{g.Key.iMultiId}|{g.Min(r => r.Data)}";
            var ta = tareas.FirstOrDefault(t => De(t.Pla_Cod, t.Cap_Cod, c) && t.Linea == g.Key.Linea
                && (t.Clave == clave || t.MultiId == g.Key.iMultiId && g.Any(r => r.Data == t.Fecha)));
            if (baja) { if (ta?.Estado == "P") ta.Estado = "B"; continue; }
            if (ta == null) (ta = NuevaTarea(c, g.Key.Linea, nuevas[0].TituloItem, s, nuevas[0].Colaborador, "P")).Clave = clave;
            foreach (var r in nuevas)
            {
                var t = c.Items.FirstOrDefault(i => i.Item_Cod != -1 && i.Item_Cod == r.Item_Cod && i.Linea == r.Linea);
                if (t == null) { avisos.Add($"tarea {g.Key.iMultiId}: ítem {r.Linea}/{r.Item_Cod} desconocido"); continue; }
                var v = new Item { ValorContingut = r.ValorContingut ?? r.Valor, UserValue = r.UserValue, Colaborador = r.Colaborador, Incidencia_Tipo = r.Incidencia_Tipo, Incidencia_Accion = r.Incidencia_Accion, Incidencia_Comentario = r.Incidencia_Comentario, sImagen = r.sImagen };
                var reg = Con(t, v, s, null, ta.MultiId, DateTime.TryParseExact(r.FechaAlta ?? "", FmtFechaHora, Inv, DateTimeStyles.None, out var x) ? x.ToString(FmtFechaHora, Inv) : Ahora);
                reg.iNumPaso = r.iNumPaso;
                if (Pone(ta, reg)) Incid(c, reg);
            }
        }
        return avisos.Count == 0 ? Ok() : new(99, "Algunas tareas en espera no se han guardado: " + string.Join("; ", avisos));
    }
}
