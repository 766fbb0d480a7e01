/*
 * Produces dashboard counts, each through its own short-lived context.
 */
using System;
using System.Linq;
using PELBENEX.DA;

namespace PELBENEX.BL
{
  public class HomeBL
  {
    public int GetTotalDocuments(int userId)
    {
      using (var db = new pelbenexEntities())
      {
        var userIdsInUA = UserBL.GetUserIdsInSameUA(userId);
        // Because && binds tighter than ||, this counts non-private documents created by UA users
        // plus the caller's own private documents.
        return db.Documents.Count(d => (d.IsPrivate == null || d.IsPrivate == false) && userIdsInUA.Contains(d.CreatedBy)
          || (d.IsPrivate == true && d.CreatedBy == userId));
      }
    }
    public int GetOpenCajas(int userId)
    {
      using (var db = new pelbenexEntities())
      {
        var userIdsInUA = UserBL.GetUserIdsInSameUA(userId);
        return db.Hierarchies.Count(h => h.ParentId == null && userIdsInUA.Contains(h.CreatedBy));
      }
    }
    public int GetTotalActiveUsers()
    {
      using (var db = new pelbenexEntities())
      {
        return db.Users.Count(u => u.ActiveFlag == true);
      }
    }
  }
}
