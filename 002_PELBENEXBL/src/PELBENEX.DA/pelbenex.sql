-- PELBENEX schema and seed for MariaDB (stands in for the SQL Server database of the EF6 model).
-- Database `dbo`, so the code's dbo.Users resolves; booleans are TINYINT(1).
CREATE DATABASE dbo CHARACTER SET utf8mb4 COLLATE utf8mb4_general_ci;
USE dbo;

CREATE FUNCTION GETDATE() RETURNS DATETIME NOT DETERMINISTIC RETURN NOW();

CREATE TABLE UnidadAdministrativa (
  Id INT AUTO_INCREMENT PRIMARY KEY,
  Nombre VARCHAR(250) NOT NULL,
  NombreCorto VARCHAR(100),
  Siglas VARCHAR(50),
  Posicion INT NOT NULL DEFAULT 0,
  Activo TINYINT(1) NOT NULL DEFAULT 1
);

CREATE TABLE UnidadAdministrativaJerarquia (
  Id INT AUTO_INCREMENT PRIMARY KEY,
  UnidadPadreId INT NOT NULL,
  UnidadHijoId INT NOT NULL,
  NivelJerarquico INT NOT NULL,
  EsDirecto TINYINT(1) NOT NULL,
  Activo TINYINT(1) NOT NULL DEFAULT 1
);

CREATE TABLE Users (
  Id INT AUTO_INCREMENT PRIMARY KEY,
  Firstname VARCHAR(100),
  Lastname VARCHAR(100),
  Lastname2 VARCHAR(100),
  Phone VARCHAR(50),
  Email VARCHAR(250),
  Username VARCHAR(100) NOT NULL,
  Password VARCHAR(100) NOT NULL,
  ActiveFlag TINYINT(1) NOT NULL DEFAULT 1,
  UnidadAdministrativaId INT NULL,
  Created DATETIME NOT NULL,
  CreatedBy INT NOT NULL,
  LastUpdated DATETIME NOT NULL,
  LastUpdatedBy INT NOT NULL
);

CREATE TABLE Roles (
  Id INT AUTO_INCREMENT PRIMARY KEY,
  Name VARCHAR(100) NOT NULL,
  Abbreviation VARCHAR(20),
  ActiveFlag TINYINT(1) NOT NULL DEFAULT 1
);

CREATE TABLE UserRoleXREF (
  Id INT AUTO_INCREMENT PRIMARY KEY,
  UserId INT NOT NULL,
  RoleId INT NOT NULL,
  Created DATETIME NOT NULL,
  CreatedBy INT NOT NULL
);

CREATE TABLE Hierarchies (
  Id INT AUTO_INCREMENT PRIMARY KEY,
  Name VARCHAR(250) NOT NULL,
  Type INT NOT NULL,
  ParentId INT NULL,
  UnidadAdministrativaId INT NULL,
  Created DATETIME NOT NULL,
  CreatedBy INT NOT NULL,
  LastUpdated DATETIME NOT NULL,
  LastUpdatedBy INT NOT NULL
);

CREATE TABLE Documents (
  Id INT AUTO_INCREMENT PRIMARY KEY,
  HierarchyId INT NULL,
  Filename VARCHAR(250),
  UserFilename VARCHAR(250),
  OCRText LONGTEXT,
  IsPrivate TINYINT(1) NULL,
  UnidadAdministrativaId INT NULL,
  MergedIntoDocumentId INT NULL,
  Created DATETIME NOT NULL,
  CreatedBy INT NOT NULL,
  LastUpdated DATETIME NOT NULL,
  LastUpdatedBy INT NOT NULL
);

CREATE TABLE Tags (
  Id INT AUTO_INCREMENT PRIMARY KEY,
  Name VARCHAR(100) NOT NULL,
  ActiveFlag TINYINT(1) NOT NULL DEFAULT 1,
  Created DATETIME NOT NULL,
  CreatedBy INT NOT NULL,
  LastUpdated DATETIME NOT NULL,
  LastUpdatedBy INT NOT NULL
);

CREATE TABLE DocumentTagXREF (
  Id INT AUTO_INCREMENT PRIMARY KEY,
  DocumentId INT NOT NULL,
  TagId INT NOT NULL,
  Created DATETIME NOT NULL,
  CreatedBy INT NOT NULL,
  FOREIGN KEY (TagId) REFERENCES Tags(Id) ON DELETE CASCADE
);

CREATE TABLE HierarchyTagXREF (
  Id INT AUTO_INCREMENT PRIMARY KEY,
  HierarchyId INT NOT NULL,
  TagId INT NOT NULL,
  Created DATETIME NOT NULL,
  CreatedBy INT NOT NULL,
  FOREIGN KEY (TagId) REFERENCES Tags(Id) ON DELETE CASCADE
);

CREATE TABLE Lists (
  Id INT AUTO_INCREMENT PRIMARY KEY,
  Name VARCHAR(250) NOT NULL,
  Description VARCHAR(1000),
  ActiveFlag TINYINT(1) NOT NULL DEFAULT 1,
  Created DATETIME NOT NULL,
  CreatedBy INT NOT NULL,
  LastUpdated DATETIME NOT NULL,
  LastUpdatedBy INT NOT NULL
);

