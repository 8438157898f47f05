/*
 * Converts between the Code entity and a flat CodeDto with the same marking-code fields, either
 * one object at a time through FromModel or whole lists through FromModelList and ToModelList.
 * Both directions copy each property one to one, except ShiftNumber, where null becomes an empty
 * string. A value passed either way therefore never ends up with a null ShiftNumber. No state is
 * shared, and each call builds new objects.
 */
using System;
using System.Collections.Generic;
using BraroLin.DraleRa.EvtaNix.DataBase.Model.Entities;

namespace BraroLin.DraleRa.EvtaNix.DataBase.Model.Dto
{
    public class CodeDto
    {
        public string MarkingCodeId { get; set; }
        public string MarkingCode { get; set; }
        public string OrderId { get; set; }
        public string Gtin { get; set; }
        public string PrintReportId { get; set; }
        public string DropoutReportId { get; set; }
        public string AggregationReportId { get; set; }
        public string PutReportId { get; set; }
        public string UpdId { get; set; }
        public string ParentMarkingCodeId { get; set; }
        public string ShiftNumber { get; set; }
        public int? CodeNumberInShift { get; set; }
        public double? Weight { get; set; }
        public string PrintedTimestamp { get; set; }
        public int? StatusId { get; set; }
        public int? TypeId { get; set; }

        /// <summary>
        /// Returns null for a null code and also when building the object throws, so callers must
        /// check the result for null instead of catching.
        /// </summary>
        public static CodeDto FromModel(Code code)
        {
            if (code == null) return null;
            try
            {
                // ShiftNumber below keeps any non-empty value as is, and both null and "" become
                // "", e.g. null gives "" and "2" stays "2".
                return new CodeDto
                {
                    Gtin = code.Gtin,
                    MarkingCode = code.MarkingCode,
                    MarkingCodeId = code.MarkingCodeId,
                    ParentMarkingCodeId = code.ParentMarkingCodeId,
                    PrintReportId = code.PrintReportId,
                    StatusId = code.StatusId,
                    TypeId = code.TypeId,
                    DropoutReportId = code.DropoutReportId,
                    PutReportId = code.PutReportId,
                    UpdId = code.UpdId,
                    AggregationReportId = code.AggregationReportId,
                    OrderId = code.OrderId,
                    PrintedTimestamp = code.PrintedTimestamp,
                    Weight = code.Weight,
                    CodeNumberInShift = code.CodeNumberInShift,
                    ShiftNumber = !string.IsNullOrEmpty(code.ShiftNumber) ? code.ShiftNumber : ""
                };
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// The result has the same length and order as codeList, and a null entry becomes a null
        /// element because FromModel returns null for it; codeList itself must not be null, or the
        /// foreach throws.
        /// </summary>
        public static List<CodeDto> FromModelList(List<Code> codeList)
        {
            var newCodeDtoList = new List<CodeDto>();
            foreach (var code in codeList)
            {
                newCodeDtoList.Add(CodeDto.FromModel(code));
            }

            return newCodeDtoList;
        }

        /// <summary>
        /// Builds a new Code for each entry with the same ShiftNumber handling, but without
        /// FromModel's null check or catch, so a null entry throws NullReferenceException and ends
        /// the whole conversion.
        /// </summary>
        public static List<Code> ToModelList(List<CodeDto> codeDtoList)
        {
            var codeModelList = new List<Code>();
            foreach (var codeDto in codeDtoList)
            {
                codeModelList.Add(new Code()
                {
                    Gtin = codeDto.Gtin,
                    MarkingCode = codeDto.MarkingCode,
                    MarkingCodeId = codeDto.MarkingCodeId,
                    ParentMarkingCodeId = codeDto.ParentMarkingCodeId,
                    StatusId = codeDto.StatusId,
                    TypeId = codeDto.TypeId,
                    Weight = codeDto.Weight,
                    PrintReportId = codeDto.PrintReportId,
                    PutReportId = codeDto.PutReportId,
                    DropoutReportId = codeDto.DropoutReportId,
                    AggregationReportId = codeDto.AggregationReportId,
                    OrderId = codeDto.OrderId,
                    UpdId = codeDto.UpdId,
                    PrintedTimestamp = codeDto.PrintedTimestamp,
                    CodeNumberInShift = codeDto.CodeNumberInShift,
                    ShiftNumber = !string.IsNullOrEmpty(codeDto.ShiftNumber) ? codeDto.ShiftNumber : ""
                });
            }

            return codeModelList;
        }
    }
}
