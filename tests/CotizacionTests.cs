/*
 * Exercises the quotation endpoints over HTTP against the running program, with products inserted
 * straight into the database through the shared Api fixture. Each test posts quotations through
 * Cotizar and then checks one of two things: the stored header and lines, read back through the
 * context, or the JSON the API returns. The checks cover totals, status codes and validation
 * messages.
 */
using MELVERIO.Models;
using System.Net;
using System.Net.Http.Json;
using System.Text.Json;
using Microsoft.EntityFrameworkCore;

namespace MELVERIO.Tests;

/// <summary>
/// xUnit builds one Api per test class and passes it in, so every test here shares one host and
/// database. Tests keep their data apart through fresh product codes and user names.
/// </summary>
public class CotizacionTests(Api api) : IClassFixture<Api>
{
    const string Ruta = "/Servicios/Ventas/Cotizacion";
    readonly HttpClient http = api.CreateClient();

    static object Linea(string codigo, decimal cantidad) => new { codigo, cantidad };

    // Posts a quotation under a user of its own and returns the id it was stored with.
    async Task<int> Cotizar(params object[] detalle)
    {
        // Twenty hex characters of a new Guid give a user name that no other quotation carries, so
        // the Single lookup below finds exactly this quotation's id.
        var usuario = Guid.NewGuid().ToString("N")[..20];
        var respuesta = await http.PostAsJsonAsync(Ruta, new { usuario, nombres = "Ana Pérez", detalle });
        Assert.Equal(HttpStatusCode.OK, respuesta.StatusCode);
        return api.Con(db => db.EC00100.Single(c => c.Usuario == usuario).IdCotizacion);
    }

    /// <summary>
    /// Reads through a fresh context scope, so values come from the database rather than the API
    /// response. Include loads the lines for the tests that inspect them.
    /// </summary>
    EC00100 Guardada(int id) => api.Con(db => db.EC00100.Include(c => c.EC00101).Single(c => c.IdCotizacion == id));

    [Fact]
    public async Task GuardaLineasConPrecioEImpuestoDelProducto()
    {
        var martillo = api.NuevoProducto("Martillo", 12.5m, 15);
        var clavos = api.NuevoProducto("Clavos", 1.2m);
        var cotizacion = Guardada(await Cotizar(Linea(martillo, 2), Linea(clavos, 3)));

        // The customer name is expected to be stored in upper case.
        Assert.Equal("ANA PÉREZ", cotizacion.Nombres);
        // Martillo is 2 × 12.5 = 25, plus 15% tax of 3.75, giving 28.75. Clavos is 3 × 1.2 = 3.6
        // with no tax. The header therefore sums to a subtotal of 28.6, tax of 3.75 and a total of
        // 32.35.
        Assert.Equal((28.6m, 3.75m, 32.35m), (cotizacion.Subtotal, cotizacion.Impuesto, cotizacion.Total));
        var linea = cotizacion.EC00101!.Single(l => l.Codigo == martillo);
        Assert.Equal((12.5m, 25m, 15m, 3.75m, 28.75m), (linea.Precio, linea.Subtotal, linea.PImpuesto, linea.Impuesto, linea.Total));
    }

    [Fact]
    public async Task ListaTodasConDescripcionDeCadaLinea()
    {
        var id = await Cotizar(Linea(api.NuevoProducto("Serrucho"), 1));
        var todas = await http.GetFromJsonAsync<JsonElement>(Ruta);
        var cotizacion = todas.EnumerateArray().Single(c => c.GetProperty("idCotizacion").GetInt32() == id);
        Assert.Equal("Serrucho", cotizacion.GetProperty("detalle")[0].GetProperty("descripcion").GetString());
    }

    [Fact]
    public async Task UnaPorIdConSusLineas()
    {
        var id = await Cotizar(Linea(api.NuevoProducto("Lija"), 1), Linea(api.NuevoProducto("Brocha", 4), 2));
        var cotizacion = await http.GetFromJsonAsync<JsonElement>($"{Ruta}/{id}");
        Assert.Equal(id, cotizacion.GetProperty("idCotizacion").GetInt32());
        // Lija takes the default price of 10 with no tax and Brocha is 2 × 4 = 8, so the total is
        // 18.
        Assert.Equal(18m, cotizacion.GetProperty("total").GetDecimal());
        Assert.Equal(2, cotizacion.GetProperty("detalle").GetArrayLength());
        // Id 0 matches no quotation, so the lookup answers 404.
        Assert.Equal(HttpStatusCode.NotFound, (await http.GetAsync($"{Ruta}/0")).StatusCode);
    }

