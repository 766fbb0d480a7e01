/*
 * Manages user lists of documents and the link rows that tie documents to lists, using one data
 * context created per instance and shared by every method. The create-and-add methods save a new
 * list first so it gets its Id, then reuse the add methods inside the same transaction, so a
 * failure rolls back both the list and its links. Adding skips links that already exist, so
 * repeated calls do not create duplicates. Deleting a list removes its link rows but only marks
 * the list itself inactive.
 */
using PELBENEX.DA;
using System;
using System.Collections.Generic;
using System.Linq;

namespace PELBENEX.BL
{
    public class ListBL
    {
        /// <summary>
        /// Shared by all methods, which is why the nested calls in the transactional methods take
        /// part in the transaction opened on it.
        /// </summary>
        private pelbenexEntities _context;

        public ListBL()
        {
            _context = new pelbenexEntities();
        }

        /// <summary>
        /// Returns only active lists that this user created, sorted by name; lists made by others
        /// or marked deleted are left out.
        /// </summary>
        public List<Lists> GetListsByUser(int userId)
        {
            return _context.Lists
                .Where(l => l.CreatedBy == userId && l.ActiveFlag)
                .OrderBy(l => l.Name)
                .ToList();
        }

        /// <summary>
        /// Walks from the link rows to their lists and keeps the active ones, so a document still
        /// linked to a deleted list does not show that list.
        /// </summary>
        public List<Lists> GetListsForDocument(int documentId)
        {
            return _context.ListDocumentXREF
                .Where(x => x.DocumentId == documentId)
                .Select(x => x.Lists)
                .Where(l => l.ActiveFlag)
                .ToList();
        }

        /// <summary>
        /// Does nothing, and writes no log entry, when the link already exists. The new link is
        /// saved at once.
        /// </summary>
        public void AddDocumentToList(int documentId, int listId, int userId)
        {
            var exists = _context.ListDocumentXREF
                .Any(x => x.ListId == listId && x.DocumentId == documentId);

            if (!exists)
            {
                var xref = new ListDocumentXREF
                {
                    ListId = listId,
                    DocumentId = documentId,
                    CreatedBy = userId,
                    Created = DateTime.Now
                };

                _context.ListDocumentXREF.Add(xref);
                _context.SaveChanges();

                LogBL.AddLog("AGREGAR A LISTA", userId, listId, "DocumentId: " + documentId);
            }
        }

        /// <summary>
        /// Removes the first link matching both ids, if there is one. It takes no user and writes
        /// no log entry.
        /// </summary>
        public void RemoveDocumentFromList(int documentId, int listId)
        {
            var xref = _context.ListDocumentXREF
                .FirstOrDefault(x => x.ListId == listId && x.DocumentId == documentId);

            if (xref != null)
            {
                _context.ListDocumentXREF.Remove(xref);
                _context.SaveChanges();
            }
        }

        /// <summary>
        /// Runs everything in one transaction. On any exception it rolls back and rethrows, so the
        /// caller sees the original error and no half-made list is kept.
        /// </summary>
        public Lists CreateListAndAddDocument(string name, string description, int documentId, int userId)
        {
            using (var transaction = _context.Database.BeginTransaction())
            {
                try
                {
                    var newList = new Lists
                    {
                        Name = name,
                        Description = description,
                        ActiveFlag = true,
                        Created = DateTime.Now,
                        CreatedBy = userId,
                        LastUpdated = DateTime.Now,
                        LastUpdatedBy = userId
                    };

                    _context.Lists.Add(newList);
                    // Saving here assigns the new list's Id, which the log call and the link below
                    // both need.
                    _context.SaveChanges();

                    LogBL.AddLog("CREAR LISTA", userId, newList.Id, "Name: " + name);

                    AddDocumentToList(documentId, newList.Id, userId);

                    transaction.Commit();
                    return newList;
                }
                catch (Exception)
                {
                    transaction.Rollback();
                    throw;
                }
            }
        }

        /// <summary>
        /// Removes a link by its own row Id rather than by the document and list pair. A missing Id
        /// is silently ignored.
        /// </summary>
        public void RemoveDocumentFromListById(int listDocumentXrefId)
        {
            var xref = _context.ListDocumentXREF.FirstOrDefault(x => x.Id == listDocumentXrefId);
            if (xref != null)
            {
                _context.ListDocumentXREF.Remove(xref);
                _context.SaveChanges();
            }
        }

