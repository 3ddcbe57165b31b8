using MELVERIO.Models;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.Extensions.DependencyInjection;

namespace MELVERIO.Tests;

/// <summary>
/// The real Program against the MariaDB of src/appsettings.json (or ConnectionStrings__SERVER).
/// The API adds no inventory items, so tests add their own through the program's context.
/// </summary>
public class Api : WebApplicationFactory<Program>
{
    public string NuevoProducto(string descripcion, decimal precio = 10, decimal pImpuesto = 0, string prefijo = "T")
    {
        var codigo = prefijo + Guid.NewGuid().ToString("N")[..20];
        Con(db => db.Add(new IV00100 { Codigo = codigo, Descripcion = descripcion, Precio = precio, PImpuesto = pImpuesto, Impuesto = pImpuesto > 0 }).Context.SaveChanges());
        return codigo;
    }

    public T Con<T>(Func<MELVERIOContext, T> uso)
    {
        using var scope = Services.CreateScope();
        return uso(scope.ServiceProvider.GetRequiredService<MELVERIOContext>());
    }
}
