/*
 * Entity Framework classes, each mapped to one table: users and roles, administrative units and
 * links between them, hierarchies holding documents, tags, lists, shares of documents and
 * hierarchies, event logs and name-value parameters. Links are kept as plain id columns, with
 * navigation properties where ForeignKey or InverseProperty attributes pair them. Most classes
 * carry Created and CreatedBy, and several also carry LastUpdated and LastUpdatedBy; in Logs and
 * the share classes CreatedBy is a foreign key to Users. The classes are partial, so further
 * members can be added in other files.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace PELBENEX.DA
{
    public partial class Users
    {
        [Key] public int Id { get; set; }
        public string Firstname { get; set; }
        public string Lastname { get; set; }
        public string Lastname2 { get; set; }
        public string Phone { get; set; }
        public string Email { get; set; }
        public string Username { get; set; }
        public string Password { get; set; }
        public bool ActiveFlag { get; set; }
        /// <summary>
        /// Nullable, so a user may belong to no administrative unit; the navigation property below
        /// loads the unit through this id.
        /// </summary>
        public int? UnidadAdministrativaId { get; set; }
        public DateTime Created { get; set; }
        public int CreatedBy { get; set; }
        public DateTime LastUpdated { get; set; }
        public int LastUpdatedBy { get; set; }
        [ForeignKey("UnidadAdministrativaId")] public virtual UnidadAdministrativa UnidadAdministrativa { get; set; }
        /// <summary>
        /// Computed in code and not stored. Lastname2 is left out, and a null part adds nothing but
        /// the space, so Firstname Ana with no Lastname gives "Ana ".
        /// </summary>
        [NotMapped] public string FullName => Firstname + " " + Lastname;
    }

    public partial class Roles
    {
        [Key] public int Id { get; set; }
        public string Name { get; set; }
        public string Abbreviation { get; set; }
        public bool ActiveFlag { get; set; }
    }

    public partial class UserRoleXREF
    {
        [Key] public int Id { get; set; }
        /// <summary>
        /// One row per user-role assignment, joined only by these ids; with no navigation
        /// properties or unique index declared here, the model does not stop a repeated pair.
        /// </summary>
        public int UserId { get; set; }
        public int RoleId { get; set; }
        public DateTime Created { get; set; }
        public int CreatedBy { get; set; }
    }

    public partial class UnidadAdministrativa
    {
        [Key] public int Id { get; set; }
        public string Nombre { get; set; }
        public string NombreCorto { get; set; }
        public string Siglas { get; set; }
        public int Posicion { get; set; }
        public bool Activo { get; set; }
    }

    public partial class UnidadAdministrativaJerarquia
    {
        [Key] public int Id { get; set; }
        /// <summary>
        /// Pairs two UnidadAdministrativa ids; no navigation properties are declared, so queries
        /// join these columns themselves.
        /// </summary>
        public int UnidadPadreId { get; set; }
        public int UnidadHijoId { get; set; }
        public int NivelJerarquico { get; set; }
        public bool EsDirecto { get; set; }
        public bool Activo { get; set; }
    }

    public partial class Hierarchies
    {
        [Key] public int Id { get; set; }
        public string Name { get; set; }
        public int Type { get; set; }
        /// <summary>
        /// The parent is another Hierarchies row, referenced by id only, so walking the tree means
        /// querying by ParentId.
        /// </summary>
        public int? ParentId { get; set; }
        public int? UnidadAdministrativaId { get; set; }
        public DateTime Created { get; set; }
        public int CreatedBy { get; set; }
        public DateTime LastUpdated { get; set; }
        public int LastUpdatedBy { get; set; }
        /// <summary>
        /// InverseProperty ties this collection to HierarchyTagXREF.Hierarchies, so EF maps one
        /// relationship instead of two. It starts as an empty list, so tags can be added to a new
        /// object at once.
        /// </summary>
        [InverseProperty("Hierarchies")] public virtual ICollection<HierarchyTagXREF> HierarchyTagXREF { get; set; } = new List<HierarchyTagXREF>();
    }

    public partial class Documents
    {
        [Key] public int Id { get; set; }
        /// <summary>
        /// Nullable; Download refuses a document without it, since the hierarchy supplies the
        /// file's folder.
        /// </summary>
        public int? HierarchyId { get; set; }
        public string Filename { get; set; }
        public string UserFilename { get; set; }
        public string OCRText { get; set; }
        /// <summary>
        /// Nullable; Download compares it with true, so null is handled as a public document stored
        /// as Filename plus .pdf.
        /// </summary>
        public bool? IsPrivate { get; set; }
        public int? UnidadAdministrativaId { get; set; }
        public int? MergedIntoDocumentId { get; set; }
        public DateTime Created { get; set; }
        public int CreatedBy { get; set; }
        public DateTime LastUpdated { get; set; }
        public int LastUpdatedBy { get; set; }
        /// <summary>
        /// Paired with DocumentTagXREF.Documents in the same way as the hierarchy tags.
        /// </summary>
        [InverseProperty("Documents")] public virtual ICollection<DocumentTagXREF> DocumentTagXREF { get; set; } = new List<DocumentTagXREF>();
    }

    public partial class Tags
    {
        [Key] public int Id { get; set; }
        public string Name { get; set; }
        public bool ActiveFlag { get; set; }
        public DateTime Created { get; set; }
        public int CreatedBy { get; set; }
        public DateTime LastUpdated { get; set; }
        public int LastUpdatedBy { get; set; }
    }

    public partial class DocumentTagXREF
    {
        [Key] public int Id { get; set; }
        public int DocumentId { get; set; }
        public int TagId { get; set; }
        public DateTime Created { get; set; }
        public int CreatedBy { get; set; }
        [ForeignKey("DocumentId")] public virtual Documents Documents { get; set; }
        [ForeignKey("TagId")] public virtual Tags Tags { get; set; }
    }

    public partial class HierarchyTagXREF
    {
        [Key] public int Id { get; set; }
        public int HierarchyId { get; set; }
        public int TagId { get; set; }
        public DateTime Created { get; set; }
        public int CreatedBy { get; set; }
        [ForeignKey("HierarchyId")] public virtual Hierarchies Hierarchies { get; set; }
        [ForeignKey("TagId")] public virtual Tags Tags { get; set; }
    }

    public partial class Lists
    {
        [Key] public int Id { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public bool ActiveFlag { get; set; }
        public DateTime Created { get; set; }
        public int CreatedBy { get; set; }
        public DateTime LastUpdated { get; set; }
        public int LastUpdatedBy { get; set; }
    }

    public partial class ListDocumentXREF
    {
        [Key] public int Id { get; set; }
        public int ListId { get; set; }
        public int DocumentId { get; set; }
        public DateTime Created { get; set; }
        public int CreatedBy { get; set; }
        [ForeignKey("ListId")] public virtual Lists Lists { get; set; }
        [ForeignKey("DocumentId")] public virtual Documents Documents { get; set; }
    }

    public partial class SharedDocuments
    {
        /// <summary>
        /// Composite key of document and user, so each pair can appear once; EF6 needs Column Order
        /// to sort the key parts.
        /// </summary>
        [Key, Column(Order = 0)] public int DocumentId { get; set; }
        [Key, Column(Order = 1)] public int UserId { get; set; }
        public string ShareLink { get; set; }
        public DateTime Created { get; set; }
        public int CreatedBy { get; set; }
        [ForeignKey("DocumentId")] public virtual Documents Documents { get; set; }
        [ForeignKey("UserId")] public virtual Users Users { get; set; }
        /// <summary>
        /// Second link to Users, through CreatedBy, beside Users for the recipient; the explicit
        /// ForeignKey names keep the two apart.
        /// </summary>
        [ForeignKey("CreatedBy")] public virtual Users Users1 { get; set; }
    }

    public partial class SharedHierarchies
    {
        /// <summary>
        /// Same composite key, for sharing a hierarchy with a user.
        /// </summary>
        [Key, Column(Order = 0)] public int HierarchyId { get; set; }
        [Key, Column(Order = 1)] public int UserId { get; set; }
        public string ShareLink { get; set; }
        public DateTime Created { get; set; }
        public int CreatedBy { get; set; }
        [ForeignKey("HierarchyId")] public virtual Hierarchies Hierarchies { get; set; }
        [ForeignKey("UserId")] public virtual Users Users { get; set; }
        [ForeignKey("CreatedBy")] public virtual Users Users1 { get; set; }
    }

    public partial class Events
    {
        [Key] public int Id { get; set; }
        public string Name { get; set; }
    }

    public partial class Logs
    {
        [Key] public int Id { get; set; }
        public int EventId { get; set; }
        public int SubId { get; set; }
        public string RelatedData { get; set; }
        public DateTime Created { get; set; }
        public int CreatedBy { get; set; }
        /// <summary>
        /// Each log row refers to an Events row and to the user in CreatedBy.
        /// </summary>
        [ForeignKey("EventId")] public virtual Events Events { get; set; }
        [ForeignKey("CreatedBy")] public virtual Users Users { get; set; }
    }

    public partial class SysParameters
    {
        [Key] public int Id { get; set; }
        /// <summary>
        /// Name is not a key, so the model itself allows two rows with the same name.
        /// </summary>
        public string Name { get; set; }
        public string Value { get; set; }
    }
}
