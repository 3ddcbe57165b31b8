/*
 * Checks the inventory endpoints over HTTP: listing, lookup by code, search, and the Swagger
 * document. Products are inserted through the shared Api fixture with unique codes, so each test
 * can pick out its own rows among whatever data already exists.
 */
using System.Net.Http.Json;
using System.Text.Json;

namespace MELVERIO.Tests;

public class InventarioTests(Api api) : IClassFixture<Api>
{
    const string Ruta = "/Servicios/Inventarios/Existencia";
    readonly HttpClient http = api.CreateClient();

    [Fact]
    public async Task ListaTodosConSuImagen()
    {
        var codigo = api.NuevoProducto("Llave inglesa");
        var items = await http.GetFromJsonAsync<JsonElement>(Ruta);
        var item = items.EnumerateArray().Single(i => i.GetProperty("codigo").GetString() == codigo);
        // The image URL is expected to be built from the product code.
        Assert.Equal($"https://www.shop-catalog.example/images/{codigo}.png", item.GetProperty("imagen").GetString());
    }

    [Fact]
    public async Task UnoPorCodigoYVacioSiNoExiste()
    {
        var codigo = api.NuevoProducto("Serrucho", 8.5m);
        var item = await http.GetFromJsonAsync<JsonElement>($"{Ruta}/{codigo}");
        Assert.Equal("Serrucho", item.GetProperty("descripcion").GetString());
        Assert.Equal(8.5m, item.GetProperty("precio").GetDecimal());
        // An unknown code must answer with a success status and an empty body, since
        // GetStringAsync throws on a failure status.
        Assert.Empty(await http.GetStringAsync($"{Ruta}/X{codigo}"));
    }

    [Fact]
    public async Task BuscaEnCodigoYDescripcion()
    {
        // The eight-character mark appears in one product's code and in the other's description.
        // The mark is posted as a JSON string, and exactly those two products must come back. Both
        // lists are sorted before comparing, so result order does not matter.
        var marca = Guid.NewGuid().ToString("N")[..8];
        var porCodigo = api.NuevoProducto("Alicate", prefijo: marca);
        var porDescripcion = api.NuevoProducto($"Nivel {marca}");
        var respuesta = await http.PostAsJsonAsync(Ruta, marca);
        var items = await respuesta.Content.ReadFromJsonAsync<JsonElement>();
        Assert.Equal(new[] { porCodigo, porDescripcion }.Order(), items.EnumerateArray().Select(i => i.GetProperty("codigo").GetString()).Order());
    }

    [Fact]
    public async Task SwaggerDescribeAmbosControladores()
    {
        // The generated document must list the inventory route and the quotation route with its id
        // parameter, and the Swagger UI page must load.
        var documento = await http.GetStringAsync("/swagger/v1/swagger.json");
        Assert.Contains(Ruta, documento);
        Assert.Contains("/Servicios/Ventas/Cotizacion/{id}", documento);
        Assert.True((await http.GetAsync("/swagger/index.html")).IsSuccessStatusCode);
    }
}
