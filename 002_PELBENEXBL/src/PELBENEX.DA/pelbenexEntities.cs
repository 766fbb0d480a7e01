/*
 * Entity Framework 6 context with one DbSet per entity class for queries and saves. Its connection
 * string is looked up by the name pelbenexCS among the configured connection strings.
 * ExternalConfig replaces only appSettings, so the external file does not change this lookup.
 */
using System.Data.Entity;

namespace PELBENEX.DA
{
    public partial class pelbenexEntities : DbContext
    {
        /// <summary>
        /// With the name= form, EF fails when pelbenexCS is not in the configuration instead of
        /// treating it as a database name.
        /// </summary>
        public pelbenexEntities() : base("name=pelbenexCS") { }

        public virtual DbSet<Users> Users { get; set; }
        public virtual DbSet<Roles> Roles { get; set; }
        public virtual DbSet<UserRoleXREF> UserRoleXREF { get; set; }
        public virtual DbSet<UnidadAdministrativa> UnidadAdministrativa { get; set; }
        public virtual DbSet<UnidadAdministrativaJerarquia> UnidadAdministrativaJerarquia { get; set; }
        public virtual DbSet<Hierarchies> Hierarchies { get; set; }
        public virtual DbSet<Documents> Documents { get; set; }
        public virtual DbSet<Tags> Tags { get; set; }
        public virtual DbSet<DocumentTagXREF> DocumentTagXREF { get; set; }
        public virtual DbSet<HierarchyTagXREF> HierarchyTagXREF { get; set; }
        public virtual DbSet<Lists> Lists { get; set; }
        public virtual DbSet<ListDocumentXREF> ListDocumentXREF { get; set; }
        public virtual DbSet<SharedDocuments> SharedDocuments { get; set; }
        public virtual DbSet<SharedHierarchies> SharedHierarchies { get; set; }
        public virtual DbSet<Events> Events { get; set; }
        public virtual DbSet<Logs> Logs { get; set; }
        public virtual DbSet<SysParameters> SysParameters { get; set; }
    }
}
