/*
 * Reads and maintains administrative units and their hierarchy table through an Entity Framework
 * context, with each method opening its own context. A user with no unit, or whose unit has the
 * ADM-SIS siglas, sees every active unit; any other user sees their unit plus every unit it is a
 * parent of in the hierarchy table. GetHierarchyTree resolves that visible set, links visible
 * units through direct relations and returns them as a depth-ordered flat list. AddUnidad writes
 * one direct row and one indirect row for each ancestor row of the parent, which lets subordinate
 * lookups and DeactivateUnidad find descendants with a single query.
 */
using PELBENEX.DA;
using System;
using System.Collections.Generic;
using System.Linq;

namespace PELBENEX.BL
{
    /// <summary>
    /// Unit projection used only for the tree; PadreId, Hijos and Nivel are filled in by
    /// GetHierarchyTree and FlattenTree, not read from the unit table.
    /// </summary>
    public class UATreeNode
    {
        public int Id { get; set; }
        public string Nombre { get; set; }
        public string NombreCorto { get; set; }
        public string Siglas { get; set; }
        public int Posicion { get; set; }
        public bool Activo { get; set; }
        public int? PadreId { get; set; }
        public List<UATreeNode> Hijos { get; set; } = new List<UATreeNode>();
        /// <summary>
        /// Depth below the list's root, 0 for roots, assigned during flattening.
        /// </summary>
        public int Nivel { get; set; }
    }

    public class UnidadAdministrativaBL
    {
        private const string SIGLAS_ADM_SIS = "ADM-SIS";

        public static bool IsAdminSistema(int? unidadAdministrativaId)
        {
            // A missing unit id counts as administrator without querying the database.
            if (!unidadAdministrativaId.HasValue)
                return true;

            using (var ctx = new pelbenexEntities())
            {
                return ctx.UnidadAdministrativa
                    .Any(ua => ua.Id == unidadAdministrativaId.Value && ua.Siglas == SIGLAS_ADM_SIS);
            }
        }

        /// <summary>
        /// Returns the given id first, then the child of every active hierarchy row where it is the
        /// parent, direct or indirect; for example rows 5→7 (level 1) and 5→9 (level 2) give [5, 7,
        /// 9]. Neither the unit's existence nor its Activo flag is checked.
        /// </summary>
        public static List<int> GetUnitAndSubordinateIds(int unidadAdministrativaId)
        {
            using (var ctx = new pelbenexEntities())
            {
                var subordinates = ctx.UnidadAdministrativaJerarquia
                    .Where(j => j.UnidadPadreId == unidadAdministrativaId && j.Activo)
                    .Select(j => j.UnidadHijoId)
                    .ToList();

                var ids = new List<int> { unidadAdministrativaId };
                ids.AddRange(subordinates);
                return ids;
            }
        }

        public static List<int> GetVisibleUAIds(int userId)
        {
            using (var ctx = new pelbenexEntities())
            {
                var user = ctx.Users.Find(userId);
                // An unknown user sees nothing.
                if (user == null)
                    return new List<int>();

                if (!user.UnidadAdministrativaId.HasValue)
                {
                    return ctx.UnidadAdministrativa
                        .Where(ua => ua.Activo)
                        .Select(ua => ua.Id)
                        .ToList();
                }

                // IsAdminSistema opens a second context; both branches above return every active
                // unit id.
                if (IsAdminSistema(user.UnidadAdministrativaId))
                {
                    return ctx.UnidadAdministrativa
                        .Where(ua => ua.Activo)
                        .Select(ua => ua.Id)
                        .ToList();
                }

                return GetUnitAndSubordinateIds(user.UnidadAdministrativaId.Value);
            }
        }

        public static List<UnidadAdministrativa> GetVisibleUnidades(int userId)
        {
            var visibleIds = GetVisibleUAIds(userId);

            using (var ctx = new pelbenexEntities())
            {
                // Activo is checked again here because the subordinate branch of GetVisibleUAIds
                // returns ids without looking at unit state; Contains on the local list becomes an
                // IN filter in the query.
                return ctx.UnidadAdministrativa
                    .Where(ua => ua.Activo && visibleIds.Contains(ua.Id))
                    .OrderBy(ua => ua.Nombre)
                    .ToList();
            }
        }

        public static List<UATreeNode> GetHierarchyTree(int userId)
        {
            var visibleIds = GetVisibleUAIds(userId);

            using (var ctx = new pelbenexEntities())
            {
                // Inactive units in the visible set are kept and carry their Activo flag.
                var units = ctx.UnidadAdministrativa
                    .Where(ua => visibleIds.Contains(ua.Id))
                    .OrderBy(ua => ua.Posicion)
                    .Select(ua => new UATreeNode
                    {
                        Id = ua.Id,
                        Nombre = ua.Nombre,
                        NombreCorto = ua.NombreCorto,
                        Siglas = ua.Siglas,
                        Posicion = ua.Posicion,
                        Activo = ua.Activo
                    })
                    .ToList();

                // All active direct relations are loaded, including those touching units outside
                // the visible set; the dictionary checks below discard those.
                var relations = ctx.UnidadAdministrativaJerarquia
                    .Where(j => j.EsDirecto && j.Activo)
                    .Select(j => new { j.UnidadPadreId, j.UnidadHijoId })
                    .ToList();

                var unitDict = units.ToDictionary(u => u.Id);
                // childIds comes from all relations, so the root test also accepts a unit whose
                // parent is not visible. Example: the user sees 5, 7 and 9, and 5's parent 1 is
                // hidden, so 5 is in childIds but PadreId 1 is not in unitDict, making 5 a root.
                var childIds = new HashSet<int>(relations.Select(r => r.UnidadHijoId));

                foreach (var rel in relations)
                {
                    if (unitDict.ContainsKey(rel.UnidadHijoId))
                    {
                        // If a unit has several active direct parent rows, the last one read sets
                        // PadreId.
                        unitDict[rel.UnidadHijoId].PadreId = rel.UnidadPadreId;
                    }
                }

                var roots = units
                    .Where(u => !childIds.Contains(u.Id) || (unitDict.ContainsKey(u.PadreId ?? -1) == false))
                    .ToList();

                foreach (var rel in relations)
                {
                    // Children are attached only when both ends are visible.
                    if (unitDict.ContainsKey(rel.UnidadPadreId) && unitDict.ContainsKey(rel.UnidadHijoId))
                    {
                        unitDict[rel.UnidadPadreId].Hijos.Add(unitDict[rel.UnidadHijoId]);
                    }
                }

                var flatList = new List<UATreeNode>();
                // Each root's subtree is emitted in turn, ordered by Posicion at every level.
                foreach (var root in roots.OrderBy(r => r.Posicion))
                {
                    FlattenTree(root, 0, flatList);
                }

                return flatList;
            }
        }

