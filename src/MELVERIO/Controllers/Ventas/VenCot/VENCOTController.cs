/*
 * Exposes quotations over HTTP: listing all of them, or one by id, with their detail lines joined
 * to product descriptions, and creating, replacing and deleting one. Post and Put build lines the
 * same way: each requested line takes its price and tax percentage from the product table, its
 * amounts are computed, and the header's Subtotal, Impuesto and Total are sums over the lines.
 * Each writing action commits through a single SaveChanges call, so a failure before that call
 * leaves the database unchanged. Failures come back as BadRequest or NotFound with no detail.
 */
using MELVERIO.Models;
using MELVERIO.Models.Ventas.VenCot;
using Microsoft.AspNetCore.Mvc;

namespace MELVERIO.Controllers.Ventas.VenCot
{
    [Tags("Ventas")]
    [Route("Servicios/Ventas/Cotizacion")]
    [ApiController]
    public class VENCOTController : ControllerBase
    {
        /// <summary>
        /// Injected context through which every action reads and tracks entities.
        /// </summary>
        private MELVERIOContext _context;
        public VENCOTController(MELVERIOContext context)
        {
            _context = context;
        }

        [Route("")]
        [HttpGet]
        public IActionResult Get()
        {
            // The query is returned unexecuted and runs when the response is serialized. The inner
            // join keeps only detail rows whose Codigo exists in IV00100, so a line with an
            // unknown product is left out of Detalle.
            return Ok(from c in _context.EC00100
                      select new
                      {
                          c.IdCotizacion,
                          c.Fecha,
                          c.Usuario,
                          c.Nombres,
                          c.Subtotal,
                          c.Impuesto,
                          c.Total,
                          Detalle = (from d in _context.EC00101
                                     join a in _context.IV00100 on d.Codigo equals a.Codigo
                                     where d.IdCotizacion == c.IdCotizacion
                                     select new
                                     {
                                         d.IdRow,
                                         d.Codigo,
                                         a.Descripcion,
                                         d.Cantidad,
                                         d.Precio,
                                         d.Subtotal,
                                         d.PImpuesto,
                                         d.Impuesto,
                                         d.Total
                                     }).ToList()
                     }
            );
        }

        [Route("{id}")]
        [HttpGet]
        public IActionResult Get(int id)
        {
            try
            {
                // First throws when no quotation matches id, and the catch turns that, or any
                // other exception from the query, into NotFound. Unlike the list action, detail
                // lines here carry no IdRow.
                return Ok((from c in _context.EC00100.Where(c => c.IdCotizacion == id)
                          select new
                          {
                              c.IdCotizacion,
                              c.Fecha,
                              c.Usuario,
                              c.Nombres,
                              c.Subtotal,
                              c.Impuesto,
                              c.Total,
                              Detalle = (from d in _context.EC00101
                                         join a in _context.IV00100 on d.Codigo equals a.Codigo
                                         where d.IdCotizacion == c.IdCotizacion
                                         select new
                                         {
                                             d.Codigo,
                                             a.Descripcion,
                                             d.Cantidad,
                                             d.Precio,
                                             d.Subtotal,
                                             d.PImpuesto,
                                             d.Impuesto,
                                             d.Total
                                         }).ToList()
                          }).First()
                    );
            }
            catch
            {
                return NotFound();
            }
        }