    [Fact]
    public async Task ModificarReemplazaLineasYRecalcula()
    {
        var id = await Cotizar(Linea(api.NuevoProducto("Pala"), 1));
        var pintura = api.NuevoProducto("Pintura", 20, 10);
        // The PUT carries the id in the body, not the route, and replaces the single Pala line
        // with three units of Pintura.
        var datos = new { id, usuario = "ana", nombres = "Ana", detalle = new[] { Linea(pintura, 3) } };
        Assert.Equal(HttpStatusCode.OK, (await http.PutAsJsonAsync(Ruta, datos)).StatusCode);

        var cotizacion = Guardada(id);
        Assert.Equal(pintura, Assert.Single(cotizacion.EC00101!).Codigo);
        // 3 × 20 = 60, plus 10% tax of 6, gives 66, which shows the totals are recomputed from the
        // new lines.
        Assert.Equal((60m, 6m, 66m), (cotizacion.Subtotal, cotizacion.Impuesto, cotizacion.Total));

        // The same body with id 0 updates a quotation that does not exist, and that is answered
        // with 400 rather than 404.
        var desconocida = datos with { id = 0 };
        Assert.Equal(HttpStatusCode.BadRequest, (await http.PutAsJsonAsync(Ruta, desconocida)).StatusCode);
    }

    [Fact]
    public async Task BorrarQuitaCabeceraYLineas()
    {
        var id = await Cotizar(Linea(api.NuevoProducto("Balde"), 2));
        Assert.Equal(HttpStatusCode.OK, (await http.DeleteAsync($"{Ruta}/{id}")).StatusCode);
        // Both the header and its lines must be gone, and a second delete of the same id then
        // returns 404.
        Assert.False(api.Con(db => db.EC00100.Any(c => c.IdCotizacion == id) || db.EC00101.Any(l => l.IdCotizacion == id)));
        Assert.Equal(HttpStatusCode.NotFound, (await http.DeleteAsync($"{Ruta}/{id}")).StatusCode);
    }

    [Fact]
    public async Task ProductoDesconocidoNoSeGuarda()
    {
        var usuario = Guid.NewGuid().ToString("N")[..20];
        // A code built from the unique user matches no product, so the request must be rejected
        // and no header may be stored for that user.
        var respuesta = await http.PostAsJsonAsync(Ruta, new { usuario, nombres = "Ana", detalle = new[] { Linea("NO-EXISTE-" + usuario, 1) } });
        Assert.Equal(HttpStatusCode.BadRequest, respuesta.StatusCode);
        Assert.False(api.Con(db => db.EC00100.Any(c => c.Usuario == usuario)));
    }

    [Theory]
    [InlineData("""{"usuario":"a","nombres":"b"}""", "Detalle", "Detalle Requerido")]
    [InlineData("""{"usuario":"a","nombres":"b","detalle":[]}""", "Detalle", "Detalle Requerido")]
    [InlineData("""{"usuario":"a","nombres":"b","detalle":[{"codigo":"X","cantidad":0}]}""", "Detalle[0].Cantidad", "Cantidad Requerido")]
    [InlineData("""{"usuario":"a","nombres":"b","detalle":[{"codigo":"12345678901234567890123456789012","cantidad":1}]}""", "Detalle[0].Codigo", "Longitud Máxima 31 Caracteres")]
    [InlineData("""{"nombres":"b","detalle":[{"codigo":"X","cantidad":1}]}""", "Usuario", "Usuario Requerido")]
    public async Task RechazaDatosInvalidosConSuMensaje(string cuerpo, string campo, string mensaje)
    {
        // Raw JSON bodies let the cases omit fields or send an empty array. The 400 body holds an
        // errors object keyed by field path, such as Detalle[0].Cantidad, and the first message
        // for that key is compared. The code in the fourth case is 32 characters, one over the
        // limit.
        var respuesta = await http.PostAsync(Ruta, new StringContent(cuerpo, System.Text.Encoding.UTF8, "application/json"));
        Assert.Equal(HttpStatusCode.BadRequest, respuesta.StatusCode);
        var errores = (await respuesta.Content.ReadFromJsonAsync<JsonElement>()).GetProperty("errors");
        Assert.Equal(mensaje, errores.GetProperty(campo)[0].GetString());
    }
}
