/*
 * Reads and inserts document records, each call opening its own database context and reporting
 * through an out string instead of throwing: "Success" on completion, otherwise the exception
 * message with a null or false result.
 */
using BraroLin.DraleRa.EvtaNix.DataBase.Model.Entities;
using BraroLin.DraleRa.EvtaNix.DataBase.Model.Dto;

using System.Linq;
namespace BraroLin.DraleRa.EvtaNix.DataBase.Services
{
	public static class DocumentsService
	{
		internal static System.Collections.Generic.List<DocumentDto> getDocumentsByProductCategory(int productCategory, out string serviceError)
		{
			try {
				using (var context = new CsmDatabaseContext()) {
					// ToList runs the query inside the using block, before the context is
					// disposed; rows come newest first.
					var documents = context.Documents.Where(o => o.CategoryId == productCategory).OrderByDescending(o => o.CreatedTimestamp).ToList();
					serviceError = "Success";
					return DocumentDto.fromModelList(documents);
				}
			} catch (System.Exception e) {
				serviceError = e.Message;
				return null;
			}
		}

		public static bool CreateDocument(DocumentDto documentDto, out string serviceError)
		{
			try {
				// DocumentStatus is set to 1 whatever the DTO holds.
				var documentEntryEntity = new Document {
					CreatedTimestamp = documentDto.CreatedTimestamp,
					DocumentTypeId = documentDto.DocumentTypeId,
					DocumentStatus = 1,
					CategoryId = documentDto.CategoryId,
					DocumentId = documentDto.DocumentId
				};
				using (var context = new CsmDatabaseContext {
					Documents = { documentEntryEntity }
				}) {
					context.SaveChanges();
				}
				serviceError = "Success";
				return true;
			} catch (System.Exception e) {
				serviceError = e.Message;
				return false;
			}
		}
	}
}