        /// <summary>
        /// Loads the linked document and list with each link row, so callers can read them without
        /// further queries.
        /// </summary>
        public List<ListDocumentXREF> GetDocumentsByListId(int listId)
        {
            return _context.ListDocumentXREF
                .Include("Documents")
                .Include("Lists")
                .Where(x => x.ListId == listId)
                .ToList();
        }

        public int GetDocumentCountByListId(int listId)
        {
            return _context.ListDocumentXREF.Count(x => x.ListId == listId);
        }

        /// <summary>
        /// Adds every document in the folder and, through recursion, in all of its subfolders. It
        /// returns the total of new links. Example: 3 documents with 1 already linked, plus a
        /// subfolder holding 2 unlinked documents, gives 2 + 2 = 4.
        /// </summary>
        public int AddFolderDocumentsToList(int hierarchyId, int listId, int userId)
        {
            int added = 0;

            var docs = _context.Documents.Where(d => d.HierarchyId == hierarchyId).ToList();
            foreach (var doc in docs)
            {
                // This check reads the database, so it sees only links already saved and not ones
                // added earlier in this loop. Documents within one folder are distinct, so that
                // gap does not matter here.
                var exists = _context.ListDocumentXREF.Any(x => x.ListId == listId && x.DocumentId == doc.Id);
                if (!exists)
                {
                    var xref = new ListDocumentXREF
                    {
                        ListId = listId,
                        DocumentId = doc.Id,
                        CreatedBy = userId,
                        Created = DateTime.Now
                    };
                    _context.ListDocumentXREF.Add(xref);
                    added++;
                }
            }

            var subfolders = _context.Hierarchies.Where(h => h.ParentId == hierarchyId).ToList();
            foreach (var subfolder in subfolders)
            {
                added += AddFolderDocumentsToList(subfolder.Id, listId, userId);
            }

            // A subfolder call has already saved its own links; this saves the ones added at this
            // level, together with any still pending.
            if (added > 0)
            {
                _context.SaveChanges();
            }

            return added;
        }

        public Lists CreateListAndAddFolder(string name, string description, int hierarchyId, int userId)
        {
            using (var transaction = _context.Database.BeginTransaction())
            {
                try
                {
                    var newList = new Lists
                    {
                        Name = name,
                        Description = description,
                        ActiveFlag = true,
                        Created = DateTime.Now,
                        CreatedBy = userId,
                        LastUpdated = DateTime.Now,
                        LastUpdatedBy = userId
                    };

                    _context.Lists.Add(newList);
                    _context.SaveChanges();

                    LogBL.AddLog("CREAR LISTA", userId, newList.Id, "Name: " + name);

                    // The count returned here is written into the log entry that follows.
                    var added = AddFolderDocumentsToList(hierarchyId, newList.Id, userId);

                    LogBL.AddLog("AGREGAR CARPETA A LISTA", userId, newList.Id, "HierarchyId: " + hierarchyId + ", Docs: " + added);

                    transaction.Commit();
                    return newList;
                }
                catch (Exception)
                {
                    transaction.Rollback();
                    throw;
                }
            }
        }

        /// <summary>
        /// Acts only when the list exists and belongs to this user; otherwise it does nothing. Link
        /// rows are deleted outright, while the list is only flagged inactive, so the list row
        /// stays but drops out of the list queries.
        /// </summary>
        public void DeleteList(int listId, int userId)
        {
            var list = _context.Lists.FirstOrDefault(l => l.Id == listId && l.CreatedBy == userId);
            if (list != null)
            {
                var xrefs = _context.ListDocumentXREF.Where(x => x.ListId == listId).ToList();
                _context.ListDocumentXREF.RemoveRange(xrefs);

                list.ActiveFlag = false;
                list.LastUpdated = DateTime.Now;
                list.LastUpdatedBy = userId;

                _context.SaveChanges();

                LogBL.AddLog("ELIMINAR LISTA", userId, listId, "Name: " + list.Name);
            }
        }
    }
}
