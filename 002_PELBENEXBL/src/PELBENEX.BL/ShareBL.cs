/*
 * Manages sharing of documents and hierarchies (folders) with other users through one Entity
 * Framework context held for the life of each ShareBL instance. Each share row is found by the
 * pair of item id and recipient user id, and each new row gets a random GUID string as its link.
 * Creating a share returns any existing row for that pair, otherwise saves a new one and then
 * writes a log entry through LogBL. Removal deletes the row if present and writes no log. The
 * remaining methods are read queries by item, recipient, creator or link.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PELBENEX.DA;
using System.Data.Entity;

namespace PELBENEX.BL
{
    public class ShareBL
    {
        /// <summary>
        /// Every method uses this context, so entities it has already loaded stay tracked and are
        /// reused across calls on the same instance.
        /// </summary>
        private pelbenexEntities _context;

        public ShareBL()
        {
            _context = new pelbenexEntities();
        }

        public List<Users> GetActiveUsers(int currentUserId)
        {
            // Lists candidate recipients: active users other than the caller, sorted by first name
            // and then last name.
            return _context.Users
                .Where(u => u.ActiveFlag && u.Id != currentUserId)
                .OrderBy(u => u.Firstname)
                .ThenBy(u => u.Lastname)
                .ToList();
        }

        public List<SharedDocuments> GetSharesForDocument(int documentId)
        {
            return _context.SharedDocuments
                .Include(s => s.Users)
                .Where(s => s.DocumentId == documentId)
                .ToList();
        }

        public SharedDocuments ShareDocument(int documentId, int fromUserId, int toUserId)
        {
            // Check if exists
            var existing = _context.SharedDocuments.Find(documentId, toUserId);
            // Makes the call idempotent: a repeated share, even from a different sender, returns
            // the first row unchanged, keeping its original CreatedBy and link, and writes no log.
            if (existing != null) return existing;

            var share = new SharedDocuments
            {
                DocumentId = documentId,
                UserId = toUserId,
                ShareLink = Guid.NewGuid().ToString(),
                Created = DateTime.Now,
                CreatedBy = fromUserId
            };

            _context.SharedDocuments.Add(share);
            // Saving comes before logging, so if SaveChanges throws, no log entry is written.
            _context.SaveChanges();
            LogBL.AddLog("COMPARTIR DOCUMENTO", fromUserId, documentId, "Shared with UserId: " + toUserId);
            return share;
        }

        public void RemoveShare(int documentId, int userId)
        {
            // Key values go in the order document id then user id, matching the lookup in
            // ShareDocument.
            var share = _context.SharedDocuments.Find(documentId, userId);
            // A missing share is ignored rather than reported.
            if (share != null)
            {
                _context.SharedDocuments.Remove(share);
                _context.SaveChanges();
            }
        }

        public SharedDocuments GetSharedDocumentByLink(string shareLink)
        {
            // Returns null when no row matches, and loads no related document or user, unlike the
            // hierarchy version.
            return _context.SharedDocuments
                .FirstOrDefault(s => s.ShareLink == shareLink);
        }

        public List<SharedDocuments> GetDocumentsSharedWithUser(int userId)
        {
            return _context.SharedDocuments
                .Include(s => s.Documents)
                .Include(s => s.Users)
                .Where(s => s.UserId == userId)
                .OrderByDescending(s => s.Created)
                .ToList();
        }

        #region Hierarchy Sharing

        public List<SharedHierarchies> GetSharesForHierarchy(int hierarchyId)
        {
            return _context.SharedHierarchies
                .Include(s => s.Users)
                .Where(s => s.HierarchyId == hierarchyId)
                .ToList();
        }

        public SharedHierarchies ShareHierarchy(int hierarchyId, int fromUserId, int toUserId)
        {
            // Same check-then-create pattern as ShareDocument, keyed by hierarchy id and recipient
            // id.
            var existing = _context.SharedHierarchies.Find(hierarchyId, toUserId);
            if (existing != null) return existing;

            var share = new SharedHierarchies
            {
                HierarchyId = hierarchyId,
                UserId = toUserId,
                ShareLink = Guid.NewGuid().ToString(),
                Created = DateTime.Now,
                CreatedBy = fromUserId
            };

            _context.SharedHierarchies.Add(share);
            _context.SaveChanges();
            LogBL.AddLog("COMPARTIR CARPETA", fromUserId, hierarchyId, "Shared with UserId: " + toUserId);
            return share;
        }

        public void RemoveHierarchyShare(int hierarchyId, int userId)
        {
            var share = _context.SharedHierarchies.Find(hierarchyId, userId);
            if (share != null)
            {
                _context.SharedHierarchies.Remove(share);
                _context.SaveChanges();
            }
        }

        public SharedHierarchies GetSharedHierarchyByLink(string shareLink)
        {
            // Also loads the hierarchy and the creator (Users1), so the link holder can see what
            // was shared and by whom.
            return _context.SharedHierarchies
                .Include(s => s.Hierarchies)
                .Include(s => s.Users1)
                .FirstOrDefault(s => s.ShareLink == shareLink);
        }

        public List<SharedHierarchies> GetHierarchiesSharedWithUser(int userId)
        {
            // Newest shares come first; the recipient and creator users are both loaded for
            // display.
            return _context.SharedHierarchies
                .Include(s => s.Hierarchies)
                .Include(s => s.Users)
                .Include(s => s.Users1)
                .Where(s => s.UserId == userId)
                .OrderByDescending(s => s.Created)
                .ToList();
        }

        public List<SharedDocuments> GetDocumentsSharedByUser(int userId)
        {
            return _context.SharedDocuments
                .Include(s => s.Documents)
                .Include(s => s.Users)   // Recipient
                .Include(s => s.Users1)  // Creator
                .Where(s => s.CreatedBy == userId)
                .OrderByDescending(s => s.Created)
                .ToList();
        }

        public List<SharedHierarchies> GetHierarchiesSharedByUser(int userId)
        {
            return _context.SharedHierarchies
                .Include(s => s.Hierarchies)
                .Include(s => s.Users)   // Recipient
                .Include(s => s.Users1)  // Creator
                .Where(s => s.CreatedBy == userId)
                .OrderByDescending(s => s.Created)
                .ToList();
        }

        #endregion
    }
}
