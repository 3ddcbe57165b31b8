/*
 * Request model with header fields and a list of lines, checked by data annotations during model
 * binding. Usuario and Nombres are required and length-limited, and Detalle must hold at least one
 * line. Each line needs a Codigo of at most 31 characters and a Cantidad above zero.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace MELVERIO.Models.Ventas.VenCot
{
    public class Cotizar
    {
        public int Id { get; set; }
        public DateTime Fecha { get; set; }
        [MaxLength(50, ErrorMessage = "Longitud Máxima {1} Caracteres"), Required(ErrorMessage = "{0} Requerido")]
        public string Usuario { get; set; } = null!;
        [MaxLength(200, ErrorMessage = "Longitud Máxima {1} Caracteres"), Required(ErrorMessage = "{0} Requerido")]
        public string Nombres { get; set; } = null!;
        [ListaVacia(ErrorMessage = "{0} Requerido")]
        public List<Detalle>? Detalle { get; set; }

    }

    public class Detalle
    {
        [MaxLength(31, ErrorMessage = "Longitud Máxima {1} Caracteres"), Required(ErrorMessage = "{0} Requerido")]
        public string Codigo { get; set; } = null!;
        [MayorCero(ErrorMessage = "{0} Requerido")]
        public decimal Cantidad { get; set; }
    }
}
