/*
 * Maps Document entities to DocumentDto objects, one through fromModel or a whole list through
 * fromModelList, copying fields one to one.
 */
using System.Collections.Generic;
using BraroLin.DraleRa.EvtaNix.DataBase.Model.Entities;

namespace BraroLin.DraleRa.EvtaNix.DataBase.Model.Dto
{
    public class DocumentDto
    {
        public string DocumentId { get; set; }
        public string CreatedTimestamp { get; set; }
        public int CategoryId { get; set; }
        public int DocumentTypeId { get; set; }
        public string DocumentInfo { get; set; }
        public int DocumentStatus { get; set; }
        public string StatusName { get; set; }
        public string DocumentTypeName { get; set; }

        /// <summary>
        /// document must not be null, because its properties are read without a check; DocumentInfo
        /// is not copied, so it stays null on the result.
        /// </summary>
        public static DocumentDto fromModel(Document document)
        {
            return new DocumentDto()
            {
                DocumentId = document.DocumentId,
                CategoryId = document.CategoryId,
                CreatedTimestamp = document.CreatedTimestamp,
                DocumentTypeId = document.DocumentTypeId,
                DocumentTypeName = document.DocumentTypeName,
                DocumentStatus = document.DocumentStatus,
                StatusName = document.StatusName
            };
        }

        /// <summary>
        /// The result keeps the length and order of documentList; a null list or a null entry
        /// throws.
        /// </summary>
        public static List<DocumentDto> fromModelList(List<Document> documentList)
        {
            var newDocumentList = new List<DocumentDto>();
            foreach (var document in documentList)
            {
                newDocumentList.Add(DocumentDto.fromModel(document));
            }

            return newDocumentList;
        }
    }
}