        /// <summary>
        /// Pre-order depth-first walk: a node is added before its children, so each child follows
        /// its parent with Nivel one higher.
        /// </summary>
        private static void FlattenTree(UATreeNode node, int nivel, List<UATreeNode> result)
        {
            node.Nivel = nivel;
            result.Add(node);
            foreach (var hijo in node.Hijos.OrderBy(c => c.Posicion))
            {
                FlattenTree(hijo, nivel + 1, result);
            }
        }

        public static UnidadAdministrativa AddUnidad(string nombre, string nombreCorto, string siglas, int posicion, int? padreId)
        {
            using (var ctx = new pelbenexEntities())
            {
                var ua = new UnidadAdministrativa
                {
                    Nombre = nombre,
                    NombreCorto = nombreCorto,
                    Siglas = siglas,
                    Posicion = posicion,
                    Activo = true
                };
                ctx.UnidadAdministrativa.Add(ua);
                // Saved before any hierarchy row is written so that ua.Id holds the generated key
                // used as UnidadHijoId.
                ctx.SaveChanges();

                if (padreId.HasValue)
                {
                    ctx.UnidadAdministrativaJerarquia.Add(new UnidadAdministrativaJerarquia
                    {
                        UnidadPadreId = padreId.Value,
                        UnidadHijoId = ua.Id,
                        NivelJerarquico = 1,
                        EsDirecto = true,
                        Activo = true
                    });
                    ctx.SaveChanges();

                    // Rows whose child is the parent are the parent's ancestors; the direct row
                    // just saved has the new unit as child, so it is not among them.
                    var ancestors = ctx.UnidadAdministrativaJerarquia
                        .Where(j => j.UnidadHijoId == padreId.Value && j.Activo)
                        .ToList();

                    // Each ancestor becomes an indirect link one level deeper; for example, parent
                    // 7 with rows 5→7 (level 1) and 1→7 (level 2) gives the new unit 12 the rows
                    // 7→12 (level 1), 5→12 (level 2) and 1→12 (level 3).
                    foreach (var ancestor in ancestors)
                    {
                        ctx.UnidadAdministrativaJerarquia.Add(new UnidadAdministrativaJerarquia
                        {
                            UnidadPadreId = ancestor.UnidadPadreId,
                            UnidadHijoId = ua.Id,
                            NivelJerarquico = ancestor.NivelJerarquico + 1,
                            EsDirecto = false,
                            Activo = true
                        });
                    }
                    ctx.SaveChanges();
                }

                return ua;
            }
        }

        /// <summary>
        /// An unknown id is ignored; setting activo to false here changes only this unit and leaves
        /// subordinates and hierarchy rows untouched.
        /// </summary>
        public static void UpdateUnidad(int id, string nombre, string nombreCorto, string siglas, int posicion, bool activo)
        {
            using (var ctx = new pelbenexEntities())
            {
                var ua = ctx.UnidadAdministrativa.Find(id);
                if (ua == null) return;

                ua.Nombre = nombre;
                ua.NombreCorto = nombreCorto;
                ua.Siglas = siglas;
                ua.Posicion = posicion;
                ua.Activo = activo;
                ctx.SaveChanges();
            }
        }

        public static void DeactivateUnidad(int id)
        {
            using (var ctx = new pelbenexEntities())
            {
                // Resolved through a separate context; the unit and all its active subordinates
                // are marked inactive, while their hierarchy rows stay active.
                var idsToDeactivate = GetUnitAndSubordinateIds(id);
                var uas = ctx.UnidadAdministrativa
                    .Where(ua => idsToDeactivate.Contains(ua.Id))
                    .ToList();

                foreach (var ua in uas)
                {
                    ua.Activo = false;
                }

                ctx.SaveChanges();
            }
        }

        public static UnidadAdministrativa GetById(int id)
        {
            using (var ctx = new pelbenexEntities())
            {
                // Returns null when no unit has this id.
                return ctx.UnidadAdministrativa.Find(id);
            }
        }

        public static int? GetDirectParentId(int unitId)
        {
            using (var ctx = new pelbenexEntities())
            {
                // Null is returned when the unit has no active direct parent row; with several
                // such rows, whichever one the query returns first is used.
                var relacion = ctx.UnidadAdministrativaJerarquia
                    .FirstOrDefault(j => j.UnidadHijoId == unitId && j.EsDirecto && j.Activo);

                return relacion?.UnidadPadreId;
            }
        }
    }
}
