/*
 * Manages user accounts and their role links in the pelbenex database, opening a short-lived
 * entity context in each method and using a raw SQL query for the login check. CreateUser trims
 * and uppercases the names, derives a unique username through GenerateUsername, draws a password
 * with GenerateRandomPassword, saves the row and then passes the credentials to SendUsername,
 * which emails them on a background thread. Role editing replaces a user's whole role set inside
 * one transaction. The admin user listings are limited to the administrative units visible to the
 * caller. The methods share no state apart from the database.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Security.Cryptography;
using PELBENEX.DA;

namespace PELBENEX.BL
{
    public class UserBL
    {
        public static Boolean AuthenticateUser(String Username, String Password)
        {
            using (var conn = PELBENEX.DA.SQL.GetConnection("pelbenexCS"))
            {

                var sql = "SELECT COUNT(*) FROM dbo.Users WHERE Username = @p1 AND Password = @p2 AND ActiveFlag = 1";

                ArrayList values = new ArrayList
                {
                    Username,
                    Password
                };

                DataTable dt = DA.SQL.RunQuery(sql, values, conn, null);

                // COUNT(*) returns one row even when no user matches, so cell [0][0] always exists
                // and holds 0 in that case.
                return (Convert.ToInt32(dt.Rows[0][0]) > 0);
            }
        }

        /// <summary>
        /// Joins roles to the cross-reference table on role Id and keeps the names of the roles
        /// linked to the user. An unknown user gives an empty list, and no Distinct is applied.
        /// </summary>
        public static List<string> GetRolesByUserId(int nUserId)
        {
            using (var db = new pelbenexEntities())
            {
                return db.Roles
                    .Join(db.UserRoleXREF, r => r.Id, urx => urx.RoleId, (r, urx) => new { r, urx })
                    .Where(h => h.urx.UserId == nUserId)
                    .Select(h => h.r.Name)
                    .ToList();
            }
        }

        /// <summary>
        /// Find looks the user up by primary key and returns null when no user has that key.
        /// </summary>
        public static Users GetUserById(int UserId)
        {
            using (var db = new pelbenexEntities())
            {
                return db.Users.Find(UserId);
            }
        }

        public static Users GetUserByUserName(string sUsername)
        {
            using (var db = new pelbenexEntities())
            {
                return db.Users.FirstOrDefault(u => u.Username == sUsername);
            }
        }

        /// <summary>
        /// Runs the same join as GetRolesByUserId but returns abbreviations, as a
        /// List&lt;string&gt; typed as object.
        /// </summary>
        public static object GetRoleAbbreviationsByUserId(int id)
        {
            using (var db = new pelbenexEntities())
            {
                return db.Roles
                    .Join(db.UserRoleXREF, r => r.Id, urx => urx.RoleId, (r, urx) => new { r, urx })
                    .Where(h => h.urx.UserId == id)
                    .Select(h => h.r.Abbreviation)
                    .ToList();
            }
        }

        public static Boolean DoesUsernameExist(string sUsername)
        {
            using (var db = new pelbenexEntities())
            {
                return db.Users.Count(x => x.Username == sUsername) > 0;
            }
        }

        /// <summary>
        /// Both the EmailSendLocal and EmailLocalAccount parameters must exist, because
        /// FirstOrDefault yields null for a missing one and the .Value access then throws.
        /// </summary>
        public static void SendUsername(string sUsername, string sPassword, string sEmail)
        {
            List<SysParameters> lstSP = ParameterBL.GetParameters();
            
            // When EmailSendLocal is not "YES", the recipient is the user's own address, or
            // EmailLocalAccount if sEmail is null, and it is trimmed. When it is "YES", every mail
            // goes to EmailLocalAccount untrimmed.
            string toAddress = !lstSP.FirstOrDefault(p => p.Name.Equals("EmailSendLocal")).Value.ToString().Equals("YES")
                ? (sEmail ?? lstSP.FirstOrDefault(p => p.Name.Equals("EmailLocalAccount")).Value.ToString()).Trim()
                : lstSP.FirstOrDefault(p => p.Name.Equals("EmailLocalAccount")).Value.ToString();

            var t = new System.Threading.Thread(() =>
            {
                // An empty address, such as an sEmail that is blank after trimming, skips the send
                // without any error.
                if (toAddress != "")
                {
                    EmailBL.SendEmailFullGeneric(toAddress, "PELBENEX - Usuario del sistema", EmailBL.GetBodyNewUser(sUsername, sPassword), null, null, null, null, null);
                }
            })
            {
                // The caller returns at once, and this background thread does not keep the process
                // alive.
                IsBackground = true
            };

            t.Start();
        }

        /// <summary>
        /// Lists active roles the user does not yet hold. Callers whose role list contains
        /// Constants.RoleADMIN see every such role, while others also have ADMINISTRADOR and
        /// SISTEMA filtered out by name.
        /// </summary>
        public static List<Roles> GetAvailableRoles(List<string> lstRoles, int nUserId)
        {
            using (var db = new pelbenexEntities())
            {
                string q = string.Format(@"
SELECT r.*
	FROM Roles r
	WHERE r.ActiveFlag = 1
		AND r.Id NOT IN (SELECT urx.RoleId FROM UserRoleXREF AS urx WHERE urx.UserId = {0})
		{1}
", nUserId, lstRoles.Contains(Constants.RoleADMIN) ? "" : "AND r.Name NOT IN ('ADMINISTRADOR', 'SISTEMA')");

                // SqlQuery returns an enumerable, so the OrderBy sorts the rows in memory after
                // the query has run.
                return db.Roles.SqlQuery(q).OrderBy(x => x.Name).ToList();
            }
        }

        /// <summary>
        /// Deletes every existing link for the user, then adds one link per id in selectedRoles,
        /// each stamped with now and createdBy. An empty list leaves the user with no roles.
        /// </summary>
        public static void AddUserRoles(int userId, List<int> selectedRoles, DateTime now, int createdBy)
        {
            using (var db = new pelbenexEntities())
            {
                using (var tran = db.Database.BeginTransaction())
                {
                    try
                    {
                        // 1) Eliminar todos los roles actuales
                        var userRoles = db.UserRoleXREF.Where(x => x.UserId == userId).ToList();

                        userRoles.ForEach(x =>
                        {
                            db.UserRoleXREF.Remove(x);

                            // Each SaveChanges runs inside the open transaction, so nothing
                            // becomes permanent until tran.Commit.
                            db.SaveChanges();
                        });

                        // 2) Agregar los roles seleccionados
                        foreach (var roleId in selectedRoles)
                        {
                            db.UserRoleXREF.Add(new UserRoleXREF
                            {
                                UserId = userId,
                                RoleId = roleId,
                                Created = now,
                                CreatedBy = createdBy
                            });

                            db.SaveChanges();
                        }

                        tran.Commit();
                    }
                    catch (Exception ex)
                    {
                        // Rolling back restores the previous role set before the exception is
                        // rethrown to the caller.
                        tran.Rollback();

                        throw ex;
                    }
                }
            }
        }

        /// <summary>
        /// Takes the first initial plus the whole last name, lowercases them, removes spaces and
        /// maps ñ and the accented vowels to plain letters. Lowercasing comes first, so uppercase
        /// accents are handled too. For example, MARIA with DE LA CRUZ gives mdelacruz. An empty
        /// firstname makes Substring throw.
        /// </summary>
        public static string GenerateUsername(string firstname, string lastname)
        {
            string baseUser = (firstname.Substring(0, 1) + lastname)
                .ToLower()
                .Replace(" ", "")
                .Replace("ñ", "n")
                .Replace("á", "a")
                .Replace("é", "e")
                .Replace("í", "i")
                .Replace("ó", "o")
                .Replace("ú", "u");

            string username = baseUser;
            int suffix = 1;

            using (var db = new pelbenexEntities())
            {
                // Each candidate costs one query. If mdelacruz is taken, the loop tries
                // mdelacruz1, then mdelacruz2, and so on until a name is free.
                while (db.Users.Any(u => u.Username == username))
                {
                    username = $"{baseUser}{suffix}";
                    suffix++;
                }
            }

            return username;
        }

        /// <summary>
        /// Users with no unit are never returned, and userId appears in the result only if its own
        /// unit is visible. When no unit is visible, the user sees only themselves.
        /// </summary>
        public static List<int> GetUserIdsInSameUA(int userId)
        {
            List<int> visibleUAIds = UnidadAdministrativaBL.GetVisibleUAIds(userId);

            if (!visibleUAIds.Any())
                return new List<int> { userId };

            using (var db = new pelbenexEntities())
            {
                return db.Users
                    .Where(u => u.UnidadAdministrativaId.HasValue && visibleUAIds.Contains(u.UnidadAdministrativaId.Value))
                    .Select(u => u.Id)
                    .ToList();
            }
        }

        /// <summary>
        /// A system administrator gets every user. Anyone else gets users in their visible units,
        /// minus members of the unit whose Siglas is ADM-SIS. Results sort by first name and then
        /// last name.
        /// </summary>
        public static List<UserListItem> GetUsersForAdmin(int adminUserId)
        {
            Users adminUser = GetUserById(adminUserId);
            bool isSystemAdmin = adminUser != null && UnidadAdministrativaBL.IsAdminSistema(adminUser.UnidadAdministrativaId);
            List<int> visibleUAIds = UnidadAdministrativaBL.GetVisibleUAIds(adminUserId);
            int? admSisUAId = null;

            if (!isSystemAdmin)
            {
                using (var db = new pelbenexEntities())
                {
                    var admSisUA = db.UnidadAdministrativa.FirstOrDefault(ua => ua.Siglas == "ADM-SIS");
                    if (admSisUA != null) admSisUAId = admSisUA.Id;
                }
            }

            using (var db = new pelbenexEntities())
            {
                IQueryable<Users> usersQuery;
                if (isSystemAdmin)
                {
                    usersQuery = db.Users;
                }
                else
                {
                    usersQuery = db.Users
                        .Where(u => u.UnidadAdministrativaId.HasValue && visibleUAIds.Contains(u.UnidadAdministrativaId.Value));

                    if (admSisUAId.HasValue)
                        usersQuery = usersQuery.Where(u => u.UnidadAdministrativaId != admSisUAId.Value);
                }

                return usersQuery
                    .OrderBy(u => u.Firstname)
                    .ThenBy(u => u.Lastname)
                    .Select(u => new UserListItem
                    {
                        Id = u.Id,
                        Firstname = u.Firstname,
                        Lastname = u.Lastname,
                        Lastname2 = u.Lastname2,
                        Phone = u.Phone,
                        Email = u.Email,
                        Username = u.Username,
                        ActiveFlag = u.ActiveFlag,
                        UnidadAdministrativaId = u.UnidadAdministrativaId,
                        UASiglas = u.UnidadAdministrativa != null ? u.UnidadAdministrativa.Siglas : "",
                        Roles = db.UserRoleXREF
                            .Where(urx => urx.UserId == u.Id)
                            .Join(db.Roles, urx => urx.RoleId, r => r.Id, (urx, r) => r.Abbreviation)
                            .ToList()
                    })
                    .ToList();
            }
        }

        public static Users CreateUser(string firstname, string lastname, string lastname2, string phone, string email, int? unidadAdministrativaId, int createdBy)
        {
            // The names are normalized before GenerateUsername sees them, and that method
            // lowercases them again. Phone and email are stored exactly as given.
            firstname = (firstname ?? "").Trim().ToUpper();
            lastname = (lastname ?? "").Trim().ToUpper();
            lastname2 = (lastname2 ?? "").Trim().ToUpper();
            string username = GenerateUsername(firstname, lastname);
            string password = GenerateRandomPassword(8);

            using (var db = new pelbenexEntities())
            {
                var user = new Users
                {
                    Firstname = firstname,
                    Lastname = lastname,
                    Lastname2 = lastname2,
                    Phone = phone,
                    Email = email,
                    Username = username,
                    Password = password,
                    ActiveFlag = true,
                    UnidadAdministrativaId = unidadAdministrativaId,
                    Created = DateTime.Now,
                    CreatedBy = createdBy,
                    LastUpdated = DateTime.Now,
                    LastUpdatedBy = createdBy
                };

                db.Users.Add(user);
                db.SaveChanges();

                // The credentials email starts only after SaveChanges succeeds, so a failed insert
                // sends nothing.
                SendUsername(username, password, email);

                return user;
            }
        }

        /// <summary>
        /// Does nothing for an unknown id. Every field is overwritten, so a null phone or email
        /// clears the stored value, and the names get the same trim and uppercase as in CreateUser.
        /// </summary>
        public static void UpdateUser(int userId, string firstname, string lastname, string lastname2, string phone, string email, int? unidadAdministrativaId, bool activeFlag, int updatedBy)
        {
            using (var db = new pelbenexEntities())
            {
                var user = db.Users.Find(userId);
                if (user == null) return;

                user.Firstname = (firstname ?? "").Trim().ToUpper();
                user.Lastname = (lastname ?? "").Trim().ToUpper();
                user.Lastname2 = (lastname2 ?? "").Trim().ToUpper();
                user.Phone = phone;
                user.Email = email;
                user.UnidadAdministrativaId = unidadAdministrativaId;
                user.ActiveFlag = activeFlag;
                user.LastUpdated = DateTime.Now;
                user.LastUpdatedBy = updatedBy;

                db.SaveChanges();
            }
        }

        public static void DeleteUser(int userId)
        {
            using (var db = new pelbenexEntities())
            {
                // Eliminar roles primero
                var userRoles = db.UserRoleXREF.Where(x => x.UserId == userId).ToList();
                // The role links and the user row are removed by a single SaveChanges, so either
                // both deletions are saved or neither is. An unknown user id still removes any
                // links carrying that id and raises no error.
                db.UserRoleXREF.RemoveRange(userRoles);

                var user = db.Users.Find(userId);
                if (user != null) db.Users.Remove(user);

                db.SaveChanges();
            }
        }

        public static List<Roles> GetUserRoles(int userId)
        {
            using (var db = new pelbenexEntities())
            {
                // Returns whole role entities ordered by name, and unlike GetAvailableRoles it
                // includes inactive roles.
                return db.UserRoleXREF
                    .Where(urx => urx.UserId == userId)
                    .Join(db.Roles, urx => urx.RoleId, r => r.Id, (urx, r) => new { urx, r })
                    .OrderBy(h => h.r.Name)
                    .Select(h => h.r)
                    .ToList();
            }
        }

        public static List<Roles> GetAllActiveRoles(bool includeAdminRoles)
        {
            using (var db = new pelbenexEntities())
            {
                var query = db.Roles.Where(r => r.ActiveFlag == true);
                if (!includeAdminRoles)
                    query = query.Where(r => r.Name != Constants.RoleADMIN && r.Name != "SISTEMA");
                return query.OrderBy(r => r.Name).ToList();
            }
        }

        private static string GenerateRandomPassword(int length)
        {
            // The alphabet holds 63 characters and leaves out I, O, l, o, 0 and 1.
            const string chars = "ABCDEFGHJKLMNPQRSTUVWXYZabcdefghijkmnpqrstuvwxyz23456789!@#$%&*";
            var result = new char[length];
            using (var rng = new RNGCryptoServiceProvider())
            {
                var buffer = new byte[4];
                for (int i = 0; i < length; i++)
                {
                    rng.GetBytes(buffer);
                    // Four random bytes are read as an unsigned 32-bit number and reduced modulo
                    // 63. For example, a value of 100 gives index 37, which is the lowercase p.
                    result[i] = chars[(int)(BitConverter.ToUInt32(buffer, 0) % (uint)chars.Length)];
                }
            }
            return new string(result);
        }
    }
}