        [Route("")]
        [HttpPost]
        public IActionResult Post([FromBody] Cotizar datos)
        {
            try
            {
                // Grabado cabecera
                EC00100 cotizacion = new();
                // Lines are collected here so the header totals can be summed from them before
                // saving.
                var lcotizacion = new List<EC00101>();
                // Fecha and FechaModificacion get the same timestamp on creation, while Put later
                // changes only FechaModificacion.
                cotizacion.Fecha = cotizacion.FechaModificacion = DateTime.Now;
                cotizacion.Usuario = datos.Usuario;
                // A null Nombres throws here and ends in BadRequest with nothing saved.
                cotizacion.Nombres = datos.Nombres.ToUpper();

                foreach (Detalle item in datos.Detalle)
                {
                    // Price and tax percentage come from the product row, not from the request. An
                    // unknown Codigo makes First throw, so the whole quotation is rejected.
                    IV00100 producto = _context.IV00100.Where(d => d.Codigo == item.Codigo).First();
                    lcotizacion.Add(new EC00101());
                    lcotizacion[lcotizacion.Count - 1].Codigo = item.Codigo;
                    lcotizacion[lcotizacion.Count - 1].Cantidad = item.Cantidad;
                    lcotizacion[lcotizacion.Count - 1].Precio = producto.Precio;
                    lcotizacion[lcotizacion.Count - 1].Subtotal = item.Cantidad * producto.Precio;
                    lcotizacion[lcotizacion.Count - 1].PImpuesto = producto.PImpuesto;
                    // Line amounts chain. Subtotal = Cantidad × Precio, so 3 × 10 gives 30.
                    // Impuesto applies PImpuesto as a percentage of that Subtotal, and Total =
                    // Subtotal + Impuesto.
                    lcotizacion[lcotizacion.Count - 1].Impuesto = lcotizacion[lcotizacion.Count - 1].Subtotal * (producto.PImpuesto / 100);
                    lcotizacion[lcotizacion.Count - 1].Total = lcotizacion[lcotizacion.Count - 1].Subtotal + lcotizacion[lcotizacion.Count - 1].Impuesto;
                }
                // Header amounts are sums over the lines, and an empty Detalle gives zero for all
                // three.
                cotizacion.Subtotal = lcotizacion.Sum(d => d.Subtotal);
                cotizacion.Impuesto = lcotizacion.Sum(d => d.Impuesto);
                cotizacion.Total = lcotizacion.Sum(d => d.Total);
                // Attaching the lines to the header lets Add track the header and its lines
                // together for the one save.
                cotizacion.EC00101 = lcotizacion;

                _context.EC00100.Add(cotizacion);
                _context.SaveChanges();
                return Ok();
            }
            catch
            {
                return BadRequest();
            }
        }

        [Route("")]
        [HttpPut]
        public IActionResult Put([FromBody] Cotizar datos)
        {
            try
            {
                // Grabado cabecera
                EC00100 cotizacion = _context.EC00100.Where(d => d.IdCotizacion == datos.Id).First();
                // Existing lines are loaded so they can be marked for removal. The request's lines
                // replace them wholesale rather than being matched to them.
                var lcotizacion = _context.EC00101.Where(d => d.IdCotizacion == datos.Id).ToList();
                cotizacion.FechaModificacion = DateTime.Now;
                cotizacion.Usuario = datos.Usuario;
                cotizacion.Nombres = datos.Nombres.ToUpper();

                foreach (EC00101 item in lcotizacion)
                {
                    _context.Remove(item);
                }
                // The list is emptied and reused for the new lines, while the removed entities
                // stay marked for deletion in the context.
                lcotizacion.Clear();

                // Lines are computed the same way as in Post, using current product prices, so
                // saving a quotation refreshes the prices even on unchanged lines.
                foreach (Detalle item in datos.Detalle)
                {
                    IV00100 producto = _context.IV00100.Where(d => d.Codigo == item.Codigo).First();
                    lcotizacion.Add(new EC00101());
                    lcotizacion[lcotizacion.Count - 1].Codigo = item.Codigo;
                    lcotizacion[lcotizacion.Count - 1].Cantidad = item.Cantidad;
                    lcotizacion[lcotizacion.Count - 1].Precio = producto.Precio;
                    lcotizacion[lcotizacion.Count - 1].Subtotal = item.Cantidad * producto.Precio;
                    lcotizacion[lcotizacion.Count - 1].PImpuesto = producto.PImpuesto;
                    lcotizacion[lcotizacion.Count - 1].Impuesto = lcotizacion[lcotizacion.Count - 1].Subtotal * (producto.PImpuesto / 100);
                    lcotizacion[lcotizacion.Count - 1].Total = lcotizacion[lcotizacion.Count - 1].Subtotal + lcotizacion[lcotizacion.Count - 1].Impuesto;
                }
                cotizacion.Subtotal = lcotizacion.Sum(d => d.Subtotal);
                cotizacion.Impuesto = lcotizacion.Sum(d => d.Impuesto);
                cotizacion.Total = lcotizacion.Sum(d => d.Total);
                cotizacion.EC00101 = lcotizacion;

                // Deleting the old lines and inserting the new ones are both committed by the one
                // SaveChanges below.
                _context.EC00100.Update(cotizacion);
                _context.SaveChanges();
                return Ok();
            }
            catch
            {
                return BadRequest();
            }
        }

        [Route("{id}")]
        [HttpDelete]
        public IActionResult Delete(int id)
        {
            try
            {
                // A missing id makes First throw, which is reported as NotFound, as is any failure
                // while saving.
                var cotizacion = _context.EC00100.Where(d => d.IdCotizacion == id).First();
                // Loading the lines into the header's collection makes the context track them when
                // the header is removed.
                cotizacion.EC00101 = _context.EC00101.Where(d => d.IdCotizacion == id).ToList();
                _context.Remove(cotizacion);
                _context.SaveChanges();
                return Ok();
            }
            catch
            {
                return NotFound();
            }
        }
    }
}