CREATE TABLE ListDocumentXREF (
  Id INT AUTO_INCREMENT PRIMARY KEY,
  ListId INT NOT NULL,
  DocumentId INT NOT NULL,
  Created DATETIME NOT NULL,
  CreatedBy INT NOT NULL
);

CREATE TABLE SharedDocuments (
  DocumentId INT NOT NULL,
  UserId INT NOT NULL,
  ShareLink VARCHAR(100) NOT NULL,
  Created DATETIME NOT NULL,
  CreatedBy INT NOT NULL,
  PRIMARY KEY (DocumentId, UserId)
);

CREATE TABLE SharedHierarchies (
  HierarchyId INT NOT NULL,
  UserId INT NOT NULL,
  ShareLink VARCHAR(100) NOT NULL,
  Created DATETIME NOT NULL,
  CreatedBy INT NOT NULL,
  PRIMARY KEY (HierarchyId, UserId)
);

CREATE TABLE Events (
  Id INT AUTO_INCREMENT PRIMARY KEY,
  Name VARCHAR(100) NOT NULL
);

CREATE TABLE Logs (
  Id INT AUTO_INCREMENT PRIMARY KEY,
  EventId INT NOT NULL,
  SubId INT NOT NULL,
  RelatedData TEXT,
  Created DATETIME NOT NULL,
  CreatedBy INT NOT NULL
);

CREATE TABLE SysParameters (
  Id INT AUTO_INCREMENT PRIMARY KEY,
  Name VARCHAR(100) NOT NULL,
  Value VARCHAR(1000)
);

CREATE TABLE SizeOnDiskLog (
  Id INT AUTO_INCREMENT PRIMARY KEY,
  LogDate DATETIME NOT NULL,
  TotalSizeMB DECIMAL(18,2) NOT NULL
);

-- Seed: the names the code looks up.
INSERT INTO Events (Name) VALUES
('ACTUALIZAR TAG'),
('ACTUALIZAR UNIDAD ADMINISTRATIVA'),
('ACTUALIZAR USUARIO'),
('AGREGAR A LISTA'),
('AGREGAR CARPETA A LISTA'),
('BUSQUEDA'),
('COMPARTIR CARPETA'),
('COMPARTIR DOCUMENTO'),
('CREAR LISTA'),
('DESACTIVAR UNIDAD ADMINISTRATIVA'),
('DESCARGAR DOCUMENTO'),
('ELIMINAR CONTENEDOR'),
('ELIMINAR DOCUMENTO'),
('ELIMINAR DOCUMENTO (MERGE)'),
('ELIMINAR LISTA'),
('ELIMINAR TAG'),
('ELIMINAR USUARIO'),
('INGRESO AL SISTEMA'),
('MODIFICAR ROLES DE USUARIO'),
('NUEVA UNIDAD ADMINISTRATIVA'),
('NUEVO TAG'),
('NUEVO USUARIO'),
('NUEVO USUARIO (MASIVO)'),
('OCR COMPLETADO'),
('OCR FALLIDO'),
('RENOMBRAR CARPETA'),
('RENOMBRAR DOCUMENTO'),
('UNIR DOCUMENTOS'),
('VER CARPETA COMPARTIDA'),
('VER DOCUMENTO COMPARTIDO'),
('VISTA PREVIA DOCUMENTO');

INSERT INTO Roles (Name, Abbreviation, ActiveFlag) VALUES
('ADMINISTRADOR', 'ADM', 1), ('CONSULTA', 'CON', 1), ('ESCANEAR', 'ESC', 1), ('SISTEMA', 'SIS', 1);

INSERT INTO UnidadAdministrativa (Nombre, NombreCorto, Siglas, Posicion, Activo) VALUES
('Administración del Sistema', 'Administración', 'ADM-SIS', 0, 1);

INSERT INTO SysParameters (Name, Value) VALUES
('EmailSendLocal', 'NO'), ('EmailLocalAccount', 'admin@pelbenex.local');

INSERT INTO Users (Firstname, Lastname, Lastname2, Phone, Email, Username, Password, ActiveFlag, UnidadAdministrativaId, Created, CreatedBy, LastUpdated, LastUpdatedBy)
SELECT 'ADMINISTRADOR', 'PELBENEX', '', '', 'admin@pelbenex.local', 'admin', 'admin123', 1, Id, NOW(), 0, NOW(), 0
FROM UnidadAdministrativa WHERE Siglas = 'ADM-SIS';

INSERT INTO UserRoleXREF (UserId, RoleId, Created, CreatedBy)
SELECT u.Id, r.Id, NOW(), 0 FROM Users u, Roles r WHERE u.Username = 'admin' AND r.Name = 'ADMINISTRADOR';

CREATE USER IF NOT EXISTS 'pelbenex'@'localhost' IDENTIFIED BY 'pelbenex';
CREATE USER IF NOT EXISTS 'pelbenex'@'127.0.0.1' IDENTIFIED BY 'pelbenex';
GRANT ALL PRIVILEGES ON dbo.* TO 'pelbenex'@'localhost';
GRANT ALL PRIVILEGES ON dbo.* TO 'pelbenex'@'127.0.0.1';
