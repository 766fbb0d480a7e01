/*
 * Searches folders (hierarchies) and documents for a query string and returns both as one list of
 * SearchResultItem, newest first. Search limits folders and public documents to creators returned
 * by UserBL.GetUserIdsInSameUA, and adds the caller's own private documents. It then applies one
 * of three filters chosen by useTagFilter and tagSearchMode, and builds each result with a
 * breadcrumb path from HierarchyBL and a short-name label taken from a pre-fetched user map. For
 * documents that match on OCR text, GenerateSnippet cuts a window of words around the first match
 * and wraps each occurrence in a highlight span.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using PELBENEX.DA;
using System.Data.Entity;

namespace PELBENEX.BL
{
    /// <summary>
    /// One shape for both result kinds; for folders the document-only fields keep their defaults
    /// (UserFilename null, IsPrivate false, HierarchyId 0).
    /// </summary>
    public class SearchResultItem
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public string UserFilename { get; set; }
        public string ItemType { get; set; } // "Document" or "Hierarchy"
        public string Path { get; set; } // Full Breadcrumb Path
        public List<string> Tags { get; set; }
        public DateTime Created { get; set; }
        public bool IsPrivate { get; set; }
        public int HierarchyId { get; set; }

        // Snippet for OCR matches
        public string OcrSnippet { get; set; }

        // Unidad Administrativa del documento/carpeta original
        public string UANombreCorto { get; set; }
    }

    public class SearchBL
    {
        /// <summary>
        /// One entity context per SearchBL instance, shared by every query that Search runs.
        /// </summary>
        private pelbenexEntities _context;

        public SearchBL()
        {
            _context = new pelbenexEntities();
        }

        /// Search documents and hierarchies by query string.
        /// Scope: misma Unidad Administrativa que el usuario actual.
        public List<SearchResultItem> Search(string query, bool useTagFilter, string tagSearchMode, int userId)
        {
            var results = new List<SearchResultItem>();
            // A null query throws here, before any database work is done.
            var lowerCaseQuery = query.ToLower();

            // --- Compute scope: userIds within the same UnidadAdministrativa ---
            var userIdsInUA = UserBL.GetUserIdsInSameUA(userId);

            // Used once per folder result and once per document that has a HierarchyId, so each of
            // these results costs a separate path lookup.
            var hierarchyBL = new HierarchyBL();

            // --- Pre-fetch Users (for NombreCorto of UA) ---
            var userUA = _context.Users
                .Where(u => userIdsInUA.Contains(u.Id))
                .ToDictionary(u => u.Id, u => u.UnidadAdministrativa != null ? u.UnidadAdministrativa.NombreCorto : "");

            // --- Query Logic ---

            // Base Queries — filtradas por Unidad Administrativa
            var hierarchyQ = _context.Hierarchies.Where(h => userIdsInUA.Contains(h.CreatedBy));

            // 1. Search Hierarchies (Folders)
            if (useTagFilter && tagSearchMode == "Only")
            {
                // Tag-only mode: a folder matches when any of its tag names contains the query,
                // whatever its own name is.
                hierarchyQ = hierarchyQ.Where(h => h.HierarchyTagXREF.Any(x => x.Tags.Name.ToLower().Contains(lowerCaseQuery)));
            }
            else if (useTagFilter && tagSearchMode == "Also")
            {
                hierarchyQ = hierarchyQ.Where(h => h.Name.ToLower().Contains(lowerCaseQuery) || h.HierarchyTagXREF.Any(x => x.Tags.Name.ToLower().Contains(lowerCaseQuery)));
            }
            else
            {
                hierarchyQ = hierarchyQ.Where(h => h.Name.ToLower().Contains(lowerCaseQuery));
            }

            // Runs the folder query now, so the document step below can check whether any folders
            // matched.
            var hResults = hierarchyQ.ToList();

            foreach (var h in hResults)
            {
                results.Add(new SearchResultItem
                {
                    Id = h.Id,
                    ItemType = "Hierarchy",
                    Name = h.Name,
                    Created = h.Created,
                    Tags = h.HierarchyTagXREF.Select(x => x.Tags.Name).ToList(),
                    Path = hierarchyBL.GetHierarchyPath(h.Id), // Direct database call
                    OcrSnippet = null,
                    UANombreCorto = userUA.ContainsKey(h.CreatedBy) ? userUA[h.CreatedBy] : ""
                });
            }

            // 2. Search Documents (only if not restricted to tags only, or if no folders matched)
            if (!useTagFilter || tagSearchMode != "Only" || !results.Any(r => r.ItemType == "Hierarchy"))
            {
                // A document is visible when it has not been merged into another one and is either
                // public (IsPrivate null or false) and created inside the unit, or private and
                // created by the caller.
                var docQ = _context.Documents.Where(d => d.MergedIntoDocumentId == null
                    && (((d.IsPrivate == null || d.IsPrivate == false) && userIdsInUA.Contains(d.CreatedBy))
                        || (d.IsPrivate == true && d.CreatedBy == userId)));

                if (useTagFilter && tagSearchMode == "Only")
                {
                    docQ = docQ.Where(d => d.DocumentTagXREF.Any(x => x.Tags.Name.ToLower().Contains(lowerCaseQuery)));
                }
                else if (useTagFilter && tagSearchMode == "Also")
                {
                    // Búsqueda en tags, OCR, ID o Filename
                    docQ = docQ.Where(d => (d.OCRText != null && d.OCRText.ToLower().Contains(lowerCaseQuery))
                        || d.DocumentTagXREF.Any(x => x.Tags.Name.ToLower().Contains(lowerCaseQuery))
                        || d.Id.ToString().Contains(lowerCaseQuery)
                        || (d.UserFilename ?? "").Contains(lowerCaseQuery));
                }
                else
                {
                    // General search: por OCR, ID o Filename
                    docQ = docQ.Where(d => (d.OCRText != null && d.OCRText.ToLower().Contains(lowerCaseQuery))
                        || d.Id.ToString().Contains(lowerCaseQuery)
                        || (d.UserFilename ?? "").Contains(lowerCaseQuery));
                }

                var dResults = docQ.ToList();

                foreach (var d in dResults)
                {
                    string snippet = null;
                    // Only OCR matches get a snippet; documents found by ID, filename or tag keep
                    // OcrSnippet null.
                    if (d.OCRText != null && (d.OCRText.ToLower().Contains(lowerCaseQuery)))
                    {
                        snippet = GenerateSnippet(d.OCRText, query);
                    }

                    results.Add(new SearchResultItem
                    {
                        Id = d.Id,
                        ItemType = "Document",
                        Name = d.Id.ToString("D8"),
                        UserFilename = d.UserFilename,
                        Created = d.Created,
                        IsPrivate = d.IsPrivate ?? false,
                        HierarchyId = d.HierarchyId ?? 0,
                        Tags = d.DocumentTagXREF.Select(x => x.Tags.Name).ToList(),
                        Path = d.HierarchyId.HasValue ? hierarchyBL.GetHierarchyPath(d.HierarchyId.Value) : string.Empty,
                        OcrSnippet = snippet,
                        UANombreCorto = userUA.ContainsKey(d.CreatedBy) ? userUA[d.CreatedBy] : ""
                    });
                }
            }
            
            // Log search
            LogBL.AddLog("BUSQUEDA", userId, 0, "Query: " + query);

            // Folders and documents are mixed and sorted together by creation date, newest first.
            return results.OrderByDescending(r => r.Created).ToList();
        }

        /// <summary>
        /// Returns HTML: up to words items on each side of the first match, with the text between
        /// matches encoded.
        /// </summary>
        private string GenerateSnippet(string text, string query, int words = 20)
        {
            if (string.IsNullOrEmpty(text) || string.IsNullOrEmpty(query))
                return null;

            // Only spaces, LF and CR split words, so tabs stay inside a word.
            var parts = text.Split(new[] { ' ', '\n', '\r' }, StringSplitOptions.RemoveEmptyEntries);
            var lowerQuery = query.ToLower();

            // -1 means that no single word contains the query.
            int foundIndex = -1;
            for (int i = 0; i < parts.Length; i++)
            {
                if (parts[i].ToLower().Contains(lowerQuery))
                {
                    foundIndex = i;
                    break;
                }
            }

            // A query of several words: the word where it starts
            if (foundIndex == -1 && text.ToLower().Contains(lowerQuery))
                foundIndex = text.Substring(0, text.ToLower().IndexOf(lowerQuery, StringComparison.Ordinal) + 1).Split(new[] { ' ', '\n', '\r' }, StringSplitOptions.RemoveEmptyEntries).Length - 1;

            if (foundIndex == -1) return null;

            // Clamps the window to the array: with foundIndex 5, 100 parts and words 20, the
            // result is start 0 and end 25.
            int start = Math.Max(0, foundIndex - words);
            int end = Math.Min(parts.Length - 1, foundIndex + words);

            var snippetList = new List<string>();
            for (int i = start; i <= end; i++)
            {
                snippetList.Add(parts[i]);
            }

            var snippet = string.Join(" ", snippetList);
            // Escaping makes regex symbols in the query match literally; matching ignores case.
            var regex = new System.Text.RegularExpressions.Regex(System.Text.RegularExpressions.Regex.Escape(query), System.Text.RegularExpressions.RegexOptions.IgnoreCase);
            var highlighted = new StringBuilder();
            var encodedQuery = WebUtility.HtmlEncode(query);
            int last = 0;
            foreach (System.Text.RegularExpressions.Match m in regex.Matches(snippet))
            {
                highlighted.Append(WebUtility.HtmlEncode(snippet.Substring(last, m.Index - last)));
                // Inserts the encoded query rather than the matched text, so the highlight shows
                // the query's casing.
                highlighted.Append("<span class='highlight'>").Append(encodedQuery).Append("</span>");
                last = m.Index + m.Length;
            }
            // Appends the text after the last match, or the whole snippet when the regex found no
            // match.
            highlighted.Append(WebUtility.HtmlEncode(snippet.Substring(last)));
            // The ellipses are added even when the window covers the whole text.
            return "... " + highlighted.ToString() + " ...";
        }
    }
}
