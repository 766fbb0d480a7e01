/*
 * A flat user row for lists, with display strings built from the name fields and the role names.
 */
using System.Collections.Generic;
using System.Linq;

namespace PELBENEX.BL
{
    public class UserListItem
    {
        public int Id { get; set; }
        public string Firstname { get; set; }
        public string Lastname { get; set; }
        public string Lastname2 { get; set; }
        public string Phone { get; set; }
        public string Email { get; set; }
        public string Username { get; set; }
        public bool ActiveFlag { get; set; }
        public int? UnidadAdministrativaId { get; set; }
        public string UASiglas { get; set; }
        /// <summary>
        /// The empty default lets RolesDisplay return an empty string when no roles are added.
        /// </summary>
        public List<string> Roles { get; set; } = new List<string>();
        /// <summary>
        /// Lastname2 is not included, and a null part becomes empty, so "Ana" with a null Lastname
        /// gives "Ana ".
        /// </summary>
        public string FullName => Firstname + " " + Lastname;
        public string RolesDisplay => string.Join(", ", Roles);
    }
}
