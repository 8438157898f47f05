/*
 * Checks that DocumentsService records a report document and lists it only under its own product
 * category in the shared test database.
 */
using BraroLin.DraleRa.EvtaNix.DataBase.Model.Dto;
using BraroLin.DraleRa.EvtaNix.DataBase.Services;
using System.Linq;
using Xunit;

namespace EvtaNix.Tests
{
    /// <summary>Documents (DocumentsService) as the reports and UPD screens record them.</summary>
    [Trait("Needs", "Sqlite")]
    public class DocumentsServiceTests
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so Db.Start runs the start-up checks before
        /// every test.
        /// </summary>
        public DocumentsServiceTests() => Db.Start();

        [Fact]
        public void CreateDocument_StoresTheReportAsSent_AndListsItUnderItsCategory()
        {
            // as the reports screen records an introduction-into-circulation report
            var dto = new DocumentDto { DocumentId = Db.NewId(), DocumentStatus = 3, CreatedTimestamp = "2024-03-15 10:00 ", DocumentTypeId = 4, CategoryId = 4 };

            Assert.True(DocumentsService.CreateDocument(dto, out string error), error);

            var listed = DocumentsService.getDocumentsByProductCategory(4, out error).Single(d => d.DocumentId == dto.DocumentId);
            // The document is passed in with status 3 but is expected back with status 1, its
            // status and type names filled in, and its timestamp string unchanged.
            Assert.Equal((1, "ОТПРАВЛЕН", "Отчет о вводе в оборот", "2024-03-15 10:00 "), (listed.DocumentStatus, listed.StatusName, listed.DocumentTypeName, listed.CreatedTimestamp));
            Assert.DoesNotContain(DocumentsService.getDocumentsByProductCategory(5, out error), d => d.DocumentId == dto.DocumentId);
            // A second create with the same DocumentId must fail.
            Assert.False(DocumentsService.CreateDocument(dto, out error));
        }
    }
}
