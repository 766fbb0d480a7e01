/*
 * Writes audit log rows for a named event and reads them back, filtered by date, event and user.
 * AddLog opens its own context and passes it to AddLogWithOpenConnection.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using PELBENEX.DA;

namespace PELBENEX.BL
{
	public class LogBL
	{
		public static void AddLog(string sEventName, int nUserId, int nSubId, string sRelatedData)
		{
			using (pelbenexEntities db = new pelbenexEntities())
			{
				AddLogWithOpenConnection(sEventName, nUserId, nSubId, sRelatedData, db);
			}
			
		}

		/// <summary>
		/// Unknown event names are skipped silently. SaveChanges also commits any other pending
		/// changes in the caller's context.
		/// </summary>
		public static void AddLogWithOpenConnection(string sEventName, int nUserId, int nSubId, string sRelatedData, pelbenexEntities db)
		{
			Events e = db.Events.FirstOrDefault(x => x.Name == sEventName);
			if (e != null)
			{
				db.Logs.Add(new Logs { CreatedBy = nUserId, Created = DateTime.Now, EventId = e.Id, RelatedData = sRelatedData, SubId = nSubId });
				db.SaveChanges();
			}
		}



		public static List<Logs> GetAllLogs(DateTime? dDateFrom, DateTime? dDateTo, int nEventId, int? nUserId = null)
		{
			using (pelbenexEntities db = new pelbenexEntities())
			{
				// Zero or null turns a filter off, so an nEventId of 0 with no user returns every
				// log in the date range, newest first. Events and Users are loaded before the
				// context is disposed.
				return db.Logs.Include("Events").Include("Users").Where(x => (dDateFrom == null || x.Created >= dDateFrom) && (dDateTo == null || x.Created <= dDateTo) && (nEventId == 0 || x.EventId == nEventId) && (nUserId == null || nUserId == 0 || x.CreatedBy == nUserId)).OrderByDescending(x=>x.Created).ToList();
			}
		}
	}
}
