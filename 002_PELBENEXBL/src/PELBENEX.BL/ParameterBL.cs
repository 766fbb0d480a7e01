/*
 * Reads and updates rows of the SysParameters name/value table, opening a fresh pelbenexEntities
 * context for each call so that no tracked state carries over between calls. Updates are sent as
 * raw SQL keyed by Name.
 */
using PELBENEX.DA;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;

namespace PELBENEX.BL
{
    public class ParameterBL
    {
        public static List<SysParameters> GetParameters()
        {
            using (pelbenexEntities db = new pelbenexEntities())
            {
                return db.SysParameters.ToList();
            }
        }

        public static void SaveParameters(List<SysParameters> lstParameters)
        {
            using (pelbenexEntities db = new pelbenexEntities())
            {
                lstParameters.ForEach(p =>
                { 
                    // A null Value is passed as DBNull.Value so the column is set to SQL NULL. A
                    // name with no matching row updates nothing.
                    db.Database.ExecuteSqlCommand(@"UPDATE SysParameters SET Value = @p1 WHERE Name = @p2", new SqlParameter("@p1", (object)p.Value ?? DBNull.Value), new SqlParameter("@p2", p.Name));
                });
                db.SaveChanges();
            }
        }

        public static String GetParameterValue(string strParameter)
        {
            using (pelbenexEntities db = new pelbenexEntities())
            {
                // If no row has this name, FirstOrDefault returns null and reading Value throws
                // NullReferenceException.
                return db.SysParameters.FirstOrDefault(x => x.Name == strParameter).Value;
            }
        }
    }
}
