-- Tables as MELVERIOContext maps them; safe to load again.
CREATE TABLE IF NOT EXISTS iv00100 (
  Codigo varchar(31) NOT NULL PRIMARY KEY,
  Descripcion varchar(200) NOT NULL,
  Disponible decimal(18,4) NOT NULL DEFAULT 0,
  Precio decimal(18,4) NOT NULL DEFAULT 0,
  Impuesto tinyint(1) NOT NULL DEFAULT 0,
  PImpuesto decimal(18,4) NOT NULL DEFAULT 0
);

CREATE TABLE IF NOT EXISTS ec00100 (
  IdCotizacion int NOT NULL AUTO_INCREMENT PRIMARY KEY,
  Fecha datetime NOT NULL,
  Usuario varchar(50) NOT NULL,
  Nombres varchar(200) NOT NULL,
  Subtotal decimal(18,4) NOT NULL DEFAULT 0,
  Impuesto decimal(18,4) NOT NULL DEFAULT 0,
  Total decimal(18,4) NOT NULL DEFAULT 0,
  FechaModificacion datetime NOT NULL
);

CREATE TABLE IF NOT EXISTS ec00101 (
  IdRow int NOT NULL AUTO_INCREMENT PRIMARY KEY,
  Cantidad decimal(18,4) NOT NULL,
  Precio decimal(18,4) NOT NULL,
  Subtotal decimal(18,4) NOT NULL,
  PImpuesto decimal(18,4) NOT NULL,
  Impuesto decimal(18,4) NOT NULL,
  Total decimal(18,4) NOT NULL,
  IdCotizacion int NOT NULL,
  Codigo varchar(31) NOT NULL,
  FOREIGN KEY (IdCotizacion) REFERENCES ec00100 (IdCotizacion),
  FOREIGN KEY (Codigo) REFERENCES iv00100 (Codigo)
);

-- Items to show and quote: the API itself adds none.
INSERT IGNORE INTO iv00100 (Codigo, Descripcion, Disponible, Precio, Impuesto, PImpuesto) VALUES
  ('MART-001', 'Martillo de carpintero 16 oz', 25, 12.50, 1, 15),
  ('DEST-002', 'Destornillador plano 6 mm', 40, 3.75, 1, 15),
  ('CLAV-003', 'Clavos de acero 2 pulgadas (libra)', 120, 1.20, 0, 0),
  ('CINT-004', 'Cinta métrica 5 m', 18, 6.90, 1, 15);
