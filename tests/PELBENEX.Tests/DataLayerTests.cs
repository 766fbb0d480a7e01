/*
 * Integration tests that drive the business-layer classes against the database and check their
 * results with xUnit assertions, some read back through raw SQL with Site.Scalar. Each test calls
 * Site.Init before anything else and builds the names of new hierarchies, tags and units with
 * Site.Unique. Users are created through Site.NewUser with a unit abbreviation and a role.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PELBENEX.BL;
using PELBENEX.DA;
using Xunit;

namespace PELBENEX.Tests
{
    public class DataLayerTests
    {
        [Fact]
        public void AuthenticateUserAcceptsTheAdministratorAndRefusesWrongPasswordsAndInactiveUsers()
        {
            Site.Init();
            Assert.True(UserBL.AuthenticateUser("admin", "admin123"));
            Assert.False(UserBL.AuthenticateUser("admin", "otra"));
            var user = Site.NewUser("ADM-SIS", "CONSULTA");
            Assert.True(UserBL.AuthenticateUser(user.Username, user.Password));
            // Every argument but the blank fourth and fifth and the false eighth repeats the
            // user's own values, so the refused login that follows rests on those.
            UserBL.UpdateUser(user.Id, user.Firstname, user.Lastname, "", "", user.Email, user.UnidadAdministrativaId, false, 1);
            Assert.False(UserBL.AuthenticateUser(user.Username, user.Password));
        }

        [Fact]
        public void ScanningClientCallsRoundTripThroughTheDatabase()
        {
            Site.Init();
            var hierarchyBL = new HierarchyBL();
            var caja = hierarchyBL.AddHierarchy(Site.Unique("Caja"), 1, null, 1);
            var folder = hierarchyBL.AddHierarchy("Expedientes", 2, caja.Id, 1);
            Assert.Contains(new HierarchyBL().GetTopLevelHierarchies(1), h => h.Id == caja.Id);
            Assert.Equal(caja.Id, new HierarchyBL().GetTopLevelBoxId(folder.Id));
            var tag = Site.Unique("Tag");
            hierarchyBL.AddTagsToHierarchy(folder.Id, new List<string> { tag }, 1);
            Assert.Equal(tag, new HierarchyBL().GetHierarchyTags(folder.Id).Single().Name);

            var documentBL = new DocumentBL();
            var document = documentBL.AddDocument(folder.Id, Guid.NewGuid().ToString(), 1, 7, "Acta");
            // The expected name is the passed name Acta followed by the number 7 written in two
            // digits.
            Assert.Equal("Acta07", Site.Scalar("SELECT UserFilename FROM Documents WHERE Id = @p1", document.Id));
            // The upper-cased tag is counted as a single row and comes back in its original case,
            // so it was matched to the folder's existing tag rather than stored again.
            documentBL.AddTagsToDocument(document.Id, new List<string> { tag.ToUpper() }, 1);
            // MySqlConnector returns COUNT(*) as a long, hence 1L.
            Assert.Equal(1L, Site.Scalar("SELECT COUNT(*) FROM Tags WHERE Name = @p1", tag));
            Assert.Equal(tag, new DocumentBL().GetDocumentTags(document.Id).Single().Name);
            Assert.Equal(document.Id, new DocumentBL().GetDocumentsByHierarchyIdWin(folder.Id, 1).Single().Id);
        }

        [Fact]
        public void UsernamesAndAvailableRoles()
        {
            Site.Init();
            Assert.True(UserBL.DoesUsernameExist("ADMIN"));
            Assert.False(UserBL.DoesUsernameExist(Site.Unique("nadie")));
            var user = Site.NewUser("ADM-SIS", "CONSULTA");
            var forAdmin = UserBL.GetAvailableRoles(new List<string> { "ADMINISTRADOR" }, user.Id).Select(r => r.Name).ToList();
            // The role names are compared in this exact order, and only ESCANEAR is expected for a
            // user holding CONSULTA.
            Assert.Equal(new[] { "ADMINISTRADOR", "ESCANEAR", "SISTEMA" }, forAdmin);
            var forOthers = UserBL.GetAvailableRoles(new List<string> { "CONSULTA" }, user.Id).Select(r => r.Name).ToList();
            Assert.Equal(new[] { "ESCANEAR" }, forOthers);
        }

        [Fact]
        public void ParametersAreSavedAndRead()
        {
            Site.Init();
            var before = ParameterBL.GetParameterValue("EmailLocalAccount");
            ParameterBL.SaveParameters(new List<SysParameters> { new SysParameters { Name = "EmailLocalAccount", Value = "otro@pelbenex.local" } });
            Assert.Equal("otro@pelbenex.local", ParameterBL.GetParameterValue("EmailLocalAccount"));
            // Puts back the value read at the start, so later runs see the parameter as it was.
            ParameterBL.SaveParameters(new List<SysParameters> { new SysParameters { Name = "EmailLocalAccount", Value = before } });
        }

        [Fact]
        public void AUnitSeesItselfAndItsSubordinatesAndAdmSisSeesAll()
        {
            Site.Init();
            var parent = UnidadAdministrativaBL.AddUnidad("Dirección", "Dir", Site.Unique("D"), 1, null);
            var child = UnidadAdministrativaBL.AddUnidad("Departamento", "Dep", Site.Unique("P"), 1, parent.Id);
            var grandChild = UnidadAdministrativaBL.AddUnidad("Oficina", "Of", Site.Unique("O"), 1, child.Id);
            var inParent = Site.NewUser(parent.Siglas, "CONSULTA");
            var inChild = Site.NewUser(child.Siglas, "CONSULTA");
            var inGrandChild = Site.NewUser(grandChild.Siglas, "CONSULTA");

            // The ids are sorted before comparing, so the order the call returns them in does not
            // matter; the child's user does not see the parent's.
            Assert.Equal(new[] { inParent.Id, inChild.Id, inGrandChild.Id }, UserBL.GetUserIdsInSameUA(inParent.Id).OrderBy(i => i));
            Assert.Equal(new[] { inChild.Id, inGrandChild.Id }, UserBL.GetUserIdsInSameUA(inChild.Id).OrderBy(i => i));
            // Counts the users whose unit is active; user 1 and a new user created with no unit
            // are both expected to get exactly that many ids.
            var withUA = Convert.ToInt32(Site.Scalar("SELECT COUNT(*) FROM Users u JOIN UnidadAdministrativa ua ON ua.Id = u.UnidadAdministrativaId WHERE ua.Activo = 1"));
            Assert.Equal(withUA, UserBL.GetUserIdsInSameUA(1).Count);
            Assert.Equal(withUA, UserBL.GetUserIdsInSameUA(Site.NewUser(null, "CONSULTA").Id).Count);
        }
    }
}
