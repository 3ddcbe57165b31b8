/*
 * Maps three entity classes to MySQL tables through an EF Core context, and defines two validation
 * attributes for request models. IV00100 and EC00100 are parent tables. Each EC00101 row links to
 * one EC00100 by IdCotizacion and to one IV00100 by Codigo, and both parents expose their EC00101
 * rows as collections. The attributes reject a non-positive number, or a null or empty list,
 * during model validation.
 */
using Microsoft.AspNetCore.Mvc.ModelBinding.Metadata;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;

namespace MELVERIO.Models
{
    public class MELVERIOContext : DbContext 
    {
        public DbSet<IV00100> IV00100 { get; set; }
        public DbSet<EC00100> EC00100 { get; set; }
        public DbSet<EC00101> EC00101 { get; set; }

        public MELVERIOContext(DbContextOptions<MELVERIOContext> options) : base(options) { }

        /// <summary>
        /// Table names are set explicitly in lower case instead of coming from the DbSet names.
        /// Keys are named here because none of them follow the Id or class-name-plus-Id convention.
        /// </summary>
        protected override void OnModelCreating(ModelBuilder modelBuilder)
        {
            modelBuilder.Entity<IV00100>(iv00100 =>
            {
                iv00100.ToTable("iv00100");
                iv00100.HasKey(prop => prop.Codigo);
            });

            modelBuilder.Entity<EC00100>(ec00100 =>
            {
                ec00100.ToTable("ec00100");
                ec00100.HasKey(prop => prop.IdCotizacion);
            });

            modelBuilder.Entity<EC00101>(ec00101 =>
            {
                ec00101.ToTable("ec00101");
                ec00101.HasKey(prop => prop.IdRow);

                // Both relationships are configured from the EC00101 side, so the IdCotizacion and
                // Codigo foreign key columns live on ec00101.
                ec00101.HasOne(prop => prop.EC00100)
                    .WithMany(prop => prop.EC00101)
                    .HasForeignKey(prop => prop.IdCotizacion);

                ec00101.HasOne(prop => prop.IV00100)
                    .WithMany(prop => prop.EC00101)
                    .HasForeignKey(prop => prop.Codigo);

            });
        }

    }

    [AttributeUsage(AttributeTargets.Property)]
    public class MayorCeroAttribute : ValidationAttribute
    {
        /// <summary>
        /// Convert.ToDecimal turns null into 0, so a missing value fails. For example, 0.5 passes
        /// while 0 and -1 fail. A value that cannot be converted throws instead of returning false.
        /// </summary>
        public override bool IsValid(object? value)
        {
            return Convert.ToDecimal(value) > 0;
        }
    }

    [AttributeUsage(AttributeTargets.Property)]
    public class ListaVaciaAttribute : ValidationAttribute
    {
        /// <summary>
        /// Null and a list with zero elements are both rejected. A list with one or more elements
        /// passes, whatever those elements contain.
        /// </summary>
        public override bool IsValid(object? value)
        {
            if (value == null) { return false; }
            if(((IEnumerable<object>)value).Count() == 0) { return false; }
            return true;
        }
    }

    public class IV00100
    {
        /// <summary>
        /// Codigo is the primary key and the target of EC00101.Codigo, so the caller must set it;
        /// EF does not generate string keys.
        /// </summary>
        public string Codigo { get; set; } = null!;
        public string Descripcion { get; set; } = null!;
        public decimal Disponible { get; set; }
        public decimal Precio { get; set; }
        public bool Impuesto { get; set; }
        public decimal PImpuesto { get; set; }

        public ICollection<EC00101>? EC00101 { get; set; }
    }

    public class EC00100
    {
        /// <summary>
        /// By EF convention an int key is generated by the database on insert, and each EC00101 row
        /// refers to it.
        /// </summary>
        public int IdCotizacion { get; set; }
        public DateTime Fecha { get; set; }
        public string Usuario { get; set; } = null!;
        public string Nombres { get; set; } = null!;
        public decimal Subtotal { get; set; }
        public decimal Impuesto { get; set; }
        public decimal Total { get; set; }
        public DateTime FechaModificacion { get; set; }

        /// <summary>
        /// This stays null until it is loaded or assigned; EF fills it with the rows whose
        /// IdCotizacion matches.
        /// </summary>
        public List<EC00101>? EC00101 { get; set; }

    }
    public class EC00101
    {
        public int IdRow { get; set; }
        public decimal Cantidad { get; set; }
        public decimal Precio { get; set; }
        public decimal Subtotal { get; set; }
        public decimal PImpuesto { get; set; }
        public decimal Impuesto { get; set; }
        public decimal Total { get; set; }
        public int IdCotizacion { get; set; }

        /// <summary>
        /// This is non-null and IdCotizacion is an int, so every EC00101 row must belong to an
        /// EC00100.
        /// </summary>
        public EC00100 EC00100 { get; set; } = null!;

        public string Codigo { get; set; } = null!;
        public IV00100? IV00100 { get; set; }
    }
}
