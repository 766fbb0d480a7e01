/*
 * Manages document records through one entity context that every method of an instance shares:
 * listing them by hierarchy under visibility rules, adding and renaming them, linking tags,
 * storing OCR text, and deleting them. Deletion stages removal of the document's tag links, list
 * links and shares with the row itself, commits them in one SaveChanges, and then removes the
 * files on disk outside that commit. The visibility rules treat a null IsPrivate as public and
 * leave out documents whose MergedIntoDocumentId is set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PELBENEX.DA;

namespace PELBENEX.BL
{
  public class DocumentBL
  {
    /// <summary>
    /// Entities loaded through Find stay tracked by this context, so later calls on the same
    /// instance see their staged changes.
    /// </summary>
    private pelbenexEntities _context;

    public DocumentBL()
    {
      _context = new pelbenexEntities();
    }

    public List<Documents> GetDocumentsByHierarchyId(int hierarchyId, int userId)
    {
      var userIdsInUA = UserBL.GetUserIdsInSameUA(userId);
      // Public documents are returned when their creator is among the ids from GetUserIdsInSameUA,
      // and private ones only to their creator. For example, a private document created by user 5
      // is returned only when userId is 5.
      return _context.Documents.Where(d => d.HierarchyId == hierarchyId && d.MergedIntoDocumentId == null &&
        ((d.IsPrivate == null || d.IsPrivate == false) && userIdsInUA.Contains(d.CreatedBy)
        || (d.IsPrivate == true && d.CreatedBy == userId))).ToList();
    }

    public List<Documents> GetDocumentsByHierarchyIdWin(int hierarchyId, int userId)
    {
      var userIdsInUA = UserBL.GetUserIdsInSameUA(userId);
      // Same filter as GetDocumentsByHierarchyId, except that private documents are left out
      // entirely, even the caller's own.
      return _context.Documents.Where(d => d.HierarchyId == hierarchyId && d.MergedIntoDocumentId == null &&
        (d.IsPrivate == null || d.IsPrivate == false) && userIdsInUA.Contains(d.CreatedBy)).ToList();
    }

    public void DeleteDocument(int documentId, int userId)
    {
      var document = _context.Documents.Find(documentId);
      // An unknown id returns without logging or changing anything.
      if (document == null) return;

      // Capture before DB commit — needed for physical file cleanup after transaction
      var hierarchyId = document.HierarchyId;
      var filename    = document.Filename;
      var isPrivate   = document.IsPrivate ?? false;
      var ownerUserId = document.CreatedBy;

      // The link rows are removed in the same SaveChanges as the document, so they are committed
      // together with it.
      var xrefs = _context.DocumentTagXREF.Where(x => x.DocumentId == documentId).ToList();
      _context.DocumentTagXREF.RemoveRange(xrefs);

      var docListXrefs = _context.ListDocumentXREF.Where(x => x.DocumentId == documentId).ToList();
      _context.ListDocumentXREF.RemoveRange(docListXrefs);

      var shares = _context.SharedDocuments.Where(s => s.DocumentId == documentId).ToList();
      _context.SharedDocuments.RemoveRange(shares);

      LogBL.AddLog("ELIMINAR DOCUMENTO", userId, documentId, "");
      _context.Documents.Remove(document);
      // The files are deleted only after this commit, so a failure on disk cannot undo the
      // database deletion.
      _context.SaveChanges();

      // Delete physical files — best-effort, never fail the operation
      if (hierarchyId.HasValue && !string.IsNullOrEmpty(filename))
        DeleteDocumentFiles(hierarchyId.Value, filename, isPrivate, ownerUserId);
    }

    /// <summary>
    /// A private file is found under the owner's id folder with its filename unchanged. A public
    /// document has two files: with filename "abc" and hierarchy path "A/B", they are
    /// DocumentBasePath/A/B/abc.pdf and ImagesPath/A/B/abc.png. A missing setting skips its file,
    /// and any exception, including one from the path lookup, is swallowed.
    /// </summary>
    private static void DeleteDocumentFiles(int hierarchyId, string filename, bool isPrivate, int ownerUserId)
    {
      try
      {
        var hierarchyBL = new HierarchyBL();
        var hierarchyPath = hierarchyBL.GetHierarchyFilePath(hierarchyId);

        if (isPrivate)
        {
          var basePath = System.Configuration.ConfigurationManager.AppSettings["UserFilesBasePath"];
          if (!string.IsNullOrEmpty(basePath))
            TryDeleteFile(System.IO.Path.Combine(basePath, ownerUserId.ToString(), hierarchyPath, filename));
        }
        else
        {
          var basePath = System.Configuration.ConfigurationManager.AppSettings["DocumentBasePath"];
          if (!string.IsNullOrEmpty(basePath))
            TryDeleteFile(System.IO.Path.Combine(basePath, hierarchyPath, filename + ".pdf"));

          var imagesPath = System.Configuration.ConfigurationManager.AppSettings["ImagesPath"];
          if (!string.IsNullOrEmpty(imagesPath))
            TryDeleteFile(System.IO.Path.Combine(imagesPath, hierarchyPath, filename + ".png"));
        }
      }
      catch { }
    }

    private static void TryDeleteFile(string path)
    {
      try { if (System.IO.File.Exists(path)) System.IO.File.Delete(path); }
      catch { }
    }

    /// <summary>
    /// The two-digit padded consecutive number is appended to userFilename: "Contrato" with 3 gives
    /// "Contrato03", and 123 gives "Contrato123". IsPrivate is not set here.
    /// </summary>
    public Documents AddDocument(int hierarchyId, string filename, int userId, int consecutive, string userFilename, int? unidadAdministrativaId = null)
    {
      var document = new Documents
      {
        HierarchyId = hierarchyId,
        Filename = filename,
        CreatedBy = userId,
        Created = DateTime.Now,
        LastUpdatedBy = userId,
        LastUpdated = DateTime.Now,
        OCRText = null,
        UnidadAdministrativaId = unidadAdministrativaId
      };
      if (!string.IsNullOrEmpty(userFilename))
      {
        document.UserFilename = userFilename + consecutive.ToString("D2");
      }
      _context.Documents.Add(document);
      _context.SaveChanges();
      return document;
    }

    /// <summary>
    /// Unlike AddDocument, this keeps the original filename unchanged and sets IsPrivate to false
    /// explicitly.
    /// </summary>
    public Documents AddManualDocument(int hierarchyId, string filename, int userId, string originalFilename, int? unidadAdministrativaId = null)
    {
      var document = new Documents
      {
        HierarchyId = hierarchyId,
        Filename = filename,
        UserFilename = originalFilename,
        CreatedBy = userId,
        Created = DateTime.Now,
        LastUpdatedBy = userId,
        LastUpdated = DateTime.Now,
        OCRText = null,
        IsPrivate = false,
        UnidadAdministrativaId = unidadAdministrativaId
      };
      _context.Documents.Add(document);
      _context.SaveChanges();
      return document;
    }

    /// <summary>
    /// A missing tag is created through HierarchyBL. Existing links are not checked, so a name
    /// repeated in the list adds one link for each occurrence. All links are saved together at the
    /// end.
    /// </summary>
    public void AddTagsToDocument(int documentId, List<string> tagNames, int userId)
    {
      var hierarchyBL = new HierarchyBL();
      foreach (var tagName in tagNames)
      {
        var tag = hierarchyBL.GetTagByName(tagName);
        if (tag == null)
        {
          tag = hierarchyBL.AddTag(tagName, userId);
        }

        var xref = new DocumentTagXREF
        {
          DocumentId = documentId,
          TagId = tag.Id,
          CreatedBy = userId,
          Created = DateTime.Now
        };
        _context.DocumentTagXREF.Add(xref);
      }
      _context.SaveChanges();
    }

    public List<Documents> GetDocumentsForOcr()
    {
      // Picks documents with null or empty OCR text, skips private files whose names end in "png",
      // and skips any document that another document has been merged into.
      return _context.Documents.Where(d =>
        (d.OCRText == null || d.OCRText == "") &&
        (d.IsPrivate == null || d.IsPrivate == false || !d.Filename.EndsWith("png")) &&
        !_context.Documents.Any(c => c.MergedIntoDocumentId == d.Id)).ToList();
    }

    public void UpdateOcrText(int documentId, string ocrText)
    {
      // An unknown id is ignored, and LastUpdatedBy is left unchanged.
      var document = _context.Documents.Find(documentId);
      if (document != null)
      {
        document.OCRText = ocrText;
        document.LastUpdated = DateTime.Now;
        _context.SaveChanges();
      }
    }

    public void UpdateUserFilename(int documentId, string userFilename, int userId)
    {
      var document = _context.Documents.Find(documentId);
      if (document != null)
      {
        document.UserFilename = userFilename;
        document.LastUpdated = DateTime.Now;
        document.LastUpdatedBy = userId;
        _context.SaveChanges();
        // The rename is logged only after the change is saved, and only when the document exists.
        LogBL.AddLog("RENOMBRAR DOCUMENTO", userId, documentId, "Nuevo nombre: " + userFilename);
      }
    }

    public Documents GetDocumentById(int documentId)
    {
      // Returns null when no document has this id.
      return _context.Documents.Find(documentId);
    }

    /// <summary>Returns tags linked to a specific document for export display.</summary>
    public List<Tags> GetDocumentTags(int documentId)
    {
      // Yields one tag for each link row, through the Tags navigation.
      return _context.DocumentTagXREF
        .Where(x => x.DocumentId == documentId)
        .Select(x => x.Tags)
        .ToList();
    }
  }
}
