/*
 * Manages a tree of hierarchy records linked by ParentId, using one context created per instance
 * and shared by all its methods. Listing methods limit results to hierarchies created by users in
 * the caller's UA, taken from UserBL.GetUserIdsInSameUA. Creation methods save at once, and tags
 * are matched by name or created first. DeleteHierarchy removes a whole subtree depth-first and
 * hands documents to DocumentBL. Path and box lookups walk upward through parents one Find at a
 * time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PELBENEX.DA;

namespace PELBENEX.BL
{
  public class HierarchyBL
  {
    /// <summary>
    /// Entities returned by one method stay tracked by this context, so later SaveChanges calls on
    /// the same instance also persist any changes made to them.
    /// </summary>
    private pelbenexEntities _context;

    public HierarchyBL()
    {
      _context = new pelbenexEntities();
    }

    public List<Hierarchies> GetAllHierarchies(int userId)
    {
      var userIdsInUA = UserBL.GetUserIdsInSameUA(userId);
      // Returns hierarchies at every depth, not only roots, as long as their creator is in the
      // caller's UA.
      return _context.Hierarchies.Where(h => userIdsInUA.Contains(h.CreatedBy)).ToList();
    }

    public List<Hierarchies> GetTopLevelHierarchies(int userId)
    {
      var userIdsInUA = UserBL.GetUserIdsInSameUA(userId);
      return _context.Hierarchies.Where(h => h.ParentId == null && userIdsInUA.Contains(h.CreatedBy)).ToList();
    }

    public List<Hierarchies> GetTopLevelHierarchiesForUA(int uaId)
    {
      // Roots assigned to the UA, or unassigned roots created by its users (for Admin Sistema, also by users without UA).
      bool isAdmSis = UnidadAdministrativaBL.IsAdminSistema(uaId);
      using (var db = new pelbenexEntities())
      {
        // The user ids come from a separate short-lived context, and the list is then used as a
        // filter on the shared context.
        var userIds = db.Users.Where(u => u.UnidadAdministrativaId == uaId || (isAdmSis && u.UnidadAdministrativaId == null)).Select(u => u.Id).ToList();
        // A root's assigned UA takes precedence over its creator. For example, with uaId 5, a root
        // assigned to UA 7 but created by a UA 5 user is excluded.
        return _context.Hierarchies
          .Where(h => h.ParentId == null && (h.UnidadAdministrativaId == uaId || (h.UnidadAdministrativaId == null && userIds.Contains(h.CreatedBy))))
          .OrderBy(h => h.Name)
          .ToList();
      }
    }

    public Hierarchies AddHierarchy(string name, int type, int? parentId, int userId, int? unidadAdministrativaId = null)
    {
      var hierarchy = new Hierarchies
      {
        Name = name,
        Type = type,
        ParentId = parentId,
        CreatedBy = userId,
        Created = DateTime.Now,
        LastUpdatedBy = userId,
        LastUpdated = DateTime.Now,
        UnidadAdministrativaId = unidadAdministrativaId
      };
      _context.Hierarchies.Add(hierarchy);
      // Saved immediately, so the returned entity reflects the stored row.
      _context.SaveChanges();
      return hierarchy;
    }

    public Tags GetTagByName(string tagName)
    {
      return _context.Tags.FirstOrDefault(t => t.Name == tagName);
    }

    public Tags AddTag(string tagName, int userId)
    {
      var tag = new Tags
      {
        ActiveFlag = true,
        Name = tagName,
        Created = DateTime.Now,
        CreatedBy = userId,
        LastUpdated = DateTime.Now,
        LastUpdatedBy = userId
      };
      _context.Tags.Add(tag);
      _context.SaveChanges();
      return tag;
    }

    public void AddTagsToHierarchy(int hierarchyId, List<string> tagNames, int userId)
    {
      foreach (var tagName in tagNames)
      {
        // Exact-name lookup. AddTag's SaveChanges also flushes XREF rows queued in earlier
        // iterations. A repeated name finds the tag already saved, but still queues a second link.
        var tag = GetTagByName(tagName);
        if (tag == null)
        {
          tag = AddTag(tagName, userId);
        }

        var xref = new HierarchyTagXREF
        {
          HierarchyId = hierarchyId,
          TagId = tag.Id,
          CreatedBy = userId,
          Created = DateTime.Now
        };
        _context.HierarchyTagXREF.Add(xref);
      }
      _context.SaveChanges();
    }

    public void DeleteHierarchy(int hierarchyId, int userId)
    {
      var hierarchy = _context.Hierarchies.Find(hierarchyId);
      if (hierarchy == null) return;

      // Delete all child hierarchies recursively
      var children = _context.Hierarchies.Where(h => h.ParentId == hierarchyId).ToList();
      foreach (var child in children)
        DeleteHierarchy(child.Id, userId);

      // Delete all documents in this hierarchy (DB rows + physical files)
      var docBL = new DocumentBL();
      var documentIds = _context.Documents.Where(d => d.HierarchyId == hierarchyId).Select(d => d.Id).ToList();
      // Each document is removed through a separate DocumentBL instance rather than this context.
      foreach (var docId in documentIds)
        docBL.DeleteDocument(docId, userId); // handles XREF, ListDocumentXREF, SharedDocument, Log, files

      // Clean up hierarchy-level XREF records
      var tagXrefs = _context.HierarchyTagXREF.Where(x => x.HierarchyId == hierarchyId).ToList();
      _context.HierarchyTagXREF.RemoveRange(tagXrefs);
      var shares = _context.SharedHierarchies.Where(s => s.HierarchyId == hierarchyId).ToList();
      _context.SharedHierarchies.RemoveRange(shares);

      LogBL.AddLog("ELIMINAR CONTENEDOR", userId, hierarchyId, "");
      _context.Hierarchies.Remove(hierarchy);
      // Every recursive call saves on its own, so a failure partway leaves deeper levels already
      // deleted.
      _context.SaveChanges();
    }

    public Hierarchies GetHierarchyById(int hierarchyId)
    {
      return _context.Hierarchies.Find(hierarchyId);
    }

    public void RenameHierarchy(int hierarchyId, string newName, int userId)
    {
      // An unknown id does nothing and writes no log entry.
      var hierarchy = _context.Hierarchies.Find(hierarchyId);
      if (hierarchy != null)
      {
        hierarchy.Name = newName;
        _context.SaveChanges();
        LogBL.AddLog("RENOMBRAR CARPETA", userId, hierarchyId, "Nuevo nombre: " + newName);
      }
    }

    public string GetHierarchyPath(int hierarchyId)
    {
      var path = new List<string>();
      var current = GetHierarchyById(hierarchyId);
      while (current != null)
      {
        // Inserting at the front builds the path root-first, so a leaf C under B under A gives "A
        // > B > C".
        path.Insert(0, current.Name);
        if (current.ParentId.HasValue)
          current = GetHierarchyById(current.ParentId.Value);
        else
          current = null;
      }
      return string.Join(" > ", path);
    }

    public List<Hierarchies> GetSubHierarchies(int parentId, int userId)
    {
      var userIdsInUA = UserBL.GetUserIdsInSameUA(userId);
      return _context.Hierarchies.Where(h => h.ParentId == parentId && userIdsInUA.Contains(h.CreatedBy)).ToList();
    }

    public int? GetTopLevelBoxId(int hierarchyId)
    {
      var current = GetHierarchyById(hierarchyId);
      int? lastBoxId = null;
      while (current != null)
      {
        // The walk goes upward and overwrites the value on each match, so the Type 1 node nearest
        // the root wins. For the chain 3(Type 1) > 8(Type 1) > 12, the result is 3. It is null
        // when no node matches.
        if (current.Type == 1)
          lastBoxId = current.Id;
        if (current.ParentId == null)
          break;
        current = GetHierarchyById(current.ParentId.Value);
      }
      return lastBoxId;
    }

    /// <summary>Path for physical file storage: DB IDs joined by '\' for caja, subcarpeta, sub-sub-carpeta.</summary>
    public string GetHierarchyFilePath(int hierarchyId)
    {
      var parts = new List<string>();
      var current = GetHierarchyById(hierarchyId);
      while (current != null)
      {
        parts.Insert(0, current.Id.ToString());
        if (current.ParentId.HasValue)
          current = GetHierarchyById(current.ParentId.Value);
        else
          current = null;
      }
      // For the chain 3 > 8 > 12, the result is "3\8\12".
      return string.Join("\\", parts);
    }

    /// <summary>Returns tags linked to a specific hierarchy for export display.</summary>
    public List<Tags> GetHierarchyTags(int hierarchyId)
    {
      return _context.HierarchyTagXREF
        .Where(x => x.HierarchyId == hierarchyId)
        .Select(x => x.Tags)
        .ToList();
    }
  }
}
