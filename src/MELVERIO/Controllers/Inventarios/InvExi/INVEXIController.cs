/*
 * Serves read-only inventory item data over HTTP by projecting rows of IV00100 into one
 * seven-field shape, with an image link built from each item's code, returned as a full list, as a
 * single item matched by exact code, or as the results of a substring search sent in the body.
 */
#nullable disable
using MELVERIO.Models;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using System.Linq;

namespace MELVERIO.Controllers.Inventarios.InvExi
{
    [Tags("Inventarios")]
    [Route("Servicios/Inventarios/Existencia")]
    [ApiController]
    public class INVEXIController : ControllerBase
    {
        private MELVERIOContext _context;

        public INVEXIController(MELVERIOContext context)
        {
            _context = context;
        }

        [Route("")]
        [HttpGet]
        public IActionResult Get()
        {
            return Ok(_context.IV00100.Select(d => new
            {
                d.Codigo,
                d.Descripcion,
                d.Impuesto,
                d.PImpuesto,
                d.Disponible,
                d.Precio,
                Imagen = string.Format("https://www.shop-catalog.example/images/{0}.png", d.Codigo)
            }).ToList());
        }


        [Route("{id}")]
        [HttpGet]
        public IActionResult Get(string id)
        {
            // FirstOrDefault gives null when no code matches, and the response is then still a
            // success status carrying no item rather than a not-found.
            return Ok(_context.IV00100.Where(d => d.Codigo == id).Select(d => new
            {
                d.Codigo,
                d.Descripcion,
                d.Impuesto,
                d.PImpuesto,
                d.Disponible,
                d.Precio,
                Imagen = string.Format("https://www.shop-catalog.example/images/{0}.png", d.Codigo)
            }).FirstOrDefault());
        }

        [Route("")]
        [HttpPost]
        public IActionResult Post([FromBody] string cadena)
        {
            // The body is a bare JSON string, and an item is returned when that text occurs
            // anywhere in either its code or its description.
            return Ok(_context.IV00100.Where(d => d.Codigo.Contains(cadena) || d.Descripcion.Contains(cadena)).Select(d => new
            {
                d.Codigo,
                d.Descripcion,
                d.Impuesto,
                d.PImpuesto,
                d.Disponible,
                d.Precio,
                Imagen = string.Format("https://www.shop-catalog.example/images/{0}.png", d.Codigo)
            }).ToList());
        }

    }
}
